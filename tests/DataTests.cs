using System.Collections.Generic;
using System.Linq;
using DataAccess;
using Mode;
using Xunit;

public class DataTests
{
    [Fact]
    public void ParseDataReadsTheVideoViewAnswer()
    {
        string json = "{\"title\":\"Cats &amp; dogs\",\"description\":\"about pets\",\"author\":\"uploader\",\"face\":\"face.jpg\",\"pic\":\"cover.jpg\",\"typename\":\"pets\","
            + "\"list\":{\"0\":{\"cid\":11,\"page\":1,\"part\":\"first\"},\"1\":{\"cid\":12,\"page\":2,\"part\":\"second\"}}}";

        // With true the input is read as the JSON view answer; the two-argument call reads page
        // HTML.
        BiliVideo video = Data.ParseData(json, 42, true);

        // HTML entities in the title are decoded.
        Assert.Equal("Cats & dogs", video.Title);
        Assert.Equal("about pets", video.Description);
        Assert.Equal("uploader", video.Up);
        Assert.Equal("face.jpg", video.UpImage);
        Assert.Equal("cover.jpg", video.Img);
        // PName is page, '>', part, and every part takes the av passed in.
        Assert.Equal(new[] { "11 1>first", "12 2>second" }, video.DownLoadData.Select(p => p.Cid + " " + p.PName));
        Assert.All(video.DownLoadData, p => Assert.Equal(42, p.Av));
    }

    [Fact]
    public void ParseDataReadsThePagesOfThePageState()
    {
        string html = "<html><script>window.__INITIAL_STATE__={\"videoData\":{\"pages\":[{\"cid\":31,\"page\":1,\"part\":\"intro\"},{\"cid\":32,\"page\":2,\"part\":\"end\"}]}};(function(){})</script></html>";

        BiliVideo video = Data.ParseData(html, 43);

        Assert.Equal(new[] { "31 1>intro", "32 2>end" }, video.DownLoadData.Select(p => p.Cid + " " + p.PName));

        // A ';' inside a part name must not end the state JSON; it ends at "};(function".
        html = html.Replace("intro", "intro; part one");
        Assert.Equal(new[] { "31 1>intro; part one", "32 2>end" }, Data.ParseData(html, 43).DownLoadData.Select(p => p.Cid + " " + p.PName));
    }

    [Fact]
    public void ParseDataFallsBackFromTheStateToThePageText()
    {
        // With no videoData, epList is read: index and index_title make the PName.
        string episodes = "<html><script>window.__INITIAL_STATE__={\"epList\":[{\"cid\":41,\"index\":\"1\",\"index_title\":\"first\"},{\"cid\":42,\"index\":\"2\",\"index_title\":\"second\"}]};(function(){})</script>videoid:55,</html>";
        Assert.Equal(new[] { "41 1>first", "42 2>second" }, Data.ParseData(episodes, 44).DownLoadData.Select(p => p.Cid + " " + p.PName));

        // With no state at all, the videoid in the page text becomes the cid of a single part 1.
        string single = "<html><script>var page={videoid:55,title:1}</script></html>";
        Assert.Equal(new[] { "55 1" }, Data.ParseData(single, 45).DownLoadData.Select(p => p.Cid + " " + p.P));

        // A producer name shown after 制作人 becomes the PName.
        string producer = "<html><span>制作人</span><strong class=\"v-hp-title\">Studio</strong><script>var page={videoid:56,title:1}</script></html>";
        Assert.Equal(new[] { "56 Studio" }, Data.ParseData(producer, 46).DownLoadData.Select(p => p.Cid + " " + p.PName));
    }

    [Fact]
    public void FormatCidKeepsTheGivenCidWithoutTheAnimeKeys()
    {
        // An ep_id alone does not change the cid given.
        Assert.Equal(7, Data.FormatCID(7, new BiliVideo(), new Dictionary<string, object> { { "ep_id", 1 } }));
    }
}
