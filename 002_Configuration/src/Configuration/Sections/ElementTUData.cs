/*
 * Describes one command-output entry, its fixed-plus-name byte record and the flags an editor
 * binds to. AsduCommandType indexes the seven command strings. EnsureValidAsduCommandType folds 2
 * into 6, 3 into 4 and anything above 6 into 0, and ClearHiddenTuFields zeroes the codes the
 * current type hides. Parsing, serializing, UpdateData and the TypeASDUStr getter normalize first,
 * so the type written or shown is one offered in CommandTUList. Choosing a type through
 * TypeASDUStr also rewrites the low byte of SignalId to a mask derived from the type, then raises
 * notices for every dependent property.
 */
using DeviceConfiguration.Utils;
using DeviceConfiguration;
using System;
using System.ComponentModel;
using System.Text;

namespace Configuration.Sections
{
    public class ElementTUData : Notifier, ICardDataElement
    {
        private const string Cmd45 = "45:C_SC_NA";
        private const string Cmd46 = "46:C_DC_NA";
        private const string Cmd47 = "47:C_RC_NA";
        private const string Cmd48 = "48:C_SE_NA";
        private const string Cmd49 = "49:C_SE_NB";
        private const string Cmd50 = "50:C_SE_NC";
        private const string Cmd51 = "51:C_BO_NA";

        private static readonly string[] AllCommandList = { Cmd45, Cmd46, Cmd47, Cmd48, Cmd49, Cmd50, Cmd51 };
        /// <summary>
        /// Leaves out 47 and 48 because EnsureValidAsduCommandType replaces types 2 and 3 with 6
        /// and 4.
        /// </summary>
        private static readonly string[] SupportedCommandList = { Cmd45, Cmd46, Cmd49, Cmd50, Cmd51 };

        public byte ElementType { get; set; } = 3;
        public string Name { get; set; } = "ElementTU";
        /// <summary>
        /// Eleven fixed bytes plus the UTF-8 name and its NUL, e.g. the default name ElementTU
        /// gives 11 + 10 = 21.
        /// </summary>
        public int FullLength
        {
            get
            {
                byte[] names = Encoding.UTF8.GetBytes(Name + '\0');

                return (ushort)(11 + names.Length);
            }
        }
        public uint Address { get; set; } = 0;

        public byte AsduCommandType { get; set; } = 0;
        public byte OperationCode { get; set; } = 0;
        public byte PulseDurationCode { get; set; } = 0;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public uint SignalId { get; set; }

        public ElementTUData()
        {
        }

        public ElementTUData(uint id)
        {
            SignalId = id;
        }

        public bool IsSingleBitTU => AsduCommandType == 0;

        public bool IsDoubleBitTU => AsduCommandType == 1;

        /// <summary>
        /// Types 3 to 6 hide the pulse duration, and type 6 also hides the operation code;
        /// ClearHiddenTuFields zeroes whichever is hidden.
        /// </summary>
        public bool IsDurationVisible
        {
            get
            {
                return AsduCommandType != 3 &&
                    AsduCommandType != 4 &&
                    AsduCommandType != 5 &&
                    AsduCommandType != 6;
            }
        }

        public bool IsOperationVisible => AsduCommandType != 6;

        public string[] CommandTUList => SupportedCommandList;

        public string TypeASDUStr
        {
            get
            {
                // After this the type is 0, 1, 4, 5 or 6, so the getter returns one of the
                // CommandTUList strings.
                EnsureValidAsduCommandType();

                switch (AsduCommandType)
                {
                    case 0: return Cmd45;
                    case 1: return Cmd46;
                    case 2: return Cmd47;
                    case 3: return Cmd48;
                    case 4: return Cmd49;
                    case 5: return Cmd50;
                    case 6: return Cmd51;
                    default:
                        AsduCommandType = 0;
                        return TypeASDUStr;
                }
            }
            set
            {
                // A string outside the list leaves AsduCommandType unchanged, but the steps below
                // still run.
                switch (value)
                {
                    case Cmd45: AsduCommandType = 0; break;
                    case Cmd46: AsduCommandType = 1; break;
                    case Cmd47: AsduCommandType = 2; break;
                    case Cmd48: AsduCommandType = 3; break;
                    case Cmd49: AsduCommandType = 4; break;
                    case Cmd50: AsduCommandType = 5; break;
                    case Cmd51: AsduCommandType = 6; break;
                }

                // Rebuilding before normalizing gives the same mask, because 2 and 6 both lead to
                // mask 23 and 3 and 4 both lead to mask 22.
                RebuildSignalIdForCurrentType();
                EnsureValidAsduCommandType();
                ClearHiddenTuFields();

                // Each dependent property is named because a type change can alter both visibility
                // flags, zero both codes and replace SignalId.
                NotifyPropertyChanged(nameof(CommandTUList));
                NotifyPropertyChanged(nameof(IsSingleBitTU));
                NotifyPropertyChanged(nameof(IsDoubleBitTU));
                NotifyPropertyChanged(nameof(IsDurationVisible));
                NotifyPropertyChanged(nameof(IsOperationVisible));
                NotifyPropertyChanged(nameof(PulseDurationCode));
                NotifyPropertyChanged(nameof(OperationCode));
                NotifyPropertyChanged(nameof(SignalId));
            }
        }

        private void ClearHiddenTuFields()
        {
            if (!IsDurationVisible)
                PulseDurationCode = 0;

            if (!IsOperationVisible)
                OperationCode = 0;
        }

        private void EnsureValidAsduCommandType()
        {
            switch (AsduCommandType)
            {
                case 2:
                    AsduCommandType = 6; //C_BO_NA устарел, заменён на C_BO_NB
                    break;

                case 3:
                    AsduCommandType = 4; //C_SE_NA - только чтение, команда записи невалидна
                    break;

                default:
                    if (AsduCommandType > 6)
                        AsduCommandType = 0;
                    break;
            }
        }

        /// <summary>
        /// Types that EnsureValidAsduCommandType merges (2 with 6, 3 with 4) share a result, so
        /// normalizing never changes the identifier type.
        /// </summary>
        public int GetSignalIdentifierType()
        {
            switch (AsduCommandType)
            {
                case 0: return 3;
                case 1: return 5;
                case 2:
                case 6: return 7;
                case 3:
                case 4: return 6;
                case 5: return 8;
                default: return 3;
            }
        }

        public bool IsRegisterCommand => AsduCommandType >= 2;

        public byte GetModbusServerCommandCode()
        {
            switch (AsduCommandType)
            {
                case 0: return 0x05; //C_SC_NA -> Write Single Coil
                case 1: return 0x0F; //C_DC_NA -> Write Multiple Coils
                default:
                    byte dataType = GetServerDataEncodingTypeCode();
                    // Register types choose the write by bits 2 to 4 of the encoding code. For
                    // example, 0x04 (type 4) gives 1, so single-register write 0x06, while 0x0C,
                    // 0x08 and 0x18 give 3, 2 and 6, so multiple-register write 0x10.
                    return dataType != 0 && (((dataType >> 2) & 0x07) > 1) ? (byte)0x10 : (byte)0x06;
            }
        }

        public byte GetServerDataEncodingTypeCode()
        {
            if (!IsRegisterCommand)
                return 0;

            switch (AsduCommandType)
            {
                case 3: return 0x0C; //C_SE_NA -> NORMALIZED_16_READ
                case 4: return 0x04; //C_SE_NB -> SIGNED_16_WRITE
                case 2:
                case 6: return 8; //C_BO_* -> UNSIGNED_16_WRITE
                case 5: return 0x18; //C_SE_NC -> FLOAT_READ_WRITE
                default: return 0;
            }
        }

        private void RebuildSignalIdForCurrentType()
        {
            // The low byte of SignalId carries the type mask, e.g. type 1 needs mask 21 (0x15); if
            // it already matches, nothing changes.
            byte typeMask = GetTypeMaskForSignalIdentifierType(GetSignalIdentifierType());
            if ((byte)(SignalId & 0xFF) == typeMask)
                return;

            // With an allocator set, a fresh identifier is requested, using byte 1 of the current
            // SignalId as the number, or 2 when that byte is 0.
            if (TUElement.AllocateUniqueIdentifier != null)
            {
                uint number = (SignalId >> 8) & 0xFF;
                if (number == 0)
                    number = 2;

                SignalId = TUElement.AllocateUniqueIdentifier(
                    TUElement.GetIdentifierTypeByZz(typeMask),
                    number);
                return;
            }

            // Without an allocator only the low byte changes, e.g. 0x00000513 becomes 0x00000515
            // for mask 21.
            SignalId = (SignalId & 0xFFFFFF00) | typeMask;
        }

        private static byte GetTypeMaskForSignalIdentifierType(int signalIdentifierType)
        {
            switch (signalIdentifierType)
            {
                case 5:
                    return 21;

                case 6:
                    return 22;

                case 7:
                    return 23;

                case 8:
                    return 24;

                default:
                    return 19;
            }
        }

        /// <summary>
        /// Normalizes the type, clears hidden codes, then passes null instead of one name so every
        /// bound property is re-read.
        /// </summary>
        public void UpdateData()
        {
            EnsureValidAsduCommandType();
            ClearHiddenTuFields();
            NotifyPropertyChanged(null);
        }

        public CfgResultCode FromByteArray(byte[] bytes, ref int offset, uint version = 1)
        {
            ElementType = bytes[offset];

            Address = BitConverter.ToUInt32(bytes, offset + 1);

            AsduCommandType = bytes[offset + 5];

            // Version 1 stores only the pulse code in byte 6, and version 2 packs the operation
            // code into the high nibble. Any other version leaves both codes as they were.
            if (version == 1)
            {
                PulseDurationCode = bytes[offset + 6];
            }
            else if (version == 2)
            {
                byte packedCodes = bytes[offset + 6];
                PulseDurationCode = (byte)(packedCodes & 0x0F);
                OperationCode = (byte)((packedCodes >> 4) & 0x0F);
            }

            SignalId = BitConverter.ToUInt32(bytes, offset + 7);

            // The name starts at byte 11 and ends at a NUL; the offset advance below adds one byte
            // for that terminator.
            int length = ArrayHelper.CalculateStringLength(bytes, offset + 11);

            Name = Encoding.UTF8.GetString(bytes, offset + 11, length);

            offset = offset + 11 + length + 1;

            // Normalizing after parsing can turn a stored type 2 or 3 into 6 or 4 and zero codes
            // the type hides, so the object may differ from the bytes read.
            EnsureValidAsduCommandType();
            ClearHiddenTuFields();

            return CfgResultCode.SUCCESS;
        }

        public byte[] ToByteArray(uint version = 1)
        {
            // Normalizing first means the written type is never 2, 3 or above 6, and hidden codes
            // are written as 0.
            EnsureValidAsduCommandType();
            ClearHiddenTuFields();

            byte[] bytes = new byte[FullLength];
            bytes[0] = ElementType;
            Array.Copy(BitConverter.GetBytes(Address), 0, bytes, 1, sizeof(uint));
            bytes[5] = AsduCommandType;

            if (version == 1)
            {
                bytes[6] = PulseDurationCode;
            }
            else if (version == 2)
            {
                // For example, operation code 2 and pulse code 5 give 0x25. Only the pulse code's
                // low nibble is kept, and any other version leaves byte 6 at 0.
                bytes[6] = (byte)((OperationCode << 4) | (PulseDurationCode & 0x0F));
            }

            Array.Copy(BitConverter.GetBytes(SignalId), 0, bytes, 7, sizeof(uint));

            byte[] names = Encoding.UTF8.GetBytes(Name + '\0');
            names.CopyTo(bytes, 11);

            return bytes;
        }

        public ICardDataElement CopyElement()
        {
            // Fields are copied straight through auto-properties, so no normalization or SignalId
            // rebuild runs on the copy.
            return new ElementTUData
            {
                ElementType = ElementType,
                Address = Address,
                SignalId = SignalId,
                AsduCommandType = AsduCommandType,
                OperationCode = OperationCode,
                PulseDurationCode = PulseDurationCode,
                Name = Name,
            };
        }
    }
}
