/*
 * Signs a user in to a web account over HTTP in three ways: polling a QR-code login, posting a
 * captcha plus an RSA-encrypted password, or posting a signed app-key form. Every method shares
 * the static cookie string _cookie. ProcessCookies rebuilds it from response cookies, and the
 * login methods extend it from Set-Cookie headers before copying it to PublicConfig.BilibiliCookie
 * and saving it encrypted through SaveCookieFile. Callers first fetch a captcha or QR bitmap, and
 * both of those start with FetchLoginPage to seed cookies. GetQrImage stores the key that
 * GetLoginInfoHeart posts on each poll. The state is static and unlocked, so concurrent calls
 * would interleave writes to the same fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Web;
using Gma.QrCodeNet.Encoding;
using Gma.QrCodeNet.Encoding.Windows.Render;
using System.Text;
using System.Windows.Forms;
using Common;

using System.Drawing;
using System.Drawing.Imaging;

namespace Dal.bi
{
    public static class Login
    {
        /// <summary>
        /// Cookie header sent by each request here. ProcessCookies replaces it, and the two
        /// password-login methods and GetLoginInfoHeart append name=value pairs to it.
        /// </summary>
        private static string _cookie = string.Empty;
        /// <summary>
        /// Holds the first SESSDATA value seen. ProcessCookies fills it only while it is empty, so
        /// later responses never replace it.
        /// </summary>
        private static string _SESSDATA = string.Empty;
        /// <summary>
        /// Set by GetQrImage and read by GetLoginInfoHeart, so polling is only meaningful after a
        /// QR image has been requested.
        /// </summary>
        private static string _qrcode_key = string.Empty;
        /// <summary>
        /// Resolved once, when the type is first used. Both requests in NewLoginBilibili send it
        /// and include it in their signed text.
        /// </summary>
        private static string _appKey = LookupString(14672);

        /// <summary>
        /// Sends a GET with a random query value so the URL differs on every call. The body is read
        /// and discarded, and the point of the call is the cookies that ProcessCookies takes from
        /// the response.
        /// </summary>
        private static void FetchLoginPage()
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(string.Concat(PublicConfig.HttpProt, "/logout?DedeUserID=", new Random().NextDouble().ToString()));
            request.Headers.Add("Cookie", _cookie);
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            try
            {
                StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.Default);
                sr.ReadToEnd();
                ProcessCookies(response.Cookies);
            }
            finally { if (response != null) response.Dispose(); }
        }

        /// <summary>
        /// Rebuilds _cookie as SESSDATA, then a separator, then the value of one other named
        /// cookie. If the response carries no cookies, the method returns early and _cookie keeps
        /// its previous value.
        /// </summary>
        private static void ProcessCookies(CookieCollection cookies)
        {
            if (cookies.Count == 0)
            {
                return;
            }
            // Stays empty if the second cookie is absent, so _cookie then ends with the separator
            // and no value.
            string str = string.Empty;
            foreach (Cookie cookie in cookies)
            {
                string name = cookie.Name;
                if (name == null)
                {
                    continue;
                }
                if (name == "SESSDATA")
                {
                    // Only the first SESSDATA is kept. A later response with a new SESSDATA still
                    // rebuilds _cookie, but around the stored value.
                    if (_SESSDATA == "")
                    {
                        _SESSDATA = cookie.Value;
                    }
                    continue;
                }
                if (name == LookupString(12452))
                {
                    str = cookie.Value;
                }
            }
            _cookie = string.Concat("SESSDATA=", _SESSDATA, LookupString(12488), str);
        }

        /// <summary>
        /// Loads the captcha page and pulls two values out of its script text. The second is
        /// returned through _jd4, and the sid value is the return value. LoginBilibili uses them as
        /// the RSA key and as a password prefix.
        /// </summary>
        private static string GetSig(out string _jd4)
        {
            string sid;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(string.Concat(PublicConfig.HttpProt, "/captcha?t=0.", new Random().NextDouble().ToString()));
            request.Headers.Add("Cookie", _cookie);
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            try
            {
                StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.Default);
                string text = sr.ReadToEnd();
                // Common.NewC.GetString uses the setCookie call text as the start marker and a
                // looked-up string as the end marker, taking the text between them.
                sid = Common.NewC.GetString(text, "setCookie('sid', '", LookupString(12628), false, 0);
                _jd4 = Common.NewC.GetString(text, "setCookie('_jd4', '", LookupString(8434), false, 0);
                ProcessCookies(response.Cookies);
            }
            finally
            {
                if (response != null)
                {
                    response.Dispose();
                }
            }
            return sid;
        }

        /// <summary>
        /// Seeds cookies with FetchLoginPage, then downloads the captcha image with the same
        /// cookies so the answer matches this session.
        /// </summary>
        public static Bitmap GetVerCodeImage()
        {
            FetchLoginPage();
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(string.Concat(PublicConfig.HttpProt, "/captcha?DedeUserID=", new Random().NextDouble().ToString()));
            httpWebRequest.Referer = LookupString(12730);
            httpWebRequest.Headers.Add(LookupString(9326), PublicConfig.Accept_Language);
            httpWebRequest.UserAgent = PublicConfig.HTTP_UserAgent;
            // With no cookie yet, an empty CookieContainer is attached instead of a header, so
            // that response.Cookies is filled for ProcessCookies.
            if (_cookie != "")
            {
                httpWebRequest.Headers.Add("Cookie", _cookie);
            }
            else
            {
                httpWebRequest.CookieContainer = new CookieContainer();
            }
            HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
            try
            {
                Stream stream = httpWebResponse.GetResponseStream();
                using (System.Drawing.Image image = System.Drawing.Image.FromStream(stream))
                {
                    ProcessCookies(httpWebResponse.Cookies);
                    // Copies the decoded image into a new Bitmap before the source image and
                    // response are disposed. GDI+ images built with FromStream need their stream
                    // to stay open, so returning the image itself would leave it unusable.
                    return new System.Drawing.Bitmap(image);
                }
            }
            finally
            {
                if (httpWebResponse != null)
                {
                    httpWebResponse.Dispose();
                }
            }
        }

        /// <summary>
        /// Requests a QR login session as JSON. It stores the session key in _qrcode_key and
        /// renders the returned URL as a 171-pixel PNG QR code. It returns null when the JSON code
        /// is not "0".
        /// </summary>
        public static Bitmap GetQrImage()
        {
            FetchLoginPage();
            string json = Common.NewC.GET_HTTP(PublicConfig.HttpProt + LookupString(12804), "", false);
            System.Drawing.Bitmap result = null;

            Dictionary<string, object> dic = Common.JsonToDictionary.JsonToObject<Dictionary<string, object>>(json);
            if (dic["code"].ToString() != "0")
            {
                return result;
            }
            string url = ((Dictionary<string, object>)dic["data"])[LookupString(9894)].ToString();
            _qrcode_key = ((Dictionary<string, object>)dic["data"])[LookupString(12894)].ToString();
            QrCode qrCode = new QrCode();
            // Level H is the highest QR error-correction level, so the code still scans if part of
            // it is damaged.
            QrEncoder encoder = new QrEncoder(ErrorCorrectionLevel.H);
            encoder.TryEncode(url, out qrCode);
            // The stream is left open on purpose, because a Bitmap built from a stream reads from
            // that stream for its whole lifetime.
            MemoryStream stream = new MemoryStream();
            FixedCodeSize size = new FixedCodeSize(171, QuietZoneModules.Two);
            new GraphicsRenderer(size, Brushes.Black, Brushes.White).WriteToStream(qrCode.Matrix, ImageFormat.Png, stream);
            result = new Bitmap(stream);
            return result;
        }

        /// <summary>
        /// Posts the stored QR key once per call, so it is meant to be called repeatedly. When the
        /// response code matches one looked-up value, it returns only the data field and saves
        /// nothing. In every other case it merges the response's Set-Cookie pairs into _cookie,
        /// saves them, and returns the whole JSON text.
        /// </summary>
        public static string GetLoginInfoHeart()
        {
            if (_qrcode_key == null)
            {
                return string.Empty;
            }
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(PublicConfig.HttpProt + "/qrcode/getLoginInfo");
            httpWebRequest.Method = "POST";
            httpWebRequest.KeepAlive = true;
            httpWebRequest.Referer = "https://passport.bilibili.com/login";
            httpWebRequest.Accept = LookupString(13118);
            httpWebRequest.ContentType = "application/x-www-form-urlencoded; charset=UTF-8";
            httpWebRequest.UserAgent = PublicConfig.HTTP_UserAgent;
            httpWebRequest.Headers.Add(LookupString(9326), PublicConfig.Accept_Language);
            httpWebRequest.Headers.Add("Origin", "https://passport.bilibili.com");
            httpWebRequest.Headers.Add(LookupString(10778), _cookie);
            byte[] bytes = Encoding.UTF8.GetBytes(string.Concat("oauthKey=", _qrcode_key, LookupString(13374)));
            httpWebRequest.ContentLength = bytes.Length;
            using (Stream requestStream = httpWebRequest.GetRequestStream())
            {
                requestStream.Write(bytes, 0, bytes.Length);
            }
            WebResponse httpWebResponse = httpWebRequest.GetResponse();
            using (StreamReader streamReader = new StreamReader(httpWebResponse.GetResponseStream() ?? throw new InvalidOperationException(), Encoding.UTF8))
            {
                string retString = streamReader.ReadToEnd();
                Dictionary<string, object> dic = Common.JsonToDictionary.JsonToObject<Dictionary<string, object>>(retString);
                if (dic["code"].ToString() == LookupString(13520))
                {
                    return dic["data"].ToString();
                }

                // All Set-Cookie values come back as one header string, so splitting on ';' mixes
                // cookie pairs with their attributes. The three names checked below are dropped,
                // and every other piece is appended.
                string[] cookies = (httpWebResponse.Headers.Get("Set-Cookie") ?? "").Replace("HttpOnly", "").Split(';');
                foreach (string cookie in cookies)
                {
                    try
                    {
                        // A piece without '=' makes pair[1] throw. The empty catch skips that
                        // piece and keeps processing the rest.
                        string[] pair = cookie.Split('=');
                        string name = pair[0].Trim();
                        if (name == LookupString(13576) || name == LookupString(13592) || name == LookupString(13610))
                        {
                            continue;
                        }
                        _cookie = string.Concat(_cookie, LookupString(13622), pair[0].Trim(), LookupString(4642), pair[1].Trim());
                    }
                    catch
                    {
                    }
                }
                PublicConfig.BilibiliCookie = _cookie;
                SaveCookieFile();
                return retString;
            }
        }

        /// <summary>
        /// Accepts a server certificate only when the TLS policy reports no errors of any kind.
        /// </summary>
        private static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Password login using the captcha answer in Code. It returns the server's error value
        /// when the JSON has more than two entries. On success it returns the raw JSON after
        /// merging cookies, and it returns an empty string on any exception.
        /// </summary>
        public static string LoginBilibili(string UserName, string Password, string Code)
        {
            try
            {
                // ServicePointManager is process-wide, so this callback applies to every later
                // HTTPS request in the application, not only to this login.
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);
                string jd4 = string.Empty;
                // GetSig must run before encryption: its sid, with one substring removed, is the
                // key argument, and jd4 is prepended to the password.
                string sid = GetSig(out jd4).Replace(LookupString(13630), "");
                Password = Common.RSAFromPkcs8.EncryptData(jd4 + Password, sid, LookupString(13638));
                string postData = string.Concat(LookupString(13652), HttpUtility.UrlEncode(UserName, Encoding.UTF8), LookupString(13666), HttpUtility.UrlEncode(Password, Encoding.UTF8), LookupString(13680), Code);
                HttpWebRequest web = (HttpWebRequest)WebRequest.Create(PublicConfig.HttpProt + LookupString(13756));
                if (PublicConfig.Debug)
                {
                    // In debug builds the form body, which holds the encrypted password, is
                    // written to a file.
                    File.WriteAllText(LookupString(13828), postData);
                }
                // Forces HTTP/1.0 for this request only.
                web.ProtocolVersion = HttpVersion.Version10;
                web.Method = "POST";
                web.KeepAlive = true;
                web.Referer = LookupString(12730);
                web.Accept = LookupString(13118);
                web.ContentType = "application/x-www-form-urlencoded; charset=UTF-8";
                web.UserAgent = PublicConfig.HTTP_UserAgent;
                web.Headers.Add(LookupString(9326), PublicConfig.Accept_Language);
                web.Headers.Add("Origin", "https://passport.bilibili.com");
                web.Headers.Add(LookupString(10778), _cookie);
                byte[] bytes = Encoding.UTF8.GetBytes(postData);
                web.ContentLength = bytes.Length;
                using (Stream reqstream = web.GetRequestStream())
                {
                    reqstream.Write(bytes, 0, bytes.Length);
                }
                HttpWebResponse myResp = (HttpWebResponse)web.GetResponse();
                StreamReader reader = new StreamReader(myResp.GetResponseStream() ?? throw new InvalidOperationException(), Encoding.UTF8);
                try
                {
                    string retString = reader.ReadToEnd();
                    if (PublicConfig.Debug)
                    {
                        File.WriteAllText(LookupString(13850), retString);
                    }
                    Dictionary<string, object> dic = Common.JsonToDictionary.JsonToObject<Dictionary<string, object>>(retString);
                    // Reads the result by entry count. More than two entries is treated as a reply
                    // carrying an error value, and two or fewer as success, which continues to the
                    // cookie handling.
                    if (dic.Count > 2)
                    {
                        try
                        {
                            // Tries the value nested under one key first. If that key is missing
                            // or not an object, the cast or lookup throws and the catch falls back
                            // to the top-level field.
                            return ((Dictionary<string, object>)dic[LookupString(13888)])[LookupString(2166)].ToString();
                        }
                        catch
                        {
                            return dic[LookupString(2166)].ToString();
                        }
                    }
                    // A missing Set-Cookie header makes ToString throw. The outer catch turns that
                    // into the empty-string result.
                    string[] cookies = myResp.Headers["Set-Cookie"].ToString().Replace("HttpOnly", "").Split(';');
                    foreach (string cookie in cookies)
                    {
                        try
                        {
                            string[] pair = cookie.Split('=');
                            if (pair[0].Trim() == LookupString(13576))
                            {
                                continue;
                            }
                            if (pair[0].Trim() == LookupString(13592))
                            {
                                continue;
                            }
                            if (pair[0].Trim() == LookupString(13610))
                            {
                                continue;
                            }
                            // Works like the loop in GetLoginInfoHeart, but also removes one
                            // looked-up substring from each cookie name before appending it.
                            _cookie = string.Concat(_cookie, LookupString(13622), pair[0].Trim().Replace(LookupString(13906), ""), LookupString(4642), pair[1].Trim());
                        }
                        catch
                        {
                        }
                    }
                    PublicConfig.BilibiliCookie = _cookie;
                    SaveCookieFile();
                    return retString;
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Dispose();
                    }
                }
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Four-step login. It posts a signed captcha request to get a hash and key, converts the
        /// key with PostEncodedBody, and encrypts the password through EncryptPassword. It then
        /// posts the signed credentials, retrying on status -449. It returns the response code as
        /// text, or the exception message if any step throws.
        /// </summary>
        public static string NewLoginBilibili(string UserName, string Password, string Code) // 新api登陆
        {
            try
            {
                // The signature is the MD5 of exactly the text before "&sign=". Changing the order
                // or the encoding of any field would make the signed text differ from the body the
                // server sees.
                string key = string.Concat("appkey=", _appKey, "&captcha=", Code, "&sign=", ComputeMd5(string.Concat("appkey=", _appKey, "&captcha=", Code)));
                string tempJson = Common.NewC.POST_HTTP(PublicConfig.HttpProt + LookupString(13968), key, "", true);
                Dictionary<string, object> dict = Common.JsonToDictionary.JsonToObject<Dictionary<string, object>>(tempJson);
                string Hash = ((Dictionary<string, object>)dict["data"])["hash"].ToString();
                string publicKey = PostEncodedBody(((Dictionary<string, object>)dict["data"])[LookupString(14068)].ToString());
                Password = EncryptPassword(Hash, Password, publicKey);
                // Password and user name are percent-encoded with UrlEncode before signing, so the
                // sign covers the encoded form that is actually sent.
                key = string.Concat("appkey=", _appKey, "&captcha=", Code, LookupString(14078), UrlEncode(Password), LookupString(14102), UrlEncode(UserName));
                string sign = ComputeMd5(key);
                key = string.Concat(key, "&sign=", sign);
                // Counts retries after status -449. Starting from 0, the request runs at most
                // three times, and each -449 reply waits one second, including the last one.
                int retries = 0;
                while (true)
                {
                    HttpWebRequest web = (HttpWebRequest)(WebRequest.Create(string.Concat(PublicConfig.HttpProt, "/x/passport-login/web/login?")));
                    if (Common.PublicConfig.Debug)
                    {
                        File.WriteAllText(LookupString(13828), key);
                    }

                    web.Method = "POST";
                    web.ContentType = "application/x-www-form-urlencoded; charset=UTF-8";
                    web.Headers.Add(LookupString(10778), _cookie);
                    web.UserAgent = PublicConfig.HTTP_UserAgentLogin;
                    byte[] bytes = Encoding.UTF8.GetBytes(key);
                    web.ContentLength = bytes.Length;
                    using (Stream reqstream = web.GetRequestStream())
                    {
                        reqstream.Write(bytes, 0, bytes.Length);
                    }
                    HttpWebResponse myResp = (HttpWebResponse)(web.GetResponse());
                    StreamReader reader = new StreamReader(myResp.GetResponseStream(), Encoding.UTF8);
                    try
                    {
                        tempJson = reader.ReadToEnd();
                        if (Common.PublicConfig.Debug)
                        {
                            File.WriteAllText(LookupString(13850), tempJson);
                        }
                        // The code is compared as an int, so a code parsed as any other numeric
                        // type skips both branches and is only returned as text.
                        dict = Common.JsonToDictionary.JsonToObject<Dictionary<string, object>>(tempJson);
                        System.Diagnostics.Debug.WriteLine(dict[LookupString(2166)]);
                        object code = dict[LookupString(2166)];
                        if (code is int)
                        {
                            int status = (int)code;
                            if (status == -449)
                            {
                                Thread.Sleep(1000);
                                if (retries < 2)
                                {
                                    retries++;
                                    // Continuing inside the try still runs the finally block, so
                                    // each attempt's reader is disposed before the next request.
                                    continue;
                                }
                            }
                            else if (status != -105 && status == 0)
                            {
                                // On status 0 the cookie string is built only from the data's
                                // cookie list. It replaces PublicConfig.BilibiliCookie, and
                                // _cookie is not updated.
                                Dictionary<string, object> data = dict["data"] as Dictionary<string, object>;
                                Dictionary<string, object> cookieInfo = data[LookupString(14218)] as Dictionary<string, object>;
                                ArrayList cookieList = cookieInfo[LookupString(14244)] as ArrayList;
                                // Formats each cookie entry's name and value with the looked-up
                                // pattern and joins them in list order. An empty list gives an
                                // empty string.
                                string cookie = cookieList.Cast<Dictionary<string, object>>().Aggregate(string.Empty, (current, item) => current + string.Format(LookupString(15276), item[LookupString(2206)], item[LookupString(15296)]));
                                PublicConfig.BilibiliCookie = cookie;
                                SaveCookieFile();
                            }
                        }
                        if (Common.PublicConfig.Debug)
                        {
                            File.WriteAllText(Application.StartupPath + LookupString(14262), tempJson, Encoding.UTF8);
                        }
                        // Returns the code for every outcome, including -449 after the retries are
                        // used up and any failure code.
                        return dict[LookupString(2166)].ToString();
                    }
                    finally
                    {
                        if (reader != null)
                        {
                            reader.Dispose();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (Common.PublicConfig.Debug)
                    MessageBox.Show(ex.ToString());
                return ex.Message;
            }
        }

        /// <summary>
        /// Percent-encodes one character at a time and uppercases each escape, leaving unchanged
        /// any character that HttpUtility.UrlEncode leaves alone. For example, "a/b c" becomes
        /// "a%2Fb+c": '/' encodes to "%2f" and is uppercased, and the space becomes '+'. The case
        /// of each escape changes the MD5 sign computed over the text.
        /// </summary>
        public static string UrlEncode(string str)
        {
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < str.Length; i++)
            {
                char c = str[i];
                if (HttpUtility.UrlEncode(c.ToString()) != c.ToString())
                {
                    builder.Append(HttpUtility.UrlEncode(c.ToString()).ToUpper());
                }
                else
                {
                    builder.Append(c);
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Sends the text, URL-encoded after a fixed form prefix, to a looked-up endpoint and
        /// returns the response body. NewLoginBilibili uses the result as the key for
        /// EncryptPassword.
        /// </summary>
        private static string PostEncodedBody(string text) => Common.NewC.POST_HTTP(LookupString(14288), LookupString(14426) + HttpUtility.UrlEncode(text), string.Empty, false);

        /// <summary>
        /// Encryption is done remotely: the hash, password and key are each percent-encoded and
        /// posted as a form, and the response body is returned as the encrypted password.
        /// </summary>
        private static string EncryptPassword(string hash, string password, string key)
        {
            hash = UrlEncode(hash);
            password = UrlEncode(password);
            key = UrlEncode(key);
            return Common.NewC.POST_HTTP(LookupString(14440), string.Concat(LookupString(14560), hash, LookupString(14078), password, LookupString(14582), key), string.Empty, false);
        }

        /// <summary>
        /// Appends a fixed secret string before hashing and lowercases the hex digest. The signs in
        /// NewLoginBilibili depend on this exact concatenation order.
        /// </summary>
        private static string ComputeMd5(string str) => Common.NewC.GetMd5(str + "YOUR_APP_SECRET", false).ToLower();

        /// <summary>
        /// Stores PublicConfig.BilibiliCookie AES-encrypted at the configured path. Any failure is
        /// swallowed, so the cookie may then exist only in memory.
        /// </summary>
        private static void SaveCookieFile()
        {
            try
            {
                string encrypted = Common.Aes.Encrypt_AES(PublicConfig.BilibiliCookie);
                File.WriteAllText(Common.PublicConfig.BilibiliCookieFilePath, encrypted);
            }
            catch { }
        }

        /// <summary>
        /// Every header name, URL, JSON key and form fragment that this class looks up by numeric
        /// id is resolved through this single call.
        /// </summary>
        private static string LookupString(int id)
        {
            return sj263jsqZxQos8QQo7.x8yH1VFjNeiUXaW0RQ.zK14EM7G92(id);
        }
    }
}
