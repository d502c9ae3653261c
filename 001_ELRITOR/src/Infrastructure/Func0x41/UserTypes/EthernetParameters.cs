/*
 * An 8-byte Ethernet block: a 6-byte MAC, a data-rate code and a protocols byte.
 */
using ModbusLib;
using System;

namespace ELRITOR.Infrastructure.Func0x41.UserTypes
{
    public class EthernetParameters : IParam
    {
        public byte[] MACAddress { get; set; } = new byte[6];
        public byte DataRateCode { get; set; }
        public byte Protocols { get; set; }

        public void FromByteArray(byte[] bytes, int offset)
        {
            // Bytes are copied into the existing 6-byte array, so replacing MACAddress with a
            // shorter array makes both methods throw.
            Array.Copy(bytes, offset, this.MACAddress, 0, 6);
            offset += 6;
            this.DataRateCode = bytes[offset++];
            this.Protocols = bytes[offset];
        }

        public byte[] ToByteArray()
        {
            byte[] arr = new byte[8];
            Array.Copy(this.MACAddress, 0, arr, 0, 6); //Копируем MAC адрес
            int offset = 6;
            arr[offset++] = this.DataRateCode;
            arr[offset] = this.Protocols;
            return arr;
        }
    }
}
