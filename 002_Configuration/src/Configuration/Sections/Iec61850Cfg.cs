/*
 * Parses and serialises a section that carries a named file. The layout is a 4-byte file length
 * and a 2-byte offset to the file data, then two status bytes in the full form, then the
 * zero-terminated UTF-8 file name, then the file bytes. Parsing reads the shared
 * ConfigParseContext.IsKiwiConfig flag: when it is set, the header is 6 bytes without the two
 * status bytes, and both are forced to 1. ToByteArray always writes the 8-byte form, so a section
 * read as Kiwi grows by two bytes when written back.
 */
using System;
using DeviceConfiguration.Utils;
using DeviceConfiguration.Sections;
using DeviceConfiguration;

namespace Configuration.Sections
{
    /// <summary>
    /// Секция конфигурации IEC 61850: заголовок, имя исходного файла и содержимое файла.
    /// </summary>
    public class Iec61850Cfg : Notifier, IBodySection
    {
        /// <summary>
        /// Header sizes with and without the two status bytes. The difference between them is what
        /// FromByteArray skips when the Kiwi flag is set.
        /// </summary>
        private const int ElritorHeaderSize = 8;
        private const int FileOnlyHeaderSize = 6;

        public uint Version { get; set; } = 1;
        public byte IsProfileActive { get; set; } = 1;
        public byte ModeWork { get; set; } = 1;

        /// <summary>
        /// Reports 0 when FileData is null.
        /// </summary>
        public uint FileLength => (uint)(FileData?.Length ?? 0);
        public string OriginalFileName { get; set; } = "iec61850-cid.cfg";
        public byte[] FileData { get; set; } = Array.Empty<byte>();
        /// <summary>
        /// The file data starts right after the 8-byte header and the name. For example,
        /// "iec61850-cid.cfg" is 16 bytes plus a terminator, so the offset is 25.
        /// </summary>
        public ushort FileOffset
        {
            get
            {
                var rawStringBytes = System.Text.Encoding.UTF8.GetBytes(OriginalFileName + "\x00");
                return (ushort)(ElritorHeaderSize + rawStringBytes.Length);
            }
        }

        public uint GetVersion()
        {
            return Version;
        }

        /// <summary>
        /// size — длина секции в байтах.
        /// </summary>
        public CfgResultCode FromByteArray(uint version, byte[] bytes, int offset, int size)
        {
            // The minimum header size depends on the global parse flag, so that flag must be set
            // before this section is parsed.
            int minLen = ConfigParseContext.IsKiwiConfig ? FileOnlyHeaderSize : ElritorHeaderSize;
            if (bytes == null || size < minLen || offset + size > bytes.Length)
                return CfgResultCode.INVALID_ARGUMENTS;

            uint fileLength = BitConverter.ToUInt32(bytes, offset);
            ushort fileOffset = BitConverter.ToUInt16(bytes, offset + 4);

            // The file data cannot start inside the header or past the end of the section.
            if (fileOffset < minLen || fileOffset > size)
                return CfgResultCode.INVALID_SECTION_SIZE;

            // Summed as long so that a large 32-bit fileLength cannot wrap and slip past the
            // check. For example, offset 0, fileOffset 25 and fileLength 100 need a size of at
            // least 125.
            if ((long)offset + fileOffset + fileLength > offset + size)
                return CfgResultCode.INVALID_SECTION_SIZE;

            if (ConfigParseContext.IsKiwiConfig)
            {
                IsProfileActive = 1;
                ModeWork = 1;
            }
            else
            {
                IsProfileActive = bytes[offset + 6];
                ModeWork = bytes[offset + 7];
            }

            // The name fills the bytes between the header and fileOffset, and its terminator is
            // trimmed. A fileOffset equal to the header size yields an empty name.
            int strLen = fileOffset - minLen;
            OriginalFileName = strLen > 0
                ? System.Text.Encoding.UTF8.GetString(bytes, offset + minLen, strLen).Trim('\0')
                : string.Empty;

            // Always replaced with a new array, so a zero-length file leaves an empty array rather
            // than the previous data.
            FileData = new byte[fileLength];
            if (fileLength > 0)
                Array.Copy(bytes, offset + fileOffset, FileData, 0, (int)fileLength);

            UpdateData();
            return CfgResultCode.SUCCESS;
        }

        public byte[] ToByteArray(uint version)
        {
            // Always the 8-byte form, regardless of how the section was parsed.
            byte[] rawData = new byte[ElritorHeaderSize];
            Array.Copy(BitConverter.GetBytes(FileLength), 0, rawData, 0, 4);
            Array.Copy(BitConverter.GetBytes(FileOffset), 0, rawData, 4, 2);
            rawData[6] = IsProfileActive;
            rawData[7] = ModeWork;
            var name = System.Text.Encoding.UTF8.GetBytes(OriginalFileName + "\x00");
            rawData = Concat(rawData, name);
            if (FileData != null && FileData.Length > 0)
                rawData = Concat(rawData, FileData);
            return rawData;
        }

        public void UpdateData()
        {
            NotifyPropertyChanged(null);
        }

        /// <summary>
        /// Returns a new array holding a followed by b; neither input is modified.
        /// </summary>
        private static byte[] Concat(byte[] a, byte[] b)
        {
            byte[] c = new byte[a.Length + b.Length];
            System.Buffer.BlockCopy(a, 0, c, 0, a.Length);
            System.Buffer.BlockCopy(b, 0, c, a.Length, b.Length);
            return c;
        }
    }
}
