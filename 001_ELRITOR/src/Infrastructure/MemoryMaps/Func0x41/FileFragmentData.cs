/*
 * One file block for device transfer: file id, byte offset, valid length and a fixed 235-byte
 * buffer.
 */
using ELRITOR.Infrastructure.MemoryMaps.Func0x41;
using ModbusLib;
using ModbusLib.Utility;

namespace Infrastructure.MemoryMaps.Func0x41
{
    public class FileFragmentData
    {
        public const int MAX_LENGHT_BLOCK = 235;

        public byte FileId;

        public int ByteOffset;

        public byte FragmentLength;

        public byte[] Fragment = new byte[MAX_LENGHT_BLOCK];
    }
}
