/*
 * Reads named values from one registry key into a dictionary keyed by value name. The key is
 * opened in the 64-bit view, a missing subkey yields an empty dictionary, and names the key lacks
 * are left out instead of being stored.
 */
using System.Collections.Generic;
using Microsoft.Win32;

namespace CertifiedVersionEngine.Client
{
    public interface IWindowsRegistryClient
    {
        IReadOnlyDictionary<string, WindowsRegistryValue> GetValuesFromSingleKey(RegistryHive hive, string subKey, string[] names);
    }

    public class WindowsRegistryValue
    {
        public string Name { get; set; }
        public RegistryValueKind Type { get; set; }
        public string StringValue { get; set; }
        public int DWordValue { get; set; }
    }

    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public class WindowsRegistryClient : IWindowsRegistryClient
    {
        /// <summary>
        /// Returns the named values present under the key, read from its 64-bit view.
        /// </summary>
        public IReadOnlyDictionary<string, WindowsRegistryValue> GetValuesFromSingleKey(RegistryHive hive, string subKey, string[] names)
        {
            var values = new Dictionary<string, WindowsRegistryValue>();
            using var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64);
            using var key = baseKey.OpenSubKey(subKey);
            if (key == null)
            {
                return values;
            }

            foreach (var name in names)
            {
                // GetValue returns null for a name the key does not hold, which is the case
                // skipped here.
                var value = key.GetValue(name);
                if (value == null)
                {
                    continue;
                }

                var kind = key.GetValueKind(name);
                // StringValue holds the value only when it is a string, else null; DWordValue
                // holds it only for DWord values, else 0; a repeated name overwrites its entry.
                values[name] = new WindowsRegistryValue
                {
                    Name = name,
                    Type = kind,
                    StringValue = value as string,
                    DWordValue = kind == RegistryValueKind.DWord ? (int)value : 0
                };
            }

            return values;
        }
    }
}
