/*
 * Downloads one file over HTTP by splitting it into byte ranges fetched in parallel, then joins
 * the pieces on disk. Start launches a background monitor and InitDownInfo. InitDownInfo resolves
 * candidate links through GetUrlList and GetDownUrls, learns the file size from the first link
 * that answers, checks disk space and starts one DownFile thread per range. Each DownFile splits
 * its range into chunks, fetches each chunk with DownloadPart into its own temp file, merges the
 * chunks into a per-thread file and reports to ClearUpTempFile; the last thread to report merges
 * all per-thread files into the final path. Callers watch the public flags, Progress, errorMsg and
 * moreMsg, while isPause doubles as the stop signal that OnExit and the worker loops obey.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using Common;
using Mode;
using RestSharp;
using Method = RestSharp.Method;

namespace Dal
{
    /// <summary>
    /// One instance handles one target file; partIndex picks which entry of the returned link list
    /// it fetches.
    /// </summary>
    public class MulitThreadDownload
    {
        /// <summary>
        /// Set both by a pause from outside and by failures; DownFile checks it between chunks and
        /// the read loop checks it per buffer, and once it is set the workers end through OnExit
        /// instead of continuing.
        /// </summary>
        public bool isPause;
        public bool isMerge;
        /// <summary>
        /// In DownFile it is set only when the failed chunk did not come from a pause, so a plain
        /// pause is not reported as an error.
        /// </summary>
        public bool isError;
        /// <summary>
        /// Set when the final merge finishes or when a complete file already exists at the target
        /// path.
        /// </summary>
        public bool isComplete;
        /// <summary>
        /// Marks the end of this download, set on completion and always at the end of OnExit.
        /// </summary>
        public bool isExit;
        /// <summary>
        /// Bytes counted so far across all threads; workers update it with Interlocked and take a
        /// failed attempt's bytes back out before retrying.
        /// </summary>
        public long allDownloadSize;
        /// <summary>
        /// Taken from the Content-Length of the first link that answers in GetDownUrls; zero until
        /// then.
        /// </summary>
        public long fileSize;
        public readonly int partIndex;
        private readonly Random _rand; //随机数
        private readonly JJDownInfo _downInfo; //下载信息
        private readonly string _downloadPath; //下载路径（最终路径）
        public string errorMsg; //错误信息
        public string moreMsg; //更多信息
        //进度 
        public float Progress
        { 
            // Percentage of allDownloadSize over fileSize, e.g. 250 of 1000 bytes gives 25; while
            // either value is still zero it reports 0 instead of dividing.
            get
            {
                float progress = 0;
                if (allDownloadSize != 0 && fileSize != 0)
                {
                    progress = (float) allDownloadSize/(float) fileSize*100;
                }else{
                    progress = 0;
                }
                return progress;
            }
        }

        private readonly string _logPath;//日志路径
        /// <summary>
        /// Per-thread temp paths in thread order, so merging them in list order rebuilds the file
        /// from the first range to the last.
        /// </summary>
        private readonly List<string> _tempFile;//临时文件列表
        /// <summary>
        /// Kept so OnExit can abort every worker.
        /// </summary>
        private readonly List<Thread> threads;//线程列表
        /// <summary>
        /// Last non-empty link list; GetUrlList falls back to it when a fresh probe finds no usable
        /// link.
        /// </summary>
        private List<string> _currentDownurls;//当前下载链接

        private readonly int _maxThreadNum;//可用线程数量
        /// <summary>
        /// Counts workers that have merged their chunks; read and changed only under _successLock.
        /// </summary>
        private int _successfulDownload;//所在线程成功下载
        private readonly object _successLock;//锁对象

        private long _saveLength;//保存长度
        /// <summary>
        /// Set by the link lookup; it switches the User-Agent and whether a Referer header is sent.
        /// </summary>
        private bool _currentIsMobileUrl;//当前是否为手机下载地址


        /// <summary>
        /// Every temp FileStream opened by DownloadPart, guarded by locking the list itself, so
        /// OnExit can close them from another thread.
        /// </summary>
        private readonly List<FileStream> _fileStreams;//文件流列表

        /// <summary>
        /// Static, so all instances share one delegate; GetUrlList reassigns it before each use.
        /// </summary>
        private static SystemDelegateFilterUrl _filterUrl;//链接筛选委托

        /// <summary>
        /// Only stores settings and creates empty collections; no network or file work happens
        /// until Start. The log file is named after the target file, e.g. a save path ending in
        /// a.mp4 logs to a.mp4.txt in the log directory.
        /// </summary>
        public MulitThreadDownload(string _savePath, JJDownInfo DInfo, int _partIndex = 0) //构造函数
        {
            _currentDownurls = new List<string>();

            _maxThreadNum = PublicConfig.MaxDownThreadNum; // 线程数

            _downloadPath = _savePath; //下载路径
            _logPath = PublicConfig.LogDir + "\\" + new FileInfo(_savePath).Name + ".txt";

            _successfulDownload = 0;
            _fileStreams = new List<FileStream>();
            _successLock = new object();
            _currentIsMobileUrl = false;
            _rand = new Random();
            _tempFile = new List<string>();
            _downInfo = new JJDownInfo();
            threads = new List<Thread>();
            _downInfo = DInfo;
            isPause = false;
            moreMsg = string.Empty;
            isMerge = false;
            partIndex = _partIndex;

            // Process-wide setting that raises how many concurrent HTTP connections one host may
            // get, so the parallel range requests are not queued behind each other.
            System.Net.ServicePointManager.DefaultConnectionLimit = 1024;
            errorMsg = string.Empty;
        }

        /// <summary>
        /// Appends the current time and the message as separate lines; any failure to write is
        /// swallowed, so logging can never stop a download.
        /// </summary>
        private void WriteLog(string message)
        {
            try
            {
                File.AppendAllText(_logPath, DateTime.Now + Environment.NewLine + message + Environment.NewLine);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns at once; both threads are background threads, so they end with the process.
        /// </summary>
        public void Start()//开始其他线程
        {
            WriteLog("开始下载->"+_downloadPath);
            var monitorThread = new Thread(MonitorExitPause) {IsBackground = true};
            monitorThread.Start();
            var initThread = new Thread(InitDownInfo) {IsBackground = true};
            initThread.Start();
        }

        /// <summary>
        /// Shuts this download down from any thread: it closes every registered temp stream, aborts
        /// every worker thread and sets isExit even if something in between throws. Each close and
        /// abort is tried on its own, so one failure does not skip the rest.
        /// </summary>
        private void OnExit()//当退出程序时
        {
            try
            {
                // Closing the streams first makes any write in progress fail, and that failure
                // ends the writer.
                lock (_fileStreams)
                foreach (FileStream fileStream in _fileStreams)
                {
                    try
                    {
                        fileStream.Close();
                    }
                    catch
                    {
                    }
                }


                foreach (Thread thread in threads)
                {
                    try
                    {
                        thread.Abort();
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
            finally
            {
                isExit = true;//设置主线程结束
            }
        }


        /// <summary>
        /// Writes a header straight into the non-public InnerCollection of a WebHeaderCollection
        /// through reflection, so the value is set without going through the collection's public
        /// setters. If the property or its value is missing, it does nothing.
        /// </summary>
        private static void GetWebHeaderCollectionNewWay(WebHeaderCollection myWebHeaderCollection, string name, string value)
        {
            PropertyInfo property =
                typeof (WebHeaderCollection).GetProperty("InnerCollection", BindingFlags.NonPublic | BindingFlags.Instance);
            if (property == null)
            {
                return;//没有找到属性
            }
            NameValueCollection nameValueCollection = property.GetValue(myWebHeaderCollection, null) as NameValueCollection;
            if (nameValueCollection != null) //不是null
            {
                nameValueCollection[name] = value; //使用NameValueCollection的设值器设置值
            }
        }

        /// <summary>
        /// Loops until the global PublicVar.IsExit flag is set, not this instance's isExit, so it
        /// keeps running after this download ends.
        /// </summary>
        private void MonitorExitPause()//监控退出暂停
        {
            while (!PublicVar.IsExit)
            {
                try
                {
                    Thread.Sleep(1000);
                    // Resetting this once a second is what releases the waits on _saveLength in
                    // DownloadPart.
                    _saveLength = 0;
                }
                catch
                {
                    //异常
                }//结束try
            }
        }




        /// <summary>
        /// Runs once on its own thread. GetUrlList must run first, because probing the links is
        /// what sets fileSize, which the existing-file check, the disk check and the range split
        /// all use.
        /// </summary>
        private void InitDownInfo()//初始化下载信息
        {
            fileSize = 0L;

            List<string> list = GetUrlList();//下载文件集

            StringBuilder urls = new StringBuilder();
            foreach (string url in list)
            {
                urls.Append(url + Environment.NewLine);
            }
            WriteLog("下载链接：" + urls.ToString());

            FileInfo fileInfo = new FileInfo(_downloadPath);//文件

            // A file already at the target path with exactly the expected length counts as done
            // and nothing is downloaded; Progress reads 100 before isComplete and isExit are set.
            if (fileInfo.Exists && fileInfo.Length == fileSize)//合并前文件长度相等
            {
                allDownloadSize = fileSize;//所有下载长度=文件长度
                Thread.Sleep(1100);
                isComplete = true;
                isExit = true;
                WriteLog("文件已存在");
                return;
            }

            // No link survived probing, so the download ends as an error before any worker starts.
            if (list.Count == 0)//不能下载的视频
            {
                errorMsg = "无法获取下载链接";
                isError = true;
                OnExit();
                isPause = true;
                WriteLog("无法获取下载链接");
                return;
            }

            if (NewC.GetHardDiskFreeSpace(_downloadPath) < fileSize)//磁盘空间不足
            {
                errorMsg = Language.GetMsg("DiskSpaceNotEnough");
                isError = true;
                OnExit();
                WriteLog(errorMsg);
                isPause = true;
                return;
            }

            WriteLog(string.Format("下载线程数：{0}", _maxThreadNum));
            // All per-thread temp names derive from this one base path, with the thread index
            // appended.
            string tempFilePath = NewC.GetTempFilePath(_downInfo.Pinfo);
            for (int i = 0; i < _maxThreadNum; i++)
            {
                string tempPath = string.Format("{0}_partIndex{1}.temp", tempFilePath, i);
                _tempFile.Add(tempPath);

                // Each of the _maxThreadNum workers gets fileSize/_maxThreadNum bytes, and the
                // last one also takes the remainder. For example, fileSize 1000 with 3 threads
                // gives 333 each with remainder 1, so the ranges are 0-332, 333-665 and 666-999.
                long partLength = fileSize/_maxThreadNum;//每个线程的长度

                long remainder = fileSize%_maxThreadNum;//余数

                List<long> bounds = new List<long>
                {
                    i*partLength//切线程
                };
                if (_maxThreadNum - 1 == i)//最后一个线程
                {
                    // The last range ends at i*partLength+partLength+remainder-1, which equals
                    // fileSize-1. The other ranges end one byte before the next one starts, so the
                    // ranges neither overlap nor leave gaps.
                    bounds.Add(i*partLength + partLength + remainder - 1);
                }
                else
                {
                    bounds.Add(i*partLength + partLength - 1);
                }
                long[] range = new[]
                {
                    bounds[0],
                    bounds[1]
                };


                WriteLog(string.Format("开始新进程下载线程 从{0}到{1}", bounds[0], bounds[1]));

                // Each worker gets its temp path and inclusive range packed in an object array,
                // which DownFile unpacks in the same order.
                Thread thread = new Thread(DownFile) {IsBackground = true};
                threads.Add(thread);
                thread.Start(new object[]
                {
                    tempPath,
                    range
                });
                // Workers are started one second apart.
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Worker body for one range. It fetches the range chunk by chunk, each into its own file,
        /// through DownloadPart, which gets a freshly resolved link list for every chunk. On
        /// success it merges the chunks in order into its temp path and reports to ClearUpTempFile;
        /// on a failure it sets the error fields and stops every thread through OnExit.
        /// </summary>
        private void DownFile(object o)
        {
            string path = (o as object[])[0] as string;
            long[] range = (o as object[])[1] as long[];
            // length is one less than the byte count because both bounds are inclusive.
            long length = range[1] - range[0];
            long left = length;
            // Chunk size in bytes, from PublicConfig.DLength given in megabytes.
            long chunkSize =  (long) (PublicConfig.DLength*1024.0*1024.0);
            List<string> chunkPaths = new List<string>();//分段临时文件

            while (left >= 0L)
            {
                // A pause seen between chunks ends this worker and, through OnExit, all the
                // others.
                if (isPause)
                {
                    OnExit();
                    return;
                }
                // Each chunk covers chunkSize bytes, counting from the range start. With DLength 1
                // (1048576 bytes) and range[0] 0, the first chunk is 0-1048575 and the second is
                // 1048576-2097151, and any chunk is clamped to range[1].
                long end = length - left + chunkSize + range[0] - 1L;
                if (end > range[1])
                {
                    end = range[1];
                }
                long[] subRange = new[]
                {
                    length - left + range[0],
                    end
                };
                // left drops by a whole chunk even when the chunk was clamped, so after the last
                // chunk it goes negative and the loop ends; at 0 one byte, range[1], is left.
                left -= chunkSize;

                // The chunk file name carries its own byte bounds, e.g.
                // base_partIndex0_0-1048575.temp, so a chunk file left from an earlier run with
                // the right length is reused by DownloadPart instead of fetched again.
                string chunkPath = string.Format("{0}_{1}-{2}.temp", path.Replace(".temp", ""), subRange[0], subRange[1]);
                chunkPaths.Add(chunkPath);

                // GetUrlList runs again for every chunk, so different chunks may come from
                // different links.
                if (!DownloadPart(GetUrlList(), chunkPath, subRange))
                {
                    errorMsg = "下载失败";
                    if (!isPause)
                    {
                        isError = true;
                    }
                    OnExit();
                    isPause = true;
                    WriteLog(path + "下载失败");
                    return;
                }
            }

            MergeFile(path, chunkPaths);
            ClearUpTempFile();
        }

        /// <summary>
        /// Called once by each worker after its own merge. Under _successLock it counts finished
        /// workers, and only the call that brings the count to _maxThreadNum merges all per-thread
        /// files into the final path, so the final merge runs once and after every part is on disk.
        /// With 3 threads, the first two calls only raise the count to 1 and 2.
        /// </summary>
        private void ClearUpTempFile()
        {
            WriteLog("进入同步区");
            bool lockTaken = false;
            try
            {
                // Monitor.Enter with lockTaken lets the finally release the lock only if it was
                // actually acquired.
                Monitor.Enter(_successLock, ref lockTaken);

                //修改_successfulDownload
                _successfulDownload++;

                //检查是否所有的下载线程已经全部完成任务
                if (_successfulDownload == _maxThreadNum)
                {
                    MergeFile(_downloadPath, _tempFile);

                    isComplete = true; //标记整个下载过程已经完成
                    isExit = true;
                    WriteLog("下载完成");
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(_successLock);
                }
            }
        }



        /// <summary>
        /// Probes each candidate link with a real request and keeps only those whose Content-Length
        /// equals fileSize; while fileSize is still zero, the first link that answers sets it. For
        /// example, if the first reply reports 5000 bytes and a second 4999, only the first is
        /// kept. A link that throws or times out after 10 seconds is skipped silently.
        /// </summary>
        private void GetDownUrls(List<string> tempUrl, List<string> downUrls)
        {
            foreach (string url in tempUrl)
            {
                try
                {
                    HttpWebRequest webRequest = (HttpWebRequest) WebRequest.Create(url);
                    webRequest.Timeout = 10000;
                    webRequest.ReadWriteTimeout = 10000;
                    if (_currentIsMobileUrl)
                    {
                        webRequest.UserAgent = PublicConfig.HTTP_UserAgentMobile;
                    }
                    else
                    {
                        webRequest.UserAgent = PublicConfig.HTTP_UserAgent;
                        // Desktop requests also send the video page for this Av number as Referer.
                        webRequest.Referer = $"https://www.bilibili.com/video/av{_downInfo.Pinfo.Av}";
                    }
                    HttpWebResponse httpWebResponse = (HttpWebResponse) webRequest.GetResponse();
                    if (fileSize == 0L)
                    {
                        fileSize = httpWebResponse.ContentLength;
                    }
                    if (httpWebResponse.ContentLength == fileSize)
                    {
                        downUrls.Add(url);
                    }
                    // Only the headers are needed, so the request is aborted and the response
                    // closed without reading the body.
                    webRequest.Abort();
                    httpWebResponse.Close();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Resolves the link list for this part and returns only probed, size-matching links, with
        /// non-mcdn hosts ahead of mcdn ones. It loops, waiting 5 seconds per round, until some
        /// list is non-empty, either freshly probed or the last good one; any exception returns the
        /// last good list, which may be empty.
        /// </summary>
        private List<string> GetUrlList() //获得url列表
        {
            try
            {
                int tries = 0;
                List<string> urls;
                List<string> downUrls;
                while (true)
                {
                    BiliDownInfo biliDownInfo = null;
                    // tries is not reset inside the outer loop, so there are at most 10 GetDownInfo
                    // calls in total. After that an empty Durls reaches the indexing below, and
                    // the catch returns the last known links.
                    while ((biliDownInfo == null || biliDownInfo.Durls.Count == 0) && tries++ < 10)
                    {
                        biliDownInfo = Bilibili.GetDownInfo(_downInfo.Pinfo,
                            _downInfo.Have1080P && _downInfo.Is1080P);
                        _currentIsMobileUrl = biliDownInfo.IsMobile;
                        // For a plain download where more entries exist and the first holds video
                        // and audio together, only the last entry is kept.
                        if (_downInfo.Type == DownType.download && biliDownInfo.Durls.Count > 1 &&
                            biliDownInfo.Durls[0].VideoAndAudio)
                        {
                            DownInfoDurl downInfoDurl = biliDownInfo.Durls[biliDownInfo.Durls.Count - 1];
                            biliDownInfo.Durls = new List<DownInfoDurl> {downInfoDurl};
                        }
                        if (biliDownInfo.Durls.Count == 0)
                        {
                            Thread.Sleep(1000);
                        }
                    }
                    urls = new List<string>(); //用于返回的下载链接
                    downUrls = new List<string>();
                    var mcdnUrls = new List<string>(); //mcdn链接
                    // partIndex picks the entry, so each instance fetches one entry of the
                    // returned list.
                    foreach (string text in biliDownInfo.Durls[partIndex].Urls)
                    {
                        //根据URL判断是否是mcdn视频
                        Uri uri = new Uri(text);
                        if (!uri.Host.ToLower().Contains("mcdn"))
                        {
                            urls.Add(text);
                        }
                        else
                        {
                            mcdnUrls.Add(text);
                        }
                    }
                    urls.AddRange(mcdnUrls);//mcdn链接放到最后

                    _filterUrl = new SystemDelegateFilterUrl(GetDownUrls);
                    _filterUrl(urls, downUrls);
                    // An empty probe result keeps the previous good list; a non-empty one replaces
                    // it.
                    if (downUrls.Count == 0)
                    {
                        downUrls = _currentDownurls;
                    }
                    else
                    {
                        _currentDownurls = downUrls;
                    }
                    if (downUrls.Count != 0)
                    {
                        break;
                    }
                    Thread.Sleep(5000);
                }
                Debug.WriteLine("当前下载链接" + downUrls[0]);
                return downUrls;
            }
            catch
            {
                return _currentDownurls;
            }
        }

        /// <summary>
        /// Fetches the inclusive byte range into the file at path and returns true only when the
        /// file holds exactly range[1]-range[0]+1 bytes. Each attempt recreates the file and asks
        /// the first link for the whole range; after a short download the first link moves to the
        /// end and the attempt repeats after 6 seconds, up to the error limit. It returns false at
        /// once when there are no links, when isPause is set, or when anything throws.
        /// </summary>
        private bool DownloadPart(List<string> downUrls, string path, long[] range) //下载核心
        {
            try
            {
                long counter = 0L; //已下载长度

                Common.NewC.CheckDownloadDir(path);

                if (downUrls.Count == 0) //无链接可下载->下载失败
                {
                    WriteLog("无链接可下载->下载失败");
                    return false;
                }
                if (isPause) return false;//暂停

                long length = range[1] - range[0]; //获得下载长度
                counter = 0L;//已下载长度归零
                int exception = 0;//错误次数

                while (counter < length)
                {
                    // Before each attempt, bytes counted by a failed earlier attempt are taken
                    // back out of allDownloadSize, so retried bytes are not counted twice. On the
                    // first pass counter is zero and nothing changes.
                    Interlocked.Add(ref allDownloadSize, -counter);//从下载长度中移除已下载
                    counter = 0L;

                    FileInfo fileInfo = new FileInfo(path);
                    // Range bounds are inclusive, so a complete chunk holds length+1 bytes.
                    if (fileInfo.Exists && fileInfo.Length == length + 1)//临时文件存在且长度符合
                    {
                        Interlocked.Add(ref allDownloadSize, fileInfo.Length);//添加到下载长度
                        WriteLog(path + "临时文件已存在");
                        return true;
                    }

                    // FileMode.Create truncates any partial file, so every attempt writes the
                    // chunk from its first byte.
                    FileStream fileStream = new FileStream(path, FileMode.Create);
                    // Registered so OnExit can close it and make a pending write fail.
                    lock (_fileStreams) _fileStreams.Add(fileStream);

                    RestClient client = new RestClient(downUrls[0]) {ReadWriteTimeout = 15000, Timeout = 15000};

                    var request = new RestRequest(Method.GET);
                    request.AddHeader("Cookie", PublicConfig.BilibiliCookie);

                    if (_currentIsMobileUrl)
                    {
                        client.UserAgent = PublicConfig.HTTP_UserAgentMobile;
                    }
                    else
                    {
                        client.UserAgent = PublicConfig.HTTP_UserAgent;
                        request.AddHeader("Referer", $"https://www.bilibili.com/video/av{_downInfo.Pinfo.Av}");
                    }

                    // Both bounds are inclusive, as HTTP Range defines them, e.g. bytes=0-1048575
                    // asks for 1048576 bytes.
                    request.AddHeader("Range", $"bytes={range[0]}-{range[1]}");

                    // RestSharp hands the response body stream to this callback, which copies it
                    // to the temp file in reads of up to 10240 bytes while raising counter and
                    // allDownloadSize.
                    request.ResponseWriter = stream =>
                    {
                        int bufferSize = 10240;
                        byte[] buffer = new byte[bufferSize]; //单次写入长度10Kb

                        int readBytesSize = stream.Read(buffer, 0, bufferSize); //从流中读取指定个字节

                        while (readBytesSize > 0)
                        {
                            // Returning here leaves the chunk short; the check after Execute then
                            // sees isPause and gives up.
                            if (isPause)
                            {
                                return; //退出线程，断开所有连接
                            }

                            // With a speed limit set, this thread sleeps in 100 ms steps while the
                            // shared PublicVar.DownLength exceeds NewMaxSpeed megabytes, then adds
                            // its own read to that total.
                            if (PublicConfig.NewMaxSpeed > 0)
                            {
                                while (PublicVar.DownLength > PublicConfig.NewMaxSpeed*1024*1024) //速度大于限制值
                                {
                                    Thread.Sleep(100); //使用sleep来降低下载值
                                }
                                PublicVar.DownLength += readBytesSize;
                            }

                            // This wait depends on _saveLength staying at or below 350 KB.
                            // MonitorExitPause sets it back to zero every second.
                            while (_saveLength > 1024*350)
                            {
                                Thread.Sleep(100);
                            }

                            try
                            {
                                fileStream.Write(buffer, 0, readBytesSize);
                            }
                            catch
                            {
                                // The chunk stays short, so it is downloaded again.
                                return;
                            }//临时文件无法写入
                            //增加已下载大小
                            Interlocked.Add(ref allDownloadSize, readBytesSize);
                            counter = counter + readBytesSize;
                            readBytesSize = stream.Read(buffer, 0, bufferSize);
                        }
                    };


                    // Execute returns after the callback finishes or the request fails; the
                    // response object is not inspected, only counter.
                    IRestResponse restResponse = client.Execute(request);//运行
                    fileStream.Close();
                    if (isPause)
                    {
                        return false;//处于暂停状态，结束线程工作
                    }

                    //判断下载是否完成
                    if (counter == length + 1)
                    {
                        WriteLog(path + "下载完成");
                        return true;
                    }

                    //没有下载完成，重新尝试下载
                    if (exception++ >= PublicConfig.MaxDownloadErrorNum)
                    {
                        WriteLog(string.Format("{0}第{1}次下载失败", path, PublicConfig.MaxDownloadErrorNum));
                        return false;
                    }
                    //把链接放到后面，避免下载错误链接
                    string url = downUrls[0];
                    downUrls.Remove(url);
                    downUrls.Add(url);
                    Thread.Sleep(6000);
                }


                //如果下载失败，记录日志
                WriteLog(string.Format("{0}第{1}/{2}次下载失败", path, exception, PublicConfig.MaxDownloadErrorNum));
                if (exception%5 == 0)
                {
                    downUrls = GetUrlList();
                    WriteLog("重新获得视频链接");
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Concatenates the given files in list order into path, overwriting it, and deletes each
        /// source afterwards unless PublicConfig.Debug is set. A file that cannot be opened or read
        /// is retried every second until it succeeds or PublicVar.IsExit is set.
        /// </summary>
        private void MergeFile(string path, List<string> files)//合并文件
        {
            moreMsg = "合并文件";
            Common.NewC.CheckDownloadDir(path);
            FileInfo fileInfo = new FileInfo(path);
            if (fileInfo.Directory != null && !fileInfo.Directory.Exists)
                fileInfo.Directory.Create();
            Stream outStream = new FileStream(path, FileMode.Create);//合并后的文件
            using (BinaryWriter binaryWriter = new BinaryWriter(outStream))
            {
                int count = 0;
                int allCount = files.Count;
                foreach (string fileTemp in files)
                {
                    moreMsg = $"正在合并第{++count}/{allCount}个缓存文件";
                    while (!PublicVar.IsExit)
                    {
                        try
                        {
                            using (FileStream fileStream = new FileStream(fileTemp, FileMode.Open))
                            {
                                using (BinaryReader binaryReader = new BinaryReader(fileStream))
                                {
                                    // Block size is the smaller of 100 KB and the file length;
                                    // ReadBytes returns only what is left on the last read, e.g. a
                                    // 250000-byte file is copied as 102400, 102400 and 45200
                                    // bytes.
                                    int readSize = (fileStream.Length < 102400) ? (int) fileStream.Length : 102400; //取得单次读取长度
                                    long left = fileStream.Length; //剩余长度
                                    while (left > 0L)
                                    {
                                        binaryWriter.Write(binaryReader.ReadBytes(readSize)); //多次压内容到最终文件
                                        left -= readSize;
                                    }
                                    if (binaryReader != null)
                                    {
                                        binaryReader.Close();
                                    }
                                }
                                if (fileStream != null)
                                {
                                    fileStream.Close();
                                }
                            } //读取缓存文件到内存，往最终文件写内容
                            try
                            {
                                //for debug
                                if (!PublicConfig.Debug)
                                {
                                    File.Delete(fileTemp); //删除临时文件
                                }
                            }
                            catch (Exception ex)
                            {
                                //无法删除临时文件
                                WriteLog("无法删除临时文件：" + ex.Message + "-->" + fileTemp);//记录日志
                            }//结束try
                            // Leaves the retry loop once this file has been copied.
                            break;
                        }
                        catch (Exception ex2)
                        {
                            //无法合并文件
                            GC.Collect();
                            GC.Collect();
                            Thread.Sleep(1000);
                            WriteLog("合并异常：" + ex2.Message + "-->" + fileTemp);
                            //记录日志
                        }
                    }
                }
                if (binaryWriter != null)
                {
                    binaryWriter.Close();
                }
                WriteLog(path + "合并完成");
            }
        }



        /// <summary>
        /// Signature of the link filter: it reads candidate links from the first list and adds
        /// accepted ones to the second.
        /// </summary>
        public delegate void SystemDelegateFilterUrl(List<string> tempUrl, List<string> downUrls);
    }
}
