namespace Mode.Bilibili
{
    public class BiliUpInfo
    {
        /// <summary>
        /// Only data.face is mapped from the answer.
        /// </summary>
        public BiliUpData Data { get; set; }
    }

    public class BiliUpData
    {
        public string Face { get; set; }
    }
}
