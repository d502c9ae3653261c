/*
 * Declares link types, protocol codes, user permission states and a contract for parameters turned
 * into bytes and back. The protocol numbers are set explicitly and are not in source order: IPDHCP
 * is 5 but listed after GOOSE at 6, and 7 and 8 are skipped before ModbusTCP at 9.
 */
using ELRITOR.Infrastructure.MemoryMaps;
using ELRITOR.Infrastructure.MemoryMaps.Func0x41.UserTypes;
using NLog;


namespace ELRITOR.Infrastructure.Func0x41.UserTypes
{
    /// <summary>
    /// Тип интерфейса связи
    /// </summary>
    public enum InterfaceType
    {
        RS485 = 0,
        Ethernet = 1,
        Bt = 2
    }
    /// <summary>
    /// Код протокола
    /// </summary>
    public enum CodeCommunicationProtocols
    {
        ModbusRTU = 0,
        IEC101Ver1 = 1,
        IP = 2,
        IEC104Ver1 = 3,
        SNTP = 4,
        /// <summary>
        /// The number, not the place in the list, sets each code, so reordering entries keeps their
        /// values.
        /// </summary>
        GOOSE = 6,
        IPDHCP = 5,
        ModbusTCP = 9
    }
    /// <summary>
    /// Уровень доступа пользователя
    /// </summary>
    public enum ClientPermission
    {
        Denied = 0,
        Allowed = 1
    }
    /// <summary>
    /// Параметр, преобразуемый в массив байт и обратно
    /// </summary>
    public interface IParam
    {
        /// <summary>
        /// The offset lets one parameter be read from the middle of a larger buffer.
        /// </summary>
        void FromByteArray(byte[] bytes, int offset);
        byte[] ToByteArray();
    }
}
