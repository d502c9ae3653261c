/*
 * Reads and writes a fixed 16-byte client header followed by a NUL-terminated UTF-8 client name.
 * Bytes 0–3 hold the signature, 4–5 the total record length, 6 the identifier, 7 the device count,
 * 8–9 and 10–11 the two ushort delays, 12–15 NextDeviceDelay, and the name starts at 16.
 * Multi-byte fields go through BitConverter, so they follow the host's byte order.
 */
using System;
using System.Text;

namespace Configuration.Sections
{
    public class CommonSettingsClient
    {
        public string Signature { get; set; } = "MbCl"; //4
        /// <summary>
        /// Computed from the current name. For example, ClientName "A" gives 2 name bytes with the
        /// NUL, so the length is 18; a null name still yields the NUL, giving 17.
        /// </summary>
        public ushort FullLength
        {
            get
            {
                var nameArr = Encoding.UTF8.GetBytes(ClientName + '\0');
                return (ushort)(16 + nameArr.Length);
            }
        }
        public byte ClientIdentifier { get; set; } //1
        public ushort TransitionDelay { get; set; } = 50;//2
        public ushort ResponseTimeout { get; set; } = 500;//2
        public uint NextDeviceDelay { get; set; } = 100;
        public byte DeviceCount { get; set; }//1
        public string ClientName { get; set; }
        /// <summary>
        /// Advances offset by the length stored in the record, not by the recomputed FullLength, so
        /// the position follows the bytes as written. The name spans fullLength − 16 bytes, with
        /// trailing NULs trimmed.
        /// </summary>
        public DeviceConfiguration.CfgResultCode FromByteArray(byte[] bytes, ref int offset)
        {
            Signature = System.Text.Encoding.UTF8.GetString(bytes, offset, 4);
            var fullLength = BitConverter.ToUInt16(bytes, 4 + offset);
            ClientIdentifier = bytes[6 + offset];
            DeviceCount = bytes[7 + offset];
            TransitionDelay = BitConverter.ToUInt16(bytes, offset + 8);
            ResponseTimeout = BitConverter.ToUInt16(bytes, offset + 10);
            NextDeviceDelay = BitConverter.ToUInt32(bytes, offset + 12);
            var len = fullLength > 16 ? fullLength - 16 : 0;
            ClientName = Encoding.UTF8.GetString(bytes, 16 + offset, len).Trim('\0');
            offset = offset + fullLength;
            return DeviceConfiguration.CfgResultCode.SUCCESS;
        }

        /// <summary>
        /// deviceCount comes from the caller instead of DeviceCount, so the header matches the list
        /// actually being written.
        /// </summary>
        public byte[] ToByteArray(byte deviceCount)
        {
            var nameArr = Encoding.UTF8.GetBytes(ClientName + '\0');
            var headArr = new byte[FullLength];
            Array.Copy(Encoding.UTF8.GetBytes(Signature), 0, headArr, 0, 4);
            Array.Copy(BitConverter.GetBytes(FullLength), 0, headArr, 4, 2);
            headArr[6] = ClientIdentifier;
            headArr[7] = deviceCount;
            Array.Copy(BitConverter.GetBytes(TransitionDelay), 0, headArr, 8, 2);
            Array.Copy(BitConverter.GetBytes(ResponseTimeout), 0, headArr, 10, 2);
            Array.Copy(BitConverter.GetBytes(NextDeviceDelay), 0, headArr, 12, 4);
            Array.Copy(nameArr, 0, headArr, 16, nameArr.Length);
            return headArr;
        }
    }
}
