/*
 * Describes a block of TeleElementI entries that share one start address, one read command (03 or
 * 04) and one data type, and serializes the block to and from a compact byte record. The setters
 * for StartAddress, ModbusCommand, CodeDataType and CountTI all end in UpdateAddresses.
 * UpdateAddresses renumbers the entries from StartAddress in steps of CountBytes and raises a
 * change notification for all properties. FromByteArray and ToByteArray share one layout: an
 * 8-byte header, one 4-byte identifier per entry, then each entry's name as null-terminated UTF-8.
 */
using DeviceConfiguration;
using DeviceConfiguration.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;

namespace Configuration.Sections
{
    public class TIElement : Notifier, ICardDataElement
    {
        private bool isNotExpanded = false;
        public bool IsNotExpanded
        {
            get { return isNotExpanded; }
            set
            {
                isNotExpanded = value;
                NotifyPropertyChanged(nameof(IsNotExpanded));
            }
        }

        /// <summary>
        /// Written as byte 0 of the record and read back from it, so a parsed record keeps whatever
        /// type code it carried.
        /// </summary>
        public byte IdentifierTypeElement { get; set; } = (byte)IdentifierTypeElementEnum.TIElement;
        private byte modbusCommand = (byte)ModbusCommandEnum.Read_Holding_Registers;

        private ushort startAddress;
        public ushort StartAddress
        {
            get { return startAddress; }
            set
            {
                startAddress = value;
                UpdateAddresses();
            }
        }

        public byte ModbusCommand
        {
            get { return modbusCommand; }
            set
            {
                modbusCommand = value;
                UpdateAddresses();
            }
        }

        public ushort CountRegisters
        {
            get { return CalculateCountRegisters(); }
        }

        /// <summary>
        /// Derives the register span of the block from CodeDataType and the entry count. Codes up
        /// to UINT8 count one per entry. Codes above UINT8 and below FLOAT32, plus FP16, count two.
        /// Every other code counts four, so 5 entries of a middle-band type give 10. ToByteArray
        /// writes this result at bytes 3–4.
        /// </summary>
        public ushort CalculateCountRegisters()
        {
            ushort count = 0;
            if (CodeDataType <= (byte)DataTypeEnumTI.UINT8)
                count = CountTI;
            else if ((CodeDataType > (byte)DataTypeEnumTI.UINT8 && CodeDataType < (byte)DataTypeEnumTI.FLOAT32) || CodeDataType == (byte)DataTypeEnumTI.FP16)
                count = (ushort)(CountTI * 2);
            else
                count = (ushort)(CountTI * 4);
            return count;
        }
        /// <summary>
        /// The getter is the TeleElements count cast to byte. The setter ignores its value and only
        /// renumbers, which CopyElement relies on to refresh addresses after filling the list.
        /// </summary>
        public byte CountTI
        {
            get { return (byte)TeleElements.Count; }
            set { UpdateAddresses(); }
        }

        public ObservableCollection<TeleElementI> TeleElements { get; set; } =
            new ObservableCollection<TeleElementI>();

        public TIElement()
        {
        }
        /// <summary>
        /// Starts the block with one entry, numbered at StartAddress, which is still 0 here.
        /// </summary>
        public TIElement(uint ID, string name = "")
        {
            TeleElements.Add(new TeleElementI(ID, name));
            UpdateAddresses();
        }
        private byte codeDataType = 0;
        public byte CodeDataType
        {
            get => codeDataType;
            set
            {
                codeDataType = value;
                // Codes 0 and 1 force the encoding code to 0, so a stale encoding does not survive
                // a switch to them.
                if (codeDataType < 2)
                    EncodingCode = 0;
                // Caps the list at the limits coded here: 125 entries for the 8-bit types, 62 for
                // the 16-bit group and 31 for the 32-bit group. Extra entries are removed from the
                // end. Codes not listed here are not trimmed.
                switch (codeDataType)
                {
                    case (byte)DataTypeEnumTI.INT8:
                    case (byte)DataTypeEnumTI.UINT8:
                        if (CountTI > 125)
                            for (int i = TeleElements.Count - 1; i >= 125; i--)
                                TeleElements.RemoveAt(i);
                        break;

                    case (byte)DataTypeEnumTI.FLOAT16:
                    case (byte)DataTypeEnumTI.FP16:
                    case (byte)DataTypeEnumTI.UINT16:
                        if (CountTI > 62)
                            for (int i = TeleElements.Count - 1; i >= 62; i--)
                                TeleElements.RemoveAt(i);
                        break;
                    case (byte)DataTypeEnumTI.UINT32:
                    case (byte)DataTypeEnumTI.FP32:
                    case (byte)DataTypeEnumTI.FLOAT32:
                        if (CountTI > 31)
                            for (int i = TeleElements.Count - 1; i >= 31; i--)
                                TeleElements.RemoveAt(i);
                        break;
                }
                UpdateAddresses();
            }
        }
        /// <summary>
        /// Encoding selection is offered only for data type codes above UINT8.
        /// </summary>
        public bool IsEnableEncodingCode
        {
            get => codeDataType > (byte)DataTypeEnumTI.UINT8;
        }
        public byte EncodingCode { get; set; }
        /// <summary>
        /// Gives entry i the number StartAddress + i × CountBytes. With StartAddress 100 and a
        /// 4-byte type, three entries become 100, 104 and 108. NotifyPropertyChanged(null)
        /// refreshes every bound property, including CountRegisters and CountTI.
        /// </summary>
        public void UpdateAddresses()
        {
            if (TeleElements == null)
                return;
            for (int i = 0; i < TeleElements.Count; i++)
                TeleElements[i].Number = (uint)(i * CountBytes + StartAddress);
            NotifyPropertyChanged(null);
        }
        /// <summary>
        /// Byte width of one entry: 1 for the 8-bit types, 4 for the 32-bit group, and 2 for every
        /// other code, including codes not named here.
        /// </summary>
        public int CountBytes
        {
            get
            {
                switch (CodeDataType)
                {
                    case (byte)DataTypeEnumTI.INT8:
                    case (byte)DataTypeEnumTI.UINT8:
                        return 1;
                    case (byte)DataTypeEnumTI.UINT32:
                    case (byte)DataTypeEnumTI.FP32:
                    case (byte)DataTypeEnumTI.FLOAT32:
                        return 4;
                    default:
                        return 2;
                }
            }
        }

        /// <summary>
        /// Maps the command byte to the display text of the two supported read functions. The
        /// getter rewrites any other command to 03 as a side effect, and the setter falls back to
        /// 03 for unknown text.
        /// </summary>
        public string ModbusCommandStr
        {
            get
            {
                switch (ModbusCommand)
                {
                    case (byte)ModbusCommandEnum.Read_Holding_Registers: return "03 - Read Holding Registers";
                    case (byte)ModbusCommandEnum.Read_Input_Registers: return "04 - Read Input Registers";
                    default:
                        ModbusCommand = (byte)ModbusCommandEnum.Read_Holding_Registers;
                        return "03 - Read Holding Registers";
                }
            }
            set
            {
                switch (value)
                {
                    case "03 - Read Holding Registers":
                        ModbusCommand = (byte)ModbusCommandEnum.Read_Holding_Registers;
                        break;
                    case "04 - Read Input Registers":
                        ModbusCommand = (byte)ModbusCommandEnum.Read_Input_Registers;
                        break;
                    default:
                        ModbusCommand = (byte)ModbusCommandEnum.Read_Holding_Registers;
                        break;
                }
            }
        }
        /// <summary>
        /// XmlSerializer calls this by naming convention, so an empty or null list is left out of
        /// the XML.
        /// </summary>
        public bool ShouldSerializeTeleElements()
        {
            return TeleElements != null && TeleElements.Count > 0;
        }

        /// <summary>
        /// Parses one record starting at bytes[offset] and moves offset to the first byte after it.
        /// Layout: byte 0 type, 1–2 start address, 3–4 register count (skipped, since it is
        /// recomputed), 5 command, 6 entry count, 7 packed data type and encoding, then identifiers
        /// and names. Multi-byte fields use BitConverter's platform byte order.
        /// </summary>
        public CfgResultCode FromByteArray(byte[] bytes, ref int offset, uint version = 1)
        {
            // Clearing first makes the parsed entries replace the current ones instead of being
            // appended to them.
            TeleElements.Clear();
            IdentifierTypeElement = bytes[offset];
            StartAddress = BitConverter.ToUInt16(bytes, offset + 1);
            ModbusCommand = bytes[offset + 5];
            byte countTI = bytes[offset + 6];
            byte TITemplateData = bytes[offset + 7];
            // Bits 0–1 hold the encoding and bits 2–4 the data type, so 0b0000_1101 gives encoding
            // 1 and type 3. EncodingCode is set before CodeDataType because that setter may clear
            // it. The list is empty at this point, so the setter's trimming removes nothing.
            EncodingCode = (byte)(TITemplateData & 0b0000_0011);
            CodeDataType = (byte)((TITemplateData & 0b0001_1100) >> 2);
            for (int i = 0; i < countTI; i++)
            {
                TeleElementI teleElement = new TeleElementI();
                teleElement.SignalIdentifier = BitConverter.ToUInt32(bytes, offset + 8 + (i * 4));
                TeleElements.Add(teleElement);
            }

            int len = 0;

            // Names follow the identifier table back to back. len counts the bytes consumed so
            // far, including each terminator, so names "A" and "BC" advance len to 2 and then 5.
            for (int i = 0; i < countTI; i++)
            {
                int curNameLen = ArrayHelper.CalculateStringLength(bytes, 8 + (countTI * 4) + offset + len);
                string curName = System.Text.Encoding.UTF8.GetString(bytes, 8 + (countTI * 4) + offset + len, curNameLen);
                TeleElements[i].IdentifiersName = curName;
                len += curNameLen + 1;
            }
            offset += 8 + (countTI * 4) + len;
            UpdateAddresses();
            return CfgResultCode.SUCCESS;
        }

        /// <summary>
        /// Builds the record that FromByteArray reads. Names are joined with null separators plus a
        /// final null, so "A" and "BC" take 5 bytes and two entries give 8 + 8 + 5 = 21 bytes. An
        /// empty list gets no name bytes. The total length is cast to ushort.
        /// </summary>
        public byte[] ToByteArray(uint version = 1)
        {
            string connectedStrings = string.Empty;
            if (TeleElements.Count > 0)
                connectedStrings = string.Join("\0", TeleElements.Select(r => r.IdentifiersName)) + '\0';
            byte[] namesBytearr = System.Text.Encoding.UTF8.GetBytes(connectedStrings);
            ushort arrLen = (ushort)(8 + namesBytearr.Length + (CountTI * 4));

            byte[] res = new byte[arrLen];
            res[0] = IdentifierTypeElement;
            Array.Copy(BitConverter.GetBytes(StartAddress), 0, res, 1, 2);
            Array.Copy(BitConverter.GetBytes(CountRegisters), 0, res, 3, 2);
            res[5] = ModbusCommand;
            res[6] = CountTI;
            // Packs the data type into bits 2–4 and the encoding into bits 0–1, the inverse of the
            // unpacking in FromByteArray.
            res[7] = (byte)((CodeDataType << 2) | EncodingCode);
            for (int i = 0; i < CountTI; i++)
                BitConverter.GetBytes(TeleElements[i].SignalIdentifier).CopyTo(res, 8 + (i * 4));
            namesBytearr.CopyTo(res, 8 + (CountTI * 4));
            return res;
        }

        /// <summary>
        /// Makes a copy with new TeleElementI objects that hold the same identifiers and names. The
        /// initializer only renumbers an empty list, so the final CountTI assignment runs
        /// UpdateAddresses once the entries are present. CodeDataType is set before EncodingCode so
        /// that its clearing cannot erase the copied encoding.
        /// </summary>
        public ICardDataElement CopyElement()
        {
            var el = new TIElement()
            {
                IdentifierTypeElement = IdentifierTypeElement,
                StartAddress = StartAddress,
                ModbusCommand = ModbusCommand,
                CodeDataType = CodeDataType,
                EncodingCode = EncodingCode
            };

            foreach (var t in TeleElements)
            {
                TeleElementI teleElement = new TeleElementI(t.SignalIdentifier, t.IdentifiersName);
                el.TeleElements.Add(teleElement);
            }

            el.CountTI = CountTI;
            return el;
        }
    }
}
