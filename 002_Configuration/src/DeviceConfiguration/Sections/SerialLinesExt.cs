/*
 * IEC-101 link settings of an extension module's serial line ("SerialLines0"/"SerialLines1"),
 * which the program copies from the module's IEC-101 server. One 16-byte record:
 * ChannelAddressLength, ASDUAddressLength, COTLength, IOALength, IOAGeneralAddress (u8 each),
 * ConfirmationTimeout, RetransmissionTimeout, SessionBreakTimeout, ExpectedSyncTime (u16 each),
 * TimeZoneAccounting, OneByteConfirmationFlag, BufferClearOnConnection (u8 each).
 */
using DeviceConfiguration.Utils;
using System;

namespace DeviceConfiguration.Sections
{
    /// <summary>
    /// Wraps a single SerialLineConfigExt as a section body, so the whole body is one 16-byte
    /// record. The version is stored and returned by GetVersion, but reading and writing ignore it,
    /// so every version uses the same layout.
    /// </summary>
    public class SerialLinesExt : IBodySection
    {
        public SerialLineConfigExt SerialLineConfigs { get; set; } = new SerialLineConfigExt();

        public uint Version { get; set; } = 1;

        /// <summary>
        /// The address argument is not used, so only the version is kept.
        /// </summary>
        public SerialLinesExt(byte address, uint version)
        {
            Version = version;
        }

        public uint GetVersion() { return Version; }

        public CfgResultCode FromByteArray(uint version, byte[] bytes, int offset, int size)
        {
            // Rejects a null array, a negative offset, a size under 16, or a size that runs past
            // the end of the array. A larger size is accepted: with size 20 only the first 16
            // bytes are read and the last 4 are skipped.
            if (bytes == null || offset < 0 || size < SerialLineConfigExt.RecordSize || bytes.Length - offset < size)
            {
                return CfgResultCode.INVALID_ARGUMENTS;
            }
            // Assigns a new SerialLineConfigExt instead of updating the fields of the current one,
            // so a reference held to the earlier object keeps its old values.
            SerialLineConfigs = SerialLineConfigExt.FromByteArray(bytes, offset);
            return CfgResultCode.SUCCESS;
        }

        /// <summary>
        /// Always returns exactly RecordSize bytes, whatever version is asked for.
        /// </summary>
        public byte[] ToByteArray(uint version)
        {
            return SerialLineConfigs.ToByteArray();
        }

        /// <summary>
        /// The default settings are the property initializers of SerialLineConfigExt, such as
        /// IOALength 2 and RetransmissionTimeout 1000.
        /// </summary>
        public static SerialLinesExt GetDefaultConfig(byte address, uint version = 1)
        {
            return new SerialLinesExt(address, version);
        }
    }

    /// <summary>
    /// Настройки IEC-101 линии модуля расширения
    /// </summary>
    public class SerialLineConfigExt : Notifier
    {
        public const int RecordSize = 16;

        public byte ChannelAddressLength { get; set; } = 1;
        public byte ASDUAddressLength { get; set; } = 1;
        public byte COTLength { get; set; } = 1;
        public byte IOALength { get; set; } = 2;
        public byte IOAGeneralAddress { get; set; } = 1;
        public ushort ConfirmationTimeout { get; set; } = 50;
        public ushort RetransmissionTimeout { get; set; } = 1000;
        public ushort SessionBreakTimeout { get; set; } = 100;
        public ushort ExpectedSyncTime { get; set; }
        public byte TimeZoneAccounting { get; set; } = 1;
        public byte OneByteConfirmationFlag { get; set; } = 1;
        public byte BufferClearOnConnection { get; set; } = 1;

        /// <summary>
        /// Does no bounds check, so the caller must guarantee 16 bytes from offset;
        /// SerialLinesExt.FromByteArray does this. The u16 fields start at odd offsets 5, 7, 9 and
        /// 11, and BitConverter reads them in host byte order.
        /// </summary>
        public static SerialLineConfigExt FromByteArray(byte[] bytes, int offset)
        {
            return new SerialLineConfigExt
            {
                ChannelAddressLength = bytes[offset],
                ASDUAddressLength = bytes[offset + 1],
                COTLength = bytes[offset + 2],
                IOALength = bytes[offset + 3],
                IOAGeneralAddress = bytes[offset + 4],
                ConfirmationTimeout = BitConverter.ToUInt16(bytes, offset + 5),
                RetransmissionTimeout = BitConverter.ToUInt16(bytes, offset + 7),
                SessionBreakTimeout = BitConverter.ToUInt16(bytes, offset + 9),
                ExpectedSyncTime = BitConverter.ToUInt16(bytes, offset + 11),
                TimeZoneAccounting = bytes[offset + 13],
                OneByteConfirmationFlag = bytes[offset + 14],
                BufferClearOnConnection = bytes[offset + 15],
            };
        }

        public byte[] ToByteArray()
        {
            byte[] bytes = new byte[RecordSize];
            bytes[0] = ChannelAddressLength;
            bytes[1] = ASDUAddressLength;
            bytes[2] = COTLength;
            bytes[3] = IOALength;
            bytes[4] = IOAGeneralAddress;
            // On a little-endian host the default ConfirmationTimeout of 50 becomes 0x32 at byte 5
            // and 0x00 at byte 6.
            Array.Copy(BitConverter.GetBytes(ConfirmationTimeout), 0, bytes, 5, 2);
            Array.Copy(BitConverter.GetBytes(RetransmissionTimeout), 0, bytes, 7, 2);
            Array.Copy(BitConverter.GetBytes(SessionBreakTimeout), 0, bytes, 9, 2);
            Array.Copy(BitConverter.GetBytes(ExpectedSyncTime), 0, bytes, 11, 2);
            bytes[13] = TimeZoneAccounting;
            bytes[14] = OneByteConfirmationFlag;
            // Byte 15 is the last one, so the record fills RecordSize exactly, with no padding.
            bytes[15] = BufferClearOnConnection;
            return bytes;
        }
    }
}
