using System.Collections.Generic;
using System.IO;
using Common;
using Mode;
using Xunit;

public class DownListInfoTests
{
    [Fact]
    public void SetAddsOrReplacesThePartDelRemovesItAndTheListIsSaved()
    {
        // The list is saved to this file; remove it so earlier runs do not leak in.
        File.Delete(PublicConfig.DownInfoPath);
        JJDownInfo first = new JJDownInfo { Pinfo = new BiliPInfo { Av = 10, Cid = 20, P = 1 } };
        JJDownInfo other = new JJDownInfo { Pinfo = new BiliPInfo { Av = 11, Cid = 21, P = 1 } };
        JJDownInfo again = new JJDownInfo { Pinfo = new BiliPInfo { Av = 10, Cid = 20, P = 1 }, Is1080P = true };

        DownListInfo.Set(first);
        DownListInfo.Set(other);
        // Same Av, Cid and P as the first entry: it is replaced at index 0, not added.
        DownListInfo.Set(again);

        Assert.Equal(2, DownListInfo.DownListInfoList.Count);
        Assert.True(DownListInfo.DownListInfoList[0].Is1080P);
        List<JJDownInfo> saved = JsonToDictionary.JsonToObject<List<JJDownInfo>>(File.ReadAllText(PublicConfig.DownInfoPath));
        Assert.Equal(new[] { 10, 11 }, saved.ConvertAll(o => o.Pinfo.Av));

        // Del removes the matching entry and rewrites the file.
        DownListInfo.Del(first);

        Assert.Equal(11, Assert.Single(DownListInfo.DownListInfoList).Pinfo.Av);
        saved = JsonToDictionary.JsonToObject<List<JJDownInfo>>(File.ReadAllText(PublicConfig.DownInfoPath));
        Assert.Equal(21, Assert.Single(saved).Pinfo.Cid);
        // Leaves the list empty for other tests.
        DownListInfo.Del(other);
    }
}
