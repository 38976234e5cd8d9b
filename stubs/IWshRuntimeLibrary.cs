// Stand-in for the Windows Script Host COM interop (IWshRuntimeLibrary): the interfaces and
// members that Common.Desktop casts to and calls. Windows' COM class implements them; there is
// no COM under Mono, so Desktop.CreateShortCut is never run here.
namespace IWshRuntimeLibrary
{
    public interface WshShell
    {
        object CreateShortcut(string PathLink);
    }

    public interface IWshShortcut
    {
        string TargetPath { get; set; }

        int WindowStyle { get; set; }

        string Description { get; set; }

        string WorkingDirectory { get; set; }

        string Arguments { get; set; }

        void Save();
    }
}
