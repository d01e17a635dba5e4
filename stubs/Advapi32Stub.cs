// Stand-in for advapi32.dll's service functions: a service is its registry key, as on Windows, plus
// a State value (1 stopped, 4 running) that start and stop change. No process is started.
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace BriveriaWin32API
{
    public static partial class Advapi32
    {
        private const string Services = "SYSTEM\\CurrentControlSet\\Services\\";
        // A handle is the service's index in this list, plus one.
        private static readonly List<string> handles = new List<string>();

        private static IntPtr NewHandle(string serviceName)
        {
            handles.Add(serviceName);
            return (IntPtr)handles.Count;
        }

        private static bool SetState(IntPtr service, int state)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Services + handles[(int)service - 1], true))
            {
                if (key == null)
                    return false;
                key.SetValue("State", state);
                return true;
            }
        }

        public static IntPtr OpenSCManager(string machineName, string databaseName, uint desiredAccess)
        {
            return NewHandle(null);
        }

        public static IntPtr CreateService(IntPtr scManager, string serviceName, string displayName, uint desiredAccess, uint serviceType, ServiceBootFlag startType, uint errorControl, string binaryPathName, string loadOrderGroup, IntPtr tagId, string dependencies, string serviceStartName, string password)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Services + serviceName))
            {
                key.SetValue("DisplayName", displayName);
                key.SetValue("Type", (int)serviceType);
                key.SetValue("Start", (int)startType);
                key.SetValue("ImagePath", binaryPathName);
                key.SetValue("State", 1);
            }
            return NewHandle(serviceName);
        }

        public static IntPtr OpenService(IntPtr scManager, string serviceName, uint desiredAccess)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Services + serviceName))
                return key == null ? IntPtr.Zero : NewHandle(serviceName);
        }

        public static bool StartService(IntPtr service, int numServiceArgs, string[] serviceArgVectors)
        {
            return SetState(service, 4);
        }

        /// <summary>
        /// Sets stopped whatever the control code and leaves status unfilled; Windows acts on the
        /// code and fills the SERVICE_STATUS.
        /// </summary>
        public static bool ControlService(IntPtr service, uint control, int[] status)
        {
            return SetState(service, 1);
        }

        /// <summary>
        /// Removes the key at once; Windows only marks the service for deletion until its handles
        /// close.
        /// </summary>
        public static bool DeleteService(IntPtr service)
        {
            Registry.LocalMachine.DeleteSubKeyTree(Services + handles[(int)service - 1]);
            return true;
        }

        public static bool CloseServiceHandle(IntPtr handle)
        {
            return handle != IntPtr.Zero;
        }
    }
}
