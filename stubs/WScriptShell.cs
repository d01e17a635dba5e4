// Stand-in for the Windows shell's "WScript.Shell": a shortcut is saved as Name=value lines.
using System.IO;
using System.Runtime.InteropServices;

namespace Stubs
{
    [ProgId("WScript.Shell")]
    public class WScriptShell
    {
        public Shortcut CreateShortcut(string path)
        {
            return new Shortcut { FullName = path };
        }
    }

    public class Shortcut
    {
        public string FullName, TargetPath, IconLocation, Description, Arguments, WorkingDirectory;

        public void Save()
        {
            // Writes text lines; the real Save writes a binary .lnk file.
            File.WriteAllLines(FullName, new[] { "TargetPath=" + TargetPath, "IconLocation=" + IconLocation, "Description=" + Description, "Arguments=" + Arguments, "WorkingDirectory=" + WorkingDirectory });
        }
    }
}
