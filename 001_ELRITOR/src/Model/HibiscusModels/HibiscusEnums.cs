/*
 * Codes of the card data and of the Modbus requests that the device family's models share.
 * The element types are those of the card data records: 1 TS, 2 TI, 3 TU; the client-side and
 * flexible-logic names carry the same codes.
 */
using System.ComponentModel;

namespace ELRITOR.Model.HibiscusModels
{
    public enum CardDataElementEnum : byte
    {
        [Description("ТС")] TS = 1,
        [Description("ТИ")] TI = 2,
        [Description("ТУ")] TU = 3,
        [Description("ТС")] TSData = TS,
        [Description("ТИ")] TIData = TI,
        [Description("ТУ")] TUData = TU,
        [Description("ТУ")] FlexibleTeleControlInputs = TU,
    }

    public enum DataTypeEnm : byte
    {
        TS = 1,
        TI = 2,
        TU = 3,
    }

    /// <summary>
    /// Kind of the identifier a base-file signal gets: the TS or TI pool.
    /// </summary>
    public enum IdentificationElement : byte
    {
        BinarySignal = 1,
        AnalogSignal = 2,
    }

    public enum ModbusReadWriteCommand : byte
    {
        ReadCoils = 1,
        ReadHoldingRegisters = 3,
    }

    public enum CommandType : byte
    {
        ForceSingleCoil = 5,
        PresetSingleRegister = 6,
        ForceMultipleCoils = 15,
        PresetMultipleRegisters = 16,
    }

    /// <summary>
    /// Byte order codes, in the order of ByteOrderList.
    /// </summary>
    public enum ByteOrdering
    {
        big_endian = 0,
    }

    /// <summary>
    /// How a monitored value is printed.
    /// </summary>
    public enum TypeStringView
    {
        None,
        Bit_2,
        Bit_32,
    }

    /// <summary>
    /// Models of the devices polled on the RS-485 lines, by the identifier that a device reports;
    /// a name that none matches reads as the first.
    /// </summary>
    public enum DeviceIds : ushort
    {
        [Description("Другое устройство")] Other = 0,
        [Description("ElritorDIN")] ElritorDIN = 0x24,
        [Description("ELRITOR")] Elritor = 0x8200,
        [Description("Модуль расширения ELRITOR")] ExtensionModule = 0x8201,
    }
}
