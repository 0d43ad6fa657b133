/*
 * Tests WindowsVersionEngine.LoadOperatingSystemVersion using a fake runtime and a fake registry.
 * The fake registry asserts that it is read only from the LocalMachine CurrentVersion key, records
 * which names were requested, and returns only requested values that a test added. The cases cover
 * DWord and string reads, the fallback to the CurrentVersion string, bad or wrongly typed values
 * mapping to zero or empty, and a non-Windows platform throwing before the registry is touched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using CertifiedVersionEngine.Client;
using CertifiedVersionEngine.Client.UsageData;
using CertifiedVersionEngine.DataModel;
using CertifiedVersionEngine.Runtime;
using CertifiedVersionEngine.WindowsVersion;
using Microsoft.Win32;
using Xunit;

namespace CertifiedVersionEngine.Tests
{
    public class WindowsVersionTests
    {
        private class FakeRuntime : IRuntimeInfo
        {
            /// <summary>
            /// Defaults to X64 on Windows; the architecture is copied into the result.
            /// </summary>
            public DataModel.Enums.Architecture OsArchitecture { get; set; } = DataModel.Enums.Architecture.X64;
            public OSPlatform OsPlatform { get; set; } = OSPlatform.Windows;
        }

        private class FakeRegistry : IWindowsRegistryClient
        {
            public readonly List<WindowsRegistryValue> Values = new();
            public string[] RequestedNames;

            /// <summary>
            /// Any call to another hive or key fails the test. ToDictionary throws if a test adds
            /// the same name twice.
            /// </summary>
            public IReadOnlyDictionary<string, WindowsRegistryValue> GetValuesFromSingleKey(RegistryHive hive, string subKey, string[] names)
            {
                Assert.Equal(RegistryHive.LocalMachine, hive);
                Assert.Equal(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", subKey);
                RequestedNames = names;
                return Values.Where(v => names.Contains(v.Name)).ToDictionary(v => v.Name);
            }

            /// <summary>
            /// Each overload fixes the value kind, string or DWord, so a test can store a value
            /// with the wrong kind on purpose.
            /// </summary>
            public FakeRegistry With(string name, string value) { Values.Add(new WindowsRegistryValue { Name = name, Type = RegistryValueKind.String, StringValue = value }); return this; }
            public FakeRegistry With(string name, int value) { Values.Add(new WindowsRegistryValue { Name = name, Type = RegistryValueKind.DWord, DWordValue = value }); return this; }
        }

        private static Windows Load(FakeRegistry registry, FakeRuntime runtime = null) =>
            (Windows)new WindowsVersionEngine(runtime ?? new FakeRuntime(), new LogUsageDataService(), registry).LoadOperatingSystemVersion();

        [Fact]
        public void ReadsDWordAndStringValues()
        {
            // CurrentVersion "6.3" is also present, but the DWord major and minor numbers win,
            // giving 10.0.
            var windows = Load(new FakeRegistry().With("CurrentMajorVersionNumber", 10).With("CurrentMinorVersionNumber", 0).With("UBR", 3803)
                .With("CurrentBuildNumber", "19045").With("ReleaseId", "2009").With("InstallationType", "Client").With("CurrentVersion", "6.3"));

            Assert.Equal(DataModel.Enums.Architecture.X64, windows.Architecture);
            Assert.Equal(10u, windows.MajorVersionNumber);
            Assert.Equal(0u, windows.MinorVersionNumber);
            Assert.Equal(3803u, windows.UpdateBuildRevision);
            Assert.Equal("19045", windows.BuildNumber);
            Assert.Equal("2009", windows.ReleaseId);
            Assert.Equal("Client", windows.InstallationType);
        }

        [Fact]
        public void FallsBackToCurrentVersionString_AndMapsBadValuesToZero()
        {
            // With no DWord major or minor, "6.3" is split into 6 and 3. A UBR of -1 becomes 0,
            // and a CurrentBuildNumber stored as a DWord reads as an empty string.
            var windows = Load(new FakeRegistry().With("CurrentVersion", "6.3").With("UBR", -1).With("CurrentBuildNumber", 9600));
            Assert.Equal(6u, windows.MajorVersionNumber);
            Assert.Equal(3u, windows.MinorVersionNumber);
            Assert.Equal(0u, windows.UpdateBuildRevision);
            Assert.Equal("", windows.BuildNumber);

            // "6" has no minor part, so both major and minor fall back to 0.
            windows = Load(new FakeRegistry().With("CurrentVersion", "6"));
            Assert.Equal(0u, windows.MajorVersionNumber);
            Assert.Equal(0u, windows.MinorVersionNumber);
        }

        [Fact]
        public void OtherPlatform_Throws()
        {
            var registry = new FakeRegistry();
            // Linux throws InvalidOperationException, and RequestedNames stays null, which shows
            // the registry was never queried.
            Assert.Throws<InvalidOperationException>(() => Load(registry, new FakeRuntime { OsPlatform = OSPlatform.Linux }));
            Assert.Null(registry.RequestedNames);
        }
    }
}
