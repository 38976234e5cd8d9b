using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Mode;

namespace Common
{
    public static class PublicVar
    {
        // Declared first: PublicConfig reads it while its own fields are being set.
        public static Random Random = new Random();

        /// <summary>
        /// 历史: read back from where History.SaveHistory wrote them
        /// </summary>
        public static Dictionary<string, string> Histroy = ReadSaved<Dictionary<string, string>>(PublicConfig.HistoryPath);

        public static List<string> HistoryList = ReadSaved<List<string>>(PublicConfig.HistoryListPath);

        //程序退出
        public static bool IsExit = false;

        //cid => 解析方式
        public static Dictionary<int, string> ParseType = new Dictionary<int, string>();

        //当前用户
        public static BiliUserInfo UserInfo = new BiliUserInfo();

        //限速用的已下载字节数
        public static long DownLength = 0;

        private static T ReadSaved<T>(string path) where T : new()
        {
            try
            {
                if (File.Exists(path))
                {
                    return JsonToDictionary.JsonToObject<T>(File.ReadAllText(path, Encoding.UTF8)) ?? new T();
                }
            }
            catch
            { }
            return new T();
        }
    }
}
