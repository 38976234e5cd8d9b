using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

/// <summary>
/// Test helpers: runs a program to its end, waits for a job that runs on its own thread.
/// </summary>
public static class Tools
{
    public static string Run(string program, string arguments)
    {
        ProcessStartInfo start = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
        using (Process process = Process.Start(start))
        {
            string output = process.StandardOutput.ReadToEnd();
            // Standard error is read to its end and dropped, and only standard output is returned.
            process.StandardError.ReadToEnd();
            process.WaitForExit();
            // A nonzero exit code fails the calling test, so every Run also asserts that the tool
            // succeeded.
            Assert.Equal(0, process.ExitCode);
            return output;
        }
    }

    public static void WaitFor(Func<bool> done, int seconds = 60)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (!done())
        {
            // The condition is checked every 100 ms, and after the given seconds (60 by default)
            // the test fails instead of hanging.
            Assert.True(watch.Elapsed.TotalSeconds < seconds, "timed out");
            Thread.Sleep(100);
        }
    }

    public static string NewFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(folder);
        return folder;
    }
}
