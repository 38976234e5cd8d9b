using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using Common;
using Dal;
using Dal.bi;
using Xunit;

public class CommonTests
{
    [Fact]
    public void LanguageReadsTheChosenTableOverridesAndTheZhCnFallback()
    {
        Directory.CreateDirectory(PublicConfig.LanguageDir);
        string newLanguage = PublicConfig.LanguageDir + @"\xx-test.xlanguage";
        string enOverride = PublicConfig.LanguageDir + @"\en-us.xlanguage";
        File.WriteAllText(PublicConfig.LanguageSaveFile, "en-us");
        // The en-us file overrides only "rating"; keys it lacks must come from the built-in zh-cn
        // text.
        File.WriteAllText(enOverride, "{\"rating\":\"Score\"}");
        File.WriteAllText(newLanguage, "{\"rating\":\"Note\"}");
        // The saved choice and the files are read on the first call of the process: read them again.
        typeof(Language).GetField("NeedLoad", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
        try
        {
            Assert.Equal("Score", Language.GetMsg("rating"));
            Assert.Equal("en-us", PublicConfig.Language);
            // SortAccend is absent from the override, so the zh-cn text is expected.
            Assert.Equal("正序", Language.GetMsg("SortAccend"));
            // The caller fills the {total} and {current} placeholders; GetMsg leaves them in
            // place.
            Assert.Equal("转换不完整：总长 9，只转换了 3", Language.GetMsg("ConvertIncomplete").Replace("{total}", "9").Replace("{current}", "3"));
            // Loading writes the built-in zh-cn table out to Ex_Created_zh-cn.xlanguage.
            Assert.Contains("SortAccend", File.ReadAllText(PublicConfig.LanguageDir + @"\Ex_Created_zh-cn.xlanguage"));
            // Setting Language switches the table without resetting NeedLoad.
            PublicConfig.Language = "xx-test";
            Assert.Equal("Note", Language.GetMsg("rating"));
            // An unknown language falls back to zh-cn, and an unknown key gives an empty answer.
            PublicConfig.Language = "no-such";
            Assert.Equal("正序", Language.GetMsg("SortAccend"));
            Assert.Equal("", Language.GetMsg("NoSuchKey"));
        }
        finally
        {
            PublicConfig.Language = "";
            File.Delete(PublicConfig.LanguageSaveFile);
            File.Delete(enOverride);
            File.Delete(newLanguage);
        }
    }

    [Fact]
    public void GetStringCutsBetweenMarkers()
    {
        string text = "a[1]b[2]c";
        // The last argument is where the search for the start marker begins: from index 2 the
        // first "[" found is the one before 2.
        Assert.Equal("1", NewC.GetString(text, "[", "]", false, 0));
        Assert.Equal("2", NewC.GetString(text, "[", "]", false, 2));
        Assert.Equal("[1]", NewC.GetString(text, "[", "]", true, 0));
        // An empty start marker cuts from the beginning, an empty end marker runs to the end, and
        // a missing marker gives nothing.
        Assert.Equal("a[1", NewC.GetString(text, "", "]", false, 0));
        Assert.Equal("2]c", NewC.GetString(text, "b[", "", false, 0));
        Assert.Equal("", NewC.GetString(text, "<", "]", false, 0));
        Assert.Equal("", NewC.GetString(text, "[", ">", false, 0));
        Assert.Equal("[2]", NewC.GetLastString(text, "[", "]", true, 0));
        // The region is the text between 僅限 and 地區; a title without it gives nothing.
        Assert.Equal("台灣", NewC.GetProvinces("番剧（僅限台灣地區）"));
        Assert.Equal("", NewC.GetProvinces("番剧"));
    }

    [Fact]
    public void HistoryKeepsTheNewestHundredInOrderAndSavesThem()
    {
        // History is kept in files between runs, so start from none.
        History.DeleteAllHistory();
        for (int av = 1; av <= 100; av++)
        {
            History.AddHistory(av, "av", "video " + av);
        }
        // Adding av 1 again moves it to the front with the new title. After 100 adds the oldest is
        // av_1, but once it is refreshed av_2 is the oldest, so adding 101 pushes av_2 out and
        // keeps the count at 100.
        History.AddHistory(1, "av", "video one again");
        History.AddHistory(101, "av", "video 101");

        Assert.Equal(100, PublicVar.HistoryList.Count);
        Assert.Equal(new[] { "av_101", "av_1", "av_100" }, PublicVar.HistoryList.GetRange(0, 3));
        Assert.DoesNotContain("av_2", PublicVar.HistoryList);
        Assert.False(PublicVar.Histroy.ContainsKey("av_2"));
        Assert.Equal("video one again", PublicVar.Histroy["av_1"]);

        History.DeleteHistory("av_1");
        Assert.DoesNotContain("av_1", PublicVar.HistoryList);
        // Each change rewrites both files, so they must match the lists in memory.
        List<string> saved = JsonToDictionary.JsonToObject<List<string>>(File.ReadAllText(PublicConfig.HistoryListPath));
        Assert.Equal(PublicVar.HistoryList, saved);
        Assert.False(JsonToDictionary.JsonToObject<Dictionary<string, string>>(File.ReadAllText(PublicConfig.HistoryPath)).ContainsKey("av_1"));

        History.DeleteAllHistory();
        Assert.Equal("[]", File.ReadAllText(PublicConfig.HistoryListPath));
        Assert.Equal("{}", File.ReadAllText(PublicConfig.HistoryPath));
    }

    [Fact]
    public void CookieIsSavedEncryptedAndRestoredByUser()
    {
        // The setter saves the cookie encrypted with Aes, so the raw SESSDATA never appears in the
        // file.
        PublicConfig.BilibiliCookie = "DedeUserID=5; SESSDATA=abc";
        string saved = File.ReadAllText(PublicConfig.BilibiliCookieFilePath);
        Assert.DoesNotContain("SESSDATA", saved);
        Assert.Equal("DedeUserID=5; SESSDATA=abc", Aes.Decrypt_AES(saved));

        // A new User reads the cookie back from the file and sets PublicConfig.BilibiliCookie.
        Assert.True(new User().IsLogin);
        Assert.Equal("DedeUserID=5; SESSDATA=abc", PublicConfig.BilibiliCookie);

        File.WriteAllText(PublicConfig.BilibiliCookieFilePath, "");
        Assert.False(new User().IsLogin);
    }

    [Fact]
    public void AvAndBvNumbersConvertBothWays()
    {
        // Fixed pairs checked both ways; ToBVString takes the number or its decimal text, and
        // Bilibili.BVid_encode must agree with it.
        Assert.Equal("BV17x411w7KC", ABConvert.ToBVString(170001));
        Assert.Equal("BV1Q541167Qg", ABConvert.ToBVString("455017605"));
        Assert.Equal("BV1mK4y1C7Bz", Bilibili.BVid_encode(882584971));
        Assert.Equal(170001UL, ABConvert.ToAVNumber("BV17x411w7KC"));
        Assert.Equal(455017605UL, ABConvert.ToAVNumber("BV1Q541167Qg"));
        Assert.Equal(882584971UL, ABConvert.ToAVNumber("BV1mK4y1C7Bz"));
        Assert.Equal("av170001", ABConvert.ToAVString("BV17x411w7KC"));
    }

    [Fact]
    public void RemoveShortCutDeletesTheDesktopShortcut()
    {
        string desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        Directory.CreateDirectory(desktop);
        string shortcut = desktop + @"\Bellatrix_And_Common.lnk";
        File.WriteAllText(shortcut, "");

        new Desktop().RemoveShortCut();

        Assert.False(File.Exists(shortcut));
    }
}
