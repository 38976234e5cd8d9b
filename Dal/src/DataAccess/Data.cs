/*
 * Builds a BiliVideo record from either a video page's HTML or an API JSON response, filling its
 * title, description, uploader, times, categories and cover image, and then its list of parts.
 * ParseData first fetches a second page by AV number to read GraphVersion. Parts are built only
 * when that value is empty: from the API view by BuildPagesFromView, or from the HTML by
 * BuildPagesFromHtml. BuildPagesFromHtml tries the page's initial-state JSON, then its epList,
 * then several regex scrapes, and leans on GetCid, which may fetch more pages. GetSortName maps a
 * sub-category to a category through a table of text IDs, and FormatCID swaps a CID for one found
 * from media and episode IDs.
 */
using Common;
using Dal;
using Mode;
using Mode.Bilibili;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace DataAccess
{
    public static class Data
    {
        #region 解析视频分P数据
        /// <summary>
        /// 解析视频分P数据
        /// </summary>
        /// <param name="HtmlCode"></param>
        /// <param name="Av"></param>
        /// <returns></returns>
        public static BiliVideo ParseData(string HtmlCode, int Av, bool ApiData = false)
        {
            // The AV number is set before any check, so every early return below still carries it.
            BiliVideo VideoInfo = new BiliVideo();
            VideoInfo.Av = Av;
            // This request runs on every call, before either branch, and sends the configured
            // cookie; the GraphVersion read from it later decides whether any parts are built.
            string GraphHtml = NewC.GET_HTTP(LookupText(6418) + Av.ToString(), PublicConfig.BilibiliCookie, false);
            VideoInfo.GraphVersion = NewC.GetString(GraphHtml, LookupText(6522), LookupText(964), false, 0);

            if (ApiData)
            {
                // The API branch starts with an empty part list, so its early returns give a video
                // with no parts rather than a null list.
                VideoInfo.DownLoadData = new List<BiliPInfo>();
                BiliVideoView VideoView = JsonToDictionary.JsonToObject<BiliVideoView>(HtmlCode);
                if (HtmlCode.Contains(LookupText(6298)))
                {
                    // A login marker makes the title carry a message instead of a name: one text
                    // when no cookie is configured, another when one is. The method then returns
                    // at once.
                    VideoInfo.Title = PublicConfig.BilibiliCookie == "" ? LookupText(6612) : LookupText(6558);
                    return VideoInfo;
                }
                // Either of two other markers gives a third fixed title and returns with no
                // further fields filled.
                if (HtmlCode.Contains(LookupText(6280)) || HtmlCode.Contains(LookupText(6666)))
                {
                    VideoInfo.Title = LookupText(6684);
                    return VideoInfo;
                }

                // The title is HTML-decoded, formatted as a file name, stripped by the looked-up
                // pattern, then decoded once more inside a try, so a failure there keeps the
                // stripped title.
                VideoInfo.Title = HttpUtility.HtmlDecode(VideoView.Title);
                VideoInfo.Title = NewC.FormatFileName(VideoInfo.Title);
                VideoInfo.Title = Regex.Replace(VideoInfo.Title, LookupText(6714), "");
                try
                {
                    VideoInfo.Title = HttpUtility.HtmlDecode(VideoInfo.Title);
                }
                catch { }
                VideoInfo.Description = HttpUtility.HtmlDecode(VideoView.Description);
                VideoInfo.Description = Regex.Replace(VideoInfo.Description, LookupText(6714), "");
                VideoInfo.Up = HttpUtility.HtmlDecode(VideoView.Author);
                VideoInfo.UpImage = VideoView.Face;
                // AddTime and LastUpdateTime both get the current time; this branch never sets
                // BilibiliTime.
                VideoInfo.AddTime = NewC.ConvertDateTimeInt(DateTime.Now);
                VideoInfo.LastUpdateTime = NewC.ConvertDateTimeInt(DateTime.Now);
                VideoInfo.Img = VideoView.Pic.ToString();
                VideoInfo.SubSort = VideoView.TypeName;
                // The category is derived from the sub-category through the table below rather
                // than read from the response.
                VideoInfo.Sort = GetSortName(VideoInfo.SubSort);
                // When the graph page gave a version, DownLoadData stays the empty list set above.
                if (VideoInfo.GraphVersion == "")
                    VideoInfo.DownLoadData = BuildPagesFromView(VideoView, VideoInfo);
                return VideoInfo;
            }

            // In the HTML branch, any configured login key found in the page gives the same
            // login-message title as the API branch, with an empty part list.
            if (PublicConfig.NeedLoginKeys.Any(HtmlCode.Contains))
            {
                VideoInfo.Title = PublicConfig.BilibiliCookie == "" ? LookupText(6612) : LookupText(6558);
                VideoInfo.DownLoadData = new List<BiliPInfo>();
                return VideoInfo;
            }
            // A page that begins with the looked-up prefix is treated as an error, and its whole
            // text becomes the exception message, which nothing here catches.
            if (HtmlCode.StartsWith(LookupText(7852)))
                throw new Exception(HtmlCode);

            // A second start marker with the same end marker is tried only when the first gives an
            // empty title.
            VideoInfo.Title = NewC.GetString(HtmlCode, LookupText(7878), LookupText(7896), false, 0);
            if (VideoInfo.Title == "")
                VideoInfo.Title = NewC.GetString(HtmlCode, LookupText(7916), LookupText(7896), false, 0);
            // The title is cut at the first of two end texts, whichever it contains. Here
            // file-name formatting comes last, after replacements, trimming, pattern stripping and
            // decoding, unlike the API branch.
            VideoInfo.Title = NewC.GetString(VideoInfo.Title, "", VideoInfo.Title.Contains(LookupText(7976)) ? LookupText(7976) : LookupText(7982), false, 0);
            VideoInfo.Title = VideoInfo.Title.Replace(LookupText(7988), LookupText(7994)).Replace(LookupText(8000), LookupText(8006)).Replace(LookupText(8012), LookupText(8018)).Trim();
            VideoInfo.Title = Regex.Replace(VideoInfo.Title, LookupText(6714), "");
            try
            {
                VideoInfo.Title = HttpUtility.HtmlDecode(VideoInfo.Title);
            }
            catch { }
            VideoInfo.Title = NewC.FormatFileName(VideoInfo.Title);

            VideoInfo.Description = NewC.GetString(HtmlCode, LookupText(8024), LookupText(8084), false, 0);
            VideoInfo.Description = Regex.Replace(VideoInfo.Description, LookupText(6714), "");
            VideoInfo.UpSign = NewC.GetString(HtmlCode, LookupText(8094), LookupText(8148), false, 0);
            VideoInfo.UpSign = Regex.Replace(VideoInfo.UpSign, LookupText(6714), "");
            VideoInfo.Key = NewC.GetString(HtmlCode, LookupText(8164), LookupText(8218), false, 0);
            VideoInfo.Up = NewC.GetString(HtmlCode, LookupText(8230), LookupText(8084), false, 0);
            try
            {
                // If reading the uploader ID throws, Mid keeps the value it had before.
                VideoInfo.Mid = NewC.GetString(HtmlCode, LookupText(8280), LookupText(964), false, 0);
            }
            catch { }
            // An uploader name containing the looked-up text is cleared, and any empty name is
            // then replaced by a fixed default.
            if (VideoInfo.Up.Contains(LookupText(8296)))
                VideoInfo.Up = "";
            if (VideoInfo.Up == string.Empty)
                VideoInfo.Up = LookupText(8320);

            try
            {
                // The publish time is parsed as a long; when it is missing or not a number, the
                // current time is used instead.
                VideoInfo.BilibiliTime = Convert.ToInt64(NewC.GetString(HtmlCode, LookupText(8328), LookupText(964), false, 0));
            }
            catch
            {
                VideoInfo.BilibiliTime = NewC.ConvertDateTimeInt(DateTime.Now);
            }
            VideoInfo.LastUpdateTime = NewC.ConvertDateTimeInt(DateTime.Now);

            // Sort and SubSort come from the first group of the second and third matches. With two
            // matches only Sort is set, and with fewer neither is set; the exception is swallowed
            // either way.
            MatchCollection SortMatches = Regex.Matches(HtmlCode, LookupText(8348));
            try
            {
                VideoInfo.Sort = SortMatches[1].Groups[1].ToString();
                VideoInfo.SubSort = SortMatches[2].Groups[1].ToString();
            }
            catch { }
            try
            {
                // GetUpImage swallows its own errors, so only this conversion can reach the catch.
                // A non-numeric Mid therefore clears UpSign and UpImage, while a Mid of zero or
                // below just skips the avatar request.
                if (Convert.ToInt32(VideoInfo.Mid) > 0)
                    GetUpImage(ref VideoInfo);
            }
            catch
            {
                VideoInfo.UpSign = "";
                VideoInfo.UpImage = "";
            }
            // The cover address is read between two markers, and one looked-up text in it is
            // replaced by another.
            VideoInfo.Img = NewC.GetString(HtmlCode, LookupText(8418), LookupText(8434), false, 0).Replace(LookupText(8442), LookupText(8458));
            if (VideoInfo.GraphVersion == "")
                VideoInfo.DownLoadData = BuildPagesFromHtml(HtmlCode, VideoInfo);
            return VideoInfo;
        }
        #endregion

        #region 视频分类
        /// <summary>
        /// Each key is the text ID of a category, and its array holds the text IDs of the
        /// sub-categories under it.
        /// </summary>
        private static readonly Dictionary<int, int[]> SortTextIds = new Dictionary<int, int[]>
        {
            { 7746, new[] { 6738, 6756, 6774, 6790, 6806, 6818, 6838, 6858 } },
            { 7754, new[] { 6866, 6878, 6890, 6898, 6910, 6922, 6930 } },
            { 7762, new[] { 6948, 6956, 6968, 6998, 7028, 7054, 7062, 7076, 7088, 7110 } },
            { 7770, new[] { 7122, 7140, 7148, 7162 } },
            { 7778, new[] { 7174, 7186, 7198, 7210, 7222, 7230, 7244, 7258, 7272 } },
            { 7786, new[] { 7282, 7292, 7308, 7324, 7340, 7356, 7364, 7372, 7380 } },
            { 7794, new[] { 7388, 7396, 7404, 7414, 7424, 7432, 7440 } },
            { 7802, new[] { 7448, 7456, 7464, 7474 } },
            { 7810, new[] { 7492, 7506, 7520, 7532, 7544, 7568 } },
            { 7818, new[] { 7580, 7592, 7604, 7616, 7628, 7636, 7648 } },
            { 7826, new[] { 7656, 7668, 7680, 7694, 7708 } },
            { 7836, new[] { 7722, 7730, 7738 } }
        };

        /// <summary>
        /// Returns the category text of the entry whose list holds an ID whose text equals SubSort
        /// exactly. A null or unmatched SubSort gives the default text.
        /// </summary>
        private static string GetSortName(string SubSort)
        {
            if (SubSort != null)
            {
                foreach (KeyValuePair<int, int[]> Sort in SortTextIds)
                {
                    if (Sort.Value.Any(Id => SubSort == LookupText(Id)))
                        return LookupText(Sort.Key);
                }
            }
            return LookupText(7844);
        }

        /// <summary>
        /// Every fixed string the class passes by number, rather than as a literal, comes through
        /// this one lookup.
        /// </summary>
        private static string LookupText(int Id)
        {
            return sj263jsqZxQos8QQo7.x8yH1VFjNeiUXaW0RQ.zK14EM7G92(Id);
        }
        #endregion

        #region 视频解析器

        /// <summary>
        /// Produces one part per entry of view.List, in its order, with PName as page and part
        /// joined by "&gt;": page 2 with part "Intro" gives "2&gt;Intro". A CID that does not
        /// convert to int throws, and nothing here catches it.
        /// </summary>
        private static List<BiliPInfo> BuildPagesFromView(BiliVideoView view, BiliVideo video)
        {
            return view.List.Select(e => e.Value).Select(x => new BiliPInfo() { Av = video.Av, Cid = Convert.ToInt32(x.CID), P = x.Page, PName = x.Page + ">" + x.Part, Name = video.Title, Provinces = NewC.GetProvinces(video.Title) }).ToList();
        }

        /// <summary>
        /// The sources are tried in order: the state's VideoData pages, then its epList, then three
        /// regex scrapes, and finally a single part from GetCid. The first source that yields
        /// anything is returned.
        /// </summary>
        private static List<BiliPInfo> BuildPagesFromHtml(string html, BiliVideo video)
        {
            List<BiliPInfo> pages = new List<BiliPInfo>();
            // Everything up to the script that follows the marker is taken as the state JSON, so
            // when the marker is absent the string is empty and the JSON parse below is skipped.
            string stateJson = NewC.GetString(html, "window.__INITIAL_STATE__=", ";(function", false, 0);

            BiliHtmlInitialState state = null;
            if(stateJson != "")
            {
                state = JsonToDictionary.JsonToObject<BiliHtmlInitialState>(stateJson);
            }
            // When the state holds video data, its Pages alone make up the answer, even if that
            // list is empty.
            if (state?.VideoData != null)
            {
                pages.AddRange(state.VideoData.Pages.Select(x => new BiliPInfo() { Av = video.Av, Cid = Convert.ToInt32(x.CID), PName = x.Page + ">" + x.Part, Name = video.Title, Provinces = NewC.GetProvinces(video.Title), P = x.Page }));
                return pages;
            }
            // Without video data the same state text is read as a loose dictionary and its
            // "epList" entries are the whole answer; without a state or its "epList" the page is
            // scraped below.
            Dictionary<string, object> stateValues = stateJson == "" ? null : JsonToDictionary.JsonToObject<Dictionary<string, object>>(stateJson);
            // An "epList" value that is not an ArrayList turns into null through the as cast, so
            // the scrape path is taken.
            ArrayList epList = stateValues != null && stateValues.ContainsKey("epList") ? stateValues["epList"] as ArrayList : null;
            if (epList != null)
            {
                // Every epList entry must be a string-keyed dictionary or the Cast throws. P comes
                // from "index", so a non-numeric index also throws out of ParseData.
                pages.AddRange(epList.Cast<Dictionary<string, object>>().Select(x => new BiliPInfo() { Av = video.Av, Cid = Convert.ToInt32(x["cid"]), PName = x["index"]?.ToString() + ">" + x["index_title"]?.ToString(), Name = video.Title, Provinces = NewC.GetProvinces(video.Title), P = Convert.ToInt32(x["index"]) }));
                return pages;
            }
            MatchCollection titleMatches = Regex.Matches(html, @"制作人<\/span><strong class=""v-hp-title"">(?<Wiki>[\s\w\W]+)?<\/strong>");
            if (titleMatches.Count > 0)
            {
                // Parts found by scraping are numbered from 1 in match order, since the page gives
                // no number of its own; the pattern holds no ID, so it comes from the page text.
                int PageID = 1;
                // One CID is taken from the whole page and shared by every scraped part.
                int Cid = GetCid(html, video.Av, out _);
                pages.AddRange(titleMatches.Cast<Match>().Select(x => new BiliPInfo() { Av = video.Av, Cid = Cid, PName = HttpUtility.HtmlDecode(x.Groups[1].Value), Name = video.Title, Provinces = NewC.GetProvinces(video.Title), P = PageID++ }));
                return pages;
            }
            else
            {
                titleMatches = Regex.Matches(html, LookupText(8696));
                if (titleMatches.Count > 0)
                {
                    int PageID = 1;
                    // In this pattern, group 2 is the part title, converted by ToGB2312 and
                    // prefixed with the running number, and group 3 is the CID. For example, the
                    // third match gives "3>" followed by its title.
                    pages.AddRange(titleMatches.Cast<Match>().Select(x => new BiliPInfo() { Av = video.Av, Cid = Convert.ToInt32(x.Groups[3].Value), PName = HttpUtility.HtmlDecode(PageID + ">" + NewC.ToGB2312(x.Groups[2].Value)), Name = video.Title, Provinces = NewC.GetProvinces(video.Title), P = PageID++ }));
                    return pages;
                }
                titleMatches = Regex.Matches(html, @"<a href=""\/bangumi\/play\/ep(?<MediaInfoCID>\d+)"" class=""v-wiki-imglist-lk"">(?<Wiki>[\s\w\W]+?)?<\/a>[\s]+?<div[\w\W]+?<div class=""v-wiki-imglist-tt"">(?<Title>[\s\w\W]+?)?<\/div>");
                if (titleMatches.Count > 0)
                {
                    int PageID = 1;
                    // Each episode link costs one GetCid call, which fetches that episode's page.
                    // The link text serves as PName only when GetCid returns no title.
                    pages.AddRange(titleMatches.Cast<Match>().Select(x => new BiliPInfo() { Av = video.Av, Cid = GetCid("https://www.bilibili.com/bangumi/play/ep" + x.Groups[1].Value, video.Av, out string PName), PName = PName == "" ? NewC.ToGB2312(x.Groups[2].Value) : PName, Name = video.Title, Provinces = NewC.GetProvinces(video.Title), P = PageID++ }));
                }
                else
                {
                    // With no pattern matched, the video gets one part numbered 1. Its PName is
                    // whatever GetCid put in title, which stays empty unless the season lookup
                    // ran.
                    pages.Add(new BiliPInfo()
                    {
                        Av = video.Av,
                        Cid = GetCid(html, video.Av, out string PName),
                        PName = PName,
                        Name = video.Title,
                        Provinces = NewC.GetProvinces(video.Title),
                        P = 1
                    });
                }
                return pages;
            }
        }
        /// <summary>
        /// Tries, in order: the number after "ep_id", then (after fetching the page if given an
        /// address) "videoid:", two "/av" forms, and a season lookup by av. Any exception returns
        /// the value reached so far, and 0 means nothing was found.
        /// </summary>
        private static int GetCid(string page, int av, out string title) //CID
        {
            title = "";
            int cid = 0;
            try
            {
                try
                {
                    // The text between "ep_id": and the next "}" must be a bare integer:
                    // "\"ep_id\":123}" gives 123. If another field follows first, the conversion
                    // throws and is ignored.
                    cid = Convert.ToInt32(NewC.GetString(page, "\"ep_id\":", "}", false, 0));
                }
                catch { }

                if (cid > 0)
                {
                    return cid;
                }

                // An address is fetched here and replaced by the response body; page text is read
                // as it is.
                if (page.StartsWith("http"))
                {
                    page = NewC.GET_HTTP(page, PublicConfig.BilibiliCookie, false);
                }
                // The page is lower-cased first, so "videoId:" also matches. A page containing
                // "/av170001/" gives 170001 on the next try.
                int.TryParse(NewC.GetString(page.ToLower(), "videoid:", ",", false, 0), out cid);
                if (cid == 0) int.TryParse(NewC.GetString(page.ToLower(), @"\/av", @"\/", false, 0), out cid);
                if (cid == 0) int.TryParse(NewC.GetString(page.ToLower(), @"\/av", "", false, 0), out cid);
                if (cid == 0)
                {
                    // As a last resort the number is used as a season ID: the redirect target
                    // gives the season ID, one request gives the episode title into title, and a
                    // second gives the ID.
                    string redirectUrl = Common.NewC.Get302Url(string.Format(Common.PublicConfig.HttpProt + @"www.bilibili.com/bangumi/play/ss{0}", av));
                    if (redirectUrl != "")
                    {
                        string season_id = NewC.GetString(redirectUrl, "/ss", "", false, 0);
                        string strJson = NewC.GET_HTTP(Common.PublicConfig.HttpProt + "bangumi.bilibili.com/jsonp/seasoninfo/" + season_id + LookupText(9144), "", false);
                        Dictionary<string, object> result = Common.JsonToDictionary.JsonToObject<Dictionary<string, object>>(strJson);
                        // The chain result → episodes → long_title must have exactly this shape.
                        // Otherwise it throws, title stays empty and the outer catch returns 0. If
                        // only the later request fails, title is set but the result is 0.
                        title = ((Dictionary<string, object>)((Dictionary<string, object>)result["result"])["episodes"])["long_title"].ToString();
                        title = HttpUtility.HtmlDecode(title);
                        strJson = NewC.POST_HTTP(Common.PublicConfig.HttpProt + LookupText(9212), LookupText(9300) + season_id, "", false);
                        result = Common.JsonToDictionary.JsonToObject<Dictionary<string, object>>(strJson);
                        cid = Convert.ToInt32(((Dictionary<string, object>)result["result"])["cid"]);
                    }
                }
            }
            catch
            { }

            return cid;
        }
        #endregion

        #region 处理up头像
        /// <summary>
        /// Sends the uploader ID to the member API and takes the face address from the reply. Any
        /// failure leaves UpImage as it was.
        /// </summary>
        public static void GetUpImage(ref BiliVideo VideoInfo)
        {
            try
            {
                WebClient wc = new WebClient
                {
                    Encoding = Encoding.UTF8
                };
                wc.Headers.Set(LookupText(9326), Common.PublicConfig.Accept_Language);
                wc.Headers.Set(LookupText(9360), LookupText(9388));
                wc.Headers.Set(LookupText(9488), LookupText(9506));
                // With this overload, the second argument is the HTTP method, and the body is the
                // looked-up prefix followed by Mid.
                string resulttxt = wc.UploadString(Common.PublicConfig.HttpProt + "member.bilibili.com/arcapi", LookupText(9662), LookupText(9674) + VideoInfo.Mid);
                BiliUpInfo Result = JsonToDictionary.JsonToObject<BiliUpInfo>(resulttxt);
                VideoInfo.UpImage = Result.Data.Face;
            }
            catch { }
        }

        #endregion

        #region 修改CID

        /// <summary>
        /// 根据番剧ID和剧集ID获取cid
        /// </summary>
        /// <returns></returns>
        public static int FormatCID(int cid, BiliVideo videoInfo, Dictionary<string, object> temp)
        {
            int oldcid = cid;
            // The input CID comes back unchanged unless temp has both "media_id" and "ep_id".
            if (!temp.ContainsKey("media_id") || !temp.ContainsKey("ep_id")) return cid;

            cid = Bilibili.GetAnimeCIDForAnimeIDAndEpisodeID(Convert.ToInt32(temp["media_id"]), Convert.ToInt32(temp["ep_id"]));

            // A lookup result of 0 falls back to the first part's CID, and then to the input. For
            // example, with parts [555, …] the result is 555, and with no parts it is the original
            // cid.
            if (cid == 0 && videoInfo.DownLoadData.Count > 0)
            {
                cid = videoInfo.DownLoadData[0].Cid;
            }

            if (cid == 0) cid = oldcid;
            return cid;
        }
        #endregion
    }
}
