/*
 * Holds the settings of a TCP-connected protocol endpoint as bindable properties and converts them
 * to and from a byte block. The settings are a server address and port, a common address, timing
 * values, APDU window sizes, eight on/off flags and a table of four client addresses with three
 * permission bits each. Setters notify and invoke AnyOptionChanged on change. FromByteArray writes
 * fields and client entries directly and then refreshes all bindings once through UpdateData.
 * ToByteArray emits the same layout from the properties, with one 5-byte record for each entry in
 * Clients. SessionTimeoutStr edits SessionTimeout as a decimal number of tenths.
 */
using ModbusLib.Utility;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;

namespace ELRITOR.Infrastructure.Func0x41.UserTypes
{
    /// <summary>
    /// Most properties use the pattern of returning on an equal value, otherwise storing it,
    /// raising a notification and invoking AnyOptionChanged. SessionTimeout is an auto-property
    /// with no notification, and ClientConnection entries raise nothing when edited.
    /// </summary>
    public class IEC104ProtocolParameters : Model.Notifier, IParam
    {
        /// <summary>
        /// The owner assigns this. It is invoked after a setter stores a changed value and after
        /// every successfully parsed SessionTimeoutStr input. FromByteArray never invokes it.
        /// </summary>
        public Action AnyOptionChanged;

        // IP-адрес сервера в формате 32-битного значения
        private UInt32 serverIP;
        // Порты TCP соединения
        private UInt16 tcpPort;
        // Идентификатор устройства на шине
        private UInt16 commonAddress;
        // Таймаут подтверждения ACK
        private UInt16 ackTimeout;
        // Таймаут подтверждения RETRY
        private UInt16 retryTimeout;
        // Таймаут сессии
        public UInt16 SessionTimeout {get;set; }
        // Температурная апертура
        private UInt16 tempAperture;
        // Интервал опроса в программе сбора данных
        private UInt16 scanInterval;
        // Время синхронизации УСПД
        private UInt16 syncTime;
        // Таймаут неактивности соединения 
        private byte connectionTimeout;
        // Таймаут отправки I или S сообщения 
        private byte apduSendTimeout;
        // Таймаут подтверждения I или S
        private byte dataConfirmTimeout;
        // Таймаут для посылки тестовых U-сообщений 
        private byte testTimeout;
        // Разница между переменной и потверждаемой переменной
        private UInt16 maxApduDifference;
        // Максимальный запас непотверж. APDU до сервера
        private UInt16 lastApduConfirm;
        /// <summary>
        /// These eight fields map to bits 0 to 7 of the settings word at offset 28. FromByteArray
        /// stores only 0 or 1 in them.
        /// </summary>
        private byte asduAddressParam;
        private byte cotLengthParam;
        private byte ioaLengthParam;
        private byte sporadicMessagingParam;
        private byte measurementSideParam;
        private byte clearBufferParam;
        private byte timeZoneParam;
        private byte apertureTypeParam;

        /// <summary>
        /// Kept as a raw 32-bit number. The byte block carries it in its first four bytes.
        /// </summary>
        public UInt32 ServerIP
        {
            get => serverIP;
           set
            {
                // Returning on an equal value means a binding that writes back the same address
                // signals nothing.
                if (value == serverIP)
                    return;

                serverIP = value;
                NotifyPropertyChanged("ServerIP");
                AnyOptionChanged?.Invoke();
            }
        }

        public UInt16 TcpPort
        {
            get => tcpPort;
            set
            {
                if (value == tcpPort)
                    return;

                tcpPort = value;
                NotifyPropertyChanged("TcpPort");
                AnyOptionChanged?.Invoke();
            }
        }

        public UInt16 CommonAddress
        {
            get => commonAddress;
            set
            {
                if (value == commonAddress)
                    return;

                commonAddress = value;
                NotifyPropertyChanged("CommonAddress");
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

        /// <summary>
        /// The getter shows SessionTimeout divided by 10 with at most one decimal place in the
        /// current culture, so 15 shows as "1.5", and entering "1.5" stores 15 again.
        /// </summary>
        public string SessionTimeoutStr
        {
            get => string.Format("{0:0.#}", (decimal)SessionTimeout / 10);
            set
            {
                decimal result;

                // Unparsable text is ignored: SessionTimeout is left as it was and no notification
                // or AnyOptionChanged call happens.
                if (decimal.TryParse(value, out result))
                {
                    // Scaling by 10 restores tenths. For example, "0.25" gives 2.5, and the cast
                    // below truncates that to 2.
                    decimal ss1 = result * 10;

                    if (ss1 >= 0 && ss1 <= UInt16.MaxValue)
                    {
                        SessionTimeout = (UInt16)ss1;
                    }
                    else if (ss1 < 0)
                    {
                        // Negative input such as "-3" (ss1 = -30) is clamped to 0.
                        SessionTimeout = 0;
                    }
                    else if (ss1 > UInt16.MaxValue)
                    {
                        // Input above 6553.5, for example "10000" giving 100000, is clamped to
                        // 65535.
                        SessionTimeout = UInt16.MaxValue;
                    }

                    // SessionTimeout has no notifying setter, so these calls are the only way a
                    // view learns of the new value. They and AnyOptionChanged run on every
                    // successful parse, even when the stored value did not change.
                    NotifyPropertyChanged("SessionTimeout");
                    NotifyPropertyChanged("SessionTimeoutStr");
                    AnyOptionChanged?.Invoke();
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

        /// <summary>
        /// This value and ApduSendTimeout, DataConfirmTimeout and TestTimeout are single bytes (0
        /// to 255), stored one byte each at offsets 20 to 23 of the block.
        /// </summary>
        public byte ConnectionTimeout
        {
            get => connectionTimeout;
            set
            {
                if (value == connectionTimeout)
                    return;

                connectionTimeout = value;
                NotifyPropertyChanged("ConnectionTimeout");
                AnyOptionChanged?.Invoke();
            }
        }

        public byte ApduSendTimeout
        {
            get => apduSendTimeout;
            set
            {
                if (value == apduSendTimeout)
                    return;

                apduSendTimeout = value;
                NotifyPropertyChanged("ApduSendTimeout");
                AnyOptionChanged?.Invoke();
            }
        }

        public byte DataConfirmTimeout
        {
            get => dataConfirmTimeout;
            set
            {
                if (value == dataConfirmTimeout)
                    return;

                dataConfirmTimeout = value;
                NotifyPropertyChanged("DataConfirmTimeout");
                AnyOptionChanged?.Invoke();
            }
        }

        public byte TestTimeout
        {
            get => testTimeout;
            set
            {
                if (value == testTimeout)
                    return;

                testTimeout = value;
                NotifyPropertyChanged("TestTimeout");
                AnyOptionChanged?.Invoke();
            }
        }

        /// <summary>
        /// MaxApduDifference and LastApduConfirm are 16-bit words at offsets 24 and 26.
        /// </summary>
        public UInt16 MaxApduDifference
        {
            get => maxApduDifference;
            set
            {
                if (value == maxApduDifference)
                    return;

                maxApduDifference = value;
                NotifyPropertyChanged("MaxApduDifference");
                AnyOptionChanged?.Invoke();
            }
        }

        public UInt16 LastApduConfirm
        {
            get => lastApduConfirm;
            set
            {
                if (value == lastApduConfirm)
                    return;

                lastApduConfirm = value;
                NotifyPropertyChanged("LastApduConfirm");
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

        public byte CotLengthParam
        {
            get => cotLengthParam;
            set
            {
                if (value == cotLengthParam)
                    return;

                cotLengthParam = value;
                NotifyPropertyChanged("CotLengthParam");
                AnyOptionChanged?.Invoke();
            }
        }

        public byte IoaLengthParam
        {
            get => ioaLengthParam;
            set
            {
                if (value == ioaLengthParam)
                    return;

                ioaLengthParam = value;
                NotifyPropertyChanged("IoaLengthParam");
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

        public byte ClearBufferParam
        {
            get => clearBufferParam;
            set
            {
                if (value == clearBufferParam)
                    return;

                clearBufferParam = value;
                NotifyPropertyChanged("ClearBufferParam");
                AnyOptionChanged?.Invoke();
            }
        }

        public byte TimeZoneParam
        {
            get => timeZoneParam;
            set
            {
                if (value == timeZoneParam)
                    return;

                timeZoneParam = value;
                NotifyPropertyChanged("TimeZoneParam");
                AnyOptionChanged?.Invoke();
            }
        }

        public byte ApertureTypeParam
        {
            get => apertureTypeParam;
            set
            {
                if (value == apertureTypeParam)
                    return;

                apertureTypeParam = value;
                NotifyPropertyChanged("ApertureTypeParam");
                AnyOptionChanged?.Invoke();
            }
        }

        // Таблица разрешённых IP устройств
        public ObservableCollection<ClientConnection> Clients { get; } = new ObservableCollection<ClientConnection>
        {
            new ClientConnection(),
            new ClientConnection(),
            new ClientConnection(),
            new ClientConnection(),
        };


        /// <summary>
        /// Конструктор
        /// </summary>
        public IEC104ProtocolParameters()
        {

        }

        public void FromByteArray(byte[] bytes, int offset = 0)
        {
            // The block starting at offset is laid out as a 32-bit ServerIP at 0, TcpPort at 4,
            // then one 16-bit word each for CommonAddress, AckTimeout, RetryTimeout,
            // SessionTimeout, TempAperture, ScanInterval and SyncTime at 6 to 18. All multi-byte
            // reads use SwapFormat.LittleEndian.
            serverIP = ModbusConvert.ToUInt32(bytes, offset, SwapFormat.LittleEndian);
            tcpPort = ModbusConvert.ToUInt16(bytes, offset + 4, SwapFormat.LittleEndian);
            commonAddress = ModbusConvert.ToUInt16(bytes, offset + 6, SwapFormat.LittleEndian);
            ackTimeout = ModbusConvert.ToUInt16(bytes, offset + 8, SwapFormat.LittleEndian);
            retryTimeout = ModbusConvert.ToUInt16(bytes, offset + 10, SwapFormat.LittleEndian);
            // This goes through the auto-property, which, like the direct field writes around it,
            // raises nothing.
            SessionTimeout = ModbusConvert.ToUInt16(bytes, offset + 12, SwapFormat.LittleEndian);
            tempAperture = ModbusConvert.ToUInt16(bytes, offset + 14, SwapFormat.LittleEndian);
            scanInterval = ModbusConvert.ToUInt16(bytes, offset + 16, SwapFormat.LittleEndian);
            syncTime = ModbusConvert.ToUInt16(bytes, offset + 18, SwapFormat.LittleEndian);
            // These four are taken as raw single bytes, with no byte-order conversion.
            connectionTimeout = bytes[offset + 20];
            apduSendTimeout = bytes[offset + 21];
            dataConfirmTimeout = bytes[offset + 22];
            testTimeout = bytes[offset + 23];
            maxApduDifference = ModbusConvert.ToUInt16(bytes, offset + 24, SwapFormat.LittleEndian);
            lastApduConfirm = ModbusConvert.ToUInt16(bytes, offset + 26, SwapFormat.LittleEndian);

            // The word at offset 28 holds the eight flags in bits 0 to 7, and bits 8 to 15 are
            // ignored. For example, 0x0081 sets AsduAddressParam (bit 0) and ApertureTypeParam
            // (bit 7) to 1 and the others to 0.
            var settingsWord = ModbusConvert.ToUInt16(bytes, offset + 28, SwapFormat.LittleEndian);
            asduAddressParam = (byte)(settingsWord & 0x1);
            cotLengthParam = (byte)((settingsWord >> 1) & 0x1);
            ioaLengthParam = (byte)((settingsWord >> 2) & 0x1);
            sporadicMessagingParam = (byte)((settingsWord >> 3) & 0x1);
            measurementSideParam = (byte)((settingsWord >> 4) & 0x1);
            clearBufferParam = (byte)((settingsWord >> 5) & 0x1);
            timeZoneParam = (byte)((settingsWord >> 6) & 0x1);
            apertureTypeParam = (byte)((settingsWord >> 7) & 0x1);

            // Clients
            for (int i = 0; i < 4; i++)
            {
                // Определяем начало описания очередного клиента
                int clientStart = offset + 30 + i * 5;

                // IP-адрес
                Clients[i].IPAddress = ModbusConvert.ToUInt32(bytes, clientStart, SwapFormat.LittleEndian);
                // Права доступа
                var permission = bytes[clientStart + 4];
                // Each client record is 5 bytes from offset + 30, so the fourth starts at offset +
                // 45 and the block ends at offset + 49. The loop indexes Clients[0] to Clients[3],
                // which needs at least four entries, and updates them in place rather than
                // replacing them. As an example, permission byte 0x05 sets ControlPermission and
                // TimeSyncPermission to (ClientPermission)1 and SetpointPermission to
                // (ClientPermission)0.
                Clients[i].ControlPermission = (ClientPermission)(permission & 0x1);
                Clients[i].SetpointPermission = (ClientPermission)((permission >> 1) & 0x1);
                Clients[i].TimeSyncPermission = (ClientPermission)((permission >> 2) & 0x1);
            }

            // One refresh of all properties replaces the notifications that the direct writes
            // above skipped.
            UpdateData();
        }

        public byte[] ToByteArray()
        {
            // Сбор всех параметров
            byte[] allParams = new byte[0];

            // Multi-byte values are appended as their BitConverter bytes in reverse, which is high
            // byte first on a little-endian host. They are written at the same offsets
            // FromByteArray reads, from ServerIP at 0 through SyncTime at 18.
            allParams = allParams.Concat(BitConverter.GetBytes(ServerIP).Reverse()).ToArray();
            allParams = allParams.Concat(BitConverter.GetBytes(TcpPort).Reverse()).ToArray();
            allParams = allParams.Concat(BitConverter.GetBytes(CommonAddress).Reverse()).ToArray();
            allParams = allParams.Concat(BitConverter.GetBytes(AckTimeout).Reverse()).ToArray();
            allParams = allParams.Concat(BitConverter.GetBytes(RetryTimeout).Reverse()).ToArray();
            allParams = allParams.Concat(BitConverter.GetBytes(SessionTimeout).Reverse()).ToArray();
            allParams = allParams.Concat(BitConverter.GetBytes(TempAperture).Reverse()).ToArray();
            allParams = allParams.Concat(BitConverter.GetBytes(ScanInterval).Reverse()).ToArray();
            allParams = allParams.Concat(BitConverter.GetBytes(SyncTime).Reverse()).ToArray();

            // The four byte-sized timeouts go out unchanged at offsets 20 to 23.
            allParams = allParams.Concat(new byte[] {ConnectionTimeout, ApduSendTimeout, DataConfirmTimeout, TestTimeout})
                .ToArray();

            allParams = allParams.Concat(BitConverter.GetBytes(MaxApduDifference).Reverse()).ToArray();
            allParams = allParams.Concat(BitConverter.GetBytes(LastApduConfirm).Reverse()).ToArray();

            // Flags are OR-ed into bits 0 to 7 without masking, so a flag value above 1 would set
            // its neighbours' bits. The word lands at offsets 28 and 29.
            ushort settingsWord = 0;
            settingsWord |= (ushort)AsduAddressParam;
            settingsWord |= (ushort)(CotLengthParam << 1);
            settingsWord |= (ushort)(IoaLengthParam << 2);
            settingsWord |= (ushort)(SporadicMessagingParam << 3);
            settingsWord |= (ushort)(MeasurementSideParam << 4);
            settingsWord |= (ushort)(ClearBufferParam << 5);
            settingsWord |= (ushort)(TimeZoneParam << 6);
            settingsWord |= (ushort)(ApertureTypeParam << 7);
            allParams = allParams.Concat(BitConverter.GetBytes(settingsWord).Reverse()).ToArray();

            // Every entry in Clients adds five bytes: the address, then a byte with control,
            // setpoint and time-sync permission in bits 0, 1 and 2. The default four entries make
            // the result 50 bytes. A different count changes the length, while FromByteArray
            // always reads four records.
            foreach (var client in Clients)
            {
                allParams = allParams.Concat(BitConverter.GetBytes(client.IPAddress).Reverse()).ToArray();
                // Права доступа
                var permission = (byte)((byte)client.ControlPermission | ((byte)client.SetpointPermission << 1) |
                                        ((byte)client.TimeSyncPermission << 2));

                allParams = allParams.Concat(new byte[] {permission}).ToArray();
            }

            return allParams.ToArray();
        }

        /// <summary>
        ///     Метод: обновить данные в представлении
        /// </summary>
        public void UpdateData()
        {
            // A null property name asks INotifyPropertyChanged listeners to re-read every
            // property.
            NotifyPropertyChanged(null);
        }

    }

    /// <summary>
    /// A plain holder for one client row: a 32-bit address and three permissions. Its properties
    /// raise no change notification and do not invoke the owning object's AnyOptionChanged.
    /// </summary>
    public class ClientConnection
    {
        /// <summary>
        /// Serialized as four bytes, followed by one byte that packs the three permissions into
        /// bits 0 to 2.
        /// </summary>
        public UInt32 IPAddress { get; set; }
        public ClientPermission ControlPermission{ get; set; }
        public ClientPermission SetpointPermission{ get; set; }
        public ClientPermission TimeSyncPermission { get; set; }
    }
}
