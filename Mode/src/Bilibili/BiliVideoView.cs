using System.Collections.Generic;

namespace Mode.Bilibili
{
    public class BiliVideoView
    {
        /// <summary>
        /// May hold HTML entities such as &amp;amp;; Data.ParseData decodes them.
        /// </summary>
        public string Title { get; set; }

        public string Description { get; set; }

        public string Author { get; set; }

        /// <summary>
        /// Data.ParseData copies Face to UpImage and Pic to Img.
        /// </summary>
        public string Face { get; set; }

        public string Pic { get; set; }

        public string TypeName { get; set; }

        /// <summary>
        /// Pages keyed "0", "1", … in the answer's order.
        /// </summary>
        public Dictionary<string, BiliVideoPage> List { get; set; }
    }

    public class BiliVideoPage
    {
        public int CID { get; set; }

        public int Page { get; set; }

        public string Part { get; set; }
    }
}
