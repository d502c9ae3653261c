/*
 * Enumerations of the ElritorDIN pages: the page shown, the oscillograph state, the kinds of
 * oscillograph signals and of oscillogram sources, and the kinds and time sources of journal events.
 */
using System.ComponentModel;

namespace ELRITOR.Model.ElritorDIN_Models
{
    /// <summary>
    /// Страница, открытая на экране устройства
    /// </summary>
    public enum CurrentPage
    {
        Device,
        DIPage,
        DOPage,
        AIPage,
        AOPage,
        OtherSettings,
        FlexibleLogic,
        Oscillograph,
        Journal
    }

    /// <summary>
    /// Состояние осциллографа (регистр 0xFE18: 0 - готов, 1 - идёт запись)
    /// </summary>
    public enum StateOscillograph
    {
        [Description("Готов")] Ready,
        [Description("Идёт запись")] InProgress
    }

    /// <summary>
    /// Тип сигнала осциллографа по коду ZZ его идентификатора
    /// </summary>
    public enum TypeSignal
    {
        Discrete,
        Analog,
        System,
        TU,
        Unknown
    }

    /// <summary>
    /// Устройство, записавшее осциллограмму. The order is the index of the device tables of the
    /// COMTRADE writer.
    /// </summary>
    public enum DevicesIris
    {
        IrisClassic,
        IrisNinja,
        Iris120,
        IrisDin,
        ElritorDIN,
        IrisSopt
    }

    /// <summary>
    /// Тип события журнала
    /// </summary>
    public enum EventType : byte
    {
        [Description("Неизвестное событие")] Unknown = 0,
        [Description("Включение питания")] PowerOn = 1,
        [Description("Перезапуск")] Restart = 2,
        [Description("Вход пользователя")] UserLogin = 3,
        [Description("Выход пользователя")] UserLogout = 4,
        [Description("Неверный пароль")] WrongPassword = 5,
        [Description("Запись конфигурации")] ConfigWritten = 6,
        [Description("Синхронизация времени")] TimeSync = 7,
        [Description("Обновление ПО")] FirmwareUpdate = 8,
        [Description("Установка флага самодиагностики")] DiagnosticSet = 9,
        [Description("Снятие флага самодиагностики")] DiagnosticCleared = 10
    }

    /// <summary>
    /// Источник времени события и синхронизации часов (регистр 0xFE58, коды 0..11)
    /// </summary>
    public enum EventTimeSource : byte
    {
        [Description("Внутренние часы")] TIME_SOURCE_DEFAULT = 0,
        [Description("ПК")] TIME_SOURCE_PC = 1,
        [Description("SNTP, сервер 1")] TIME_SOURCE_SNTP_1 = 2,
        [Description("SNTP, сервер 2")] TIME_SOURCE_SNTP_2 = 3,
        [Description("МЭК 60870-5-104, сервер 1")] TIME_SOURCE_IEC104_1 = 4,
        [Description("МЭК 60870-5-104, сервер 2")] TIME_SOURCE_IEC104_2 = 5,
        [Description("МЭК 60870-5-101, сервер 1")] TIME_SOURCE_IEC101_1 = 6,
        [Description("МЭК 60870-5-101, сервер 2")] TIME_SOURCE_IEC101_2 = 7,
        [Description("Modbus")] TIME_SOURCE_MODBUS = 8,
        [Description("МЭК 61850")] TIME_SOURCE_IEC61850 = 9,
        [Description("PPS")] TIME_SOURCE_PPS = 10,
        [Description("Ручная установка")] TIME_SOURCE_MANUAL = 11
    }
}
