using System.Collections.Generic;

namespace Mode
{
    public class BiliDownInfo
    {
        public int CID { get; set; }

        public List<DownInfoDurl> Durls { get; set; }

        public bool IsMobile { get; set; }

        public bool Is1080P { get; set; }
    }

    public class DownInfoDurl
    {
        public int Order { get; set; }

        public long Length { get; set; }

        public long Size { get; set; }

        public bool VideoAndAudio { get; set; }

        public string[] Urls { get; set; }
    }
}
