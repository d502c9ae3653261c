/*
 * Describes a single Modbus write command (functions 05, 15, 06 or 16) with its signal identifier,
 * written values, duration and name. It serializes as a 16-byte header (17 from version 2) plus a
 * null-terminated UTF-8 name. Setting the command, data type or command text funnels through
 * EnsureValidModbusCommand and SyncSignalIdMask. These keep the command, the allowed data types,
 * the ON/OFF values and the low byte of SignalIdentifiers consistent with each other. Identifier
 * conflicts are resolved through static delegates assigned from outside the class; when those are
 * null, the new type byte is written directly. ToByteArray validates before writing, while
 * FromByteArray stores raw fields without validation.
 */
using DeviceConfiguration;
using DeviceConfiguration.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Configuration.Sections
{
    public class TUElement : Notifier, ICardDataElement
    {
        /// <summary>
        /// Element type codes and signal type codes (the low byte of SignalIdentifiers) used by the
        /// synchronisation logic below.
        /// </summary>
        private const byte TuElementType = (byte)IdentifierTypeElementEnum.TUElement;
        private const byte Tu2ElementType = (byte)IdentifierTypeElementEnum.TU2Element;
        private const byte ZzSingleBit = (byte)SignalIdentifierTypeEnum.SINGLE_BIT;
        private const byte ZzDoubleBit = (byte)SignalIdentifierTypeEnum.DOUBLE_BIT;
        private const byte ZzInt = (byte)SignalIdentifierTypeEnum.INT;
        private const byte ZzUInt = (byte)SignalIdentifierTypeEnum.UINT;
        private const byte ZzFloat = (byte)SignalIdentifierTypeEnum.FLOAT;
        /// <summary>
        /// Display texts for the four write functions. ModbusCommandStr returns them by index, so
        /// their order must match the cases in its getter.
        /// </summary>
        private static readonly string[] CommandList =
        {
            "05 - Force Single Coil",
            "15 - Force Multiple Coils",
            "06 - Preset Single Register",
            "16 - Preset Multiple Registers"
        };
        /// <summary>
        /// Data type choices for register commands; AvailableTypeDataList narrows this to the two
        /// 16-bit entries for 06.
        /// </summary>
        public static readonly List<TypeAndValueASDU> TuTypeDataList = new List<TypeAndValueASDU>
        {
            new TypeAndValueASDU
            {
                DisplayName = "16 Bit Unsigned",
                Value = (byte)DataTypeEnumTU.UINT16
            },
            new TypeAndValueASDU
            {
                DisplayName = "16 Bit Signed",
                Value = (byte)DataTypeEnumTU.INT16
            },
            new TypeAndValueASDU
            {
                DisplayName = "32 Bit Unsigned",
                Value = (byte)DataTypeEnumTU.UINT32
            },
            new TypeAndValueASDU
            {
                DisplayName = "32 Bit Signed",
                Value = (byte)DataTypeEnumTU.INT32
            },
            new TypeAndValueASDU
            {
                DisplayName = "32 Bit Float",
                Value = (byte)DataTypeEnumTU.FLOAT32
            }
        };
        /// <summary>
        /// The only data types allowed with Preset Single Register; EnsureValidModbusCommand forces
        /// UINT16 otherwise.
        /// </summary>
        private static readonly byte[] SixteenBitCodeDataTypes = { (byte)DataTypeEnumTU.UINT16, (byte)DataTypeEnumTU.INT16 };
        private byte codeDataType;
        private byte encodingCode;

        public ushort StartAddress { get; set; }
        public byte IdentifierTypeElement { get; set; } = TuElementType;

        private byte modbusCommand = (byte)ModbusCommandEnum.Write_Single_COIL;

        public byte ModbusCommand
        {
            get => modbusCommand;
            set => SetModbusCommand(value);
        }

        /// <summary>
        /// The low byte is the signal type code, kept in step with the command and data type by
        /// SyncSignalIdMask. Bits 8–15 serve as y when a new identifier has to be allocated.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        /// <summary>
        /// Является 32-битовым числом.
        /// </summary>
        public uint SignalIdentifiers { get; set; }

        public string IdentifiersNames { get; set; } = "TUElement";

        /// <summary>
        /// Starts at the coil ON state. Validation resets ON_Value and OFF_Value to the coil states
        /// whenever the command is not a register command.
        /// </summary>
        public ushort ON_Value { get; set; } = (int)COIL_StateEnum.ON;

        public ushort OFF_Value { get; set; }

        public uint Duration { get; set; }

        /// <summary>
        /// AllocateUniqueIdentifier returns an identifier for an element type and y.
        /// IsSignalIdentifierWithoutYyInUse gets the candidate and the current identifier, both
        /// with bits 16–23 cleared, and a true result triggers allocation.
        /// InvalidateUsedIdentifiersCache is invoked after every identifier change made by
        /// SyncSignalIdMask.
        /// </summary>
        public static Func<int, uint, uint> AllocateUniqueIdentifier;
        public static Func<uint, uint, bool> IsSignalIdentifierWithoutYyInUse;
        public static Action InvalidateUsedIdentifiersCache;

        public TUElement()
        {
        }

        public TUElement(uint id)
        {
            SignalIdentifiers = id;
        }

        /// <summary>
        /// Computes the record size without building it. The default name "TUElement" is 9 bytes
        /// plus a terminator, giving 26 in version 1 and 27 from version 2, the same length
        /// ToByteArray allocates.
        /// </summary>
        public ushort GetFullLength(uint version = 1)
        {
            byte[] namesBytearr = System.Text.Encoding.UTF8.GetBytes(IdentifiersNames + '\0');
            return (ushort)((version >= 2 ? 17 : 16) + namesBytearr.Length);
        }

        public bool IsRegisterCommand => ModbusCommand == (byte)ModbusCommandEnum.Write_Single_Register ||
                                        ModbusCommand == (byte)ModbusCommandEnum.Write_Multiple_Registers;

        public bool IsTypeDataVisible => IsRegisterCommand;

        /// <summary>
        /// Encoding is offered only for register commands with a data type above INT16; the
        /// CodeDataType setter clears it for the two 16-bit types.
        /// </summary>
        public bool IsEnableEncodingCode => IsRegisterCommand && codeDataType > (byte)DataTypeEnumTU.INT16;

        public string[] CommandTUList => CommandList;

        /// <summary>
        /// For 06 only the 16-bit types are listed, as a new filtered list on each read; every
        /// other command gets the full list.
        /// </summary>
        public List<TypeAndValueASDU> AvailableTypeDataList =>
            ModbusCommand == (byte)ModbusCommandEnum.Write_Single_Register
                ? TuTypeDataList
                    .Where(t => SixteenBitCodeDataTypes.Contains(t.Value))
                    .ToList()
                : TuTypeDataList;

        /// <summary>
        /// Setting a 16-bit type clears the encoding. For register commands, the setter also
        /// re-derives the signal type byte of SignalIdentifiers from the new data type.
        /// </summary>
        public byte CodeDataType
        {
            get => codeDataType;
            set
            {
                codeDataType = value;
                if (codeDataType == (byte)DataTypeEnumTU.UINT16 || codeDataType == (byte)DataTypeEnumTU.INT16)
                    EncodingCode = 0;
                if (IsRegisterCommand)
                    SyncIdentifierTypeFromCodeDataType();
                NotifyPropertyChanged(nameof(CodeDataType));
                NotifyPropertyChanged(nameof(IsEnableEncodingCode));
            }
        }

        public byte EncodingCode
        {
            get => encodingCode;
            set
            {
                encodingCode = value;
                NotifyPropertyChanged(nameof(EncodingCode));
            }
        }

        /// <summary>
        /// The getter maps the command to its display text. For an unknown byte it switches the
        /// element to 05 through SetModbusCommand as a side effect.
        /// </summary>
        public string ModbusCommandStr
        {
            get
            {
                switch (ModbusCommand)
                {
                    case (byte)ModbusCommandEnum.Write_Single_COIL:
                        return CommandList[0];
                    case (byte)ModbusCommandEnum.Write_Multiple_COILS:
                        return CommandList[1];
                    case (byte)ModbusCommandEnum.Write_Single_Register:
                        return CommandList[2];
                    case (byte)ModbusCommandEnum.Write_Multiple_Registers:
                        return CommandList[3];
                    default:
                        ModbusCommand = (byte)ModbusCommandEnum.Write_Single_COIL;
                        return CommandList[0];
                }
            }
            set
            {
                // The setter writes the field directly, so an unchanged command still revalidates
                // and renotifies. Unrecognised text is ignored rather than mapped to a default.
                if (value == "05 - Force Single Coil")
                    modbusCommand = (byte)ModbusCommandEnum.Write_Single_COIL;
                else if (value == "15 - Force Multiple Coils")
                    modbusCommand = (byte)ModbusCommandEnum.Write_Multiple_COILS;
                else if (value == "06 - Preset Single Register")
                    modbusCommand = (byte)ModbusCommandEnum.Write_Single_Register;
                else if (value == "16 - Preset Multiple Registers")
                    modbusCommand = (byte)ModbusCommandEnum.Write_Multiple_Registers;
                else
                    return;
                // Validation may change the data type, identifier and ON/OFF values, so every
                // dependent property is renotified afterwards.
                EnsureValidModbusCommand();
                NotifyPropertyChanged(nameof(ModbusCommand));
                NotifyPropertyChanged(nameof(ModbusCommandStr));
                NotifyPropertyChanged(nameof(IsTypeDataVisible));
                NotifyPropertyChanged(nameof(IsEnableEncodingCode));
                NotifyPropertyChanged(nameof(IsDurationVisible));
                NotifyPropertyChanged(nameof(IsOnOffEnabled));
                NotifyPropertyChanged(nameof(IsOnOffVisible));
                NotifyPropertyChanged(nameof(AvailableTypeDataList));
            }
        }

        /// <summary>
        /// Numeric command path. It does nothing when the value is unchanged. Switching to a coil
        /// command restores the coil ON/OFF values before validation and notification.
        /// </summary>
        private void SetModbusCommand(byte value)
        {
            if (modbusCommand == value)
                return;

            modbusCommand = value;

            if (value == (byte)ModbusCommandEnum.Write_Single_COIL ||
                value == (byte)ModbusCommandEnum.Write_Multiple_COILS)
            {
                ON_Value = (int)COIL_StateEnum.ON;
                OFF_Value = (int)COIL_StateEnum.OFF;
            }

            EnsureValidModbusCommand();
            NotifyPropertyChanged(nameof(ModbusCommand));
            NotifyPropertyChanged(nameof(ModbusCommandStr));
            NotifyPropertyChanged(nameof(IsTypeDataVisible));
            NotifyPropertyChanged(nameof(IsEnableEncodingCode));
            NotifyPropertyChanged(nameof(IsDurationVisible));
            NotifyPropertyChanged(nameof(IsOnOffEnabled));
            NotifyPropertyChanged(nameof(IsOnOffVisible));
            NotifyPropertyChanged(nameof(AvailableTypeDataList));
        }
        public bool IsDurationVisible => false;
        public bool IsOnOffVisible => false;
        public bool IsOnOffEnabled => false;

        /// <summary>
        /// Brings dependent state into line with the current command. With 06, a non-16-bit data
        /// type becomes UINT16 through the CodeDataType setter, which also clears the encoding and
        /// syncs the identifier. A plain TU element still marked single-bit under a register
        /// command takes its signal type from the data type. An unknown command falls back to 05
        /// with the single-bit code, and a plain TU element with a coil command is set to
        /// single-bit. Any non-register result ends with the coil ON/OFF values.
        /// </summary>
        private void EnsureValidModbusCommand()
        {
            if (IsRegisterCommand)
            {
                if (ModbusCommand != (byte)ModbusCommandEnum.Write_Single_Register &&
                    ModbusCommand != (byte)ModbusCommandEnum.Write_Multiple_Registers)
                    modbusCommand = (byte)ModbusCommandEnum.Write_Single_Register;

                if (ModbusCommand == (byte)ModbusCommandEnum.Write_Single_Register &&
                    !SixteenBitCodeDataTypes.Contains(CodeDataType))
                    CodeDataType = (byte)DataTypeEnumTU.UINT16;

                if (IdentifierTypeElement == TuElementType && (SignalIdentifiers & 0xFF) == ZzSingleBit)
                    SyncIdentifierTypeFromCodeDataType();
            }
            else if (ModbusCommand != (byte)ModbusCommandEnum.Write_Single_COIL &&
                     ModbusCommand != (byte)ModbusCommandEnum.Write_Multiple_COILS)
            {
                // This goes through SetModbusCommand, which validates again with the coil command
                // in place. This branch then applies the single-bit code without checking
                // IdentifierTypeElement.
                ModbusCommand = (byte)ModbusCommandEnum.Write_Single_COIL;
                SyncSignalIdMask(ZzSingleBit);
            }
            else if (IdentifierTypeElement == TuElementType)
            {
                SyncSignalIdMask(ZzSingleBit);
            }

            if (!IsRegisterCommand)
            {
                ON_Value = (int)COIL_StateEnum.ON;
                OFF_Value = (int)COIL_StateEnum.OFF;
            }
        }

        /// <summary>
        /// Chooses the signal type byte for plain TU elements: signed types map to the INT code,
        /// FLOAT32 to FLOAT, and any other value to UINT. Other element types keep their
        /// identifier.
        /// </summary>
        private void SyncIdentifierTypeFromCodeDataType()
        {
            if (IdentifierTypeElement != TuElementType)
                return;

            switch (CodeDataType)
            {
                case (byte)DataTypeEnumTU.INT16:
                case (byte)DataTypeEnumTU.INT32:
                    SyncSignalIdMask(ZzInt);
                    break;
                case (byte)DataTypeEnumTU.FLOAT32:
                    SyncSignalIdMask(ZzFloat);
                    break;
                default:
                    SyncSignalIdMask(ZzUInt);
                    break;
            }
        }

        /// <summary>
        /// Maps a signal type code to the element type used when allocating a new identifier.
        /// Single-bit and unknown codes map to the plain TU type.
        /// </summary>
        public static int GetIdentifierTypeByZz(byte zz)
        {
            switch (zz)
            {
                case ZzDoubleBit:
                    return (int)IdentifierTypeElementEnum.TU2Element;
                case ZzInt:
                    return (int)IdentifierTypeElementEnum.TU_Int;
                case ZzUInt:
                    return (int)IdentifierTypeElementEnum.TU_UInt;
                case ZzFloat:
                    return (int)IdentifierTypeElementEnum.TU_Float;
                default:
                    return TuElementType;
            }
        }

        /// <summary>
        /// Replaces the low byte of SignalIdentifiers with signalTypeMask, doing nothing if it
        /// already matches. For example, 0x12345601 with mask byte 0x04 gives candidate 0x12345604.
        /// The conflict check compares it without bits 16–23 as 0x12005604 against the current
        /// 0x12005601.
        /// </summary>
        private void SyncSignalIdMask(byte signalTypeMask)
        {
            if ((byte)(SignalIdentifiers & 0xFF) == signalTypeMask)
                return;

            uint candidate = (SignalIdentifiers & 0xFFFFFF00u) | signalTypeMask;
            uint candidateWithoutYy = candidate & 0xFF00FFFFu;
            uint currentWithoutYy = SignalIdentifiers & 0xFF00FFFFu;

            // Смена типа Z/ZZ меняет формулу конфликта: (X,Y,ZZ=new) может занять активный (X,Y,ZZ=old)
            if (AllocateUniqueIdentifier != null &&
                IsSignalIdentifierWithoutYyInUse != null &&
                IsSignalIdentifierWithoutYyInUse(candidateWithoutYy, currentWithoutYy))
            {
                // On a conflict, a fresh identifier is requested for the element type of the new
                // code, passing bits 8–15 as y with 0 raised to 1. The result replaces the whole
                // identifier.
                uint y = (SignalIdentifiers >> 8) & 0xFF;
                if (y == 0)
                    y = 1;
                SignalIdentifiers = AllocateUniqueIdentifier(GetIdentifierTypeByZz(signalTypeMask), y);
            }
            else
                SignalIdentifiers = candidate;

            // Runs on both paths, so any cached set of used identifiers is rebuilt after every
            // change.
            InvalidateUsedIdentifiersCache?.Invoke();
            NotifyPropertyChanged(nameof(SignalIdentifiers));
        }

        /// <summary>
        /// Element type implied by the current settings, with the same data type mapping as
        /// SyncIdentifierTypeFromCodeDataType. TU2 elements stay TU2, coil commands give the plain
        /// TU type, and register commands choose by data type.
        /// </summary>
        public int GetSignalIdentifierType()
        {
            if (IdentifierTypeElement == Tu2ElementType)
                return (int)IdentifierTypeElementEnum.TU2Element;
            if (!IsRegisterCommand)
                return TuElementType;

            switch (CodeDataType)
            {
                case (byte)DataTypeEnumTU.INT16:
                case (byte)DataTypeEnumTU.INT32:
                    return (int)IdentifierTypeElementEnum.TU_Int;
                case (byte)DataTypeEnumTU.FLOAT32:
                    return (int)IdentifierTypeElementEnum.TU_Float;
                default:
                    return (int)IdentifierTypeElementEnum.TU_UInt;
            }
        }

        public byte GetModbusServerCommandCode()
        {
            return ModbusCommand;
        }

        /// <summary>
        /// Same packing as byte 16 of the version-2 record: type in bits 2–4 and encoding in bits
        /// 0–1, so type 3 with encoding 1 gives 13.
        /// </summary>
        public byte GetServerDataEncodingTypeCode()
        {
            return (byte)((CodeDataType << 2) | EncodingCode);
        }

        /// <summary>
        /// Revalidates, then notifies with a null property name so every binding refreshes,
        /// including after fields were set without their setters.
        /// </summary>
        public void UpdateData()
        {
            EnsureValidModbusCommand();
            NotifyPropertyChanged(null);
        }

        /// <summary>
        /// Reads one record at bytes[offset] and advances offset past the name and its terminator.
        /// The command and data type are written to their fields, bypassing the setters. The ON/OFF
        /// values and identifier read from the bytes are therefore kept as stored, and no
        /// validation runs here.
        /// </summary>
        public CfgResultCode FromByteArray(byte[] bytes, ref int offset, uint version = 1)
        {
            // ASDU types (v2): IdentifierTypeElement в Z — 3=TUElement, 5=TU2Element
            IdentifierTypeElement = bytes[offset];                                  // 1 B  – тип (3 или 5)
            StartAddress = BitConverter.ToUInt16(bytes, offset + 1);                // 2 B  – адрес
            modbusCommand = bytes[offset + 3];                                      // 1 B  – код Modbus
            ON_Value = BitConverter.ToUInt16(bytes, offset + 4);                    // 2 B
            OFF_Value = BitConverter.ToUInt16(bytes, offset + 6);                   // 2 B
            Duration = BitConverter.ToUInt32(bytes, offset + 8);                    // 4 B
            SignalIdentifiers = BitConverter.ToUInt32(bytes, offset + 12);          // 4 B

            // Version 2 adds byte 16, with the encoding in bits 0–1 and the data type in bits 2–4.
            // For version 1, both keep their current values.
            int lengthHeader = version >= 2 ? 17 : 16;
            if (version >= 2)
            {
                byte tuTemplateData = bytes[offset + 16];
                EncodingCode = (byte)(tuTemplateData & 0b0000_0011);
                codeDataType = (byte)((tuTemplateData & 0b0001_1100) >> 2);
            }

            int len2 = ArrayHelper.CalculateStringLength(bytes, offset + lengthHeader);
            IdentifiersNames = System.Text.Encoding.UTF8.GetString(bytes, offset + lengthHeader, len2);
            offset += lengthHeader + len2 + 1;
            return CfgResultCode.SUCCESS;
        }

        /// <summary>
        /// Validates first, so serializing can change the command, data type, ON/OFF values and
        /// identifier. The layout mirrors FromByteArray, with multi-byte fields in BitConverter's
        /// platform byte order.
        /// </summary>
        public byte[] ToByteArray(uint version = 1)
        {
            EnsureValidModbusCommand();

            byte[] namesBytearr = System.Text.Encoding.UTF8.GetBytes(IdentifiersNames + '\0');

            int lengthHeader = version >= 2 ? 17 : 16;
            byte[] res = new byte[lengthHeader + namesBytearr.Length];
            res[0] = IdentifierTypeElement;
            Array.Copy(BitConverter.GetBytes(StartAddress), 0, res, 1, 2);
            res[3] = ModbusCommand;
            Array.Copy(BitConverter.GetBytes(ON_Value), 0, res, 4, 2);
            Array.Copy(BitConverter.GetBytes(OFF_Value), 0, res, 6, 2);
            Array.Copy(BitConverter.GetBytes(Duration), 0, res, 8, 4);
            BitConverter.GetBytes(SignalIdentifiers).CopyTo(res, 12);
            if (version >= 2)
                res[16] = (byte)((CodeDataType << 2) | EncodingCode);
            namesBytearr.CopyTo(res, lengthHeader);
            return res;
        }

        /// <summary>
        /// Builds a new element through the setters, in an order that matters.
        /// IdentifierTypeElement comes first so the sync logic sees the copied type. ON/OFF values
        /// follow ModbusCommand so the coil defaults cannot overwrite them. SignalIdentifiers
        /// precedes CodeDataType, so any resync acts on the copied value. EncodingCode comes last
        /// because the CodeDataType setter can clear it.
        /// </summary>
        public ICardDataElement CopyElement()
        {
            return new TUElement
            {
                IdentifierTypeElement = IdentifierTypeElement,
                StartAddress = StartAddress,
                ModbusCommand = ModbusCommand,
                ON_Value = ON_Value,
                OFF_Value = OFF_Value,
                Duration = Duration,
                SignalIdentifiers = SignalIdentifiers,
                IdentifiersNames = IdentifiersNames,
                CodeDataType = CodeDataType,
                EncodingCode = EncodingCode
            };
        }
    }
}
