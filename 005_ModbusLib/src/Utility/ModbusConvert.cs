/*
 * All reads and writes share one byte-position rule. Index finds where byte i of an n-byte value
 * sits in the buffer, with 0 the most significant byte. Read folds the bytes into a ulong, most
 * significant first, and Write spreads a value back the same way. The typed methods narrow or
 * reinterpret that ulong, and BigEndian is the default format. No bounds are checked, so a range
 * past the buffer throws IndexOutOfRangeException from the array access.
 */
using System;

namespace ModbusLib.Utility
{
    /// <summary>
    /// Reads and writes numbers in Modbus data. A value of bytes A (most significant) .. D stands in the buffer as
    /// BigEndian ABCD, LittleEndian DCBA, BigEndianByteSwap BADC (bytes swapped in each register),
    /// LittleEndianByteSwap CDAB (register order reversed); 8-byte values follow the same rule.
    /// </summary>
    public static class ModbusConvert
    {
        // Buffer position of byte i (0 = most significant) of an n-byte value
        private static int Index(int i, int n, SwapFormat fmt)
        {
            switch (fmt)
            {
                case SwapFormat.LittleEndian: return n - 1 - i;
                case SwapFormat.BigEndianByteSwap: return i ^ 1;
                // For n=4, i = 0,1,2,3 maps to 2,3,0,1, giving CDAB. For n=2 this yields 0,1, so a
                // 16-bit value reads as plain BigEndian, while BigEndianByteSwap on 2 bytes (i^1)
                // reads as LittleEndian.
                case SwapFormat.LittleEndianByteSwap: return n - 2 - (i & ~1) + (i & 1);
                default: return i;
            }
        }

        private static ulong Read(byte[] buf, int offset, int n, SwapFormat fmt)
        {
            ulong value = 0;
            // For BigEndian, {0x11,0x22,0x33,0x44} gives 0x11, 0x1122, 0x112233 and then
            // 0x11223344.
            for (int i = 0; i < n; i++) value = (value << 8) | buf[offset + Index(i, n, fmt)];
            return value;
        }

        private static void Write(byte[] buf, int offset, int n, ulong value, SwapFormat fmt)
        {
            for (int i = 0; i < n; i++) buf[offset + Index(i, n, fmt)] = (byte)(value >> (8 * (n - 1 - i)));
        }

        public static ushort ToUInt16(byte[] buf, int offset = 0, SwapFormat fmt = SwapFormat.BigEndian) => (ushort)Read(buf, offset, 2, fmt);
        /// <summary>
        /// The narrowing cast keeps the low 16 bits as two's complement, so bytes FF FE give -2.
        /// </summary>
        public static short ToInt16(byte[] buf, int offset = 0, SwapFormat fmt = SwapFormat.BigEndian) => (short)Read(buf, offset, 2, fmt);
        public static uint ToUInt32(byte[] buf, int offset = 0, SwapFormat fmt = SwapFormat.BigEndian) => (uint)Read(buf, offset, 4, fmt);
        public static int ToInt32(byte[] buf, int offset = 0, SwapFormat fmt = SwapFormat.BigEndian) => (int)Read(buf, offset, 4, fmt);
        public static ulong ToUInt64(byte[] buf, int offset = 0, SwapFormat fmt = SwapFormat.BigEndian) => Read(buf, offset, 8, fmt);
        public static long ToInt64(byte[] buf, int offset = 0, SwapFormat fmt = SwapFormat.BigEndian) => (long)Read(buf, offset, 8, fmt);
        /// <summary>
        /// The 32 bits are reinterpreted as an IEEE float, not converted numerically.
        /// </summary>
        public static float ToSingle(byte[] buf, int offset = 0, SwapFormat fmt = SwapFormat.BigEndian) => BitConverter.Int32BitsToSingle(ToInt32(buf, offset, fmt));
        public static double ToDouble(byte[] buf, int offset = 0, SwapFormat fmt = SwapFormat.BigEndian) => BitConverter.Int64BitsToDouble(ToInt64(buf, offset, fmt));

        public static void PutBytes(byte[] buf, int offset, byte value) => buf[offset] = value;
        public static void PutBytes(byte[] buf, int offset, ushort value, SwapFormat fmt = SwapFormat.BigEndian) => Write(buf, offset, 2, value, fmt);
        public static void PutBytes(byte[] buf, int offset, uint value, SwapFormat fmt = SwapFormat.BigEndian) => Write(buf, offset, 4, value, fmt);
        /// <summary>
        /// The overload fixes the width. An int argument such as the literal -2 lands here and
        /// writes four bytes, FF FF FF FE. Cast to ushort to write two bytes instead.
        /// </summary>
        public static void PutBytes(byte[] buf, int offset, int value, SwapFormat fmt = SwapFormat.BigEndian) => Write(buf, offset, 4, (uint)value, fmt);
    }
}
