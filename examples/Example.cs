// The back end called as its front end would, for an av and a cid: the BV id, the viewing
// history, and that cid's comments as XML and ASS.
// Usage: Example.exe AV CID
using System;
using System.IO;
using Common;
using Dal;

public static class Example
{
    public static int Main(string[] args)
    {
        int av = int.Parse(args[0]);
        int cid = int.Parse(args[1]);

        string bv = Bilibili.BVid_encode(av);
        Console.WriteLine("av{0} is {1}", av, bv);

        History.AddHistory(av, "av", bv);
        Console.WriteLine("history: {0} ({1})", string.Join(", ", PublicVar.HistoryList), PublicConfig.HistoryListPath);

        string xml = PublicConfig.DownloadDir + @"\" + cid + ".xml";
        NewC.CheckDownloadDir(xml);
        if (!Helper.DownloadXmlFile(xml, cid))
        {
            Console.WriteLine("comments of cid {0}: not saved", cid);
            return 1;
        }
        foreach (string saved in new[] { xml, Path.ChangeExtension(xml, ".ass") })
        {
            Console.WriteLine("saved {0} ({1} bytes)", saved, File.Exists(saved) ? new FileInfo(saved).Length : 0);
        }
        return 0;
    }
}
