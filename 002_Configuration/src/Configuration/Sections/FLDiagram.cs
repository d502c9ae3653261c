/*
 * Holds diagram bytes behind a 10-byte header of version, data length and a 16-bit offset from the
 * section start to the data. FromByteArray follows whatever offset is stored, while ToByteArray
 * always places the data directly after the header.
 */
using DeviceConfiguration.Sections;
using System;
using System.Linq;

namespace Configuration.Sections
{
    public class FLDiagram : IBodySection
    {
        public uint Version { get; set; } = 1;

        public uint DiagrammVersion { get; set; }
        public uint DiagrammLength => (uint)DiagramData.Length;
        
        /// <summary>
        /// The default 10 equals the header size, so data written by ToByteArray starts where this
        /// offset points.
        /// </summary>
        public ushort DiagrammOffset { get; set; } = 10;
        public byte[] DiagramData { get; set; } = new byte[0];

        public CfgResultCode FromByteArray(uint version, byte[] bytes, int offset, int size)
        {
            if (bytes == null || offset < 0 || (long)offset + 10 > bytes.Length)
                return CfgResultCode.INVALID_ARGUMENTS;

            var diagLength = BitConverter.ToUInt32(bytes, offset + 4);
            var diagOffset = BitConverter.ToUInt16(bytes, offset + 8);
            // Long arithmetic avoids overflow; offset 100, data offset 10 and length 50 need at
            // least 160 bytes. Nothing is assigned until this passes.
            if ((long)offset + diagOffset + diagLength > bytes.Length)
                return CfgResultCode.INVALID_ARGUMENTS;

            DiagrammVersion = BitConverter.ToUInt32(bytes, offset);
            DiagrammOffset = diagOffset;
            DiagramData = new byte[diagLength];
            Array.Copy(bytes, offset + DiagrammOffset, DiagramData, 0, diagLength);
            return CfgResultCode.SUCCESS;
        }

        public uint GetVersion() => Version;

        public byte[] ToByteArray(uint version)
        {
            var bytes = new byte[10];
            Array.Copy(BitConverter.GetBytes(DiagrammVersion), 0, bytes, 0, 4);
            Array.Copy(BitConverter.GetBytes(DiagrammLength), 0, bytes, 4, 4);
            Array.Copy(BitConverter.GetBytes(DiagrammOffset), 0, bytes, 8, 2);
            bytes = bytes.Concat(DiagramData).ToArray();
            return bytes;
        }
    }
}
