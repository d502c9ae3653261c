/*
 * Describes one serial line offered for scanning: whether it is checked, its index, and the slave
 * address range and ASDU address range to scan. Name, NamePort and IsClient are read live from the
 * wrapped SerialLinesConfig, which the constructor stores and every later read relies on. Setting
 * Range or RangeASDU re-parses both ranges into the public minValue/maxValue and
 * minValueASDU/maxValueASDU fields. An unusable range is replaced by its default text, and that
 * assignment re-enters the setter and parses again.
 */
using Configuration.Sections;
using DeviceConfiguration.Sections;
using Helpers;
using System;
using System.Linq;

namespace ELRITOR.Model.HibiscusModels
{
    public class PortsAndRangeOfAdress : Notifier
    {
        private bool isChecked;
        private byte index;
        private string name;
        /// <summary>
        /// Text and number defaults agree: "1-247" corresponds to minValue 1 and maxValue 247.
        /// </summary>
        private string range = "1-247";

        private SerialLinesConfig serialLinesConfig;


        public ushort minValueASDU = 1;
        public ushort maxValueASDU = 65535;
        private string rangeASDU = "1-65535";

        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                isChecked = value;
                NotifyPropertyChanged("IsChecked");
            }
        }

        public bool IsClient
        {
            // True when the line's short protocol text contains "master". The comparison is
            // case-sensitive.
            get { return serialLinesConfig.ProtocolStringShort.Contains("master"); }
        }

        public byte Index
        {
            get { return index; }
            set
            {
                index = value;
                NotifyPropertyChanged("Index");
            }
        }
        public string Name
        {
            // Computed on every read from Index and the protocol short string. With Index 2, the
            // result is "2 - " followed by that string.
            get { return $"{Index} - {serialLinesConfig.ProtocolStringShort}"; }
            set
            {
                name = value;
                NotifyPropertyChanged("Name");
            }
        }

        public string NamePort { get { return serialLinesConfig.Name; } }

        public string Range
        {
            get { return range; }
            set
            {
                range = value;
                NotifyPropertyChanged("Range");
                ParseRange();
            }
        }

        public bool IsASDUEnabled
        {
            // Only an ApplicationProtocolCode of 1 disables the ASDU range. Any other code enables
            // it.
            get => !(serialLinesConfig.ApplicationProtocolCode == 1);
        }

        public string RangeASDU
        {
            get { return rangeASDU; }
            set
            {
                rangeASDU = value;
                NotifyPropertyChanged("RangeASDU");
                ParseRange();
            }
        }

        public ushort minValue = 1;
        public ushort maxValue = 247;

        public PortsAndRangeOfAdress(byte index, SerialLinesConfig _serialLinesConfig)
        {
            Index = index;
            serialLinesConfig = _serialLinesConfig;
        }

        /// <summary>
        /// Range "10-20" gives minValue 10 and maxValue 20. Text without exactly one dash, such as
        /// "5", leaves the fields unchanged. Each bound is checked against 1..247, and the ASDU
        /// bounds against 1..65535; the first bound may not exceed the second.
        /// </summary>
        private void ParseRange()
        {
            if (!string.IsNullOrEmpty(Range))
            {
                string[] rangeValues = Range.Split('-');
                if (rangeValues.Length == 2)
                {
                    ushort val1_;
                    ushort val2_;
                    if (ushort.TryParse(rangeValues[0].Trim(), out val1_) && ushort.TryParse(rangeValues[1].Trim(), out val2_) && IsValidRange(val1_, val2_))
                    {
                        minValue = val1_;
                        maxValue = val2_;
                    }
                    else
                    {
                        // Assigning Range re-runs ParseRange on "1-247". That run sets minValue to
                        // 1 and maxValue to 247, so the zeros do not remain once the setter
                        // returns.
                        minValue = 0;
                        maxValue = 0;
                        Range = "1-247";
                    }
                }
            }

            // The ASDU range is parsed on every call, including calls started by the Range setter.
            // While ASDU is disabled, its fields keep their last values.
            if (IsASDUEnabled)
            {
                if (!string.IsNullOrEmpty(RangeASDU))
                {
                    string[] rangeValues = RangeASDU.Split('-');
                    if (rangeValues.Length == 2)
                    {
                        ushort val1_;
                        ushort val2_;
                        if (ushort.TryParse(rangeValues[0].Trim(), out val1_) && ushort.TryParse(rangeValues[1].Trim(), out val2_) && IsValidRangeASDU(val1_, val2_))
                        {
                            minValueASDU = val1_;
                            maxValueASDU = val2_;
                        }
                        else
                        {
                            minValueASDU = 0;
                            maxValueASDU = 0;
                            RangeASDU = "1-65535";
                        }
                    }
                }
            }
        }
        private bool IsValidRange(int min, int max)
        {
            return min >= 1 && min <= 247 && max >= 1 && max <= 247 && min <= max;
        }
        private bool IsValidRangeASDU(int min, int max)
        {
            return min >= 1 && min <= 65535 && max >= 1 && max <= 65535 && min <= max;
        }

        /// <summary>
        /// Raises a notification for all properties. After SerialLinesConfig changes, this lets the
        /// computed Name, NamePort, IsClient and IsASDUEnabled be read again.
        /// </summary>
        public void UpdateData()
        {
            NotifyPropertyChanged(null);
        }
    }
}
