namespace Mode
{
    public enum DownType
    {
        download
    }

    public class JJDownInfo
    {
        /// <summary>
        /// DownListInfo.Set with the same Av, Cid and P replaces the stored entry in its place.
        /// </summary>
        public BiliPInfo Pinfo { get; set; }

        public bool Have1080P { get; set; }

        public bool Is1080P { get; set; }

        public DownType Type { get; set; }
    }
}
