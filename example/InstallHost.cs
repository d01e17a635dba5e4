/*
 * Runs the installers of an assembly as InstallUtil would: from the assembly named by the last
 * argument it takes each exported Installer subclass marked RunInstaller(true), gives it a context
 * built from the /Name=value arguments, and either uninstalls it or installs and then commits it,
 * rolling back on failure.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Linq;
using System.Reflection;

// Does InstallUtil.exe's part: InstallHost.exe [/u] [/Name=value ...] <installer assembly>
static class InstallHost
{
    static int Main(string[] args)
    {
        // Only the exact argument /u selects uninstall; it has no '=', so it never becomes a
        // parameter.
        bool uninstall = args.Contains("/u");
        // Mono's InstallContext would keep the leading '/' in each key.
        string[] parameters = args.Where(arg => arg.StartsWith("/") && arg.Contains("=")).Select(arg => arg.Substring(1)).ToArray();
        foreach (Type type in Assembly.LoadFrom(args.Last()).GetExportedTypes())
        {
            if (!type.IsSubclassOf(typeof(Installer)) || !type.GetCustomAttributes(typeof(RunInstallerAttribute), true).Contains(RunInstallerAttribute.Yes))
                continue;
            Installer installer = (Installer)Activator.CreateInstance(type);
            installer.Context = new InstallContext(null, parameters);
            if (uninstall)
            {
                installer.Uninstall(null);
                continue;
            }
            Hashtable state = new Hashtable();
            try
            {
                installer.Install(state);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                installer.Rollback(state);
                // Exit code 1 comes at the first failure; installers committed earlier in the loop
                // stay committed.
                return 1;
            }
            installer.Commit(state);
        }
        Console.WriteLine(uninstall ? "The uninstall has completed." : "The transacted install has completed.");
        return 0;
    }
}
