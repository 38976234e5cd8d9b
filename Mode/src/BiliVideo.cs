using System.Collections.Generic;

namespace Mode
{
    public class BiliVideo
    {
        public string SubSort { get; set; }

        public string Sort { get; set; }

        public string GraphVersion { get; set; }

        public int SqStatus { get; set; }

        public string UpSign { get; set; }

        public string Mid { get; set; }

        public string UpImage { get; set; }

        /// <summary>
        /// Still null after construction, so check it before iterating.
        /// </summary>
        public List<BiliPInfo> DownLoadData { get; set; }

        public int LastUpdateTime { get; set; }

        public string Key { get; set; }

        public int Av { get; set; }

        public int MovieID { get; set; }

        public int Cid { get; set; }

        public bool Top { get; set; }

        public int TopTime { get; set; }

        public string Img_Two { get; set; }

        public string Img { get; set; }

        public int AddTime { get; set; }

        public long BilibiliTime { get; set; }

        public string Up { get; set; }

        public string Description { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// Only these five text fields start as empty strings. Sort, SubSort, Key, Mid and the
        /// other strings, plus DownLoadData, stay null until assigned.
        /// </summary>
        public BiliVideo()
        {
            // The numeric and bool assignments match the type defaults.
            Cid = 0;
            BilibiliTime = 0L;
            AddTime = 0;
            Title = "";
            Up = "";
            Img = "";
            Img_Two = "";
            TopTime = 0;
            Top = false;
            Description = "";
        }
    }
}
