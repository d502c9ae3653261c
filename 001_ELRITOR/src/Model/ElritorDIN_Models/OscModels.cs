/*
 * Describes the disturbance-recording files listed on the oscillograph page. FromByteArray decodes
 * one 22-byte record from a device reply into an InfoOscFile, and repeated calls that share the
 * same offset walk through a buffer of consecutive records. Each row raises change notifications
 * for the grid's selection and highlight state. Reason and NameOscForPk look up the trigger signal
 * name and the device identity through the DeviceModel singleton each time they are read.
 */
using Configuration;
using ModbusLib.Utility;
using NLog;
using System;

namespace ELRITOR.Model.ElritorDIN_Models
{
    class OscillographModels
    {
    }

    /// <summary>
    /// Информацию о файле осциллограммы для грида на странице осциллографов
    /// </summary>
    public class InfoOscFile : Notifier
    {
        /// <summary>
        /// Порядковый номер в таблице файлов
        /// </summary>
        private int number = 1;
        public int Number
        {
            get { return number; }
            set { number = value; NotifyPropertyChanged("Number"); }
        }
        
        public Logger Logger { get; set; } = LogManager.GetCurrentClassLogger();

        private DeviceModel model => DeviceModel.GetInstans();

        /// <summary>
        /// The name is not cached: each read asks the device model again, so it follows any later
        /// change to the signal list.
        /// </summary>
        public string Reason => model.GetSignalNameByUid(UID_OscStarted);

        public UInt64 TimeStamp { get; set; }

        /// <summary>
        /// //в отсчетах
        /// </summary>
        public UInt32 Duration { get; set; }

        /// <summary>
        /// размер файла осциллограммы
        /// </summary>
        public UInt32 FileSize { get; set; }

        /// <summary>
        /// Идентификатор сигнала, события которого вызвали пуск осцилллографа
        /// </summary>
        public UInt32 UID_OscStarted { get; set; }

        /// <summary>
        /// номер осциллографирования
        /// </summary>
        public UInt16 OscNum { get; set; }

        /// <summary>
        /// Timestamps are taken relative to the Unix epoch in UTC. An out-of-range value gives
        /// "Invalid Timestamp", and any exception is logged and gives "Error", so reading this
        /// property never throws.
        /// </summary>
        public string DateTimestr
        {
            get
            {
                try
                {
                    double timestampSeconds = TimeStamp / 1000.0;

                    // Проверка на валидный диапазон значения
                    if (timestampSeconds < 0 || timestampSeconds > (DateTime.MaxValue - new DateTime(1970, 1, 1)).TotalMilliseconds)
                    {
                        return "Invalid Timestamp";
                    }

                    // Преобразуем в DateTime
                    DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                    DateTime mskTime = epoch.AddMilliseconds(timestampSeconds);
                    return mskTime.ToString("dd.MM.yyyy HH:mm:ss:fff");
                }
                catch (Exception ex)
                {
                    Logger.Error($"Error {ex.Message}");
                    return "Error";
                }
            }
        }
        public string NameOscForPk
        {
            get
            {
                double timestampSeconds = TimeStamp / 1000.0;

                DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                DateTime mskTime = epoch.AddMilliseconds(timestampSeconds);

                // The name joins the date and time, device name, serial number and trigger reason
                // with commas, and the time uses dots in place of colons.
                return $"{mskTime.ToString("yyyy-MM-dd,HH.mm.ss,")}{model.DevInfo.DevName}_{model.SerialNum},{this.Reason}";
            }
            set
            {

            }
        }

        private bool isActive = false;
        public bool IsActive
        {
            get => isActive;
            set { isActive = value; NotifyPropertyChanged("IsActive"); }
        }

        private bool isChecked = false;
        public bool IsChecked
        {
            get => isChecked;
            set { isChecked = value; NotifyPropertyChanged("IsChecked"); }
        }
        private bool isDownloadHighlight;
        public bool IsDownloadHighlight
        {
            get => isDownloadHighlight;
            set
            {
                // Unlike the other flags, this one raises PropertyChanged only when the value
                // actually changes.
                if (isDownloadHighlight == value) return;
                isDownloadHighlight = value;
                NotifyPropertyChanged("IsDownloadHighlight");
            }
        }

        public static InfoOscFile FromByteArray(byte[] bytes, ref int offset)
        {
            // Returns null without moving offset when fewer than 22 bytes remain; for example,
            // offset 22 needs a buffer of at least 44 bytes.
            if (bytes == null || bytes.Length < offset + 22)
                return null;

            var row = new InfoOscFile();
            // The record layout is read in buffer order without swapping: TimeStamp is 8 bytes at
            // 0, Duration 4 at 8, FileSize 4 at 12, UID_OscStarted 4 at 16 and OscNum 2 at 20.
            row.TimeStamp = ModbusConvert.ToUInt64(bytes, offset + 0, SwapFormat.BigEndian);
            row.Duration = ModbusConvert.ToUInt32(bytes, offset + 8, SwapFormat.BigEndian);
            row.FileSize = ModbusConvert.ToUInt32(bytes, offset + 12, SwapFormat.BigEndian);
            row.UID_OscStarted = ModbusConvert.ToUInt32(bytes, offset + 16, SwapFormat.BigEndian);
            row.OscNum = ModbusConvert.ToUInt16(bytes, offset + 20, SwapFormat.BigEndian);
            // Advancing by the record size lets the caller read the next record; for example,
            // offset 0 becomes 22.
            offset += 22;
            return row;
        }
    }
}
