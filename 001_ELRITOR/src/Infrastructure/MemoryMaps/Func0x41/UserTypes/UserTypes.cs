/*
 * Builds request payloads for device-specific Modbus user functions and turns their byte replies
 * into model objects: journal status, journal records, backup descriptions, security settings and
 * user accounts. Each static Func_ class packs its arguments into a byte array and hands it to
 * ModbusClient.ExecuteUserFunction with one MB_SubFunctions code. It returns the MB_ErrorCodes it
 * gets back and parses the reply only when that code is NO_ERROR. Record classes decode fixed-size
 * slices of a reply at a caller-supplied offset with ModbusConvert, and the readers step through a
 * reply by adding each record's byte size to the offset. Multi-byte fields go through
 * ModbusConvert or through BitConverter output reversed, and strings travel as UTF-8, either in
 * NUL-padded fixed fields or after a two-byte length.
 */
using ModbusLib;
using ModbusLib.Utility;
using NLog;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using ELRITOR.Model.BaseModels;
using ELRITOR.ModelView.ElritorViewModels;


namespace ELRITOR.Infrastructure.MemoryMaps.Func0x41.UserTypes
{
    /// <summary>
    /// Holds the decoded 36-byte journal status reply filled by Func_0x17.GetInfoJournal; the five
    /// uint fields take 4 bytes each and the two ulong fields 8 bytes each, in declaration order.
    /// </summary>
    public class InfoJournal
    {
        public uint VesionStructure { get; set; }    
        public uint VesionPO {  get; set; }
        public uint Size { get; set; }
        public uint MaxCountRecord { get; set; }
        public uint CountRecord { get; set; }
        public ulong IdLastRecord { get; set; }
        public ulong TimeLastRecord { get; set; }
    }

    /// <summary>
    /// Получение информации о состоянии Flash
    /// </summary>
    internal static class Func_0x17
    {
        /// <summary>
        /// Получение информации о состоянии журнала
        /// </summary>
        internal static MB_ErrorCodes GetInfoJournal(ModbusClient modbus, TypeJournal code, out InfoJournal infoJournal)
        {
            // The out value is assigned before any check, so callers always receive an object; on
            // an error or a wrong length every field stays zero.
            infoJournal = new InfoJournal();
            MB_ErrorCodes err = GetInfoFlashMemory(modbus, code, out byte[] data);

            if (err != MB_ErrorCodes.NO_ERROR)
            {
                return err;
            }
            // 5 × 4 + 2 × 8 = 36 bytes; any other reply length is rejected before the converters
            // run, so the fixed offsets below stay inside the array.
            if (data.Length != 36) return MB_ErrorCodes.ILLEGAL_DATA_LENGTH;
            infoJournal.VesionStructure = ModbusConvert.ToUInt32(data, 0);
            infoJournal.VesionPO = ModbusConvert.ToUInt32(data, 4);
            infoJournal.Size = ModbusConvert.ToUInt32(data, 8);
            infoJournal.MaxCountRecord = ModbusConvert.ToUInt32(data, 12);
            infoJournal.CountRecord = ModbusConvert.ToUInt32(data, 16);
            infoJournal.IdLastRecord = ModbusConvert.ToUInt64(data, 20);
            infoJournal.TimeLastRecord = ModbusConvert.ToUInt64(data, 28);
            return err;
        }

        /// <summary>
        /// Получение информации об ФЛЕШ-памяти
        /// </summary>
        internal static MB_ErrorCodes GetInfoFlashMemory(ModbusClient modbus, TypeJournal code, out byte[] data)
        {
            // The request is the single journal-type byte; the raw reply is returned unparsed so
            // GetInfoJournal can decode it.
            byte[] request = new byte[1];
            request[0] = (byte)code;
            return modbus.ExecuteUserFunction(MB_SubFunctions.MB_READING_FLASH_MEMORY_INFORMATION, request, out data);
        }

    }

    /// <summary>
    /// One 280-byte journal record: 8-byte record number, 8-byte timestamp, 2-byte offset, four
    /// access-level bytes, a 256-byte NUL-padded UTF-8 title and a 2-byte CRC (8+8+2+4+256+2 =
    /// 280), the stride ReadJournalMessage adds per record.
    /// </summary>
    public class EventMessageElement
    {
        public ulong RecordNumber { get; set; }
        public ulong Timestamp { get; set; }
        public ushort  TimeOffset { get; set; }
        public byte SCADAAccessLevelID  { get; set; }
        public byte KIWIAccessLevelID  { get; set; }
        public byte CPAccessLevelID  { get; set; }
        public byte BTAccessLevelID  { get; set; }
        public string MsgTitle  { get; set; }
        public ushort Crc16  { get; set; }

        /// <summary>
        /// Reads at offset without bounds checks, so the caller must ensure 280 bytes remain from
        /// offset.
        /// </summary>
        public static EventMessageElement FromByteArray(int offset, byte[] data)
        {
            EventMessageElement elem = new EventMessageElement();
            elem.RecordNumber = ModbusConvert.ToUInt64(data, offset);
            elem.Timestamp = ModbusConvert.ToUInt64(data, offset + 8);
            elem.TimeOffset = ModbusConvert.ToUInt16(data, offset + 16);
            elem.SCADAAccessLevelID = data[offset + 18];
            elem.KIWIAccessLevelID = data[offset + 19];
            elem.CPAccessLevelID = data[offset + 20];
            elem.BTAccessLevelID = data[offset + 21];

            // All 256 title bytes are decoded and the text is cut at the first NUL, so padding
            // never reaches MsgTitle, while a title that fills the whole field keeps all of it.
            string str = Encoding.UTF8.GetString(data, offset + 22, 256);
            elem.MsgTitle = str.Split('\0')[0];
            
            
            // The CRC is stored as read; nothing here compares it with the record contents.
            elem.Crc16 = ModbusConvert.ToUInt16(data, offset + 278);
            elem.Logger.Trace($"Номер - {elem.RecordNumber} - время - {elem.Timestamp} - оффсет - {elem.TimeOffset} - форматированное время - {elem.DateTimestr}");
            return elem;
        }

        /// <summary>
        /// Each record holds its own logger reference, used for the parse trace and for conversion
        /// errors in DateTimestr.
        /// </summary>
        public NLog.Logger Logger { get; set; } = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Formats Timestamp plus TimeOffset for display, returning one of the fixed texts "Invalid
        /// Timestamp", "Invalid Offset" or "Error" instead of throwing, so a bad record can still
        /// be shown in a list.
        /// </summary>
        public string DateTimestr
        {
            get
            {
                try
                {
                    // Timestamp arrives in microseconds since the Unix epoch; dividing by 1000
                    // gives milliseconds for AddMilliseconds, so 1730283256566250 becomes
                    // 30.10.2024 10:14:16:566 UTC before the offset is added.
                    double utcTime = Timestamp / 1000.0;

                    // Rejects millisecond counts beyond what DateTime can hold after the Unix
                    // epoch, which would otherwise make AddMilliseconds throw.
                    if (utcTime < 0 || utcTime > (DateTime.MaxValue - new DateTime(1970, 1, 1)).TotalMilliseconds)
                    {
                        return "Invalid Timestamp";
                    }

                    DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                    DateTime date = epoch.AddMilliseconds(utcTime);
                    // TimeOffset is multiplied into milliseconds, so it is taken as seconds: 10800
                    // becomes 10,800,000 ms, three hours added to UTC. The product is an int, and
                    // a ushort times 1000 is at most 65,535,000, which fits.
                    var offsetDate = TimeOffset * 1000;

                    // Checks that adding the offset keeps the date inside DateTime's range before
                    // AddMilliseconds is called.
                    if (offsetDate < -(date - DateTime.MinValue).TotalMilliseconds || offsetDate > (DateTime.MaxValue - date).TotalMilliseconds)
                    {
                        return "Invalid Offset";
                    }

                    date = date.AddMilliseconds(offsetDate);
                    // A colon, not a dot, separates the milliseconds; the earlier example with a
                    // 10800-second offset prints 30.10.2024 13:14:16:566.
                    return date.ToString("dd.MM.yyyy HH:mm:ss:fff");
                }
                catch (Exception e)
                {
                    // Any exception is logged and turned into "Error", so a binding reading this
                    // getter does not receive an exception.
                    Logger.Error("Error " + e.Message);
                    return "Error";
                }
            }
        }
    }

    /// <summary>
    /// Declares the same 280-byte record fields as EventMessageElement, but its FromByteArray
    /// builds and returns an EventMessageElement, so that method does not set the fields of this
    /// class.
    /// </summary>
    public class EventTeleControlElement
    {
        public ulong RecordNumber { get; set; }
        public ulong Timestamp { get; set; }
        public ushort TimeOffset { get; set; }
        public byte SCADAAccessLevelID { get; set; }
        public byte KIWIAccessLevelID { get; set; }
        public byte CPAccessLevelID { get; set; }
        public byte BTAccessLevelID { get; set; }
        public string MsgTitle { get; set; }
        public ushort Crc16 { get; set; }

        public static EventMessageElement FromByteArray(int offset, byte[] data)
        {
            EventMessageElement elem = new EventMessageElement();
            elem.RecordNumber = ModbusConvert.ToUInt64(data, offset);
            elem.Timestamp = ModbusConvert.ToUInt64(data, offset + 8);
            elem.TimeOffset = ModbusConvert.ToUInt16(data, offset + 16);
            elem.SCADAAccessLevelID = data[offset + 18];
            elem.KIWIAccessLevelID = data[offset + 19];
            elem.CPAccessLevelID = data[offset + 20];
            elem.BTAccessLevelID = data[offset + 21];

            string str = Encoding.UTF8.GetString(data, offset + 22, 256);
            elem.MsgTitle = str.Split('\0')[0];



            elem.Crc16 = ModbusConvert.ToUInt16(data, offset + 278);
            elem.Logger.Trace($"Номер - {elem.RecordNumber} - время - {elem.Timestamp} - оффсет - {elem.TimeOffset} - форматированное время - {elem.DateTimestr}");
            return elem;
        }

        public NLog.Logger Logger { get; set; } = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Same conversion as EventMessageElement.DateTimestr but without TimeOffset, so the string
        /// is the UTC time of Timestamp.
        /// </summary>
        public string DateTimestr
        {
            get
            {
                try
                {
                    double utcTime = Timestamp / 1000.0;

                    if (utcTime < 0 || utcTime > (DateTime.MaxValue - new DateTime(1970, 1, 1)).TotalMilliseconds)
                    {
                        return "Invalid Timestamp";
                    }

                    DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                    DateTime date = epoch.AddMilliseconds(utcTime);
                    return date.ToString("dd.MM.yyyy HH:mm:ss:fff");
                }
                catch (Exception e)
                {
                    Logger.Error("Error " + e.Message);
                    return "Error";
                }
            }
        }
    }


    /// <summary>
    /// A 256-byte synchronization journal record: 8-byte record number, 8-byte timestamp, 2-byte
    /// offset, 236-byte NUL-padded UTF-8 title and 2-byte CRC (8+8+2+236+2 = 256), the stride
    /// ReadSyncJournal uses; it has no access-level bytes.
    /// </summary>
    public class EventSyncJournalElement : Model.Notifier
    {
        public ulong RecordNumber { get; set; }
        public ulong Timestamp { get; set; }
        public ushort TimeOffset { get; set; }
        public string MsgTitle { get; set; }
        public ushort Crc16 { get; set; }

        private int _rowNumber;
        /// <summary>
        /// Not part of the wire record; FromByteArray leaves it at zero, and the setter raises
        /// change notification so a bound list can show a row index assigned later.
        /// </summary>
        public int RowNumber
        {
            get
            {
                return _rowNumber;
            }
            set
            {
                _rowNumber = value;
                NotifyPropertyChanged(nameof(RowNumber));
            }
        }

        public static EventSyncJournalElement FromByteArray(int offset, byte[] data)
        {
            EventSyncJournalElement elem = new EventSyncJournalElement();
            elem.RecordNumber = ModbusConvert.ToUInt64(data, offset);
            elem.Timestamp = ModbusConvert.ToUInt64(data, offset + 8);
            elem.TimeOffset = ModbusConvert.ToUInt16(data, offset + 16);

            // With no access-level bytes, the title starts at byte 18, four bytes earlier than in
            // EventMessageElement, and is cut at the first NUL.
            string str = Encoding.UTF8.GetString(data, offset + 18, 236);
            elem.MsgTitle = str.Split('\0')[0];


            elem.Crc16 = ModbusConvert.ToUInt16(data, offset + 254);
            elem.Logger.Trace($"Номер - {elem.RecordNumber} - время - {elem.Timestamp} - оффсет - {elem.TimeOffset} - форматированное время - {elem.DateTimestr}");
            return elem;
        }

        public NLog.Logger Logger { get; set; } = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Same conversion as EventMessageElement.DateTimestr, including the seconds offset.
        /// </summary>
        public string DateTimestr
        {
            get
            {
                try
                {
                    double utcTime = Timestamp / 1000.0;

                    if (utcTime < 0 || utcTime > (DateTime.MaxValue - new DateTime(1970, 1, 1)).TotalMilliseconds)
                    {
                        return "Invalid Timestamp";
                    }

                    DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                    DateTime date = epoch.AddMilliseconds(utcTime);
                    var offsetDate = TimeOffset * 1000;

                    if (offsetDate < -(date - DateTime.MinValue).TotalMilliseconds || offsetDate > (DateTime.MaxValue - date).TotalMilliseconds)
                    {
                        return "Invalid Offset";
                    }

                    date = date.AddMilliseconds(offsetDate);
                    return date.ToString("dd.MM.yyyy HH:mm:ss:fff");
                }
                catch (Exception e)
                {
                    Logger.Error("Error " + e.Message);
                    return "Error";
                }
            }
        }
    }

    /// <summary>
    /// Reads journal records: ReadJournal sends the request and returns raw bytes, and the two
    /// typed readers retry it, then split the reply into fixed-size records until the header count,
    /// the reply data or a known record number is reached.
    /// </summary>
    internal static class Func_0x19
    {
        /// <summary>
        /// Shared static logger for both readers' progress and retry traces.
        /// </summary>
        public static NLog.Logger Logger { get; set; } = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Чтения журнала
        /// </summary>
        internal static MB_ErrorCodes ReadJournal(ModbusClient modbus, TypeJournal code, uint recordNumber, uint countNumbers, out byte[] data)
        {
            // Request layout: journal-type byte at 0, first record number at 1 and record count at
            // 5, so 1 + 4 + 4 = 9 bytes.
            byte[] request = new byte[9];
            ModbusConvert.PutBytes(request, 0, (byte)code);
            ModbusConvert.PutBytes(request, 1, recordNumber);
            ModbusConvert.PutBytes(request, 5, countNumbers);
            return modbus.ExecuteUserFunction(MB_SubFunctions.MB_READING_LOG_ENTRIES, request, out data);
        }

        /// <summary>
        /// Returns records in reply order up to, but not including, the one whose RecordNumber
        /// equals lastRecordNum, so a caller passing the newest record it already holds gets only
        /// entries before it in the reply. The list is always created and stays empty when every
        /// attempt fails.
        /// </summary>
        internal static MB_ErrorCodes ReadJournalMessage(ModbusClient modbus, TypeJournal code,
            uint recordNumber, uint countNumbers, ulong lastRecordNum, out ObservableCollection<EventMessageElement> EventMessageList)
        {
            Logger.Trace("Чтение журнала началось");
            EventMessageList = new ObservableCollection<EventMessageElement>();

            MB_ErrorCodes err = ReadJournal(modbus, code, recordNumber, countNumbers, out byte[] data);

            // After a failed first request the loop makes up to three more, four attempts in all;
            // the third retry's error is returned with an empty list, and a success at any point
            // breaks out to parsing.
            if (err != MB_ErrorCodes.NO_ERROR)
            {
                Logger.Trace("Чтение журнала: Ошибка " + err.ToString() + " повтор запроса");
                for (int i = 0; i < 3; i++)
                {
                    err = ReadJournal(modbus, code, recordNumber, countNumbers, out data);

                    if (err == MB_ErrorCodes.NO_ERROR)
                    {
                        break;
                    }
                    else if (err != MB_ErrorCodes.NO_ERROR && i == 2)
                    {
                        Logger.Trace("Чтение журнала завершено c ошибкой - " + err.ToString());
                        return err;
                    }
                    else
                    {
                        Logger.Trace("Чтение журнала: Ошибка " + err.ToString() + " повтор запроса, попытка - " + (i + 1).ToString());
                    }
                }
            }
            Logger.Trace("Чтение журнала завершено без ошибок");
            int offset = 0;

            // The reply starts with an 8-byte header, first record number then record count, 4
            // bytes each; startingRecord is only traced.
            uint startingRecord = ModbusConvert.ToUInt32(data, offset);
            offset += 4;

            uint numberOfRecords = ModbusConvert.ToUInt32(data, offset);
            offset += 4;

            Logger.Trace($"offset = {offset}, data.Length = {data.Length}, numberOfRecords = {numberOfRecords}, startingRecord = {startingRecord}");

            // The loop follows the count from the header; the offset check stops parsing once the
            // next record would start past the reply, and the remaining iterations then do
            // nothing.
            for (uint counter = 0; counter < numberOfRecords; counter++)
            {
                if (offset < data.Length)
                {
                    EventMessageElement elem = EventMessageElement.FromByteArray(offset, data);

                    // Meeting lastRecordNum ends parsing at once, dropping that record and
                    // everything after it in the reply.
                    if (elem.RecordNumber != lastRecordNum)
                    {
                        EventMessageList.Add(elem);
                    }
                    else
                    {
                        return err;
                    }
                    // 280 is EventMessageElement's record size and must change together with the
                    // offsets in its FromByteArray.
                    offset += 280;
                }
            }
            return err;
        }

        /// <summary>
        /// Same retry and parse sequence as ReadJournalMessage, producing EventSyncJournalElement
        /// records of 256 bytes.
        /// </summary>
        internal static MB_ErrorCodes ReadSyncJournal(ModbusClient modbus, TypeJournal code, uint recordNumber, uint countNumbers, ulong lastRecordNum, out ObservableCollection<EventSyncJournalElement> EventMessageList)
        {
            Logger.Trace("Чтение журнала началось");
            EventMessageList = new ObservableCollection<EventSyncJournalElement>();

            MB_ErrorCodes err = ReadJournal(modbus, code, recordNumber, countNumbers, out byte[] data);

            if (err != MB_ErrorCodes.NO_ERROR)
            {
                Logger.Trace("Чтение журнала: Ошибка " + err.ToString() + " повтор запроса");
                for (int i = 0; i < 3; i++)
                {
                    err = ReadJournal(modbus, code, recordNumber, countNumbers, out data);

                    if (err == MB_ErrorCodes.NO_ERROR)
                    {
                        break;
                    }
                    else if (err != MB_ErrorCodes.NO_ERROR && i == 2)
                    {
                        Logger.Trace("Чтение журнала завершено c ошибкой - " + err.ToString());
                        return err;
                    }
                    else
                    {
                        Logger.Trace("Чтение журнала: Ошибка " + err.ToString() + " повтор запроса, попытка - " + (i + 1).ToString());
                    }
                }
            }
            Logger.Trace("Чтение журнала завершено без ошибок");
            int offset = 0;

            uint startingRecord = ModbusConvert.ToUInt32(data, offset);
            offset += 4;

            uint numberOfRecords = ModbusConvert.ToUInt32(data, offset);
            offset += 4;

            Logger.Trace($"offset = {offset}, data.Length = {data.Length}, numberOfRecords = {numberOfRecords}, startingRecord = {startingRecord}");

            for (uint counter = 0; counter < numberOfRecords; counter++)
            {
                if (offset < data.Length)
                {
                    EventSyncJournalElement elem = EventSyncJournalElement.FromByteArray(offset, data);

                    if (elem.RecordNumber != lastRecordNum)
                    {
                        EventMessageList.Add(elem);
                    }
                    else
                    {
                        return err;
                    }
                    // 256 is EventSyncJournalElement's record size and must match the offsets in
                    // its FromByteArray.
                    offset += 256;
                }
            }
            return err;
        }
    }

    /// <summary>
    /// Writes FCiC settings: both methods build a leading zero byte, a two-byte entry count, then
    /// an id and a value per entry, with multi-byte values reversed from BitConverter's host order,
    /// which on a little-endian host puts the most significant byte first.
    /// </summary>
    internal static class Func_0x67
    {
        internal static MB_ErrorCodes SetSettingsFkik(ModbusClient modbus, ObservableCollection<FCandCModelText> fkikModel)
        {
            byte[] request = new byte[1];
            request[0] = 0;
            // The count is cast to ushort, so only its low 16 bits are sent.
            request = request.Concat(BitConverter.GetBytes((ushort)fkikModel.Count).Reverse()).ToArray();
            foreach (FCandCModelText item in fkikModel)
            {
                // The byte width of each id and value follows the declared types of IdFCandC and
                // Value, since BitConverter.GetBytes picks its overload from them.
                request = request.Concat(BitConverter.GetBytes(item.IdFCandC).Reverse()).ToArray();
                request = request.Concat(BitConverter.GetBytes(item.Value).Reverse()).ToArray();
            }
            return modbus.ExecuteUserFunction(MB_SubFunctions.MB_WRITING_FCiC_SETTINGS, request, out _);
        }

        internal static MB_ErrorCodes SetSettingFkik(ModbusClient modbus, FCandCModelText fkikModel)
        {
            byte[] request = new byte[1];
            request[0] = 0;
            // Single-entry form of SetSettingsFkik, with the count fixed at 1.
            request = request.Concat(BitConverter.GetBytes((ushort)1).Reverse()).ToArray();
            request = request.Concat(BitConverter.GetBytes(fkikModel.IdFCandC).Reverse()).ToArray();
            request = request.Concat(BitConverter.GetBytes(fkikModel.Value).Reverse()).ToArray();
            return modbus.ExecuteUserFunction(MB_SubFunctions.MB_WRITING_FCiC_SETTINGS, request, out _);
        }
    }

    internal class Func_0x70_0x71_SearchSignals101
    {
    }

    /// <summary>
    /// The request is the interface number, the 4-byte device address and 4-byte ASDU address
    /// reversed from BitConverter order, then the scan flag and search time bytes: 1 + 4 + 4 + 1 +
    /// 1 = 11 bytes. The reply is discarded.
    /// </summary>
    public static class Func_0x70
    {
        internal static MB_ErrorCodes StartSearchSignalsOnDevice(ModbusClient modbus, byte numInterface, uint deviceAddress, uint deviceAddressASDU, byte flagScan, byte timeSearch)
        {
            byte[] request = new byte[1];
            request[0] = numInterface;
            request = request.Concat(BitConverter.GetBytes(deviceAddress).Reverse()).ToArray();
            request = request.Concat(BitConverter.GetBytes(deviceAddressASDU).Reverse()).ToArray();
            request = request.Concat(new byte[] { flagScan }).ToArray();
            request = request.Concat(new byte[] { timeSearch }).ToArray();
            return modbus.ExecuteUserFunction(MB_SubFunctions.RECORDING_OF_ELEMENTS_101_SEARCH_PARAMETERS, request, out _);
        }
    }

    /// <summary>
    /// Sends only the interface number and returns the reply undecoded for the caller to parse.
    /// </summary>
    public static class Func_0x71
    {
        internal static MB_ErrorCodes GetSignals101FromSearchedPorts(ModbusClient modbus, byte numInterface, out byte[] data)
        {
            byte[] request = new byte[1];
            request[0] = numInterface;
            return modbus.ExecuteUserFunction(MB_SubFunctions.READING_INFORMATION_ABOUT_FOUND_ELEMENTS_101, request, out data);
        }
    }

    /// <summary>
    /// One configuration backup as a 108-byte record: an 8-byte timestamp followed by a 100-byte
    /// NUL-padded UTF-8 project name.
    /// </summary>
    public class BackUpConfig
    {
        public ulong TimeStamp { get; set; }
        public string NameProject { get; set; }

        public string DateTime
        {
            get
            {
                // Here TimeStamp is treated as seconds, unlike the microsecond journal timestamps;
                // the multiplication converts it to milliseconds. A very large value would make
                // AddMilliseconds throw, because nothing guards it.
                double milliseconds = TimeStamp * 1000.0;
                System.DateTime epoch = new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                return epoch.AddMilliseconds(milliseconds).ToString("dd.MM.yyyy HH:mm:ss");
            }
        }

        public static BackUpConfig FromByteArray(byte[] bytes, int offset)
        {
            BackUpConfig config = new BackUpConfig();
            config.TimeStamp = ModbusConvert.ToUInt64(bytes, offset);
            string str = Encoding.UTF8.GetString(bytes, offset + 8, 100);
            // The name is cut at the first NUL, so padding bytes never reach NameProject.
            config.NameProject = str.Split('\0')[0];
            return config;
        }
    }

    /// <summary>
    /// ReadCountBackUpConfigs returns a 16-bit count from the device, and ReadInfoBackUpConfigs
    /// decodes a run of 108-byte BackUpConfig records.
    /// </summary>
    public class Func_0x33
    {
        internal static MB_ErrorCodes ReadInfoBackUpConfigs(ModbusClient modbus, ushort numberBackUp, ushort countBackUp, out ObservableCollection<BackUpConfig> backUpConfigs)
        {
            // Left null on an error or an empty reply, so callers must check both the error code
            // and null.
            backUpConfigs = null;
            byte[] request = new byte[4];
            // Request: first backup number at 0 and count at 2, two bytes each.
            ModbusConvert.PutBytes(request, 0, numberBackUp);
            ModbusConvert.PutBytes(request, 2, countBackUp);
            MB_ErrorCodes err = modbus.ExecuteUserFunction(MB_SubFunctions.MB_READING_INFORMATION_ABOUT_CONFIGURATION_BACKUPS, request, out byte[] data);
            if (err == MB_ErrorCodes.NO_ERROR && data.Length != 0)
            {
                backUpConfigs = new ObservableCollection<BackUpConfig>();
                int offset = 0;
                // Parsing follows the requested countBackUp, not anything in the reply, so the
                // reply must hold countBackUp × 108 bytes; for 3 backups that is 324 bytes, with
                // records starting at 0, 108 and 216.
                for (ushort i = 0; i < countBackUp; i++)
                {
                    backUpConfigs.Add(BackUpConfig.FromByteArray(data, offset));
                    offset += 108;
                }
            }
            return err;
        }

        internal static MB_ErrorCodes ReadCountBackUpConfigs(ModbusClient modbus, out ushort countBackUps)
        {
            countBackUps = 0;
            // Empty request; the reply carries the count in its first two bytes.
            byte[] request = new byte[0];
            MB_ErrorCodes err = modbus.ExecuteUserFunction(MB_SubFunctions.MB_READING_NUMBER_OF_CONFIGURATION_BACKUPS, request, out byte[] data);
            if (err == MB_ErrorCodes.NO_ERROR)
            {
                // Decoded with SwapFormat.LittleEndianByteSwap, the same format UserData0x41 uses
                // for its length fields, unlike the ModbusConvert calls in this file that pass no
                // SwapFormat.
                countBackUps = ModbusConvert.ToUInt16(data, 0, SwapFormat.LittleEndianByteSwap);
            }
            return err;
        }
    }

    /// <summary>
    /// Encodes strings for the user-account requests as a 2-byte length followed by UTF-8 text with
    /// a terminating NUL.
    /// </summary>
    internal static class Func_0x35_0x3B
    {
        /// <summary>
        /// The prefix counts the encoded bytes including the NUL: "abc" gives 4 text bytes, a
        /// prefix of 4 and a 6-byte result; an empty string gives a prefix of 1 and a 3-byte
        /// result.
        /// </summary>
        internal static byte[] StringToBytes119(string str)
        {
            byte[] strBytes = Encoding.UTF8.GetBytes(str + "\0");
            byte[] result = new byte[2 + strBytes.Length];
            ModbusConvert.PutBytes(result, 0, (ushort)strBytes.Length);
            Array.Copy(strBytes, 0, result, 2, strBytes.Length);
            return result;
        }

        /// <summary>
        /// Same layout as StringToBytes119, but the prefix holds str.Length, the character count
        /// without the NUL: "abc" gives a prefix of 3 before the same 4 text bytes.
        /// </summary>
        internal static byte[] StringToBytesPass119(string str)
        {
            byte[] strBytes = Encoding.UTF8.GetBytes(str + "\0");
            byte[] result = new byte[2 + strBytes.Length];
            ModbusConvert.PutBytes(result, 0, (ushort)str.Length);
            Array.Copy(strBytes, 0, result, 2, strBytes.Length);
            return result;
        }
    }

    /// <summary>
    /// Decodes a password-entry reply: a result code byte at 0 and a 4-byte session time at 1,
    /// which SessionTimeSeconds treats as milliseconds, so 600000 becomes 600.
    /// </summary>
    public class AnswerForEnterPass
    {
        public byte Code { get; set; }
        public uint SessionTime { get; set; }

        public uint SessionTimeSeconds
        {
            get
            {
                return SessionTime / 1000;
            }
        }

        /// <summary>
        /// Needs at least 5 bytes; it fills this instance in place rather than creating a new one.
        /// </summary>
        public void FromByteArray(byte[] bytes)
        {
            Code = bytes[0];
            SessionTime = ModbusConvert.ToUInt32(bytes, 1);
        }
    }

    /// <summary>
    /// Security settings kept in device units: timeouts in milliseconds and limits as bytes. The
    /// three bound properties convert to seconds or minutes for display and, on a real change, send
    /// the whole set to the device. FromByteArray and ToByteArray share one 11-byte layout.
    /// </summary>
    public class InformationSecurity : Model.Notifier
    {
        /// <summary>
        /// The device model is taken once, at construction, and used for every write and status
        /// message.
        /// </summary>
        private IDeviceModel model = CurrentModel.GetCurrentDeviceModel();
        private byte minLengthPass = 4;
        private byte maxLengthPass = 10;
        private byte countWrongPass = 5;
        /// <summary>
        /// 300000 ms shows as 300 in TimeOutWritePassSec.
        /// </summary>
        private uint timeOutWritePass = 300000;
        /// <summary>
        /// 600000 ms shows as 10 in TimeOutSessionStay.
        /// </summary>
        private uint timeoutSessionStay = 600000;

        public uint TimeOutWritePassSec
        {
            get
            {
                return timeOutWritePass / 1000;
            }
            set
            {
                // The device is written only when the millisecond value changes, but the
                // notification is raised on every set so the view re-reads the value.
                if (timeOutWritePass != value * 1000)
                {
                    // value * 1000 is computed in uint, so seconds above 4,294,967 wrap around.
                    timeOutWritePass = value * 1000;
                    SetSecuritySettings();
                }
                NotifyPropertyChanged(nameof(TimeOutWritePassSec));
            }
        }

        public byte CountWrongPass
        {
            get
            {
                return countWrongPass;
            }
            set
            {
                if (countWrongPass != value)
                {
                    countWrongPass = value;
                    SetSecuritySettings();
                }
                NotifyPropertyChanged(nameof(CountWrongPass));
            }
        }

        public byte TimeOutSessionStay
        {
            get
            {
                // Milliseconds to whole minutes, truncated: 600000 / 1000 / 60 = 10; the byte cast
                // keeps only the low 8 bits of the minute count.
                return (byte)(timeoutSessionStay / 1000 / 60);
            }
            set
            {
                // Minutes back to milliseconds, 10 becoming 600000; the u suffixes keep the
                // arithmetic in uint for the comparison with the field.
                if (timeoutSessionStay != value * 60u * 1000u)
                {
                    timeoutSessionStay = value * 60u * 1000u;
                    SetSecuritySettings();
                }
                NotifyPropertyChanged(nameof(TimeOutSessionStay));
            }
        }

        /// <summary>
        /// Sends the current values to the device through the model and reports success or the
        /// error text on the bottom status line; each setter calls it after updating its field, so
        /// the write carries the new value.
        /// </summary>
        public void SetSecuritySettings()
        {
            MB_ErrorCodes err = model.SetSecuritySettings(this);
            if (err == MB_ErrorCodes.NO_ERROR)
            {
                model.SendMessageToBottomLine("Настройки безопасности успешно записаны в устройство", false, ColorBottomLine.Success);
                return;
            }
            model.SendMessageToBottomLine(MB_ErrorCodesExtensions.ToString(err), true, ColorBottomLine.Error);
        }

        /// <summary>
        /// Copies all five values without writing to the device, then raises a notification with a
        /// null property name, the INotifyPropertyChanged way of signalling that every property
        /// changed.
        /// </summary>
        public void SetValues(InformationSecurity informationSecurity)
        {
            minLengthPass = informationSecurity.minLengthPass;
            maxLengthPass = informationSecurity.maxLengthPass;
            countWrongPass = informationSecurity.countWrongPass;
            timeOutWritePass = informationSecurity.timeOutWritePass;
            timeoutSessionStay = informationSecurity.timeoutSessionStay;
            NotifyPropertyChanged(null);
        }

        /// <summary>
        /// Reads the layout ToByteArray writes: three limit bytes, then two 4-byte timeouts at 3
        /// and 7. It raises no notifications and writes nothing to the device.
        /// </summary>
        public void FromByteArray(byte[] bytes)
        {
            minLengthPass = bytes[0];
            maxLengthPass = bytes[1];
            countWrongPass = bytes[2];
            timeOutWritePass = ModbusConvert.ToUInt32(bytes, 3);
            timeoutSessionStay = ModbusConvert.ToUInt32(bytes, 7);
        }

        public byte[] ToByteArray()
        {
            // Bytes 3 to 10 start as zeros and are overwritten with the two timeouts, giving the
            // 11-byte layout FromByteArray reads.
            byte[] bytes = new byte[] { minLengthPass, maxLengthPass, countWrongPass, 0, 0, 0, 0, 0, 0, 0, 0 };
            ModbusConvert.PutBytes(bytes, 3, timeOutWritePass);
            ModbusConvert.PutBytes(bytes, 7, timeoutSessionStay);
            return bytes;
        }
    }

    /// <summary>
    /// One user entry: a code byte, then name and group name, each as a 2-byte length followed by
    /// that many bytes of UTF-8 text whose last byte is dropped as the terminator.
    /// </summary>
    public class UserData0x41
    {
        public byte Code { get; set; }
        public string Name { get; set; }
        public string NameGroup { get; set; }

        public void FromByteArray(byte[] bytes)
        {
            Code = bytes[0];
            int offset = 1;
            // With lengthName 5 the name is the 4 bytes at offset 3, and the group length is read
            // at 3 + 5 = 8.
            ushort lengthName = ModbusConvert.ToUInt16(bytes, offset, SwapFormat.LittleEndianByteSwap);
            offset += 2;
            // The length includes the terminator, so length - 1 bytes are decoded; a length of 0
            // passes -1 and makes GetString throw.
            Name = Encoding.UTF8.GetString(bytes, offset, lengthName - 1);
            offset += lengthName;
            ushort lengthNameGroup = ModbusConvert.ToUInt16(bytes, offset, SwapFormat.LittleEndianByteSwap);
            offset += 2;
            NameGroup = Encoding.UTF8.GetString(bytes, offset, lengthNameGroup - 1);
            offset += lengthNameGroup;
        }

        /// <summary>
        /// Same parse as the other overload, but it starts at the given offset and leaves it just
        /// past the group name, so a caller can read several entries from one reply in sequence.
        /// </summary>
        public void FromByteArray(byte[] bytes, ref int offset)
        {
            Code = bytes[offset];
            offset = offset + 1;
            ushort lengthName = ModbusConvert.ToUInt16(bytes, offset, SwapFormat.LittleEndianByteSwap);
            offset = offset + 2;
            Name = Encoding.UTF8.GetString(bytes, offset, lengthName - 1);
            offset = offset + lengthName;
            ushort lengthNameGroup = ModbusConvert.ToUInt16(bytes, offset, SwapFormat.LittleEndianByteSwap);
            offset = offset + 2;
            NameGroup = Encoding.UTF8.GetString(bytes, offset, lengthNameGroup - 1);
            offset = offset + lengthNameGroup;
        }
    }

    /// <summary>
    /// Creates a user account: the request is the code byte followed by the name, an empty group
    /// and the password, each encoded by StringToBytes119.
    /// </summary>
    internal static class Func_0x34
    {
        internal static MB_ErrorCodes CreateUser(ModbusClient modbus, byte code, string nameUser, string passUser, out byte[] data)
        {
            byte[] codeBytes = new byte[1];
            codeBytes[0] = code;
            byte[] nameBytes = Func_0x35_0x3B.StringToBytes119(nameUser);
            // The group is always sent empty, which StringToBytes119 encodes as a length of 1 and
            // one NUL byte.
            byte[] groupBytes = Func_0x35_0x3B.StringToBytes119("");
            byte[] passBytes = Func_0x35_0x3B.StringToBytes119(passUser);
            // For code 1, name "adm" (2 + 4), empty group (3) and password "1234" (2 + 5), the
            // request is 17 bytes.
            byte[] request = new byte[codeBytes.Length + nameBytes.Length + groupBytes.Length + passBytes.Length];
            Array.Copy(codeBytes, 0, request, 0, codeBytes.Length);
            int offset = codeBytes.Length;
            Array.Copy(nameBytes, 0, request, offset, nameBytes.Length);
            offset += nameBytes.Length;
            Array.Copy(groupBytes, 0, request, offset, groupBytes.Length);
            offset += groupBytes.Length;
            Array.Copy(passBytes, 0, request, offset, passBytes.Length);
            return modbus.ExecuteUserFunction(MB_SubFunctions.MBUF65_SC_CREATE_USER_ACCOUNT, request, out data);
        }
    }

    /// <summary>
    /// Deletes a user account by name; the request is only the length-prefixed name, and the reply
    /// bytes are passed back through data.
    /// </summary>
    internal static class Func_0x35
    {
        internal static MB_ErrorCodes DeleteUser(ModbusClient modbus, string nameUser, out byte[] data)
        {
            byte[] request = Func_0x35_0x3B.StringToBytes119(nameUser);
            return modbus.ExecuteUserFunction(MB_SubFunctions.MBUF65_SC_REMOVE_USER_ACCOUNT, request, out data);
        }
    }
}
