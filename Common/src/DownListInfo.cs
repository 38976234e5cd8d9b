/*
 * Keeps a list of download tasks in memory and mirrors it to a UTF-8 JSON file at
 * PublicConfig.DownInfoPath. Reading DownListInfoList loads the file when the in-memory list is
 * empty. Set and Del change the list under a shared lock and then rewrite the whole file. Both do
 * nothing while Start is true, and file or JSON errors are swallowed.
 */
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace Common
{
    public static class DownListInfo
    {
        /// <summary>
        /// While true, Set and Del return at once without changing the list or the file.
        /// </summary>
        public static bool Start=false;
        private static List<Mode.JJDownInfo> DownListInfoList_ = new List<Mode.JJDownInfo>();
        public static List<Mode.JJDownInfo> DownListInfoList { 
            get 
            {
                // An empty list triggers a fresh read from disk, so a missing file or a saved
                // empty list is checked again on every access.
                if (DownListInfoList_.Count==0)
                {
                    GetInitConfig();
                }
                return DownListInfoList_;
            }
        }
        private static  object DownListInfoLock = new object();


        //初始化参数
        private static void GetInitConfig()
        {
            try
            {
                if (File.Exists(PublicConfig.DownInfoPath))
                {
                    var saved = JsonToDictionary.JsonToObject<List<Mode.JJDownInfo>>(File.ReadAllText(PublicConfig.DownInfoPath, Encoding.UTF8));
                    // A file whose JSON parses to null becomes an empty list instead.
                    if (saved == null)
                    { saved = new List<Mode.JJDownInfo>(); }
                    DownListInfoList_=saved;
                }
            }
            catch
            { }
        }

        //设置任务
        public static void Set(Mode.JJDownInfo Info)
        {
            if (Start)
            {
                return;
            }
            lock(DownListInfoLock)
            {
                // Two tasks count as the same when their Pinfo serializes to identical JSON, so
                // separate objects with equal values replace each other rather than duplicate.
                var index = DownListInfoList_.FindIndex(o => JsonToDictionary.ObjectToJson(o.Pinfo) == JsonToDictionary.ObjectToJson(Info.Pinfo));
                if (index >= 0)
                {
                    DownListInfoList_[index] = Info;
                }
                else
                {
                    DownListInfoList_.Add(Info);
                }
                // The full list is rewritten inside the lock, so concurrent Set and Del calls
                // cannot interleave their file writes.
                DownListInfoToSave();
            }
        }
        //删除任务
        public static void Del(Mode.JJDownInfo Info)
        {
            if (Start)
            {
                return;
            }
            lock (DownListInfoLock)
            {
                try
                {
                    var index = DownListInfoList_.FindIndex(o => JsonToDictionary.ObjectToJson(o.Pinfo) == JsonToDictionary.ObjectToJson(Info.Pinfo));
                    if (index >= 0)
                    {
                        DownListInfoList_.RemoveAt(index);
                        // The file is rewritten only when a matching task was found and removed.
                        DownListInfoToSave();
                    }
                }
                catch
                { }
            }
        }

        //保存任务
        private static void DownListInfoToSave()
        {
            try
            {
                // Any failure to serialize or write is ignored, leaving the file unchanged while
                // the in-memory list keeps the change.
                var json = JsonToDictionary.ObjectToJson(DownListInfoList_);
                File.WriteAllText(PublicConfig.DownInfoPath, json, Encoding.UTF8);
            }
            catch
            { }
        }
    }
}
