using System;

namespace CertifiedVersionEngine
{
    /// <summary>
    /// The engine's folder under the user's local application data, created on first use.
    /// </summary>
    public static class AppDataDirectory
    {
        private static readonly Lazy<string> Directory = new(() =>
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
                "CertifiedVersionEngine")).FullName);

        public static string Path => Directory.Value;

        public static string DatabasePath => System.IO.Path.Combine(Path, "CVEngStore.db");
    }
}
