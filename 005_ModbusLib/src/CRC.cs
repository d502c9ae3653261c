namespace ModbusLib
{
    /// <summary>
    /// Checksums used by Modbus
    /// </summary>
    public static class CRC
    {
        /// <summary>
        /// CRC-16/MODBUS (initial value 0xFFFF, reflected polynomial 0xA001) of count bytes from offset.
        /// On the wire the low byte goes first.
        /// </summary>
        public static ushort CRC16(byte[] buf, int offset, int count)
        {
            ushort crc = 0xFFFF;
            for (int i = offset; i < offset + count; i++)
            {
                crc ^= buf[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            return crc;
        }
    }
}
