// Stand-in for aria2\Danmu2Ass.exe, the comment-to-subtitle converter that Common.Helper.GetAss
// runs as: Danmu2Ass.exe -r "<name>.xml" -f bilibili -o ass
// A plain converter: it writes <name>.ass beside <name>.xml, one Dialogue line per comment
// (<d p="seconds,…">text</d>), shown for four seconds from its time.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

public static class Danmu2Ass
{
    public static int Main(string[] args)
    {
        string xmlPath = args[Array.IndexOf(args, "-r") + 1];
        XDocument document;
        try
        {
            document = XDocument.Load(xmlPath);
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine("Danmu2Ass: " + xmlPath + ": " + ex.Message);
            return 1;
        }
        var comments = document.Descendants("d")
            .Select(d => new { Time = double.Parse(d.Attribute("p").Value.Split(',')[0], System.Globalization.CultureInfo.InvariantCulture), Text = d.Value })
            .OrderBy(c => c.Time);
        StringBuilder ass = new StringBuilder();
        ass.AppendLine("[Script Info]");
        ass.AppendLine("ScriptType: v4.00+");
        ass.AppendLine();
        ass.AppendLine("[V4+ Styles]");
        ass.AppendLine("Format: Name, Fontname, Fontsize, PrimaryColour, Alignment");
        ass.AppendLine("Style: Default,Sans,25,&H00FFFFFF,8");
        ass.AppendLine();
        ass.AppendLine("[Events]");
        ass.AppendLine("Format: Layer, Start, End, Style, Name, MarginL, MarginR, MarginV, Effect, Text");
        foreach (var comment in comments)
        {
            ass.AppendLine(string.Format("Dialogue: 0,{0},{1},Default,,0,0,0,,{2}", AssTime(comment.Time), AssTime(comment.Time + 4), comment.Text.Replace("\n", " ")));
        }
        File.WriteAllText(Path.ChangeExtension(xmlPath, ".ass"), ass.ToString(), new UTF8Encoding(false));
        return 0;
    }

    // h:mm:ss.cc
    private static string AssTime(double seconds)
    {
        TimeSpan time = TimeSpan.FromSeconds(seconds);
        return string.Format("{0}:{1:00}:{2:00}.{3:00}", (int)time.TotalHours, time.Minutes, time.Seconds, time.Milliseconds / 10);
    }
}
