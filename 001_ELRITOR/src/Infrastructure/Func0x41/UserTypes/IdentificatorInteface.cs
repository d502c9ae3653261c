/*
 * Identifies one interface as two bytes, its type and its number. The write form adds the
 * interface's parameter block.
 */
using ModbusLib;
using ModbusLib.Utility;
using System.Linq;

namespace ELRITOR.Infrastructure.Func0x41.UserTypes
{
    public class IdentificatorInteface : IParam
    {
        public InterfaceType InterfaceType { get; set; }
        public byte NumInterface { get; set; }
        public IParam Parameters { get; set; }

        /// <summary>
        /// Reads only the two identifier bytes; Parameters is filled in by the caller.
        /// </summary>
        public void FromByteArray(byte[] bytes, int offset)
        {
            this.InterfaceType = (InterfaceType)bytes[offset];
            this.NumInterface = bytes[offset + 1];
        }

        public byte[] ToByteArray()
        {
            return new[] { (byte)this.InterfaceType, this.NumInterface };
        }

        public byte[] ToByteArrayForWrite()
        {
            return [.. new[] { (byte)this.InterfaceType, this.NumInterface }.Concat(this.Parameters.ToByteArray())];
        }
    }
}
