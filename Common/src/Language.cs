/*
 * Returns display text for a key in the configured language, falling back to the zh-cn table. A
 * static constructor registers five built-in tables and marks them for loading. On the first
 * GetMsg call, loadLanguage reads the saved language choice and merges any .xlanguage JSON files
 * from the language folder into those tables. It then writes the zh-cn table back out as an export
 * file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Common
{
    public static class Language
    {
        private static Dictionary<string, string> zh_cn;
        private static Dictionary<string, string> en_us;
        private static Dictionary<string, string> zh_hk;
        private static Dictionary<string, string> ja_jp;
        private static Dictionary<string, string> zh_tw;
        private static Dictionary<string, Dictionary<string, string>> Setting;
        /// <summary>
        /// Set by the static constructor so the file loading in loadLanguage runs lazily on the
        /// first GetMsg call.
        /// </summary>
        private static bool NeedLoad = false;
        static Language()
        {
            zh_cn = Common.lang.Zh_cn.Default;
            en_us = Common.lang.En_us.Default;
            zh_hk = Common.lang.Zh_hk.Default;
            ja_jp = Common.lang.Ja_jp.Default;
            zh_tw = Common.lang.Zh_tw.Default;
            // Lookups use these lowercase hyphenated names, which are compared against
            // PublicConfig.Language.
            Setting = new Dictionary<string, Dictionary<string, string>>() { { "zh-cn", zh_cn }, { "zh-hk", zh_hk }, { "zh-tw", zh_tw }, { "en-us", en_us }, { "ja-jp", ja_jp } };
            NeedLoad = true;
        }
        public static string GetMsg(string Key)
        {
            string data;
            try
            {
                bool HasKey;
                // loadLanguage clears NeedLoad before doing any work, so it runs at most once even
                // if loading fails.
                if (NeedLoad)
                {
                    loadLanguage();
                }
                // If the configured language has no table, zh-cn is used; if the language exists
                // but lacks the key, zh-cn is also used.
                if (!Setting.ContainsKey(PublicConfig.Language))
                {
                    data = Setting["zh-cn"][Key].Replace(@"\\", @"\");
                    return data;
                }
                else
                {
                    HasKey = Setting[PublicConfig.Language].ContainsKey(Key);
                }
                if (HasKey)
                {
                    // Doubled backslashes in stored text are collapsed to single ones before
                    // returning.
                    data = Setting[PublicConfig.Language][Key].Replace(@"\\", @"\");
                }
                else
                {
                    data = Setting["zh-cn"][Key].Replace(@"\\", @"\");
                }
            }
            catch
            {
                // A key missing from zh-cn too throws inside the try and yields an empty string,
                // not an error.
                return "";
            }
            return data;
        }
        /// <summary>
        /// Named look-ups read the same tables as GetMsg.
        /// </summary>
        public static string Str(string Key)
        {
            return GetMsg(Key);
        }
        static void loadLanguage()
        {
            try
            {
                NeedLoad = false;
                if (File.Exists(PublicConfig.LanguageSaveFile))
                {
                    // The saved file holds the language name as plain text, and it replaces
                    // PublicConfig.Language before any lookup.
                    PublicConfig.Language = File.ReadAllText(PublicConfig.LanguageSaveFile, Encoding.UTF8);
                }
                DirectoryInfo dir = new DirectoryInfo(PublicConfig.LanguageDir);
                if (!dir.Exists)
                {
                    //Create Languages Dir if it doesn't Exist
                    dir.Create();
                }
                else
                {
                    FileInfo[] files = dir.GetFiles();
                    foreach (FileInfo file in files)
                    {
                        // The export file written below is skipped here, so it is never read back
                        // as a language.
                        if (file.Extension.ToLower() != ".xlanguage" || file.Name == "Ex_Created_zh-cn.xlanguage")
                        {
                            continue;
                        }
                        try
                        {
                            // The lowercased file name without its extension becomes the language
                            // key, so "EN-US.xlanguage" maps to "en-us".
                            string key = file.Name.Replace(file.Extension, "").ToLower();
                            string jsonStr = File.ReadAllText(file.FullName, Encoding.UTF8);
                            if (Setting.ContainsKey(key))
                            {
                                Dictionary<string, string> jsonData = JsonToDictionary.JsonToObject<Dictionary<string, string>>(jsonStr);
                                foreach (string k in jsonData.Keys)
                                {
                                    // For a built-in language, a file can only replace existing
                                    // keys; unknown keys are ignored.
                                    if (!Setting[key].ContainsKey(k))
                                    {
                                        continue;
                                    }
                                    Setting[key][k] = jsonData[k];
                                }
                            }
                            else Setting.Add(key, JsonToDictionary.JsonToObject<Dictionary<string, string>>(jsonStr));
                        }
                        catch { }
                    }
                    foreach (string xLanguage in Setting.Keys)
                    {
                        if (!xLanguage.Equals("zh-cn"))
                        {
                            continue;
                        }
                        string Json = JsonToDictionary.ObjectToJson(Setting[xLanguage]);
                        // Single quotes are escaped with a backslash before the merged zh-cn table
                        // is written out.
                        Json = Json.Replace("'", @"\'");
                        var exportPath = PublicConfig.LanguageDir + @"\Ex_Created_" + xLanguage + ".xlanguage";
                        File.WriteAllText(exportPath, Json, Encoding.UTF8);
                    }
                }
            }
            catch { }
        }
    }
}
