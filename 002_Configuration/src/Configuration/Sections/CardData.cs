/*
 * Signal lists of the Modbus server map and their records. A CardDataElement record is 10 bytes:
 * element type u8 (1 TS, 2 TI, 3 TU), Modbus start address u16, Modbus function code u8, data
 * encoding u8 (data type in bits 4-2, byte order in bits 1-0), signal identifier u32, activity u8.
 */
using DeviceConfiguration.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Configuration.Sections
{
    /// <summary>
    /// Serialized as a 6-byte header of three UInt16 counts (TS, TI, TU), then all TS records, then
    /// TI, then TU, each RecordSize bytes. BitConverter uses the host's byte order.
    /// </summary>
    public class CardData
    {
        private const int HeaderSize = 6;

        public ObservableCollection<CardDataElement> TSList { get; set; } = new ObservableCollection<CardDataElement>();
        public ObservableCollection<CardDataElement> TIList { get; set; } = new ObservableCollection<CardDataElement>();
        public ObservableCollection<CardDataElement> TUList { get; set; } = new ObservableCollection<CardDataElement>();

        /// <summary>
        /// True when a TS, TI or TU element already starts at the address.
        /// </summary>
        public bool IsAddressTaken(int address)
        {
            // Only start addresses are compared; overlapping register ranges are not detected.
            return TSList.Concat(TIList).Concat(TUList).Any(r => r.ModbusStartAddress == address);
        }

        /// <summary>
        /// Identifiers of the TS (1), TI (2) or TU (3) list.
        /// </summary>
        public HashSet<uint> GetHashSetByType(int type)
        {
            // Any other type selects an empty collection, so the set is empty.
            var list = type == 1 ? TSList : type == 2 ? TIList : type == 3 ? TUList : new ObservableCollection<CardDataElement>();
            return list.Select(r => r.UniqueSignalIdentifier).ToHashSet();
        }

        public DeviceConfiguration.CfgResultCode FromByteArray(byte[] bytes, int offset, int size)
        {
            // Rejects a null array, a negative offset, a size smaller than the header, or a size
            // running past the end of the array.
            if (bytes == null || offset < 0 || size < HeaderSize || bytes.Length - offset < size)
            {
                return DeviceConfiguration.CfgResultCode.INVALID_ARGUMENTS;
            }
            int countTS = BitConverter.ToUInt16(bytes, offset);
            int countTI = BitConverter.ToUInt16(bytes, offset + 2);
            int countTU = BitConverter.ToUInt16(bytes, offset + 4);
            // Example: counts 2, 1 and 0 need 30 record bytes, so size must be at least 36.
            // Trailing extra bytes are accepted. The lists are cleared only after this check
            // passes.
            if ((long)(countTS + countTI + countTU) * CardDataElement.RecordSize > size - HeaderSize)
            {
                return DeviceConfiguration.CfgResultCode.INVALID_SECTION_SIZE;
            }
            offset += HeaderSize;
            // This tuple order must match the Concat order in ToByteArray.
            foreach (var (list, count) in new[] { (TSList, countTS), (TIList, countTI), (TUList, countTU) })
            {
                list.Clear();
                for (int i = 0; i < count; i++)
                {
                    list.Add(CardDataElement.FromByteArray(bytes, offset));
                    offset += CardDataElement.RecordSize;
                }
            }
            return DeviceConfiguration.CfgResultCode.SUCCESS;
        }

        public byte[] ToByteArray()
        {
            byte[] bytes = new byte[HeaderSize + (TSList.Count + TIList.Count + TUList.Count) * CardDataElement.RecordSize];
            Array.Copy(BitConverter.GetBytes((ushort)TSList.Count), 0, bytes, 0, 2);
            Array.Copy(BitConverter.GetBytes((ushort)TIList.Count), 0, bytes, 2, 2);
            Array.Copy(BitConverter.GetBytes((ushort)TUList.Count), 0, bytes, 4, 2);
            int offset = HeaderSize;
            // Writes the records in the same TS, TI, TU order that FromByteArray reads them.
            foreach (var element in TSList.Concat(TIList).Concat(TUList))
            {
                element.ToByteArray().CopyTo(bytes, offset);
                offset += CardDataElement.RecordSize;
            }
            return bytes;
        }

        public static CardData GetDefaultConfig(uint version = 1)
        {
            return new CardData();
        }
    }

    public class CardDataElement : Notifier
    {
        /// <summary>
        /// Layout by offset: 0 type, 1-2 address, 3 function code, 4 encoding, 5-8 identifier, 9
        /// activity.
        /// </summary>
        public const int RecordSize = 10;

        public byte ElementTypeIdentifier { get; set; }
        public ushort ModbusStartAddress { get; set; }
        public byte ModbusCommandCode { get; set; }
        public byte DataEncodingTypeCode { get; set; }
        public uint UniqueSignalIdentifier { get; set; }
        /// <summary>
        /// New elements start active; FromByteArray overwrites this value with the stored byte.
        /// </summary>
        public byte ActivityIndicator { get; set; } = 1;

        public CardDataElement() { }

        public CardDataElement(uint uniqueSignalIdentifier, byte elementTypeIdentifier)
        {
            UniqueSignalIdentifier = uniqueSignalIdentifier;
            ElementTypeIdentifier = elementTypeIdentifier;
        }

        /// <summary>
        /// Does no bounds checking of its own; CardData.FromByteArray checks the total size before
        /// calling it.
        /// </summary>
        public static CardDataElement FromByteArray(byte[] bytes, int offset)
        {
            return new CardDataElement
            {
                ElementTypeIdentifier = bytes[offset],
                ModbusStartAddress = BitConverter.ToUInt16(bytes, offset + 1),
                ModbusCommandCode = bytes[offset + 3],
                DataEncodingTypeCode = bytes[offset + 4],
                UniqueSignalIdentifier = BitConverter.ToUInt32(bytes, offset + 5),
                ActivityIndicator = bytes[offset + 9],
            };
        }

        public byte[] ToByteArray()
        {
            byte[] bytes = new byte[RecordSize];
            bytes[0] = ElementTypeIdentifier;
            Array.Copy(BitConverter.GetBytes(ModbusStartAddress), 0, bytes, 1, 2);
            bytes[3] = ModbusCommandCode;
            bytes[4] = DataEncodingTypeCode;
            Array.Copy(BitConverter.GetBytes(UniqueSignalIdentifier), 0, bytes, 5, 4);
            bytes[9] = ActivityIndicator;
            return bytes;
        }

        /// <summary>
        /// A new element of the kind (1 TS, 2 TI, 3 TU) with the kind's usual function: read coils,
        /// read holding registers or write a single coil.
        /// </summary>
        public static CardDataElement GetDefaultConfig(byte elementType)
        {
            // Type 1 and any unknown type fall back to Read_Coil_Status.
            byte command;
            switch (elementType)
            {
                case 2: command = (byte)ModbusCommandEnum.Read_Holding_Registers; break;
                case 3: command = (byte)ModbusCommandEnum.Write_Single_COIL; break;
                default: command = (byte)ModbusCommandEnum.Read_Coil_Status; break;
            }
            // The signal identifier starts at 0, and the start address and encoding stay 0.
            return new CardDataElement(0, elementType) { ModbusCommandCode = command };
        }
    }
}
