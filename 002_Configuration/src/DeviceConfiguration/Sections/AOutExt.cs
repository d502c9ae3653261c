/*
 * Holds the analog output list and converts it to and from the section body layout. The layout is
 * a 2-byte count, then one 26-byte record per output parsed by AOutput.FromByteArray, then a block
 * of UTF-8 names, each ended by a null byte. Reading checks the sizes first, then replaces the
 * list and passes each record's 1-based position to the parser. Writing emits the same layout from
 * the list. IdList and HashId are rebuilt from the list on every access.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Collections.Generic;

namespace DeviceConfiguration.Sections
{
    /// <summary>
    /// Класс коллекции аналоговых выходных сигналов
    /// Реализует интерфейс <see cref="IBodySection"/>
    /// </summary>
    public class AOutExt : IBodySection
    {
        /// <summary>
        /// Количество выходных сигналов
        /// </summary>
        public ushort Count { get { return (ushort)AOutputs.Count; } }
        /// <summary>
        /// Список выходных сигналов
        /// </summary>
        public ObservableCollection<AOutput> AOutputs { get; set; } = new ObservableCollection<AOutput>();
        /// <summary>
        /// Версия <see cref="AOutExt"/>
        /// </summary>
        public uint Version { get; set; } = 1;
        /// <summary>
        /// Идентификаторы выходных сигналов
        /// </summary>
        public ushort[] IdList { get { return AOutputs.Select(a => a.Number).ToArray(); } }

        /// <summary>
        /// Хэш set Id
        /// </summary>
        public HashSet<uint> HashId { get { return AOutputs.Select(a => a.SelfId).ToHashSet(); } }

        /// <summary>
        /// Size of the leading count field, which is also where the first output record starts.
        /// </summary>
        private int MinSectionSize = 2;
        /// <summary>
        /// Reading steps by this value while writing steps by the length AOutput.ToByteArray
        /// returns, so both must stay equal.
        /// </summary>
        private int SetAOutputSize = 26;

        /// <summary>
        /// Конструктор коллекции выходных сигналов
        /// </summary>
        /// <param name="address">Адрес устройства</param>
        /// <param name="version">Версия <see cref="AOutExt"/></param>
        public AOutExt(byte address, uint version)
        {
            Version = version;
            // Version 1 sets the same sizes as the initializers, so any other version number also
            // reads and writes with 2 and 26.
            if (Version == 1)
            {
                MinSectionSize = 2;
                SetAOutputSize = 26;
            }
        }

        /// <summary>
        /// Возвращает версию данных раздела
        /// </summary>
        /// <returns>Версия раздела данных</returns>
        public uint GetVersion() { return Version; }

        /// <summary>
        /// Первоначальное заполнение данных выходных сигналов из массива байт
        /// </summary>
        /// <param name="version">Версия раздела данных</param>
        /// <param name="bytes">Массив байт с данными</param>
        /// <param name="offset">Смещение в массиве</param>
        /// <param name="size">Длина массива</param>
        /// <returns>Код ошибки <see cref="CfgResultCode"/></returns>
        public CfgResultCode FromByteArray(uint version, byte[] bytes, int offset, int size)
        {
            // An early return here leaves the current list untouched; size must cover at least the
            // count field and must not run past the end of the buffer.
            if (bytes == null || offset < 0 || size < MinSectionSize || bytes.Length - offset < size)
            {
                return CfgResultCode.INVALID_ARGUMENTS;
            }

            ushort nOutputs = BitConverter.ToUInt16(bytes, offset);
            // The long cast keeps the product from overflowing; for example 3 outputs need 78
            // record bytes, so a size of 80 passes and 79 is rejected.
            if ((long)nOutputs * SetAOutputSize > size - MinSectionSize)
            {
                return CfgResultCode.INVALID_SECTION_SIZE;
            }

            AOutputs.Clear();
            offset += MinSectionSize;
            for (int sw = 0; sw < nOutputs; sw++)
            {
                // The third argument is the 1-based position of the record within the record
                // block.
                var aoutput = AOutput.FromByteArray(bytes, offset, (ushort)(sw + 1));
                AOutputs.Add(aoutput);
                offset += SetAOutputSize;
            }

            // Length of the name block minus its final null. Example: names A and B give a 4-byte
            // block, so size = 2 + 52 + 4 = 58 and len = 58 - 2 - 52 - 1 = 3, and A\0B is decoded.
            int len = size - MinSectionSize - AOutputs.Count * SetAOutputSize - 1;
            // With no outputs the block is a single null, len is 0 and names are skipped.
            if (len > 0)
            {
                string names = Encoding.UTF8.GetString(bytes, offset, len);
                string[] n = names.Split('\0');
                // Names are applied only when the split yields exactly one entry per output;
                // otherwise none are assigned, so one name containing a null byte makes all names
                // be skipped.
                if (n != null && nOutputs == n.Length)
                {
                    for (int i = 0; i < nOutputs; i++)
                    {
                        AOutputs[i].Name = n[i];
                    }
                }
            }

            return CfgResultCode.SUCCESS;
        }

        /// <summary>
        /// Сохранение массива байт из данных выходных сигналов
        /// </summary>
        /// <param name="version">Версия раздела данных</param>
        /// <returns>Массив байт с данными</returns>
        public byte[]
        ToByteArray(uint version)
        {
            // Joining with a null and adding one more ends every name with a null, e.g. A\0B\0,
            // which is the layout FromByteArray expects.
            string names = String.Join("\0", AOutputs.Select(sp => sp.Name)) + "\0";
            byte[] nameBytes = Encoding.UTF8.GetBytes(names);

            byte[] bytes = new byte[MinSectionSize + AOutputs.Count * SetAOutputSize + nameBytes.Length];
            Array.Copy(BitConverter.GetBytes(Count), 0, bytes, 0, 2);
            int offset = MinSectionSize;
            // List order becomes record order, which decides the position each output is given
            // when read back.
            foreach (var aoutput in AOutputs)
            {
                byte[] abytes = aoutput.ToByteArray();
                Array.Copy(abytes, 0, bytes, offset, abytes.Length);
                offset += abytes.Length;
            }

            Array.Copy(nameBytes, 0, bytes, offset, nameBytes.Length);
            return bytes;
        }

        /// <summary>
        /// Обновить все выходы
        /// </summary>
        public void UpdateAOutputs()
        {
            foreach (var s in AOutputs)
            {
                s.Update();
            }
        }

        /// <summary>
        /// Возвращает данные
        /// </summary>
        /// <param name="address">Адрес устройства</param>
        /// <param name="version">версия раздела данных</param>
        /// <returns>Коллеция выходных сигналов</returns>
        public static AOutExt GetDefaultConfig(byte address, uint version = 1)
        {
            AOutExt sw = new AOutExt(address, version);
            for (ushort i = 0; i < 4; i++)
            {
                // SelfId puts the zero-based index in the upper 16 bits over the fixed low part
                // 0x1000 | 8; index 2 gives 0x21008.
                sw.AOutputs.Add(new AOutput
                {
                    Number = (ushort)(i + 1),
                    SelfId = ((i & 0xFFFFu) << 16) | (0x1000) | (8),
                    Id = 0,
                    Name = $"Выход - {i + 1}",
                    ControlSignalLowerLimit = 0,
                    ControlSignalUpperLimit = 1000.0F,
                    OutputCurrentLowerLimit = -20.0F,
                    OutputCurrentUpperLimit = 20.0F
                });
            }

            return sw;
        }

        /// <summary>
        /// Возвращает данные
        /// </summary>
        /// <param name="address">Адрес устройства</param>
        /// <param name="version">Версия раздела данных</param>
        /// <returns>Коллеция выходных сигналов</returns>
        public static AOutExt GetDefaultDINConfig(byte address, uint version = 1) { return new AOutExt(address, version); }
    }
}
