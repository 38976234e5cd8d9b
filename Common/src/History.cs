/*
 * Keeps a capped, most-recent-first history of string values keyed by type and number, and writes
 * it to disk after each change. PublicVar.Histroy maps each key to its latest value, and
 * PublicVar.HistoryList holds the keys in order, newest at index 0. Every public method updates
 * both collections and then calls SaveHistory, which writes each one as JSON to its own file.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Common
{
    public static class History
    {
        public static void AddHistory(int av, string type, string value)
        {
            try
            {
                // The key joins type and av with an underscore, so type "url" with av 3 gives
                // "url_3"; a repeat of that pair overwrites the earlier value.
                string Key = String.Format("{0}_{1}", type, av);
                if (PublicVar.Histroy.ContainsKey(Key))
                {
                    PublicVar.Histroy[Key] = value;
                }
                else
                {
                    PublicVar.Histroy.Add(Key, value);
                }
                // Add to List
                while (PublicVar.HistoryList.Remove(Key)) { }
                PublicVar.HistoryList.Insert(0, Key);
                if (PublicVar.HistoryList.Contains(value))
                {
                    PublicVar.HistoryList.Remove(value);
                }
                // Only one entry is trimmed per call, taken from the end of the list, which is the
                // oldest key; it is dropped from both collections.
                if (PublicVar.HistoryList.Count > 100)
                {
                    string DeleteKey = PublicVar.HistoryList[PublicVar.HistoryList.Count - 1];
                    PublicVar.Histroy.Remove(DeleteKey);
                    PublicVar.HistoryList.Remove(DeleteKey);
                }
                // Save History
                SaveHistory();
            }
            catch { }
        }
        public static void DeleteHistory(string Key)
        {
            PublicVar.Histroy.Remove(Key);
            PublicVar.HistoryList.Remove(Key);
            // Save History
            SaveHistory();
        }
        public static void DeleteAllHistory()
        {
            PublicVar.Histroy.Clear();
            PublicVar.HistoryList.Clear();
            // Save History
            SaveHistory();
        }
        public static void SaveHistory()
        {
            try
            {
                string save = JsonToDictionary.ObjectToJson(PublicVar.Histroy);
                // Each collection goes to its own file; a failure on the first write skips the
                // second, and errors are ignored.
                System.IO.File.WriteAllText(PublicConfig.HistoryPath, save, System.Text.Encoding.UTF8);
                save = JsonToDictionary.ObjectToJson(PublicVar.HistoryList);
                System.IO.File.WriteAllText(PublicConfig.HistoryListPath, save, System.Text.Encoding.UTF8);
            }
            catch { }
        }
    }
}
