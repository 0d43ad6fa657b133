/*
 * Writes the native licensing libraries embedded in the assembly out to disk and deletes them
 * again, so the P/Invoke calls in EntitlementCheck can find them. Callers pair LoadQSLLib before
 * the licence queries with RemoveQSLLib after them.
 */
using System;
using System.IO;
using System.Reflection;
using Installer.Properties;

namespace Installer.BLL
{
    public class LibraryManagement
    {
        private static readonly Lazy<LibraryManagement> instance = new Lazy<LibraryManagement>(() => new LibraryManagement());

        private const string LIB_FOLDER = "InstallerQSLLibs";

        private const string PROJECT_NAME = "Installer.";

        private const string QSLLIB_NAME = "qsllib32.dll";

        public const string QSL_LIB_DLL_PATH = "qsllib32.dll";

        private const string LIBLIC_NAME = "liblic32.dll";

        public static LibraryManagement Instance
        {
            get
            {
                return instance.Value;
            }
        }

        public bool LoadQSLLib()
        {
            LoadLibrary(QSL_LIB_DLL_PATH);
            LoadLibrary(LIBLIC_NAME);
            return true;
        }

        public bool RemoveQSLLib()
        {
            RemoveLibrary(QSL_LIB_DLL_PATH);
            RemoveLibrary(LIBLIC_NAME);
            return true;
        }

        /// <summary>
        /// Creates the folder under the program data path, then copies the resource named
        /// "Installer." plus libName in 4096-byte chunks to a file at libName, which for a bare
        /// name resolves against the current directory. Any failure, including a missing resource,
        /// is swallowed, and LoadQSLLib returns true regardless.
        /// </summary>
        public void LoadLibrary(string libName)
        {
            var libFolderPath = Path.Combine(Utils.ProgramDataPath, LIB_FOLDER);
            if (!Directory.Exists(libFolderPath)) Directory.CreateDirectory(libFolderPath);

            var fullLibFilePath = libName;
            using (var resFilestream = Assembly.GetExecutingAssembly().GetManifestResourceStream(PROJECT_NAME + libName))
            {
                try
                {
                    using (Stream fileStream = File.Create(fullLibFilePath))
                    {
                        var b = new byte[4096];
                        while (true)
                        {
                            var r = resFilestream.Read(b, 0, 4096);
                            if (r < 1)
                            {
                                break;
                            }
                            fileStream.Write(b, 0, r);
                        }
                    }
                }
                catch
                {
                }
            }
        }
   
        /// <summary>
        /// Deletes the file at libName only when it exists.
        /// </summary>
        public void RemoveLibrary(string libName)
        {
            if (File.Exists(libName))
            {
                File.Delete(libName);
            }
        }
    }
}
