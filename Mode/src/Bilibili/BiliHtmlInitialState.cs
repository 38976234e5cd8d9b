using System.Collections.Generic;

namespace Mode.Bilibili
{
    /// <summary>
    /// Matches videoData.pages in a page's __INITIAL_STATE__ JSON.
    /// </summary>
    public class BiliHtmlInitialState
    {
        public BiliHtmlVideoData VideoData { get; set; }
    }

    public class BiliHtmlVideoData
    {
        public List<BiliVideoPage> Pages { get; set; }
    }
}
