/*
 * Converts one media file into another by running the external ffmpeg program on a background
 * thread, and reports through public fields that callers poll. Start launches Convert, which runs
 * ffmpeg with its error stream redirected and starts GetProgress to read that stream. GetProgress
 * parses the source duration into totalLength and each "time=" mark into progress and progressStr.
 * After ffmpeg exits and the reader thread is joined, CheckFile has the same Process probe the
 * output's duration and compares it with totalLength. isComplete marks the end of the run, with
 * isError and errStr set when it failed.
 */
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Threading;

namespace Common.ffmpeg
{
    public class GenMp3File
    {
        public bool isComplete = false;
        public bool isError = false;
        public string errStr = "";
        public string progressStr = "";
        /// <summary>
        /// Percentage from 0 to 100, set by GetProgress and set to 100 when the output check
        /// passes.
        /// </summary>
        public float progress = 0;
        readonly string fromFilePath;
        readonly string saveFilePath;
        readonly string ffmpegPath;
        /// <summary>
        /// Source duration in whole seconds. GetProgress sets it, and CheckFile and the error
        /// message read it.
        /// </summary>
        long totalLength = 0;
        readonly Process process;
        public GenMp3File(string fromFilePath, string saveFilePath)
        {
            this.fromFilePath = fromFilePath;
            this.saveFilePath = saveFilePath;
            this.ffmpegPath = PublicConfig.FFMPEGFilePath;
            this.process = new Process();
        }
        public void Start()
        {
            Thread thread = new Thread(Convert);
            thread.IsBackground = true;
            thread.Start();
        }
        private void Convert()
        {
            NewC.CheckDownloadDir(this.saveFilePath);
            try
            {
                this.process.StartInfo.FileName = this.ffmpegPath;//填写ffmpeg.exe文件路径，可以是绝对路径，相对路径
                // ffmpeg picks the output format from saveFilePath's extension, and -y overwrites
                // an existing output file.
                this.process.StartInfo.Arguments = "-i \"" + this.fromFilePath + "\" \"" + this.saveFilePath + "\" -y";
                this.process.StartInfo.UseShellExecute = false; //不使用外壳执行
                this.process.StartInfo.CreateNoWindow = true;
                this.process.StartInfo.RedirectStandardError = true;
                this.process.Start();
                //加个线程
                Thread thread = new Thread(GetProgress);
                thread.IsBackground = true;
                thread.Start();
                this.process.WaitForExit();//等待转换完成
                // Joining makes totalLength final before CheckFile reads it, and stops the reader
                // before the process is closed.
                thread.Join();
                // Close releases the finished run so GetFileSize can start the same Process again.
                this.process.Close();//关闭资源
                long fileLength = 0;
                // CheckFile reuses the same Process object to probe the finished output file,
                // once the progress thread has read all of the conversion's output.
                if (CheckFile(out fileLength))
                {
                    this.progress = 100;
                    this.isComplete = true;
                }
                else
                {
                    // Both placeholders are filled with durations in seconds: the source's and the
                    // output's.
                    this.errStr = Language.GetMsg("ConvertIncomplete").Replace("{total}", this.totalLength.ToString()).Replace("{current}", fileLength.ToString());
                    this.isError = true;
                    this.isComplete = true;
                }
            } catch (Exception ex)
            {
                this.isError = true;
                this.isComplete = true;
                this.errStr = ex.Message;
            }
        }
        private void GetProgress()
        {
            // The loop stops at the end of the converter's output, or once Convert sets
            // isComplete. ReadLine blocks until the converter writes a line.
            while (!isComplete)
            {
                try
                {
                    string outPutStr = this.process.StandardError.ReadLine();
                    if (outPutStr == null) break;
                    // The lazy match stops at the first comma, so a line like "duration:
                    // 00:03:20.50, start..." yields " 00:03:20.50", which GetTime turns into 200.
                    MatchCollection matches = Regex.Matches(outPutStr.ToLower(), @"duration:(?<duration>.*?),");
                    if (matches.Count > 0)
                    {
                        this.totalLength = GetTime(matches[0].Groups[1].Value);
                    }
                    matches = Regex.Matches(outPutStr.ToLower(), @"time=(?<time>\d{2}:\d{2}:\d{2}.\d{2})");
                    if (matches.Count > 0)
                    {
                        long time = GetTime(matches[0].Groups[1].Value);
                        // For example, time 30 against a totalLength of 120 gives 25.
                        this.progress = (float) time / (float) this.totalLength * 100;
                        this.progressStr = $"已转换 {time}，总共 {this.totalLength}，进度{this.progress}";
                    }
                }
                catch
                {
                }

                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Fails only when the output duration and totalLength are both positive and the ratio is
        /// under 70 percent. With totalLength 200, an output of 120 gives 60 and fails, while 150
        /// gives 75 and passes. A probe that returns 0 passes.
        /// </summary>
        private bool CheckFile(out long length)
        {
            length = GetFileSize();
            if (length > 0)
            {
                if (this.totalLength > 0)
                {
                    if ((float) length / (float) this.totalLength * 100 < 70)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Despite its name, this returns the output file's duration in whole seconds, taken from
        /// ffmpeg's report, or 0 when there is no duration or the probe throws.
        /// </summary>
        private long GetFileSize()
        {
            string outPutStr;
            try
            {
                this.process.StartInfo.FileName = this.ffmpegPath;
                this.process.StartInfo.Arguments = "-i \"" + this.saveFilePath + "\"";
                this.process.StartInfo.UseShellExecute = false; //不使用外壳执行
                this.process.StartInfo.CreateNoWindow = true;
                this.process.StartInfo.RedirectStandardError = true;
                this.process.Start();
                // The details are read before the wait, so a long print can't fill the pipe.
                outPutStr = this.process.StandardError.ReadToEnd();
                this.process.WaitForExit();

                MatchCollection matches = Regex.Matches(outPutStr.ToLower(), @"duration:(?<duration>.*?),");
                return (matches.Count > 0) ? GetTime(matches[0].Groups[1].Value) : 0;
            } catch
            {
                return 0;
            }
        }
        private long GetTime(string time)
        {
            // A fixed date is prefixed so the time-of-day string parses as a DateTime; the length
            // is its time of day, in seconds.
            time = $"2020-10-10 {time}";
            DateTime dateTime = System.Convert.ToDateTime(time);
            // The cast drops fractions, so 200.5 seconds becomes 200.
            return (long)dateTime.TimeOfDay.TotalSeconds;
        }
    }
}
