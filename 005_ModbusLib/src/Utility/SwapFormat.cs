namespace ModbusLib.Utility
{
    /// <summary>
    /// Register data format
    /// </summary>
    public enum SwapFormat
    {
        /// <summary>
        /// Big endian
        /// </summary>
        BigEndian = 0,
        /// <summary>
        /// Little endian
        /// </summary>
        LittleEndian = 1,
        /// <summary>
        /// Big endian with byte swaping
        /// </summary>
        BigEndianByteSwap = 3,
        /// <summary>
        /// Little endian with byte swaping
        /// </summary>
        LittleEndianByteSwap = 4,
    }
}
