// Stand-in for the web: Bilibili's servers and the product maker's own servers, which can't be
// had here. An HTTP proxy on 127.0.0.1 (http_proxy points the code at it; https comes through
// CONNECT and gets a certificate for these hosts) that answers, for the addresses the code writes
// in plain text, what the code asks of them, computed from the data folder and its own state:
//   comment.bilibili.com/{cid}.xml        the comment file data/comment/{cid}.xml, else 404
//   api.live.bilibili.com                 sign-in once a day per user (DedeUserID cookie),
//                                         heartbeats counted per user, the award task; the
//                                         sign-in and the task need ts, the time in seconds
//   mp3.service.example/lhb.aspx          checks the sign made with data/sk.txt, answers the
//                                         address that data/mp3.txt holds for the id
//   stats.service.example/app/api         records each click posted; a GET lists them
//   update.example/ffmpegmd5.txt          the MD5 of the ffmpeg file it serves
// Any other host gets 502.
// Usage: WebStandIn.exe PORT DATA_FOLDER CERTIFICATE.pfx FFMPEG_FILE
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Web;

public static class WebStandIn
{
    private static readonly string[] Hosts = { "comment.bilibili.com", "api.live.bilibili.com", "mp3.service.example", "stats.service.example", "update.example" };
    private static string dataFolder;
    private static string ffmpegFile;
    private static X509Certificate2 certificate;
    private static readonly object stateLock = new object();
    private static readonly Dictionary<string, string> signedDay = new Dictionary<string, string>();
    private static readonly Dictionary<string, int> heartbeats = new Dictionary<string, int>();
    private static readonly Dictionary<string, long> taskStart = new Dictionary<string, long>();
    private static readonly List<string> clicks = new List<string>();

    public static void Main(string[] args)
    {
        dataFolder = args[1];
        certificate = new X509Certificate2(args[2], "");
        ffmpegFile = args[3];
        TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
        listener.Start();
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => Serve(client)) { IsBackground = true }.Start();
        }
    }

    private class Request
    {
        public string Method, Target, Body;
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }

    // One connection: plain proxy requests, or a CONNECT tunnel and the requests inside it, until
    // the client closes it.
    private static void Serve(TcpClient client)
    {
        try
        {
            using (client)
            {
                Stream stream = client.GetStream();
                string tunnelHost = null;
                while (true)
                {
                    Request request = Read(stream);
                    string host, pathAndQuery;
                    if (request.Method == "CONNECT")
                    {
                        tunnelHost = request.Target.Split(':')[0];
                        if (!Hosts.Contains(tunnelHost))
                        {
                            Write(stream, 502, "text/plain", "no such host here");
                            return;
                        }
                        byte[] established = Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n");
                        stream.Write(established, 0, established.Length);
                        SslStream ssl = new SslStream(stream);
                        ssl.AuthenticateAsServer(certificate, false, SslProtocols.Tls12, false);
                        stream = ssl;
                        continue;
                    }
                    if (tunnelHost != null)
                    {
                        host = tunnelHost;
                        pathAndQuery = request.Target;
                    }
                    else
                    {
                        Uri uri = new Uri(request.Target);
                        host = uri.Host;
                        pathAndQuery = uri.PathAndQuery;
                    }
                    // Hosts outside the list get 502 instead of being forwarded, as a real proxy
                    // would do.
                    if (!Hosts.Contains(host))
                    {
                        Write(stream, 502, "text/plain", "no such host here");
                        continue;
                    }
                    int status = 200;
                    string type = "application/json";
                    string body = Answer(host, pathAndQuery, request, ref status, ref type);
                    Write(stream, status, type, body);
                }
            }
        }
        catch (IOException)
        {
            // The client closed the connection.
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine(ex.Message);
        }
    }

    private static Request Read(Stream stream)
    {
        List<byte> head = new List<byte>();
        while (head.Count < 4 || head[head.Count - 1] != '\n' || head[head.Count - 3] != '\n')
        {
            int b = stream.ReadByte();
            if (b < 0)
            {
                throw new IOException("connection closed");
            }
            head.Add((byte)b);
        }
        string[] lines = Encoding.UTF8.GetString(head.ToArray()).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
        string[] requestLine = lines[0].Split(' ');
        Request request = new Request { Method = requestLine[0], Target = requestLine[1] };
        foreach (string line in lines.Skip(1))
        {
            int colon = line.IndexOf(':');
            request.Headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
        }
        // Only a Content-Length body is read; a chunked body, which HTTP/1.1 allows, is not.
        int length = request.Headers.ContainsKey("Content-Length") ? int.Parse(request.Headers["Content-Length"]) : 0;
        byte[] body = new byte[length];
        for (int read = 0; read < length;)
        {
            read += stream.Read(body, read, length - read);
        }
        request.Body = Encoding.UTF8.GetString(body);
        return request;
    }

    private static void Write(Stream stream, int status, string type, string body)
    {
        byte[] content = Encoding.UTF8.GetBytes(body);
        string head = string.Format("HTTP/1.1 {0} {1}\r\nContent-Type: {2}; charset=utf-8\r\nContent-Length: {3}\r\n\r\n",
            status, status == 200 ? "OK" : status == 404 ? "Not Found" : status == 403 ? "Forbidden" : "Bad Gateway", type, content.Length);
        byte[] bytes = Encoding.ASCII.GetBytes(head).Concat(content).ToArray();
        stream.Write(bytes, 0, bytes.Length);
        stream.Flush();
    }

    private static string Answer(string host, string pathAndQuery, Request request, ref int status, ref string type)
    {
        string path = pathAndQuery.Split('?')[0];
        var query = HttpUtility.ParseQueryString(pathAndQuery.Contains("?") ? pathAndQuery.Substring(pathAndQuery.IndexOf('?') + 1) : "");
        switch (host)
        {
            case "comment.bilibili.com":
                string file = Path.Combine(dataFolder, "comment", Path.GetFileName(path));
                type = "text/xml";
                if (File.Exists(file))
                {
                    return File.ReadAllText(file);
                }
                status = 404;
                return "";
            case "api.live.bilibili.com":
                return Live(path, query["ts"], User(request));
            case "mp3.service.example":
                return Mp3(query);
            case "stats.service.example":
                lock (stateLock)
                {
                    if (request.Method == "POST")
                    {
                        clicks.Add(request.Body);
                        return "{\"code\":0,\"count\":" + clicks.Count + "}";
                    }
                    type = "text/plain";
                    return string.Join("\n", clicks);
                }
            default:
                if (path == "/ffmpegmd5.txt")
                {
                    type = "text/plain";
                    return Md5Hex(File.ReadAllBytes(ffmpegFile));
                }
                status = 404;
                return "";
        }
    }

    private static string User(Request request)
    {
        string cookie = request.Headers.ContainsKey("Cookie") ? request.Headers["Cookie"] : "";
        foreach (string pair in cookie.Split(';'))
        {
            string[] parts = pair.Split('=');
            if (parts.Length == 2 && parts[0].Trim() == "DedeUserID")
            {
                return parts[1].Trim();
            }
        }
        return "";
    }

    private static string Live(string path, string ts, string user)
    {
        if (user == "")
        {
            return "{\"code\":-101,\"message\":\"not logged in\"}";
        }
        lock (stateLock)
        {
            long now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            // The sign-in and the award task carry the time of the call in seconds.
            long time;
            if ((path == "/sign/doSign" || path == "/gift/v4/smalltv/getAward") && !(long.TryParse(ts, out time) && Math.Abs(now - time) < 300))
            {
                return "{\"code\":-400,\"message\":\"bad ts\"}";
            }
            if (path == "/sign/doSign")
            {
                string today = DateTime.Now.ToString("yyyy-MM-dd");
                if (signedDay.ContainsKey(user) && signedDay[user] == today)
                {
                    return "{\"code\":1011040,\"message\":\"already signed in today\"}";
                }
                signedDay[user] = today;
                return "{\"code\":0,\"message\":\"signed in\",\"data\":{\"user\":" + user + ",\"day\":\"" + today + "\"}}";
            }
            if (path == "/rc/v1/Seed/webHeart")
            {
                heartbeats[user] = heartbeats.ContainsKey(user) ? heartbeats[user] + 1 : 1;
                return "{\"code\":0,\"message\":\"heartbeat\",\"data\":{\"user\":" + user + ",\"count\":" + heartbeats[user] + "}}";
            }
            if (path == "/gift/v4/smalltv/getAward")
            {
                // The task starts at a user's first ask and lasts three minutes.
                if (!taskStart.ContainsKey(user))
                {
                    taskStart[user] = now;
                }
                return "{\"code\":0,\"data\":{\"time_start\":" + taskStart[user] + ",\"time_end\":" + (taskStart[user] + 180) + ",\"done\":" + (now >= taskStart[user] + 180 ? "true" : "false") + "}}";
            }
            return "{\"code\":-404,\"message\":\"no such call\"}";
        }
    }

    private static string Md5Hex(byte[] data)
    {
        using (MD5 md5 = MD5.Create())
        {
            return string.Concat(md5.ComputeHash(data).Select(b => b.ToString("x2")));
        }
    }

    private static string Mp3(System.Collections.Specialized.NameValueCollection query)
    {
        string sk = File.ReadAllText(Path.Combine(dataFolder, "sk.txt")).Trim();
        string text = string.Format("appID={0}&MP3_ID={1}&timestamp={2}&sk={3}", query["appID"], query["MP3_ID"], query["timestamp"], sk);
        if (query["sign"] != Md5Hex(Encoding.UTF8.GetBytes(text)))
        {
            return "{\"Code\":403,\"Msg\":\"bad sign\",\"Data\":\"\"}";
        }
        foreach (string line in File.ReadAllLines(Path.Combine(dataFolder, "mp3.txt")))
        {
            string[] parts = line.Split(' ');
            if (parts.Length == 2 && parts[0] == query["MP3_ID"])
            {
                return "{\"Code\":200,\"Msg\":\"OK\",\"Data\":\"" + parts[1] + "\"}";
            }
        }
        return "{\"Code\":404,\"Msg\":\"no such id\",\"Data\":\"\"}";
    }
}
