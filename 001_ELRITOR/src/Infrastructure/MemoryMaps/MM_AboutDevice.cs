/*
 * Ten consecutive 16-bit fields describing a device for function 0x41: its type, serial number,
 * production date, software versions, software date and subtype. A C# struct keeps its fields in
 * sequential layout by default.
 */
using ELRITOR.Model;
using System;

namespace ELRITOR.Infrastructure.MemoryMaps
{
    /// <summary>
    /// Карта памяти для функции 0x41. О приборе
    /// </summary>
    public struct MM_AboutDevice
    {
        public UInt16 Type;               /// Тип устройства
        public UInt16 SerialNum;          /// Серийный номер
        public UInt16 ProductDate_M;      /// Дата выпуска - месяц
        /// <summary>
        /// Month and year are separate 16-bit values rather than one packed date.
        /// </summary>
        public UInt16 ProductDate_Y;      /// Дата выпуска - год
        public UInt16 Version_65Func;     /// Версия ПО функции 65
        public UInt16 VersionBFPO;        /// Версия БФПО
        public UInt16 PoDate_D;           /// Дата разработки ПО - день
        public UInt16 PoDate_M;           /// Дата разработки ПО - месяц
        public UInt16 PoDate_Y;           /// Дата разработки ПО - год
        public UInt16 Sybtype;            /// Подтип устройства
    }
}
