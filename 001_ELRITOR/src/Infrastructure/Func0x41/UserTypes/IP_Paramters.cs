/*
 * Two classes with the same 17-byte layout, one for static IP and one for the DHCP protocol code.
 * The layout is IP address at 0, mask at 4, gateway at 8, DNS at 12 and a DHCP flag at 16. Reading
 * uses ModbusConvert with the Dcba swap, and writing reverses BitConverter output. Keeping them as
 * separate types lets GetParametersProtocol return a distinct type for each protocol code.
 */
using ModbusLib;
using ModbusLib.Utility;
using System;
using System.Linq;

namespace ELRITOR.Infrastructure.Func0x41.UserTypes
{
    public class IPParameters : IParam
    {
        public uint IPAddress { get; set; }
        public uint SubnetMask { get; set; }
        public uint Gateway { get; set; }
        public uint DNSServer { get; set; }
        public bool FlagDHCP { get; set; }
        public void FromByteArray(byte[] bytes, int offset)
        {
            // Each uint takes 4 bytes, and offset is moved by hand after each read.
            IPAddress = ModbusConvert.ToUInt32(bytes, offset, SwapFormat.LittleEndian);
            offset += 4;
            SubnetMask = ModbusConvert.ToUInt32(bytes, offset, SwapFormat.LittleEndian);
            offset += 4;
            Gateway = ModbusConvert.ToUInt32(bytes, offset, SwapFormat.LittleEndian);
            offset += 4;
            DNSServer = ModbusConvert.ToUInt32(bytes, offset, SwapFormat.LittleEndian);
            offset += 4;
            // Any nonzero byte reads as true; writing always emits 1 or 0.
            FlagDHCP = bytes[offset] != 0;
        }

        public byte[] ToByteArray()
        {
            // BitConverter gives bytes in machine order; reversing them on a little-endian machine
            // puts the most significant byte first, so 0xC0A8000A is written as C0 A8 00 0A.
            return new byte[0]
            .Concat(BitConverter.GetBytes(this.IPAddress).Reverse()).ToArray()
            .Concat(BitConverter.GetBytes(this.SubnetMask).Reverse()).ToArray()
            .Concat(BitConverter.GetBytes(this.Gateway).Reverse()).ToArray()
            .Concat(BitConverter.GetBytes(this.DNSServer).Reverse()).ToArray()
            .Concat(new byte[] { (byte)(this.FlagDHCP ? 1: 0) }).ToArray();
        }
    }
    /// <summary>
    /// Same fields and layout as IPParameters, so both must change together if the block changes.
    /// </summary>
    public class IPDHCPParameters : IParam
    {
        public uint IPAddress { get; set; }
        public uint SubnetMask { get; set; }
        public uint Gateway { get; set; }
        public uint DNSServer { get; set; }
        public bool FlagDHCP { get; set; }
        public void FromByteArray(byte[] bytes, int offset)
        {
            IPAddress = ModbusConvert.ToUInt32(bytes, offset, SwapFormat.LittleEndian);
            offset += 4;
            SubnetMask = ModbusConvert.ToUInt32(bytes, offset, SwapFormat.LittleEndian);
            offset += 4;
            Gateway = ModbusConvert.ToUInt32(bytes, offset, SwapFormat.LittleEndian);
            offset += 4;
            DNSServer = ModbusConvert.ToUInt32(bytes, offset, SwapFormat.LittleEndian);
            offset += 4;
            FlagDHCP = bytes[offset] != 0;
        }

        public byte[] ToByteArray()
        {
            return new byte[0]
            .Concat(BitConverter.GetBytes(this.IPAddress).Reverse()).ToArray()
            .Concat(BitConverter.GetBytes(this.SubnetMask).Reverse()).ToArray()
            .Concat(BitConverter.GetBytes(this.Gateway).Reverse()).ToArray()
            .Concat(BitConverter.GetBytes(this.DNSServer).Reverse()).ToArray()
            .Concat(new byte[] { (byte)(this.FlagDHCP ? 1 : 0) }).ToArray();
        }
    }
}
