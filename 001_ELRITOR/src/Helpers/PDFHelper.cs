/*
 * Supplies the row type for a module report's signal table and turns signal settings into
 * printable text. IsTiLike uses the runtime type to decide whether a ModbusInputs entry belongs to
 * the TI section. The two name lookups turn the TypeData and ByteOrder numbers into labels.
 */
using System;
using ELRITOR.Model;
using ELRITOR.Model.HibiscusModels;
using MigraDoc.DocumentObjectModel.Tables;
using ELRITOR.Dialogs;
using ModbusLib;


namespace ELRITOR.Helpers;

/// <summary>
/// Строка таблицы сигналов модульного отчёта.
/// </summary>
public sealed class PdfSignalRow
{
    public string DeviceName { get; set; } = "";
    public string Command { get; set; } = "";
    public ushort Address { get; set; }
    public string Name { get; set; } = "";
    public string DataType { get; set; } = "";
    public string ByteOrder { get; set; } = "";
    public bool IsTI { get; set; }
}

public static class PDFHelper
{
    /// <summary>
    /// Indexed by TypeData: 0 is "16 Bit Unsigned" and 6 is "32 Bit Float".
    /// </summary>
    public static readonly string[] TypeDataNames = new string[]
    {
        "16 Bit Unsigned", "16 Bit Signed",
        "32 Bit Unsigned", "32 Bit Signed",
        "64 Bit Unsigned", "64 Bit Signed",
        "32 Bit Float",    "64 Bit Double",
    };

    public static readonly string[] ByteOrderNames = new string[]
    {
        "Big-endian", "Little-endian", "Big-endian byte-swap", "Little-endian byte-swap"
    };

    /// <summary>
    /// Проверка: строка сигнала входит в раздел ТИ.
    /// Покрывает классы: ModbusTI, Modbus101TI, ModbusAI, ModbusAO, FlexibleAO, ModbusTS2, Modbus101TS2.
    /// </summary>
    public static bool IsTiLike(ModbusInputs input) =>
        input is ModbusTI
              or Modbus101TI
              or ModbusAI
              or ModbusAO
              or FlexibleAO
              or ModbusTS2
              or Modbus101TS2;

    public static string GetTypeDataName(ModbusInputs input)
    {
        int type = input.TypeData;
        // A value outside the table, such as 9 or -1, prints as the number itself instead of
        // throwing.
        return type >= 0 && type < TypeDataNames.Length
            ? TypeDataNames[type]
            : type.ToString();
    }

    public static string GetByteOrderName(ModbusInputs input)
    {
        int order = input.ByteOrder;
        // Same fallback as GetTypeDataName; ByteOrderNames covers 0 to 3.
        return order >= 0 && order < ByteOrderNames.Length
            ? ByteOrderNames[order]
            : order.ToString();
    }
}
