/*
 * Requests oscillogram descriptions from a device in one Modbus user-function call that sends
 * numOsc and countOsc, then parses up to countOsc records from the reply.
 */
using ELRITOR.Model.ElritorDIN_Models;
using ModbusLib;
using ModbusLib.Utility;
using System.Collections.Generic;

namespace ELRITOR.Infrastructure.MemoryMaps.Func0x41.UserTypes;

internal class Func_0x16
{
    internal static MB_ErrorCodes ReadInfoOscillogram(ModbusClient modbus, ushort countOsc, out List<InfoOscFile> listOsc, ushort numOsc = 0)
    {
        listOsc = new List<InfoOscFile>();
        // The 4-byte request carries numOsc in bytes 0–1 and countOsc in bytes 2–3.
        byte[] data = new byte[4];
        ModbusConvert.PutBytes(data, 0, numOsc);
        ModbusConvert.PutBytes(data, 2, countOsc);
        MB_ErrorCodes result;
        result = modbus.ExecuteUserFunction(MB_SubFunctions.MB_READING_WAVEFORM_INFORMATION, data, out data);
        if (result == MB_ErrorCodes.NO_ERROR && data != null && data.Length != 0)
        {
            int offset = 0;
            // Records are read back to back, and each FromByteArray call moves offset past its
            // record. Null records are skipped, so the list can hold fewer than countOsc entries.
            for(int i = 0; i < countOsc; ++i)
            {
                InfoOscFile osc = InfoOscFile.FromByteArray(data, ref offset);
                if( osc != null)
                {
                    listOsc.Add(osc);
                }
            } 
        }
        return result;
    }
}
