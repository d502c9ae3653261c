/*
 * Holds a device's protocol settings (two addresses, six 16-bit timing and aperture values and ten
 * on/off flags) as bindable properties and converts them to and from an 18-byte block. Each
 * property setter ignores an equal value and otherwise stores it, raises a change notification and
 * invokes AnyOptionChanged. FromByteArray fills the fields directly, skipping the setters, and
 * then refreshes every binding through UpdateData. ToByteArray reads through the properties and
 * writes the block in the same field order that FromByteArray reads. SessionTimeoutStr lets a view
 * edit SessionTimeout as a decimal number of tenths.
 */
using ModbusLib.Utility;
using System;
using System.Linq;
using System.Text;

namespace ELRITOR.Infrastructure.Func0x41.UserTypes
{
    /// <summary>
    /// Every property below follows one pattern. If the new value equals the stored one, the setter
    /// returns at once and nothing is signalled. Otherwise it stores the value, names the property
    /// in a change notification and then invokes AnyOptionChanged. Only SessionTimeoutStr departs
    /// from this pattern.
    /// </summary>
    public class IEC60870_5_101_V1_Parameters : Model.Notifier, IParam
    {
        /// <summary>
        ///     Поле: таймаут подтверждения
        /// </summary>
        private UInt16 ackTimeout = 50;

        /// <summary>
        ///     Событие, сигнализирующее что изменился любой параметр протоколы
        /// </summary>
        public Action AnyOptionChanged;

        /// <summary>
        /// The ten byte fields whose names end in Param each map to one bit of the flag word at
        /// offset 16. FromByteArray only ever stores 0 or 1 in them, while their setters accept any
        /// byte.
        /// </summary>
        private byte apertureValueTypeParam;
        private UInt16 asduAddress;
        private byte asduAddressParam;
        private byte causeOfTransmissionParam;

        private byte clearTransmissionBufferParam;
        private byte infoObjectAddressParam;
        /// <summary>
        /// linkAddress and asduAddress are the first two words of the block, at offsets 0 and 2.
        /// </summary>
        private UInt16 linkAddress;
        private byte linkLayerAddressParam;
        private byte measurementSideParam;

        /// <summary>
        ///     Поле: таймаут ретрансляций
        /// </summary>
        private UInt16 retryTimeout = 50;

        /// <summary>
        /// scanInterval and syncTime have no initializer, so they stay 0 until FromByteArray or a
        /// setter fills them.
        /// </summary>
        private UInt16 scanInterval;
        /// <summary>
        /// Counted in tenths, as SessionTimeoutStr shows it, so the default of 1 appears as "0.1".
        /// </summary>
        private UInt16 sessionTimeout = 1;
        private byte singleByteConfirmationParam;
        private byte sporadicMessagingParam;

        private UInt16 syncTime;
        private UInt16 tempAperture = 2;
        private byte timeZoneAccountingParam;

        public UInt16 LinkAddress
        {
            get => linkAddress;
            set
            {
                // The early return keeps a binding that writes back an unchanged value from firing
                // AnyOptionChanged.
                if (value == linkAddress)
                    return;
                linkAddress = value;
                NotifyPropertyChanged("LinkAddress");
                AnyOptionChanged?.Invoke();
            }
        }

        public UInt16 ASDUAddress
        {
            get => asduAddress;
            set
            {
                if (value == asduAddress)
                    return;
                asduAddress = value;
                NotifyPropertyChanged("ASDUAddress");
                AnyOptionChanged?.Invoke();
            }
        }

        public UInt16 AckTimeout
        {
            get => ackTimeout;
            set
            {
                if (value == ackTimeout)
                    return;
                ackTimeout = value;
                NotifyPropertyChanged("AckTimeout");
                AnyOptionChanged?.Invoke();
            }
        }

        public UInt16 RetryTimeout
        {
            get => retryTimeout;
            set
            {
                if (value == retryTimeout)
                    return;
                retryTimeout = value;
                NotifyPropertyChanged("RetryTimeout");
                AnyOptionChanged?.Invoke();
            }
        }


        public UInt16 SessionTimeout
        {
            get => sessionTimeout;
            set
            {
                if (value == sessionTimeout)
                    return;
                sessionTimeout = value;
                NotifyPropertyChanged("SessionTimeout");
                AnyOptionChanged?.Invoke();
            }
        }

        /// <summary>
        /// The getter divides SessionTimeout by 10 and formats it with at most one decimal place in
        /// the current culture, so 15 gives "1.5" and 20 gives "2".
        /// </summary>
        public string SessionTimeoutStr
        {
            get => string.Format("{0:0.#}", (decimal)SessionTimeout / 10);
            set
            {
                decimal result;
                // Text that does not parse as a decimal in the current culture is ignored.
                // SessionTimeout keeps its value and nothing is raised.
                if (decimal.TryParse(value, out result)) {
                    // Multiplying by 10 turns the shown value back into tenths. For example,
                    // "2.37" gives 23.7, and the cast below truncates that to 23.
                    decimal ss1 = result * 10;
                    if (ss1 >= 0 && ss1 <= UInt16.MaxValue) {
                        SessionTimeout = (UInt16)ss1;
                    }
                    else if (ss1 < 0) {
                        // Negative input is clamped to 0; for example, "-1" gives ss1 = -10 and
                        // stores 0.
                        SessionTimeout = 0;
                    }
                    else if (ss1 > UInt16.MaxValue) {
                        // Input above 6553.5 is clamped; for example, "7000" gives 70000 and
                        // stores 65535.
                        SessionTimeout = UInt16.MaxValue;
                    }

                    // These run after the SessionTimeout setter has already notified and invoked
                    // AnyOptionChanged on a change. As a result, listeners hear from every parsed
                    // input, once when the value is unchanged and twice when it changed.
                    AnyOptionChanged?.Invoke();
                    NotifyPropertyChanged("SessionTimeout");
                    NotifyPropertyChanged("SessionTimeoutStr");
                }
            }
        }
        
        public UInt16 TempAperture
        {
            get => tempAperture;
            set
            {
                if (value == tempAperture)
                    return;
                tempAperture = value;
                NotifyPropertyChanged("TempAperture");
                AnyOptionChanged?.Invoke();
            }
        }

        public UInt16 ScanInterval
        {
            get => scanInterval;
            set
            {
                if (value == scanInterval)
                    return;
                scanInterval = value;
                NotifyPropertyChanged("ScanInterval");
                AnyOptionChanged?.Invoke();
            }
        }

        public UInt16 SyncTime
        {
            get => syncTime;
            set
            {
                if (value == syncTime)
                    return;
                syncTime = value;
                NotifyPropertyChanged("SyncTime");
                AnyOptionChanged?.Invoke();
            }
        }

        public byte LinkLayerAddressParam
        {
            get => linkLayerAddressParam;
            set
            {
                if (value == linkLayerAddressParam)
                    return;
                linkLayerAddressParam = value;
                NotifyPropertyChanged("LinkLayerAddressParam");
                AnyOptionChanged?.Invoke();
            }
        }

        public byte AsduAddressParam
        {
            get => asduAddressParam;
            set
            {
                if (value == asduAddressParam)
                    return;
                asduAddressParam = value;
                NotifyPropertyChanged("AsduAddressParam");
                AnyOptionChanged?.Invoke();
            }
        }

        public byte CauseOfTransmissionParam
        {
            get => causeOfTransmissionParam;
            set
            {
                if (value == causeOfTransmissionParam)
                    return;
                causeOfTransmissionParam = value;
                NotifyPropertyChanged("CauseOfTransmissionParam");
                AnyOptionChanged?.Invoke();
            }
        }

        public byte InfoObjectAddressParam
        {
            get => infoObjectAddressParam;
            set
            {
                if (value == infoObjectAddressParam)
                    return;
                infoObjectAddressParam = value;
                NotifyPropertyChanged("InfoObjectAddressParam");
                AnyOptionChanged?.Invoke();
            }
        }

        public byte SingleByteConfirmationParam
        {
            get => singleByteConfirmationParam;
            set
            {
                if (value == singleByteConfirmationParam)
                    return;
                singleByteConfirmationParam = value;
                NotifyPropertyChanged("SingleByteConfirmationParam");
                AnyOptionChanged?.Invoke();
            }
        }

        public byte SporadicMessagingParam
        {
            get => sporadicMessagingParam;
            set
            {
                if (value == sporadicMessagingParam)
                    return;
                sporadicMessagingParam = value;
                NotifyPropertyChanged("SporadicMessagingParam");
                AnyOptionChanged?.Invoke();
            }
        }

        public byte MeasurementSideParam
        {
            get => measurementSideParam;
            set
            {
                if (value == measurementSideParam)
                    return;
                measurementSideParam = value;
                NotifyPropertyChanged("MeasurementSideParam");
                AnyOptionChanged?.Invoke();
            }
        }

        public byte ClearTransmissionBufferParam
        {
            get => clearTransmissionBufferParam;
            set
            {
                if (value == clearTransmissionBufferParam)
                    return;
                clearTransmissionBufferParam = value;
                NotifyPropertyChanged("ClearTransmissionBufferParam");
                AnyOptionChanged?.Invoke();
            }
        }

        public byte TimeZoneAccountingParam
        {
            get => timeZoneAccountingParam;
            set
            {
                if (value == timeZoneAccountingParam)
                    return;
                timeZoneAccountingParam = value;
                NotifyPropertyChanged("TimeZoneAccountingParam");
                AnyOptionChanged?.Invoke();
            }
        }

        public byte ApertureValueTypeParam
        {
            get => apertureValueTypeParam;
            set
            {
                if (value == apertureValueTypeParam)
                    return;
                apertureValueTypeParam = value;
                NotifyPropertyChanged("ApertureValueTypeParam");
                AnyOptionChanged?.Invoke();
            }
        }


        /// <summary>
        ///     Метод: прочитать состояние устройства из массива байт
        /// </summary>
        /// <param name="bytes">массив байт</param>
        public void FromByteArray(byte[] bytes, int offset)
        {
            // Reads nine 16-bit words with SwapFormat.LittleEndian, spanning offset to offset +
            // 17. The fields are assigned directly, so no setter runs, no per-property
            // notification is raised and AnyOptionChanged is not invoked.
            linkAddress = ModbusConvert.ToUInt16(bytes, offset, ModbusLib.Utility.SwapFormat.LittleEndian);
            asduAddress = ModbusConvert.ToUInt16(bytes, offset + 2, ModbusLib.Utility.SwapFormat.LittleEndian);

            ackTimeout = ModbusConvert.ToUInt16(bytes, offset + 4, ModbusLib.Utility.SwapFormat.LittleEndian);
            retryTimeout = ModbusConvert.ToUInt16(bytes, offset + 6, ModbusLib.Utility.SwapFormat.LittleEndian);
            sessionTimeout = ModbusConvert.ToUInt16(bytes, offset + 8, ModbusLib.Utility.SwapFormat.LittleEndian);
            tempAperture = ModbusConvert.ToUInt16(bytes, offset + 10, ModbusLib.Utility.SwapFormat.LittleEndian);
            scanInterval = ModbusConvert.ToUInt16(bytes, offset + 12, ModbusLib.Utility.SwapFormat.LittleEndian);
            syncTime = ModbusConvert.ToUInt16(bytes, offset + 14, ModbusLib.Utility.SwapFormat.LittleEndian);

            // The word at offset 16 carries the ten flags in bits 0 to 9, and bits 10 to 15 are
            // dropped. For example, b = 0x0205 sets LinkLayerAddressParam (bit 0),
            // CauseOfTransmissionParam (bit 2) and ApertureValueTypeParam (bit 9) to 1, and the
            // rest to 0.
            var b = ModbusConvert.ToUInt16(bytes, offset + 16, ModbusLib.Utility.SwapFormat.LittleEndian);

            linkLayerAddressParam = (byte)(b & 1);
            asduAddressParam = (byte)((b >> 1) & 1);
            causeOfTransmissionParam = (byte)((b >> 2) & 1);
            infoObjectAddressParam = (byte)((b >> 3) & 1);
            singleByteConfirmationParam = (byte)((b >> 4) & 1);
            sporadicMessagingParam = (byte)((b >> 5) & 1);
            measurementSideParam = (byte)((b >> 6) & 1);
            clearTransmissionBufferParam = (byte)((b >> 7) & 1);
            timeZoneAccountingParam = (byte)((b >> 8) & 1);
            apertureValueTypeParam = (byte)((b >> 9) & 1);

            // One refresh for the whole object stands in for the notifications that the direct
            // field writes above skipped.
            UpdateData();
        }

        /// <summary>
        ///     Метод: преобразовать состояние устройства в массив байт
        /// </summary>
        /// <returns>упакованный в массив байт</returns>
        public byte[] ToByteArray()
        {
            // Each value is written as its BitConverter bytes in reverse, which on a little-endian
            // host puts the high byte first. The eight words fill bytes 0 to 15 in the order
            // FromByteArray reads them.
            byte[] bytes = (BitConverter.GetBytes(LinkAddress).Reverse()
                .Concat(BitConverter.GetBytes(ASDUAddress).Reverse())
                .Concat(BitConverter.GetBytes(AckTimeout).Reverse())
                .Concat(BitConverter.GetBytes(RetryTimeout).Reverse())
                .Concat(BitConverter.GetBytes(SessionTimeout).Reverse())
                .Concat(BitConverter.GetBytes(TempAperture).Reverse())
                .Concat(BitConverter.GetBytes(ScanInterval).Reverse())
                .Concat(BitConverter.GetBytes(SyncTime).Reverse()))
                .ToArray();

            ushort parameters = 0;
            // The option flags share one 16-bit word, one bit each, with LinkLayerAddressParam at
            // bit 0 up to ApertureValueTypeParam at bit 9. Keep each flag at 0 or 1, because a
            // larger value would spill into the bits of its neighbours.
            parameters |= (byte)LinkLayerAddressParam;
            parameters |= (ushort)(AsduAddressParam << 1);
            parameters |= (ushort)(CauseOfTransmissionParam << 2);
            parameters |= (ushort)(InfoObjectAddressParam << 3);
            parameters |= (ushort)(SingleByteConfirmationParam << 4);
            parameters |= (ushort)(SporadicMessagingParam << 5);
            parameters |= (ushort)(MeasurementSideParam << 6);
            parameters |= (ushort)(ClearTransmissionBufferParam << 7);
            parameters |= (ushort)(TimeZoneAccountingParam << 8);
            parameters |= (ushort)(ApertureValueTypeParam << 9);

            // The flag word is reversed the same way and appended as bytes 16 and 17, so the
            // result is always 18 bytes long.
            var data = BitConverter.GetBytes(parameters);

            bytes = bytes.Concat(data.Reverse()).ToArray();

            return bytes;
        }

        /// <summary>
        ///     Метод: обновить данные в представлении
        /// </summary>
        public void UpdateData()
        {
            // Passing null instead of a property name tells INotifyPropertyChanged listeners that
            // every property may have changed. This is what makes the direct field writes in
            // FromByteArray visible to a view.
            NotifyPropertyChanged(null);
        }
    }
}
