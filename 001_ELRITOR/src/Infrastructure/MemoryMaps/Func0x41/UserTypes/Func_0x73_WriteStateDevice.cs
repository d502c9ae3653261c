/*
 * Writes signal states to the device in one request: a single structure-version byte, 1 unless the
 * caller passes another, followed by the bytes from SignalsToWrite.ToByteArray. The reply is
 * discarded and only the error code is returned.
 */
using ModbusLib;
using System.Linq;
using System.Runtime.CompilerServices;
using static ELRITOR.Model.HibiscusModels.DeviceModel;
using ELRITOR.Model;
using ELRITOR.Model.HibiscusModels;

namespace ELRITOR.Infrastructure.MemoryMaps.Func0x41.UserTypes
{
    internal class Func_0x73_WriteStateDevice
    {
        internal static MB_ErrorCodes SetStateSignalsFromDevices(ModbusClient modbus, SignalsToWrite signal,byte version = 1)
        {
            byte[] bytesSend = new byte[1];
            bytesSend[0] = version;
            bytesSend = bytesSend.Concat(signal.ToByteArray()).ToArray();

            MB_ErrorCodes errorCodes = modbus.ExecuteUserFunction(MB_SubFunctions.WRITE_STATE_SIGNALS_TO_DEVICE, bytesSend, out byte[] data);

            return errorCodes;
        }
    }
}
