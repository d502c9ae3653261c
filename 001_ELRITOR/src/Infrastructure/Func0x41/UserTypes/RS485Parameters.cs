/*
 * A 5-byte RS485 block of byte codes in fixed order: baud rate, data bits, stop bits, parity,
 * protocols. The defaults apply only when no block has been read.
 */
using ModbusLib;

namespace ELRITOR.Infrastructure.Func0x41.UserTypes
{
    public class RS485Parameters : IParam
    {
        public byte BaudRateCode { get; set; } = 8;
        public byte DataBitsCode { get; set; } = 1;
        public byte StopBitsCode { get; set; } = 1;
        public byte ParityCode { get; set; } = 1;
        public byte Protocols { get; set; }

        public void FromByteArray(byte[] bytes, int offset)
        {
            // Incrementing offset changes only the local copy, because it is passed by value; the
            // caller advances its own offset.
            this.BaudRateCode = bytes[offset++];
            this.DataBitsCode = bytes[offset++];
            this.StopBitsCode = bytes[offset++];
            this.ParityCode = bytes[offset++];
            this.Protocols = bytes[offset];
        }

        public byte[] ToByteArray()
        {
            return new byte[]
            {
                this.BaudRateCode, this.DataBitsCode, this.StopBitsCode, this.ParityCode, this.Protocols
            };
        }
    }
}
