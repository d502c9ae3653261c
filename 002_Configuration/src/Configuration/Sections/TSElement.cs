/*
 * Describes a block of TeleElementSignal entries read by one Modbus function, and serializes the
 * block as a byte record. Entries are read either as single coils/inputs (01, 02) or as individual
 * bits packed into registers (03, 04). Changing StartAddress, ModbusCommand, NumberBit or CountTS
 * runs UpdateAddresses, which rewrites each entry's addressing fields for the current mode and
 * notifies all bindings. CalculateCountRegisters reads the per-entry register addresses that
 * UpdateAddresses leaves behind. The record is a 9-byte header, then 4-byte identifiers, then
 * null-terminated UTF-8 names.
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
    public class TSElement : Notifier, ICardDataElement
    {
        private ushort startAddress = 0;
        public ushort StartAddress
        {
            get { return startAddress; }
            set
            {
                // Skipping equal values avoids a renumber and notification when the same address
                // is assigned again.
                if (startAddress != value)
                {
                    startAddress = value;
                    UpdateAddresses();
                }
            }
        }
        public byte IdentifierTypeElement { get; set; } = (byte)IdentifierTypeElementEnum.TSElement;
        private byte modbusCommand = (byte)ModbusCommandEnum.Read_Coil_Status;
        public byte ModbusCommand
        {
            get { return modbusCommand; }
            set
            {
                modbusCommand = value;
                UpdateAddresses();
                // Whether a bit can be chosen depends on the command, so that binding is refreshed
                // too.
                NotifyPropertyChanged(nameof(IsAvalibleNumBit));

            }
        }
        public ushort CountRegisters
        {
            get { return CalculateCountRegisters(); }
        }

        /// <summary>
        /// For commands up to Read_Input_Status, one register is counted per entry. Otherwise it
        /// counts the changes of startAddress while walking the list. UpdateAddresses keeps those
        /// addresses non-decreasing, so the count is the number of registers spanned: 4 entries
        /// starting at bit 14 occupy S, S, S+1, S+1 and give 2. The -1 seed never equals a stored
        /// address, so the first entry is counted.
        /// </summary>
        public ushort CalculateCountRegisters()
        {
            ushort count = 0;
            if (ModbusCommand <= (byte)ModbusCommandEnum.Read_Input_Status)
                count = CountTS;
            else
            {
                int lastGroup = -1;
                foreach (var el in TeleElements)
                {
                    if (lastGroup != el.startAddress)
                    {
                        count++;
                        lastGroup = el.startAddress;
                    }
                }
            }
            return count;
        }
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
        /// The setter ignores its value and only renumbers; CopyElement relies on this.
        /// </summary>
        public ushort CountTS
        {
            get { return (ushort)TeleElements.Count; }
            set { UpdateAddresses(); }
        }

        public ObservableCollection<TeleElementSignal> TeleElements { get; set; } =
            new ObservableCollection<TeleElementSignal>();

        public TSElement()
        {
        }

        /// <summary>
        /// Starts the block with one entry, numbered from StartAddress, which is still 0 here.
        /// </summary>
        public TSElement(uint ID, string name = "")
        {
            TeleElements.Add(new TeleElementSignal(ID, name));
            UpdateAddresses();
        }

        public bool IsAvalibleNumBit
        {
            get => ModbusCommand > (byte)ModbusCommandEnum.Read_Input_Status;
        }
        public byte numberBit = 0;
        /// <summary>
        /// Below Read_Holding_Registers the first bit is forced to 0. Otherwise values above 15 are
        /// clamped to 15, the last bit of a 16-bit register.
        /// </summary>
        public byte NumberBit
        {
            get => numberBit;
            set
            {
                if (ModbusCommand < (byte)ModbusCommandEnum.Read_Holding_Registers)
                    numberBit = 0;
                else
                {
                    if (value < 16)
                        numberBit = value;
                    else
                        numberBit = 15;
                }
                UpdateAddresses();
            }
        }

        /// <summary>
        /// Rewrites each entry's addressing for the current command, then notifies all properties.
        /// </summary>
        public void UpdateAddresses()
        {
            if (TeleElements == null)
                return;
            // Coil and input mode: entry i gets Number StartAddress + i and plain formatting, and
            // the stored first bit is reset to 0.
            if (ModbusCommand < (byte)ModbusCommandEnum.Read_Holding_Registers)
            {
                numberBit = 0;
                for (int i = 0; i < TeleElements.Count; i++)
                {
                    TeleElements[i].anotherFormat = false;
                    TeleElements[i].Number = (uint)(i + StartAddress);
                }
            }
            else
            {
                // Register mode: entries take successive bits, starting at NumberBit in register
                // StartAddress and moving to the next register after bit 15. Number becomes the
                // list index. With StartAddress 10 and NumberBit 14, three entries get
                // register/bit 10/14, 10/15 and 11/0.
                byte bitN = NumberBit;
                ushort startAddr = StartAddress;
                for (int i = 0; i < TeleElements.Count; i++)
                {
                    TeleElements[i].anotherFormat = true;
                    TeleElements[i].startAddress = startAddr;
                    TeleElements[i].offsetBit = bitN;
                    if (bitN == 15)
                    {
                        bitN = 0;
                        startAddr++;
                    }
                    else
                        bitN++;
                    TeleElements[i].Number = (uint)i;
                }
            }
            NotifyPropertyChanged(null);
        }

        private uint SetNewAddress(int offset)
        {
            return (uint)(0x101 + ((StartAddress + offset) << 16));
        }

        /// <summary>
        /// The getter rewrites an unknown command to 01 as a side effect, and the setter also maps
        /// unknown text to 01.
        /// </summary>
        public string ModbusCommandStr
        {
            get
            {
                switch (ModbusCommand)
                {
                    case (byte)ModbusCommandEnum.Read_Coil_Status: return "01 - Read Coil Status";
                    case (byte)ModbusCommandEnum.Read_Input_Status: return "02 - Read Input Status";
                    case (byte)ModbusCommandEnum.Read_Holding_Registers: return "03 - Read Holding Registers";
                    case (byte)ModbusCommandEnum.Read_Input_Registers: return "04 - Read Input Registers";
                    default:
                        ModbusCommand = (byte)ModbusCommandEnum.Read_Coil_Status;
                        return "01 - Read Coil Status";
                }
            }
            set
            {
                switch (value)
                {
                    case "01 - Read Coil Status":
                        ModbusCommand = (byte)ModbusCommandEnum.Read_Coil_Status;
                        break;
                    case "02 - Read Input Status":
                        ModbusCommand = (byte)ModbusCommandEnum.Read_Input_Status;
                        break;
                    case "03 - Read Holding Registers":
                        ModbusCommand = (byte)ModbusCommandEnum.Read_Holding_Registers;
                        break;
                    case "04 - Read Input Registers":
                        ModbusCommand = (byte)ModbusCommandEnum.Read_Input_Registers;
                        break;
                    default:
                        ModbusCommand = (byte)ModbusCommandEnum.Read_Coil_Status;
                        break;
                }
            }
        }

        /// <summary>
        /// XmlSerializer naming-convention hook, so an empty or null list is omitted from the XML.
        /// </summary>
        public bool ShouldSerializeTeleElements()
        {
            return TeleElements != null && TeleElements.Count > 0;
        }

        /// <summary>
        /// Parses one record at bytes[offset] and advances offset past it. Layout: byte 0 type, 1–2
        /// start address, 3–4 register count (not read back), 5 command, 6–7 entry count, 8 first
        /// bit, then 4-byte identifiers from byte 9, then the names. Entries are appended to the
        /// current list.
        /// </summary>
        public CfgResultCode FromByteArray(byte[] bytes, ref int offset, uint version = 1)
        {
            IdentifierTypeElement = bytes[offset];
            StartAddress = BitConverter.ToUInt16(bytes, offset + 1);
            ModbusCommand = bytes[offset + 5];
            ushort countTS = BitConverter.ToUInt16(bytes, offset + 6);
            // ModbusCommand is assigned before NumberBit because the NumberBit setter zeroes or
            // clamps the bit according to the command already in place.
            NumberBit = bytes[offset + 8];

            for (int i = 0; i < countTS; i++)
            {
                TeleElementSignal teleElement = new TeleElementSignal();
                teleElement.SignalIdentifier = BitConverter.ToUInt32(bytes, offset + 9 + (i * 4));
                TeleElements.Add(teleElement);
            }

            int len = 0;

            // Each name is read up to its terminator. len adds one extra byte to skip that
            // terminator, keeping the start of the next name in step.
            for (int i = 0; i < countTS; i++)
            {
                int curNameLen = ArrayHelper.CalculateStringLength(bytes, 9 + (countTS * 4) + offset + len);
                string curName = System.Text.Encoding.UTF8.GetString(bytes, 9 + (countTS * 4) + offset + len, curNameLen);
                TeleElements[i].IdentifiersName = curName;
                len += curNameLen + 1;
            }
            offset += 9 + (countTS * 4) + len;
            UpdateAddresses();
            return CfgResultCode.SUCCESS;
        }

        /// <summary>
        /// Produces the layout that FromByteArray reads; two entries named "A" and "BC" give 9 + 8
        /// + 5 = 22 bytes. Bytes 3–4 carry CountRegisters, which reflects the addressing set by the
        /// last UpdateAddresses.
        /// </summary>
        public byte[] ToByteArray(uint version = 1)
        {
            string connectedStrings = string.Empty;
            if (TeleElements.Count > 0)
                connectedStrings = string.Join("\0", TeleElements.Select(r => r.IdentifiersName)) + '\0';
            byte[] namesBytearr = System.Text.Encoding.UTF8.GetBytes(connectedStrings);
            ushort arrLen = (ushort)(9 + namesBytearr.Length + (CountTS * 4));

            byte[] res = new byte[arrLen];

            res[0] = IdentifierTypeElement;
            Array.Copy(BitConverter.GetBytes(StartAddress), 0, res, 1, 2);
            Array.Copy(BitConverter.GetBytes(CountRegisters), 0, res, 3, 2);
            res[5] = ModbusCommand;
            Array.Copy(BitConverter.GetBytes(CountTS), 0, res, 6, 2);
            res[8] = NumberBit;
            for (int i = 0; i < CountTS; i++)
                BitConverter.GetBytes(TeleElements[i].SignalIdentifier).CopyTo(res, 9 + (i * 4));

            namesBytearr.CopyTo(res, 9 + (CountTS * 4));
            return res;
        }


        /// <summary>
        /// Copies the block with new entry objects. ModbusCommand is set before NumberBit so the
        /// copied bit survives the setter's command check. The closing CountTS assignment renumbers
        /// the copied entries.
        /// </summary>
        public ICardDataElement CopyElement()
        {
            var el = new TSElement()
            {
                IdentifierTypeElement = IdentifierTypeElement,
                StartAddress = StartAddress,
                ModbusCommand = ModbusCommand,
                NumberBit = NumberBit
            };
            foreach (var t in TeleElements)
            {
                TeleElementSignal teleElement = new TeleElementSignal(t.SignalIdentifier, t.IdentifiersName);
                el.TeleElements.Add(teleElement);
            }

            el.CountTS = CountTS;
            return el;
        }
    }
}
