/*
 * Sends the update-control request to the device: the UpdateCode value is packed into a 4-byte
 * integer payload, and only the error code of the exchange is returned while the reply bytes are
 * dropped.
 */
using ELRITOR.Infrastructure.MemoryMaps.Func0x41;
using ModbusLib;
using ModbusLib.Utility;

namespace Infrastructure.MemoryMaps.Func0x41
{
    /// <summary>
    /// Функция устройству
    /// </summary> 
    internal static class Func_0x03
    {
        /// <summary>
        ///  Управление заливкой
        ///  Запрос всех сегментов
        ///  Альтей=1
        /// </summary>
        /// <returns></returns>
        internal static MB_ErrorCodes UpdateDeviceSoftware(ModbusClient modbus, UpdateCode code)
        {
            byte[] data = new byte[4];

            ModbusConvert.PutBytes(data, 0, (int)code);

            byte[] receiveData;

            MB_ErrorCodes err = modbus.ExecuteUserFunction(MB_SubFunctions.MB_UPDATING_DEVICE_SOFTWARE, data, out receiveData);

            return err;
        }
    }
}
