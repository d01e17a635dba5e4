/*
 * Runs the installer's steps and helpers against a registry and file system that all tests share,
 * so parallel runs are off and the constructor, run before each test, clears the HARDWARE,
 * SOFTWARE and SYSTEM keys, the service data, setup and Log folders and the shortcut. It then
 * writes a setup folder with a TurboGear profile for board Z370 and points the installer's SrcDir
 * at it. Private steps are called by name through Call, and results are read back from registry
 * values and the shortcut file.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Reflection;
using BRIVERIAGamingCenterXMLHelper;
using BriveriaWin32API.ASUSAPI;
using BriveriaWin32API.ShortcutHelper;
using installer;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The tests share the registry (mono.runsettings puts it in the output folder) and /usr/share.
// The steps behind the machine check are called by reflection.
public class InstallerTests
{
    const string Service = "SYSTEM\\CurrentControlSet\\Services\\BRIVERIAGamingControlService";
    const string Task = "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\Schedule\\TaskCache\\Tree\\BRIVERIA Gaming Control Service";
    const string ServiceData = "/usr/share/BRIVERIA/BRIVERIAGamingControlService";
    /// <summary>
    /// Two listed CPU models; the constructor saves this as the Z370 profile.
    /// </summary>
    const string Profile = "<TurboGear><CPU>i7-8700K</CPU><CPU>i7-8086K</CPU></TurboGear>";
    static readonly string Folder = Path.GetDirectoryName(typeof(InstallerClass).Assembly.Location);
    static readonly string Setup = Path.Combine(Path.GetTempPath(), "installer-tests-setup");
    /// <summary>
    /// The tests expect the shortcut here, next to the test assembly, so the common desktop folder
    /// must resolve to the output folder.
    /// </summary>
    static readonly string Shortcut = Path.Combine(Folder, InstallerClass.appName + ".lnk");
    readonly InstallerClass installer = new InstallerClass();

    public InstallerTests()
    {
        foreach (string key in new[] { "HARDWARE", "SOFTWARE", "SYSTEM" })
            Registry.LocalMachine.DeleteSubKeyTree(key, false);
        foreach (string folder in new[] { ServiceData, Setup, Folder + "/Log" })
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        File.Delete(Shortcut);
        Directory.CreateDirectory(Setup + "/Data");
        File.WriteAllText(Setup + "/Data/ROGTurboGear_Z370.xml", Profile);
        // As a setup passes it: the folder, then one character more.
        installer.Context = new InstallContext(null, new[] { "SrcDir=" + Setup + "\\\\" });
    }

    object Call(string method, params object[] args)
    {
        // Finds only non-public instance methods; args must fit the method, as one bool for
        // InstallBRIVERIAGamingControlService.
        return typeof(InstallerClass).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(installer, args);
    }

    static object Value(string key, string name)
    {
        // An absent key makes this throw NullReferenceException instead of failing an assertion.
        return Registry.LocalMachine.OpenSubKey(key).GetValue(name);
    }

    static void SetHardware(string board, string cpu)
    {
        // The 64-bit view is the one BRIVERIATurboGearConfiguration reads when passed true.
        using (RegistryKey machine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
        {
            machine.CreateSubKey("HARDWARE\\DESCRIPTION\\System\\BIOS").SetValue("BaseBoardProduct", board);
            machine.CreateSubKey("HARDWARE\\DESCRIPTION\\System\\CentralProcessor\\0").SetValue("ProcessorNameString", cpu);
        }
    }

    static bool CreateShortcutAsInstall()
    {
        return new ShortcutHelperClass(InstallerClass.appName, "BriveriaGamingControlService.ico", "BriveriaGamingControl.exe", "BRIVERIA Gaming Control Service", "", "").TryCreateShortcut();
    }

    [Fact]
    public void InstallIsRefusedOnAnotherMachine()
    {
        // No board or CPU is written, so the check must refuse and no service key may appear.
        Exception refusal = Assert.Throws<Exception>(() => installer.Install(new Hashtable()));
        Assert.Equal("Please, Not Briveria Machine", refusal.Message);
        Assert.Null(Registry.LocalMachine.OpenSubKey(Service));
    }

    [Fact]
    public void MatchingProfileGetsADataFolderOfSetupsOwn()
    {
        // The folder made before setup is replaced; Mono can't set the rule on the new one.
        Directory.CreateDirectory(ServiceData + "/Data");
        File.WriteAllText(ServiceData + "/Data/made-before.xml", Profile);
        SetHardware("Z370", "Intel(R) Core(TM) i7-8700K CPU @ 3.70GHz");
        Assert.False((bool)Call("CheckSupportTurboGear"));
        Assert.Empty(Directory.GetFiles(ServiceData + "/Data"));
    }

    [Fact]
    public void ProfileMatchesOnlyListedCpuOfThisBoard()
    {
        // Each call rereads the registry, so it sees the latest SetHardware.
        Func<bool> matches = () => new BRIVERIATurboGearConfiguration(Setup + "/Data", true).CPUModelIsMatch();
        // Lower-case input still matches, since both sides are lowered before the substring test.
        SetHardware("Z370", "intel core i7-8086k");
        Assert.True(matches());
        SetHardware("Z370", "AMD Ryzen 7 2700X");
        Assert.False(matches());
        // A listed CPU on board B450 finds no ROGTurboGear_B450.xml, so the list is empty.
        SetHardware("B450", "Intel Core i7-8700K");
        Assert.False(matches());
    }

    [Fact]
    public void ServiceIsRegisteredAndStarted()
    {
        // true asks for automatic start: Start 2, own-process type 0x10, and State 4 once started.
        Call("InstallBRIVERIAGamingControlService", true);
        Assert.Equal(2, Value(Service, "Start"));
        Assert.Equal(0x10, Value(Service, "Type"));
        Assert.Equal(Folder + "\\BriveriaGamingControlService.exe", Value(Service, "ImagePath"));
        Assert.Equal(4, Value(Service, "State"));
        // Removed first, because an existing service would be reused and keep Start 2, so false
        // could not give 3.
        BriveriaAPIClass.Uninstall("BRIVERIAGamingControlService");
        Call("InstallBRIVERIAGamingControlService", false);
        Assert.Equal(3, Value(Service, "Start"));
    }

    [Fact]
    public void CompanionTaskIsCreatedAndRun()
    {
        Call("CreateTaskScheduler");
        Assert.Equal("BUILTIN\\Users", Value(Task, "GroupId"));
        Assert.Equal(0, Value(Task, "RunLevel"));
        // The stored path is quoted, so a folder with spaces stays one path.
        Assert.Equal("\"" + Folder + "\\BriveriaGamingControl.exe\"", Value(Task, "Path"));
        Assert.Equal("/RunByTaskScheduler", Value(Task, "Arguments"));
        // State 4 shows the task was also run after being registered.
        Assert.Equal(4, Value(Task, "State"));
    }

    [Fact]
    public void ShortcutIsCreatedAndDeleted()
    {
        Assert.True(CreateShortcutAsInstall());
        string[] lines = File.ReadAllLines(Shortcut);
        Assert.Contains("TargetPath=" + Path.Combine(Folder, "BriveriaGamingControl.exe"), lines);
        Assert.Contains("IconLocation=" + Path.Combine(Folder, "BriveriaGamingControlService.ico"), lines);
        // Only the name decides the path, so empty other arguments suffice to delete.
        Assert.True(new ShortcutHelperClass(InstallerClass.appName, "", "", "", "", "").TryDeleteShortcut());
        Assert.False(File.Exists(Shortcut));
    }

    [Fact]
    public void UninstallRemovesEverything()
    {
        Call("InstallBRIVERIAGamingControlService", true);
        Call("CreateTaskScheduler");
        CreateShortcutAsInstall();
        Directory.CreateDirectory(ServiceData + "/Data");
        Directory.CreateDirectory(Folder + "/Log");
        installer.Uninstall(null);
        Assert.Null(Registry.LocalMachine.OpenSubKey(Service));
        Assert.Null(Registry.LocalMachine.OpenSubKey(Task));
        Assert.False(File.Exists(Shortcut));
        Assert.False(Directory.Exists(ServiceData));
        Assert.False(Directory.Exists(Folder + "/Log"));
    }
}
