namespace Dal
{
    public static partial class Bilibili
    {
        /// <summary>
        /// The BV id of that av.
        /// </summary>
        public static string BVid_encode(int av)
        {
            return ABConvert.ToBVString((ulong)av);
        }
    }
}
