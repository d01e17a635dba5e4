/*
 * Declares the advapi32.dll service functions the installer uses; strings marshal as Unicode, and
 * SetLastError keeps the Win32 error of a failed call for Win32Exception to read.
 */
using System;
using System.Runtime.InteropServices;

namespace BriveriaWin32API
{
    public static partial class Advapi32
    {
        /// <summary>
        /// Null machine and database names open the local machine's active database; the result is
        /// IntPtr.Zero on failure.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern IntPtr OpenSCManager(string machineName, string databaseName, uint desiredAccess);

        /// <summary>
        /// Returns IntPtr.Zero on failure, for instance when a service of that name already exists.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern IntPtr CreateService(IntPtr scManager, string serviceName, string displayName, uint desiredAccess, uint serviceType, ServiceBootFlag startType, uint errorControl, string binaryPathName, string loadOrderGroup, IntPtr tagId, string dependencies, string serviceStartName, string password);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern IntPtr OpenService(IntPtr scManager, string serviceName, uint desiredAccess);

        /// <summary>
        /// Returns false on failure, such as when the service is already running.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool StartService(IntPtr service, int numServiceArgs, string[] serviceArgVectors);

        // status receives the seven DWORDs of a SERVICE_STATUS.
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool ControlService(IntPtr service, uint control, int[] status);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool DeleteService(IntPtr service);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool CloseServiceHandle(IntPtr handle);
    }
}
