/*
 * Reads the OS architecture and platform once and maps them into the application's own types.
 * OsInfo is a thin pass-through to RuntimeInformation. RuntimeInfo takes it as an interface, so it
 * can be fed other values, and fixes both results in its constructor. An architecture or platform
 * outside the checked set throws during construction, so no RuntimeInfo instance is ever created
 * on such a system.
 */
using System;
using System.Runtime.InteropServices;

namespace CertifiedVersionEngine.Runtime
{
    public class OsInfo : IOsInfo
    {
        public Architecture OsArchitecture()
        {
            return RuntimeInformation.OSArchitecture;
        }

        public bool IsOsPlatform(OSPlatform osPlatform)
        {
            return RuntimeInformation.IsOSPlatform(osPlatform);
        }
    }

    public class RuntimeInfo : IRuntimeInfo
    {
        public DataModel.Enums.Architecture OsArchitecture { get; }
        public OSPlatform OsPlatform { get; }

        /// <summary>
        /// Both values are computed eagerly here, so an unsupported system fails when the object is
        /// built rather than when a property is read.
        /// </summary>
        public RuntimeInfo(IOsInfo osInfo)
        {
            OsArchitecture = GetOsArchitecture(osInfo);
            OsPlatform = GetOsPlatform(osInfo);
        }

        /// <summary>
        /// Maps the runtime enum onto the data model's enum, translating Arm to ArmV7 and Arm64 to
        /// ArmV8; for example, an Arm64 machine yields ArmV8. Any other architecture, such as Wasm,
        /// throws.
        /// </summary>
        private static DataModel.Enums.Architecture GetOsArchitecture(IOsInfo osInfo)
        {
            if (osInfo.OsArchitecture() == Architecture.X86)
            {
                return DataModel.Enums.Architecture.X86;
            }

            if (osInfo.OsArchitecture() == Architecture.X64)
            {
                return DataModel.Enums.Architecture.X64;
            }

            if (osInfo.OsArchitecture() == Architecture.Arm)
            {
                return DataModel.Enums.Architecture.ArmV7;
            }

            if (osInfo.OsArchitecture() == Architecture.Arm64)
            {
                return DataModel.Enums.Architecture.ArmV8;
            }

            throw new InvalidOperationException("Unsupported architecture.");
        }

        /// <summary>
        /// Checks the platforms in a fixed order and returns the first that matches; any platform
        /// outside these four throws.
        /// </summary>
        private static OSPlatform GetOsPlatform(IOsInfo osInfo)
        {
            if (osInfo.IsOsPlatform(OSPlatform.Windows))
            {
                return OSPlatform.Windows;
            }

            if (osInfo.IsOsPlatform(OSPlatform.FreeBSD))
            {
                return OSPlatform.FreeBSD;
            }

            if (osInfo.IsOsPlatform(OSPlatform.Linux))
            {
                return OSPlatform.Linux;
            }

            if (osInfo.IsOsPlatform(OSPlatform.OSX))
            {
                return OSPlatform.OSX;
            }

            throw new InvalidOperationException("Unsupported platform.");
        }
    }
}
