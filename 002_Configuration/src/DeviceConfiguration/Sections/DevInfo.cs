/*
 * Device information body in a fixed 1212-byte layout. It holds a device code, a 4-byte version,
 * five one-byte hardware fields and a 2-byte application version, then six 200-byte UTF-8 text
 * fields from offset 12. Reading takes every field from its fixed position, and writing fills a
 * zeroed array at the same positions. Properties raise no notification when set, so UpdateData
 * announces four of them through Notifier afterwards.
 */
using DeviceConfiguration.Utils;
using System;
using System.Linq;
using System.Text;

namespace DeviceConfiguration.Sections
{
    /// <summary>
    /// Класс данных конфигурации.
    /// </summary>
    public class DevInfo : Notifier, IBodySection
    {
        /// <summary>
        /// 12 bytes of fixed fields plus 6 text fields of 200 bytes each: 12 + 1200 = 1212.
        /// </summary>
        private int SectionSize = 1212;

        /// <summary>
        /// Код устройства
        /// </summary>
        public byte DeviceCode { get; set; } = 1;

        /// <summary>
        /// Версия раздела данных
        /// </summary>
        public UInt32 Version { get; set; } = 1;

        /// <summary>
        /// Код питания устройства
        /// </summary>
        public byte PowerCode { get; set; }

        /// <summary>
        /// Наличие дискретного расширителя
        /// </summary>
        public byte ExtModule { get; set; }

        /// <summary>
        /// Флаг наличия речевого модуляли GSM модуля
        /// </summary>
        public byte GsmModule { get; set; }

        /// <summary>
        /// Код Ethernet разъема
        /// </summary>
        public byte EthType { get; set; } = 2;

        ///<summary>
        ///Количество RS-485 
        ///</summary>
        public byte CntRs485 { get; set; } = 6;

        /// <summary>
        /// Текущая версия приложения
        /// </summary>
        public byte[] BfpoVersion { get; set; } = { 1, 0 };

        /// <summary>
        /// Имя устройства
        /// </summary>
        public string DevName { get; set; } = "ELRITOR";

        /// <summary>
        /// Имя организации
        /// </summary>
        public string Organization { get; set; } = "Название организации, к которой относится устройство";

        /// <summary>
        /// Объект устройства
        /// </summary>
        public string Object { get; set; } = "Название объекта, на котором эксплуатируется устройство";

        /// <summary>
        /// Присоединение устройства
        /// </summary>
        public string AccessionName { get; set; } = "Название присоединения";

        /// <summary>
        /// Примечания
        /// </summary>
        public string Notes { get; set; } = "Примечания";

        /// <summary>
        /// Производитель
        /// </summary>
        public string Manufacturer { get; set; } = "PRIRONOR";



        /// <summary>
        /// Конструктор данных конфигурации
        /// </summary>
        /// <param name="version">Версия раздела данных конфигурации</param>
        public DevInfo(UInt32 version)
        {
            // The constructor only stores the version; the byte layout and SectionSize do not
            // depend on it.
            Version = version;
        }

        /// <summary>
        /// Возвращает версию раздела данных
        /// </summary>
        /// <returns>Версия раздела данных</returns>
        public uint GetVersion() { return Version; }

        /// <summary>
        /// Announces only CntRs485, EthType, GsmModule and PowerCode; other properties changed by a
        /// load are not announced here.
        /// </summary>
        public void UpdateData()
        {
            NotifyPropertyChanged("CntRs485");
            NotifyPropertyChanged("EthType");
            NotifyPropertyChanged("GsmModule");
            NotifyPropertyChanged("PowerCode");
        }

        /// <summary>
        /// Первоначальная инициализация данных конфигурации
        /// </summary>
        /// <param name="version">Версия раздела данных</param>
        /// <param name="bytes">Массив байт с данными</param>
        /// <param name="offset">Смещение в массиве</param>
        /// <param name="size">Длина массива</param>
        /// <returns>Код ошибки <see cref="CfgResultCode"/></returns>
        public CfgResultCode FromByteArray(uint version, byte[] bytes, int offset, int size)
        {
            // Fields are read at fixed positions up to offset + 1211, so the buffer must hold 1212
            // bytes from offset or the indexing throws.
            DeviceCode = bytes[offset];
            // The version in the data replaces the one given to the constructor, and GetVersion
            // returns it from then on.
            Version = BitConverter.ToUInt32(bytes, 1 + offset);
            PowerCode = bytes[5 + offset];
            ExtModule = bytes[6 + offset];
            EthType = bytes[7 + offset];
            CntRs485 = bytes[8 + offset];
            GsmModule = bytes[9 + offset];
            // A fresh array is made on each read, so an array handed out earlier keeps its old
            // values.
            BfpoVersion = new byte[2];
            BfpoVersion[0] = bytes[10 + offset];
            BfpoVersion[1] = bytes[11 + offset];
            // Each text field is 200 bytes; Trim removes the null padding at both ends.
            DevName = Encoding.UTF8.GetString(bytes, 12 + offset, 200).Trim('\0');
            Organization = Encoding.UTF8.GetString(bytes, 212 + offset, 200).Trim('\0');
            Object = Encoding.UTF8.GetString(bytes, 412 + offset, 200).Trim('\0');
            AccessionName = Encoding.UTF8.GetString(bytes, 612 + offset, 200).Trim('\0');
            Notes = Encoding.UTF8.GetString(bytes, 812 + offset, 200).Trim('\0');
            Manufacturer = Encoding.UTF8.GetString(bytes, 1012 + offset, 200).Trim('\0');
            return CfgResultCode.SUCCESS;
        }

        public static DevInfo GetDefaultConfig(uint version = 1, string nameDev = "ELRITOR")
        {
            // Only the device name differs from the property defaults.
            return new DevInfo(version) { DevName = nameDev };
        }
        public static DevInfo GetDefaultDINConfig(uint version = 1)
        {
            // The DIN variant overrides the name, the RS-485 count, the Ethernet code and the
            // power code.
            return new DevInfo(version) { DevName = "ELRITOR-DIN", CntRs485 = 1, EthType = 0, PowerCode = 220 };
        }

        /// <summary>
        /// Сохранение конфигурации в массиве байт
        /// </summary>
        /// <param name="version">Рабочая версия раздела данных</param>
        /// <returns>Массив байт с данными</returns>
        public byte[] ToByteArray(uint version)
        {
            // The zeroed array provides the null padding of every text field.
            byte[] bytes = new byte[SectionSize];
            bytes[0] = DeviceCode;
            Array.Copy(BitConverter.GetBytes(Version), 0, bytes, 1, 4);
            bytes[5] = PowerCode;
            bytes[6] = ExtModule;
            bytes[7] = EthType;
            bytes[8] = CntRs485;
            bytes[9] = GsmModule;
            // BfpoVersion must have at least two elements.
            bytes[10] = BfpoVersion[0];
            bytes[11] = BfpoVersion[1];
            //Заполнение строкового поля имя устройства
            byte[] arrDevName = Encoding.UTF8.GetBytes(DevName);
            // At most 199 bytes are copied, ending on a whole character, so each 200-byte field ends
            // with at least one null; a 250-byte name keeps at most its first 199 bytes.
            Array.Copy(arrDevName, 0, bytes, 12, ArrayHelper.Utf8Length(arrDevName, 199));
            arrDevName = Encoding.UTF8.GetBytes(Organization);
            Array.Copy(arrDevName, 0, bytes, 212, ArrayHelper.Utf8Length(arrDevName, 199));
            arrDevName = Encoding.UTF8.GetBytes(Object);
            Array.Copy(arrDevName, 0, bytes, 412, ArrayHelper.Utf8Length(arrDevName, 199));
            arrDevName = Encoding.UTF8.GetBytes(AccessionName);
            Array.Copy(arrDevName, 0, bytes, 612, ArrayHelper.Utf8Length(arrDevName, 199));
            arrDevName = Encoding.UTF8.GetBytes(Notes);
            Array.Copy(arrDevName, 0, bytes, 812, ArrayHelper.Utf8Length(arrDevName, 199));
            arrDevName = Encoding.UTF8.GetBytes(Manufacturer);
            Array.Copy(arrDevName, 0, bytes, 1012, ArrayHelper.Utf8Length(arrDevName, 199));
            return bytes;
        }


    }
}
