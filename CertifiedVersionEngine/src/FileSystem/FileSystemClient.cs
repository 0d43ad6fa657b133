using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace CertifiedVersionEngine.FileSystem
{
    public interface IFileSystemClient
    {
        bool FileExists(string path);
        void MoveFile(string sourcePath, string destinationPath);
        void DeleteFile(string path);
        string LoadFromCabFile(string cabFilePath);
        void SaveConfigFile(string path, string engineMutexId, int port, string thumbprint);
    }

    public class FileSystemClient : IFileSystemClient
    {
        public bool FileExists(string path)
        {
            return File.Exists(path);
        }

        /// <summary>
        /// Replaces the destination file when it exists.
        /// </summary>
        public void MoveFile(string sourcePath, string destinationPath)
        {
            File.Move(sourcePath, destinationPath, true);
        }

        public void DeleteFile(string path)
        {
            File.Delete(path);
        }

        /// <summary>
        /// Returns the text of the first file in the cabinet, read as a text file is (UTF-8 unless
        /// a byte-order mark says otherwise; the mark is not part of the text).
        /// </summary>
        public string LoadFromCabFile(string cabFilePath)
        {
            using var stream = File.OpenRead(cabFilePath);
            using var reader = new StreamReader(new MemoryStream(CabinetReader.ReadFiles(stream).First().Value));
            return reader.ReadToEnd();
        }

        public void SaveConfigFile(string path, string engineMutexId, int port, string thumbprint)
        {
            File.WriteAllText(path, JsonConvert.SerializeObject(new { EngineMutexId = engineMutexId, Port = port, Thumbprint = thumbprint }, Formatting.Indented));
        }
    }
}
