/*
 * Holds the discrete output list: a 2-byte count, one 11-byte DOutput record per output (its
 * Number is its 1-based position), then the UTF-8 names, each ended by a null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

namespace DeviceConfiguration.Sections
{
    /// <summary>
    /// Класс коллекции дискретных выходных сигналов
    /// </summary>
    public class DOutExt : IBodySection
    {
        public ushort Count { get { return (ushort)DOutputs.Count; } }

        public ObservableCollection<DOutput> DOutputs { get; set; } = new ObservableCollection<DOutput>();

        /// <summary>
        /// A set of output SelfIds, rebuilt on each read; outputs with the same SelfId give one
        /// entry.
        /// </summary>
        public HashSet<uint> HashId { get { return DOutputs.Select(a => a.SelfId).ToHashSet(); } }

        public uint Version { get; set; } = 1;

        private int MinSectionSize = 2;
        private int SetDOutputSize = 11;

        public DOutExt(byte address, uint version)
        {
            Version = version;
        }

        public uint GetVersion() { return Version; }

        public CfgResultCode FromByteArray(uint version, byte[] bytes, int offset, int size)
        {
            // Rejects input where the count does not fit or the section runs past the array,
            // returning before DOutputs is cleared so the current outputs remain.
            if (bytes == null || offset < 0 || size < MinSectionSize || bytes.Length - offset < size)
            {
                return CfgResultCode.INVALID_ARGUMENTS;
            }

            ushort count = BitConverter.ToUInt16(bytes, offset);
            // All count records must fit after the 2-byte count; otherwise the section is refused
            // and the list is left unchanged.
            if ((long)count * SetDOutputSize > size - MinSectionSize)
            {
                return CfgResultCode.INVALID_SECTION_SIZE;
            }

            DOutputs.Clear();
            offset += MinSectionSize;
            for (int i = 0; i < count; i++)
            {
                // DOutput.FromByteArray receives the 1-based position i + 1, so the first record
                // gets 1 whatever the stored bytes hold.
                DOutputs.Add(DOutput.FromByteArray(bytes, offset, (uint)(i + 1)));
                offset += SetDOutputSize;
            }

            // For outputs named "X" and "Y", size = 2 + 22 + 4 = 28 and len = 28 - 2 - 22 - 1 = 3,
            // so "X\0Y" splits into two names. The final null is left out so that it adds no empty
            // entry.
            int len = size - MinSectionSize - DOutputs.Count * SetDOutputSize - 1;
            if (len > 0)
            {
                string[] n = Encoding.UTF8.GetString(bytes, offset, len).Split('\0');
                // If the name count differs from the record count, no name is assigned and each
                // output keeps the name it was created with.
                if (count == n.Length)
                {
                    for (int i = 0; i < count; i++)
                    {
                        DOutputs[i].Name = n[i];
                    }
                }
            }
            return CfgResultCode.SUCCESS;
        }

        public byte[] ToByteArray(uint version)
        {
            // Builds the name block first so the array can be sized at once. With no outputs it is
            // one null, making a 3-byte section.
            byte[] nameBytes = Encoding.UTF8.GetBytes(String.Join("\0", DOutputs.Select(sp => sp.Name)) + "\0");
            byte[] bytes = new byte[MinSectionSize + DOutputs.Count * SetDOutputSize + nameBytes.Length];
            Array.Copy(BitConverter.GetBytes(Count), 0, bytes, 0, 2);
            int offset = MinSectionSize;
            foreach (var output in DOutputs)
            {
                // Each record is copied at the running offset, which moves by that record's own
                // length.
                byte[] record = output.ToByteArray();
                Array.Copy(record, 0, bytes, offset, record.Length);
                offset += record.Length;
            }
            Array.Copy(nameBytes, 0, bytes, offset, nameBytes.Length);
            return bytes;
        }

        /// <summary>
        /// Has each output refresh its bound properties.
        /// </summary>
        public void UpdateDOutputs()
        {
            foreach (var s in DOutputs)
            {
                s.Update();
            }
        }

        /// <summary>
        /// Nine outputs, as DevInfoExt.CountDO; SelfId = index << 16 | 0x1000 | 2 (ZZ 2 = DO).
        /// </summary>
        public static DOutExt GetDefaultConfig(byte address, uint version = 1)
        {
            DOutExt sw = new DOutExt(address, version);
            for (uint i = 0; i < 9; i++)
            {
                // For i = 2 this gives Number 3, SelfId 0x00021002 and the name "Выход - 3".
                sw.DOutputs.Add(new DOutput { Number = i + 1, SelfId = (i << 16) | 0x1000 | 2, Name = $"Выход - {i + 1}" });
            }
            return sw;
        }

        /// <summary>
        /// Starts with no outputs.
        /// </summary>
        public static DOutExt GetDefaultDINConfig(byte address, uint version = 1) { return new DOutExt(address, version); }
    }
}
