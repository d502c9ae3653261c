/*
 * Base view model for one row of the Modbus mapping. Each wrapper derives from it and keeps its
 * settings in a CardDataElement, which most properties read and write directly.
 * DataEncodingTypeCode packs the byte order into bits 0–1 and the data type index into bits 2–4;
 * TypeData, ByteOrder and the static TU helpers all use this layout. For TU rows, the command
 * family (coil or register) and the encoding come from the server signal through
 * GetTuServerCommandCode and ApplyTuClientDataEncoding, and the setters only allow changes within
 * those limits. Most properties return a default or do nothing while CardDataElement is null.
 */
using System;
using System.Linq;
using Configuration.Sections;
using ELRITOR.Model.BaseModels;
using Helpers;


namespace ELRITOR.Model.HibiscusModels
{
    public class ModbusInputs : Notifier
    {
        #region Поля

        private bool isChecked = false;
        /// <summary>
        /// Fetched from the singleton on every access; it supplies the offline flag and the card
        /// data version used in the address checks.
        /// </summary>
        private DeviceModel model { get { return DeviceModel.GetInstans(); } }

        /// <summary>
        /// Invoked by IsChecked after every set, even when the value did not change.
        /// </summary>
        public System.Action CheckedChanged;

        #endregion

        #region Свойства

        public bool IsChecked
        {
            get
            {
                return isChecked;
            }
            set
            {
                isChecked = value;
                NotifyPropertyChanged("IsChecked");
                CheckedChanged?.Invoke();
            }
        }

        /// <summary>
        /// Overridden by wrappers that must refuse activation; null means enabling is allowed.
        /// </summary>
        public virtual string ActivationBlockedReason => null;

        public bool IsEnabled
        {
            get
            {
                // Maps ActivityIndicator, where 1 means active and any other value means inactive;
                // rows without a card element always read as inactive.
                if(CardDataElement == null)
                    return false;

                return CardDataElement.ActivityIndicator == 1;
            }
            set
            {
                if(CardDataElement == null)
                {
                    // Raised without any change so that a bound control snaps back to false.
                    NotifyPropertyChanged("IsEnabled");
                    return;
                }

                // Only enabling is checked; disabling always goes through.
                if(value && ActivationBlockedReason != null)
                {
                    DeviceModel.GetInstans().SendMessageToBottomLine(ActivationBlockedReason, false, ColorBottomLine.Warning);
                    // The stored indicator stays as it was; the notification makes the bound
                    // checkbox revert.
                    NotifyPropertyChanged("IsEnabled");
                    return;
                }

                CardDataElement.ActivityIndicator = (byte)(value ? 1 : 0);
                NotifyPropertyChanged("IsEnabled");
            }
        }

        /// <summary>
        /// Shared lookup between numeric Modbus function codes and their two-digit labels; codes
        /// missing from this table have no label here.
        /// </summary>
        public static readonly TypeAndValue[] ModbusCommandTypeList =
        {
            new TypeAndValue() { DisplayName = "01", Value = 1 },
            new TypeAndValue() { DisplayName = "02", Value = 2 },
            new TypeAndValue() { DisplayName = "03", Value = 3 },
            new TypeAndValue() { DisplayName = "04", Value = 4 },
            new TypeAndValue() { DisplayName = "05", Value = 5 },
            new TypeAndValue() { DisplayName = "06", Value = 6 },
            new TypeAndValue() { DisplayName = "15", Value = 15 },
            new TypeAndValue() { DisplayName = "16", Value = 16 }
        };

        public string ModbusCommandStr
        {
            get
            {
                // Example: ModbusCommand 16 gives "16"; an unlisted code such as 0 falls through
                // to the code below.
                TypeAndValue curInfo = ModbusCommandTypeList.FirstOrDefault(x => x.Value == ModbusCommand);

                if (curInfo != null)
                {
                    return curInfo.DisplayName;
                }

                // For non-TU rows, reading the property rewrites an unknown code to 1 as a side
                // effect. TU rows keep their code and only display "01".
                if (CardDataElement?.ElementTypeIdentifier != (byte)CardDataElementEnum.TUData)
                {
                    ModbusCommand = 1;
                }

                return "01";                
            }
            set
            {
                TypeAndValue typeAndValue;
                // TU rows accept only a listed label that is also in TuCommandList, meaning one
                // within the current coil or register family; any other label is ignored.
                if (CardDataElement?.ElementTypeIdentifier == (byte)CardDataElementEnum.TUData)
                {
                    TypeAndValue commandInfo = ModbusCommandTypeList.FirstOrDefault(x => x.DisplayName == value);

                    if (commandInfo != null && TuCommandList.Contains(value))
                        ModbusCommand = commandInfo.Value;

                    return;
                }

                typeAndValue = ModbusCommandTypeList.FirstOrDefault(x => x.DisplayName == value);
                // For other rows, an unknown label falls back to command 1.
                ModbusCommand = typeAndValue != null ? typeAndValue.Value : (byte)1;
            }
        }

        public virtual object SourceElement => null;

        public CardDataElement CardDataElement { get; set; }

        public bool IsTuCommandEditable => CardDataElement?.ElementTypeIdentifier == (byte)CardDataElementEnum.TUData;

        /// <summary>
        /// Always false, so the TU command selector stays disabled.
        /// </summary>
        public bool IsTuCommandEnabled => false;

        public string[] TuCommandList
        {
            get
            {
                if (!IsTuCommandEditable)
                    return Array.Empty<string>();

                // Offers only the members of the current family: a coil command yields {"05","15"}
                // and any other command yields {"06","16"}.
                return IsTuCoilModbusCommand(ModbusCommand)
                    ? new[] { "05", "15" }
                    : new[] { "06", "16" };
            }
        }

        /// <summary>
        /// Shown only for TU rows whose stored command writes registers.
        /// </summary>
        public bool IsTuDataFieldsVisible =>
            CardDataElement?.ElementTypeIdentifier == (byte)CardDataElementEnum.TUData &&
            IsTuRegisterModbusCommand(CardDataElement.ModbusCommandCode);

        public bool IsReadOnlyTypeDataVisible =>
            IsTuDataFieldsVisible && !IsBoTypeChoiceEditable;

        public virtual bool IsBoTypeChoiceEditable => false;

        /// <summary>
        /// Index into BoTypeChoiceList: 1 stands for type 3 (32 Bit Signed) and 0 for every other
        /// type.
        /// </summary>
        public int BoTypeChoiceIndex
        {
            get
            {
                return TypeData == 3 ? 1 : 0;
            }
            set
            {
                // Any index other than 1 stores type 2 (32 Bit Unsigned).
                TypeData = value == 1
                    ? 3
                    : 2;
            }
        }

        public string[] CommandTIList { get; } = { "03", "04" };
        public string[] CommandTUList { get; } = { "05", "06" };

        /// <summary>
        /// Indexed by TypeData (0–7), so this order must match the codes stored in bits 2–4.
        /// </summary>
        public string[] TypeDataList { get; } =
        {
            "16 Bit Unsigned",
            "16 Bit Signed",
            "32 Bit Unsigned",
            "32 Bit Signed",
            "64 Bit Unsigned",
            "64 Bit Signed",
            "32 Bit Float",
            "64 Bit Double"
        };

        /// <summary>
        /// Indexed by ByteOrder (0–3), the value held in bits 0–1.
        /// </summary>
        public string[] ByteOrderList { get; } =
        {
            "Big-endian",
            "Little-endian",
            "Big-endian byte-swap",
            "Little-endian byte-swap"
        };

        public string[] BoTypeChoiceList { get; } =
        {
            "32 Bit Unsigned",
            "32 Bit Signed"
        };

        /// <summary>
        /// Data type index read from bits 2–4 of DataEncodingTypeCode; example: code 0x0D gives
        /// (0x0D &gt;&gt; 2) &amp; 7 = 3.
        /// </summary>
        public int TypeData
        {
            get
            {
                if(CardDataElement == null)
                    return 0;

                return (CardDataElement.DataEncodingTypeCode >> 2) & 0x07;
            }
            set
            {
                if(CardDataElement == null)
                    return;

                // TU rows without the signed/unsigned choice keep the server type: the write is
                // dropped and the notification restores the bound value.
                if(CardDataElement?.ElementTypeIdentifier == (byte)CardDataElementEnum.TUData &&
                    !IsBoTypeChoiceEditable)
                {
                    NotifyPropertyChanged(nameof(TypeData));
                    return;
                }

                int dataTypeToStore;
                if(CardDataElement?.ElementTypeIdentifier == (byte)CardDataElementEnum.TUData &&
                    IsBoTypeChoiceEditable)
                {
                    // Editable TU rows allow only 32-bit integer types: 3 stays 3 and any other
                    // value becomes 2.
                    dataTypeToStore = value == 3
                        ? 3
                        : 2;
                }
                else
                {
                    dataTypeToStore = value;
                }

                // Clears bits 2–4, keeps bits 0–1 and 5–7, then ORs in the new type. Example: code
                // 0x0D with type 6 becomes 0x01, then 0x01 | 0x18 = 0x19.
                CardDataElement.DataEncodingTypeCode = (byte)(CardDataElement.DataEncodingTypeCode & 0xE3);
                CardDataElement.DataEncodingTypeCode = (byte)(CardDataElement.DataEncodingTypeCode | ((dataTypeToStore & 0x07) << 2));
                // 16-bit types fit in a single register, so the byte order is reset to big-endian.
                if(TypeData < 2)
                {
                    ByteOrder = (int)ByteOrdering.big_endian;
                }
                NotifyPropertyChanged(nameof(TypeData));
                // IsByteOrderEnabled and BoTypeChoiceIndex are derived from TypeData, so they are
                // refreshed as well.
                NotifyPropertyChanged(nameof(IsByteOrderEnabled));
                NotifyPropertyChanged(nameof(ByteOrder));
                NotifyPropertyChanged(nameof(BoTypeChoiceIndex));
            }
        }

        public int CountBytes
        {
            get
            {
                // For every type index from 0 to 7, this returns the same 1, 2 or 4 as
                // GetRegisterCountByTypeData.
                switch(TypeData)
                {
                    case 0:
                    case 1:
                        return 1;
                    case 4:
                    case 5:
                    case 7:
                        return 4;
                    default:
                        return 2;
                }
            }
        }

        /// <summary>
        /// TI rows and TU rows with a register command are sized by their data type; example:
        /// TypeData 7 (64 Bit Double) gives 4. Coil TU rows, TS rows and rows without a card
        /// element use 1.
        /// </summary>
        public int RegisterCount
        {
            get
            {
                if(CardDataElement == null)
                    return 1;

                switch(CardDataElement.ElementTypeIdentifier)
                {
                    case (byte)CardDataElementEnum.TIData:
                        return GetRegisterCountByTypeData(TypeData);
                    case (byte)CardDataElementEnum.TUData when IsTuRegisterModbusCommand(ModbusCommand):
                        return GetRegisterCountByTypeData(TypeData);
                    default:
                        return 1;
                }
            }
        }

        /// <summary>Число Modbus-регистров (слов) для типа данных ТИ/ТУ.</summary>
        private static int GetRegisterCountByTypeData(int typeData)
        {
            switch(typeData)
            {
                case 0:
                case 1:
                    return 1;
                case 2:
                case 3:
                case 6:
                    return 2;
                case 4:
                case 5:
                case 7:
                    return 4;
                default:
                    return 1;
            }
        }

        public int ByteOrder
        {
            get
            {
                if(CardDataElement == null)
                    return 0;

                // Byte order index taken from bits 0–1.
                return CardDataElement.DataEncodingTypeCode & 0x03;
            }
            set
            {
                if(CardDataElement == null)
                    return;

                // Clears bits 0–1, keeps the rest, then ORs in the new order masked to two bits;
                // example: 0x19 with value 2 becomes 0x18 | 0x02 = 0x1A.
                CardDataElement.DataEncodingTypeCode = (byte)(CardDataElement.DataEncodingTypeCode & 0xFC);
                CardDataElement.DataEncodingTypeCode = (byte)(CardDataElement.DataEncodingTypeCode | (value & 0x03));
                NotifyPropertyChanged(nameof(ByteOrder));
            }
        }

        public bool IsByteOrderEnabled
        {
            get
            {
                // Byte order matters only for multi-register types, which are index 2 and above.
                return TypeData > 1;
            }
        }

        public byte ModbusCommand
        {
            get
            {
                if(CardDataElement == null)
                    return 0;

                return CardDataElement.ModbusCommandCode;
            }
            set
            {
                if(CardDataElement == null)
                    return;

                // Written straight to the card element without checking the lists; the
                // notifications refresh every binding derived from the command code.
                CardDataElement.ModbusCommandCode = value;
                NotifyPropertyChanged("ModbusCommandStr");
                NotifyPropertyChanged("ModbusCommand");
                NotifyPropertyChanged("IsTuDataFieldsVisible");
                NotifyPropertyChanged("TuCommandList");
            }
        }

        public string ToolTip_Address
        {
            get
            {
                // The ranges listed here must match the ones rejected by CheckAvalibleAddress.
                if(model.IsOffline)
                {
                    return "Начните с '0x' чтобы задать адрес в HEX\nЗарезервированные диапазоны: 0xFDE0-0xFFFF";
                }

                if(model.VersionCardData == 0)
                {
                    return "Начните с '0x' чтобы задать адрес в HEX\nЗарезервированные диапазоны: 0x1-0x2, 0x100-0x1FF, 0xFF00-0xFFFF";
                }
                else
                {
                    // Every non-zero version returns the same text as offline mode.
                    switch(model.VersionCardData)
                    {
                        default:
                            return "Начните с '0x' чтобы задать адрес в HEX\nЗарезервированные диапазоны: 0xFDE0-0xFFFF";
                    }
                }
            }
        }

        public ushort Address
        {
            get
            {
                if(CardDataElement == null)
                    return 0;

                return CardDataElement.ModbusStartAddress;
            }
            set
            {
                if(CardDataElement == null)
                    return;

                // A reserved address is rejected and the previous value kept; example: online with
                // card data version 0, 0x150 falls in 0x100–0x1FF and is refused.
                if(CheckAvalibleAddress(value))
                {
                    CardDataElement.ModbusStartAddress = value;
                }
                else
                {
                    Dialogs.ErrorModalDialog.ShowErrorMessage($"Ошибка изменения адресов\n{value}(0х{value.ToString("X2")}) - данный адрес зарезервирован");
                }

                // Raised in both branches, so after a rejection the bound field shows the stored
                // value again.
                NotifyPropertyChanged("Address");
                NotifyPropertyChanged("ToolTip_Address");
            }
        }

        /// <summary>
        /// Returns true when the value lies outside the reserved ranges for the current mode.
        /// Offline mode and any card version other than 0 reserve 0xFDE0–0xFFFF; version 0 reserves
        /// 0x1–0x2, 0x100–0x1FF and 0xFF00–0xFFFF. Address 0 is never reserved.
        /// </summary>
        public bool CheckAvalibleAddress(ushort value)
        {
            if(model.IsOffline == true)
            {
                //Диапазон значений
                bool check1 = 0xFDE0 <= value && value <= 0xFFFF;

                return !check1;
            }
            else
            {
                switch(model?.VersionCardData)
                {
                    case 0:
                        bool check1 = 0x1 <= value && value <= 0x2;
                        bool check2 = 0x100 <= value && value <= 0x1FF;
                        bool check3 = 0xFF00 <= value && value <= 0xFFFF;

                        return !(check1 || check2 || check3);
                    default:
                        bool checkOZU = 0xFDE0 <= value && value <= 0xFFFF;
                        return !checkOZU;
                }
            }
        }

        /// <summary>
        /// Zero when no card element is attached.
        /// </summary>
        public UInt32 Id => CardDataElement?.UniqueSignalIdentifier ?? 0;
        /// <summary>
        /// Calls the virtual GetName, so each wrapper supplies its own label.
        /// </summary>
        public string Name => GetName();

        #endregion

        #region Методы

        /// <summary>
        /// Hook for wrappers to copy their signal identifier into the card element (for TU rows,
        /// also the command and the encoding); the base does nothing.
        /// </summary>
        public virtual void GetIDs() { }

        public virtual string GetName()
        {
            return "";
        }

        /// <summary>
        /// Checks only the low 16 bits; example: 0x00018003 gives 0x8003, which lies within
        /// 0x8002–0x8004.
        /// </summary>
        public static bool IsFlexibleLogicTcId(uint signalId)
        {
            uint motherCode = signalId & 0xFFFF;
            return motherCode >= 0x8002 &&
                motherCode <= 0x8004;
        }

        public static bool IsTuCoilModbusCommand(byte modbusCommandCode)
        {
            return modbusCommandCode == (byte)CommandType.ForceSingleCoil ||
                modbusCommandCode == (byte)CommandType.ForceMultipleCoils;
        }

        public static byte GetTuServerCommandCode(uint signalId)
        {
            // Only the low byte of the signal identifier selects the command.
            byte motherCode = (byte)(signalId & 0xFF);

            switch(motherCode)
            {
                case 2:
                case 19:
                    return (byte)CommandType.ForceSingleCoil;
                case 21:
                    return (byte)CommandType.ForceMultipleCoils;
                default:
                    // Other codes get a register command, and a multi-register one when the server
                    // type index is above 1. Example: low byte 23 gives encoding 8, which is type
                    // 2, so PresetMultipleRegisters. Unknown codes give encoding 0 and
                    // PresetSingleRegister.
                    byte dataEncoding = GetTuServerDataEncodingTypeCode(signalId);
                    if(dataEncoding != 0 &&
                        ((dataEncoding >> 2) & 0x07) > 1)
                    {
                        return (byte)CommandType.PresetMultipleRegisters;
                    }
                    return (byte)CommandType.PresetSingleRegister;
            }
        }

        /// <summary>
        /// Fixed server encodings chosen by the low byte of the signal identifier, all with byte
        /// order 0 in bits 0–1: 12 is type 3 (32 Bit Signed), 8 is type 2 (32 Bit Unsigned) and 24
        /// is type 6 (32 Bit Float). Any other code gives 0.
        /// </summary>
        public static byte GetTuServerDataEncodingTypeCode(uint signalId)
        {
            byte motherCode = (byte)(signalId & 0xFF);

            switch(motherCode)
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

        public static bool IsTuRegisterModbusCommand(byte modbusCommandCode)
        {
            return modbusCommandCode == (byte)CommandType.PresetSingleRegister ||
                modbusCommandCode == (byte)CommandType.PresetMultipleRegisters;
        }

        /// <summary>
        /// Z101.В.005.1_0 — тип данных и порядок байт ТУ только у клиента.
        /// </summary>
        public static void ApplyTuClientDataEncoding(
            CardDataElement cardDataElement,
            byte dataEncodingTypeCode,
            bool allowUserOverrideType = false)
        {
            if(cardDataElement == null)
                return;

            // Coil commands carry no data encoding, so the whole byte is cleared.
            if(!IsTuRegisterModbusCommand(cardDataElement.ModbusCommandCode))
            {
                cardDataElement.DataEncodingTypeCode = 0;
                return;
            }

            byte serverTypeData = (byte)((dataEncodingTypeCode >> 2) & 0x07);
            byte serverByteOrder = (byte)(dataEncodingTypeCode & 0x03);
            byte clientTypeData = (byte)((cardDataElement.DataEncodingTypeCode >> 2) & 0x07);
            byte clientByteOrder = (byte)(cardDataElement.DataEncodingTypeCode & 0x03);

            // The server type wins unless the user override is allowed and the client already
            // holds a 32-bit integer type (2 or 3).
            byte encodingType = serverTypeData;
            if(allowUserOverrideType &&
                (clientTypeData == 2 ||
                clientTypeData == 3))
            {
                encodingType = clientTypeData;
            }

            // A client already using a multi-register type keeps its byte order; otherwise the
            // server's byte order applies.
            byte encodingByteOrder = clientTypeData > 1
                ? clientByteOrder
                : serverByteOrder;

            if(encodingType < 2)
            {
                encodingByteOrder = (byte)ByteOrdering.big_endian;
            }

            // Bits 5–7 are dropped. Example: with server 24 (type 6, order 0) and client 0x0D
            // (type 3, order 1), the result is 0x0D with override and (6 << 2) | 1 = 25 without
            // it.
            cardDataElement.DataEncodingTypeCode = (byte)(encodingType << 2 | encodingByteOrder & 0x03);
        }

        public static string FormatModbusCommandDisplay(byte modbusCommandCode)
        {
            // Unlisted codes fall back to two decimal digits; for example, 7 becomes "07".
            return ModbusCommandTypeList.FirstOrDefault(x => x.Value == modbusCommandCode)?.DisplayName
                ?? modbusCommandCode.ToString("D2");
        }

        public static string GetTuServerCommandDisplay(uint signalId)
        {
            // Gives the label of the command the server uses for this signal; example: low byte 2
            // gives the single-coil command's label.
            return FormatModbusCommandDisplay(GetTuServerCommandCode(signalId));
        }

        #endregion
    }
}
