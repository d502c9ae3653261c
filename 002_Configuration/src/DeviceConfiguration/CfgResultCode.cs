/*
 * Result codes of reading and writing a configuration file. SUCCESS is zero; ALL_OK is the name
 * the program uses for the same value. The global using lets the section files that name the enum
 * without importing DeviceConfiguration see it.
 */
global using DeviceConfiguration;

namespace DeviceConfiguration
{
    /// <summary>
    /// Код результата операции с конфигурацией
    /// </summary>
    public enum CfgResultCode
    {
        SUCCESS = 0,
        ALL_OK = SUCCESS,
        INVALID_ARGUMENTS,
        INVALID_FILE_SIGNATURE,
        INVALID_FILE_SIZE,
        UNSUPPORTED_FILE_STRUCTURE,
        INVALID_SECTION_SIGNATURE,
        INVALID_SECTION_SIZE,
        INVALID_CRC_OF_SECTION,
        UNKNOWN_SECTION_NAME,
    }
}
