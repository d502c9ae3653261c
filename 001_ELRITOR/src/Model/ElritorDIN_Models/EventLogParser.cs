/*
 * Reads the device event journal (file /s/el) into rows for the journal page, and names the
 * self-diagnostic bits of registers 0xFE1B-0xFE1C (bit 0..15 the first register, 16..31 the second),
 * which the journal, the self-diagnostics list and the flexible-logic inputs share.
 *
 * Journal file: records of RecordSize bytes, little endian, one after another:
 *   u32 record number, u64 time in ms since 1970-01-01 UTC, u8 event type, u8 access level,
 *   u8 time source, u8 reserved, i16 time zone in minutes, u32 event argument
 *   (diagnostic bit index for the diagnostic events, user level for the login events).
 * A short tail is ignored.
 */
using System;
using System.Collections.Generic;
using Helpers;

namespace ELRITOR.Model.ElritorDIN_Models
{
    public static class EventLogParser
    {
        public const int RecordSize = 22;

        /// <summary>
        /// Names of the diagnostic bits; null marks a bit without a description.
        /// </summary>
        private static readonly string[] DiagnosticBitNames =
        {
            "Ошибка свободной памяти стека",      // 0
            "Ошибка свободной памяти кучи",       // 1
            "Ошибка БП DIDO",                     // 2
            "Запросов нет",                       // 3
            null,                                 // 4 reserved
            "Ошибка конфигурации T113",           // 5
            "Ошибка связи Eth Phy",               // 6
            "Ошибка Nor Flash",                   // 7
            null,                                 // 8 reserved
            "DSP - int OverFlow",                 // 9
            null,                                 // 10 reserved
            null,                                 // 11 reserved
            null,                                 // 12 reserved
            "Отсутствие сигнала PPS",             // 13
            "Внутренняя ошибка кода",             // 14
            "Ошибка биндинга",                    // 15
            "Ошибка инициализации FL",            // 16
            "Общая ошибка конфигурации",          // 17
            "Ошибка HAL",                         // 18
            "Ошибка рантайма FL",                 // 19
            "Перегрузка ядра",                    // 20
            "Безопасный режим",                   // 21
            "Ошибка аппаратной конфигурации",     // 22
            "Ошибка платы AIAO 1",                // 23
            "Ошибка платы AIAO 2",                // 24
        };

        private static readonly HashSet<byte> ReservedDiagnosticBits = new HashSet<byte> { 4, 8, 10, 11, 12 };

        /// <summary>
        /// Bit of the Ethernet PHY error: only a base module with Ethernet ports has one.
        /// </summary>
        private const byte EthPhyErrorBit = 6;

        public static bool HasKnownDiagnosticDescription(byte bit)
        {
            return bit < DiagnosticBitNames.Length && DiagnosticBitNames[bit] != null;
        }

        public static bool IsReservedDiagnosticBit(byte bit)
        {
            return ReservedDiagnosticBits.Contains(bit);
        }

        public static string FormatDiagnosticBitName(byte bit)
        {
            return HasKnownDiagnosticDescription(bit) ? DiagnosticBitNames[bit] : $"Бит {bit}";
        }

        /// <summary>
        /// Described bits are offered as flexible-logic inputs; the Ethernet PHY error only with a
        /// base that has two Ethernet ports.
        /// </summary>
        public static bool IsOfferedAsFlexibleLogicSystemSignal(byte bit, bool is2Rs2TxBase)
        {
            if (!HasKnownDiagnosticDescription(bit))
                return false;
            return bit != EthPhyErrorBit || is2Rs2TxBase;
        }

        /// <summary>
        /// Разбор файла журнала событий, newest record first.
        /// </summary>
        public static List<EventLogRow> Parse(byte[] data)
        {
            var rows = new List<EventLogRow>();
            if (data == null)
                return rows;

            for (int offset = 0; offset + RecordSize <= data.Length; offset += RecordSize)
            {
                var type = Enum.IsDefined(typeof(EventType), data[offset + 12]) ? (EventType)data[offset + 12] : EventType.Unknown;
                var source = Enum.IsDefined(typeof(EventTimeSource), data[offset + 14]) ? (EventTimeSource)data[offset + 14] : EventTimeSource.TIME_SOURCE_DEFAULT;
                ulong ms = BitConverter.ToUInt64(data, offset + 4);
                uint argument = BitConverter.ToUInt32(data, offset + 18);
                var eventData = new EventLogEventData(FormatMessage(type, argument), data[offset + 13], source);

                rows.Add(new EventLogRow
                {
                    RecordNumber = BitConverter.ToUInt32(data, offset),
                    EventDateTime = DateTimeOffset.FromUnixTimeMilliseconds((long)Math.Min(ms, 253402300799999UL)).UtcDateTime,
                    EventType = type,
                    Message = eventData.Message,
                    AccessLevel = eventData.AccessLevel,
                    TimeSource = eventData.TimeSource,
                    TzMin = BitConverter.ToInt16(data, offset + 16)
                });
            }

            rows.Reverse();
            return rows;
        }

        private static string FormatMessage(EventType type, uint argument)
        {
            switch (type)
            {
                case EventType.DiagnosticSet:
                case EventType.DiagnosticCleared:
                    return FormatDiagnosticBitName((byte)argument);
                case EventType.UserLogin:
                    return $"Уровень доступа {argument}";
                default:
                    return type.GetDescription();
            }
        }
    }
}
