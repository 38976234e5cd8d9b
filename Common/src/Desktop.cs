/*
 * Creates and removes a desktop shortcut to the running executable; both methods build the same
 * path from the user's desktop folder and the name fixed in the constructor, so removal deletes
 * exactly the file creation wrote.
 */
using System;
using System.Windows.Forms;

namespace Common
{
    public class Desktop
    {
        public Desktop()
        {
            ShortcutName = "Bellatrix_And_Common";
        }
        private readonly string ShortcutName;

        public void CreateShortCut()
        {
            // The shell object is created late-bound through COM from its class ID, then cast to
            // the interop type.
            Type WshShellType = Type.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8"));
            IWshRuntimeLibrary.WshShell shell = (IWshRuntimeLibrary.WshShell)Activator.CreateInstance(WshShellType);
            string path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

            // No file is written until Save is called.
            IWshRuntimeLibrary.IWshShortcut link = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(path + "\\" + ShortcutName + ".lnk");

            link.TargetPath = Application.ExecutablePath;
            link.WindowStyle = 1;   // Normal window
            link.Description = "The Bellatrix® is a keyless, easy to use visitor management system. Helps to keep track of your visitors through check-in, check-out, building preview, and bankruptcy screening process.";
            link.WorkingDirectory = Application.StartupPath;
            link.Arguments = string.Empty;
            link.Save();
        }
        public void RemoveShortCut()
        {
            string path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            // File.Delete does not throw when the file is absent, so calling this twice is
            // harmless.
            System.IO.File.Delete(path + "\\" + ShortcutName + ".lnk");
        }
    }
}
