/*
 * Opens a file on the device by path and, on success, turns the reply into a FileInfo_t carrying
 * the id used by later block reads, writes and close.
 */
using Infrastructure.MemoryMaps.Func0x41;
using ModbusLib;
using ModbusLib.Utility;
using System.Linq;
using System.Text;

namespace Infrastructure.MemoryMaps.Func0x41
{
    internal static class Func_0x1F
    {
        internal static MB_ErrorCodes OpenFile(ModbusClient modbus, string pathFile, OpenFileMode mode, out FileInfo_t fileInfo)
        {
            fileInfo = null;

            // формируем запрос
            var op = new byte[] { (byte)mode };
            var file = Encoding.UTF8.GetBytes(pathFile);
            var dateTime = new byte[1];        // занулённая дата создания
            // The request is the mode byte, then the UTF-8 path with no length prefix, then one
            // zero byte.
            byte[] data = op.Concat(file).Concat(dateTime).ToArray();
            
            // запрос
            byte[] result;
            var err = modbus.ExecuteUserFunction(MB_SubFunctions.MB_OPENING_FILE, data, out result);

            //  создание экземпляра
            if (err == MB_ErrorCodes.NO_ERROR)
            {
                fileInfo = new FileInfo_t(result);
            }

            return err;
        }
    }
}
