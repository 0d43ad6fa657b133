// Replacement for the WiX toolset's internal BurnReader, written from CommandLineHelper's calls:
// it opens a Burn bundle, finds its containers through the ".wixburn" PE section and extracts the
// UX container and the attached container, naming payloads as the bundle manifest does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using CertifiedVersionEngine.FileSystem;

namespace Installer.BLL
{
    /// <summary>
    /// Open parses the PE headers down to the .wixburn section and records the stub size and each
    /// container's size, rejecting any bundle whose container type field is not 1. A container
    /// starts at the stub size plus the sizes of every container before it. Container 0 holds the
    /// manifest under the cabinet name "0", and its Payload elements map SourcePath to FilePath.
    /// Entries with no match keep their cabinet name. Both extract calls load the manifest when
    /// they need it, and the file stays open until Dispose.
    /// </summary>
    public sealed class BurnReader : IDisposable
    {
        private const uint BurnSectionMagic = 0x00F14300;
        private const string BurnNamespace = "http://schemas.microsoft.com/wix/2008/Burn";

        private readonly FileStream stream;
        private readonly List<long> containerSizes = new List<long>();
        private long stubSize;
        private XmlDocument manifest;

        private BurnReader(string fileExe)
        {
            stream = File.OpenRead(fileExe);
        }

        /// <summary>
        /// Opens a bundle; the message handler is not used.
        /// </summary>
        public static BurnReader Open(string fileExe, object messageHandler)
        {
            var reader = new BurnReader(fileExe);
            try
            {
                reader.ReadBurnSection();
            }
            catch
            {
                reader.Dispose();
                throw;
            }

            return reader;
        }

        private void ReadBurnSection()
        {
            var reader = new BinaryReader(stream);
            stream.Position = 0x3C;
            stream.Position = reader.ReadUInt32();
            if (reader.ReadUInt32() != 0x00004550)
            {
                throw new InvalidDataException("Not a PE file.");
            }

            reader.ReadUInt16();
            int sectionCount = reader.ReadUInt16();
            stream.Position += 12;
            int optionalHeaderSize = reader.ReadUInt16();
            stream.Position += 2 + optionalHeaderSize;

            for (int i = 0; i < sectionCount; i++)
            {
                string name = Encoding.ASCII.GetString(reader.ReadBytes(8)).TrimEnd('\0');
                stream.Position += 12;
                uint rawDataOffset = reader.ReadUInt32();
                stream.Position += 16;
                if (name != ".wixburn")
                {
                    continue;
                }

                stream.Position = rawDataOffset;
                if (reader.ReadUInt32() != BurnSectionMagic)
                {
                    throw new InvalidDataException("Bad .wixburn section.");
                }

                stream.Position += 4 + 16;
                stubSize = reader.ReadUInt32();
                stream.Position += 12;
                if (reader.ReadUInt32() != 1)
                {
                    throw new InvalidDataException("Only cabinet containers are supported.");
                }

                uint containerCount = reader.ReadUInt32();
                for (int c = 0; c < containerCount; c++)
                {
                    containerSizes.Add(reader.ReadUInt32());
                }

                return;
            }

            throw new InvalidDataException("The file is not a Burn bundle.");
        }

        private List<KeyValuePair<string, byte[]>> ReadContainer(int index)
        {
            if (index >= containerSizes.Count)
            {
                return new List<KeyValuePair<string, byte[]>>();
            }

            stream.Position = stubSize + containerSizes.Take(index).Sum();
            var data = new byte[containerSizes[index]];
            stream.Read(data, 0, data.Length);
            return CabinetReader.ReadFiles(new MemoryStream(data));
        }

        /// <summary>
        /// Writes the manifest as manifest.xml and each UX payload under its file path.
        /// </summary>
        public bool ExtractUXContainer(string uxContainerPath, string tempDirectory)
        {
            var files = ReadContainer(0);
            LoadManifest(files);
            var names = PayloadNames("/b:BurnManifest/b:UX/b:Payload");
            Directory.CreateDirectory(uxContainerPath);
            foreach (var file in files)
            {
                string name = file.Key == "0" ? "manifest.xml" : names.TryGetValue(file.Key, out var path) ? path : file.Key;
                Write(Path.Combine(uxContainerPath, name), file.Value);
            }

            return true;
        }

        /// <summary>
        /// Writes each attached payload under its file path.
        /// </summary>
        public bool ExtractAttachedContainer(string outputDirectory, string tempDirectory)
        {
            if (manifest == null)
            {
                LoadManifest(ReadContainer(0));
            }

            var names = PayloadNames("/b:BurnManifest/b:Payload[@Packaging='embedded']");
            Directory.CreateDirectory(outputDirectory);
            for (int index = 1; index < containerSizes.Count; index++)
            {
                foreach (var file in ReadContainer(index))
                {
                    Write(Path.Combine(outputDirectory, names.TryGetValue(file.Key, out var path) ? path : file.Key), file.Value);
                }
            }

            return true;
        }

        private void LoadManifest(List<KeyValuePair<string, byte[]>> uxFiles)
        {
            manifest = new XmlDocument { XmlResolver = null };
            manifest.Load(new MemoryStream(uxFiles.First(f => f.Key == "0").Value));
        }

        private Dictionary<string, string> PayloadNames(string xpath)
        {
            var namespaces = new XmlNamespaceManager(manifest.NameTable);
            namespaces.AddNamespace("b", BurnNamespace);
            return manifest.SelectNodes(xpath, namespaces).Cast<XmlElement>()
                .ToDictionary(p => p.GetAttribute("SourcePath"), p => p.GetAttribute("FilePath"));
        }

        private static void Write(string path, byte[] data)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, data);
        }

        public void Dispose()
        {
            stream.Dispose();
        }
    }
}
