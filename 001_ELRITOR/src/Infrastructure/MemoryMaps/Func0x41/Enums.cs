/*
 * Named integer codes for file access modes, serial-port settings, update targets, version
 * queries, parameter requests and configuration application. Only ApplyConfigType fixes its
 * underlying type, as byte; the other enums are int-backed. Members without an explicit value take
 * the previous value plus one.
 */
namespace Infrastructure.MemoryMaps.Func0x41
{
    public enum OpenFileMode
    {
        WRITE = 0,
        /// <summary>
        /// READ_WRITE is 1 and READ is 2, counting up from the explicit WRITE = 0.
        /// </summary>
        READ_WRITE,
        READ
    }

    public enum RsBaudrateCode
    {
        /// <summary>
        /// Members are ordinal codes, not rates: Default is 0 and Baud_115200 is 8, so the numeric
        /// value cannot be used directly as a baud rate.
        /// </summary>
        Default,
        Baud_2400,
        Baud_4800,
        Baud_9600,
        Baud_14400,
        Baud_19200,
        Baud_38400,
        Baud_57600,
        Baud_115200
    }

    public enum Parity
    {
        /// <summary>
        /// Parity, DataBits and StopBits each reserve 0 for Default, so DataBits.Bits_8 is 2 and
        /// StopBits.Two is 2; values are positions, not literal counts.
        /// </summary>
        Default,
        None,
        Even,
        Odd
    }

    public enum DataBits
    {
        Default,
        Bits_7,
        Bits_8
    }

    public enum StopBits
    {
        Default,
        One,
        Two
    }

    public enum UpdateCode
    {
        Altey,
        Pult,
        ConfigPult
    }

    public enum DeviceIdentificationVersionPo
    {
        /// <summary>
        /// Values are explicit even numbers from 10 to 28 with 16 skipped, so a member cannot be
        /// found by index and a new one needs its own explicit value.
        /// </summary>
        BfpoVersion = 10,
        SoftwareKernelVersion = 12,
        KmSoftwareVersion = 14,
        PultVersion = 18,
        MainCpuSoftwareVersion = 20,
        VersionPO_KM = 22,
        VersionPO_AUX = 24,
        VersionPO_EXTModule = 26,
        VersionPO_EXTModule_2 = 28
    }

    public enum AnalogParameterType
    {
        /// <summary>
        /// Every member has an explicit value, contiguous from 0 to 53. C# accepts duplicate enum
        /// values, so a new member must take an unused number, such as 54.
        /// </summary>
        CurrentSetpoint = 0,
        AnalogInputsPrimary = 1,
        AnalogOutputsPrimary = 2,
        AnalogInputSignalsPrimary = 3,
        AnalogOutputSignalsPrimary = 4,
        BinaryInputs = 5,
        BinaryOutputs = 6,
        BinaryInputSignals = 7,
        BinaryOutputSignals = 8,
        LedStates = 9,
        BlinkerStates = 10,
        Accumulators = 11,
        MaximumPrimary = 12,
        AnalogInputsSecondary = 13,
        AnalogOutputsSecondary = 14,
        AnalogInputSignalsSecondary = 15,
        AnalogOutputSignalsSecondary = 16,
        AnalogInputsADC = 17,
        AnalogOutputsADC = 18,
        AnalogInputSignalsADC = 19,
        AnalogOutputSignalsADC = 20,
        ListBiInactive = 21,
        ListBoInactive = 22,
        ListBisInactive = 23,
        ListBosInactive = 24,
        ListBiActive = 25,
        ListBoActive = 26,
        ListBisActive = 27,
        ListBosActive = 28,
        SetpointParametersAndValuesForActiveProgram = 29,
        SetpointParametersAndValuesForAllPrograms = 30,
        ListPoInactive = 31,
        ListPoActive = 32,
        ListDfpoInactive = 33,
        ListDfpoActive = 34,
        MaximumSecondary = 35,
        ShortNamesAllBi = 36,
        ShortNamesAllBo = 37,
        ShortNamesAllBis = 38,
        ShortNamesAllBos = 39,
        ShortNamesAllBosPo = 40,
        ShortNamesAllBosDFPO = 41,
        ShortNamesAllAis = 42,
        ShortNamesAllAos = 43,
        ShortNamesBi = 44,
        ShortNamesBo = 45,
        ShortNamesBis = 46,
        ShortNamesBos = 47,
        ShortNamesBosPo = 48,
        ShortNamesBosDFPO = 49,
        ShortNamesAis = 50,
        ShortNamesAos = 51,
        ShortNamesEvents = 52,
        BinaryOutputSignalsPo = 53
    }

    /// <summary>
    /// What applying a configuration file (0x24) installs; sent as one byte.
    /// </summary>
    public enum ApplyConfigType : byte
    {
        WithoutCalibrationTables = 0
    }
}
