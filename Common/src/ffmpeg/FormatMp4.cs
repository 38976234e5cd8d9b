/*
 * Renames a source video to a ".tmp" sibling, then runs ffmpeg on a background thread to write a
 * copy of its video stream back to the original path. A second thread reads ffmpeg's standard
 * error, parsing the "duration:" and "time=" fields into the public progress fields. Callers
 * construct the object, which does the rename, then call Start and poll isComplete, isError,
 * errStr, progress and progressStr. Finish and the error path both leave a file at the original
 * path and remove the temp copy.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Common.ffmpeg
{
    public class FormatMp4
    {
        public bool isComplete;//转码是否完成

        public bool isExit;//退出线程

        public bool isError;//转码是否出错

        public string errStr;//错误信息

        public string progressStr;//转码进度

        public float progress;//转码进度

        private readonly string filepath;//视频保存路径
        private readonly string tempFilepath;//视频临时文件保存路径
        private readonly string ffmpegFilepath;//ffmpeg.exe文件路径

        private long duration; //视频时间长度
        private Process process;
        //构造函数 传入文件路径
        public FormatMp4(string _fromFilePath)
        {
            // For "a.mp4" the source becomes "a.mp4.tmp"; a leftover temp file is deleted first
            // because File.Move throws when the destination already exists.
            string newFile = _fromFilePath + ".tmp";
            if (File.Exists(newFile))
            {
                File.Delete(newFile);
            }
            File.Move(_fromFilePath, newFile); // 重新命名文件

            this.progressStr = "";
            this.tempFilepath = newFile;
            this.filepath = _fromFilePath;
            
            this.duration = 0L;
            this.process = new Process();
            this.ffmpegFilepath = PublicConfig.FFMPEGFilePath;
            this.errStr = "";   

        }

        //取得命令
        private string GetInputArgs(List<string> order)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string l in order)
            {
                // Each path is quoted and followed by a space, so ["a","b"] gives: -i "a" -i "b" .
                sb.Append("-i \"" + l + "\" ");
            }
            return sb.ToString();
        }

        //开始转码
        public void Start()
        {
            Thread thread = new Thread(RunConversion);
            thread.IsBackground = true;
            thread.Start();
        }
        /// <summary>
        /// 运行ffmpeg.exe执行转换
        /// </summary>
        private void RunConversion()
        {
            //文件目录不存在则创建文件夹
            NewC.CheckDownloadDir(this.filepath);
            try
            {
                //推进程开始信息
                this.process.StartInfo.FileName = this.ffmpegFilepath;
                // -y lets ffmpeg overwrite the original path, and -c:v copy copies the video
                // stream without re-encoding it; the temp file is the input.
                this.process.StartInfo.Arguments = string.Concat(new string[]
                {
                    "-y -i \"",
                    this.tempFilepath,
                    "\" -c:v copy -threads 8 \"",
                    this.filepath,
                    "\""
                });
                //是否启动shell启动程序
                this.process.StartInfo.UseShellExecute = false;
                //启动程序的时候不显示dos窗口
                this.process.StartInfo.CreateNoWindow = true;
                //用于标准错误输出的命令
                this.process.StartInfo.RedirectStandardError = true;
                //启动进程，如果新启动一个进程，返回true，如果没有启动新进程，只给当前进程新分配了资源，返回false
                process.Start();
                //启动读取进度线程
                Thread readThread = new Thread(new ThreadStart(ReadProgress));
                readThread.IsBackground = true;
                // The reader thread starts only after process.Start, since StandardError is
                // available only once the process is running.
                readThread.Start();
                process.WaitForExit();
                // ExitCode is read before Close, which releases the process information.
                int exitCode = this.process.ExitCode;
                this.process.Close();
                // A nonzero exit goes to the catch block, which puts the source back.
                if (exitCode != 0) throw new Exception("ffmpeg: " + exitCode);
                Finish();
            }
            catch (Exception ex)
            {
                // The source goes back to its own path, over any partial output. Setting
                // isComplete as well ends the ReadProgress loop.
                if (File.Exists(this.tempFilepath))
                {
                    File.Delete(this.filepath);
                    File.Move(this.tempFilepath, this.filepath);
                }
                this.isComplete = (this.isError = true);
                this.errStr = ex.Message;
            }
        }

        //读取错误输出流 解析进度
        private void ReadProgress()
        {
            while (!this.isComplete)
            {
                try
                {
                    // At end of stream ReadLine returns null, so ToLower throws; the empty catch
                    // swallows this and the loop keeps polling every 10 ms until isComplete is
                    // set.
                    string text = this.process.StandardError.ReadLine();
                    // "duration: 00:01:30.50," captures "00:01:30.50", which ParseTime turns into
                    // 90 seconds.
                    MatchCollection matchCollection = Regex.Matches(text.ToLower(), "duration: (?<time>.*?),");
                    if (matchCollection.Count > 0)
                    {
                        this.duration = this.ParseTime(matchCollection[0].Groups[1].Value);
                    }
                    matchCollection = Regex.Matches(text.ToLower(), "time=(?<time>.*?)bitrate");
                    if (matchCollection.Count > 0)
                    {
                        long time = this.ParseTime(matchCollection[0].Groups[1].Value);
                        // For time 45 and duration 90 this gives 50.
                        this.progress = ((float)time / (float)this.duration) * 100f;  //进度条
                        this.progressStr = string.Format("{0}/{1} {2}%", time, this.duration, this.progress);
                        // The match runs from "time=" to "bitrate", so it contains "speed" only
                        // when speed appears before bitrate on that line.
                        if (matchCollection[0].ToString().Contains("speed"))
                        {
                            Finish();
                        }
                    }
                }
                catch
                {
                }
                Thread.Sleep(10);
            }
        }

        private void Finish()
        {
            // Both RunConversion and ReadProgress can call Finish, and this guard makes the second
            // call do nothing.
            if (this.isComplete)
            {
                return;
            }
            // If ffmpeg wrote no output, the temp file is moved back so the original path still
            // holds the source.
            if (!File.Exists(this.filepath))
            {
                File.Move(this.tempFilepath, this.filepath);
            }
            if (File.Exists(this.tempFilepath))
            {
                File.Delete(this.tempFilepath);
            }
            this.isComplete = true;
            this.isExit = true;
        }
        //拼接时间信息
        private long ParseTime(string time)
        {
            // The fixed date lets Convert.ToDateTime parse a bare clock string; only the time of
            // day is kept and the cast drops fractions, so "00:01:30.50" gives 90.
            time = "2016-12-01 " + time;
            DateTime dateTime = Convert.ToDateTime(time);
            return (long)dateTime.TimeOfDay.TotalSeconds;
        }
    }
}
