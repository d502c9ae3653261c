/*
 * Extended device information body in a fixed 1215-byte layout. It starts with a device code, a
 * 4-byte version and the power code. Then come the counts of discrete and analog inputs and
 * outputs, the RS-485 count, an Ethernet flag, a 2-byte application version and an extension
 * module address. Six 200-byte UTF-8 text fields follow from offset 15. The fixed part is three
 * bytes longer than in DevInfo, so every text field sits three bytes later, and the properties
 * raise no change notifications.
 */
using DeviceConfiguration.Utils;
using System;
using System.Text;

namespace DeviceConfiguration.Sections
{
    /// <summary>
    /// Класс данных конфигурации.
    /// </summary>
    public class DevInfoExt : IBodySection
    {
        /// <summary>
        /// 15 bytes of fixed fields plus 6 × 200 bytes of text: 15 + 1200 = 1215.
        /// </summary>
        private int SectionSize = 1215;
        
        /// <summary>
        /// Код устройства
        /// </summary>
        public byte DeviceCode { get; set; } = 2;

        /// <summary>
        /// Версия раздела данных
        /// </summary>
        public UInt32 Version { get; set; } = 1;

        /// <summary>
        /// Код питания устройства
        /// </summary>
        public byte PowerCode { get; set; }

        /// <summary>
        /// Наличие дискретных входов
        /// </summary>
        public byte CountDI { get; set; } = 10;

        /// <summary>
        /// Наличие дискретных выходов
        /// </summary>
        public byte CountDO { get; set; } = 9;

        /// <summary>
        /// Наличие аналоговых входов
        /// </summary>
        public byte CountAI { get; set; } = 6;

        /// <summary>
        /// Наличие аналоговых выходов
        /// </summary>
        public byte CountAO { get; set; } = 4;

        ///<summary>
        ///Количество RS-485 
        ///</summary>
        public byte CntRs485 { get; set; } = 5;

        /// <summary>
        /// Код Ethernet разъема
        /// </summary>
        public byte FlagEth { get; set; } = 1;

        /// <summary>
        /// Текущая версия приложения
        /// </summary>
        public byte[] BfpoVersion { get; set; } = { 1, 0 };

        /// <summary>
        /// Адрес расширителя устройствам 5-13
        /// </summary>
        public byte ExtModuleAddress { get; set; }

        /// <summary>
        /// Имя устройства
        /// </summary>
        public string DevName { get; set; } = "USPD";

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
        /// <param name="address">Адрес устройства</param>
        /// <param name="version">Версия раздела данных конфигурации</param>
        public DevInfoExt(byte address, UInt32 version)
        {
            // Only the version is kept; the byte layout does not depend on it.
            Version = version;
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
            // The buffer must hold 1215 bytes from offset; fields are read at fixed positions up
            // to offset + 1214, and an index past the end throws.
            DeviceCode = bytes[offset];
            // The version in the data replaces the constructor's value and is what GetVersion
            // returns afterwards.
            Version = BitConverter.ToUInt32(bytes, 1 + offset);
            PowerCode = bytes[5 + offset];
            // Each count is one byte, so it ranges from 0 to 255; the defaults are 10, 9, 6 and 4.
            CountDI = bytes[6 + offset];
            CountDO = bytes[7 + offset];
            CountAI = bytes[8 + offset];
            CountAO = bytes[9 + offset];
            CntRs485 = bytes[10 + offset];
            FlagEth = bytes[11 + offset];
            // A new array is made on each read, so arrays handed out earlier keep their old
            // values.
            BfpoVersion = new byte[2];
            BfpoVersion[0] = bytes[12 + offset];
            BfpoVersion[1] = bytes[13 + offset];
            // The extension module address follows the 2-byte application version at 12 and 13.
            ExtModuleAddress = bytes[14 + offset];
            //Заполнение строкового поля имя устройства
            DevName = Encoding.UTF8.GetString(bytes, 15 + offset, 200).Trim('\0');
            Organization = Encoding.UTF8.GetString(bytes, 215 + offset, 200).Trim('\0');
            Object = Encoding.UTF8.GetString(bytes, 415 + offset, 200).Trim('\0');
            AccessionName = Encoding.UTF8.GetString(bytes, 615 + offset, 200).Trim('\0');
            Notes = Encoding.UTF8.GetString(bytes, 815 + offset, 200).Trim('\0');
            Manufacturer = Encoding.UTF8.GetString(bytes, 1015 + offset, 200).Trim('\0');
            return CfgResultCode.SUCCESS;
        }

        public static DevInfoExt GetDefaultConfig(byte address, uint version = 1)
        {
            // The default consists of the property initializers with the given version.
            DevInfoExt info = new DevInfoExt(address, version);
            return info;
        }

        /// <summary>
        /// Returns the version from the last read, or the constructor's value before any read.
        /// </summary>
        public uint GetVersion() { return Version; }

        /// <summary>
        /// Сохранение конфигурации в массиве байт
        /// </summary>
        /// <param name="version">Рабочая версия раздела данных</param>
        /// <returns>Массив байт с данными</returns>
        public byte[] ToByteArray(uint version)
        {
            // The zeroed array means text fields shorter than 200 bytes are padded with nulls.
            byte[] bytes = new byte[SectionSize];
            //Инициализация конфигурации
            bytes[0] = DeviceCode;
            Array.Copy(BitConverter.GetBytes(Version), 0, bytes, 1, 4);
            bytes[5] = PowerCode;
            bytes[6] = CountDI;
            bytes[7] = CountDO;
            bytes[8] = CountAI;
            bytes[9] = CountAO;
            bytes[10] = CntRs485;
            bytes[11] = FlagEth;
            // BfpoVersion must have at least two elements.
            bytes[12] = BfpoVersion[0];
            bytes[13] = BfpoVersion[1];
            bytes[14] = ExtModuleAddress;
            //Заполнение строкового поля имя устройства
            byte[] arrDevName = Encoding.UTF8.GetBytes(DevName);
            // Copying 199 bytes at most keeps a trailing null in each 200-byte field; longer text
            // is cut at a character boundary within its first 199 bytes.
            Array.Copy(arrDevName, 0, bytes, 15, ArrayHelper.Utf8Length(arrDevName, 199));
            arrDevName = Encoding.UTF8.GetBytes(Organization);
            Array.Copy(arrDevName, 0, bytes, 215, ArrayHelper.Utf8Length(arrDevName, 199));
            arrDevName = Encoding.UTF8.GetBytes(Object);
            Array.Copy(arrDevName, 0, bytes, 415, ArrayHelper.Utf8Length(arrDevName, 199));
            arrDevName = Encoding.UTF8.GetBytes(AccessionName);
            Array.Copy(arrDevName, 0, bytes, 615, ArrayHelper.Utf8Length(arrDevName, 199));
            arrDevName = Encoding.UTF8.GetBytes(Notes);
            Array.Copy(arrDevName, 0, bytes, 815, ArrayHelper.Utf8Length(arrDevName, 199));
            arrDevName = Encoding.UTF8.GetBytes(Manufacturer);
            Array.Copy(arrDevName, 0, bytes, 1015, ArrayHelper.Utf8Length(arrDevName, 199));
            return bytes;
        }

    }
}
