/*
 * Fetches the comment XML for a numeric id over HTTP, saves it as UTF-8, then runs an external
 * converter on the saved file to produce ass output. DownloadXmlFile calls GetAss only after the
 * write succeeds.
 */
using System;
using System.Text;
using System.IO;
using Mode;
using Newtonsoft.Json.Linq;
using System.Diagnostics;
using System.Windows.Forms;

namespace Common
{
    public static class Helper
    {
        public static bool DownloadXmlFile(string saveFilePath, int cid)
        {
            string cmInfo = null;
            try
            {

                string address = string.Format(@"{0}comment.bilibili.com/{1}.xml", PublicConfig.HttpProt, cid);
                cmInfo = NewC.GET_HTTP(address, "", false);
                File.WriteAllText(saveFilePath, cmInfo, Encoding.UTF8);
                // GetAss swallows its own exceptions, so true means the XML was written, not that
                // conversion succeeded.
                GetAss(saveFilePath);
                return true;
            }
            catch
            {

            }

            return false;
        }

        public static void GetAss(string XmlPath)
        {
            try
            {
                Process proc = new System.Diagnostics.Process();
                proc.StartInfo.FileName = PublicConfig.Danmu2AssFilePath;
                proc.StartInfo.Arguments = "-r \"" + XmlPath + "\" -f bilibili " + "-o ass";
                proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;//隐藏窗口
                proc.Start();//启动程序
                // Blocks the caller until the converter exits.
                proc.WaitForExit();
                proc.Dispose();
            }
            catch (System.Exception)
            {

            }

        }
    }
}
