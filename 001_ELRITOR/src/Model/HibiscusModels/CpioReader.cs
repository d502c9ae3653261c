/*
 * Reads cpio archives in the ASCII-hex header format with magic 070702 from a file path, either
 * listing member names or returning one member's contents as UTF-8 text. Both public methods walk
 * the archive header by header: a 6-character magic, then thirteen 8-digit hex fields parsed by
 * ReadUInt32, then the NUL-terminated name and padding to a 4-byte boundary, then the data and its
 * own padding, both skipped with Seek. The walk ends at the entry named TRAILER!!!. A header whose
 * magic does not match throws InvalidDataException, and this includes a read at end of stream,
 * which returns fewer than six characters.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ELRITOR.Model.HibiscusModels
{
    public class CpioReader
    {
        /// <summary>
        /// Returns the names in archive order, without the trailer entry. Only filesize and
        /// namesize are used from each header.
        /// </summary>
        public static List<string> GetFilenames(string path)
        {
            var filenames = new List<string>();

            using (var file = new FileStream(path, FileMode.Open, FileAccess.Read))
            using (var reader = new BinaryReader(file))
            {
                while (true)
                {
                    var magic = new string(reader.ReadChars(6));
                    if (magic != "070702")
                        throw new InvalidDataException("Unsupported CPIO format or bad magic number.");

                    ReadUInt32(reader); // ino
                    ReadUInt32(reader); // mode
                    ReadUInt32(reader); // uid
                    ReadUInt32(reader); // gid
                    ReadUInt32(reader); // nlink
                    ReadUInt32(reader); // mtime
                    uint fileSize = ReadUInt32(reader); // filesize
                    ReadUInt32(reader); // dev major
                    ReadUInt32(reader); // dev minor
                    ReadUInt32(reader); // rdev major
                    ReadUInt32(reader); // rdev minor
                    uint nameSize = ReadUInt32(reader); // namesize
                    ReadUInt32(reader); // checksum

                    var nameBytes = reader.ReadBytes((int)nameSize);
                    // namesize counts the terminating NUL, and TrimEnd removes it so that names
                    // compare as plain text.
                    string filename = System.Text.Encoding.ASCII.GetString(nameBytes).TrimEnd('\0');

                    if (filename == "TRAILER!!!")
                        break;

                    filenames.Add(filename);

                    // The header and name are padded to a multiple of 4, and the data is padded
                    // again after it. Skipping either pad would start the next read inside the
                    // padding and fail the magic check.
                    Align(reader, 4);
                    reader.BaseStream.Seek(fileSize, SeekOrigin.Current);
                    Align(reader, 4);
                }
            }
            return filenames;
        }

        /// <summary>
        /// Matches names case-insensitively and returns the first match, decoded as UTF-8. Reaching
        /// the trailer without a match throws FileNotFoundException.
        /// </summary>
        public static string ExtractFileContent(string archivePath, string targetFilename)
        {
            using (var file = new FileStream(archivePath, FileMode.Open, FileAccess.Read))
            using (var reader = new BinaryReader(file))
            {
                while (true)
                {
                    var magic = new string(reader.ReadChars(6));
                    if (magic != "070702")
                        throw new InvalidDataException("Unsupported CPIO format or bad magic number.");

                    ReadUInt32(reader); // ino
                    ReadUInt32(reader); // mode
                    ReadUInt32(reader); // uid
                    ReadUInt32(reader); // gid
                    ReadUInt32(reader); // nlink
                    ReadUInt32(reader); // mtime
                    uint fileSize = ReadUInt32(reader); // filesize
                    ReadUInt32(reader); // dev major
                    ReadUInt32(reader); // dev minor
                    ReadUInt32(reader); // rdev major
                    ReadUInt32(reader); // rdev minor
                    uint nameSize = ReadUInt32(reader); // namesize
                    ReadUInt32(reader); // checksum

                    var nameBytes = reader.ReadBytes((int)nameSize);
                    string filename = System.Text.Encoding.ASCII.GetString(nameBytes).TrimEnd('\0');

                    Align(reader, 4);

                    if (filename == "TRAILER!!!")
                        break;

                    if (string.Equals(filename, targetFilename, StringComparison.OrdinalIgnoreCase))
                    {
                        var contentBytes = reader.ReadBytes((int)fileSize);
                        Align(reader, 4);

                        return System.Text.Encoding.UTF8.GetString(contentBytes);
                    }

                    reader.BaseStream.Seek(fileSize, SeekOrigin.Current);
                    Align(reader, 4);
                }
            }

            throw new FileNotFoundException($"Файл '{targetFilename}' не найден в архиве.");
        }

        private static uint ReadUInt32(BinaryReader reader)
        {
            // Each header field is 8 ASCII hex digits; a non-hex character makes Convert.ToUInt32
            // throw FormatException.
            string hex = new string(reader.ReadChars(8));
            return Convert.ToUInt32(hex, 16);
        }

        private static void Align(BinaryReader reader, int boundary)
        {
            long pos = reader.BaseStream.Position;
            // Rounds pos up to the next multiple of boundary. At pos 113 with boundary 4,
            // (116/4)*4 − 113 = 3 bytes are skipped; at 116 the result is 0 and nothing moves.
            long align = ((pos + boundary - 1) / boundary) * boundary - pos;
            if (align > 0)
                reader.BaseStream.Seek(align, SeekOrigin.Current);
        }
    }
}
