/*
 * Identifies a protocol bound to one interface. On the wire it is the protocol code byte followed
 * by the interface type and number, 3 bytes in all. The write form adds the protocol's own
 * parameter block, while the nested interface's Parameters is never included.
 */
using ModbusLib;
using ModbusLib.Utility;
using System.Linq;

namespace ELRITOR.Infrastructure.Func0x41.UserTypes
{
    public class IdentificatorProtocol : IParam
    {
        public CodeCommunicationProtocols Protocol { get; set; }
        public IdentificatorInteface IdentificatorInteface { get; set; }
        public IParam Parameters { get; set; }

        public void FromByteArray(byte[] bytes, int offset)
        {
            Protocol = (CodeCommunicationProtocols)bytes[offset];
            this.IdentificatorInteface = new IdentificatorInteface();
            // The nested identifier starts one byte in; neither read moves the caller's offset.
            this.IdentificatorInteface.FromByteArray(bytes, offset + 1);
        }

        public byte[] ToByteArray()
        {
            return new[] { (byte)this.Protocol }.Concat(this.IdentificatorInteface.ToByteArray()).ToArray();
        }

        public byte[] ToByteArrayForWrite()
        {
            return [.. new[] { (byte)this.Protocol }.Concat(this.IdentificatorInteface.ToByteArray()).Concat(this.Parameters.ToByteArray())];
        }


    }
}
