/*
 * Holds a device configuration as a header plus an ordered list of typed sections, and converts it
 * to and from the binary file layout. ParseConfig reads the header first. It then walks the
 * sections one after another from the header's first-section offset, and each section's length
 * says where the next one starts. ToByteArray writes the header and appends each section's bytes
 * in collection order. While parsing runs, the static ConfigParseContext tells whether the header
 * has the KIWI signature, so code that runs during section parsing can read that without a
 * parameter. The Generate methods fill a Config with sample sections for three device layouts.
 */
using DeviceConfiguration.Sections;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace DeviceConfiguration
{
    /// <summary>
    /// Контейнер загруженных/создаваемых конфигураций.
    /// </summary>
    public class Config
    {
        /// <summary>
        /// Holds the signature, the version and the first-section offset, which both parsing and
        /// writing depend on.
        /// </summary>
        public ConfigHeader Header { get; set; }
        /// <summary>
        /// Observable, so a bound WPF view follows each addition and the Clear done on every parse.
        /// The order here is the order in which sections are written.
        /// </summary>
        public ObservableCollection<BaseSection> Sections { get; set; } = new ObservableCollection<BaseSection>();

        public Config()
        {
            Header = new ConfigHeader();
        }

        /// <summary>
        /// Метод для парсинга конфигурации из массива байт
        /// </summary>
        /// <param name="data">Массив байт с конфигурацией</param>
        /// <returns>параметр CfgResultCode</returns>
        public CfgResultCode ParseConfig(byte[] data)
        {
            // The header is parsed before anything else, and Sections is emptied even when the
            // header fails, so a failed parse leaves no old sections behind.
            CfgResultCode result = Header.FromByteArray(data);
            Sections.Clear();
            if (result != CfgResultCode.SUCCESS)
            {
                return result;
            }
            // Begin is paired with End in the finally block, which clears the flag even if a
            // section parser throws, so a later parse never inherits a KIWI flag.
            ConfigParseContext.Begin(Header.IsKiwiConfig);
            try
            {
                // Parsing starts at the offset stored in the file, 230 for headers written by
                // ToByteArray, not at a fixed position.
                int offset = Header.OffsetOfFirstSection;
                // The loop ends at the end of the data or at the first section that fails. The
                // failing section is not added and its code becomes the result, while sections
                // already read stay in the collection.
                while ((offset < data.Length) && (result == CfgResultCode.SUCCESS))
                {
                    BaseSection section = new BaseSection();
                    result = section.FromByteArray(Header.Version, data, offset);
                    if (result == CfgResultCode.SUCCESS)
                    {
                        Sections.Add(section);
                        // Each section's own length field decides where the next one begins. For
                        // example, a section of length 60 read at offset 230 moves the cursor to
                        // 290.
                        offset = (int)(offset + section.Header.SectionLength);
                    }
                }
            }
            finally
            {
                ConfigParseContext.End();
            }
            return result;
        }

        /// <summary>
        /// Конвертация конфигурации в массив байт
        /// </summary>
        /// <returns>Массив байт</returns>
        public byte[] ToByteArray()
        {
            // Header.ToByteArray also sets the header timestamp to the current time, so every call
            // changes Timestamp and raises its change notification.
            byte[] buffer = Header.ToByteArray();
            foreach (BaseSection section in Sections)
            {
                // Sections are written with the header's version, and a section that returns null
                // is left out of the output entirely.
                byte[] secBuff = section.GetByteArray(Header.Version);
                if (secBuff != null)
                {
                    // Sections are appended directly after the 230-byte header, which matches
                    // where ParseConfig starts reading as long as OffsetOfFirstSection is 230.
                    buffer = buffer.Concat(secBuff).ToArray();
                }
            }
            return buffer;
        }


        #region TestConfigConstructor
        /// <summary>
        /// Метод для тестового конструктора конфигурации модуля
        /// </summary>
        /// <param name="config">Объект конфигурации</param>
        public static void GenerateTestConfig(Config config)
        {
            // Appends to whatever Sections already holds and leaves the header as is, so it keeps
            // its default signature. Main-unit sections have plain names, and extension-module
            // sections carry a 1 or 0 suffix.
            BaseSection section = new BaseSection("DevInfo");
            section.Body = DevInfo.GetDefaultConfig(1,"ELRITOR");
            config.Sections.Add(section);
            
            section = new BaseSection("Settings");
            section.Body = Settings.GetDefaultConfig(1);
            config.Sections.Add(section);

            section = new BaseSection("SerialLines");
            section.Body = SerialLines.GetDefaultConfig(1);
            config.Sections.Add(section);

            section = new BaseSection("Ethernet");
            section.Body = Ethernet.GetDefaultConfig(1);
            config.Sections.Add(section);

            section = new BaseSection("ModbusSvr");
            section.Body = Configuration.Sections.ModbusSvr.GetDefaultConfig(1);
            config.Sections.Add(section);

            section = new BaseSection("ModbusCli");
            section.Body = Configuration.Sections.ModbusCli.GetDefaultConfig(1);
            config.Sections.Add(section);

            section = new BaseSection("Iec104Svr");
            section.Body = Configuration.Sections.Iec104Svr.GetDefaultConfig(1);
            config.Sections.Add(section);

            section = new BaseSection("Iec101Svr");
            section.Body = Configuration.Sections.Iec101Svr.GetDefaultConfig(1);
            config.Sections.Add(section);

            section = new BaseSection("Iec101Cli");
            section.Body = Configuration.Sections.Iec101Cli.GetDefaultConfig(1);
            config.Sections.Add(section);

            section = new BaseSection("Iec61850Cid");
            section.Body = Configuration.Sections.Iec61850Cid.GetDefaultConfigBase(0);
            config.Sections.Add(section);

            section = new BaseSection("FLDiagram");
            section.Body = new Configuration.Sections.FLDiagram();
            config.Sections.Add(section);

            section = new BaseSection("Settings4G");
            section.Body = new Configuration.Sections.Settings4G();
            config.Sections.Add(section);

            section = new BaseSection("FtpServer");
            section.Body = new Configuration.Sections.FtpServer();
            config.Sections.Add(section);
            
            section = new BaseSection("FLByteCode");
            var body = new Configuration.Sections.FLByteCode();
            section.Body = body;
            if (section.Body != null)
            {
                config.Sections.Add(section);
            }

            // Only the DevInfoExt1 body gets ExtModuleAddress set to 1 after creation, while
            // DevInfoExt0 below keeps the value from its default config.
            section = new BaseSection("DevInfoExt1");
            section.Body = DevInfoExt.GetDefaultConfig(1, 1);
            ((DevInfoExt)section.Body).ExtModuleAddress = 1;
            config.Sections.Add(section);

            section = new BaseSection("SettingsExt1");
            section.Body = Settings.GetDefaultConfigExt(1, 1);
            config.Sections.Add(section);

            section = new BaseSection("DInpExt1");
            section.Body = DInpExt.GetDefaultConfig(1, 1);
            config.Sections.Add(section);

            section = new BaseSection("DOutExt1");
            section.Body = DOutExt.GetDefaultConfig(1, 1);
            config.Sections.Add(section);

            section = new BaseSection("AInpExt1");
            section.Body = AInpExt.GetDefaultConfig(1, 1);
            config.Sections.Add(section);

            section = new BaseSection("AOutExt1");
            section.Body = AOutExt.GetDefaultConfig(1, 1);
            config.Sections.Add(section);

            section = new BaseSection("SerialLines1");
            section.Body = SerialLinesExt.GetDefaultConfig(1, 1);
            config.Sections.Add(section);

            section = new BaseSection("DevInfoExt0");
            section.Body = DevInfoExt.GetDefaultConfig(1, 1);
            config.Sections.Add(section);

            section = new BaseSection("Ethernet1");
            section.Body = Ethernet.GetDefaultConfig(1);
            config.Sections.Add(section);

            section = new BaseSection("ModbusSvr1");
            section.Body = Configuration.Sections.ModbusSvr.GetDefaultConfig(1);
            if (section.Body!=null)
            {
                config.Sections.Add(section);
            }
        }

        /// <summary>
        /// Метод для тестового конструктора конфигурации модуля ДИН
        /// </summary>
        /// <param name="config">Объект конфигурации</param>
        public static void GenerateTestGARADINConfig(Config config)
        {
            // The DIN signature is one of the three that IsSupportedSignature accepts, so a file
            // written from this config parses back. Sections are appended without clearing first.
            config.Header.Signature = "Elritor-din Config";

            BaseSection section = new BaseSection("DevInfo");
            section.Body = DevInfo.GetDefaultDINConfig(1);
            config.Sections.Add(section);

            section = new BaseSection("Settings");
            section.Body = Settings.GetDefaultDINConfig(1);
            config.Sections.Add(section);

            section = new BaseSection("SerialLines");
            section.Body = SerialLines.GetDefaultDINConfig(2);
            config.Sections.Add(section);

            section = new BaseSection("Ethernet");
            section.Body = Ethernet.GetDefaultDINConfig(1);
            config.Sections.Add(section);

            section = new BaseSection("ModuleDIN");
            section.Body = Configuration.Sections.ModuleDIN.GetDefaultConfig(1);
            config.Sections.Add(section);

            section = new BaseSection("Iec104Svr");
            section.Body = Configuration.Sections.Iec104Svr.GetDefaultConfigDIN(1);
            config.Sections.Add(section);

            section = new BaseSection("Iec101Svr");
            section.Body = Configuration.Sections.Iec101Svr.GetDefaultDINConfig(1);
            config.Sections.Add(section);

            section = new BaseSection("FLDiagram");
            section.Body = new Configuration.Sections.FLDiagram();
            config.Sections.Add(section);

            section = new BaseSection("FLByteCode");
            var body = new Configuration.Sections.FLByteCode();
            section.Body = body;
            config.Sections.Add(section);

            section = new BaseSection("DInpExt");
            section.Body = DInpExt.GetDefaultDINConfig(1, 1);
            config.Sections.Add(section);

            section = new BaseSection("DOutExt");
            section.Body = DOutExt.GetDefaultDINConfig(1, 1);
            config.Sections.Add(section);

            section = new BaseSection("AInpExt");
            section.Body = AInpExt.GetDefaultDINConfig(1, 1);
            config.Sections.Add(section);

            section = new BaseSection("AOutExt");
            section.Body = AOutExt.GetDefaultDINConfig(1, 1);
            config.Sections.Add(section);

            section = new BaseSection("TInpExt");
            section.Body = TInpExt.GetDefaultConfig(1, 1);
            config.Sections.Add(section);

            var sectionOscillograph = new BaseSection("OscSettings");
            sectionOscillograph.Body = new Configuration.Sections.OscSettings(1);

            config.Sections.Add(sectionOscillograph);

            section = new BaseSection("Iec61850Cid");
            section.Body = Configuration.Sections.Iec61850Cid.GetDefaultConfigDIN(0);
            config.Sections.Add(section);
        }

        /// <summary>
        /// Unlike the other two generators, it clears Sections first, so the result holds only
        /// extension-module sections, all with the 0 suffix. The header, including its signature,
        /// is not changed.
        /// </summary>
        public static void GenerateTestEMConfig(Config config)
        {
            config.Sections.Clear();

            BaseSection section = new BaseSection("DevInfoExt0");
            section.Body = DevInfoExt.GetDefaultConfig(1, 1);
            config.Sections.Add(section);

            section = new BaseSection("SettingsExt0");
            section.Body = Settings.GetDefaultConfigExt(1, 1);
            config.Sections.Add(section);

            section = new BaseSection("DInpExt0");
            section.Body = DInpExt.GetDefaultConfig(1, 1);
            config.Sections.Add(section);

            section = new BaseSection("DOutExt0");
            section.Body = DOutExt.GetDefaultConfig(1, 1);
            config.Sections.Add(section);

            section = new BaseSection("AInpExt0");
            section.Body = AInpExt.GetDefaultConfig(1, 1);
            config.Sections.Add(section);

            section = new BaseSection("AOutExt0");
            section.Body = AOutExt.GetDefaultConfig(1, 1);
            config.Sections.Add(section);

            section = new BaseSection("SerialLines0");
            section.Body = SerialLinesExt.GetDefaultConfig(1, 1);
            config.Sections.Add(section);

            section = new BaseSection("Ethernet0");
            section.Body = Ethernet.GetDefaultConfig(1);
            config.Sections.Add(section);

            section = new BaseSection("Iec104Svr0");
            section.Body = Configuration.Sections.Iec104Svr.GetDefaultConfigExtension(1);
            config.Sections.Add(section);

            section = new BaseSection("Iec101Svr0");
            section.Body = Configuration.Sections.Iec101Svr.GetDefaultConfig(1);
            config.Sections.Add(section);

            section = new BaseSection("Iec101Cli0");
            section.Body = Configuration.Sections.Iec101Cli.GetDefaultConfig(1);
            config.Sections.Add(section);

            section = new BaseSection("Iec61850Cid0");
            section.Body = Configuration.Sections.Iec61850Cid.GetDefaultConfigEM(0);
            config.Sections.Add(section);

            section = new BaseSection("FLDiagram0");
            section.Body = new Configuration.Sections.FLDiagram();
            config.Sections.Add(section);

            section = new BaseSection("FLByteCode0");
            var body = new Configuration.Sections.FLByteCode();
            section.Body = body;
            if (section.Body != null)
            {
                config.Sections.Add(section);
            }
        }

        #endregion
    }

    /// <summary>
    /// Process-wide static state shared by every Config, set by Begin and cleared by End around the
    /// section loop in ParseConfig.
    /// </summary>
    public static class ConfigParseContext
    {
        /// <summary>
        /// Outside a ParseConfig call this reads false, because ParseConfig always calls End in its
        /// finally block.
        /// </summary>
        public static bool IsKiwiConfig { get; private set; }

        public static void Begin(bool isKiwiConfig)
        {
            IsKiwiConfig = isKiwiConfig;
        }

        public static void End()
        {
            IsKiwiConfig = false;
        }
    }
}
