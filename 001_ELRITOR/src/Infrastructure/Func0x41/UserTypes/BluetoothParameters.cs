/*
 * A Bluetooth block: the name as UTF-8 text followed by a protocols byte.
 */
using ModbusLib;
using ModbusLib.Utility;
using System;
using System.Text;

namespace ELRITOR.Infrastructure.Func0x41.UserTypes
{
    public class BluetoothParameters : IParam
    {
        public string Name { get; set; } = "";
        public byte Protocols { get; set; }

        public void FromByteArray(byte[] bytes, int offset)
        {
            // Reads exactly 20 name bytes, then takes protocols from offset plus 20, the byte
            // right after the name.
            this.Name = Encoding.UTF8.GetString(bytes, offset, 20);
            offset += 20;
            this.Protocols = bytes[offset];
        }

        public byte[] ToByteArray()
        {
            // The name fills the fixed 20-byte field FromByteArray reads, zero-padded or cut, and
            // protocols follows it, 21 bytes in all; "BT1" gives 3 name bytes and 17 zeros.
            byte[] nameBytes = Encoding.UTF8.GetBytes(this.Name);
            byte[] arr = new byte[20 + 1];
            Array.Copy(nameBytes, 0, arr, 0, Math.Min(nameBytes.Length, 20));
            arr[20] = this.Protocols;
            return arr;
        }
    }
}
