/*
 * Creates and deletes a .lnk shortcut of the given name on the all-users desktop, building it
 * through the WScript.Shell COM object by late binding. The target and icon are resolved against
 * the running assembly's folder, and both methods report any failure as false rather than
 * throwing.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.VisualBasic;

namespace BriveriaWin32API.ShortcutHelper
{
    public class ShortcutHelperClass
    {
        private readonly string name, iconFile, exeFile, description, arguments, workingDirectory;

        public ShortcutHelperClass(string name, string iconFile, string exeFile, string description, string arguments, string workingDirectory)
        {
            this.name = name;
            this.iconFile = iconFile;
            this.exeFile = exeFile;
            this.description = description;
            this.arguments = arguments;
            this.workingDirectory = workingDirectory;
        }

        private string ShortcutPath
        {
            // Name 'App' gives App.lnk in the common desktop folder; create and delete must get
            // the same name.
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory), name + ".lnk"); }
        }

        public bool TryCreateShortcut()
        {
            try
            {
                // Relative names resolve against this assembly's folder, not the working
                // directory; absolute ones pass through Path.Combine unchanged.
                string folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                dynamic shell = Interaction.CreateObject("WScript.Shell");
                dynamic shortcut = shell.CreateShortcut(ShortcutPath);
                shortcut.TargetPath = Path.Combine(folder, exeFile);
                shortcut.IconLocation = Path.Combine(folder, iconFile);
                shortcut.Description = description;
                shortcut.Arguments = arguments;
                shortcut.WorkingDirectory = workingDirectory;
                shortcut.Save();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool TryDeleteShortcut()
        {
            try
            {
                // A shortcut that is already gone still gives true, as File.Delete does not throw
                // for a missing file.
                File.Delete(ShortcutPath);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
