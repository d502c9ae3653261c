/*
 * Models one signal group as a variable-length record: a 45-byte fixed header followed by a UTF-8
 * group name with a terminating zero byte. The record begins with its own 2-byte total length.
 * Numeric settings are exposed twice: as floats for serialisation and as strings for editing,
 * where NaN means "not set" and shows as "-". DataType drives which selection lists and settings
 * apply, and assigning it wipes the ASDU choices. For that reason, FromByteArray must set DataType
 * before reading the bytes that follow it. Most properties are plain auto-properties that raise no
 * notification, so callers refresh bindings through UpdateData or the reset methods.
 */
using System;
using System.Text;
using DeviceConfiguration.Utils;

namespace Configuration.Sections
{
    public class ConfigurationGroup : Notifier
    {
        private byte dataType;

        /// <summary>
        /// Recomputed from GroupName on every read. For example, the default name "ТС" has two
        /// Cyrillic letters of 2 UTF-8 bytes each, which plus the terminator gives 5 bytes and a
        /// length of 50. The ushort cast wraps if the name exceeds 65490 bytes.
        /// </summary>
        public ushort FullLength
        {
            get
            {
                var rawStringBytes = Encoding.UTF8.GetBytes(GroupName + "\x00");
                return (ushort)(45 + rawStringBytes.Length);
            }
        }
        public byte GroupIdentifier { get; set; }

        /// <summary>
        /// Every assignment calls ClearAllTypes, even one that repeats the current value, so
        /// setting DataType always discards the ASDU selections and group numbers.
        /// </summary>
        public byte DataType
        {
            get
            {
                return dataType;
            }
            set
            {
                dataType = value;
                ClearAllTypes();
            }
        }

        /// <summary>
        /// Zeroes all seven ASDU type bytes and both group numbers. For DataType 3, the only type
        /// for which scale and sporadic settings are offered, it keeps the limits and sets
        /// AbsoluteAperture to 100. For every other type it resets those settings to NaN with a
        /// scale of 1.
        /// </summary>
        public void ClearAllTypes()
        {  
            CyclicTransmissionASDUType = 0;
            BackgroundScanningASDUType = 0;
            SporadicTransmissionASDUType = 0;
            GeneralSurveyASDUType = 0;
            CounterSurveyASDUType = 0;
            GroupSurveyASDUType = 0;
            CounterGroupSurveyASDUType = 0;
            GroupSurveyASDU = 0;
            CounterGroupSurveyASDU = 0;
            
            if (this.DataType != 3)
                ClearSporadicAndScaleSettings();
            else
                AbsoluteAperture = 100;

            // A null property name is the INotifyPropertyChanged convention for "all properties
            // changed", so every binding rereads.
            NotifyPropertyChanged(null);
        }

        /// <summary>
        /// Needed after assigning the auto-properties below, because they raise no notification of
        /// their own.
        /// </summary>
        public void UpdateData()
        {
            NotifyPropertyChanged(null);
        }

        /// <summary>
        /// Raises no notification itself and relies on its caller (ClearAllTypes) to notify
        /// afterwards.
        /// </summary>
        public void ClearSporadicAndScaleSettings()
        {
            UpperLimit = float.NaN;
            LowerLimit = float.NaN;
            ScaleFactor = 1f;
            LowerBoundary = float.NaN;
            UpperBoundary = float.NaN;
            AbsoluteAperture = float.NaN;
            RelativeAperture = float.NaN;
        }

        /// <summary>
        /// Refreshes only the BackgroundScanningPeriod binding, not the other values.
        /// </summary>
        public void UpdateValuesView()
        {
            NotifyPropertyChanged("BackgroundScanningPeriod");
        }

        /// <summary>
        /// Each of these is written to the record as a single byte. A value of 0 is what every
        /// reset method uses for "no ASDU selected".
        /// </summary>
        public byte CyclicTransmissionASDUType { get; set; }
        public byte BackgroundScanningASDUType { get; set; }
        public byte SporadicTransmissionASDUType { get; set; }
        public byte GeneralSurveyASDUType { get; set; }
        public byte CounterSurveyASDUType { get; set; }
        public byte GroupSurveyASDUType { get; set; }
        public byte CounterGroupSurveyASDUType { get; set; }
        /// <summary>
        /// NaN marks an unset value; the matching *Str property displays it as "-".
        /// </summary>
        public float UpperLimit { get; set; } = float.NaN;
        public float LowerLimit { get; set; } = float.NaN;
        public float ScaleFactor { get; set; } = 1.0f;
        public float LowerBoundary { get; set; } = float.NaN;
        public float UpperBoundary { get; set; } = float.NaN;
        public ushort CyclicTransmissionPeriod { get; set; }
        public ushort BackgroundScanningPeriod { get; set; }
        public float AbsoluteAperture { get; set; } = float.NaN;
        public float RelativeAperture { get; set; } = float.NaN;
        public byte GroupSurveyASDU { get; set; } = 0x00;
        public byte CounterGroupSurveyASDU { get; set; } = 0x00;

        /// <summary>
        /// Only DataType 3 enables the scale and sporadic settings; this matches the branch in
        /// ClearAllTypes.
        /// </summary>
        public bool IsSettignsScaleAndSporadicAvalible => this.DataType == 3;

        /// <summary>
        /// The getter formats with the current culture and returns "-" for NaN. In the setter, any
        /// text that float.TryParse rejects in the current culture leaves NaN, and that includes
        /// "-" and empty text. For example, "12.5" gives 12.5 where '.' is the decimal separator. A
        /// null value throws from Trim.
        /// </summary>
        public string UpperLimitStr
        {
            get
            {
                if (!float.IsNaN(UpperLimit))
                    return UpperLimit.ToString();
                else
                    return "-";
            }
            set
            {
                if (value.Trim(' ') == "-")
                    UpperLimit = float.NaN;

                if (float.TryParse(value, out float temp))
                    UpperLimit = temp;
                else
                    UpperLimit = float.NaN;

                // Notifies only this string property; bindings to UpperLimit itself are not told
                // of the change.
                NotifyPropertyChanged("UpperLimitStr");
            }
        }

        /// <summary>
        /// Same display and parse rules as UpperLimitStr, applied to LowerLimit.
        /// </summary>
        public string LowerLimitStr
        {
            get
            {
                if (!float.IsNaN(LowerLimit))
                    return LowerLimit.ToString();
                else
                    return "-";
            }
            set
            {
                if (value.Trim(' ') == "-")
                    LowerLimit = float.NaN;

                if (float.TryParse(value, out float temp))
                    LowerLimit = temp;
                else
                    LowerLimit = float.NaN;

                NotifyPropertyChanged("LowerLimitStr");
            }
        }

        /// <summary>
        /// Same display and parse rules as UpperLimitStr, applied to LowerBoundary.
        /// </summary>
        public string LowerBoundaryStr
        {
            get
            {
                if (!float.IsNaN(LowerBoundary))
                    return LowerBoundary.ToString();
                else
                    return "-";
            }
            set
            {
                if (value.Trim(' ') == "-")
                    LowerBoundary = float.NaN;

                if (float.TryParse(value, out float temp))
                    LowerBoundary = temp;
                else
                    LowerBoundary = float.NaN;

                NotifyPropertyChanged("LowerBoundaryStr");
            }
        }

        /// <summary>
        /// Same display and parse rules as UpperLimitStr, applied to UpperBoundary.
        /// </summary>
        public string UpperBoundaryStr
        {
            get
            {
                if (!float.IsNaN(UpperBoundary))
                    return UpperBoundary.ToString();
                else
                    return "-";
            }
            set
            {
                if (value.Trim(' ') == "-")
                    UpperBoundary = float.NaN;

                if (float.TryParse(value, out float temp))
                    UpperBoundary = temp;
                else
                    UpperBoundary = float.NaN;

                NotifyPropertyChanged("UpperBoundaryStr");
            }
        }

        /// <summary>
        /// Same display and parse rules as UpperLimitStr, applied to AbsoluteAperture.
        /// </summary>
        public string AbsoluteApertureStr
        {
            get
            {
                if (!float.IsNaN(AbsoluteAperture))
                    return AbsoluteAperture.ToString();
                else
                    return "-";
            }
            set
            {
                if (value.Trim(' ') == "-")
                    AbsoluteAperture = float.NaN;

                if (float.TryParse(value, out float temp))
                    AbsoluteAperture = temp;
                else
                    AbsoluteAperture = float.NaN;

                NotifyPropertyChanged("AbsoluteApertureStr");
            }
        }

        /// <summary>
        /// Same display and parse rules as UpperLimitStr, applied to RelativeAperture.
        /// </summary>
        public string RelativeApertureStr
        {
            get
            {
                if (!float.IsNaN(RelativeAperture))
                    return RelativeAperture.ToString();
                else
                    return "-";
            }
            set
            {
                if (value.Trim(' ') == "-")
                    RelativeAperture = float.NaN;

                if (float.TryParse(value, out float temp))
                    RelativeAperture = temp;
                else
                    RelativeAperture = float.NaN;

                NotifyPropertyChanged("RelativeApertureStr");
            }
        }

        /// <summary>
        /// Default name, serialised as 4 UTF-8 bytes plus a terminator.
        /// </summary>
        private string groupName = "ТС";
        public string GroupName
        {
            get
            {
                return groupName;
            }
            set
            {
                groupName = value;
                NotifyPropertyChanged("GroupName");
            }
        }

        /// <summary>
        /// Indexes DataTypeList directly, so DataType values 0 to 4 map to its five entries and any
        /// larger value throws IndexOutOfRangeException.
        /// </summary>
        public string DataTypeStr => DataTypeList[this.DataType];

        public string[] DataTypeList { get; } = new string[] { "ТС: M_SP", "ТС: M_DP", "ТИ: M_BO", "ТИ: M_ME", "ТИ: M_IT" };

        /// <summary>
        /// Returns the list matching DataType 0 to 4 and returns the same array instance each time.
        /// Any other type gets a fresh single-entry "-" list.
        /// </summary>
        public string[] CotList
        {
            get
            {
                switch (this.DataType)
                {
                    case 0: return SPCombo;
                    case 1: return DPCombo;
                    case 2: return BOCombo;
                    case 3: return MECombo;
                    case 4: return ITCombo;
                    default: return new string[] { "-" };
                }
            }
        }

        /// <summary>
        /// Entry 0 of each list is "-", meaning no selection.
        /// </summary>
        public string[] SPCombo { get; } = new string[] { "-", "1:M_SP_NA_1", "30:M_SP_TB_1" };
        public string[] DPCombo { get; } = new string[] { "-", "3:M_DP_NA_1", "31:M_DP_TB_1" };
        public string[] BOCombo { get; } = new string[] { "-", "7:M_BO_NA_1", "33:M_BO_TB_1" };
        public string[] MECombo { get; } = new string[] { "-", "13:M_ME_NC_1", "36:M_ME_TF_1" };
        public string[] ITCombo { get; } = new string[] { "-", "15:M_IT_NA_1", "37:M_IT_TB_1" };

        /// <summary>
        /// Offers the counter list only for DataType 4, consistent with IsCounterAvalible.
        /// </summary>
        public string[] CotCounterList
        {
            get
            {
                if (this.DataType == 4)
                    return ITCombo;
                else
                    return new string[] { "-"};
            }
        }
        public bool IsCounterAvalible => this.DataType == 4;



        /// <summary>
        /// Seventeen entries: "-" followed by groups 1 to 16.
        /// </summary>
        public string[] COTGroupList { get; } = new string[] {"-", "1: COT=21", "2: COT=22", "3: COT=23", "4: COT=24",
                                                                   "5: COT=25", "6: COT=26", "7: COT=27", "8: COT=28",
                                                                   "9: COT=29", "10: COT=30", "11: COT=31", "12: COT=32",
                                                                   "13: COT=33", "14: COT=34", "15: COT=35", "16: COT=36"};

        /// <summary>
        /// Five entries: "-" followed by counter groups 1 to 4.
        /// </summary>
        public string[] COTGroupCounterList { get; } = new string[] { "-", "1: COT=38", "2: COT=39",
                                                                   "3: COT=40", "4: COT=41" };

        private bool isVisibleInSettings = true;
        /// <summary>
        /// The setter returns early on an unchanged value, so repeated assignments raise no
        /// notification.
        /// </summary>
        public bool IsVisibleInSettings
        {
            get
            {
                return isVisibleInSettings;
            }
            set
            {
                if (isVisibleInSettings == value)
                    return;
                isVisibleInSettings = value;
                NotifyPropertyChanged("IsVisibleInSettings");
            }
        }

        /// <summary>
        /// Expects the whole record at offset, with bounds left unchecked. Bytes 0-1 hold the total
        /// length, 2-10 the identifier, data type and ASDU bytes, 11-42 the floats and periods,
        /// 43-44 the group numbers, and 45 onward the name.
        /// </summary>
        public DeviceConfiguration.CfgResultCode FromByteArray(uint version, byte[] bytes, int offset)
        {
            GroupIdentifier = bytes[2 + offset];
            // This must stay before the following reads, because the DataType setter calls
            // ClearAllTypes. Moving it later would zero the parsed ASDU bytes and group numbers
            // and reset the limits.
            DataType = bytes[3 + offset];
            CyclicTransmissionASDUType = bytes[4 + offset];
            BackgroundScanningASDUType = bytes[5 + offset];
            SporadicTransmissionASDUType = bytes[6 + offset];
            GeneralSurveyASDUType = bytes[7 + offset];
            CounterSurveyASDUType = bytes[8 + offset];
            GroupSurveyASDUType = bytes[9 + offset];
            CounterGroupSurveyASDUType = bytes[10 + offset];
            UpperLimit = BitConverter.ToSingle(bytes, 11 + offset);
            LowerLimit = BitConverter.ToSingle(bytes, 15 + offset);
            ScaleFactor = BitConverter.ToSingle(bytes, 19 + offset);
            LowerBoundary = BitConverter.ToSingle(bytes, 23 + offset);
            UpperBoundary = BitConverter.ToSingle(bytes, 27 + offset);
            CyclicTransmissionPeriod = BitConverter.ToUInt16(bytes, 31 + offset);
            BackgroundScanningPeriod = BitConverter.ToUInt16(bytes, 33 + offset);
            AbsoluteAperture = BitConverter.ToSingle(bytes, 35 + offset);
            RelativeAperture = BitConverter.ToSingle(bytes, 39 + offset);
            GroupSurveyASDU = bytes[43 + offset];
            CounterGroupSurveyASDU = bytes[44 + offset];

            // The name takes whatever the length prefix leaves after the 45-byte header. For
            // example, a length of 50 gives 5 name bytes, and Trim drops the terminator. A length
            // below 45 makes GetString throw.
            int fullLength = BitConverter.ToUInt16(bytes, 0 + offset);
            GroupName = Encoding.UTF8.GetString(bytes, 45 + offset, fullLength - 45).Trim('\0');

            return DeviceConfiguration.CfgResultCode.SUCCESS;
        }

        /// <summary>
        /// Writes the same offsets FromByteArray reads. NaN floats are passed through Math.Abs
        /// before writing, which leaves them NaN.
        /// </summary>
        public byte[] ToByteArray()
        {
            // Sized by FullLength, so the name bytes plus the terminator exactly fill the space
            // after byte 45.
            byte[] rawData = new byte[FullLength];

            // Length of the group section in bytes
            Array.Copy(BitConverter.GetBytes(FullLength), 0, rawData, 0, 2);
            // Group identifier
            rawData[2] = GroupIdentifier;
            // Data type
            rawData[3] = DataType;
            //ASDU for cyclic sending
            rawData[4] = CyclicTransmissionASDUType;
            // ASDU for background scan
            rawData[5] = BackgroundScanningASDUType;
            // ASDU for spontaneous sending
            rawData[6] = SporadicTransmissionASDUType;
            // ASDU for sending response to the general request
            rawData[7] = GeneralSurveyASDUType;
            // ASDU for sending response to the counter request
            rawData[8] = CounterSurveyASDUType;
            // ASDU for sending response to the group request
            rawData[9] = GroupSurveyASDUType;
            // ASDU for sending response to the counter group request
            rawData[10] = CounterGroupSurveyASDUType;

            // Upper limit
            Array.Copy(BitConverter.GetBytes(float.IsNaN(UpperLimit) ? Math.Abs(UpperLimit) : UpperLimit), 0, rawData, 11, 0x4);
            // Lower limit
            Array.Copy(BitConverter.GetBytes(float.IsNaN(LowerLimit) ? Math.Abs(LowerLimit) : LowerLimit), 0, rawData, 15, 0x4);
            // Scale factor
            Array.Copy(BitConverter.GetBytes(ScaleFactor), 0, rawData, 19, 0x4);
            // Lower boundary
            Array.Copy(BitConverter.GetBytes(float.IsNaN(LowerBoundary) ? Math.Abs(LowerBoundary) : LowerBoundary), 0, rawData, 23, 0x4);
            // Upper boundary
            Array.Copy(BitConverter.GetBytes(float.IsNaN(UpperBoundary) ? Math.Abs(UpperBoundary) : UpperBoundary), 0, rawData, 27, 0x4);
            // Cyclic transmission period
            Array.Copy(BitConverter.GetBytes(CyclicTransmissionPeriod), 0, rawData, 31, 0x2);
            // Background scanning period
            Array.Copy(BitConverter.GetBytes(BackgroundScanningPeriod), 0, rawData, 33, 0x2);
            // Absolute aperture
            Array.Copy(BitConverter.GetBytes(float.IsNaN(AbsoluteAperture) ? Math.Abs(AbsoluteAperture) : AbsoluteAperture), 0, rawData, 35, 0x4);
            // Relative aperture
            Array.Copy(BitConverter.GetBytes(float.IsNaN(RelativeAperture) ? Math.Abs(RelativeAperture) : RelativeAperture), 0, rawData, 39, 4);
            // Group number for sending response to the group request
            rawData[43] = GroupSurveyASDU;
            // Group number for sending response to the counter group request
            rawData[44] = CounterGroupSurveyASDU;

            // Group name, asciiz
            Encoding.UTF8.GetBytes(GroupName + "\x00").CopyTo(rawData, 45);

            return rawData;
        }

        /// <summary>
        /// Resets the transfer settings to unset (NaN or 0) and the scale to 1. It leaves DataType,
        /// the ASDU type bytes and GroupName untouched.
        /// </summary>
        public void ResetToDefaultTransfer()
        {
            //group section
            UpperLimit = float.NaN;
            LowerLimit = float.NaN;
            ScaleFactor = 1.0f;
            LowerBoundary = float.NaN;
            UpperBoundary = float.NaN;
            CyclicTransmissionPeriod = 0;
            BackgroundScanningPeriod = 0;
            AbsoluteAperture = float.NaN;
            RelativeAperture = float.NaN;
            GroupSurveyASDU = 0;
            CounterGroupSurveyASDU = 0;

            NotifyPropertyChanged(null);
        }

        /// <summary>
        /// Clears only the ASDU selections and group numbers. Unlike ClearAllTypes, it never
        /// touches limits, scale or apertures.
        /// </summary>
        public void ResetToDefaultDataSets()
        {
            CyclicTransmissionASDUType = 0;
            BackgroundScanningASDUType = 0;
            SporadicTransmissionASDUType = 0;
            GeneralSurveyASDUType = 0;
            CounterSurveyASDUType = 0;
            GroupSurveyASDUType = 0;
            CounterGroupSurveyASDUType = 0;

            GroupSurveyASDU = 0;
            CounterGroupSurveyASDU = 0;

            NotifyPropertyChanged(null);
        }

        /// <summary>
        /// Uses infinities rather than NaN for limits, boundaries and apertures. The string
        /// properties therefore show infinity instead of "-", and the infinities are serialised as
        /// written.
        /// </summary>
        public void ResetToDefaultAll()
        {
            //asdu section
            CyclicTransmissionASDUType = 0;
            BackgroundScanningASDUType = 0;
            SporadicTransmissionASDUType = 0;
            GeneralSurveyASDUType = 0;
            CounterSurveyASDUType = 0;
            GroupSurveyASDUType = 0;
            CounterGroupSurveyASDUType = 0;

            //group section
            UpperLimit = float.PositiveInfinity;
            LowerLimit = float.NegativeInfinity;
            ScaleFactor = 1.0f;
            LowerBoundary = float.NegativeInfinity;
            UpperBoundary = float.PositiveInfinity;
            CyclicTransmissionPeriod = 0;
            BackgroundScanningPeriod = 0;
            AbsoluteAperture = float.PositiveInfinity;
            RelativeAperture = float.PositiveInfinity;
            GroupSurveyASDU = 0;
            CounterGroupSurveyASDU = 0;

            NotifyPropertyChanged(null);
        }
    }
}
