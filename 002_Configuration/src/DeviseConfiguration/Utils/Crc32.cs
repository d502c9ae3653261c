/*
 * Computes a table-driven CRC-32 that shifts the most significant bit first and reads the data as
 * four-byte words. The constructor builds a 256-entry table from the polynomial once. CalkCrc32
 * then feeds each word's bytes through that table and returns the register without a final
 * inversion.
 */
using System;

namespace DeviseConfiguration.Utils
{
    /// <summary>
    /// Класс для подсчета КС32
    /// </summary>
    class Crc32
    {
        /// <summary>
        /// Таблица для рассчета
        /// </summary>
        private readonly UInt32[] CrcTable = new UInt32[256];

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="polynomial">Полином</param>
        public Crc32(UInt32 polynomial)
        {
            // The table depends only on the polynomial, so one instance can be reused for any
            // number of checksums.
            GenerateCrc32Table(polynomial);
        }

        /// <summary>
        /// Конструктор для модели STM32
        /// </summary>
        public static Crc32 CreateSTM32()
        {
            // 0x04C11DB7 is the usual CRC-32 polynomial in its non-reflected form.
            return new Crc32(0x04C11DB7); 
        }

        /// <summary>
        /// Метод для генерирования таблицы полиномов НЕ ТРОГАТЬ МАТАНАЛИЗ!!!
        /// </summary>
        /// <param name="polynomial">Полином</param>
        private void GenerateCrc32Table(UInt32 polynomial)
        {
            for (UInt32 i = 0; i < 256; i++)
            {
                // Each entry is the register after index i enters at the top byte and goes through
                // eight bit steps.
                UInt32 u = i << 24;

                for (int j = 0; j < 8; j++)
                {
                    if (0 != (u & 0x80000000))
                    {
                        // When the top bit falls out, the polynomial is XORed into the shifted
                        // value.
                        u = polynomial ^ (u << 1);
                    }
                    else
                        u <<= 1;
                }

                CrcTable[i] = u & (UInt32)0xFFFFFFFFL;
            }
        }


        /// <summary>
        /// Метод для расчета контрольной суммы
        /// </summary>
        /// <param name="byteArray">Массив байт</param>
        /// <param name="offset">Смещение начала данных</param>
        /// <param name="length">Длина данных</param>
        /// <returns>Контрольная сумма</returns>
        public UInt32 CalkCrc32(byte[] byteArray, int offset, Int32 length)
        {
            // The register starts at all ones and is returned as is, without the final XOR that
            // zlib's CRC-32 applies, so results differ from ZlibCrc32.
            UInt32 crc = 0xFFFFFFFF;
            Int32 i = offset;
            while (length >= 4)
            {
                // The bytes are packed big-endian, but the four steps below take u's low byte
                // first. They therefore feed bytes i+3, i+2, i+1, i, the same as a little-endian
                // 32-bit word fed from its top byte.
                UInt32 u = (UInt32)byteArray[i] << 24 | (UInt32)byteArray[i + 1] << 16 | (UInt32)byteArray[i + 2] << 8 | (UInt32)byteArray[i + 3];

                crc = (crc << 8 ^ CrcTable[0xFF & ((Int32)crc >> 24 ^ (Int32)u)]) & (UInt32)0xFFFFFFFFL;
                crc = (crc << 8 ^ CrcTable[0xFF & ((Int32)crc >> 24 ^ (Int32)(u >> 8))]) & (UInt32)0xFFFFFFFFL;
                crc = (crc << 8 ^ CrcTable[0xFF & ((Int32)crc >> 24 ^ (Int32)(u >> 16))]) & (UInt32)0xFFFFFFFFL;
                crc = (crc << 8 ^ CrcTable[0xFF & ((Int32)crc >> 24 ^ (Int32)(u >> 24))]) & (UInt32)0xFFFFFFFFL;
                i += 4;
                length -= 4;

            }

            // A tail of one to three bytes is padded with zeros to a full word. For a tail b0, b1,
            // u is b0<<24 | b1<<16, and the steps feed 0x00, 0x00, b1, b0.
            if (length > 0)
            {
                UInt32 u = 0;
                for (Int32 pos = 0; pos < length; ++pos)
                {
                    u |= (UInt32)byteArray[i + pos] << 24 - pos * 8;
                }
                if (length == 1)
                    u &= (UInt32)0xFF000000;
                if (length == 2)
                    u &= (UInt32)0xFFFF0000;
                if (length == 3)
                    u &= (UInt32)0xFFFFFF00;
                crc = (crc << 8 ^ CrcTable[0xFF & ((Int32)crc >> 24 ^ (Int32)u)]) & (UInt32)0xFFFFFFFFL;
                crc = (crc << 8 ^ CrcTable[0xFF & ((Int32)crc >> 24 ^ (Int32)(u >> 8))]) & (UInt32)0xFFFFFFFFL;
                crc = (crc << 8 ^ CrcTable[0xFF & ((Int32)crc >> 24 ^ (Int32)(u >> 16))]) & (UInt32)0xFFFFFFFFL;
                crc = (crc << 8 ^ CrcTable[0xFF & ((Int32)crc >> 24 ^ (Int32)(u >> 24))]) & (UInt32)0xFFFFFFFFL;
            }


            return crc;
        }
    }
}
