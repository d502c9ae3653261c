/*
 * Parses a file-open reply: id at byte 0, big-endian size at bytes 1–4, big-endian Unix seconds at
 * bytes 5–12, so at least 13 bytes are needed.
 */
using ELRITOR.Infrastructure.MemoryMaps.Func0x41;
using ModbusLib;
using ModbusLib.Utility;
using System;

namespace Infrastructure.MemoryMaps.Func0x41
{
    public class FileInfo_t
    {
        public byte id;

        public uint size;

        public DateTime dt;

        public FileInfo_t(byte[] data)
        {
            id = data[0];
            size = ModbusConvert.ToUInt32(data, 1, SwapFormat.BigEndian);
            long value = ModbusConvert.ToInt64(data, 5, SwapFormat.BigEndian);               // время в unix формате
            try
            {
                DateTimeOffset dateTimeOffset = DateTimeOffset.FromUnixTimeSeconds(value);
                dt = dateTimeOffset.DateTime;
            }
            catch(Exception)
            {
                // Seconds outside the range DateTimeOffset accepts make it throw, so the time
                // becomes DateTime.MinValue.
                dt = DateTime.MinValue;
            }
        }
    }
}
