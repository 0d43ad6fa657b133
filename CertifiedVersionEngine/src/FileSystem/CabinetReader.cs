/*
 * Parses a cabinet (MSCF) file from a seekable stream entirely in memory. ReadFiles reads the
 * header, skips the optional reserved areas and chained-cabinet names, and decodes every folder
 * into one byte array through ReadFolder before seeking to the file entries, so each file is
 * copied out of its folder's bytes at its uncompressed offset. For MSZIP folders InflateBlock is
 * handed the folder output produced so far, which is why blocks are decoded strictly in order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace CertifiedVersionEngine.FileSystem
{
    /// <summary>
    /// Reads the files of a single cabinet whose folders are stored uncompressed or with MSZIP.
    /// The installer compiles this file too, so it keeps to what .NET Framework 4.8 offers.
    /// </summary>
    public static class CabinetReader
    {
        /// <summary>
        /// A deflate back-reference reaches at most 32768 bytes into earlier output.
        /// </summary>
        private const int HistorySize = 32768;

        /// <summary>
        /// Returns each file's name and contents, in the cabinet's order.
        /// </summary>
        public static List<KeyValuePair<string, byte[]>> ReadFiles(Stream stream)
        {
            var reader = new BinaryReader(stream);
            if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "MSCF")
            {
                throw new InvalidDataException("Not a cabinet file.");
            }

            // Skips a reserved field, the total cabinet size and another reserved field; of these
            // header words only the first file entry's offset is kept.
            reader.ReadUInt32();
            reader.ReadUInt32();
            reader.ReadUInt32();
            uint filesOffset = reader.ReadUInt32();
            reader.ReadUInt32();
            reader.ReadBytes(2);
            int folderCount = reader.ReadUInt16();
            int fileCount = reader.ReadUInt16();
            int flags = reader.ReadUInt16();
            // Skips the set id and the cabinet's index within its set.
            reader.ReadBytes(4);

            int folderReserve = 0, dataReserve = 0;
            // Flag 0x4 adds reserved areas: the header's own is skipped here, and the per-folder
            // and per-block sizes are skipped as each folder entry and data block is read.
            if ((flags & 0x4) != 0)
            {
                int headerReserve = reader.ReadUInt16();
                folderReserve = reader.ReadByte();
                dataReserve = reader.ReadByte();
                reader.ReadBytes(headerReserve);
            }

            // Flags 0x1 and 0x2 (previous and next cabinet) each add a cabinet name and a disk
            // name, so 0, 2 or 4 zero-terminated strings are skipped.
            for (int i = 0; i < ((flags & 0x1) != 0 ? 2 : 0) + ((flags & 0x2) != 0 ? 2 : 0); i++)
            {
                ReadName(reader);
            }

            var folders = new List<byte[]>();
            var folderHeaders = new List<Tuple<uint, int, int>>();
            for (int i = 0; i < folderCount; i++)
            {
                // Each folder entry holds its first data block's offset, its block count and a
                // type whose low four bits give the compression, 0 stored and 1 MSZIP; C#
                // evaluates the arguments left to right, so the reads follow file order.
                folderHeaders.Add(Tuple.Create(reader.ReadUInt32(), (int)reader.ReadUInt16(), reader.ReadUInt16() & 0xF));
                reader.ReadBytes(folderReserve);
            }

            foreach (var folder in folderHeaders)
            {
                folders.Add(ReadFolder(reader, folder.Item1, folder.Item2, folder.Item3, dataReserve));
            }

            stream.Position = filesOffset;
            var files = new List<KeyValuePair<string, byte[]>>();
            for (int i = 0; i < fileCount; i++)
            {
                // The offset points into the folder's decompressed bytes, not into the cabinet.
                int size = (int)reader.ReadUInt32();
                int offset = (int)reader.ReadUInt32();
                int folderIndex = reader.ReadUInt16();
                // Skips the entry's date and time.
                reader.ReadBytes(4);
                int attributes = reader.ReadUInt16();
                // Attribute 0x80 marks a UTF-8 name; other names are read as code page 28591
                // (Latin-1).
                string name = ReadName(reader, (attributes & 0x80) != 0 ? Encoding.UTF8 : Encoding.GetEncoding(28591));
                var data = new byte[size];
                // An offset or size reaching past the folder's bytes makes Array.Copy throw.
                Array.Copy(folders[folderIndex], offset, data, 0, size);
                files.Add(new KeyValuePair<string, byte[]>(name, data));
            }

            return files;
        }

        private static byte[] ReadFolder(BinaryReader reader, uint dataOffset, int blockCount, int compression, int dataReserve)
        {
            // Any type above 1 is refused before the stream is moved.
            if (compression > 1)
            {
                throw new NotSupportedException("Only stored and MSZIP cabinet folders are supported.");
            }

            reader.BaseStream.Position = dataOffset;
            var output = new MemoryStream();
            for (int i = 0; i < blockCount; i++)
            {
                // Skips the block checksum.
                reader.ReadUInt32();
                int compressedSize = reader.ReadUInt16();
                int uncompressedSize = reader.ReadUInt16();
                reader.ReadBytes(dataReserve);
                byte[] block = reader.ReadBytes(compressedSize);
                if (compression == 0)
                {
                    output.Write(block, 0, block.Length);
                }
                else
                {
                    // The output so far is passed in as history before the inflated bytes are
                    // appended to it.
                    byte[] inflated = InflateBlock(block, output, uncompressedSize);
                    output.Write(inflated, 0, inflated.Length);
                }
            }

            return output.ToArray();
        }

        /// <summary>
        /// A block may refer back into the folder's earlier output, so the last 32 KiB of it go in
        /// front of the block as a stored deflate block, and are dropped again after inflating.
        /// </summary>
        private static byte[] InflateBlock(byte[] block, MemoryStream previousOutput, int uncompressedSize)
        {
            if (block.Length < 2 || block[0] != 'C' || block[1] != 'K')
            {
                throw new InvalidDataException("Missing MSZIP block signature.");
            }

            // Example: after 50000 bytes of output historyLength is 32768 and only that tail is
            // prefixed; for a folder's first block it is 0 and nothing is prefixed.
            int historyLength = (int)Math.Min(HistorySize, previousOutput.Length);
            var input = new MemoryStream();
            if (historyLength > 0)
            {
                // A stored deflate block header: a 0 byte (not final, type stored, padded to the
                // byte boundary), then LEN and its ones' complement NLEN as 16-bit values; 32768
                // fits within a stored block's 65535 limit.
                input.WriteByte(0);
                input.Write(BitConverter.GetBytes((ushort)historyLength), 0, 2);
                input.Write(BitConverter.GetBytes((ushort)~historyLength), 0, 2);
                // GetBuffer returns the whole underlying array, which can be longer than Length,
                // so the tail is addressed from Length.
                input.Write(previousOutput.GetBuffer(), (int)previousOutput.Length - historyLength, historyLength);
            }

            // Drops the two-byte CK signature; the rest is raw deflate data continuing the
            // history.
            input.Write(block, 2, block.Length - 2);
            input.Position = 0;

            var inflated = new MemoryStream();
            using (var deflate = new DeflateStream(input, CompressionMode.Decompress))
            {
                deflate.CopyTo(inflated);
            }

            // Example: 32768 bytes of history and a block declaring 32768 bytes must inflate to
            // exactly 65536.
            if (inflated.Length != historyLength + uncompressedSize)
            {
                throw new InvalidDataException("MSZIP block has the wrong size.");
            }

            var result = new byte[uncompressedSize];
            Array.Copy(inflated.GetBuffer(), historyLength, result, 0, uncompressedSize);
            return result;
        }

        /// <summary>
        /// Reads up to a zero byte, which is consumed but not kept; with no encoding given the name
        /// is read as ASCII.
        /// </summary>
        private static string ReadName(BinaryReader reader, Encoding encoding = null)
        {
            var bytes = new List<byte>();
            byte b;
            while ((b = reader.ReadByte()) != 0)
            {
                bytes.Add(b);
            }

            return (encoding ?? Encoding.ASCII).GetString(bytes.ToArray());
        }
    }
}
