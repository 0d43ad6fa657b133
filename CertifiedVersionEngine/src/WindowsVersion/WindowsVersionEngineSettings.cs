/*
 * Names the registry hive, subkey and value names that the Windows version engine reads. The DWORD
 * and string names are kept apart so the engine can check each value's registry type against its
 * group.
 */
using Microsoft.Win32;

namespace CertifiedVersionEngine.WindowsVersion
{
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public static class WindowsVersionEngineSettings
    {
        public static RegistryHive LocalMachineRegistryHive { get; } = RegistryHive.LocalMachine;

        /// <summary>
        /// This subkey sits under HKEY_LOCAL_MACHINE, given by the hive above.
        /// </summary>
        public static string WindowsCurrentVersionRegistrySubKey { get; } =
            @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";

        public static class RegistryDWordValueName
        {
            public static string MajorVersionNumber { get; } = "CurrentMajorVersionNumber";
            public static string MinorVersionNumber { get; } = "CurrentMinorVersionNumber";
            public static string UpdateBuildRevision { get; } = "UBR";
        }

        public static class RegistryStringValueName
        {
            public static string BuildNumber { get; } = "CurrentBuildNumber";
            public static string CurrentVersion { get; } = "CurrentVersion";
            public static string InstallationType { get; } = "InstallationType";
            public static string ReleaseId { get; } = "ReleaseId";
        }

        /// <summary>
        /// Lists every value fetched from the key in one read. A name used by the engine but
        /// missing here never reaches the dictionary, and its reader returns "" or 0.
        /// </summary>
        public static string[] AllRegistryValueNames { get; } =
        {
            RegistryDWordValueName.MajorVersionNumber,
            RegistryDWordValueName.MinorVersionNumber,
            RegistryDWordValueName.UpdateBuildRevision,
            RegistryStringValueName.BuildNumber,
            RegistryStringValueName.CurrentVersion,
            RegistryStringValueName.InstallationType,
            RegistryStringValueName.ReleaseId
        };
    }
}
