/*
 * Asks a device over Modbus how many oscillograms it holds, sending a user function with an empty
 * request. The count is parsed from the reply only on NO_ERROR and stays 0 otherwise.
 */
using ELRITOR.Model.ElritorDIN_Models;
using ModbusLib;
using ModbusLib.Utility;

namespace ELRITOR.Infrastructure.MemoryMaps.Func0x41.UserTypes;

internal class Func_0x15
{
    internal static MB_ErrorCodes ReadCountOscInDevice(ModbusClient modbus, out ushort countOsc)
    {
        countOsc = 0;
        MB_ErrorCodes result = modbus.ExecuteUserFunction(MB_SubFunctions.MB_READING_NUMBER_OF_OSCILLOGRAMS, new byte[0], out byte[] data);
        if(result == MB_ErrorCodes.NO_ERROR)
        {
            countOsc = ModbusConvert.ToUInt16(data);
        }
        return result;
    }
}
