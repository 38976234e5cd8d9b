using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Common.ffmpeg;
using Xunit;

public class FfmpegTests
{
    /// <summary>
    /// xUnit creates a new class instance for each test, so every test gets its own empty folder.
    /// </summary>
    private readonly string folder = Tools.NewFolder();

    private string Make(string name, string inputs)
    {
        string path = Path.Combine(folder, name);
        // The -y flag lets ffmpeg overwrite an existing target, and the path is quoted so spaces
        // in the temp path survive.
        Tools.Run("ffmpeg", "-v error -y " + inputs + " \"" + path + "\"");
        return path;
    }

    /// <summary>
    /// Both generated inputs last 2 seconds, so a file made from both is 2 seconds long.
    /// </summary>
    private const string Video = "-f lavfi -i testsrc=duration=2:size=160x120:rate=10";
    private const string Audio = "-f lavfi -i sine=duration=2";

    private static double Duration(string path)
    {
        // ffprobe prints a dot as the decimal sign, so parsing must not follow the machine's
        // culture.
        return double.Parse(Tools.Run("ffprobe", "-v error -show_entries format=duration -of csv=p=0 \"" + path + "\""), CultureInfo.InvariantCulture);
    }

    [Fact]
    public void FormatMp4RemuxesInPlace()
    {
        // The content is Matroska under an .mp4 name, which gives FormatMp4 something to remux.
        string path = Make("clip.mp4", Video + " " + Audio + " -c:v mpeg4 -f matroska");

        FormatMp4 job = new FormatMp4(path);
        job.Start();
        Tools.WaitFor(() => job.isComplete);

        Assert.False(job.isError, job.errStr);
        Assert.Contains("mp4", Tools.Run("ffprobe", "-v error -show_entries format=format_name -of csv=p=0 \"" + path + "\""));
        Assert.False(File.Exists(path + ".tmp"));

        string broken = Path.Combine(folder, "broken.mp4");
        File.WriteAllText(broken, "not a video");
        FormatMp4 failed = new FormatMp4(broken);
        failed.Start();
        Tools.WaitFor(() => failed.isComplete);

        Assert.True(failed.isError);
        // A failed job must leave the input's bytes as they were.
        Assert.Equal("not a video", File.ReadAllText(broken));
    }

    [Fact]
    public void GenMp3FileExtractsTheAudio()
    {
        string source = Make("song.mp4", Video + " " + Audio);
        string mp3 = Path.Combine(folder, "out", "song.mp3");

        GenMp3File job = new GenMp3File(source, mp3);
        job.Start();
        Tools.WaitFor(() => job.isComplete);

        Assert.False(job.isError, job.errStr);
        // With precision 0 both values are rounded to whole seconds, so 2.02 still equals 2.
        Assert.Equal(2, Duration(mp3), 0);

        // The output is held against the source's length: 2 seconds of sound in a 10 second video.
        GenMp3File shortJob = new GenMp3File(Make("short.mp4", "-f lavfi -i testsrc=duration=10:size=160x120:rate=10 " + Audio), Path.Combine(folder, "out", "short.mp3"));
        shortJob.Start();
        Tools.WaitFor(() => shortJob.isComplete);

        Assert.True(shortJob.isError);
    }

    [Fact]
    public void MergeVideoJoinsPartsAndJoinsVideoWithAudio()
    {
        string first = Make("p1.mp4", Video + " " + Audio);
        string second = Make("p2.mp4", Video + " " + Audio);
        string joined = Path.Combine(folder, "joined.mp4");

        MergeVideo parts = new MergeVideo(new List<string> { first, second }, joined);
        parts.Start();
        // MergeVideo is waited on through isExit or isError rather than isComplete.
        Tools.WaitFor(() => parts.isExit || parts.isError);

        Assert.False(parts.isError, parts.errStr);
        // Two 2-second parts joined give 4 seconds.
        Assert.Equal(4, Duration(joined), 0);

        string video = Make("v.mp4", Video);
        string audio = Make("a.m4a", Audio);
        string both = Path.Combine(folder, "both.mp4");

        // The third argument true merges the inputs as streams, one video-only and one audio-only,
        // instead of appending them as parts.
        MergeVideo streams = new MergeVideo(new List<string> { video, audio }, both, true);
        streams.Start();
        Tools.WaitFor(() => streams.isExit || streams.isError);

        Assert.False(streams.isError, streams.errStr);
        // ffprobe may list the streams in either order, so the types are sorted before the
        // comparison.
        Assert.Equal("audio\nvideo", string.Join("\n", new SortedSet<string>(Tools.Run("ffprobe", "-v error -show_entries stream=codec_type -of csv=p=0 \"" + both + "\"").Split(new[] { '\n' }, System.StringSplitOptions.RemoveEmptyEntries))));

        // ffmpeg fails on a part that is no video: an error, and the target already there stays.
        string text = Path.Combine(folder, "text.mp4");
        File.WriteAllText(text, "not a video");
        string third = Make("p3.mp4", Video + " " + Audio);
        MergeVideo failed = new MergeVideo(new List<string> { text, third }, joined);
        failed.Start();
        Tools.WaitFor(() => failed.isExit || failed.isError);

        Assert.True(failed.isError);
        Assert.Equal(4, Duration(joined), 0);
        // The inputs of the failed merge are kept.
        Assert.True(File.Exists(text) && File.Exists(third));
    }

    [Fact]
    public void FlvToMp4KeepsTheSourceWhenTheConversionFails()
    {
        string flv = Make("clip.flv", Video);

        FlvToMp4 job = new FlvToMp4(flv);
        job.Start();
        Tools.WaitFor(() => job.isComplete);

        Assert.True(job.isError);
        Assert.True(File.Exists(flv));
    }
}
