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
            // The output length follows the encoded name; "BT1" gives 3 name bytes plus protocols,
            // 4 in all.
            byte[] nameBytes = Encoding.UTF8.GetBytes(this.Name);
            byte[] arr = new byte[nameBytes.Length + 1];
            Array.Copy(nameBytes, 0, arr, 0, nameBytes.Length);
            arr[nameBytes.Length] = this.Protocols;
            return arr;
        }
    }
}
