/*
 * Holds the program's shared settings as static members: folder and file paths under
 * Application.StartupPath, update and service URLs, and runtime switches that other code reads and
 * changes. Static field initializers run in text order before the static constructor body, so
 * derived paths such as ImgTempDir or LanguageSaveFile can use fields declared above them, and
 * ConfigDir is already set when the constructor creates it. URLs that append RandomMinute or
 * Random get that value once, at type initialization. A few properties add behaviour: the Bilibili
 * cookie is cached and kept encrypted on disk, LogData passes one message at a time from writer to
 * reader, and the ffmpeg MD5 is fetched over HTTP on first use.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Threading;

namespace Common
{
    /// <summary>
    /// Every member is static or const, so the struct serves only as a container and is never
    /// instantiated to read settings.
    /// </summary>
    public struct PublicConfig
    {
        // A fresh install has no config folder, and the code saves into it.
        static PublicConfig()
        {
            // Directory.CreateDirectory does nothing if the folder already exists and also creates
            // any missing parent folders, so this is harmless on every later start.
            Directory.CreateDirectory(ConfigDir);
        }

        #region 文件或URL路径

        //公共文件目录
        public static readonly string ConfigDir = Application.StartupPath + @"\config";

        /// <summary>
        /// aria2目录
        /// </summary>
        public static readonly string OrderExeDir = Application.StartupPath + @"\aria2";

        //更新目录
        public static readonly string UpdateDir = Application.StartupPath + @"\autoUpdate";

        /// <summary>
        /// Language files live beside the executable rather than in the config folder.
        /// </summary>
        public static readonly string LanguageDir = Application.StartupPath + @"\language";

        /// <summary>
        /// Built from LanguageDir, which works only because LanguageDir is declared, and so
        /// initialized, earlier in the struct.
        /// </summary>
        public static readonly string LanguageSaveFile = LanguageDir + @"\save.ini";

        public static readonly string LogDir = Application.StartupPath + @"\logs";

        //判断是否为调试模式
        public static readonly bool Debug = File.Exists(Application.StartupPath + @"\debug");

        /// <summary>
        /// Like Debug, this checks only whether a file named showlog exists next to the executable;
        /// its content is ignored. It is read once at type load and also gates the LogData setter.
        /// </summary>
        public static readonly bool ShowLog = File.Exists(Application.StartupPath + @"\showlog");

        public static readonly string HttpProt = Environment.OSVersion.Version.Major < 6 ? "http://" : "https://";
        /// <summary>
        /// 视频下载路径
        /// </summary>
        public static string DownloadDir = Application.StartupPath + @"\download"; //视频默认下载目录

        /// <summary>
        /// 随机数字串
        /// </summary>
        public static string Random
        {
            // NextDouble returns a value in [0, 1); the invariant culture guarantees a '.'
            // separator, so Substring(2) drops the leading "0." and leaves only the digits, e.g.
            // 0.58317 gives "58317".
            get { return PublicVar.Random.NextDouble().ToString(System.Globalization.CultureInfo.InvariantCulture).Substring(2); }
        }

        /// <summary>
        /// 按分钟变化的时间串
        /// </summary>
        public static string RandomMinute
        {
            // Twelve digits at minute precision, so every call within the same minute returns the
            // same string. The URL fields below call it during type initialization, which fixes
            // their "rand" value for the rest of the run.
            get { return DateTime.Now.ToString("yyyyMMddHHmm"); }
        }

        //临时目录
        public static readonly string TempDir = Application.StartupPath + @"\temp";

        /// <summary>
        /// 图片解析临时目录
        /// </summary>
        public static readonly string ImgTempDir = TempDir + @"\img";

        /// <summary>
        /// <para>True为原声mp3,type值为8</para>
        /// <para>False为转码后,取type值为4的低音质mp3</para>
        /// </summary>
        public const bool HighQualityAudio = true;

        //检测要更新文件的网址
        public static readonly string UpdateUrl = @"http://update.example/updateinfo.txt?rand=" + RandomMinute;

        //综合管理
        public static string ControlUrl = @"http://update.example/control.txt?rand=" + RandomMinute;

        //是否动画下载
        public static bool AnimeDownload = true;

        //是否1080下载
        public static bool _1080Download = true;

        /// <summary>
        /// 用来覆盖更新 .exe文件
        /// </summary>
        public static string UpdateBatFilePath = Application.StartupPath + @"\updateExe.bat";//自动更新BAT文件
        /// <summary>
        /// Holds only the XML declaration and the opening LIST tag; the matching closing tag is not
        /// part of this string.
        /// </summary>
        public static string DownloadUrlStart = @"<?xml version=""1.0"" ?><LIST>";

        /// <summary>
        /// Built once at type initialization like the other update URLs, so its rand parameter does
        /// not change while the program runs.
        /// </summary>
        public static readonly string AutoUpInfo = @"http://update.example/changelog.xml?rand=" + RandomMinute;

        //FFMpeg文件地址
        public static readonly string FFMPEGFilePath = OrderExeDir + @"\ffmpegx.exe"; //文件提取路径

        //ffmpeg自动更新开关
        public static string FFMPEGAutoUpdate = OrderExeDir + @"\ffmpegxupdate.json";

        //Ffmpeg地址
        public static string FFMPEGUpdateUrlPath = @"http://update.example/ffmpeg.txt?rand=" + RandomMinute;

        //Unzip.exe文件目录
        public static readonly string UnzipFilePath = Application.StartupPath + @"\unzip.exe";

        //检测unzip.exe文件是否在线更新的网址
        public static readonly string UnzipUrlPath = @"http://update.example/unzip.txt?rand=" + RandomMinute;

        //检测FFmepg文件的MD5值
        public static readonly string FFMPEGFileMD5Url = @"https://update.example/ffmpegmd5.txt?rand=" + RandomMinute;

        //Danmu2Ass控制台程序
        public static readonly string Danmu2AssFilePath = OrderExeDir + @"\Danmu2Ass.exe";//弹幕转换Ass字幕的程序路径

        //IronPython modules目录
        public static readonly string IronPythonModules = OrderExeDir + @"\python\Lib";

        //Microsoft.Scripting.Metadata.dll
        public static readonly string MicrosoftDynamic = OrderExeDir + @"\Microsoft.Dynamic.dll";
        /// <summary>
        /// Like the other scripting libraries, this DLL is expected inside the aria2 folder, not
        /// beside the executable.
        /// </summary>
        public static readonly string MicrosoftScriptingAspNet = OrderExeDir + @"\Microsoft.Scripting.AspNet.dll";
        public static readonly string MicrosoftScripting = OrderExeDir + @"\Microsoft.Scripting.dll";
        //检测_Microsoft.Scripting.Metadata.dll文件版本的URL地址
        public static string MicrosoftScriptingMetadataUrlPath = @"http://update.example/metadata.txt?rand=" + RandomMinute;
        /// <summary>
        /// Local copy of the library whose version is checked through
        /// MicrosoftScriptingMetadataUrlPath above.
        /// </summary>
        public static readonly string MicrosoftScriptingMetadata = OrderExeDir + @"\Microsoft.Scripting.Metadata.dll";

        //Curl路径 设定
        public static string CurlDownUrl = @"http://update.example/curl.txt?rand=" + RandomMinute;
        /// <summary>
        /// Companion to CurlDownUrl, pointing at the info for the certificate bundle stored at
        /// CurlSSLPath.
        /// </summary>
        public static string CurlSSLDownUrl = @"http://update.example/curlssl.txt?rand=" + RandomMinute;
        public static bool CurlDownType = false;

        #endregion


        #region 相关 风格路径
        //BG-Image 大厅皮肤接口
        public static readonly string BgInfoUrl = @"http://update.example/wallpaper.txt?rand=" + RandomMinute;

        //江湖相关
        public static readonly string JoinUsUrl = @"http://update.example/joinus.txt?rand=" + RandomMinute;

        //广告info页面
        public static readonly string AdJsonUrl = @"http://update.example/ad.json?rand=" + RandomMinute;

        //皮肤配置文件
        public static readonly string BgConfigPath = ConfigDir + @"\wallpaper.xml"; //BG配置文件路径
        //皮肤图片
        public static readonly string BgImagePath = ConfigDir + @"\wpDescribe.jpg";

        //自定义下载皮肤目录
        public static readonly string DIYBgPath = ConfigDir + @"\bg_diydownload.jpg";

        //CNZZ
        public static readonly string CNZZUrl = @"https://s.cnzz.com/z_stat.php?id=YOUR_CNZZ_ID&v=" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(3);

        //DefLength
        public static readonly double DLength = 5;

        #endregion

        #region 公开项
        //ConfigFile
        public static readonly string ConfigFilePath = ConfigDir + @"\config.ini";//程序配置文件

        //ShowFile
        public static readonly string ShowFilepath = Application.StartupPath + @"\ForceShow.pin"; //强制显示文件路径

        //TaskBlank
        public static bool TaskBlank = true;

        //是否下载弹幕
        public static bool GetBarrage = false;

        //curl.exe文件目录
        public static readonly string CurlPath = OrderExeDir + @"\curlv1.exe";

        //curl.exe文件的MD5值
        public static string CurlMd5 = "";

        //curl.exe SSL文件目录
        public static readonly string CurlSSLPath = OrderExeDir + @"\curl-ca-bundle.crt";

        //curl.exe SSL文件的MD5值
        public static string CurlSSLMd5 = "";

        // Show: Tips
        public static bool ForcedEnabled = false;

        /// <summary>
        /// <para>最大任务数</para>
        /// </summary>
        public static int MaxTask = 1;

        //任务数锁定
        public static object NowTask_lock = new object();

        //当前任务
        public static int NowTask = 0;

        //V 抓取合并的最大数
        public static int MaxDownThreadNum = 3;

        //速率开关
        public static bool speedMode = true;

        //限速开关
        public static float MaxSpeed = 1.5f;

        //任务失败数
        public static int MaxDownloadErrorNum = 60;

        public static float NewMaxSpeed = 0;

        /// <summary>
        /// 下载消息开关
        /// </summary>
        public static bool ShowDownTips = true;

        /// <summary>
        /// 完成时开关
        /// </summary>
        public static bool PlayDownedSound = false;

        /// <summary>
        /// 历史
        /// </summary>
        public static string HistoryPath = ConfigDir + @"\HistoryPath.ini";

        /// <summary>
        /// Kept beside HistoryPath in the config folder under a separate file name.
        /// </summary>
        public static string HistoryListPath = ConfigDir + @"\HistoryPathList.ini";

        /// <summary>
        /// 监听剪切板
        /// </summary>
        public static bool MonitorClip = true;

        /// <summary>
        /// 监听剪切板视频开关
        /// </summary>
        public static bool MonitorClip_AutoOpen = false;

        /// <summary>
        /// 最小化 是否自动隐藏
        /// </summary>
        public static bool LowProfile = false;

        /// <summary>
        /// ProcessFIPS.exe目录
        /// </summary>
        public static string CloseFIPSPath = OrderExeDir + @"\processfips.exe";

        //FIPS文件最小尺寸
        public static int CloseFIPSFileLength = 11264;

        //FIPS检测URL
        public static string CloseFIPSUrl = @"https://update.example/processfips.exe?rand=" + new System.Random().NextDouble().ToString();


        /// <summary>
        /// b站cookies存储路径
        /// </summary>
        public static string BilibiliCookieFilePath = ConfigDir + @"\bilibilicookie.ini";
        /// <summary>
        /// An empty string marks "not loaded yet", so the getter tries the file again while this
        /// stays empty.
        /// </summary>
        private static string _bilibiliCookie = "";
        public static string BilibiliCookie
        {
            get
            {
                // Any failure while reading or decrypting is swallowed, and the getter returns
                // whatever is cached, which is "" if nothing was loaded.
                try
                {
                    // The file is read only when the cache is empty. A missing file, or one that
                    // decrypts to "", therefore leads to another disk read on the next access.
                    if (_bilibiliCookie == "" && File.Exists(BilibiliCookieFilePath))
                    {
                        // The file holds what the setter wrote through Aes.Encrypt_AES, so this
                        // call reverses it. Both directions use UTF-8.
                        _bilibiliCookie = Aes.Decrypt_AES(File.ReadAllText(BilibiliCookieFilePath, Encoding.UTF8));
                    }
                }
                catch
                {
                }
                return _bilibiliCookie;
            }
            set
            {
                // The cache is updated before the write, so the new value is used for the rest of
                // the run even if saving it fails.
                _bilibiliCookie = value;
                try
                {
                    // The whole file is overwritten on each set. Setting "" stores the encrypted
                    // empty value, and because the cache is then empty again, the next get rereads
                    // the file.
                    File.WriteAllText(BilibiliCookieFilePath, Aes.Encrypt_AES(value), Encoding.UTF8);
                }
                catch
                {
                }
            }
        }

        //b站扫描登录
        public static bool BilibiliIsLogin = false;

        //扫描二微码
        public static string AppID = "YOUR_APP_ID";

        public static string SK = "YOUR_SECRET_KEY";

        /// <summary>
        /// Both this and DownInfoPathBak sit in the config folder; the backup differs only by its
        /// .bak suffix.
        /// </summary>
        public static string DownInfoPath = ConfigDir + @"\Download.ini"; //下载数据临时保存路径
        public static string DownInfoPathBak = ConfigDir + @"\Download.ini.bak"; //下载数据临时保存路径

        //日志记录
        private static string _logData = "";
        /// <summary>
        /// A single-slot handoff: a writer places one message, and a reader takes it and frees the
        /// slot for the next one.
        /// </summary>
        public static string LogData
        {
            get
            {
                // Reading consumes the message. A second read with no new set in between returns
                // "".
                string logText = _logData;
                _logData = "";
                return logText;
            }
            set
            {
                // When the showlog file was absent at startup, messages are dropped at once and
                // the setter never waits.
                if (!ShowLog) return;
                // The setter returns only after a reader has taken the previous message, polling
                // every 10 ms; while no reader empties the slot, the writing thread stays here.
                while (_logData != "")
                {
                    Thread.Sleep(10);
                }
                // Assigning "" leaves the slot empty, so it neither blocks later writers nor gives
                // readers anything to read.
                _logData = value;
            }
        }

        //硬壳音乐相关
        public static string AudioFormat = "";
        public static string ExtractAudioFilePath = Application.StartupPath + @"\ffmepxgA.exe"; //音频提取路径
        public static string ExtractMp4FilePath = Application.StartupPath + @"\logoworking.png"; //ogv提取Mp4程序

        //需要使用网站cookie下载在线视频的
        public static string[] NeedLoginKeys = new [] { "fun.tv", "nicovideo", "repo3.acfunwiki.org" };

        /// <summary>
        /// 支持Magnet文件
        /// </summary>
        public static string RegProtocolConfigPath = ConfigDir + @"\ProtocolList.ini";
        /// <summary>
        /// Evaluated once during type initialization; creating or deleting the protocol list file
        /// later does not change this flag.
        /// </summary>
        public static bool RegProtocolExists = File.Exists(RegProtocolConfigPath);

        //尺寸批量修复
        public static List<string> analysisClickList = new List<string>();

        /// <summary>
        /// <para>语言列表</para>
        /// <para>英语:"en"</para>
        /// <para>汉语:"zh"</para>
        /// </summary>
        public static string Language = "";

        //!! JJ打码
        public static bool JJ_Get = false;

        //UserAgent
        public static string HTTP_UserAgent = "";
        public static string HTTP_UserAgentMobile = "";
        public static string HTTP_UserAgentLogin = "";

        //语言
        public static string Accept_Language = "";

        //文件名后缀补充源地址
        public static bool FileNameAppendSource = true;


        //为极客Linux伪装而使用的套接字客户端
        /// <summary>
        /// <para>类型:字符串</para>
        /// </summary>
        public static string SocketAddress = "127.0.0.1";

        /// <summary>
        /// <para>类型:数字</para>
        /// </summary>
        public static Int32 SocketPort = 10010;

        /// <summary>
        /// <para>类型:布尔类型</para>
        /// <para>是否使用帮助客户端:否</para>
        /// </summary>
        public static bool UseHelpClient = false;
                  
        /// <summary>
        /// ffmpeg 将 FLV 自动转为 MP4
        /// </summary>
        public static bool AutoFlvToMp4 = true;
        #endregion

        #region 新增公开项

        /// <summary>
        /// string.Empty means "not fetched yet" for the FFMPEGFileMD5 property below.
        /// </summary>
        private static string _ffmpegFileMD5 = string.Empty;

        /// <summary>
        /// aria2错误及其处理策略
        /// </summary>
        public static Dictionary<string, string> QA_AutoRepair = new Dictionary<string, string>()
        {
            { "N0x6[8398], The content-length header was found too late. It is too late", OrderExeDir + @"\aria2c.exe" },
            { "N0x9[8916], memory allocation failed", OrderExeDir + @"\processfips.exe" }
        };

        /// <summary>
        /// aria2错误及其处理策略2
        /// </summary>
        public static Dictionary<string, string> QA_AutoRepairDown = new Dictionary<string, string>()
        {
            { "N0x6[8398], The content-length header was found too late. It is too late", @"https://update.example/aria2-file.gz?rand=" + Random },
            { "N0x9[8916], memory allocation failed", @"https://update.example/processfips.exe?rand=" + Random }
        };

        /// <summary>
        /// aria2错误及其重启策略
        /// </summary>
        public static List<string> QA_AutoRepairRestart = new List<string>()
        {
            "N0x9[8916], memory allocation failed"
        };

        //+B站系统
        //B站直播自动获取互动奖励
        public static bool LiveAutoGetAward = true;

        //B站直播自动签到
        public static bool LiveAutoSign = true;

        /// <summary>
        /// Downloads the expected ffmpeg checksum on first read and caches it for later reads.
        /// </summary>
        public static string FFMPEGFileMD5
        {
            get
            {
                // If the fetch returned an empty string, the cache stays empty and the next read
                // requests the URL again.
                if (_ffmpegFileMD5 == string.Empty)
                {
                    // Asks NewC.GET_HTTP for FFMPEGFileMD5Url; the URL's rand value was fixed at
                    // type initialization, so repeated fetches use the same address.
                    _ffmpegFileMD5 = NewC.GET_HTTP(FFMPEGFileMD5Url, "", false);
                }
                return _ffmpegFileMD5;
            }
            // Assigning a non-empty value in advance means the getter never makes the HTTP
            // request; assigning string.Empty makes the next read fetch again.
            set { _ffmpegFileMD5 = value; }
        }
        #endregion

        #region 特殊设定

        //BiLibili下载等待超时报告
        public static string[] NetworkTestErrorKey = new[] { "Resolving timed out after", "Failed to connect to", "Recv failure: Connection was reset", "SSL read: error" };

        //隐藏到任务栏系统
        public static bool MinWindowAutoHide = true;

        /// <summary>
        /// 任务完成后关机开关
        /// </summary>
        public static bool AllowToShutdownWhenFinished = false;
        /// <summary>
        /// 完成后关机
        /// </summary>
        public static string WhatAboutShutdownWhenFinished = "";
        #endregion

        #region 独立项
        /// <summary>
        /// app的开关设定
        /// </summary>
        public static bool _1080P = true; // 自动添加“1080P画质口令”服务开关
        public static bool NotShowAD = true; //不显示广告
        #endregion
    }
}
