/*
 * Holds the analog input list and converts it to and from the section body in the same shape as
 * the output list. The body is a 2-byte count, one 12-byte AInput record per input, then a block
 * of UTF-8 names each ended by a null. Unlike the outputs, each input's Number is read from its
 * record rather than taken from its position. HashId collects the Id values, so equal Ids collapse
 * into one entry.
 */
using DeviceConfiguration.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
namespace DeviceConfiguration.Sections
{
    /// <summary>
    /// Класс коллекции аналоговых входных сигналов
    /// Реализует интерфейс <see cref="IBodySection"/>
    /// </summary>
    public class AInpExt : IBodySection
	{
		/// <summary>
		/// Количество аналоговых входных сигналов
		/// </summary>
		public UInt16 Count { get { return (UInt16)AInputs.Count; } }

		/// <summary>
		/// Список аналоговых входных сигналов
		/// </summary>
		public ObservableCollection<AInput> AInputs { get; set; } = new ObservableCollection<AInput>();

		/// <summary>
		/// Версия <see cref="AInpExt"/>
		/// </summary>
		public UInt32 Version { get; set; } = 1;

		private int MinSectionSize = 2;
		/// <summary>
		/// Reading steps by this size while writing steps by the length AInput.ToByteArray returns,
		/// so both must stay 12.
		/// </summary>
		private int SetAInputSize = 12;


		/// <summary>
		/// Идентификаторы аналоговых входных сигналов
		/// </summary>
		public UInt16[] IdList { get { return AInputs.Select(a => a.Number).ToArray(); } }

		/// <summary>
		/// Хэш set Id
		/// </summary>
		public HashSet<uint> HashId { get { return AInputs.Select(a => a.Id).ToHashSet(); } }

		/// <summary>
		/// Конструктор коллекции аналоговых входных сигналов
		/// </summary>
		/// <param name="address">Адрес устройства</param>
		/// <param name="version">Версия <see cref="AInpExt"/></param>
		public AInpExt(byte address, uint version)
		{
			Version = version;
			if (Version ==  1)
			{
				MinSectionSize = 2;
				SetAInputSize = 12;
			}
		}

		/// <summary>
		/// Возвращает версию данных раздела
		/// </summary>
		/// <returns>Версия раздела данных</returns>
		public uint GetVersion() { return Version; }

		/// <summary>
		/// Первоначальное заполнение параметрами аналоговых входных сигналов из массива байт
		/// </summary>
		/// <param name="version">Версия раздела данных</param>
		/// <param name="bytes">Массив байт с данными</param>
		/// <param name="offset">Смещение в временном массиве</param>
		/// <param name="size">Длина временного массива</param>
		/// <returns>Код ошибки <see cref="CfgResultCode"/></returns>
		public CfgResultCode FromByteArray(uint version, byte[] bytes, int offset, int size)
		{
			if (bytes == null || offset < 0 || size < MinSectionSize || bytes.Length - offset < size)
			{
				return CfgResultCode.INVALID_ARGUMENTS;
			}

			UInt16 COUNT_AINPUTS = BitConverter.ToUInt16(bytes, offset);
			// For example, 6 inputs need 72 record bytes, so size must be at least 74.
			if ((long)COUNT_AINPUTS * SetAInputSize > size - MinSectionSize)
			{
				return CfgResultCode.INVALID_SECTION_SIZE;
			}

			// The list is cleared only after the checks pass, so a rejected buffer keeps the old
			// inputs.
			AInputs.Clear();
			offset += MinSectionSize;
			for (int sw = 0; sw < COUNT_AINPUTS; sw++)
			{
				var ainput = AInput.FromByteArray(bytes, offset);
				AInputs.Add(ainput);
				offset += SetAInputSize;
			}

			// Name block length without its final null. Example: names X and YZ give X\0YZ\0, so
			// size = 2 + 24 + 5 = 31 and len = 31 - 2 - 24 - 1 = 4, which decodes X\0YZ into two
			// names.
			int len = size - MinSectionSize - AInputs.Count * SetAInputSize - 1;
			if (len > 0)
			{
				string names = Encoding.UTF8.GetString(bytes, offset, len);
				string[] n = names.Split('\0');
				// A split count other than the input count leaves all names unassigned.
				if (n is not null && COUNT_AINPUTS == n.Length)
				{
					for (int i = 0; i < COUNT_AINPUTS; i++)
					{
						AInputs[i].Name = n[i];
					}
				}
			}
			return CfgResultCode.SUCCESS;
		}

		/// <summary>
		/// Сохранение массива байт из параметров аналоговых входных сигналов
		/// </summary>
		/// <param name="version">Версия раздела данных</param>
		/// <returns>Массив байт с данными</returns>
		public byte[]
			ToByteArray(uint version)
		{
			// Ends every name with a null, which is the layout FromByteArray expects.
			string names = String.Join("\0", AInputs.Select(sp => sp.Name)) + "\0";
			byte[] nameBytes = Encoding.UTF8.GetBytes(names);

			byte[] bytes = new byte[MinSectionSize + AInputs.Count * SetAInputSize + nameBytes.Length];
			Array.Copy(BitConverter.GetBytes(Count), 0, bytes, 0, 2);
			// Records start right after the 2-byte count, at the same place as MinSectionSize.
			int offset = 2;
			foreach (var sw in AInputs)
			{
				byte[] ainput = sw.ToByteArray();
				Array.Copy(ainput, 0, bytes, offset, ainput.Length);
				offset += ainput.Length;
			}

			Array.Copy(nameBytes, 0, bytes, offset, nameBytes.Length);
			return bytes;
		}

        /// <summary>
        /// Despite its name, this asks every input to refresh all its bindings.
        /// </summary>
        public void UpdateAOutputs()
        {
            foreach (var s in AInputs)
            {
                s.Update();
            }
        }

        public static AInpExt GetDefaultConfig(byte address, uint version = 1)
        {
            AInpExt sw = new AInpExt(address, version);
            for (UInt16 i = 0; i < 6; i++)
            {
                // Id puts the zero-based index in the upper 16 bits over the fixed low part 0x1000
                // | 7; index 5 gives 0x51007.
                sw.AInputs.Add(new AInput { Number = (UInt16)(i + 1), Id = ((UInt32)(i & 0xFFFF) << 16) | (0x1000) | (7), Name = $"Вход - {i + 1}" });
            }

            return sw;
        }

        public static AInpExt GetDefaultDINConfig(byte address, uint version = 1) { return new AInpExt(address, version); }
    }
}
