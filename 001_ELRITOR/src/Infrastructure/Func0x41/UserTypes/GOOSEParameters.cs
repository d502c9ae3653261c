/*
 * Holds a 7-byte block of two MAC bytes, an application ID, a VLAN ID and a VLAN priority, and
 * converts it to and from bytes for IParam. Reading uses ModbusConvert for the 16-bit fields, and
 * writing reverses BitConverter output so those fields come out high byte first on a little-endian
 * host.
 */
using ModbusLib.Utility;
using System;
using System.Linq;

namespace ELRITOR.Infrastructure.Func0x41.UserTypes
{
    public class GOOSEParameters : IParam
    {
        public Byte MACByte5 { get; set; }
        public Byte MACByte6 { get; set; }
        public UInt16 AppID { get; set; }
        public UInt16 VLANID { get; set; }
        public Byte VLANPriority { get; set; }

        /// <summary>
        /// Layout is 7 bytes, multibyte fields big-endian: MAC byte 5, MAC byte 6, AppID, VLAN ID,
        /// VLAN priority.
        /// </summary>
        public void FromByteArray(byte[] bytes, int offset)
        {
            MACByte5 = bytes[offset];
            MACByte6 = bytes[offset + 1];
            AppID = ModbusConvert.ToUInt16(bytes, offset + 2);
            VLANID = ModbusConvert.ToUInt16(bytes, offset + 4);
            VLANPriority = bytes[offset + 6];
        }

        public byte[] ToByteArray()
        {
            // Output order mirrors FromByteArray. For example, AppID 0x1234 on a little-endian
            // host gives GetBytes 34 12, which is reversed to 12 34 at positions 2 and 3.
            return new byte[] { MACByte5, MACByte6 }
                .Concat(BitConverter.GetBytes(AppID).Reverse())
                .Concat(BitConverter.GetBytes(VLANID).Reverse())
                .Concat(new byte[] { VLANPriority })
                .ToArray();
        }
    }
}
