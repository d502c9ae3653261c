/*
 * Holds the fixed settings header of a server record and packs it into a 36-byte block followed by
 * the NUL-terminated UTF-8 server name. Bytes 4 and 5 carry the whole header length. ServerIec101
 * uses that length to skip to the groups, and FromByteArray uses it to size the name. The four
 * counts written come from ToByteArray's arguments, not from the count properties, so the header
 * describes what the caller actually emits.
 */
using DeviceConfiguration.Utils;
using DeviceConfiguration;
using System;
using System.Text;

namespace Configuration.Sections
{
    public class SettingsServerIec101:Notifier
    {
        /// <summary>
        /// For example, the default name is 24 UTF-8 bytes (six Cyrillic letters at two bytes each
        /// plus 12 ASCII characters), so with its NUL the header is 36 + 25 = 61. The ushort cast
        /// wraps when name plus NUL exceed 65 499 bytes.
        /// </summary>
        public ushort FullLength
        {
            get
            {
                byte[] names = Encoding.UTF8.GetBytes(ServerName + '\0');

                return (ushort)(36 + names.Length);
            }
        }
        /// <summary>
        /// Only the first four UTF-8 bytes are written, and a signature shorter than four bytes
        /// makes ToByteArray throw.
        /// </summary>
        public string Signature { get; set; } = "S101";
        public byte ServerNumber { get; set; } = 0;
        public ushort ParameterGroupCount { get; set; } = 0;
        public ushort TCElementCount { get; set; } = 0;
        public ushort TIElementCount { get; set; } = 0;
        public ushort TUElementCount { get; set; } = 0;
        public byte ChannelLevelAddressLength { get; set; } = 1;
        public byte ASDUCommonAddressLength { get; set; } = 1;
        public byte COTLength { get; set; } = 1;
        public byte IOAAddressLength { get; set; } = 2;
        public ushort CommonAddress { get; set; } = 1;
        public ushort ChannelAddress { get; set; } = 1;
        public ushort GeneralSurveyFrequency { get; set; } = 0;
        public ushort ConfirmationTimeout { get; set; } = 50;
        public ushort RetransmissionTimeout { get; set; } = 1000;
        public ushort SessionTerminationTimeout { get; set; } = 100;
        public ushort ExpectedSynchronizationTime { get; set; } = 0;
        public byte TimeZoneAccounting { get; set; } = 1;

        public byte OneByteConfirmationFlag { get; set; } = 1;
        public byte TransmissionBufferClearance { get; set; } = 1;
        public string ServerName { get; set; } = "Сервер IEC-101/104";

        public CfgResultCode FromByteArray(uint version, byte[] bytes, int offset)
        {
            // Layout: 0–3 signature, 4–5 header length, 6 server number, 7–14 four counts, 15–18
            // length fields, 19–32 seven 16-bit values, 33–35 flags, and from 36 the name.
            Signature = Encoding.UTF8.GetString(bytes, offset, 4);

            ServerNumber = bytes[offset + 6];

            ParameterGroupCount = BitConverter.ToUInt16(bytes, offset + 7);
            TCElementCount = BitConverter.ToUInt16(bytes, offset + 9);
            TIElementCount = BitConverter.ToUInt16(bytes, offset + 11);
            TUElementCount = BitConverter.ToUInt16(bytes, offset + 13);

            ChannelLevelAddressLength = bytes[offset + 15];
            ASDUCommonAddressLength = bytes[offset + 16];
            COTLength = bytes[offset + 17];
            IOAAddressLength = bytes[offset + 18];
            CommonAddress = BitConverter.ToUInt16(bytes, offset + 19);
            ChannelAddress = BitConverter.ToUInt16(bytes, offset + 21);
            GeneralSurveyFrequency = BitConverter.ToUInt16(bytes, offset + 23);
            ConfirmationTimeout = BitConverter.ToUInt16(bytes, offset + 25);
            RetransmissionTimeout = BitConverter.ToUInt16(bytes, offset + 27);
            SessionTerminationTimeout = BitConverter.ToUInt16(bytes, offset + 29);
            ExpectedSynchronizationTime = BitConverter.ToUInt16(bytes, offset + 31);
            TimeZoneAccounting = bytes[offset + 33];
            OneByteConfirmationFlag = bytes[offset + 34];
            TransmissionBufferClearance = bytes[offset + 35];

            // The stored header length minus 36 is the name's byte count including its NUL, e.g.
            // 61 gives 25; Trim then removes the NUL.
            int stringLength = BitConverter.ToUInt16(bytes, offset + 4);

            ServerName = Encoding.UTF8.GetString(bytes, 36 + offset, stringLength - 36).Trim('\0');
            return CfgResultCode.SUCCESS;
        }

        public byte[] ToByteArray(int GroupsCount, int TSCount, int TICount, int TUCount)
        {
            byte[] bytes = new byte[FullLength];

            Array.Copy(Encoding.UTF8.GetBytes(Signature), 0, bytes, 0, sizeof(uint));
            Array.Copy(BitConverter.GetBytes(FullLength), 0, bytes, 4, sizeof(ushort));
            bytes[6] = ServerNumber;
            // GetBytes on an int yields four bytes and only the first two are copied. On a
            // little-endian machine those are the count's low 16 bits.
            Array.Copy(BitConverter.GetBytes(GroupsCount), 0, bytes, 7, sizeof(ushort));
            Array.Copy(BitConverter.GetBytes(TSCount), 0, bytes, 9, sizeof(ushort));
            Array.Copy(BitConverter.GetBytes(TICount), 0, bytes, 11, sizeof(ushort));
            Array.Copy(BitConverter.GetBytes(TUCount), 0, bytes, 13, sizeof(ushort));
            bytes[15] = ChannelLevelAddressLength;
            bytes[16] = ASDUCommonAddressLength;
            bytes[17] = COTLength;
            bytes[18] = IOAAddressLength;
            Array.Copy(BitConverter.GetBytes(CommonAddress), 0, bytes, 19, sizeof(ushort));
            Array.Copy(BitConverter.GetBytes(ChannelAddress), 0, bytes, 21, sizeof(ushort));
            Array.Copy(BitConverter.GetBytes(GeneralSurveyFrequency), 0, bytes, 23, sizeof(ushort));
            Array.Copy(BitConverter.GetBytes(ConfirmationTimeout), 0, bytes, 25, sizeof(ushort));
            Array.Copy(BitConverter.GetBytes(RetransmissionTimeout), 0, bytes, 27, sizeof(ushort));
            Array.Copy(BitConverter.GetBytes(SessionTerminationTimeout), 0, bytes, 29, sizeof(ushort));
            Array.Copy(BitConverter.GetBytes(ExpectedSynchronizationTime), 0, bytes, 31, sizeof(ushort));
            bytes[33] = TimeZoneAccounting;
            bytes[34] = OneByteConfirmationFlag;
            bytes[35] = TransmissionBufferClearance;
            byte[] servernameBytes = Encoding.UTF8.GetBytes(ServerName + '\0');
            // The buffer was sized by FullLength from the same name plus NUL, so this copy ends
            // exactly at the buffer's end.
            servernameBytes.CopyTo(bytes, 36);

            return bytes;
        }

        public void UpdateData()
        {
            // Passes null rather than a single name so every bound property is re-read.
            NotifyPropertyChanged(null);
        }
    }
}
