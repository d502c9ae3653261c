/*
 * Holds the discrete input list in the shape of AInpExt: a 2-byte count, one 12-byte DInput
 * record per input, then the UTF-8 names, each ended by a null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

namespace DeviceConfiguration.Sections
{
    /// <summary>
    /// Класс коллекции дискретных входных сигналов
    /// </summary>
    public class DInpExt : IBodySection
    {
        public UInt16 Count { get { return (UInt16)DInputs.Count; } }

        public ObservableCollection<DInput> DInputs { get; set; } = new ObservableCollection<DInput>();

        /// <summary>
        /// Built anew from the current list on every read, so inputs that share an Id count once.
        /// </summary>
        public HashSet<uint> HashId { get { return DInputs.Select(a => a.Id).ToHashSet(); } }

        public UInt32 Version { get; set; } = 1;

        private int MinSectionSize = 2;
        private int SetDInputSize = 12;

        public DInpExt(byte address, uint version)
        {
            Version = version;
        }

        public uint GetVersion() { return Version; }

        public CfgResultCode FromByteArray(uint version, byte[] bytes, int offset, int size)
        {
            // The section must hold at least the count and lie wholly inside bytes. These failures
            // return before DInputs is touched, so the old list stays.
            if (bytes == null || offset < 0 || size < MinSectionSize || bytes.Length - offset < size)
            {
                return CfgResultCode.INVALID_ARGUMENTS;
            }

            UInt16 count = BitConverter.ToUInt16(bytes, offset);
            // Every record must fit after the count. Because size already lies inside bytes, the
            // loop below cannot run past the array, and on failure the list is again left as it
            // was.
            if ((long)count * SetDInputSize > size - MinSectionSize)
            {
                return CfgResultCode.INVALID_SECTION_SIZE;
            }

            DInputs.Clear();
            offset += MinSectionSize;
            for (int i = 0; i < count; i++)
            {
                DInputs.Add(DInput.FromByteArray(bytes, offset));
                offset += SetDInputSize;
            }

            // This is the name block length without its final null. Two inputs named "A" and "B"
            // give size 2 + 24 + 4 = 30 and len 3, so "A\0B" splits into two names.
            int len = size - MinSectionSize - DInputs.Count * SetDInputSize - 1;
            if (len > 0)
            {
                string[] n = Encoding.UTF8.GetString(bytes, offset, len).Split('\0');
                // Names are taken only when their number matches the count; otherwise the inputs
                // keep their empty default names. With no inputs len is 0 and this step is
                // skipped.
                if (count == n.Length)
                {
                    for (int i = 0; i < count; i++)
                    {
                        DInputs[i].Name = n[i];
                    }
                }
            }
            return CfgResultCode.SUCCESS;
        }

        public byte[] ToByteArray(uint version)
        {
            // Names are joined by nulls and end with one more null. With no inputs this is a
            // single null byte, giving a 3-byte section.
            byte[] nameBytes = Encoding.UTF8.GetBytes(String.Join("\0", DInputs.Select(sp => sp.Name)) + "\0");
            byte[] bytes = new byte[MinSectionSize + DInputs.Count * SetDInputSize + nameBytes.Length];
            // The count field is Count, the list size cast to 16 bits.
            Array.Copy(BitConverter.GetBytes(Count), 0, bytes, 0, 2);
            int offset = MinSectionSize;
            foreach (var input in DInputs)
            {
                byte[] record = input.ToByteArray();
                Array.Copy(record, 0, bytes, offset, record.Length);
                offset += record.Length;
            }
            Array.Copy(nameBytes, 0, bytes, offset, nameBytes.Length);
            return bytes;
        }

        /// <summary>
        /// Asks each input to refresh all of its bound properties.
        /// </summary>
        public void UpdateDInputs()
        {
            foreach (var s in DInputs)
            {
                s.UpdateDInp();
            }
        }

        /// <summary>
        /// Ten inputs, as DevInfoExt.CountDI; Id = index << 16 | 0x1000 | 1 (ZZ 1 = DI).
        /// </summary>
        public static DInpExt GetDefaultConfig(byte address, uint version = 1)
        {
            DInpExt sw = new DInpExt(address, version);
            // For i = 2 this gives Number 3, Id 0x00021001 and the name "Вход - 3".
            for (UInt16 i = 0; i < 10; i++)
            {
                sw.DInputs.Add(new DInput { Number = (UInt16)(i + 1), Id = ((UInt32)i << 16) | 0x1000 | 1, Name = $"Вход - {i + 1}" });
            }
            return sw;
        }

        /// <summary>
        /// Starts with an empty input list.
        /// </summary>
        public static DInpExt GetDefaultDINConfig(byte address, uint version = 1) { return new DInpExt(address, version); }
    }
}
