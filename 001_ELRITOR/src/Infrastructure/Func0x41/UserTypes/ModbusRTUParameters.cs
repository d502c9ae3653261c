/*
 * A 1-byte block holding only Address.
 */
using ModbusLib;

namespace ELRITOR.Infrastructure.Func0x41.UserTypes
{
    public class ModbusRTUParameters : IParam
    {
        public byte Address { get; set; }

        public void FromByteArray(byte[] bytes, int offset)
        {
            this.Address = bytes[offset];
        }

        public byte[] ToByteArray()
        {
            return new byte[] { this.Address };
        }
    }
}
