/*
 * Installs, starts and removes Windows services through the service control manager, and opens a
 * registry key to everyone. InstallAndStart reuses a service of the given name or creates one,
 * then starts it; Uninstall stops and deletes one; SetFullControl creates the key if needed and
 * grants Everyone full control over it and its subkeys.
 */
using System;
using System.ComponentModel;
using System.Security.AccessControl;
using System.Security.Principal;
using Microsoft.Win32;

namespace BriveriaWin32API.ASUSAPI
{
    public class BriveriaAPIClass
    {
        public static void InstallAndStart(string serviceName, string displayName, uint serviceType, string fileName, ServiceBootFlag bootFlag)
        {
            // Win32Exception takes the last Win32 error, which the imports keep with SetLastError.
            IntPtr manager = Advapi32.OpenSCManager(null, null, Advapi32.SC_MANAGER_ALL_ACCESS);
            if (manager == IntPtr.Zero)
                throw new Win32Exception();
            try
            {
                IntPtr service = Advapi32.OpenService(manager, serviceName, Advapi32.SERVICE_ALL_ACCESS);
                // An existing service is reused unchanged: its display name, type, start type and
                // path are not updated.
                if (service == IntPtr.Zero)
                    service = Advapi32.CreateService(manager, serviceName, displayName, Advapi32.SERVICE_ALL_ACCESS, serviceType, bootFlag, Advapi32.SERVICE_ERROR_NORMAL, fileName, null, IntPtr.Zero, null, null, null);
                if (service == IntPtr.Zero)
                    throw new Win32Exception();
                // The result of StartService is not checked, so the method returns normally
                // whether or not the service starts.
                Advapi32.StartService(service, 0, null);
                Advapi32.CloseServiceHandle(service);
            }
            finally
            {
                Advapi32.CloseServiceHandle(manager);
            }
        }

        public static void Uninstall(string serviceName)
        {
            IntPtr manager = Advapi32.OpenSCManager(null, null, Advapi32.SC_MANAGER_ALL_ACCESS);
            // No result is checked here: a service that cannot be opened is skipped and nothing
            // throws.
            IntPtr service = Advapi32.OpenService(manager, serviceName, Advapi32.SERVICE_ALL_ACCESS);
            if (service != IntPtr.Zero)
            {
                // Delete follows the stop request at once, with no wait for the service to stop.
                Advapi32.ControlService(service, Advapi32.SERVICE_CONTROL_STOP, new int[7]);
                Advapi32.DeleteService(service);
                Advapi32.CloseServiceHandle(service);
            }
            Advapi32.CloseServiceHandle(manager);
        }

        public static bool SetFullControl(RegistryHive hive, RegistryView view, string subKey)
        {
            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, view))
                {
                    // Creates the key if missing, so the reopen below with ChangePermissions finds
                    // it.
                    baseKey.CreateSubKey(subKey).Close();
                    RegistryKey key = baseKey.OpenSubKey(subKey, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.ReadKey | RegistryRights.ChangePermissions);
                    RegistrySecurity security = key.GetAccessControl();
                    security.AddAccessRule(new RegistryAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), RegistryRights.FullControl, InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow));
                    key.SetAccessControl(security);
                    key.Close();
                }
                return true;
            }
            catch (Exception)
            {
                // Any failure, such as lacking the right to change permissions, gives false.
                return false;
            }
        }
    }
}
