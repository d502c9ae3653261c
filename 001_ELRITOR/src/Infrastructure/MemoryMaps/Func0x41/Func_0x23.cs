/*
 * Deletes a file on the device by path: the request is the UTF-8 path followed by one zero byte,
 * without the mode byte that OpenFile sends.
 */
using ModbusLib;
using System.Linq;
using System.Text;

namespace Infrastructure.MemoryMaps.Func0x41
{
    internal static class Func_0x23
    {
        internal static MB_ErrorCodes DeleteFile(ModbusClient modbus, string pathFile)
        {
            var file = Encoding.UTF8.GetBytes(pathFile);
            var dateTime = new byte[1];        // занулённая дата создания
            byte[] data = file.Concat(dateTime).ToArray();

            // запрос
            byte[] result;
            return modbus.ExecuteUserFunction(MB_SubFunctions.MB_DELETING_FILE, data, out result);
        }
    }
}
