/*
 * Holds live monitoring data. MonitoringDevice groups a device's ElementTeleMonitoring rows, and
 * each row turns the raw value, quality byte, timestamps and codes from the controller into
 * display text. UpdateValue stores the new data and then notifies each derived string so bound
 * views refresh. Most strings branch on IsTuSignal, which is worked out from the low bits of Id.
 * Control signals show no quality or timestamps but do show an event source, while other signals
 * show quality codes, timestamps and reason codes. A zero address, timestamp or reason code always
 * shows as empty text.
 */
using ELRITOR.Model.Enums;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;

namespace ELRITOR.Model.HibiscusModels
{
    public class MonitoringModel : Notifier
    {
        public MonitoringModel()
        {

        }
    }

    /// <summary>
    /// Only IsNotExpanded and the element list raise notifications when set. NameDevice, DeviceId
    /// and Is101Device do not, so views learn of changes to them through UpdateNotifier.
    /// </summary>
    public class MonitoringDevice : Notifier
    {
        public string NameDevice
        {
            get
            {
                return nameDevice;
            }
            set
            {
                nameDevice = value;
            }
        }
        string nameDevice;

        public UInt16 DeviceId { get; set; }

        public bool Is101Device = false;

        public bool IsNotExpanded
        {
            get
            {
                return isNotExpanded;
            }
            set
            {
                isNotExpanded = value;
                NotifyPropertyChanged("IsNotExpanded");
            }
        }
        bool isNotExpanded;


        public ObservableCollection<ElementTeleMonitoring> ElementTeleMonitoringList
        {
            get
            {
                return elementTeleMonitoringList;
            }
            set
            {
                elementTeleMonitoringList = value;
                NotifyPropertyChanged("ElementTeleMonitoringList");
            }
        }
        /// <summary>
        /// Starts as an empty collection, so a new device can be enumerated and added to without a
        /// null check.
        /// </summary>
        ObservableCollection<ElementTeleMonitoring> elementTeleMonitoringList = new ObservableCollection<ElementTeleMonitoring>();

        /// <summary>
        /// Passing null as the property name signals that all properties changed, so bound views
        /// re-read every one.
        /// </summary>
        public void UpdateNotifier()
        {
            NotifyPropertyChanged(null);
        }
    }

    /// <summary>
    /// Id, name and addresses are plain auto-properties that raise no notification; only
    /// UpdateValue and UpdateNotifier announce changes.
    /// </summary>
    public class ElementTeleMonitoring : Notifier
    {
        public UInt32 Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Адрес сигнала в формате Modbus
        /// </summary>
        public UInt32 AddressModbus { get; set; }

        /// <summary>
        /// Адрес сигнала для первого 101 сервера
        /// </summary>
        public UInt32 AddressIecServ1 { get; set; }

        /// <summary>
        /// Адрес сигнала для второго 101 сервера
        /// </summary>
        public UInt32 AddressIecServ2 { get; set; }


        /// <summary>
        /// Shows the address in decimal and hex, for example 300 gives "300 (0x12C)". X2 sets a
        /// minimum of two hex digits, so 10 gives "10 (0x0A)".
        /// </summary>
        public string AddressModbusStr
        {
            get
            {
                if (AddressModbus == 0)
                    return "";

                return string.Format(
                    "{0} (0x{1:X2})",
                    AddressModbus, AddressModbus);
            }
        }
        /// <summary>
        /// IEC addresses show in decimal only, with zero shown as empty text.
        /// </summary>
        public string AddressIecServ1Str
        {
            get
            {
                if (AddressIecServ1 == 0)
                    return "";

                return string.Format(
                    "{0}",
                    AddressIecServ1);
            }
        }
        public string AddressIecServ2Str
        {
            get
            {
                if (AddressIecServ2 == 0)
                    return "";

                return string.Format(
                    "{0}",
                    AddressIecServ2);
            }
        }

        /// <summary>
        /// Rounded to three decimals on every read, for example 1.23456 shows as 1.235. _value is
        /// written only by UpdateValue.
        /// </summary>
        public double Value => Math.Round(_value, 3);

        public string ValueStr
        {
            get
            {
                switch (TypeStringView)
                {
                    // Truncates Value to int and keeps the two low bits, padded to two digits: 2.7
                    // becomes 2, which prints as "10".
                    case TypeStringView.Bit_2:
                        {
                            return Convert.ToString((int)Value & 0x03, 2).PadLeft(2, '0');
                        }
                    // Casts to uint and prints 32 binary digits in eight groups of four, so 5
                    // prints as seven "0000" groups followed by "0101".
                    case TypeStringView.Bit_32:
                        {
                            uint value = (uint)Value;
                            string binaryString = Convert.ToString(value, 2).PadLeft(32, '0');
                            return string.Join(" ", Enumerable.Range(0, 8).Select(i => binaryString.Substring(i * 4, 4)));
                        }
                    // Any other view mode prints the rounded value using the current culture's
                    // number format.
                    default:
                        {
                            return Value.ToString();
                        }
                }
            }
        }

        public TypeStringView TypeStringView { get; set; }

        /// <summary>
        /// Control signals show empty text. A zero quality byte or a Modbus signal shows "-".
        /// Otherwise each set flag adds its code in bit order, for example quality 0x0A (bits 1 and
        /// 3) gives "SB, IV". A byte with only bit 7 set matches no flag and also shows "-".
        /// </summary>
        public string QualityStr
        {
            get
            {
                if (IsTuSignal)
                {
                    return "";
                }
                if (qualitySignal == 0 || IsModbusSignal)
                {
                    return "-";
                }

                var reasons = new List<string>();

                SignalQuality quality = (SignalQuality)qualitySignal;

                if (quality.HasFlag(SignalQuality.SQ_BLOCKED))
                {
                    reasons.Add("BL");
                }
                if (quality.HasFlag(SignalQuality.SQ_SUBSTITUTED))
                {
                    reasons.Add("SB");
                }
                if (quality.HasFlag(SignalQuality.SQ_NON_TOPICAL))
                {
                    reasons.Add("NT");
                }
                if (quality.HasFlag(SignalQuality.SQ_INVALID))
                {
                    reasons.Add("IV");
                }
                if (quality.HasFlag(SignalQuality.SQ_OVERFLOW))
                {
                    reasons.Add("OF");
                }
                if (quality.HasFlag(SignalQuality.SQ_RESERVED))
                {
                    reasons.Add("RS");
                }
                if (quality.HasFlag(SignalQuality.SQ_ELAPSED_TIME_INVALID))
                {
                    reasons.Add("ET");
                }

                return reasons.Count > 0
                   ? string.Join(", ", reasons)
                   : "-";
            }
        }

        /// <summary>
        /// Black for control signals or a zero quality byte, and red for any other byte.
        /// IsModbusSignal is not consulted here, so a Modbus row with a nonzero byte is red while
        /// its text shows "-".
        /// </summary>
        public Brush QualitySignal
        {
            get
            {
                if (IsTuSignal || qualitySignal == 0)
                {
                    return Brushes.Black;
                }
                return Brushes.Red;
            }
        }

        /// <summary>
        /// Raw counts that FormatTimestamp reads as microseconds. Setting them directly does not
        /// refresh the date strings; only the full UpdateValue does.
        /// </summary>
        public UInt64 TimeStampElritor { get; set; }

        public UInt64 TimeStamp101 { get; set; }

        // Максимальное значение, которое можно передать в DateTime.AddMilliseconds
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private static readonly double MaxUnixMilliseconds = (DateTime.MaxValue - UnixEpoch).TotalMilliseconds;
        /// <summary>
        /// Reads the timestamp as microseconds since the Unix epoch and divides by 1000 to get
        /// milliseconds, so 1,000,000 becomes 01.01.1970 00:00:01:000. The result stays in UTC and
        /// is not converted to local time. Zero gives empty text. A value beyond the DateTime
        /// range, or a conversion that throws, gives "Invalid Timestamp" or "Error", except for
        /// control signals, which get empty text.
        /// </summary>
        private string FormatTimestamp(ulong timestamp)
        {
            if (timestamp == 0)
            {
                return "";
            }

            try
            {
                double milliseconds = timestamp / 1000.0;

                if (milliseconds < 0 || milliseconds > MaxUnixMilliseconds)
                {
                    return IsTuSignal ? "" : "Invalid Timestamp";
                }
                DateTime time = UnixEpoch.AddMilliseconds(milliseconds);
                return time.ToString("dd.MM.yyyy HH:mm:ss:fff");
            }
            catch
            {
                return IsTuSignal ? "" : "Error";
            }
        }

        /// <summary>
        /// Control signals return empty text before the formatter is called, so both date strings
        /// stay empty for them.
        /// </summary>
        public string DateTimeGarastr
        {
            get
            {
                if (IsTuSignal)
                {
                    return "";
                }
                return FormatTimestamp(TimeStampElritor);
            }
        }
        public string DateTime101str
        {
            get
            {
                if (IsTuSignal)
                {
                    return "";
                }
                return FormatTimestamp(TimeStamp101);
            }
        }


        public Byte ReasonCode { get; set; }

        /// <summary>
        /// Zero counts as no reason and shows empty; any other byte prints in decimal.
        /// </summary>
        public string ReasonCodeStr
        {
            get
            {
                if (ReasonCode == 0)
                {
                    return "";
                }
                return string.Format("{0}", ReasonCode);
            }
        }

        public Byte EventType { get; set; }
        /// <summary>
        /// Only control signals with a nonzero event type show a source; every other row gets empty
        /// text. A code that matches none of the listed cases prints as its decimal number.
        /// </summary>
        public string EventSourceStr
        {
            get
            {
                if (!IsTuSignal || EventType == 0)
                {
                    return ""; // Пустое значение для TELE
                }
                switch ((TuEventType)EventType)
                {
                    case TuEventType.IEC_101_EVENT: return "IEC 101";
                    case TuEventType.IEC_104_EVENT: return "IEC 104";
                    case TuEventType.MODBUS_TCP_EVENT: return "Modbus TCP";
                    case TuEventType.MODBUS_RTU_EVENT: return "Modbus RTU";
                    case TuEventType.IEC_61850: return "IEC 61850";
                    case TuEventType.FLES_LOGIC_EVENT: return "Гибкая логика";
                    default: return EventType.ToString();
                }
            }
        }

        /// <summary>
        /// Tests the lowest byte of Id first: 0x13, 0x15, 0x16, 0x17 and 0x18 mark a control
        /// signal. Otherwise the low 16 bits are compared with 0x8002, 0x8003 and 0x8004. For
        /// example, Id 0x00018003 has low byte 0x03, which matches no byte case, and low half
        /// 0x8003, so it counts.
        /// </summary>
        public bool IsTuSignal
        {
            get
            {
                UInt32 shortAddress = Id & 0x0000FFFF;
                byte ident = (byte)((uint)Id & 0x000000FF);

                switch (ident)
                {
                    case 0x13:
                    case 0x15:
                    case 0x16:
                    case 0x17:
                    case 0x18: return true;//DIS/SIS/OSM
                    default:
                        {
                            if (shortAddress == 0x8002 || shortAddress == 0x8003 || shortAddress == 0x8004)
                                return true;//DPS/OSC
                            return false;
                        }
                }
            }
        }

        /// <summary>
        /// Признак сигнала приходящего по Modbus, где технические признаки недоступны
        /// </summary>
        public bool IsModbusSignal = false;

        /// <summary>
        /// Bits of the byte held in qualitySignal, tested one by one with HasFlag. SQ_GOOD is zero
        /// and is never tested by QualityStr, which checks for zero itself.
        /// </summary>
        [Flags]
        public enum SignalQuality : byte
        {
            SQ_GOOD = 0,                     // Достоверное
            SQ_BLOCKED = 1 << 0,             // Бит 0: Заблокированное
            SQ_SUBSTITUTED = 1 << 1,         // Бит 1: Замещенное
            SQ_NON_TOPICAL = 1 << 2,         // Бит 2: Неактуальное
            SQ_INVALID = 1 << 3,             // Бит 3: Недостоверное
            SQ_OVERFLOW = 1 << 4,          // Бит 4: Переполнение
            SQ_RESERVED = 1 << 5,          // Бит 5: Резерв
            SQ_ELAPSED_TIME_INVALID = 1 << 6 // Бит 6: Прошедшее время не корректное
                                             // Бит 7 не используется
        }

        /// <summary>
        /// Raw quality byte from the last UpdateValue call. It starts at 0, which shows as "-" in
        /// black.
        /// </summary>
        byte qualitySignal;

        /// <summary>
        /// Short form for value-only updates. Timestamps, reason code and event type keep their
        /// previous values, and their strings are not re-announced.
        /// </summary>
        public void UpdateValue(double value, byte quality)
        {
            qualitySignal = quality;
            _value = value;
            NotifyPropertyChanged("Value");
            NotifyPropertyChanged("ValueStr");
            NotifyPropertyChanged("QualitySignal");
            NotifyPropertyChanged("QualityStr");
        }

        /// <summary>
        /// Writes every field before raising any notification, so each handler sees a complete row.
        /// eventType defaults to 0, which EventSourceStr shows as empty text.
        /// </summary>
        public void UpdateValue(double value, byte quality,
            UInt64 timeStampElritor, UInt64 timeStamp101, byte reasonCode, byte eventType = 0)
        {
            qualitySignal = quality;
            _value = value;
            TimeStampElritor = timeStampElritor;
            TimeStamp101 = timeStamp101;
            ReasonCode = reasonCode;
            EventType = eventType;
            NotifyPropertyChanged("Value");
            NotifyPropertyChanged("ValueStr");
            NotifyPropertyChanged("QualitySignal");
            NotifyPropertyChanged("QualityStr");
            NotifyPropertyChanged("DateTimeGarastr");
            NotifyPropertyChanged("DateTime101str");
            NotifyPropertyChanged("ReasonCodeStr");
            NotifyPropertyChanged("EventSourceStr");
        }

        public void UpdateNotifier()
        {
            NotifyPropertyChanged(null);
        }

        public byte TypeDataTI;

        double _value;
    }
}
