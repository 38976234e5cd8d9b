using System.IO;
using System.Net.Sockets;
using System.Text;

namespace Common
{
    /// <summary>
    /// The helper client at PublicConfig.SocketAddress:SocketPort: one line of JSON out, one line
    /// of answer back.
    /// </summary>
    public static class SocketClient
    {
        private static TcpClient client;
        private static readonly object clientLock = new object();

        /// <summary>
        /// Reading this connects when there is no client or it has dropped; it gives false only if
        /// connecting throws.
        /// </summary>
        public static bool IsConnect
        {
            get
            {
                lock (clientLock)
                {
                    try
                    {
                        // Connected reflects the last read or write, so a peer that has closed
                        // still counts as connected until one fails.
                        if (client == null || !client.Connected)
                        {
                            client = new TcpClient(PublicConfig.SocketAddress, PublicConfig.SocketPort);
                        }
                    }
                    catch
                    {
                        client = null;
                    }
                    return client != null;
                }
            }
        }

        public static string NeedHelp(string url, bool needBigVip, string provinces)
        {
            lock (clientLock)
            {
                try
                {
                    // Read IsConnect first: with no client this throws inside the try and the
                    // answer is empty.
                    NetworkStream stream = client.GetStream();
                    // No byte order mark, so the line starts with the JSON itself.
                    StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false));
                    writer.WriteLine(JsonToDictionary.ObjectToJson(new { url, needBigVip, provinces }));
                    writer.Flush();
                    return new StreamReader(stream, Encoding.UTF8).ReadLine() ?? "";
                }
                catch
                {
                    return "";
                }
            }
        }
    }
}
