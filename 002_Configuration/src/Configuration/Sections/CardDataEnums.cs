/*
 * Codes of the card data of a Modbus/IEC client device. The element types number the records
 * (first byte of each record) and the kinds of signal identifier: type N goes with the low
 * identifier byte 0x10 + N (TS 0x11, TI 0x12, TU 0x13, TS2 0x14, TU2 0x15, TU float/int/uint
 * 0x16/0x17/0x18), the pool the program allocates identifiers from.
 */
namespace Configuration.Sections
{
    public static class ResetCpuLink
    {
        /// <summary>
        /// Первый байт записи карты данных; TU-записи (3, 5..8) читает TUElement
        /// </summary>
        public enum TypeElementCardData : byte
        {
            ts = 1,
            ti = 2,
            tsbit = 3,
            ts2 = 4,
            byt = 5,
            tsb = 6,
            tib = 7,
            tis = 8,
        }
    }

    public enum IdentifierTypeElementEnum : byte
    {
        TSElement = 1,
        TIElement = 2,
        TUElement = 3,
        TS2Element = 4,
        TU2Element = 5,
        TU_Float = 6,
        TU_Int = 7,
        TU_UInt = 8,
    }

    /// <summary>
    /// Младший байт (ZZ) идентификатора сигнала ТУ
    /// </summary>
    public enum SignalIdentifierTypeEnum : byte
    {
        SINGLE_BIT = 0x13,
        DOUBLE_BIT = 0x15,
        FLOAT = 0x16,
        INT = 0x17,
        UINT = 0x18,
    }

    /// <summary>
    /// Коды функций Modbus
    /// </summary>
    public enum ModbusCommandEnum : byte
    {
        Read_Coil_Status = 1,
        Read_Input_Status = 2,
        Read_Holding_Registers = 3,
        Read_Input_Registers = 4,
        Write_Single_COIL = 5,
        Write_Single_Register = 6,
        Write_Multiple_COILS = 15,
        Write_Multiple_Registers = 16,
    }

    /// <summary>
    /// Тип данных ТИ (3 бита шаблона). Up to UINT8 one register per value, UINT16 and FLOAT16
    /// (below FLOAT32) and FP16 two, the rest four.
    /// </summary>
    public enum DataTypeEnumTI : byte
    {
        INT8 = 0,
        UINT8 = 1,
        UINT16 = 2,
        FLOAT16 = 3,
        FLOAT32 = 4,
        UINT32 = 5,
        FP16 = 6,
        FP32 = 7,
    }

    /// <summary>
    /// Тип данных ТУ, in the order of TUElement.TuTypeDataList
    /// </summary>
    public enum DataTypeEnumTU : byte
    {
        UINT16 = 0,
        INT16 = 1,
        UINT32 = 2,
        INT32 = 3,
        FLOAT32 = 4,
    }

    /// <summary>
    /// Тип данных сигнала карты Modbus-сервера (биты 4-2 CardDataElement.DataEncodingTypeCode),
    /// in the order of the program's "16 Bit Unsigned" .. "64 Bit Double" lists
    /// </summary>
    public enum DataType : byte
    {
        _16_Bit_Unsigned = 0,
        _16_Bit_Signed = 1,
        _32_Bit_Unsigned = 2,
        _32_Bit_Signed = 3,
        _64_Bit_Unsigned = 4,
        _64_Bit_Signed = 5,
        _32_Bit_Float = 6,
        _64_Bit_Double = 7,
    }

    /// <summary>
    /// Значения катушки для команд 05/15
    /// </summary>
    public enum COIL_StateEnum
    {
        OFF = 0,
        ON = 0xFF00,
    }

    /// <summary>
    /// Index into ConfigurationGroup.DataTypeList: 0 "ТС: M_SP", 3 "ТИ: M_ME"
    /// </summary>
    public enum Iec104DataType : byte
    {
        AnalogValue = 0,
        FloatingPoint = 3,
    }
}
