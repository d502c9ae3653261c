/*
 * Describes one expansion module and its fixed 6-byte record: type byte, UID, order, voltage byte,
 * then a 2-byte dead-range percentage. Side is derived from the type rather than stored, and
 * together with Order it drives the display names. FromByteArray also fills the image key and
 * short description from the type, while ToByteArray writes only the raw fields, so those derived
 * values are never saved. Setters raise change notifications, and UpdateData refreshes every
 * binding at once.
 */
using Helpers;
using DeviceConfiguration.Utils;
using System;
using System.Collections.Generic;

namespace Configuration.Sections
{
    /// Конфигурация модулей ВВ-МИ
    public class ElritorDINModule : Notifier
    {
        public const int ModuleRecordSize = 6;    // байт

        public ModuleType Type { get; set; }
        /// <summary>
        /// Relies on enum order: any type below Analog_4AI4AO counts as the base. The three analog
        /// types map left, and every other type, including unlisted values, maps to DiscreteRight.
        /// </summary>
        public ModuleSide Side
        {
            get
            {
                if (Type < ModuleType.Analog_4AI4AO)
                    return ModuleSide.Base;
                switch (Type)
                {
                    case ModuleType.Analog_4AI4AO:
                    case ModuleType.Analog_4AI4AO_KIS:
                    case ModuleType.Analog_8U:
                        return ModuleSide.AnalogLeft;
                    default:
                        return ModuleSide.DiscreteRight;
                }
            }
        }
        public byte UID { get; set; }
        private byte voltage;
        public byte Voltage
        {
            get => voltage;
            set
            {
                voltage = value;
                NotifyPropertyChanged(nameof(Voltage));
            }
        }

        /// <summary>
        /// Appends the voltage in parentheses, or nothing when GetVoltage yields null, which is
        /// always the case for analog modules.
        /// </summary>
        private string VoltageString => GetVoltage() == null ? "" : $" ({GetVoltage()})";

        private byte order;
        public byte Order
        {
            get => order;
            set
            {
                order = value;
                NotifyPropertyChanged(nameof(Order));
                // Name is built from Order, so bindings to Name are told to refresh too.
                NotifyPropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// Order 0 leaves the number off, giving just the side description, while Order 3 appends
        /// "3".
        /// </summary>
        public string Name => $"{Side.GetDescription()}{(Order == 0 ? "" : Order.ToString())}";
        public string FullName => $"{Side.GetDescription()}{(Order == 0 ? "" : Order.ToString())}{VoltageString}";

        /// <summary>
        /// Stays 50 until FromByteArray loads the stored value from the record's last two bytes.
        /// </summary>
        public ushort DeadRangePercent = 50;

        private string descriptionShort;
        public string DescriptionShort
        {
            get => descriptionShort;
            set
            {
                descriptionShort = value;
                NotifyPropertyChanged(nameof(DescriptionShort));
            }
        }
        public string Description => Type.GetDescription();
        public string ImageKey { get; set; }


        private string GetVoltage()
        {
            if (Side == ModuleSide.AnalogLeft)
                return null;
            return ElritorDinModuleInfo.GetStringVoltage(Type);
        }

        public void FromByteArray(byte[] bytes, int offset)
        {
            Type = (ModuleType)bytes[offset]; // enum size = 1 byte
            UID = bytes[offset + 1];
            Order = bytes[offset + 2];
            Voltage = bytes[offset + 3];
            // BitConverter uses the machine's byte order, the same order ToByteArray writes with.
            DeadRangePercent = BitConverter.ToUInt16(bytes, offset + 4);
            // These are derived from the type on load and are not part of the record.
            try
            {
                ImageKey = ElritorDinModuleInfo.GetImageKey(Type);
            }
            catch (KeyNotFoundException)
            {
                ImageKey = null;
            }
            DescriptionShort = GetShortDescriptionByType(Type);
        }

        public void ToByteArray(byte[] bytes, int offset)
        {
            bytes[offset] = (byte)Type; // enum size = 1 byte
            bytes[offset + 1] = UID;
            bytes[offset + 2] = Order;
            bytes[offset + 3] = Voltage;
            Array.Copy(BitConverter.GetBytes(DeadRangePercent), 0, bytes, offset + 4, sizeof(ushort));
        }

        /// <summary>
        /// By the INotifyPropertyChanged convention, a null name means all properties changed;
        /// ModuleDIN.UpdateModuleVariables calls this for every module.
        /// </summary>
        public void UpdateData()
        {
            NotifyPropertyChanged(null);
        }

        /// <summary>
        /// Variants that differ only in voltage share a label. Types without a case, such as base
        /// types, get null.
        /// </summary>
        private static string GetShortDescriptionByType(ModuleType type)
        {
            switch(type)
            {
                case ModuleType.Analog_4AI4AO:
                    return "4AI/4AO";
                case ModuleType.Analog_4AI4AO_KIS:
                    return "4AI/4AO KIS";
                case ModuleType.Analog_8U:
                    return "8U";
                case ModuleType.Discrete_8DI_24V:
                case ModuleType.Discrete_8DI_220V:
                    return "8DI";
                case ModuleType.Discrete_12DO:
                    return "12DO";
                case ModuleType.Discrete_18DO:
                    return "18DO";
                case ModuleType.Discrete_16DI_24V:
                case ModuleType.Discrete_16DI_220V:
                    return "16DI";
                case ModuleType.Discrete_8DI4DO_24V:
                case ModuleType.Discrete_8DI4DO_220V:
                    return "8DI/4DO";
                default:
                    return null;
            }
        }
    }

    public class ModuleIOInfo
    {
        public int DI { get; set; }
        public int DO { get; set; }
        public int AI { get; set; }
        public int AO { get; set; }
    }
}
