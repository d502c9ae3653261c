/*
 * Holds the common header of an IEC 101 client block and converts it to and from a 14-byte fixed
 * prefix followed by the null-terminated UTF-8 server name. Bytes 0-3 hold the signature, 4-5 the
 * total length, 6 the client number, 7 the device count, 8-11 the four length settings and 12-13
 * the polling period. Multi-byte values use BitConverter's machine byte order.
 */
using DeviceConfiguration;
using System;
using System.Collections.Generic;
using System.Text;

namespace Configuration.Sections
{
    public class CommonSettingsClient101
    {
        public string Signature { get; set; } = "C101";
        /// <summary>
        /// Header size is 14 fixed bytes plus the encoded name and its terminator. The default
        /// "Client101" gives 14 + 10 = 24.
        /// </summary>
        public ushort FullLength
        {
            get
            {
                byte[] serverName = Encoding.UTF8.GetBytes(ServerName + "\0");
                return (ushort)(14 + serverName.Length);
            }
        }
        public byte ClientNumber { get; set; } = 0;
        public byte DeviceCount { get; set; } = 0;
        public byte ChannelAddressLength { get; set; } = 2;
        public byte CommonAddressLength { get; set; } = 2;
        public byte COTLength { get; set; } = 2;
        public byte IOALength { get; set; } = 3;
        public ushort PollingPeriod { get; set; } = 0;
        public string ServerName { get; set; } = "Client101";
       

        public CfgResultCode FromByteArray(byte[] bytes, int offset, uint version = 1)
        {
            Signature = Encoding.UTF8.GetString(bytes, offset, 4);
            ushort size = BitConverter.ToUInt16(bytes, offset + 4);

            ClientNumber = bytes[offset + 6];
            DeviceCount = bytes[offset + 7];

            ChannelAddressLength = bytes[offset + 8];
            CommonAddressLength = bytes[offset + 9];
            COTLength = bytes[offset + 10];
            IOALength = bytes[offset + 11];
            PollingPeriod = BitConverter.ToUInt16(bytes, offset + 12);

            // The name span is size - 14 bytes, taken from the stored length field, and the trim
            // drops the terminator.
            ServerName = Encoding.UTF8.GetString(bytes, offset + 14, size - 14).Trim(new char[] { '\0' });
            
            return CfgResultCode.SUCCESS;
        }        

        public byte[] ToByteArray(byte deviceCount, uint version = 1)
        {
            byte[] serverName = Encoding.UTF8.GetBytes(ServerName + "\0");
            byte[] bytes = new byte[FullLength];
            // Only the first 4 encoded bytes of Signature are written, so it must encode to at
            // least 4 bytes.
            Array.Copy(Encoding.UTF8.GetBytes(Signature),0, bytes, 0, 4);
            Array.Copy(BitConverter.GetBytes(FullLength), 0, bytes, 4, 2);
            bytes[6] = ClientNumber;
            // The device count comes from the argument, so the caller decides it instead of
            // DeviceCount.
            bytes[7] = deviceCount;
            bytes[8] = ChannelAddressLength;
            bytes[9] = CommonAddressLength;
            bytes[10] = COTLength;
            bytes[11] = IOALength;
            Array.Copy(BitConverter.GetBytes(PollingPeriod), 0, bytes, 12, 2);
            serverName.CopyTo(bytes, 14);

            return bytes;
        }
    }
}
