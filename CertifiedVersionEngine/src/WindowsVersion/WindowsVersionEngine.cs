/*
 * Reads the Windows version from the registry's CurrentVersion key and reports it, with the OS
 * architecture, as a data model object. All needed value names are fetched in one call. Each value
 * is taken only if its registry type matches, and missing or mistyped values become "" or 0. Major
 * and minor numbers prefer the DWORD values and fall back to parsing the CurrentVersion string.
 * The database workflow methods return fixed results.
 */
using System;
using System.Collections.Generic;
using CertifiedVersionEngine.Client;
using CertifiedVersionEngine.Client.UsageData;
using CertifiedVersionEngine.Runtime;
using CertifiedVersionEngine.VersionEngine;
using Microsoft.Win32;
using OperatingSystem = CertifiedVersionEngine.DataModel.OperatingSystem;

namespace CertifiedVersionEngine.WindowsVersion
{
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public class WindowsVersionEngine : IVersionEngine
    {
        private readonly IRuntimeInfo _runtimeInfo;
        private readonly IUsageDataService _usageDataService;
        private readonly IWindowsRegistryClient _windowsRegistryClient;

        public WindowsVersionEngine(IRuntimeInfo runtimeInfo, IUsageDataService usageDataService, IWindowsRegistryClient windowsRegistryClient)
        {
            _runtimeInfo = runtimeInfo;
            _usageDataService = usageDataService;
            _windowsRegistryClient = windowsRegistryClient;
        }

        public OperatingSystem LoadOperatingSystemVersion()
        {
            // The platform is checked before the usage event starts, so off-Windows no enter event
            // is recorded.
            if (_runtimeInfo.OsPlatform != System.Runtime.InteropServices.OSPlatform.Windows)
            {
                throw new InvalidOperationException("Unsupported platform.");
            }

            // The enter event id is paired with the exit event below. An exception in between
            // leaves the feature entered without an exit.
            var eventId = _usageDataService.FeatureEnterEvent(Feature.LoadOperatingSystemVersion);

            var windows = new DataModel.Windows
            {
                Architecture = _runtimeInfo.OsArchitecture
            };

            // Values absent from the key are simply missing from the returned dictionary; the
            // readers below handle that.
            var registryValues = _windowsRegistryClient.GetValuesFromSingleKey(
                WindowsVersionEngineSettings.LocalMachineRegistryHive,
                WindowsVersionEngineSettings.WindowsCurrentVersionRegistrySubKey,
                WindowsVersionEngineSettings.AllRegistryValueNames);

            windows.BuildNumber = ReadFromStringValue(registryValues, WindowsVersionEngineSettings.RegistryStringValueName.BuildNumber);
            windows.InstallationType = ReadFromStringValue(registryValues, WindowsVersionEngineSettings.RegistryStringValueName.InstallationType);
            windows.ReleaseId = ReadFromStringValue(registryValues, WindowsVersionEngineSettings.RegistryStringValueName.ReleaseId);
            windows.UpdateBuildRevision = ReadFromDWordValue(registryValues, WindowsVersionEngineSettings.RegistryDWordValueName.UpdateBuildRevision);
            // Major and minor numbers use the DWORD value when present, otherwise the
            // CurrentVersion string; for example, "6.3" gives 6 and 3.
            windows.MajorVersionNumber = GetWindowsMajorVersionNumber(registryValues);
            windows.MinorVersionNumber = GetWindowsMinorVersionNumber(registryValues);
            
            LogWindowsVersion(windows);

            _usageDataService.FeatureExitEvent(eventId, Feature.LoadOperatingSystemVersion);

            return windows;
        }

        /// <summary>
        /// Always returns Unknown.
        /// </summary>
        public DataModel.Enums.OperatingSystemWorkflow LoadOperatingSystemWorkflow()
        {
            return DataModel.Enums.OperatingSystemWorkflow.Unknown;
        }

        /// <summary>
        /// Ignores its argument and always returns OracleDatabase.
        /// </summary>
        public DataModel.Enums.DatabaseServerWorkflow LoadDatabaseServerWorkflow(string databaseServerWorkflow)
        {
            return DataModel.Enums.DatabaseServerWorkflow.OracleDatabase;
        }

        /// <summary>
        /// Only the Oracle workflow builds a result; any other returns null. A malformed version
        /// string throws from the Version constructor; for example, "19.3.0" parses, but "19"
        /// throws.
        /// </summary>
        public DataModel.Database LoadDatabaseServerVersion(DataModel.Enums.DatabaseServerWorkflow databaseServerWorkflow, string version)
        {
            DataModel.Database database = null;

            if (databaseServerWorkflow == DataModel.Enums.DatabaseServerWorkflow.OracleDatabase)
            {
                database = new DataModel.OracleDatabase()
                {
                    Version = new Version(version)
                };
            }

            return database;
        }

        /// <summary>
        /// A missing value or one of a non-DWORD type yields 0.
        /// </summary>
        private static uint ReadFromDWordValue(IReadOnlyDictionary<string, WindowsRegistryValue> registryValues, string valueName)
        {
            if (!TryGetDWordValue(registryValues, valueName, out var windowsRegistryValue))
            {
                return 0;
            }
            
            return GetUnsignedIntFromDWordValue(windowsRegistryValue);
        }

        /// <summary>
        /// A missing value or one of a non-String type yields an empty string.
        /// </summary>
        private static string ReadFromStringValue(IReadOnlyDictionary<string, WindowsRegistryValue> registryValues, string valueName)
        {
            if (!TryGetStringValue(registryValues, valueName, out var windowsRegistryValue))
            {
                return "";
            }
            
            return windowsRegistryValue.StringValue;
        }

        private static bool TryGetDWordValue(IReadOnlyDictionary<string, WindowsRegistryValue> registryValues, string valueName,
            out WindowsRegistryValue windowsRegistryValue)
        {
            // Requires both presence and the DWord kind; a value stored under another kind counts
            // as absent.
            return registryValues.TryGetValue(valueName, out windowsRegistryValue) &&
                   windowsRegistryValue.Type == RegistryValueKind.DWord;
        }

        private static bool TryGetStringValue(IReadOnlyDictionary<string, WindowsRegistryValue> registryValues, string valueName,
            out WindowsRegistryValue windowsRegistryValue)
        {
            return registryValues.TryGetValue(valueName, out windowsRegistryValue) &&
                   windowsRegistryValue.Type == RegistryValueKind.String;
        }

        /// <summary>
        /// A value that does not fit in a uint, for example a negative one, is logged and returns
        /// 0.
        /// </summary>
        private static uint GetUnsignedIntFromDWordValue(WindowsRegistryValue windowsRegistryValue)
        {
            try
            {
                return Convert.ToUInt32(windowsRegistryValue.DWordValue);
            }
            catch (OverflowException)
            {
                Serilog.Log.Debug($"Cannot convert '{windowsRegistryValue.Name}' " +
                                  $"value {windowsRegistryValue.DWordValue} to uint.");
            }

            return 0;
        }

        private static void LogWindowsVersion(DataModel.Windows windowsVersion)
        {
            Serilog.Log.Debug("Detected Windows version info:");
            Serilog.Log.Debug($"MajorVersionNumber={windowsVersion.MajorVersionNumber}");
            Serilog.Log.Debug($"MinorVersionNumber={windowsVersion.MinorVersionNumber}");
            Serilog.Log.Debug($"BuildNumber='{windowsVersion.BuildNumber}'");
            Serilog.Log.Debug($"ReleaseId='{windowsVersion.ReleaseId}'");
            Serilog.Log.Debug($"UpdateBuildRevision={windowsVersion.UpdateBuildRevision}");
            Serilog.Log.Debug($"InstallationType='{windowsVersion.InstallationType}'");
        }

        private static uint GetWindowsMajorVersionNumber(IReadOnlyDictionary<string, WindowsRegistryValue> registryValues)
        {
            if (TryGetDWordValue(registryValues, WindowsVersionEngineSettings.RegistryDWordValueName.MajorVersionNumber, out var windowsRegistryValue))
            {
                return GetUnsignedIntFromDWordValue(windowsRegistryValue);
            }

            if (TryGetStringValue(registryValues, WindowsVersionEngineSettings.RegistryStringValueName.CurrentVersion, out windowsRegistryValue))
            {
                try
                {
                    // Version needs at least two components, so "10" throws ArgumentException.
                    // That exception, like format and overflow errors, is a SystemException,
                    // caught here and turned into 0.
                    return Convert.ToUInt32(new Version(windowsRegistryValue.StringValue).Major);
                }
                catch (SystemException)
                {
                    Serilog.Log.Debug($"Cannot read major version number from '{windowsRegistryValue.Name}' " +
                                      $"value '{windowsRegistryValue.StringValue}'.");
                }
            }

            return 0;
        }

        private static uint GetWindowsMinorVersionNumber(IReadOnlyDictionary<string, WindowsRegistryValue> registryValues)
        {
            if (TryGetDWordValue(registryValues, WindowsVersionEngineSettings.RegistryDWordValueName.MinorVersionNumber, out var windowsRegistryValue))
            {
                return GetUnsignedIntFromDWordValue(windowsRegistryValue);
            }

            if (TryGetStringValue(registryValues, WindowsVersionEngineSettings.RegistryStringValueName.CurrentVersion, out windowsRegistryValue))
            {
                try
                {
                    return Convert.ToUInt32(new Version(windowsRegistryValue.StringValue).Minor);
                }
                catch (SystemException)
                {
                    Serilog.Log.Debug($"Cannot read minor version number from '{windowsRegistryValue.Name}' " +
                                      $"value '{windowsRegistryValue.StringValue}'.");
                }
            }

            return 0;
        }
    }
}
