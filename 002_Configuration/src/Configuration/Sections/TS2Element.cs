/*
 * A two-position TS (double point): two addresses, each read with its own Modbus command and bit,
 * one signal identifier. As for a TS signal, an address read by coil/input commands (1, 2) shows
 * as its number, one read from a register as "register.bit". Record: type u8 (4),
 * StartAddress0 u16, StartAddress1 u16, ModbusCommand0 u8,
 * ModbusCommand1 u8, NumBit0 u8, NumBit1 u8, SignalIdentifiers u32, then the name ended by a null.
 */
using DeviceConfiguration.Utils;
using System;

namespace Configuration.Sections
{
    public class TS2Element : Notifier, ICardDataElement
    {
        /// <summary>
        /// Bytes before the name are the type (1), two addresses (2 each), two commands and two bit
        /// numbers (1 each) and the identifier (4), which adds up to 13.
        /// </summary>
        private const int HeaderLength = 13;

        /// <summary>
        /// Starts as the TS2 type code. FromByteArray replaces it with whatever type byte the
        /// record holds, and ToByteArray writes that byte back unchanged.
        /// </summary>
        public byte IdentifierTypeElement { get; set; } = (byte)IdentifierTypeElementEnum.TS2Element;

        public ushort StartAddress0 { get; set; }
        public ushort StartAddress1 { get; set; }
        public byte ModbusCommand0 { get; set; } = (byte)ModbusCommandEnum.Read_Coil_Status;
        public byte ModbusCommand1 { get; set; } = (byte)ModbusCommandEnum.Read_Coil_Status;
        public byte NumBit0 { get; set; }
        public byte NumBit1 { get; set; }

        /// <summary>
        /// Commands 1 and 2 give the bare address; higher commands add the bit. For example,
        /// StartAddress0 100 and NumBit0 3 show as "100.3" under command 3 and as "100" under
        /// command 1.
        /// </summary>
        public string Address0 => ModbusCommand0 > 2 ? $"{StartAddress0}.{NumBit0}" : StartAddress0.ToString();
        public string Address1 => ModbusCommand1 > 2 ? $"{StartAddress1}.{NumBit1}" : StartAddress1.ToString();

        public uint SignalIdentifiers { get; set; }

        public string IdentifiersNames { get; set; } = "TS2Element";

        public TS2Element()
        {
        }

        public TS2Element(uint id)
        {
            SignalIdentifiers = id;
        }

        /// <summary>
        /// Notifies with a null property name, which data binding takes as a change to every
        /// property, so views reread all fields after they were set together.
        /// </summary>
        public void UpdateData()
        {
            NotifyPropertyChanged(null);
        }

        /// <summary>
        /// Reads one record at offset and moves offset, passed by ref, to the start of the next
        /// record, so a caller can read elements back to back. The version is not consulted, and
        /// the result is always SUCCESS.
        /// </summary>
        public CfgResultCode FromByteArray(byte[] bytes, ref int offset, uint version = 1)
        {
            IdentifierTypeElement = bytes[offset];
            StartAddress0 = BitConverter.ToUInt16(bytes, offset + 1);
            StartAddress1 = BitConverter.ToUInt16(bytes, offset + 3);
            ModbusCommand0 = bytes[offset + 5];
            ModbusCommand1 = bytes[offset + 6];
            NumBit0 = bytes[offset + 7];
            NumBit1 = bytes[offset + 8];
            // Multi-byte fields are read in BitConverter's machine byte order, the same order
            // ToByteArray writes them in.
            SignalIdentifiers = BitConverter.ToUInt32(bytes, offset + 9);
            int len = ArrayHelper.CalculateStringLength(bytes, offset + HeaderLength);
            IdentifiersNames = System.Text.Encoding.UTF8.GetString(bytes, offset + HeaderLength, len);
            // The extra 1 steps over the null that ends the name. A name "AB" makes a 16-byte
            // record, so offset grows by 16.
            offset += HeaderLength + len + 1;
            return CfgResultCode.SUCCESS;
        }

        public byte[] ToByteArray(uint version = 1)
        {
            // The appended '\0' is the terminator that FromByteArray expects, so even an empty
            // name takes one byte.
            byte[] namesBytearr = System.Text.Encoding.UTF8.GetBytes(IdentifiersNames + '\0');
            byte[] res = new byte[HeaderLength + namesBytearr.Length];
            res[0] = IdentifierTypeElement;
            Array.Copy(BitConverter.GetBytes(StartAddress0), 0, res, 1, 2);
            Array.Copy(BitConverter.GetBytes(StartAddress1), 0, res, 3, 2);
            res[5] = ModbusCommand0;
            res[6] = ModbusCommand1;
            res[7] = NumBit0;
            res[8] = NumBit1;
            BitConverter.GetBytes(SignalIdentifiers).CopyTo(res, 9);
            namesBytearr.CopyTo(res, HeaderLength);
            return res;
        }

        /// <summary>
        /// Returns a separate element with every stored field copied; Address0 and Address1 follow
        /// from the copied fields.
        /// </summary>
        public ICardDataElement CopyElement()
        {
            return new TS2Element
            {
                IdentifierTypeElement = IdentifierTypeElement,
                StartAddress0 = StartAddress0,
                StartAddress1 = StartAddress1,
                ModbusCommand0 = ModbusCommand0,
                ModbusCommand1 = ModbusCommand1,
                NumBit0 = NumBit0,
                NumBit1 = NumBit1,
                SignalIdentifiers = SignalIdentifiers,
                IdentifiersNames = IdentifiersNames
            };
        }
    }
}
