/*
 * Closes a device file by sending just its one-byte id; the reply is dropped and only the error
 * code is returned.
 */
using ModbusLib;

namespace Infrastructure.MemoryMaps.Func0x41
{
    internal static class Func_0x22
    {
        internal static MB_ErrorCodes CloseFile(ModbusClient modbus, FileInfo_t fileInfo)
        {
            //  Запрос
            byte[] resp;
            return modbus.ExecuteUserFunction(MB_SubFunctions.MB_CLOSING_FILE, new byte[] { fileInfo.id }, out resp);
        }
    }
}
