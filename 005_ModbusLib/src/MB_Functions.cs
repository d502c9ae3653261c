namespace ModbusLib
{
    /// <summary>
    /// Modbus function codes (standard function +  user defined functions)
    /// </summary>
    public enum MB_Functions : byte
    {
        /// <summary>
        /// Not a function
        /// </summary>
        MB_NOT_A_FUNCTION = 0,
        /// <summary>
        /// Read coils
        /// </summary>
        MB_READ_COILS = 1,
        /// <summary>
        /// Read discrete inputs
        /// </summary>
        MB_READ_DISCRETE_INPUTS = 2,
        /// <summary>
        /// Read holding registers
        /// </summary>
        MB_READ_HOLDING_REGISTERS = 3,
        /// <summary>
        /// Read input registers
        /// </summary>
        MB_READ_INPUT_REGISTERS = 4,
        /// <summary>
        /// Write single coil
        /// </summary>
        MB_WRITE_SINGLE_COIL = 5,
        /// <summary>
        /// Write single holding register
        /// </summary>
        MB_WRITE_SINGLE_REGISTER = 6,
        /// <summary>
        /// Write multiple holding registers
        /// </summary>
        MB_WRITE_MULTIPLE_REGISTERS = 16,
        /// <summary>
        /// User defined function
        /// </summary>
        MB_USER_FUNCTION_65 = 65
    }

    /// <summary>
    /// Custom Modbus functions codes (Function 65 - User function)
    /// </summary>
    public enum MB_SubFunctions : byte
    {
        /// <summary>
        /// Opening a communication session
        /// </summary>
        MB_OPENING_COMMUNICATION_SESSION = 1,
        /// <summary>
        /// Closing a communication session
        /// </summary>
        MB_CLOSING_COMMUNICATION_SESSION = 2,
        /// <summary>
        /// Updating device software
        /// </summary>
        MB_UPDATING_DEVICE_SOFTWARE = 3,
        /// <summary>
        /// Reading current date and time
        /// </summary>
        MB_READING_CURRENT_DATE_AND_TIME = 4,
        /// <summary>
        /// Setting current date and time
        /// </summary>
        MB_SETTING_CURRENT_DATE_AND_TIME = 5,
        /// <summary>
        /// Reading local time parameters
        /// </summary>
        MB_READING_LOCAL_TIME_PARAMETERS = 6,
        /// <summary>
        /// Writing local time parameters
        /// </summary>
        MB_WRITING_LOCAL_TIME_PARAMETERS = 7,
        /// <summary>
        /// Setting operating mode
        /// </summary>
        MB_SETTING_OPERATING_MODE = 8,
        /// <summary>
        /// Reading operating mode
        /// </summary>
        MB_READING_OPERATING_MODE = 9,
        /// <summary>
        /// Reading parameters
        /// </summary>
        MB_READING_PARAMETERS = 10,
        /// <summary>
        /// Writing setpoints
        /// </summary>
        MB_WRITING_SETPOINTS = 11,
        /// <summary>
        /// Setting active setpoint program number
        /// </summary>
        MB_SETTING_ACTIVE_SETPOINT_PROGRAM_NUMBER = 12,
        /// <summary>
        /// Reading active setpoint program number
        /// </summary>
        MB_READING_ACTIVE_SETPOINT_PROGRAM_NUMBER = 13,
        /// <summary>
        /// Reading event names by bit numbers in event mask
        /// </summary>
        MB_READING_EVENT_NAMES_BY_BIT_NUMBERS_IN_EVENT_MASK = 14,
        /// <summary>
        /// Reading current status of binary inputs
        /// </summary>
        MB_READING_CURRENT_STATUS_OF_BINARY_INPUTS = 16,
        /// <summary>
        /// Reading current state of binary outputs
        /// </summary>
        MB_READING_CURRENT_STATE_OF_BINARY_OUTPUTS = 17,
        /// <summary>
        /// Reading current status of binary input signals
        /// </summary>
        MB_READING_CURRENT_STATUS_OF_BINARY_INPUT_SIGNALS = 18,
        /// <summary>
        /// Reading current status of binary output signals
        /// </summary>
        MB_READING_CURRENT_STATUS_OF_BINARY_OUTPUT_SIGNALS = 19,
        /// <summary>
        /// Reading list of binary signals
        /// </summary>
        MB_READING_LIST_OF_BINARY_SIGNALS = 20,
        /// <summary>
        /// Reading number of oscillograms
        /// </summary>
        MB_READING_NUMBER_OF_OSCILLOGRAMS = 21,
        /// <summary>
        /// Reading waveform information
        /// </summary>
        MB_READING_WAVEFORM_INFORMATION = 22,
        /// <summary>
        /// Reading flash memory information
        /// </summary>
        MB_READING_FLASH_MEMORY_INFORMATION = 23,
        /// <summary>
        /// Reading event log record descriptor
        /// </summary>
        MB_READING_EVENT_LOG_RECORD_DESCRIPTOR = 24,
        /// <summary>
        /// Reading log entries
        /// </summary>
        MB_READING_LOG_ENTRIES = 25,
        /// <summary>
        /// Reading log record summary information
        /// </summary>
        MB_READING_LOG_RECORD_SUMMARY_INFORMATION = 26,
        /// <summary>
        /// Generating file containing log entries for specified period
        /// </summary>
        MB_GENERATING_FILE_CONTAINING_LOG_ENTRIES_FOR_SPECIFIED_PERIOD = 27,
        /// <summary>
        /// Opening catalog
        /// </summary>
        MB_OPENING_CATALOG = 28,
        /// <summary>
        /// Reading next catalog item
        /// </summary>
        MB_READING_NEXT_CATALOG_ITEM = 29,
        /// <summary>
        /// Getting information about file or directory
        /// </summary>
        MB_GETTING_INFORMATION_ABOUT_FILE_OR_DIRECTORY = 30,
        /// <summary>
        /// Opening file
        /// </summary>
        MB_OPENING_FILE = 31,
        /// <summary>
        /// Writing file
        /// </summary>
        MB_WRITING_FILE = 32,
        /// <summary>
        /// Reading file
        /// </summary>
        MB_READING_FILE = 33,
        /// <summary>
        /// Closing file
        /// </summary>
        MB_CLOSING_FILE = 34,
        /// <summary>
        /// Deleting file
        /// </summary>
        MB_DELETING_FILE = 35,
        /// <summary>
        /// Applying configuration file
        /// </summary>
        MB_APPLYING_CONFIGURATION_FILE = 36,
        /// <summary>
        /// Transmitting customer status information
        /// </summary>
        MB_TRANSMITTING_CUSTOMER_STATUS_INFORMATION = 37,
        /// <summary>
        /// Transmitting customer identification data
        /// </summary>
        MB_TRANSMITTING_CUSTOMER_IDENTIFICATION_DATA = 38,
        /// <summary>
        /// Requesting execution of an operation
        /// </summary>
        MB_REQUESTING_EXECUTION_OF_AN_OPERATION = 39,
        /// <summary>
        /// Exchange of messages between clients
        /// </summary>
        MB_EXCHANGE_OF_MESSAGES_BETWEEN_CLIENTS = 40,
        /// <summary>
        /// Reading descriptor of alarm log record
        /// </summary>
        MB_READING_DESCRIPTOR_OF_ALARM_LOG_RECORD = 41,
        /// <summary>
        /// Opening file for access in compressed form
        /// </summary>
        MB_OPENING_FILE_FOR_ACCESS_IN_COMPRESSED_FORM = 42,
        /// <summary>
        /// Writing compressed file
        /// </summary>
        MB_WRITING_COMPRESSED_FILE = 43,
        /// <summary>
        /// Reading compressed file
        /// </summary>
        MB_READING_COMPRESSED_FILE = 44,
        /// <summary>
        /// Closing compressed file
        /// </summary>
        MB_CLOSING_COMPRESSED_FILE = 45,
        /// <summary>
        /// Transferring configuration of communication module
        /// </summary>
        MB_TRANSFERRING_CONFIGURATION_OF_COMMUNICATION_MODULE = 46,
        /// <summary>
        /// Reading number of configuration backups
        /// </summary>
        MB_READING_NUMBER_OF_CONFIGURATION_BACKUPS = 50,
        /// <summary>
        /// Reading information about configuration backups
        /// </summary>
        MB_READING_INFORMATION_ABOUT_CONFIGURATION_BACKUPS = 51,
        /// <summary>
        /// F65-SC Create user account
        /// </summary>
        MBUF65_SC_CREATE_USER_ACCOUNT = 52,
        /// <summary>
        /// F65-SC Remove user account
        /// </summary>
        MBUF65_SC_REMOVE_USER_ACCOUNT = 53,
        /// <summary>
        /// F65-SC Set password for control panel
        /// </summary>
        MBUF65_SC_SET_PASSWORD_FOR_CONTROL_PANEL = 54,
        /// <summary>
        /// F65-SC Set password for Kiwi
        /// </summary>
        MBUF65_SC_SET_PASSWORD_FOR_KIWI = 55,
        /// <summary>
        /// F65-SC Assign access level to user account
        /// </summary>
        MBUF65_SC_ASSIGN_ACCESS_LEVEL_TO_USER_ACCOUNT = 56,
        /// <summary>
        /// F65-SC Get current user account
        /// </summary>
        MBUF65_SC_GET_CURRENT_USER_ACCOUNT = 57,
        /// <summary>
        /// F65-SC Get user account info
        /// </summary>
        MBUF65_SC_GET_USER_ACCOUNT_INFO = 58,
        /// <summary>
        /// Security settings writeing
        /// </summary>
        SECURITY_SETTINGS_WRITING = 59,
        /// <summary>
        /// Security settings reading
        /// </summary>
        SECURITY_SETTINGS_READING = 60,
        /// <summary>
        /// F65-SC Change username
        /// </summary>
        MBUF65_SC_CHANGE_USERNAME = 61,
        /// <summary>
        /// Writing FCiC settings
        /// </summary>
        MB_WRITING_FCiC_SETTINGS = 103,
        /// <summary>
        /// Applying MeliusConfiguration.xml file
        /// </summary>
        MB_APPLYING_MELISSCONFIGURATION_FILE = 105,
        /// <summary>
        /// Reading information about sensors in network that request association with current base
        /// </summary>
        MB_READING_INFORMATION_ABOUT_SENSORS_IN_NETWORK_THAT_REQUEST_ASSOCIATION_WITH_CURRENT_BASE = 106,
        /// <summary>
        /// Reading information about sensors in network that have been previously deleted from configuration and with which automatic unbinding has failed
        /// </summary>
        MB_READING_INFORMATION_ABOUT_SENSORS_IN_NETWORK_THAT_HAVE_BEEN_PREVIOUSLY_DELETED_FROM_CONFIGURATION_AND_WITH_WHICH_AUTOMATIC_UNBINDING_HAS_FAILED = 107,
        /// <summary>
        /// Reading statistics on the completion time of the main BFPO cycle and statistics on task completion time
        /// </summary>
        READING_STATISTICS_ON_THE_COMPLETION_TIME_OF_THE_MAIN_BFPO_CYCLE_AND_STATISTICS_ON_TASK_COMPLETION_TIME = 108,
        /// <summary>
        /// Recording device search parameters
        /// </summary>
        RECORDING_OF_DEVICE_SEARCH_PARAMETERS = 109,
        /// <summary>
        /// Reading information about found devices
        /// </summary>
        READING_INFORMATION_ABOUT_FOUND_DEVICES = 110,
        /// <summary>
        /// Reading signals from devices
        /// </summary>
        READING_SIGNALS_FROM_DEVICES = 111,
        /// <summary>
        /// Recording of elements - 101 search parameters
        /// </summary>
        RECORDING_OF_ELEMENTS_101_SEARCH_PARAMETERS = 112,
        /// <summary>
        /// Reading information about found elements - 101
        /// </summary>
        READING_INFORMATION_ABOUT_FOUND_ELEMENTS_101 = 113,
        /// <summary>
        /// Reading FC&C settings values
        /// </summary>
        READING_FCANDC_SETTINGS_VALUES = 114,
        /// <summary>
        /// Write state signals to device
        /// </summary>
        WRITE_STATE_SIGNALS_TO_DEVICE = 115,
        /// <summary>
        /// Read calibration extension module
        /// </summary>
        READ_CALIBRATION_EXT_MODULE = 116,
        /// <summary>
        /// Write calibration extension module
        /// </summary>
        WRITE_CALIBRATION_EXT_MODULE = 117,
        /// <summary>
        /// Reset RS485/Eth to default
        /// </summary>
        RESET_RS485_ETH_TO_DEFAULT = 118,
        /// <summary>
        /// Write serial number datamanufacture
        /// </summary>
        WRITE_SERIALNUM_DATEMANUFACTURE = 119,
        /// <summary>
        /// Read count logfiles from RS485
        /// </summary>
        READ_COUNT_LOGFILES_FROM_RS485 = 120,
        /// <summary>
        /// Read info logfiles from RS485
        /// </summary>
        READ_INFO_LOGFILES_FROM_RS485 = 121,
        /// <summary>
        /// Send command to control RS Logs
        /// </summary>
        SEND_COMMAND_TO_CONROL_RS_LOGS = 122,
        /// <summary>
        /// Extension set datetime
        /// </summary>
        EXTENSION_SET_DATETIME = 123,
        /// <summary>
        /// Get state NetInterfaces
        /// </summary>
        GET_STATE_NET_INTERFACES = 125,
        /// <summary>
        /// Get state MODULE 4G
        /// </summary>
        GET_STATE_MODULE_4G = 131,
        /// <summary>
        /// Get Reserf role
        /// </summary>
        GET_RESERF_ROLE = 135,
        /// <summary>
        /// Set reserf role
        /// </summary>
        SET_RESERF_ROLE = 136,
        /// <summary>
        /// Transmitting long command
        /// </summary>
        MB_TRANSMITTING_LONG_COMMAND = 239,
        /// <summary>
        /// Obtaining information about server buffer
        /// </summary>
        MB_OBTAINING_INFORMATION_ABOUT_SERVER_BUFFER = 240,
        /// <summary>
        /// Reading data from server buffer
        /// </summary>
        MB_READING_DATA_FROM_SERVER_BUFFER = 241,
        /// <summary>
        /// Notifying server when reading from buffer is completed
        /// </summary>
        MB_NOTIFYING_SERVER_WHEN_READING_FROM_BUFFER_IS_COMPLETED = 242,
        /// <summary>
        /// Reading parameters of communication interfaces and protocols
        /// </summary>
        MB_READING_PARAMETERS_OF_COMMUNICATION_INTERFACES_AND_PROTOCOLS = 243,
        /// <summary>
        /// Writing parameters of communication interfaces and protocols
        /// </summary>
        MB_WRITING_PARAMETERS_OF_COMMUNICATION_INTERFACES_AND_PROTOCOLS = 244,
        /// <summary>
        /// Read RS485 interface configuration
        /// </summary>
        MB_READ_RS_485_INTERFACE_CONFIGURATION = 250,
        /// <summary>
        /// Writing RS485 interface configuration
        /// </summary>
        MB_WRITING_RS_485_INTERFACE_CONFIGURATION = 251,
        /// <summary>
        /// Resetting device diagnostic information
        /// </summary>
        MB_RESETTING_DEVICE_DIAGNOSTIC_INFORMATION = 252,
        /// <summary>
        /// Reading device diagnostic information
        /// </summary>
        MB_READING_DEVICE_DIAGNOSTIC_INFORMATION = 253,
        /// <summary>
        /// Reading device information
        /// </summary>
        MB_READING_DEVICE_INFORMATION = 254,
    }
}
