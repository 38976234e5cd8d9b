using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Common;
using Dal.bi;
using DataAccess;
using Mode;
using Xunit;

/// <summary>
/// Jobs that call the web and the tools: run with the stand-ins of stubs/ (stubs/web/start.sh).
/// </summary>
public class StandInTests
{
    [Fact]
    public void DownloadXmlFileSavesTheCommentsAndTheirAss()
    {
        // The .ass file is expected next to this file under the same name.
        string xml = Tools.NewFolder() + @"\10001.xml";

        Assert.True(Helper.DownloadXmlFile(xml, 10001));

        Assert.Contains("second comment", File.ReadAllText(xml));
        string[] dialogue = File.ReadAllLines(Path.ChangeExtension(xml, ".ass")).Where(l => l.StartsWith("Dialogue:")).ToArray();
        Assert.Equal(3, dialogue.Length);
        // The third dialogue line starts at 12.25 seconds, written as h:mm:ss.cc.
        Assert.Contains("0:00:12.25", dialogue[2]);
    }

    [Fact]
    public void LiveSignsInAndSendsHeartbeats()
    {
        PublicConfig.BilibiliCookie = "DedeUserID=77; SESSDATA=live";
        PublicVar.UserInfo = new BiliUserInfo { Mid = 77, UName = "viewer" };
        // One log file per day, named yyyy_MM_dd.LOG, in a folder under LogDir.
        string log = PublicConfig.LogDir + "\u554a\u880a\u5361\u7968\u7ea2\u5305.log/" + DateTime.Now.ToString("yyyy_MM_dd") + ".LOG";
        // Deleting first means the checks only see entries written by this run.
        File.Delete(log);

        new Live().Start();

        // This waits up to 30 seconds until the sign-in, heartbeat and time_start entries have all
        // been written.
        Tools.WaitFor(() => File.Exists(log) && File.ReadAllText(log).Contains("\u27b9Sings") && File.ReadAllText(log).Contains("\u24d7Gfit") && File.ReadAllText(log).Contains("time_start"), 30);
        string text = File.ReadAllText(log);
        Assert.Contains(": {\"code\":0,\"data\":{\"time_start\":", text);
        Assert.Contains("\u27b9Sings{\"code\":0,\"message\":\"signed in\"", text);
        // The user 77 in the heartbeat matches the Mid set above.
        Assert.Contains("\u24d7Gfit{\"code\":0,\"message\":\"heartbeat\",\"data\":{\"user\":77,\"count\":1}}", text);
    }

    [Fact]
    public void Mp3UrlIsAnsweredForAnIdTheServiceHoldsAndClicksAreSentOncePerCidAndType()
    {
        ReturnData held = Mp3Service.GetMp3Url(10001);
        Assert.Equal(200, held.Code);
        Assert.Equal("http://mp3.service.example/mp3/10001.mp3", held.Data);
        ReturnData unknown = Mp3Service.GetMp3Url(99);
        Assert.Equal(404, unknown.Code);
        // An id the service does not hold gives 404 and an empty Data.
        Assert.Equal("", unknown.Data);

        string clicksUrl = PublicConfig.HttpProt + "stats.service.example/app/api";
        Mp3Service.AnalysisClick(555, 1);
        Tools.WaitFor(() => NewC.GET_HTTP(clicksUrl, "", false).Contains("IP=555&CID=1"), 10);
        Mp3Service.AnalysisClick(555, 1);
        Mp3Service.AnalysisClick(555, 2);
        // Waiting for CID 2 ensures that the calls made before it have been handled.
        Tools.WaitFor(() => NewC.GET_HTTP(clicksUrl, "", false).Contains("IP=555&CID=2"), 10);
        // The repeated click for IP 555 and CID 1 is not sent again, so exactly one line holds it.
        Assert.Single(NewC.GET_HTTP(clicksUrl, "", false).Split('\n'), c => c == "Tip=IP&IP=555&CID=1");
    }

    [Fact]
    public void FfmpegMd5IsTheServedFilesMd5()
    {
        using (MD5 md5 = MD5.Create())
        {
            // The hash is written as lowercase hex, two characters per byte, to match the
            // configured value.
            Assert.Equal(string.Concat(md5.ComputeHash(File.ReadAllBytes(PublicConfig.FFMPEGFilePath)).Select(b => b.ToString("x2"))), PublicConfig.FFMPEGFileMD5);
        }
    }
}
