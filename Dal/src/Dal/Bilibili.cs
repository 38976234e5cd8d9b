/*
 * Fetches video metadata, download segment lists, favourite folders, uploader video lists and
 * anime season data from a remote video API over HTTP. Every URL template, pattern, key name and
 * parameter value is read through Common.Language.Str. GetVideoInfo tries a signed guest request
 * first and falls back to a cookie request before handing the body to Data.ParseData. GetDownInfo
 * walks a chain of endpoints (profile, TV, web, mobile, old), each built by a GetDownUrl_ method
 * and matched either by MatchSegments or by the raw DurlPattern. It stores the endpoint that
 * worked per cid in the shared Common.PublicVar.ParseType table, so a later call for the same cid
 * can start at that step. The anime methods chain season, episode and cid lookups, and
 * GetAnimeCIDForAv feeds the fallback in the BiliPInfo overload of GetDownInfo.
 */
using Mode;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using DataAccess;
namespace Dal
{
    public static partial class Bilibili
    {
        /// <summary>
        /// Substring markers checked by IsContain. A guest response that contains any of them is
        /// discarded by GetVideoInfo, which then refetches with the cookie. Matching uses
        /// string.Contains, so it is ordinal and case-sensitive.
        /// </summary>
        readonly static string[] BlockWords = { "BASE+", "lowbase", "medium", "high", "ultra", "1080P+", "4K", "Dolby" };
        /// <summary>
        /// Keyed by Av and read by GetAnimeCIDForAv before it makes any request.
        /// </summary>
        static Dictionary<int, int> AnimeCids = new Dictionary<int, int>();
        /// <summary>
        /// Same pattern key (Reg5) that MatchSegments uses as its second try. It is read once at
        /// type initialisation and then applied directly to web and old endpoint responses.
        /// </summary>
        readonly static string DurlPattern = Common.Language.Str("Reg5");
        /// <summary>
        /// 判断是否包含禁用词
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private static bool IsContain(string str)
        {
            // Returns true at the first block word found and false after checking all eight.
            // Because every block word is a non-empty literal, an empty str always gives false.
            foreach (var x in BlockWords)
            {
                if (str.Contains(x))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// 获取视频信息
        /// </summary>
        /// <param name="Av">视频AV号</param>
        /// <param name="Page">视频课Page数</param>
        /// <returns></returns>
        public static BiliVideo GetVideoInfo(int Av, int Page = 1)
        {
            // True while html comes from the signed guest request. ParseData receives this flag,
            // and it decides whether a parse failure gets one cookie-based retry or ends the call.
            bool isguest = true;
            BiliVideo Video = new BiliVideo();
            // The unsigned URL carries the Av, a timestamp from ConvertDateTimeInt and the page
            // number. The signed URL then wraps it together with the lowercased MD5 of url plus
            // the salt string.
            string url = string.Format(Common.Language.Str("Https_Api_video"), Av, Common.NewC.ConvertDateTimeInt(DateTime.Now), Page);
            string signUrl = string.Format(Common.Language.Str("URL_API_VideoInfo_String"), url, Common.NewC.GetMd5(url + Common.Language.Str("Https_Api_video_Salt"), false).ToLower(), Common.PublicConfig.HttpProt);
            // An empty cookie argument makes this an anonymous request, which matches isguest
            // starting as true.
            string html = Common.NewC.GET_HTTP(signUrl, string.Empty, Common.PublicConfig.Debug);
            // Debug dumps of the signed URL and raw body go to the temp folder. Any IO exception
            // is swallowed, so debugging never stops the fetch.
            if (Common.PublicConfig.Debug)
            {
                try
                {
                    File.WriteAllText(Path.Combine(Common.PublicConfig.TempDir, Common.Language.Str("BiliVideoOri")), signUrl);
                    File.WriteAllText(Path.Combine(Common.PublicConfig.TempDir, Common.Language.Str("BiliVideoOri2")), html);
                }
                catch { }
            }
            // An empty body or one carrying a block word switches to the cookie-authenticated
            // APIBArea request. From this point the call counts as non-guest.
            if (html == string.Empty || IsContain(html))
            {
                isguest = false;
                html = Common.NewC.GET_HTTP(string.Format(Common.Language.Str("APIBArea"), Common.PublicConfig.HttpProt, Av), Common.PublicConfig.BilibiliCookie, Common.PublicConfig.Debug);
                if (Common.PublicConfig.Debug)
                {
                    try
                    {
                        File.WriteAllText(Path.Combine(Common.PublicConfig.TempDir, Common.Language.Str("BiliVideoOri3")), html);
                    }
                    catch { }
                }
            }
            // A body containing "Episodes" (case-sensitive) points elsewhere. The real id is cut
            // from the lowercased body between Reg1 and Reg2 and replaces Av, and the page for
            // that id is fetched again. Text that does not parse as an int throws.
            if (html.Contains("Episodes"))
            {
                var epText = Common.NewC.GetString(html.ToLower(), Common.Language.Str("Reg1"), Common.Language.Str("Reg2"), false, 0);
                int ep;
                if (!Int32.TryParse(epText, out ep)) throw new Exception(Common.Language.Str("Err"));
                Av = ep;
                html = Common.NewC.GET_HTTP(string.Format(Common.Language.Str("APIBArea"), Common.PublicConfig.HttpProt, Av), Common.PublicConfig.BilibiliCookie, false);
            }
            // If parsing fails on the cookie path, the empty BiliVideo from the start of the
            // method is returned instead of an exception. If it fails on the guest path, the
            // cookie fetch and episode redirect are repeated once, and a second parse failure
            // propagates to the caller.
            try
            {
                Video = Data.ParseData(html, Av, isguest);
            }
            catch
            {
                if (!isguest)
                {
                    return Video;
                }
                isguest = false;
                html = Common.NewC.GET_HTTP(string.Format(Common.Language.Str("APIBArea"), Common.PublicConfig.HttpProt, Av), Common.PublicConfig.BilibiliCookie, false);
                if (html.Contains("Episodes"))
                {
                    var epText = Common.NewC.GetString(html.ToLower(), Common.Language.Str("Reg1"), Common.Language.Str("Reg2"), false, 0);
                    int ep;
                    if (!Int32.TryParse(epText, out ep)) throw new Exception(Common.Language.Str("Err"));
                    Av = ep;
                    html = Common.NewC.GET_HTTP(string.Format(Common.Language.Str("APIBArea"), Common.PublicConfig.HttpProt, Av), Common.PublicConfig.BilibiliCookie, false);
                }
                Video = Data.ParseData(html, Av, isguest);
            }
            // Av may have been replaced by the redirect, and the returned video is the one parsed
            // for that replaced id.
            return Video;
        }

        /// <summary>
        /// MatchSegments extracts segment matches from a play-URL response. A JSON body is first
        /// converted to XML so that the same patterns apply. Several patterns are tried in turn
        /// until one matches.
        /// </summary>
        private static MatchCollection MatchSegments(string html, int Qu, out string[] streamUrls)
        {
            // Stays null unless the separate-stream block below fills it. Callers use null to mean
            // that segments carry both video and audio.
            streamUrls = null;
            if (html.StartsWith(Common.Language.Str("Reg_Json")))
            {
                html = Common.JsonToDictionary.Json2Xml(html);
            }
            // These two replacements normalise the text before any pattern is tried, so they also
            // apply to XML produced from JSON.
            html = html.Replace(Common.Language.Str("Reg_Rep1"), Common.Language.Str("Reg_Rep1To"));
            html = html.Replace(Common.Language.Str("Reg_Rep2"), Common.Language.Str("Reg_Rep2To"));
            // Order of attempts: Reg3 on the whole text, then Reg5 only when the text between
            // Reg15 and Reg15_2 contains Reg4, then Reg8 inside Reg6 blocks, then Reg6 on the text
            // GetLastString finds between Reg12 and Reg13.
            MatchCollection matchs = Regex.Matches(html, Common.Language.Str("Reg3"), RegexOptions.IgnoreCase);
            if (matchs.Count == 0)
            {
                if (Common.NewC.GetString(html, Common.Language.Str("Reg15"), Common.Language.Str("Reg15_2"), false, 0).Contains(Common.Language.Str("Reg4")))
                {
                    matchs = Regex.Matches(html, Common.Language.Str("Reg5"), RegexOptions.IgnoreCase);
                }
            }
            if (matchs.Count == 0)
            {
                // Each Reg6 block overwrites matchs with its own Reg8 matches. The loop stops at
                // the first block containing the Reg7 marker formatted with Qu. Example with three
                // blocks: if the marker is in block 2, block 2's matches are kept; if no block has
                // the marker, block 3's are kept, even when that is zero matches.
                foreach (Match match in Regex.Matches(html, Common.Language.Str("Reg6"), RegexOptions.IgnoreCase))
                {
                    matchs = Regex.Matches(match.ToString(), Common.Language.Str("Reg8"));
                    if (match.ToString().Contains(string.Format(Common.Language.Str("Reg7"), Qu)))
                    {
                        break;
                    }
                }
            }
            if (matchs.Count == 0)
            {
                string Html = Common.NewC.GetLastString(html, Common.Language.Str("Reg12"), Common.Language.Str("Reg13"), true, 0);
                matchs = Regex.Matches(Html, Common.Language.Str("Reg6"), RegexOptions.IgnoreCase);
            }
            // The extra stream URLs are collected only when something matched and the marker for
            // the separate-stream layout is present. Otherwise streamUrls stays null.
            if (matchs.Count <= 0 || !html.Contains(Common.Language.Str("Reg12")))
            {
                return matchs;
            }
            try
            {
                // Any exception while collecting stream URLs is replaced by a new exception
                // carrying only the Err2 text. If no Reg14 block exists, streamUrls stays null
                // even though segments matched.
                MatchCollection streamBlocks = Regex.Matches(html, Common.Language.Str("Reg14"), RegexOptions.IgnoreCase);
                if (streamBlocks.Count > 0)
                {
                    string Html = streamBlocks[0].ToString();
                    MatchCollection baseUrls = Regex.Matches(Html, Common.Language.Str("Reg9"), RegexOptions.IgnoreCase);
                    // streamUrls gets one entry per base URL in the first stream block, in
                    // document order.
                    streamUrls = new string[baseUrls.Count];
                    int i = 0;
                    while (i < baseUrls.Count)
                    {
                        // Takes capture group 1 of each Reg9 match and applies the same
                        // Reg10-to-Reg11 replacement that GetDownInfo applies to segment URLs.
                        streamUrls[i] = baseUrls[i].Groups[1].ToString().Replace(Common.Language.Str("Reg10"), Common.Language.Str("Reg11"));
                        i++;
                    }
                }
            }
            catch
            {
                throw new Exception(Common.Language.Str("Err2"));
            }
            return matchs;
        }


        /// <summary>
        /// 获取下载信息
        /// </summary>
        /// <param name="Av">视频AV号</param>
        /// <param name="Cid">视频分集Cid</param>
        /// <param name="IsMp4">视频类型是MP4么</param>
        /// <param name="Qu">清晰度(桌面版间方法为Qu)</param>
        /// <param name="Provinces">省/地区代码</param>
        /// <param name="needBigVip">Pgc是否强制要求大会员</param>
        /// <returns></returns>
        public static BiliDownInfo GetDownInfo(int Av, object Cid, bool IsMp4 = true, int Qu = -1, string Provinces = "", bool needBigVip = false)
        {
            // Cid is either a single int or an int[]. For an int[], cid stays 0, so the parse-type
            // lookup below is made under key 0.
            int cid = 0;
            if (Cid is int) cid = Convert.ToInt32(Cid);

            // Matching against an empty string gives an empty collection. That way match.Count is
            // 0 when a step skips its direct request because Provinces is set and the help client
            // is unavailable.
            MatchCollection match = Regex.Matches("", Common.Language.Str("Reg_Empty"));
            string[] streamUrls = null;
            BiliDownInfo info = new BiliDownInfo();
            info.CID = cid;
            info.Durls = new List<DownInfoDurl>();
            string html = "";
            string url;
            // step selects the starting point: a cached TV, web, mobile or old type resumes at
            // steps 1 to 4, and anything else starts at the profile step 0. Each step moves to the
            // next one on failure, and step 5 means a result was found.
            string parseType = GetParseTypeName(cid);
            int step;
            if (parseType == Common.Language.Str("ParseType_Tv")) step = 1;
            else if (parseType == Common.Language.Str("ParseType_Web")) step = 2;
            else if (parseType == Common.Language.Str("ParseType_Mobile")) step = 3;
            else if (parseType == Common.Language.Str("ParseType_Old")) step = 4;
            else
            {
                // Reached only when no parse type is cached for cid 0. Each cid is resolved by a
                // recursive call and its Durls are appended in array order; no other field from
                // the parts is copied into info.
                if (Cid is int[])
                {
                    foreach (int Cida in (int[])Cid)
                    {
                        BiliDownInfo part = GetDownInfo(Av, Cida, IsMp4, Qu, Provinces, needBigVip);
                        foreach (DownInfoDurl durl in part.Durls)
                        {
                            info.Durls.Add(durl);
                        }
                    }
                    return info;
                }
                step = 0;
            }

            // Pattern shared by steps 0 to 3: make a direct cookie request only when Provinces is
            // empty. If nothing matched, and the help client is enabled and connected, pass the
            // same URL to NeedHelp with needBigVip and Provinces. Then cache the step on success
            // or fall through to the next step.
            if (step == 0)
            {
                url = GetDownUrl_Profile(Av, cid, Qu, IsMp4);
                if (string.IsNullOrEmpty(Provinces))
                {
                    html = Common.NewC.GET_HTTP(url, Common.PublicConfig.BilibiliCookie, true);
                    match = MatchSegments(html, Qu, out streamUrls);
                }
                if (match.Count == 0 && Common.PublicConfig.UseHelpClient && Common.SocketClient.IsConnect)
                {
                    html = Common.SocketClient.NeedHelp(url, needBigVip, Provinces);
                    match = MatchSegments(html, Qu, out streamUrls);
                }
                if (match.Count > 0)
                {
                    // Success at the profile step caches ParseType_None. GetParseTypeName also
                    // returns that value for unknown cids, so the next call starts at step 0
                    // again.
                    SetParseTypeValue(cid, Common.Language.Str("ParseType_None"));
                    step = 5;
                }
                else step = 1;
            }

            if (step == 1)
            {
                url = GetDownUrl_Tv(Av, cid, Qu, IsMp4);
                bool skip = false;
                if (string.IsNullOrEmpty(Provinces))
                {
                    html = Common.NewC.GET_HTTP(url, Common.PublicConfig.BilibiliCookie, true);
                    // Either TV error marker aborts the whole chain with a localized message. The
                    // skip marker jumps straight to the mobile step, bypassing the web step and
                    // the TV help-client retry. When Provinces is set, no direct request is made,
                    // so none of these markers are checked.
                    if (html.Contains(Common.Language.Str("Reg_Tv_Err1"))) throw new Exception(Common.Language.GetMsg("Tv_Error_1"));
                    if (html.Contains(Common.Language.Str("Reg_Tv_Err2"))) throw new Exception(Common.Language.GetMsg("Tv_Error_2"));
                    if (html.Contains(Common.Language.Str("Reg_Tv_Skip"))) skip = true;
                    else match = MatchSegments(html, Qu, out streamUrls);
                }
                if (skip)
                {
                    step = 3;
                }
                else
                {
                    if (match.Count == 0 && Common.PublicConfig.UseHelpClient && Common.SocketClient.IsConnect)
                    {
                        html = Common.SocketClient.NeedHelp(url, needBigVip, Provinces);
                        match = MatchSegments(html, Qu, out streamUrls);
                    }
                    if (match.Count > 0)
                    {
                        SetParseTypeValue(cid, Common.Language.Str("ParseType_Tv"));
                        step = 5;
                    }
                    else step = 2;
                }
            }

            if (step == 2)
            {
                url = GetDownUrl_Web(cid, Qu, IsMp4);
                if (string.IsNullOrEmpty(Provinces))
                {
                    // The web request is sent without the cookie, unlike the other steps.
                    html = Common.NewC.GET_HTTP(url, "", true);
                    // The web and old endpoints are matched with the raw segment pattern. The
                    // other endpoints go through MatchSegments, which also handles JSON and
                    // separate audio streams.
                    match = Regex.Matches(html, DurlPattern);
                }
                if (match.Count == 0 && Common.PublicConfig.UseHelpClient && Common.SocketClient.IsConnect)
                {
                    html = Common.SocketClient.NeedHelp(url, needBigVip, Provinces);
                    match = Regex.Matches(html, DurlPattern);
                }
                if (match.Count > 0)
                {
                    SetParseTypeValue(cid, Common.Language.Str("ParseType_Web"));
                    step = 5;
                }
                else step = 3;
            }

            if (step == 3)
            {
                url = GetDownUrl_Mobile(Av, cid, Qu, IsMp4);
                if (string.IsNullOrEmpty(Provinces))
                {
                    html = Common.NewC.GET_HTTP(url, Common.PublicConfig.BilibiliCookie, true);
                    match = MatchSegments(html, Qu, out streamUrls);
                }
                if (match.Count == 0 && Common.PublicConfig.UseHelpClient && Common.SocketClient.IsConnect)
                {
                    html = Common.SocketClient.NeedHelp(url, needBigVip, Provinces);
                    match = MatchSegments(html, Qu, out streamUrls);
                }
                if (match.Count > 0)
                {
                    SetParseTypeValue(cid, Common.Language.Str("ParseType_Mobile"));
                    // IsMobile is set only when the mobile step produced the segments.
                    info.IsMobile = true;
                    step = 5;
                }
                else step = 4;
            }

            // Last resort: requested whatever Provinces holds and without the help client. A miss
            // leaves match empty, so info is returned with no Durls; the BiliPInfo overload treats
            // that as a cue to try the anime cid.
            if (step == 4)
            {
                url = GetDownUrl_Old(cid, Qu, IsMp4);
                html = Common.NewC.GET_HTTP(url, Common.PublicConfig.BilibiliCookie, true);
                match = Regex.Matches(html, DurlPattern);
                if (match.Count > 0)
                {
                    SetParseTypeValue(cid, Common.Language.Str("ParseType_Old"));
                }
            }

            // html holds the last response fetched or received from the help client, so the flag
            // describes the step that finished. If only a skipped step ran, it describes whatever
            // text html held last.
            info.Is1080P = html.Contains(Common.Language.Str("Reg_1080P_1"))
                || html.Contains(Common.Language.Str("Reg_1080P_2"))
                || html.Contains(Common.Language.Str("Reg_1080P_3"))
                || html.Contains(Common.Language.Str("Reg_1080P_4"))
                || html.Contains(Common.Language.Str("Reg_1080P_5"));
            foreach (Match m in match)
            {
                // URLs inside one segment come from Reg_Url1 and fall back to Reg_Url2. Capture
                // group 1 is trimmed and has Reg10 replaced by Reg11.
                MatchCollection urlMatchs = Regex.Matches(m.ToString(), Common.Language.Str("Reg_Url1"));
                if (urlMatchs.Count == 0)
                {
                    urlMatchs = Regex.Matches(m.ToString(), Common.Language.Str("Reg_Url2"));
                }
                string[] urls = new string[urlMatchs.Count];
                string[] result = new string[0];
                for (int i = 0; i < urlMatchs.Count; i++)
                {
                    urls[i] = urlMatchs[i].Groups[1].Value.Trim().Replace(Common.Language.Str("Reg10"), Common.Language.Str("Reg11"));
                }
                // Each URL is tested against the bad-URL pattern, and every bad one is taken out
                // of the list.
                List<string> list = new List<string>(urls);
                // result is reassigned after every URL, so it ends equal to the filtered list.
                // When no URL matched at all, it stays the empty array created above.
                foreach (string a in urls)
                {
                    MatchCollection bad = Regex.Matches(a, Common.Language.Str("Reg_BadUrl"));
                    if (bad.Count != 0)
                    {
                        list.Remove(a);
                    }
                    result = list.ToArray();
                }
                // A segment pattern with capture groups supplies order, length and size from
                // groups 1 to 3. Without groups, order and length are 0 and the size is fetched
                // for the first remaining URL.
                info.Durls.Add(new DownInfoDurl()
                {
                    Order = m.Groups.Count > 1 ? Convert.ToInt32(m.Groups[1].Value) : 0,
                    Length = m.Groups.Count > 1 ? Convert.ToInt64(m.Groups[2].Value) : 0L,
                    Size = m.Groups.Count > 1 ? Convert.ToInt64(m.Groups[3].Value) : Common.NewC.GetFileLength(result[0]),
                    VideoAndAudio = streamUrls != null,
                    Urls = result
                });
                // When MatchSegments found separate streams, each segment gets a second entry
                // holding those URLs, marked VideoAndAudio.
                if (streamUrls != null)
                {
                    info.Durls.Add(new DownInfoDurl()
                    {
                        Order = 0,
                        Length = 0L,
                        Size = Common.NewC.GetFileLength(streamUrls[0]),
                        VideoAndAudio = true,
                        Urls = streamUrls
                    });
                }
            }
            return info;
        }

        /// <summary>
        /// Upsert into the process-wide ParseType table. A later success for the same cid
        /// overwrites the earlier type.
        /// </summary>
        private static void SetParseTypeValue(int cid, string type)
        {
            if (Common.PublicVar.ParseType.ContainsKey(cid))
            {
                Common.PublicVar.ParseType[cid] = type;
            }
            else
            {
                Common.PublicVar.ParseType.Add(cid, type);
            }
        }

        /// <summary>
        /// Unknown cids report ParseType_None, which GetDownInfo treats as starting at the profile
        /// step.
        /// </summary>
        private static string GetParseTypeName(int cid)
        {
            return Common.PublicVar.ParseType.ContainsKey(cid) ? Common.PublicVar.ParseType[cid] : Common.Language.Str("ParseType_None");
        }

        /// <summary>
        /// Mutates Pinfo: Qu 112 is lowered to 80 unless is1080P is set, and a resolved AnimeCid is
        /// written back. is1080P is also passed as needBigVip. A non-empty Cids array takes
        /// priority over Cid.
        /// </summary>
        public static BiliDownInfo GetDownInfo(BiliPInfo Pinfo, bool is1080P = false)
        {
            BiliDownInfo info = new BiliDownInfo();
            if (Pinfo.Qu == 112 && !is1080P)
            {
                Pinfo.Qu = 80;
            }
            if (Pinfo.Cids != null && Pinfo.Cids.Length != 0)
            {
                info = GetDownInfo(Pinfo.Av, Pinfo.Cids, Pinfo.IsMp4, Pinfo.Qu, Pinfo.Provinces, is1080P);
            }
            else if (Pinfo.Cid > 0)
            {
                info = GetDownInfo(Pinfo.Av, Pinfo.Cid, Pinfo.IsMp4, Pinfo.Qu, Pinfo.Provinces, is1080P);
            }
            // Only a result with at least one segment ends the call here. Otherwise the anime cid
            // from GetAnimeCIDForAv is tried, and when that resolves to 0 the earlier info is
            // returned unchanged.
            if (info.Durls != null && info.Durls.Count != 0)
            {
                return info;
            }
            if (Pinfo.AnimeCid <= 0)
            {
                Pinfo.AnimeCid = GetAnimeCIDForAv(Pinfo.Av);
            }
            if (Pinfo.AnimeCid > 0)
            {
                info = GetDownInfo(Pinfo.Av, Pinfo.AnimeCid, Pinfo.IsMp4, Pinfo.Qu, Pinfo.Provinces, is1080P);
            }
            return info;
        }

        /// <summary>
        /// Used only when Qu is -1. MP4 requests get Quality_Mp4. Other requests get Quality_1080P
        /// only when the user's VipStatus is 1 and the _1080P setting is on; otherwise they get
        /// Quality_Default.
        /// </summary>
        private static string DefaultQuality(bool IsMp4)
        {
            if (IsMp4) return Common.Language.Str("Quality_Mp4");
            return (Common.PublicVar.UserInfo.VipStatus == 1 && Common.PublicConfig._1080P) ? Common.Language.Str("Quality_1080P") : Common.Language.Str("Quality_Default");
        }

        /// <summary>
        /// Builds the string that gets signed, so key order matters: pairs are sorted by key with
        /// the default string comparer and joined as key, Reg_Equal, value, Reg11. Values are
        /// appended as they are, with no escaping.
        /// </summary>
        private static string BuildQuery(IDictionary<string, string> paramDic)
        {
            StringBuilder Params = new StringBuilder();
            var sorted = paramDic.OrderBy(o => o.Key);
            foreach (var item in sorted)
            {
                Params.Append(item.Key + Common.Language.Str("Reg_Equal") + item.Value + Common.Language.Str("Reg11"));
            }
            // Drops the final character left after the last pair. Every caller passes at least
            // eight entries, so that character always exists.
            return Params.ToString().Substring(0, Params.Length - 1);
        }

        /// <summary>
        /// 获取文件夹列表
        /// </summary>
        /// <param name="Mid">用户Id，-1为当前登陆用户，不出意外调用无效或报错</param>
        /// <returns></returns>
        public static Dictionary<string, Dictionary<string, string>> GetFolderList(int Mid = -1)
        {
            // A negative Mid is replaced by the Mid of a freshly constructed BiliUserInfo.
            if (Mid < 0)
            {
                BiliUserInfo userinfo = new BiliUserInfo();
                Mid = userinfo.Mid;
            }
            string Url = string.Format(Common.Language.Str("URL_GetFolder"), Common.PublicConfig.HttpProt, Mid);
            string Html = Common.NewC.GET_HTTP(Url, Common.PublicConfig.BilibiliCookie, false);
            Dictionary<string, object> result = Common.JsonToDictionary.JsonToObject<Dictionary<string, object>>(Html);
            Dictionary<string, Dictionary<string, string>> folders = new Dictionary<string, Dictionary<string, string>>();
            // The Code entry is always present and carries the Mid, because GetFolderVideo reads
            // it back to build folder URLs. If the status is not Ok, only this entry is returned.
            folders.Add(Common.Language.Str("Code"), new Dictionary<string, string>() { { Common.Language.Str("Mid"), Mid.ToString() } });
            if (result[Common.Language.Str("StatusCode")].ToString() != Common.Language.Str("Ok")) return folders;

            ArrayList data = result["data"] as ArrayList;

            int Count = data.Count;

            // Folders are keyed in descending order: with three folders, the first listed gets "3"
            // and the last gets "1". Together with the Code entry, FidArry.Count is then 4, so
            // GetFolderVideo accepts "1" to "3".
            foreach (Dictionary<string, object> item in data)
            {
                String Fid = item[Common.Language.Str("Fid")].ToString();
                String Maxd = item[Common.Language.Str("Maxd")].ToString();
                String Media_Count = item[Common.Language.Str("Media_count")].ToString();
                String Title = item[Common.Language.Str("Title")].ToString();
                Dictionary<string, string> dics = new Dictionary<string, string>() { { Common.Language.Str("Fid"), Fid }, { Common.Language.Str("Media_count"), Media_Count }, { Common.Language.Str("Title"), Title }, { Common.Language.Str("Maxd"), Maxd } };
                folders.Add(Count.ToString(), dics);
                Count--;
            }
            return folders;
        }
        /// <summary>
        /// 获取文件夹视频列表
        /// </summary>
        /// <param name="FidArry">由GetFolderList返回的数组</param>
        /// <param name="InputCode">要获取的文件夹,1-x</param>
        /// <param name="filter">过滤失效视频</param>
        /// <returns></returns>
        public static Dictionary<string, Dictionary<string, string>> GetFolderVideo(Dictionary<string, Dictionary<string, string>> FidArry, string InputCode, bool filter = false)
        {

            // InputCode must parse as an int, and it must be a folder number: FidArry also holds
            // the Code entry.
            if (Convert.ToInt32(InputCode) > FidArry.Count - 1 || Convert.ToInt32(InputCode) < 1) return null;

            string Fid = FidArry[InputCode][Common.Language.Str("Fid")];
            // Page count is Media_count divided by 30 and rounded up. For example, 65 items give
            // 65 / 30 = 2 with remainder 5, so 3 pages are requested.
            int Count = Convert.ToInt32(FidArry[InputCode][Common.Language.Str("Media_count")]) / 30;
            if (Convert.ToInt32(FidArry[InputCode][Common.Language.Str("Media_count")]) % 30 > 0) Count++;
            int index = 1;
            Dictionary<string, Dictionary<string, string>> videos = new Dictionary<string, Dictionary<string, string>>();

            // Pages are requested from the last down to the first, so keys start at "1" for the
            // items of the highest page. A page whose status is not Ok is skipped without an
            // error.
            while (Count > 0)
            {
                string Url = string.Format(Common.Language.Str("URL_GetFolderVideo"), Common.PublicConfig.HttpProt, FidArry[Common.Language.Str("Code")][Common.Language.Str("Mid")], Fid, Count);
                string Html = Common.NewC.GET_HTTP(Url, Common.PublicConfig.BilibiliCookie, false);
                Dictionary<string, object> result = Common.JsonToDictionary.JsonToObject<Dictionary<string, object>>(Html);
                if (result[Common.Language.Str("StatusCode")].ToString() == Common.Language.Str("Ok"))
                {
                    Dictionary<string, object> data = result["data"] as Dictionary<string, object>;
                    ArrayList Medias = data["medias"] as ArrayList;

                    foreach (Dictionary<string, object> item in Medias)
                    {
                        String Media_Id = item["id"].ToString();
                        String Bvid = item["bvid"].ToString();
                        String videoTitle = item["title"].ToString();
                        String Attr = item["attr"].ToString();
                        Dictionary<string, object> Media_owner = item["upper"] as Dictionary<string, object>;
                        Dictionary<string, string> video = new Dictionary<string, string>() { { "id", Media_Id }, { "bvid", Bvid }, { "title", videoTitle }, { "attr", Attr }, { "name", Media_owner["name"].ToString() } };
                        // With filter on, only items whose attr is 0 are kept. index still
                        // advances for every item, so filtered results can have gaps in their
                        // keys, such as "1", "3", "4".
                        if (filter)
                        {
                            if (Convert.ToInt32(Attr) == 0) videos.Add(index.ToString(), video);
                        }
                        else videos.Add(index.ToString(), video);
                        index++;
                    }
                }
                Count--;
            }
            return videos;
        }

        /// <summary>
        /// 获取Up列表
        /// </summary>
        /// <param name="Mid">用户Id，-1为当前登陆用户，不出意外调用无效或报错</param>
        /// <returns></returns>
        public static Dictionary<string, Dictionary<string, string>> GetUpVideoList(int Mid = -1)
        {
            if (Mid < 0)
            {
                BiliUserInfo userinfo = new BiliUserInfo();
                Mid = userinfo.Mid;
            }
            int pagecount = 0;
            string Url = string.Format(Common.Language.Str("URL_GetUpVideo"), Common.PublicConfig.HttpProt, Mid);
            string Html = Common.NewC.GET_HTTP(Url, Common.PublicConfig.BilibiliCookie, false);
            Dictionary<string, object> result = Common.JsonToDictionary.JsonToObject<Dictionary<string, object>>(Html);
            // A non-Ok status on this first request leaves pagecount at 0, and an empty dictionary
            // is returned without any page requests.
            if (result[Common.Language.Str("Up_StatusCode")].ToString() == Common.Language.Str("Up_Ok"))
            {
                Dictionary<string, object> data = result["data"] as Dictionary<string, object>;
                pagecount = Convert.ToInt32(data["pages"]);
            }
            int index = 1;
            Dictionary<string, Dictionary<string, string>> videos = new Dictionary<string, Dictionary<string, string>>();
            // Pages go from the last to the first, and keys "1", "2" and onward run on across
            // pages. A page with a non-Ok status adds nothing.
            while (pagecount > 0)
            {
                string Url2 = string.Format(Common.Language.Str("URL_GetUpVideoPage"), Common.PublicConfig.HttpProt, Mid, pagecount);
                string Html2 = Common.NewC.GET_HTTP(Url2, Common.PublicConfig.BilibiliCookie, false);
                Dictionary<string, object> pageResult = Common.JsonToDictionary.JsonToObject<Dictionary<string, object>>(Html2);
                if (pageResult[Common.Language.Str("Up_StatusCode")].ToString() == Common.Language.Str("Up_Ok"))
                {
                    Dictionary<string, object> pageData = pageResult["data"] as Dictionary<string, object>;
                    ArrayList Detail = pageData[Common.Language.Str("UpString")] as ArrayList;

                    foreach (Dictionary<string, object> item in Detail)
                    {
                        String Aid = item["id"].ToString();
                        String videoTitle = item["title"].ToString();
                        String Bvids = item[Common.Language.Str("Bvid")].ToString();
                        Dictionary<string, string> video = new Dictionary<string, string>() { { "id", Aid }, { "title", videoTitle }, { Common.Language.Str("Bvid"), Bvids } };
                        videos.Add(index.ToString(), video);
                        index++;
                    }
                }
                pagecount--;
            }
            return videos;
        }

        /// <summary>
        /// 番剧EPID转AVID
        /// </summary>
        /// <param name="EpID">Ep号</param>
        /// <param name="typeCode">状态返回值</param>
        /// <returns></returns>
        public static int EpToAnimeID(int EpID, out Mode.CheckResult.CheckType typeCode)
        {
            // typeCode starts as IsVIP and becomes IsBanground as soon as Reg51 fails to match. It
            // stays IsBanground even when one of the later Reg53 patterns is the one that matches.
            typeCode = CheckResult.CheckType.IsVIP;
            string url = string.Format(Common.Language.Str("Reg50"), Common.PublicConfig.HttpProt, EpID);
            string Html = Common.NewC.GET_HTTP(url, Common.PublicConfig.BilibiliCookie, false);
            // Return codes: -1 for an empty response, -2 when none of the five patterns match,
            // otherwise group 1 of the first match as an int.
            if (Html == string.Empty)
            {
                return -1;
            }
            MatchCollection matches = Regex.Matches(Html, Common.Language.Str("Reg51"));
            if (matches.Count == 0)
            {
                matches = Regex.Matches(Html, Common.Language.Str("Reg52"));
                typeCode = CheckResult.CheckType.IsBanground;
            }
            if (matches.Count == 0)
            {
                matches = Regex.Matches(Html, Common.Language.Str("Reg53"));
            }
            if (matches.Count == 0)
            {
                matches = Regex.Matches(Html, Common.Language.Str("Reg53_2"));
            }
            if (matches.Count == 0)
            {
                matches = Regex.Matches(Html, Common.Language.Str("Reg53_3"));
            }
            if (matches.Count == 0)
            {
                return -2;
            }
            return Convert.ToInt32(matches[0].Groups[1].Value);
        }

        /// <summary>
        /// Fetches the Reg55 document for Id, strips Reg56 and swaps Reg57 for Reg58 before parsing
        /// the JSON, then returns its Reg59 object. A missing Reg59 key throws; the result is null
        /// only when that entry is itself null.
        /// </summary>
        static Dictionary<string, object> GetTypeVar(int Id, CheckResult.CheckType type)
        {
            string url = string.Format(Common.Language.Str("Reg55"), Id, Common.PublicConfig.HttpProt);
            string Html = Common.NewC.GET_HTTP(url, "", false);
            Html = Html.Replace(Common.Language.Str("Reg56"), string.Empty).Replace(Common.Language.Str("Reg57"), Common.Language.Str("Reg58"));
            return (Dictionary<string, object>)(Common.JsonToDictionary.JsonToObject<Dictionary<string, object>>(Html))[Common.Language.Str("Reg59")];
        }

        /// <summary>
        /// Uses the same Reg55 request as GetTypeVar but without the text cleanup, and reads the
        /// Reg_SeasonId value from its Reg59 object.
        /// </summary>
        private static int ResolveSeasonIdForAnime(int mediaId)
        {
            string url = string.Format(Common.Language.Str("Reg55"), mediaId, Common.PublicConfig.HttpProt);
            string Html = Common.NewC.GET_HTTP(url, "", false);
            var result = (Dictionary<string, object>)Common.JsonToDictionary.JsonToObject<Dictionary<string, object>>(Html)[Common.Language.Str("Reg59")];
            return Convert.ToInt32(result[Common.Language.Str("Reg_SeasonId")]);
        }

        /// <summary>
        /// The id is the text between Reg60 and Reg61 in the Http_API_Anime response, converted
        /// with Convert.ToInt32.
        /// </summary>
        private static int GetEpID(int typeid)
        {
            string url = string.Format(Common.Language.Str("Http_API_Anime"), typeid, Common.PublicConfig.HttpProt);
            var Html = Common.NewC.GET_HTTP(url, "", false);
            int epId = Convert.ToInt32(Common.NewC.GetString(Html, Common.Language.Str("Reg60"), Common.Language.Str("Reg61"), false, 0));
            return epId;
        }
        /// <summary>
        /// 获取番剧基本信息
        /// </summary>
        /// <param name="AnimeID">番剧EPID或SSID</param>
        /// <param name="CRType">AnimeID类型</param>
        /// <returns></returns>
        public static BiliSP GetAnimeDownString(int AnimeID, CheckResult.CheckType CRType)
        {
            int spId;
            int meId;
            // For IsBanground, AnimeID is the media id and the season id is looked up from it. For
            // any other type, AnimeID is the season id and the media id comes from GetEpID. Either
            // way the detail request is made with the media id.
            if (CRType == CheckResult.CheckType.IsBanground)
            {
                meId = AnimeID;
                spId = ResolveSeasonIdForAnime(meId);
            }
            else
            {
                spId = AnimeID;
                meId = GetEpID(spId);
            }
            var typeResult = GetTypeVar(meId, CRType);
            if (typeResult == null)
            {
                return null;
            }
            BiliSP bs = new BiliSP();
            bs.SpID = spId;
            bs.MeID = meId;
            bs.Title = Common.NewC.GetDicValue(typeResult, "title").ToString();
            bs.Cover = Common.NewC.GetDicValue(typeResult, Common.Language.Str("Reg63")).ToString();
            // The description has line breaks and both Reg65 strings removed. IsFinish and
            // IsStared default to 0 when their keys are absent, and an empty Weekday value also
            // becomes 0.
            bs.Description = Common.NewC.GetDicValue(typeResult, Common.Language.Str("Reg64")).ToString().Replace(Environment.NewLine, "").Replace(Common.Language.Str("Reg65"), "").Replace(Common.Language.Str("Reg65_2"), "");
            bs.IsFinish = typeResult.ContainsKey(Common.Language.Str("Reg66")) ? Convert.ToInt32(typeResult[Common.Language.Str("Reg66")]) : 0;
            bs.IsStared = typeResult.ContainsKey(Common.Language.Str("Reg68")) ? Convert.ToInt32(typeResult[Common.Language.Str("Reg68")]) : 0;
            bs.Weekday = Common.NewC.GetDicValue(typeResult, Common.Language.Str("Weekday")).ToString() == "" ? 0 : Convert.ToInt32(Common.NewC.GetDicValue(typeResult, Common.Language.Str("Weekday")));
            bs.CreateTime = Common.NewC.GetDicValue(typeResult, Common.Language.Str("Reg70")).ToString();
            bs.Season = typeResult.ContainsKey("seasons") ? typeResult["seasons"] as ArrayList : null;
            // An empty title falls back to the Reg62 field. Provinces is derived afterwards, so it
            // uses the final title.
            if (bs.Title == "")
            {
                bs.Title = Common.NewC.GetDicValue(typeResult, Common.Language.Str("Reg62")).ToString();
            }
            bs.Provinces = Common.NewC.GetProvinces(bs.Title);
            // LoadAnimeSp fills Episodes and per-episode cids from two more requests.
            bs = LoadAnimeSp(bs);
            return bs;
        }

        /// <summary>
        /// Makes two requests: the bangumi2 document supplies the episode list (Reg59, then
        /// Reg_Result, then Reg78), and the season document supplies cids. The season is fetched
        /// even when every episode already has a cid.
        /// </summary>
        private static BiliSP LoadAnimeSp(BiliSP sp)
        {
            string BangUrl = string.Format(Common.Language.Str("Http_api_bangumi2"), Common.PublicConfig.HttpProt, sp.SpID);
            string Html = Common.NewC.GET_HTTP(BangUrl, "", false);
            var result = (Dictionary<string, object>)Common.JsonToDictionary.JsonToObject<Dictionary<string, object>>(Html)[Common.Language.Str("Reg59")];
            result = result[Common.Language.Str("Reg_Result")] as Dictionary<string, object>;
            sp.Episodes = result[Common.Language.Str("Reg78")] as ArrayList;
            BangUrl = string.Format(Common.Language.Str("Http_api_season"), Common.PublicConfig.HttpProt, sp.SpID);
            Html = Common.NewC.GET_HTTP(BangUrl, "", false);
            var season = Common.JsonToDictionary.JsonToObject<Dictionary<string, object>>(Html);

            // Episode dictionaries are changed in place. id is copied to Reg_Aid and Reg_EpId to
            // Reg72 only when the target key is missing, and the Reg77 label is always rebuilt
            // from the title and Reg80 fields.
            foreach (Dictionary<string, object> item in sp.Episodes)
            {
                if (!item.ContainsKey(Common.Language.Str("Reg_Aid")) && item.ContainsKey("id"))
                {
                    item.Add(Common.Language.Str("Reg_Aid"), item["id"]);
                }
                if (!item.ContainsKey(Common.Language.Str("Reg72")) && item.ContainsKey(Common.Language.Str("Reg_EpId")))
                {
                    item.Add(Common.Language.Str("Reg72"), item[Common.Language.Str("Reg_EpId")]);
                }
                item[Common.Language.Str("Reg77")] = string.Format(Common.Language.Str("Reg_IndexFormat"), item["title"], item[Common.Language.Str("Reg80")]);
                // A positive cid already in the episode is kept. Otherwise it is looked up in the
                // season by the episode's Reg72 value, and 0 means no match. An episode with
                // neither Reg72 nor Reg_EpId throws at that lookup.
                if (item.ContainsKey(Common.Language.Str("Reg79")) && Convert.ToInt64(item[Common.Language.Str("Reg79")]) > 0L)
                {
                    continue;
                }
                item[Common.Language.Str("Reg79")] = GetCidForEpisode(season, item[Common.Language.Str("Reg72")].ToString());
            }
            return sp;
        }

        /// <summary>
        /// This returns the cid of the first season entry whose ep-id equals epId, or 0 if none
        /// matches.
        /// </summary>
        private static int GetCidForEpisode(Dictionary<string, object> season, string epId)
        {
            foreach (Dictionary<string, object> item in (ArrayList)season[Common.Language.Str("Reg59")])
            {
                // Comparison is on ToString forms, so a numeric ep-id in the JSON matches the
                // string passed in.
                if (item[Common.Language.Str("Reg72")].ToString() == epId)
                {
                    return System.Convert.ToInt32(item[Common.Language.Str("Reg79")]);
                }
            }
            return 0;
        }

        /// <summary>
        /// 电影ssid跳转av
        /// </summary>
        /// <param name="movieId">ssid号</param>
        /// <returns></returns>
        public static int GetAvForMovieID(int movieId)
        {
            string html;
            // Any failure, whether in the request, the text extraction or the int conversion,
            // yields 0. Otherwise the Av is the text between Reg86 and Reg87.
            try
            {
                html = Common.NewC.GET_HTTP(string.Format(Common.Language.Str("Reg85"), Common.PublicConfig.HttpProt, movieId), "", false);
                return System.Convert.ToInt32(Common.NewC.GetString(html, Common.Language.Str("Reg86"), Common.Language.Str("Reg87"), false, 0));
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Builds a signed URL: the parameters, including an entry with an empty value, go through
        /// BuildQuery, and the sign is the MD5 of the query followed by appSecret, in UTF-8. Md5Hex
        /// already returns lowercase hex, so ToLower changes nothing.
        /// </summary>
        private static string GetDownUrl_Old(int CID, int Qu, bool IsMp4 = true)
        {
            string appKey = Common.Language.Str("AppKey");
            string appSecret = Common.Language.Str("AppSecret");
            Dictionary<string, string> paramDic = new Dictionary<string, string>()
            {
                { Common.Language.Str("Param_AppKey"), appKey },
                { Common.Language.Str("Reg79"), CID.ToString() },
                { Common.Language.Str("Param_Type"), Common.Language.Str("Param_TypeValue") },
                { Common.Language.Str("Param_Platform"), Common.Language.Str("ParseType_Tv") },
                { Common.Language.Str("Param_Otype"), Common.Language.Str("Param_OtypeValue") },
                { Common.Language.Str("Param_Empty"), "" }
            };
            // Qu of -1 puts the DefaultQuality value in both quality parameters; any other Qu is
            // sent as is in both.
            if (Qu == -1)
            {
                paramDic.Add(Common.Language.Str("Reg43"), DefaultQuality(IsMp4));
                paramDic.Add(Common.Language.Str("Reg40"), DefaultQuality(IsMp4));
            }
            else
            {
                paramDic.Add(Common.Language.Str("Reg43"), Qu.ToString());
                paramDic.Add(Common.Language.Str("Reg40"), Qu.ToString());
            }
            string query = BuildQuery(paramDic);
            string md5 = Md5Hex(Encoding.UTF8.GetBytes(query + appSecret)).ToLower();
            return Common.PublicConfig.HttpProt + Common.Language.Str("Url_Old") + query + Common.Language.Str("Url_Sign") + md5;
        }

        /// <summary>
        /// Qu of -1 becomes 112. The last template argument is the MD5 of today's short date
        /// string, which depends on the current culture and changes daily.
        /// </summary>
        private static string GetDownUrl_Profile(int Av, int CID, int Qu, bool IsMp4 = true)
        {
            if (Qu == -1)
            {
                Qu = 112;
            }
            string url = Common.PublicConfig.HttpProt + string.Format(Common.Language.Str("Url_Profile"), BVid_encode(Av), CID, Qu, Common.NewC.GetMd5(DateTime.Now.ToShortDateString(), false));
            return url;
        }

        /// <summary>
        /// Built the same way as the profile URL but from the Url_Tv template.
        /// </summary>
        private static string GetDownUrl_Tv(int Av, int CID, int Qu, bool IsMp4 = true)
        {

            if (Qu == -1)
            {
                Qu = 112;
            }
            return Common.PublicConfig.HttpProt + string.Format(Common.Language.Str("Url_Tv"), BVid_encode(Av), CID, Qu, Common.NewC.GetMd5(DateTime.Now.ToShortDateString(), false));
        }

        /// <summary>
        /// Identical to GetDownUrl_Old except for the platform value, ParseType_Web, and the
        /// Url_Web base.
        /// </summary>
        private static string GetDownUrl_Web(int CID, int Qu, bool IsMp4 = true)
        {
            string appKey = Common.Language.Str("AppKey");
            string appSecret = Common.Language.Str("AppSecret");
            Dictionary<string, string> paramDic = new Dictionary<string, string>()
            {
                { Common.Language.Str("Param_AppKey"), appKey },
                { Common.Language.Str("Reg79"), CID.ToString() },
                { Common.Language.Str("Param_Type"), Common.Language.Str("Param_TypeValue") },
                { Common.Language.Str("Param_Platform"), Common.Language.Str("ParseType_Web") },
                { Common.Language.Str("Param_Otype"), Common.Language.Str("Param_OtypeValue") },
                { Common.Language.Str("Param_Empty"), "" }
            };
            if (Qu == -1)
            {
                paramDic.Add(Common.Language.Str("Reg43"), DefaultQuality(IsMp4));
                paramDic.Add(Common.Language.Str("Reg40"), DefaultQuality(IsMp4));
            }
            else
            {
                paramDic.Add(Common.Language.Str("Reg43"), Qu.ToString());
                paramDic.Add(Common.Language.Str("Reg40"), Qu.ToString());
            }
            string query = BuildQuery(paramDic);
            string md5 = Md5Hex(Encoding.UTF8.GetBytes(query + appSecret)).ToLower();
            return Common.PublicConfig.HttpProt + Common.Language.Str("Url_Web") + query + Common.Language.Str("Url_Sign") + md5;
        }

        public static string GetDownUrl_Mobile(int Av, int CID, int Qu, bool IsMp4 = true)
        {
            // Uses its own key and secret and adds a timestamp, fixed parameters and the Av as id.
            // Signing goes through GetMd5 rather than Md5Hex, and the result is lowercased.
            string appKey = Common.Language.Str("AppKey_Mobile");
            string appSecret = Common.Language.Str("AppSecret_Mobile");
            Dictionary<string, string> paramDic = new Dictionary<string, string>()
            {
                { Common.Language.Str("Param_AppKey"), appKey },
                { Common.Language.Str("Reg79"), CID.ToString() },
                { Common.Language.Str("Param_Type"), Common.Language.Str("Param_TypeMobile") }
            };
            paramDic.Add(Common.Language.Str("Param_Ts"), Common.NewC.ConvertDateTimeInt(DateTime.Now).ToString());
            paramDic.Add(Common.Language.Str("Param_M1"), Common.Language.Str("Value_M1"));
            paramDic.Add(Common.Language.Str("Param_M2"), Common.Language.Str("Ok"));
            paramDic.Add(Common.Language.Str("Param_M3"), Common.Language.Str("Ok"));
            paramDic.Add(Common.Language.Str("Param_M4"), Common.Language.Str("Value_M1"));
            paramDic.Add("name", Common.Language.Str("Ok"));
            paramDic.Add(Common.Language.Str("Param_M5"), Common.Language.Str("Ok"));
            paramDic.Add(Common.Language.Str("Param_M6"), Common.Language.Str("Param_AppKey"));
            paramDic.Add(Common.Language.Str("Param_M7"), Common.Language.Str("Ok"));
            paramDic.Add(Common.Language.Str("Param_M8"), Common.Language.Str("Value_M1"));
            paramDic.Add(Common.Language.Str("Param_M9"), Common.Language.Str("Value_M9"));
            paramDic.Add(Common.Language.Str("Param_M10"), Common.Language.Str("Ok"));
            paramDic.Add("id", Av.ToString());
            // With Qu -1, Reg43 and Reg39 get DefaultQuality, while Reg40 gets Reg41 or Reg42
            // depending on IsMp4. With an explicit Qu, all three carry Qu.
            if (Qu == -1)
            {
                paramDic.Add(Common.Language.Str("Reg43"), DefaultQuality(IsMp4));
                paramDic.Add(Common.Language.Str("Reg39"), DefaultQuality(IsMp4));
                paramDic.Add(Common.Language.Str("Reg40"), IsMp4 ? Common.Language.Str("Reg41") : Common.Language.Str("Reg42"));
            }
            else
            {
                paramDic.Add(Common.Language.Str("Reg43"), Qu.ToString());
                paramDic.Add(Common.Language.Str("Reg39"), Qu.ToString());
                paramDic.Add(Common.Language.Str("Reg40"), Qu.ToString());
            }
            string query = BuildQuery(paramDic);
            string md5 = Common.NewC.GetMd5(query + appSecret, false).ToLower();
            string url = Common.PublicConfig.HttpProt + Common.Language.Str("Url_Mobile") + query + Common.Language.Str("Url_Sign") + md5;
            return url;
        }
        /// <summary>
        /// 获取番剧URL
        /// </summary>
        /// <param name="AnimeID"></param>
        /// <param name="EpisodeID"></param>
        /// <returns></returns>
        private static string GetAnimeUrl(int AnimeID, int EpisodeID)
        {
            // Any exception retries at once with no delay. tries is compared before it is
            // incremented, so the fifth failure returns an empty string. A response whose data is
            // missing or not an object returns null instead.
            int tries = 0;
            while (true)
            {
                try
                {
                    string url = string.Format(Common.Language.Str("Http_api_ep"), AnimeID, EpisodeID);
                    var Html = Common.NewC.GET_HTTP(url, Common.PublicConfig.BilibiliCookie, true);
                    var reslu = Common.JsonToDictionary.JsonToObject<Dictionary<string, object>>(Html);
                    var resluData = reslu["data"] as Dictionary<string, object>;
                    return resluData != null ? resluData[Common.Language.Str("Reg101")].ToString() : null;
                }
                catch
                {
                    if (tries++ > 3)
                    {
                        return string.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// Each hash byte becomes two lowercase hex digits, giving 32 characters. A new MD5
        /// instance is created on every call.
        /// </summary>
        static string Md5Hex(byte[] data) => MD5.Create().ComputeHash(data).Aggregate(string.Empty, (s, b) => s + b.ToString("x2"));
        /// <summary>
        /// 获取番剧cid方法一
        /// </summary>
        /// <param name="Av"></param>
        /// <returns></returns>
        public static int GetAnimeCIDForAv(int Av)
        {
            try
            {
                // Successful results would be served from AnimeCids, but nothing in this code ever
                // writes to AnimeCids.
                if (AnimeCids.ContainsKey(Av)) return AnimeCids[Av];
                // The first request finds the season id: Reg112 is removed from the page and the
                // id is taken from between Reg113 and Reg114. Empty text ends the call with 0.
                string url = string.Format(Common.Language.Str("APIBArea"), Common.PublicConfig.HttpProt, Av), html;
                html = Common.NewC.GET_HTTP(url, Common.PublicConfig.BilibiliCookie, false);
                html = html.Replace(Common.Language.Str("Reg112"), "");
                var ssidText = Common.NewC.GetString(html, Common.Language.Str("Reg113"), Common.Language.Str("Reg114"), false, 0);
                int ssid = 0;
                if (!string.IsNullOrEmpty(ssidText))
                    ssid = Convert.ToInt32(ssidText);
                else
                    return 0;
                // The second request fetches the season with a timestamp. Only the text between
                // Reg115 and Reg116 is parsed as JSON, and its Reg59 object holds the episode list
                // under Reg78.
                url = string.Format(Common.Language.Str("APIBArea2"), Common.PublicConfig.HttpProt, ssid, Common.NewC.ConvertDateTimeInt(DateTime.Now));
                html = Common.NewC.GET_HTTP(url, Common.PublicConfig.BilibiliCookie, false);
                html = Common.NewC.GetString(html, Common.Language.Str("Reg115"), Common.Language.Str("Reg116"), false, 0);
                var bangInfo = Common.JsonToDictionary.JsonToObject<Dictionary<string, object>>(html);
                var result = bangInfo[Common.Language.Str("Reg59")] as Dictionary<string, object>;
                var epsList = result[Common.Language.Str("Reg78")] as ArrayList;
                // This returns the cid field of the episode whose aid equals Av. All failures,
                // including exceptions, end with 0.
                foreach (Dictionary<string, object> item in epsList)
                {
                    if (item[Common.Language.Str("Reg_Aid")].ToString() == Av.ToString())
                    {
                        return Convert.ToInt32(item[Common.Language.Str("Reg79")]);
                    }
                }
            }
            catch { }
            return 0;
        }
        /// <summary>
        /// 获取番剧cid方法二
        /// </summary>
        /// <param name="AnimeID"></param>
        /// <param name="EpisodeID"></param>
        /// <returns></returns>
        public static int GetAnimeCIDForAnimeIDAndEpisodeID(int AnimeID, int EpisodeID)
        {
            // Each try fetches the season and returns the cid of the first entry whose Reg72
            // equals EpisodeID. A parsed season with no match returns 0 immediately without
            // retrying.
            int tries = 0;
            while (true)
            {
                try
                {
                    string Html = Common.NewC.GET_HTTP(string.Format(Common.Language.Str("Http_api_season"), Common.PublicConfig.HttpProt, AnimeID), Common.PublicConfig.BilibiliCookie, false);
                    var bangInfo = Common.JsonToDictionary.JsonToObject<Dictionary<string, object>>(Html);
                    foreach (Dictionary<string, object> item in (ArrayList)bangInfo[Common.Language.Str("Reg59")])
                    {
                        if (item[Common.Language.Str("Reg72")].ToString() == EpisodeID.ToString())
                        {
                            return Convert.ToInt32(item[Common.Language.Str("Reg79")]);
                        }
                    }
                    return 0;
                }
                catch
                {
                    // tries is compared before it is incremented: failures one to three each sleep
                    // one second and retry, and the fourth failure returns 0. That makes four
                    // attempts and about three seconds of waiting at most.
                    if (!(tries++ < 3))
                    {
                        return 0;
                    }
                    Thread.Sleep(1000);
                }
            }
        }
    }
}
