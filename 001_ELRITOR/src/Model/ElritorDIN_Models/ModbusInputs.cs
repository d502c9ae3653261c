/*
 * Serves as the view-model base for one Modbus signal row, exposing the fields of a shared
 * CardDataElement to bindings and announcing every property an edit affects. DataEncodingTypeCode
 * packs a 3-bit data type in bits 2–4 and a 2-bit byte order in bits 0–1. TypeData, ByteOrder and
 * the static TU helpers all read and write that layout. Rows whose element is of the TU type
 * follow stricter rules: their command can only move within the pair offered by TuCommandList, and
 * their data type cannot be edited. IsChecked reports every change through CheckedChanged so a
 * parent group can follow selection.
 */
using Configuration.Sections;
using ELRITOR.Dialogs;
using ELRITOR.Model.HibiscusModels;
using Helpers;
using System;
using System.Linq;

namespace ELRITOR.Model.ElritorDIN_Models
{
    public class ModbusInputs : Notifier
    {
        private bool isChecked;
        /// <summary>
        /// Invoked after every IsChecked assignment, even when the value is unchanged. ModbusServer
        /// hooks it to recompute its own checkbox.
        /// </summary>
        public Action CheckedChanged;
        DeviceModel model => DeviceModel.GetInstans();

        public bool IsChecked
        {
            get
            {
                return isChecked;
            }
            set
            {
                isChecked = value;
                NotifyPropertyChanged(nameof(IsChecked));
                CheckedChanged?.Invoke();
            }
        }

        public bool IsEnabled
        {
            // Only an ActivityIndicator of exactly 1 reads as enabled. The setter writes only 1 or
            // 0, so any other stored value shows as disabled until it is edited.
            get => CardDataElement.ActivityIndicator == 1;
            set
            {
                CardDataElement.ActivityIndicator = (byte)(value ? 0x01 : 0x00);
                NotifyPropertyChanged(nameof(IsEnabled));
            }
        }

        public string ModbusCommandStr
        {
            get
            {
                // Maps the stored code to its display name through the shared HibiscusModels
                // command table.
                var commandInfo = ELRITOR.Model.HibiscusModels.ModbusInputs.ModbusCommandTypeList.FirstOrDefault(x => x.Value == ModbusCommand);

                if (commandInfo != null)
                    return commandInfo.DisplayName;

                // Для телеуправления (ElementTypeIdentifier == 3) команда не меняется
                if (CardDataElement?.ElementTypeIdentifier != (byte)CardDataElementEnum.TU)
                {
                    // For a code missing from the table, reading the string rewrites the code to
                    // 0x01. This side effect also raises the ModbusCommand notifications.
                    ModbusCommand = 0x01;
                }

                return "01";
            }
            set
            {
                // Для телеуправления (ElementTypeIdentifier == 3) разрешаем только команды из TuCommandList
                if (CardDataElement?.ElementTypeIdentifier == (byte)CardDataElementEnum.TU)
                {
                    // A TU command changes only when the name is in the table and also in
                    // TuCommandList, which is built from the current code. If the current code
                    // counts as a coil command the list is 05 and 15, so choosing "06" is silently
                    // ignored and nothing is notified.
                    var tuCmd = ELRITOR.Model.HibiscusModels.ModbusInputs.ModbusCommandTypeList.FirstOrDefault(x => x.DisplayName == value);
                    if (tuCmd != null && TuCommandList.Contains(value))
                    {
                        ModbusCommand = tuCmd.Value;
                    }
                }
                else
                {
                var commandInfo = ELRITOR.Model.HibiscusModels.ModbusInputs.ModbusCommandTypeList.FirstOrDefault(x => x.DisplayName == value);
                // Any non-TU row accepts every name in the table, and an unknown name falls back
                // to 0x01.
                ModbusCommand = commandInfo != null ? commandInfo.Value : (byte)0x01;
            }
            }
        }


        public CardDataElement CardDataElement { get; set; }

        public bool IsTuCommandEditable => CardDataElement?.ElementTypeIdentifier == (byte)CardDataElementEnum.TU;
        public bool IsTuCommandEnabled => false;

        /// <summary>
        /// Список доступных команд зависит от типа данных:
        /// - Для coils/дискретных выходов: FC05, FC15
        /// - Для holding registers/регистров: FC06, FC16
        /// </summary>
        public string[] TuCommandList => IsTuCommandEditable
            ? (ELRITOR.Model.HibiscusModels.ModbusInputs.IsTuCoilModbusCommand(ModbusCommand)
                ? new[] { "05", "15" }
                : new[] { "06", "16" })
            : System.Array.Empty<string>();

        /// <summary>
        /// True only for TU rows whose stored code is 0x06 or 0x10; any other command hides the
        /// data fields.
        /// </summary>
        public bool IsTuDataFieldsVisible => CardDataElement?.ElementTypeIdentifier == (byte)CardDataElementEnum.TU
            && IsTuRegisterModbusCommand(CardDataElement.ModbusCommandCode);

        public int TypeData
        {
            get
            {
                // The type is bits 2–4 of DataEncodingTypeCode. For example, 0x0D (binary 01101)
                // gives type 3 and leaves byte order 1 in the low bits.
                return (CardDataElement.DataEncodingTypeCode >> 2) & 0x07;
            }
            set
            {
                // Для телеуправления формат данных не меняется
                if (CardDataElement?.ElementTypeIdentifier == (byte)CardDataElementEnum.TU)
                {
                    // TU rows ignore the new value but still notify, so a bound selector snaps
                    // back to the stored type.
                    NotifyPropertyChanged(nameof(TypeData));
                    return;
                }
                // The mask 0xE3 clears bits 2–4 while keeping the byte order and the upper bits;
                // the next line ORs in the new type, masked to 0–7.
                CardDataElement.DataEncodingTypeCode = (byte)(CardDataElement.DataEncodingTypeCode & 0xE3);
                CardDataElement.DataEncodingTypeCode = (byte)(CardDataElement.DataEncodingTypeCode | ( value & 0x07) << 2);

                // Types below 2 allow no byte order, so it is reset. From 0x0D, setting type 1
                // gives 0x05 and then 0x04.
                if(TypeData < 2)
                {
                    ByteOrder = 0;
                }

                // IsByteOrderEnabled and ByteOrder depend on the type, so both are announced again
                // after the write.
                NotifyPropertyChanged(nameof(TypeData));
                NotifyPropertyChanged(nameof(IsByteOrderEnabled));
                NotifyPropertyChanged(nameof(ByteOrder));
            }
        }

        public int RegisterCount
        {
            get
            {
                // With no element, the count defaults to 1.
                if (CardDataElement == null)
                    return 1;

                // TI rows always size by data type, TU rows only when the command is 0x06 or 0x10,
                // and every other element type counts one register.
                switch (CardDataElement.ElementTypeIdentifier)
                {
                    case (byte)CardDataElementEnum.TI:
                        return GetRegisterCountByTypeData(TypeData);
                    case (byte)CardDataElementEnum.TU:
                        return IsTuRegisterModbusCommand(ModbusCommand)
                            ? GetRegisterCountByTypeData(TypeData)
                            : 1;
                    default:
                        return 1;
                }
            }
        }

        /// <summary>
        /// Gives 1 register for the 16-bit types, 2 for the 32-bit and float types, and 4 for the
        /// 64-bit and double types. Values outside the enum give 1.
        /// </summary>
        private static int GetRegisterCountByTypeData(int typeData)
        {
            switch ((Configuration.Sections.DataType)typeData)
            {
                case Configuration.Sections.DataType._16_Bit_Unsigned:
                case Configuration.Sections.DataType._16_Bit_Signed:
                    return 1;
                case Configuration.Sections.DataType._32_Bit_Unsigned:
                case Configuration.Sections.DataType._32_Bit_Signed:
                case Configuration.Sections.DataType._32_Bit_Float:
                    return 2;
                case Configuration.Sections.DataType._64_Bit_Unsigned:
                case Configuration.Sections.DataType._64_Bit_Signed:
                case Configuration.Sections.DataType._64_Bit_Double:
                    return 4;
                default:
                    return 1;
            }
        }


        public int CountBytes
        {
            get
            {
                // Yields the same 1/2/4 figures as GetRegisterCountByTypeData for known types, but
                // an unmatched type falls to the default of 2 rather than 1.
                switch ((Configuration.Sections.DataType)TypeData)
                {
                    case Configuration.Sections.DataType._16_Bit_Unsigned:
                    case Configuration.Sections.DataType._16_Bit_Signed:
                        return 1;
                    case Configuration.Sections.DataType._64_Bit_Unsigned:
                    case Configuration.Sections.DataType._64_Bit_Signed:
                    case Configuration.Sections.DataType._64_Bit_Double:
                        return 4;
                        
                    default:
                        return 2;
                }
            }
        }


        public int ByteOrder
        {
            get
            {
                // Byte order is bits 0–1, so it ranges from 0 to 3, one value for each of the four
                // ByteOrderList entries.
                return CardDataElement.DataEncodingTypeCode & 0x03;
            }
            set
            {
                // The mask 0xFC clears only the two low bits, and the value is masked to 0–3, so 5
                // is stored as 1. This setter does not consult TypeData or IsByteOrderEnabled.
                CardDataElement.DataEncodingTypeCode = (byte)(CardDataElement.DataEncodingTypeCode & 0xFC);
                CardDataElement.DataEncodingTypeCode = (byte)(CardDataElement.DataEncodingTypeCode | (value & 0x03));
                NotifyPropertyChanged(nameof(ByteOrder));
            }
        }

        public bool IsByteOrderEnabled
        {
            get
            {
                return TypeData > 1;
            }
        }

        public byte ModbusCommand
        {
            get
            {
                return CardDataElement.ModbusCommandCode;
            }
            set
            {
                // Writes straight to the element without checks. The notifications cover the
                // display string, TU data-field visibility and the TU command list, all of which
                // derive from this code.
                CardDataElement.ModbusCommandCode = value;

                NotifyPropertyChanged(nameof(ModbusCommandStr));
                NotifyPropertyChanged(nameof(ModbusCommand));
                NotifyPropertyChanged(nameof(IsTuDataFieldsVisible));
                NotifyPropertyChanged(nameof(TuCommandList));
            }
        }


        public string ToolTip_Address => ("Начните с '0x' чтобы задать адрес в HEX\nЗарезервированные диапазоны: 0xFDE0-0xFFFF");

        public ushort Address
        {
            get
            {
                return CardDataElement.ModbusStartAddress;
            }
            set
            {
                // Проверка зарезервированности адреса
                if (CheckAvalibleAddress(value))
                {
                    CardDataElement.ModbusStartAddress = value;
                }
                else
                {
                    // A reserved address is not stored. The dialog shows it in decimal and hex,
                    // e.g. 65000 (FDE8).
                    ErrorModalDialog.ShowErrorMessage($"Ошибка изменения адресов\n{value}(0х{value.ToString("X2")}) - данный адрес зарезервирован");
                }

                // Notifying even after a rejection makes a bound field reread the stored address
                // and drop the rejected entry.
                NotifyPropertyChanged(nameof(Address));
                NotifyPropertyChanged(nameof(ToolTip_Address));
            }
        }

        public bool CheckAvalibleAddress(UInt16 value)
        {
            // Since 0xFFFF is the largest ushort, this rejects exactly 0xFDE0 and above, which is
            // the last 544 addresses.
            return  !(value >= 0xFDE0 && value <= 0xFFFF);
        }

        public uint Id
        {
            get
            {
                return CardDataElement.UniqueSignalIdentifier;            
            }
        }

        /// <summary>
        /// Delegates to the virtual GetName, which returns an empty string here and is overridden
        /// by subclasses.
        /// </summary>
        public string Name => GetName();

        public virtual void GetIDs()
        {

        }

        public virtual string GetName()
        {
            return "";
        }

        public string[] CommandTIList { get; } = new string[] { "03", "04" };
        public string[] CommandTUList { get; } = new string[] { "05", "06" };
        /// <summary>
        /// Eight and four entries, matching the 3-bit range of TypeData and the 2-bit range of
        /// ByteOrder.
        /// </summary>
        public string[] TypeDataList { get; } = new string[] { "16 Bit Unsigned", "16 Bit Signed", "32 Bit Unsigned", "32 Bit Signed", "64 Bit Unsigned", "64 Bit Signed", "32 Bit Float", "64 Bit Double" };
        public string[] ByteOrderList { get; } = new string[] { "Big-endian", "Little-endian", "Big-endian byte-swap", "Little-endian byte-swap" };

        /// <summary>
        /// Определяет ModbusCommandCode для телеуправления по Id сигнала.
        /// </summary>
        public static byte GetTuServerCommandCode(uint signalId)
        {
            return ELRITOR.Model.HibiscusModels.ModbusInputs.GetTuServerCommandCode(signalId);
        }

        /// <summary>
        /// Определяет DataEncodingTypeCode для телеуправления по младшему байту Id сигнала.
        /// </summary>
        public static byte GetTuServerDataEncodingTypeCode(uint signalId)
        {
            // Only the low byte of the id selects the code, and each result carries byte order 0.
            // 12 is binary 01100, which is type 3, while 8 and 24 give types 2 and 6. Any other
            // low byte yields 0.
            switch ((byte)(signalId & 0xFF))
            {
                case 3:
                case 22:
                    return 12;
                case 23:
                    return 8;
                case 4:
                case 24:
                    return 24;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// 0x10 is decimal 16.
        /// </summary>
        public static bool IsTuRegisterModbusCommand(byte modbusCommandCode) =>
            modbusCommandCode == 0x06 || modbusCommandCode == 0x10;

        public static void ApplyTuClientDataEncoding(CardDataElement cardDataElement, byte dataEncodingTypeCode)
        {
            // A null element is left untouched.
            if (cardDataElement == null) return;

            if (!IsTuRegisterModbusCommand(cardDataElement.ModbusCommandCode))
            {
                // Without a register command there is no data encoding, so the whole code is
                // zeroed.
                cardDataElement.DataEncodingTypeCode = 0;
                return;
            }

            var srcType = (byte)((dataEncodingTypeCode >> 2) & 0x07);
            var srcBo = (byte)(dataEncodingTypeCode & 0x03);
            var curType = (byte)((cardDataElement.DataEncodingTypeCode >> 2) & 0x07);
            var curBo = (byte)(cardDataElement.DataEncodingTypeCode & 0x03);

            // A current type of 2 or above keeps its own byte order; otherwise the source's is
            // taken, and a source type below 2 then forces 0. Example: current 0x0E (type 3, order
            // 2) with source 24 (type 6) gives (6<<2)|2 = 26.
            var byteOrder = curType >= 2 ? curBo : srcBo;
            if (srcType < 2)
                byteOrder = 0;

            // The type always comes from the source, and bits above bit 4 of the old code are
            // discarded.
            cardDataElement.DataEncodingTypeCode = (byte)((srcType << 2) | (byteOrder & 0x03));
        }

        /// <summary>
        /// Chains the TU server code lookup with the shared HibiscusModels formatter.
        /// </summary>
        public static string GetTuServerCommandDisplay(uint signalId) =>
            ELRITOR.Model.HibiscusModels.ModbusInputs.FormatModbusCommandDisplay(GetTuServerCommandCode(signalId));
    }
}
