/*
 * Small helpers for reading values from a byte array. The Read methods take the offset by
 * reference and move it past what they read, so a run of calls walks through a record field by
 * field.
 */
using System;

namespace DeviceConfiguration.Utils
{
    public static class ArrayHelper
    {
        public static byte[] ReadBytes(byte[] source, ref int offset, int size)
        {
            byte[] result = new byte[size];
            // Throws if fewer than size bytes remain after offset, and in that case offset is left
            // unchanged.
            Array.Copy(source, offset, result, 0, size);
            offset += size;
            return result;
        }

        public static byte ReadByte(byte[] source, ref int offset)
        {
            return source[offset++];
        }
        
        public static UInt16 ReadUInt16(byte[] source, ref int offset)
        {
            // BitConverter reads in host byte order.
            UInt16 result = BitConverter.ToUInt16(source, offset);
            offset += 2;
            return result;
        }

        public static UInt32 ReadUInt32(byte[] source, ref int offset)
        {
            UInt32 result = BitConverter.ToUInt32(source, offset);
            offset += 4;
            return result;
        }

        /// <summary>
        /// Метод для создания строки из массива байт(представленного массивом)
        /// </summary>
        /// <param name="byteArray">Массив байт</param>
        /// <returns>Строка</returns>
        public static string GetStringFromArray(byte[] byteArray)
        {
            // Decodes the UTF-8 bytes that come before the first zero. A null array, or one with
            // no zero byte, gives an empty string.
            if (byteArray != null)
            {
                int index = Array.IndexOf(byteArray, (byte)0);
                if (index >= 0)
                {
                    byte[] stringBytes = new byte[index];
                    Array.Copy(byteArray, stringBytes, index);
                    return System.Text.Encoding.UTF8.GetString(stringBytes);
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Number of bytes to copy, at most max, without splitting a UTF-8 character.
        /// </summary>
        public static int Utf8Length(byte[] data, int max)
        {
            if (data.Length <= max) return data.Length;
            int len = max;
            while (len > 0 && (data[len] & 0xC0) == 0x80) len--;
            return len;
        }

        public static int CalculateStringLength(byte[] data, int offset)
        {
            var result = 0;
            // Counts bytes from offset up to the first zero, and indexing throws if no zero
            // appears before the end of the array.
            for (; data[offset + result] != (byte)0; result += 1)
            {
            }
            return result;
        }
    }
}
