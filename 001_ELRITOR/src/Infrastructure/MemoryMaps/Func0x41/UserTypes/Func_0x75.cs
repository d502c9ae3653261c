/*
 * Writes calibration to an extension module in the layout Func_0x74 reads back: the module number
 * as four big-endian bytes, then each input's offset and gain, then each output's offset and gain.
 * Every value's BitConverter bytes are reversed, and the reply is discarded.
 */
using ModbusLib;
using ModbusLib.Utility;
using System;
using System.Linq;
using static ELRITOR.Model.HibiscusModels.DeviceModel;
using System.Collections.ObjectModel;
using ELRITOR.Model;
using ELRITOR.Infrastructure.MemoryMaps.Func0x41.UserTypes;


namespace ELRITOR.Infrastructure.MemoryMaps.Func0x41.UserTypes
{
    internal class Func_0x75
    {

        internal static MB_ErrorCodes WriteCalibrationToExtModule(ModbusClient modbus, ObservableCollection<FKIKAInputs> FKIKAInputs, ObservableCollection<FKIKAOutput> FKIKAOutputs, uint numberExtModule = 1)
        {

            byte[] bytesSend = new byte[0];

            bytesSend = bytesSend.Concat(BitConverter.GetBytes(numberExtModule).Reverse()).ToArray();

            // Byte widths follow the property types. Nothing in the payload names a channel, so
            // inputs and outputs must be in the order the module expects.
            foreach (FKIKAInputs FKIKAInput in FKIKAInputs)
            {
                bytesSend = bytesSend.Concat(BitConverter.GetBytes(FKIKAInput.AdcOffsetRange1).Reverse()).ToArray();
                bytesSend = bytesSend.Concat(BitConverter.GetBytes(FKIKAInput.GainFactorRange1).Reverse()).ToArray();

            }

            foreach (FKIKAOutput FKIKAOutput in FKIKAOutputs)
            {
                bytesSend = bytesSend.Concat(BitConverter.GetBytes(FKIKAOutput.AdcOffsetRange1).Reverse()).ToArray();
                bytesSend = bytesSend.Concat(BitConverter.GetBytes(FKIKAOutput.GainFactorRange1).Reverse()).ToArray();

            }

            MB_ErrorCodes errorCodes = modbus.ExecuteUserFunction(MB_SubFunctions.WRITE_CALIBRATION_EXT_MODULE, bytesSend, out byte[] data);

            return errorCodes;

        }

    }
}
