/*
 * Installs, and later removes, a Windows service for a gaming-control program, called by the setup
 * engine through the Installer overrides. Install first requires the BIOS manufacturer registry
 * value to contain a fixed marker, then checks whether a model profile matches. If it does, the
 * profile is copied under ProgramData, and the result decides whether the service starts
 * automatically and whether a logon scheduled task is made. Uninstall undoes these steps in
 * reverse: shortcut, running client processes, scheduled task, service and data folders,
 * swallowing most errors.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Reflection;
using System.Configuration.Install;
using System.ServiceProcess;
using System.ComponentModel;
using System.IO;
using Microsoft.Win32;
using BRIVERIAGamingCenterXMLHelper;
using BriveriaWin32API;
using BriveriaWin32API.TaskScheduler;
using BriveriaWin32API.ShortcutHelper;

namespace installer
{
    /// <summary>
    /// RunInstaller(true) lets installer tooling and setup custom actions find and run this class.
    /// </summary>
    [RunInstaller(true)]
    public class InstallerClass : Installer
    {
        public InstallerClass()
        { 
        }
        /// <summary>
        /// Shared by Install and Uninstall so both build the shortcut helper with the same
        /// application name.
        /// </summary>
        public static string appName = "BRIVERIA Gaming Control Service";
        /// <summary>
        /// Public and static, so it needs no installer Context; Install calls it to refuse machines
        /// whose BIOS manufacturer does not match.
        /// </summary>
        public static bool IsBRIVERIAMachineByRegistry()
        {
            bool retval = false;
               RegistryKey local_machine_key = Registry.LocalMachine;
            if (local_machine_key != null)
            {
                RegistryKey key = local_machine_key.OpenSubKey("HARDWARE\\DESCRIPTION\\System\\BIOS");
                if (key != null)
                {
                    // A missing value yields the empty string default, which never contains the
                    // marker, so the result stays false.
                    object value = key.GetValue("SystemManufacturer", string.Empty);
                    if (value != null)
                    {
                        // The value is lowercased before the search, so "OBRODOR" or "Obrodor"
                        // match as well.
                        retval = value.ToString().ToLower().Contains("obrodor");
                    }
                    key.Close();
                }
                local_machine_key.Close();
            }
            return retval;
        }
        /// <summary>
        /// Set once in Install and passed on, so the service start type and the task creation
        /// agree.
        /// </summary>
        private bool IsSupportTurboGear; 

        /// <summary>
        /// Returns true only when a matching profile file was found and copied; any exception is
        /// swallowed and yields false, which makes the service demand-start.
        /// </summary>
        private bool CheckSupportTurboGear()
        {
            bool ret = false;
            try
            {
                Directory.SetCurrentDirectory(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
                // SrcDir comes from the setup engine's parameters; when it is missing or a single
                // character, nothing is copied and the result is false.
                string config_folder = Context.Parameters["SrcDir"]; 
                if (!string.IsNullOrEmpty(config_folder) && config_folder.Length > 1)
                {
                    // Drops the last character, then appends Data with exactly one separator:
                    // "C:\Setup\x" becomes "C:\Setup\" and then "C:\Setup\Data", while "C:\Setup\"
                    // becomes "C:\Setup" and then "C:\Setup\Data".
                    config_folder =  config_folder.Substring(0, config_folder.Length - 1); 
                    if (config_folder[config_folder.Length - 1] != '\\')
                        config_folder += "\\Data";
                    else
                        config_folder += "Data";
                    
                    if (!string.IsNullOrEmpty(config_folder))
                    {
                        string CPU_type = GetCPUType();
                        string model_name = GetModelName();
                        string config_file_path = string.Format("{0}\\ROGTurboGear_{1}.xml", config_folder, model_name);
                        if (File.Exists(config_file_path))
                        { }

                        // The configuration object decides the match; only when it reports one and
                        // its LoadXMLFilePath exists is the file copied.
                        BRIVERIATurboGearConfiguration gear_configuration = new BRIVERIATurboGearConfiguration(config_folder, true);
                        if (gear_configuration.CPUModelIsMatch())
                        {
                            FileInfo file_info = new FileInfo(gear_configuration.LoadXMLFilePath);
                            if (file_info.Exists)
                            {
                                string config_folder_path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\BRIVERIA\\BRIVERIAGamingControlService\\Data";
                                // A folder that was there before, which a user may have made, is
                                // deleted, so the profile lands only in one this setup made.
                                if (Directory.Exists(config_folder_path))
                                    Directory.Delete(config_folder_path, true);
                                if (!Directory.Exists(config_folder_path))
                                {
                                    DirectoryInfo dirinfo = Directory.CreateDirectory(config_folder_path);
                                    DirectorySecurity dirsecurity = dirinfo.GetAccessControl();
                                    SecurityIdentifier everyone_sid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                                    // Grants Everyone read and execute on the new folder,
                                    // inherited by the files and subfolders created in it.
                                    dirsecurity.AddAccessRule(new FileSystemAccessRule(everyone_sid, FileSystemRights.ReadAndExecute, InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow));
                                    dirinfo.SetAccessControl(dirsecurity);
                                }
                                // Keeps the source file name and overwrites any file of that name
                                // in the target.
                                File.Copy(gear_configuration.LoadXMLFilePath, config_folder_path + "\\" + file_info.Name, true);
                                ret = true;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            { }
            return ret;
        }
        /// <summary>
        /// Registers the service from the exe next to this assembly: auto-start when a profile was
        /// copied, demand-start otherwise. Errors are rethrown so Install fails.
        /// </summary>
        private void InstallBRIVERIAGamingControlService(bool IsSupportTurboGear)
        {
            try
            {
                string fullpath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\BriveriaGamingControlService.exe";
                if (IsSupportTurboGear)
                    BriveriaWin32API.ASUSAPI.BriveriaAPIClass.InstallAndStart("BRIVERIAGamingControlService", "BRIVERIA Gaming Control Service", Advapi32.SERVICE_WIN32_OWN_PROCESS, fullpath, ServiceBootFlag.AutoStart);
                else
                    BriveriaWin32API.ASUSAPI.BriveriaAPIClass.InstallAndStart("BRIVERIAGamingControlService", "BRIVERIA Gaming Control Service", Advapi32.SERVICE_WIN32_OWN_PROCESS, fullpath, ServiceBootFlag.DemandStart);
            }
            catch (System.Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Sends custom command 177 only to a running service, then waits two seconds for it to
        /// act; any failure, including a missing service, is ignored.
        /// </summary>
        private void RestopBRIVERIAGamingControlService()
        {
            try
            {
                using (ServiceController sc = new ServiceController("BRIVERIAGamingControlService"))
                {
                    if (sc.Status == ServiceControllerStatus.Running)
                    {
                        sc.ExecuteCommand(177);
                        System.Threading.Thread.Sleep(2000);
                    }
                    sc.Close();
                }
            }
            catch (System.Exception)    
            {
            }
        }
        /// <summary>
        /// Reads the board product name from the 64-bit registry view whatever the process bitness;
        /// it returns the empty string when the key or value is missing or reading fails.
        /// </summary>
        private string GetModelName()
        {
            string retval = string.Empty;
            try
            {
                RegistryKey baseKey;
                baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                if (baseKey != null)
                {
                    RegistryKey bios_key = baseKey.OpenSubKey("HARDWARE\\DESCRIPTION\\System\\BIOS", false);
                    if (bios_key != null)
                    {
                        object obj_model_name = bios_key.GetValue("BaseBoardProduct", string.Empty);
                        if (obj_model_name != null)
                            retval = obj_model_name.ToString();
                        bios_key.Close();
                    }
                    baseKey.Close();
                }
            }
            catch (System.Exception)
            { }
            return retval;
        }
        /// <summary>
        /// Reads only the first processor's name string, with the same 64-bit view and empty-string
        /// fallbacks as GetModelName.
        /// </summary>
        private string GetCPUType()
        {
            string retval = string.Empty;
            try
            {
                RegistryKey baseKey;
                baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                if (baseKey != null)
                {
                    RegistryKey cpu_key = baseKey.OpenSubKey("HARDWARE\\DESCRIPTION\\System\\CentralProcessor\\0", false);
                    if (cpu_key != null)
                    {
                        object obj_cpu_name = cpu_key.GetValue("ProcessorNameString", string.Empty);
                        if (obj_cpu_name != null)
                            retval = obj_cpu_name.ToString();
                        cpu_key.Close();
                    }
                    baseKey.Close();
                }
            }
            catch (System.Exception)
            { }
            return retval;
        }
        public override void Install(System.Collections.IDictionary savedState)
        {
            // The base call runs before the manufacturer check, so a throw there makes the setup
            // engine treat the install as failed.
            base.Install(savedState);

            if (!IsBRIVERIAMachineByRegistry())
                throw new Exception("Please, Not Briveria Machine");

            // The profile must be in place before the service is registered, because its result
            // picks the start type.
            IsSupportTurboGear = CheckSupportTurboGear();
            InstallBRIVERIAGamingControlService(IsSupportTurboGear); 
            // The scheduled task is made only for supported models, which is also when the service
            // auto-starts.
            if (IsSupportTurboGear)
                CreateTaskScheduler();
              // Sets full control on the service's registry key in the 64-bit view so the service
              // and client can write settings there.
              BriveriaWin32API.ASUSAPI.BriveriaAPIClass.SetFullControl(RegistryHive.LocalMachine,RegistryView.Registry64,"SOFTWARE\\BRIVERIA\\BRIVERIA Gaming Control Service");
            ShortcutHelperClass helper = new ShortcutHelperClass(InstallerClass.appName, "BriveriaGamingControlService.ico", "BriveriaGamingControl.exe", "BRIVERIA Gaming Control Service", "", "");
            helper.TryCreateShortcut();
         }
        public override void Commit(System.Collections.IDictionary savedState)
        {
            base.Commit(savedState);
        }

        public override void Rollback(System.Collections.IDictionary savedState)
        {
            base.Rollback(savedState);
        }

        public override void Uninstall(System.Collections.IDictionary savedState)
        {
            // Only the name is needed to delete the shortcut, so the other helper arguments are
            // empty.
            ShortcutHelperClass helper = new ShortcutHelperClass(InstallerClass.appName, "", "", "", "", "");
            helper.TryDeleteShortcut();
            //delete process
            Process[] myproc = Process.GetProcessesByName("BriveriaGamingControl");
            if (myproc != null)
                for (int i = 0; i < myproc.Length; i++)
                    myproc[i].Kill();
            try
            {
                // Uses the root folder and the task name that CreateTaskScheduler used; errors are
                // ignored, since the task exists only on supported models.
                TaskSchedulerClass tasksch = new TaskSchedulerClass("\\");
                if (tasksch.Initialization())
                {
                    tasksch.StopTask("BRIVERIA Gaming Control Service");
                    tasksch.DeleteTask("BRIVERIA Gaming Control Service");
                    tasksch.CloseTask();
                }
            }
            catch (Exception)
            { }
            base.Uninstall(savedState);
            // Removes the service after the base uninstall, using the same service name it was
            // registered with.
            BriveriaWin32API.ASUSAPI.BriveriaAPIClass.Uninstall("BRIVERIAGamingControlService");
            try
            {
                // Deletes the whole ProgramData tree, including the Data folder that
                // CheckSupportTurboGear filled, plus the Log folder beside the assembly; failures
                // are ignored.
                string path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\BRIVERIA\\BRIVERIAGamingControlService";
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
                string path2 = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Log";
                if (Directory.Exists(path2))
                {
                    Directory.Delete(path2, true);
                }
            }
            catch (Exception)
            { }
        }
        /// <summary>
        /// Registers a task in the root folder that runs the client exe with /RunByTaskScheduler,
        /// then starts it at once.
        /// </summary>
        private void CreateTaskScheduler()
        {
            Directory.SetCurrentDirectory(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            string app_path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            TaskSchedulerClass taskschedulerobj = new TaskSchedulerClass("\\");
            if (taskschedulerobj.Initialization())
            {
                TaskSchedulerConfigure configure_class;
                configure_class = new TaskSchedulerConfigure();
                // InitConfigure is called before the fields are set, so the assignments after it
                // take precedence over anything it fills in.
                taskschedulerobj.InitConfigure(ref configure_class);
                configure_class.TriggerId = "BRIVERIA Gaming Control Service";
                configure_class.DelayTime = string.Empty;
                configure_class.TaskName = "BRIVERIA Gaming Control Service";
                // The group ID comes from the helper rather than a fixed name, so localized
                // Windows group names still resolve.
                configure_class.Builtin = taskschedulerobj.GetUserGroupIDForMultiLanguage();
                // TASK_RUNLEVEL_LUA runs the client with least privileges rather than elevated.
                configure_class.runlevel = TASK_RUNLEVEL_TYPE.TASK_RUNLEVEL_LUA;
                // The path is quoted so an install folder that contains spaces still runs.
                configure_class.FullPathOfExeFile = "\"" + app_path + "\\BriveriaGamingControl.exe\"";
                configure_class.Parameter = "/RunByTaskScheduler";
                taskschedulerobj.CreateTask(ref configure_class);
                taskschedulerobj.RunTask("BRIVERIA Gaming Control Service");
                taskschedulerobj.CloseTask();
            }
        } 
    }
}
