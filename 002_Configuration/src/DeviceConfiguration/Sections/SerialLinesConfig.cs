/*
 * Holds the settings of one serial line and converts them to and from a fixed-layout binary
 * record. The settings cover port parameters, protocol selection, addressing lengths and timeouts.
 * Version 1 records are 45 bytes and version 2 records are 46 bytes; version 2 inserts
 * TeleControlFlag at byte 24, shifting every later field up by one. The protocol code drives three
 * derived display strings, and the setters that change it raise notifications through the Notifier
 * base so bound views refresh. SetSettings copies a subset of fields from another instance and
 * then signals a full refresh.
 */
using DeviceConfiguration.Utils;
using System;

namespace DeviceConfiguration.Sections
{
    public class SerialLinesConfig : Notifier
    {
        /// <summary>
        /// Baud rate, written as 4 bytes at offset 0 in both layouts. The default 115200 is
        /// 0x0001C200, which BitConverter on a little-endian host lays out as 00 C2 01 00.
        /// </summary>
        public uint SpeedBOD { get; set; } = 115200;
        public byte DataBits { get; set; } = 8;
        public byte Parity { get; set; }
        public byte StopBits { get; set; } = 1;
        /// <summary>
        /// Backing field for the protocol code. The label properties handle codes 0 through 7, and
        /// any other value displays like code 0.
        /// </summary>
        private byte applicationProtocolCode;
        public byte ApplicationProtocolCode
        {
            get
            {
                return applicationProtocolCode;
            }
            // Each change raises notifications for the code itself and for all three strings
            // computed from it; without these, bound views would keep showing the old labels.
            set
            {
                applicationProtocolCode = value;
                NotifyPropertyChanged("ApplicationProtocolCode");
                NotifyPropertyChanged("ProtocolString");
                NotifyPropertyChanged("ProtocolStringShort");
                NotifyPropertyChanged("ToolTip");
            }
        }
        public byte InstanceNumber { get; set; }
        /// <summary>
        /// TransitionDelay and ResponseTimeout take 2 bytes each and NextDeviceDelay takes 4, at
        /// offsets 9, 11 and 13 in both layouts.
        /// </summary>
        public ushort TransitionDelay { get; set; }
        public ushort ResponseTimeout { get; set; } = 500;
        public uint NextDeviceDelay { get; set; } = 100;
        public byte ModbusAddress { get; set; }
        public byte ModbusControlFlag { get; set; }
        public byte ModbusSyncFlag { get; set; }
        /// <summary>
        /// Private auto-property serving as the backing store for SyncPeriodicity, with default
        /// 300.
        /// </summary>
        private ushort syncPeriodicity { get; set; } = 300;
        public ushort SyncPeriodicity
        {
            get
            {
                return syncPeriodicity;
            }
            // Unlike the plain auto-properties here, this setter raises its own notification; the
            // others refresh views only through UpdateData or SetSettings.
            set
            {
                syncPeriodicity = value;
                NotifyPropertyChanged("SyncPeriodicity");
            }
        }
        /// <summary>
        /// TCPPort is the last field before the two layouts diverge, occupying bytes 22–23 in both.
        /// </summary>
        public ushort TCPPort { get; set; }
        public byte ChannelAddressLength { get; set; } = 2;
        public byte ASDUAddressLength { get; set; } = 2;
        public byte COTLength { get; set; } = 2;
        public byte IOALength { get; set; } = 3;
        public ushort ASDUGeneralAddress { get; set; } = 1;
        public ushort ChannelGeneralAddress { get; set; } = 1;

        public ushort GeneralPollPeriodicity { get; set; } = 300;
        public ushort ConfirmationTimeout { get; set; } = 500;
        public ushort RetransmissionTimeout { get; set; } = 1000;
        public ushort SessionBreakTimeout { get; set; } = 100;
        /// <summary>
        /// Present only in the version 2 record at byte 24. Version 1 serialization neither writes
        /// nor reads it, so after a version 1 parse it stays 0.
        /// </summary>
        public byte TeleControlFlag { get; set; }
        public ushort PauseBetweenAsk { get; set; }
        /// <summary>
        /// Offset and Name are not part of either binary layout, so they do not survive a
        /// ToByteArray/FromByteArray round trip.
        /// </summary>
        public ushort Offset { get; set; }
        public byte TimeZoneAccounting { get; set; } = 1;
        public byte OneByteConfirmationFlag { get; set; } = 1;
        public byte BufferClearOnConnection { get; set; } = 1;

        public string Name { get; set; } = "";

        /// <summary>
        /// Short label in which codes 4 and 7 both read as the IEC-101 slave label, so the two
        /// instances look the same here. ProtocolString distinguishes them with №1 and №2.
        /// </summary>
        public string ProtocolStringShort
        {
            get
            {
                switch (ApplicationProtocolCode)
                {
                    case 0:
                        return "Нет";
                    case 1:
                        return "Modbus-RTU (master)";
                    case 2:
                        return "Modbus-RTU (slave)";
                    case 3:
                        return "IEC-101 (master)";
                    case 4:
                    case 7:
                        return "IEC-101 (slave)";
                    case 5:
                        return "IEC-103 (master)";
                    case 6:
                        return "Канал в TCP";
                    default:
                        return "Нет";
                }
            }
        }

        /// <summary>
        /// Full label with one distinct string per code 0–7. Codes above 7 show the same label as
        /// code 0.
        /// </summary>
        public string ProtocolString
        {
            get
            {
                switch (ApplicationProtocolCode)
                {
                    case 0:
                        return "Нет";
                    case 1:
                        return "Modbus-RTU (master)";
                    case 2:
                        return "Modbus-RTU (slave)";
                    case 3:
                        return "IEC-101 (master)";
                    case 4:
                        return "IEC-101 (slave) №1";
                    case 7:
                        return "IEC-101 (slave) №2";
                    case 5:
                        return "IEC-103 (master)";
                    case 6:
                        return "Канал в TCP";
                    default:
                        return "Нет";
                }
            }
            // Inverse of the getter: an exact string match selects the code. Any unmatched text,
            // including the short IEC-101 slave label without a number, or null, sets code 0. The
            // assignment goes through ApplicationProtocolCode, so its notifications fire as well.
            set
            {
                switch (value)
                {
                    case "Нет":
                        ApplicationProtocolCode = 0;
                        break;
                    case "Modbus-RTU (master)":
                        ApplicationProtocolCode = 1;
                        break;
                    case "Modbus-RTU (slave)":
                        ApplicationProtocolCode = 2;
                        break;
                    case "IEC-101 (master)":
                        ApplicationProtocolCode = 3;
                        break;
                    case "IEC-101 (slave) №1":
                        ApplicationProtocolCode = 4;
                        break;
                    case "IEC-101 (slave) №2":
                        ApplicationProtocolCode = 7;
                        break;
                    case "IEC-103 (master)":
                        ApplicationProtocolCode = 5;
                        break;
                    case "Канал в TCP":
                        ApplicationProtocolCode = 6;
                        break;
                    default:
                        ApplicationProtocolCode = 0;
                        break;
                }
                NotifyPropertyChanged("ProtocolString");
                NotifyPropertyChanged("ToolTip");
            }
        }

        /// <summary>
        /// Classifies the code by role: 1, 3 and 5 give client setup, 2, 4 and 7 give server setup,
        /// 6 gives client/TCP-channel setup, and 0 or unknown codes give an empty string.
        /// </summary>
        public string ToolTip
        {
            get
            {
                switch (ApplicationProtocolCode)
                {
                    case 0:
                        return "";
                    case 1:
                    case 3:
                    case 5:
                        return "Настройка клиента";
                    case 2:
                    case 4:
                    case 7:
                        return "Настройка сервера";
                    case 6:
                        return "Настройка клиента/TCP-канала";
                    default:
                        return "";
                }
            }
        }

        /// <summary>
        /// Serializes into a new array whose length depends on the version: 45 bytes for 1 and 46
        /// for 2. Any other version returns null, so callers must check before copying. Multi-byte
        /// values use BitConverter in host byte order, and FromByteArray must read them back with
        /// the same offsets.
        /// </summary>
        public byte[] ToByteArray(uint version = 1)
        {
            switch (version)
            {
                case 1:
                    byte[] arraySerialConfigV1 = new byte[45];

                    // The explicit copy lengths of 4 and 2 match the byte sizes BitConverter
                    // returns for uint and ushort.
                    Array.Copy(BitConverter.GetBytes(SpeedBOD), 0, arraySerialConfigV1, 0, 4);
                    arraySerialConfigV1[4] = DataBits;
                    arraySerialConfigV1[5] = Parity;
                    arraySerialConfigV1[6] = StopBits;
                    arraySerialConfigV1[7] = ApplicationProtocolCode;
                    arraySerialConfigV1[8] = InstanceNumber;

                    Array.Copy(BitConverter.GetBytes(TransitionDelay), 0, arraySerialConfigV1, 9, 2);
                    Array.Copy(BitConverter.GetBytes(ResponseTimeout), 0, arraySerialConfigV1, 11, 2);
                    Array.Copy(BitConverter.GetBytes(NextDeviceDelay), 0, arraySerialConfigV1, 13, 4);

                    arraySerialConfigV1[17] = ModbusAddress;
                    arraySerialConfigV1[18] = ModbusControlFlag;
                    arraySerialConfigV1[19] = ModbusSyncFlag;

                    Array.Copy(BitConverter.GetBytes(SyncPeriodicity), 0, arraySerialConfigV1, 20, 2);
                    Array.Copy(BitConverter.GetBytes(TCPPort), 0, arraySerialConfigV1, 22, 2);

                    // Version 1 places the four IEC length bytes directly after TCPPort at 24–27,
                    // followed by the two 2-byte general addresses at 28 and 30.
                    arraySerialConfigV1[24] = ChannelAddressLength;
                    arraySerialConfigV1[25] = ASDUAddressLength;
                    arraySerialConfigV1[26] = COTLength;
                    arraySerialConfigV1[27] = IOALength;

                    Array.Copy(BitConverter.GetBytes(ASDUGeneralAddress), 0, arraySerialConfigV1, 28, 2);
                    Array.Copy(BitConverter.GetBytes(ChannelGeneralAddress), 0, arraySerialConfigV1, 30, 2);

                    // Five consecutive 2-byte timing fields occupy bytes 32–41, then three
                    // single-byte flags fill 42–44, ending at the last index of the 45-byte array.
                    Array.Copy(BitConverter.GetBytes(GeneralPollPeriodicity), 0, arraySerialConfigV1, 32, 2);
                    Array.Copy(BitConverter.GetBytes(ConfirmationTimeout), 0, arraySerialConfigV1, 34, 2);
                    Array.Copy(BitConverter.GetBytes(RetransmissionTimeout), 0, arraySerialConfigV1, 36, 2);
                    Array.Copy(BitConverter.GetBytes(SessionBreakTimeout), 0, arraySerialConfigV1, 38, 2);
                    Array.Copy(BitConverter.GetBytes(PauseBetweenAsk), 0, arraySerialConfigV1, 40, 2);
                    arraySerialConfigV1[42] = TimeZoneAccounting;
                    arraySerialConfigV1[43] = OneByteConfirmationFlag;
                    arraySerialConfigV1[44] = BufferClearOnConnection;

                    return arraySerialConfigV1;

                case 2:

                    // Identical to version 1 through byte 23. From byte 24 on, every field sits
                    // one byte later because of TeleControlFlag; for example, ASDUGeneralAddress
                    // moves from 28 to 29 and BufferClearOnConnection from 44 to 45.
                    byte[] arraySerialConfigV2 = new byte[46];

                    Array.Copy(BitConverter.GetBytes(SpeedBOD), 0, arraySerialConfigV2, 0, 4);
                    arraySerialConfigV2[4] = DataBits;
                    arraySerialConfigV2[5] = Parity;
                    arraySerialConfigV2[6] = StopBits;
                    arraySerialConfigV2[7] = ApplicationProtocolCode;
                    arraySerialConfigV2[8] = InstanceNumber;

                    Array.Copy(BitConverter.GetBytes(TransitionDelay), 0, arraySerialConfigV2, 9, 2);
                    Array.Copy(BitConverter.GetBytes(ResponseTimeout), 0, arraySerialConfigV2, 11, 2);
                    Array.Copy(BitConverter.GetBytes(NextDeviceDelay), 0, arraySerialConfigV2, 13, 4);

                    arraySerialConfigV2[17] = ModbusAddress;
                    arraySerialConfigV2[18] = ModbusControlFlag;
                    arraySerialConfigV2[19] = ModbusSyncFlag;

                    Array.Copy(BitConverter.GetBytes(SyncPeriodicity), 0, arraySerialConfigV2, 20, 2);
                    Array.Copy(BitConverter.GetBytes(TCPPort), 0, arraySerialConfigV2, 22, 2);

                    // The extra version 2 byte that causes the one-byte shift of everything after
                    // it.
                    arraySerialConfigV2[24] = TeleControlFlag;
                    arraySerialConfigV2[25] = ChannelAddressLength;
                    arraySerialConfigV2[26] = ASDUAddressLength;
                    arraySerialConfigV2[27] = COTLength;
                    arraySerialConfigV2[28] = IOALength;

                    Array.Copy(BitConverter.GetBytes(ASDUGeneralAddress), 0, arraySerialConfigV2, 29, 2);
                    Array.Copy(BitConverter.GetBytes(ChannelGeneralAddress), 0, arraySerialConfigV2, 31, 2);

                    Array.Copy(BitConverter.GetBytes(GeneralPollPeriodicity), 0, arraySerialConfigV2, 33, 2);
                    Array.Copy(BitConverter.GetBytes(ConfirmationTimeout), 0, arraySerialConfigV2, 35, 2);
                    Array.Copy(BitConverter.GetBytes(RetransmissionTimeout), 0, arraySerialConfigV2, 37, 2);
                    Array.Copy(BitConverter.GetBytes(SessionBreakTimeout), 0, arraySerialConfigV2, 39, 2);
                    Array.Copy(BitConverter.GetBytes(PauseBetweenAsk), 0, arraySerialConfigV2, 41, 2);
                    arraySerialConfigV2[43] = TimeZoneAccounting;
                    arraySerialConfigV2[44] = OneByteConfirmationFlag;
                    arraySerialConfigV2[45] = BufferClearOnConnection;

                    return arraySerialConfigV2;

                default:
                    return null;
            }
        }
        /// <summary>
        /// Builds a fresh instance and fills it from bytes starting at offset, using the layout for
        /// the given version. The caller must ensure at least 45 or 46 bytes remain after offset,
        /// otherwise indexing or BitConverter throws. An unknown version returns an instance
        /// holding only the property defaults.
        /// </summary>
        public static SerialLinesConfig FromByteArray(byte[] bytes, int offset = 0, uint version = 1)
        {
            SerialLinesConfig ItemToReturn = new SerialLinesConfig();

            switch (version)
            {
                case 1:

                    ItemToReturn.SpeedBOD = BitConverter.ToUInt32(bytes, offset);
                    ItemToReturn.DataBits = bytes[offset + 4];
                    ItemToReturn.Parity = bytes[offset + 5];
                    ItemToReturn.StopBits = bytes[offset + 6];
                    // Assigned through the notifying setter, this also fixes what the three label
                    // properties will report for the parsed record.
                    ItemToReturn.ApplicationProtocolCode = bytes[offset + 7];
                    ItemToReturn.InstanceNumber = bytes[offset + 8];

                    ItemToReturn.TransitionDelay = BitConverter.ToUInt16(bytes, offset + 9);
                    ItemToReturn.ResponseTimeout = BitConverter.ToUInt16(bytes, offset + 11);
                    ItemToReturn.NextDeviceDelay = BitConverter.ToUInt32(bytes, offset + 13);

                    ItemToReturn.ModbusAddress = bytes[offset + 17];
                    ItemToReturn.ModbusControlFlag = bytes[offset + 18];
                    ItemToReturn.ModbusSyncFlag = bytes[offset + 19];
                    // Goes through the SyncPeriodicity setter, so a notification fires even though
                    // nothing is bound to the new instance yet.
                    ItemToReturn.SyncPeriodicity = BitConverter.ToUInt16(bytes, offset + 20);
                    ItemToReturn.TCPPort = BitConverter.ToUInt16(bytes, offset + 22);
                    ItemToReturn.ChannelAddressLength = bytes[offset + 24];
                    ItemToReturn.ASDUAddressLength = bytes[offset + 25];
                    ItemToReturn.COTLength = bytes[offset + 26];
                    ItemToReturn.IOALength = bytes[offset + 27];

                    ItemToReturn.ASDUGeneralAddress = BitConverter.ToUInt16(bytes, offset + 28);
                    ItemToReturn.ChannelGeneralAddress = BitConverter.ToUInt16(bytes, offset + 30);

                    ItemToReturn.GeneralPollPeriodicity = BitConverter.ToUInt16(bytes, offset + 32);
                    ItemToReturn.ConfirmationTimeout = BitConverter.ToUInt16(bytes, offset + 34);
                    ItemToReturn.RetransmissionTimeout = BitConverter.ToUInt16(bytes, offset + 36);
                    ItemToReturn.SessionBreakTimeout = BitConverter.ToUInt16(bytes, offset + 38);
                    ItemToReturn.PauseBetweenAsk = BitConverter.ToUInt16(bytes, offset + 40);
                    ItemToReturn.TimeZoneAccounting = bytes[offset + 42];
                    ItemToReturn.OneByteConfirmationFlag = bytes[offset + 43];
                    ItemToReturn.BufferClearOnConnection = bytes[offset + 44];

                    break;

                case 2:

                    // Version 2 reads bytes 0–23 with the same offsets as version 1.
                    ItemToReturn.SpeedBOD = BitConverter.ToUInt32(bytes, offset);
                    ItemToReturn.DataBits = bytes[offset + 4];
                    ItemToReturn.Parity = bytes[offset + 5];
                    ItemToReturn.StopBits = bytes[offset + 6];
                    ItemToReturn.ApplicationProtocolCode = bytes[offset + 7];
                    ItemToReturn.InstanceNumber = bytes[offset + 8];

                    ItemToReturn.TransitionDelay = BitConverter.ToUInt16(bytes, offset + 9);
                    ItemToReturn.ResponseTimeout = BitConverter.ToUInt16(bytes, offset + 11);
                    ItemToReturn.NextDeviceDelay = BitConverter.ToUInt32(bytes, offset + 13);

                    ItemToReturn.ModbusAddress = bytes[offset + 17];
                    ItemToReturn.ModbusControlFlag = bytes[offset + 18];
                    ItemToReturn.ModbusSyncFlag = bytes[offset + 19];
                    ItemToReturn.SyncPeriodicity = BitConverter.ToUInt16(bytes, offset + 20);
                    ItemToReturn.TCPPort = BitConverter.ToUInt16(bytes, offset + 22);

                    // Version 2 only: TeleControlFlag is read here, and every later read uses
                    // offsets shifted by one.
                    ItemToReturn.TeleControlFlag = bytes[offset + 24];
                    ItemToReturn.ChannelAddressLength = bytes[offset + 25];
                    ItemToReturn.ASDUAddressLength = bytes[offset + 26];
                    ItemToReturn.COTLength = bytes[offset + 27];
                    ItemToReturn.IOALength = bytes[offset + 28];

                    ItemToReturn.ASDUGeneralAddress = BitConverter.ToUInt16(bytes, offset + 29);
                    ItemToReturn.ChannelGeneralAddress = BitConverter.ToUInt16(bytes, offset + 31);

                    ItemToReturn.GeneralPollPeriodicity = BitConverter.ToUInt16(bytes, offset + 33);
                    ItemToReturn.ConfirmationTimeout = BitConverter.ToUInt16(bytes, offset + 35);
                    ItemToReturn.RetransmissionTimeout = BitConverter.ToUInt16(bytes, offset + 37);
                    ItemToReturn.SessionBreakTimeout = BitConverter.ToUInt16(bytes, offset + 39);
                    ItemToReturn.PauseBetweenAsk = BitConverter.ToUInt16(bytes, offset + 41);

                    ItemToReturn.TimeZoneAccounting = bytes[offset + 43];
                    ItemToReturn.OneByteConfirmationFlag = bytes[offset + 44];
                    ItemToReturn.BufferClearOnConnection = bytes[offset + 45];

                    break;
            }
            return ItemToReturn;
        }
        /// <summary>
        /// Copies only these fields from config: line parameters, TeleControlFlag, Modbus address,
        /// IEC addressing and lengths, confirmation/retransmission/session timing, pause and the
        /// one-byte confirmation flag. The protocol code, instance number,
        /// transition/response/next-device timings, Modbus control and sync flags, sync and poll
        /// periodicities, TCP port, time-zone and buffer-clear flags, Offset and Name stay
        /// unchanged. Config must not be null.
        /// </summary>
        public void SetSettings(SerialLinesConfig config)
        {
            SpeedBOD = config.SpeedBOD;
            DataBits = config.DataBits;
            Parity = config.Parity;
            StopBits = config.StopBits;
            TeleControlFlag = config.TeleControlFlag;
            ModbusAddress = config.ModbusAddress;
            ChannelGeneralAddress = config.ChannelGeneralAddress;
            ASDUGeneralAddress = config.ASDUGeneralAddress;
            ChannelAddressLength = config.ChannelAddressLength;
            ASDUAddressLength = config.ASDUAddressLength;
            COTLength = config.COTLength;
            IOALength = config.IOALength;
            ConfirmationTimeout = config.ConfirmationTimeout;
            RetransmissionTimeout = config.RetransmissionTimeout;
            SessionBreakTimeout = config.SessionBreakTimeout;
            PauseBetweenAsk = config.PauseBetweenAsk;
            OneByteConfirmationFlag = config.OneByteConfirmationFlag;
            // Most copied properties are plain auto-properties that raise nothing, so one
            // notification with a null property name follows; by the INotifyPropertyChanged
            // convention, that means all properties changed.
            NotifyPropertyChanged(null);
        }
        /// <summary>
        /// Lets a caller force the same all-properties refresh after setting auto-properties
        /// directly, since those setters do not notify on their own.
        /// </summary>
        public void UpdateData()
        {
            NotifyPropertyChanged(null);
        }
    }
}
