/*
 * Tells which kind of configuration file a byte array holds, from the file itself: the header
 * signature, and for "USPD Config" files whether the main unit's "DevInfo" section is there (USPD)
 * or only extension-module sections ("DevInfoExt0", extension module).
 */
using DeviceConfiguration.Sections;
using Helpers;
using System.Collections.Generic;
using System.ComponentModel;

namespace DeviceConfiguration
{
    public enum ConfigFileKind
    {
        [Description("неизвестный файл")] Unknown,
        [Description("конфигурация УСПД")] USPD,
        [Description("конфигурация ELRITOR-DIN")] ElritorDIN,
        [Description("конфигурация модуля расширения")] ExtensionModule,
        [Description("конфигурация KIWI")] Kiwi,
    }

    public static class ConfigFileKindDetector
    {
        public static ConfigFileKind Detect(byte[] data)
        {
            ConfigHeader header = new ConfigHeader();
            if (header.FromByteArray(data) != CfgResultCode.SUCCESS)
                return ConfigFileKind.Unknown;
            if (header.IsKiwiConfig)
                return ConfigFileKind.Kiwi;
            if (header.Signature == "Elritor-din Conf") // "Elritor-din Config" as the 16-byte field holds it
                return ConfigFileKind.ElritorDIN;

            HashSet<string> names = new HashSet<string>();
            int offset = header.OffsetOfFirstSection;
            SectionHeader section = new SectionHeader();
            while (offset < data.Length && section.FromByteArray(header.Version, data, offset) == CfgResultCode.SUCCESS)
            {
                names.Add(section.SectionName);
                offset += (int)section.SectionLength;
            }
            if (names.Contains("DevInfo"))
                return ConfigFileKind.USPD;
            if (names.Contains("DevInfoExt0"))
                return ConfigFileKind.ExtensionModule;
            return ConfigFileKind.Unknown;
        }

        public static string MismatchMessage(ConfigFileKind expected, ConfigFileKind detected)
        {
            return $"Файл не подходит.\nОжидается: {expected.GetDescription()}.\nВыбран файл: {detected.GetDescription()}.";
        }
    }
}
