/*
 * Holds the TU inputs of the DIN base: a 2-byte count, one 7-byte TInput record each, then the
 * UTF-8 names, each ended by a null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DeviceConfiguration.Sections
{
    /// <summary>
    /// Reading and writing ignore the version, so every version uses the same layout.
    /// </summary>
    public class TInpExt : IBodySection
    {
        public UInt16 Count { get { return (UInt16)TInputs.Count; } }

        public List<TInput> TInputs { get; set; } = new List<TInput>();

        public UInt32 Version { get; set; } = 1;

        private int MinSectionSize = 2;
        /// <summary>
        /// Each TInput record is 7 bytes: Number at 0–1, Id at 2–5 and IsUsed at 6.
        /// </summary>
        private int SetTInputSize = 7;

        /// <summary>
        /// The address is not used; only the version is kept.
        /// </summary>
        public TInpExt(byte address, uint version)
        {
            Version = version;
        }

        public uint GetVersion() { return Version; }

        public CfgResultCode FromByteArray(uint version, byte[] bytes, int offset, int size)
        {
            if (bytes == null || offset < 0 || size < MinSectionSize || bytes.Length - offset < size)
            {
                return CfgResultCode.INVALID_ARGUMENTS;
            }

            UInt16 count = BitConverter.ToUInt16(bytes, offset);
            // Checks that the records fit after the count. Count 3 with size 22 leaves 20 bytes,
            // but 3×7 = 21 are needed, so the body is rejected.
            if ((long)count * SetTInputSize > size - MinSectionSize)
            {
                return CfgResultCode.INVALID_SECTION_SIZE;
            }

            // The list is cleared only after both checks pass, so a rejected body leaves the
            // previous inputs in place.
            TInputs.Clear();
            offset += MinSectionSize;
            for (int i = 0; i < count; i++)
            {
                TInputs.Add(TInput.FromByteArray(bytes, offset));
                offset += SetTInputSize;
            }

            // The −1 drops the last null of the name block so Split gives no empty entry at the
            // end. For the names "A" and "B" the block is "A\0B\0" (4 bytes); len is 3 and "A\0B"
            // splits into 2. With no name block, len is −1 and the names stay empty.
            int len = size - MinSectionSize - TInputs.Count * SetTInputSize - 1;
            if (len > 0)
            {
                string[] n = Encoding.UTF8.GetString(bytes, offset, len).Split('\0');
                // If the number of names does not match count, no name is assigned at all, rather
                // than only some of them.
                if (count == n.Length)
                {
                    for (int i = 0; i < count; i++)
                    {
                        TInputs[i].Name = n[i];
                    }
                }
            }
            return CfgResultCode.SUCCESS;
        }

        public byte[] ToByteArray(uint version)
        {
            // Each name is followed by a null. An empty list still writes a single "\0", so an
            // empty section is 3 bytes long.
            byte[] nameBytes = Encoding.UTF8.GetBytes(String.Join("\0", TInputs.Select(sp => sp.Name)) + "\0");
            byte[] bytes = new byte[MinSectionSize + TInputs.Count * SetTInputSize + nameBytes.Length];
            Array.Copy(BitConverter.GetBytes(Count), 0, bytes, 0, 2);
            int offset = MinSectionSize;
            foreach (var input in TInputs)
            {
                byte[] record = input.ToByteArray();
                Array.Copy(record, 0, bytes, offset, record.Length);
                // Moves on by the record's own length, which is 7.
                offset += record.Length;
            }
            Array.Copy(nameBytes, 0, bytes, offset, nameBytes.Length);
            return bytes;
        }

        /// <summary>
        /// The 128 TU commands of the base (BaseTUCount in the program); Id = index << 16 | 1299
        /// (YY 5, ZZ 0x13 = TU), the suffix the program looks the base commands up by.
        /// </summary>
        public static TInpExt GetDefaultConfig(byte address, uint version = 1)
        {
            TInpExt sw = new TInpExt(address, version);
            for (UInt16 i = 0; i < 128; i++)
            {
                // Number runs 1..128. The index goes into the upper 16 bits of Id: i = 0 gives
                // 1299, and i = 1 gives 65536 | 1299 = 66835.
                sw.TInputs.Add(new TInput { Number = (UInt16)(i + 1), Id = ((UInt32)i << 16) | 1299, Name = $"ТУ - {i + 1}" });
            }
            return sw;
        }
    }
}
