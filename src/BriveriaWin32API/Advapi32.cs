/*
 * Win32 access, type, error-control and control codes for the service calls, and the two start
 * types used: automatic (2) and on demand (3).
 */
namespace BriveriaWin32API
{
    public static partial class Advapi32
    {
        public const uint SC_MANAGER_ALL_ACCESS = 0xF003F;
        public const uint SERVICE_ALL_ACCESS = 0xF01FF;
        public const uint SERVICE_WIN32_OWN_PROCESS = 0x10;
        public const uint SERVICE_ERROR_NORMAL = 1;
        public const uint SERVICE_CONTROL_STOP = 1;
    }

    public enum ServiceBootFlag : uint
    {
        AutoStart = 2,
        DemandStart = 3
    }
}
