/*
 * Joins media files into one output by running ffmpeg with stream copy on a background thread,
 * then moving the result into place. In concat mode ffmpeg reads a list file, either passed in or
 * written from the given paths. In the other mode each path is a separate -i input, such as a
 * video and an audio file. Output first goes to a temporary file. Meanwhile a second thread parses
 * ffmpeg's stderr into progress against the total input size in KB. Callers construct, call Start,
 * then poll the public fields: isComplete ends the run, isError marks a failure, and isExit marks
 * a finished move.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace Common.ffmpeg
{
    public class MergeVideo
    {
        /// <summary>
        /// 是否完成
        /// </summary>
        public bool isComplete;
        /// <summary>
        /// 是否退出
        /// </summary>
        public bool isExit;
        /// <summary>
        /// 是否错误
        /// </summary>
        public bool isError;
        /// <summary>
        /// 错误信息
        /// </summary>
        public string errStr;
        /// <summary>
        /// 实时进度
        /// </summary>
        public string progressStr;
        /// <summary>
        /// 合并进度
        /// </summary>
        public float progress;
        
        /// <summary>
        /// Empty unless the list constructor fills it, so Complete deletes nothing for the
        /// single-file constructor.
        /// </summary>
        private readonly List<string> files = new List<string>();
        private readonly string fromFilePath = "";
        private readonly string saveFilePath;
        private readonly string saveFilePathTemp;
        private readonly bool isVideoAndAudio;
        private readonly string ffmpeg = PublicConfig.FFMPEGFilePath;
        /// <summary>
        /// Total input size in KB, the denominator for progress; the single-file constructor takes
        /// it as given.
        /// </summary>
        private readonly long length = 0;
        /// <summary>
        /// One Process instance shared by the worker thread that starts ffmpeg and the thread that
        /// reads its stderr.
        /// </summary>
        private readonly Process process = new Process();

        /// <summary>
        /// 将单个视频文件格式的音频和视频组成一个新的音视频文件
        /// ffmpeg -i ff.mp4 -i ff.mp3 -c copy all.mp4
        /// </summary>
        /// <param name="_fromFilePath"></param>
        /// <param name="_saveFilePath"></param>
        /// <param name="_length"></param>
        public MergeVideo(string _fromFilePath, string _saveFilePath, long _length)
        {
            errStr = "";
            progressStr = "";

            fromFilePath = _fromFilePath;
            saveFilePath = _saveFilePath;
            // The temp file sits in the target's directory so the final File.Move stays on one
            // volume, and it keeps the extension so ffmpeg can choose the output container from
            // it; for D:\out\a.mp4 it becomes D:\out\<random>.temp.mp4.
            saveFilePathTemp = System.IO.Path.GetDirectoryName(saveFilePath) + "\\" + PublicConfig.Random + ".temp" + Path.GetExtension(saveFilePath);
            length = _length;
        }

        /// <summary>
        /// 循环配置文件合成视频
        /// ffmpeg.exe -f concat -i mylist.txt -c copy output.mp4
        /// </summary>
        /// <param name="_files"></param>
        /// <param name="_saveFilePath"></param>
        /// <param name="_videoAndAudio"></param>
        public MergeVideo(List<string> _files, string _saveFilePath, bool _videoAndAudio = false)
        {
            errStr = "";
            progressStr = "";

            isVideoAndAudio = _videoAndAudio;
            saveFilePath = _saveFilePath;
            files = _files;
            saveFilePathTemp = System.IO.Path.GetDirectoryName(saveFilePath) + "\\" + PublicConfig.Random + ".temp" + Path.GetExtension(saveFilePath);
            if (!_videoAndAudio)
            {
                string configFilePath = PublicConfig.TempDir + "\\" + PublicConfig.Random + ".txt";
                fromFilePath = configFilePath;
                NewC.CheckDownloadDir(configFilePath);
                File.WriteAllText(configFilePath, GetFileList(_files));
            }
            foreach (string item in _files)
            {
                length += new FileInfo(item).Length;
            }
            // Bytes become KB to match ffmpeg's size= figure; two inputs of 3 MB and 1 MB give
            // 4194304 / 1024 = 4096.
            length /= 1024;
        }

        private string GetFileList(List<string> paths)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string item in paths)
            {
                // Builds the concat demuxer's "file '...'" lines, where a single quote is written
                // as close-quote, escaped quote, reopen; O'B.mp4 becomes file 'O'\''B.mp4'.
                sb.Append("file '" + item.Replace("'", "'\\''") + "'" + Environment.NewLine);
            }
            return sb.ToString();
        }

        /// <summary>
        /// 合成视频（异步）
        /// </summary>
        public void Start()
        {
            // Returns at once; the result is reported only through the public fields.
            if(isVideoAndAudio)
            {
                // This mode has no list file. StartVideoAndAudio passes each file as a separate
                // -i input.
                Thread thread = new Thread(StartVideoAndAudio);
                thread.IsBackground = true;
                thread.Start();
                return;
            }
            Thread thread1 = new Thread(StartConcat);
            thread1.IsBackground = true;
            thread1.Start();
        }

        /// <summary>
        /// 按配置文件合成视频
        /// </summary>
        void StartConcat()
        {
            NewC.CheckDownloadDir(saveFilePath);
            try
            {
                process.StartInfo.FileName = this.ffmpeg;
                // -safe 0 lets the list hold absolute paths, which the concat demuxer otherwise
                // rejects; -c copy joins streams without re-encoding, so inputs need matching
                // codecs.
                process.StartInfo.Arguments = "-f concat -safe 0 -i \"" + fromFilePath + "\" -c copy \"" + saveFilePathTemp + "\"";
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.RedirectStandardError = true;
                process.Start();//开始
                //读取ffmpeg的错误流获取进度（ffmpeg所有输出信息输出错误流）
                Thread thread = new Thread(ReadProgress);
                thread.IsBackground = true;
                thread.Start();
                // Complete() runs once ffmpeg has ended; a failed run is an error and moves nothing.
                process.WaitForExit();//阻塞等待
                // ExitCode must be read before Close, which releases the process information it
                // comes from.
                int exitCode = process.ExitCode;
                process.Close();
                if (exitCode != 0) throw new Exception("ffmpeg: " + exitCode);
                Complete();
            }
            catch (Exception ex)
            {
                // isComplete is also set on failure so ReadProgress stops looping; isExit stays
                // false.
                isComplete = isError = true;
                errStr = ex.Message;
            }
        }

        /// <summary>
        /// 将多个输入文件合成视频，输出为空时重试
        /// </summary>
        void StartVideoAndAudio()
        {
            // Allows up to five extra ffmpeg runs while the temp output is empty; after that the
            // exit code decides.
            int retry = 0;
            while (true)
            {
                NewC.CheckDownloadDir(saveFilePath);
                string arguments = "";
                foreach (string item in files)
                {
                    // Inputs keep list order; with no -map, ffmpeg's default stream selection
                    // picks which of their streams reach the output.
                    arguments = arguments + "-i \"" + item + "\" ";
                }
                // -y lets a retry overwrite the empty temp file left by the previous attempt.
                arguments = arguments + "-c copy -y \"" + saveFilePathTemp + "\"";
                try
                {
                    process.StartInfo.FileName = ffmpeg;
                    process.StartInfo.Arguments = arguments;
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.RedirectStandardError = true;
                    process.Start();//开始
                    //读取ffmpeg的错误流获取进度（ffmpeg所有输出信息输出错误流）
                    Thread thread = new Thread(ReadProgress);
                    thread.IsBackground = true;
                    thread.Start();
                    process.WaitForExit();//阻塞等待
                    int exitCode = process.ExitCode;
                    process.Close();
                    // If ffmpeg wrote no temp file at all, FileInfo.Length throws and the run is
                    // reported as an error.
                    if (new FileInfo(saveFilePathTemp).Length == 0 && retry < 5)
                    {
                        retry++;
                        continue;
                    }
                    if (exitCode != 0) throw new Exception("ffmpeg: " + exitCode);
                    Complete();
                }
                catch (Exception ex)
                {
                    isComplete = isError = true;
                    errStr = ex.Message;
                }
                // Reached after a single finished attempt or an error; only the empty-output
                // branch loops.
                return;
            }
        }

        /// <summary>
        /// 读取ffmpeg.exe输出，解析进度
        /// </summary>
        void ReadProgress()
        {//正则解析，获取时长、时间戳
            // The reader stops once the worker thread has set isComplete.
            while (!isComplete)
            {
                try
                {
                    // At the end of the stream ReadLine returns null, so ToLower throws and the
                    // empty catch swallows it; reads after Close also land there until isComplete
                    // is set.
                    string data = process.StandardError.ReadLine();
                    data = data.ToLower();//大写转小写
                    // Lines are lower-cased first, so the patterns only need lower-case forms. The
                    // size written so far, in KB, is measured against length.
                    MatchCollection matches = Regex.Matches(data, "size= *([0-9]+)ki?b");
                    if (matches.Count > 0)
                    {
                        long size = Convert.ToInt64(matches[0].Groups[1].Value);

                        // With size 2048 and length 4096 this gives 50.
                        progress = ((float)size / (float)length) * 100;
                        // Capped because the output can be larger than the summed inputs, or
                        // length can be wrong for the single-file constructor.
                        if (progress > 100) progress = 100;

                        // Gives text such as "2048转换总大小4096，进度50".
                        progressStr = string.Format("{0}转换总大小{1}，进度{2}", size, length, progress);
                        Debug.WriteLine(progressStr);
                    }
                }
                catch { }
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// 完成：将临时文件移动为目标文件并删除源文件，失败时重试
        /// </summary>
        private void Complete()
        {
            // Complete() is reached from the worker thread once ffmpeg has ended well.
            if (isComplete)
            {
                return;
            }
            // Set before the move so the progress reader exits; a second call returns early.
            isComplete = true;
            // Retries every second until the move and deletions succeed, for example while the
            // target is locked.
            while (true)
            {
                try
                {
                    // File.Move throws if the destination exists, so any earlier output is removed
                    // first.
                    if (File.Exists(saveFilePath)) File.Delete(saveFilePath);
                    File.Move(saveFilePathTemp, saveFilePath);
                    // The filter tests only PublicConfig.Debug: in debug mode every source is
                    // kept, otherwise every source is deleted.
                    foreach (string item in files.Where(file => !PublicConfig.Debug))
                    {
                        File.Delete(item);
                    }
                    // Set only after the output is in place and the sources are handled.
                    isExit = true;
                    return;
                }
                catch (Exception ex)
                {
                    if (PublicConfig.Debug)
                    {
                        MessageBox.Show(ex.ToString());
                    }
                    Thread.Sleep(1000);
                }
            }
        }
    }
}
