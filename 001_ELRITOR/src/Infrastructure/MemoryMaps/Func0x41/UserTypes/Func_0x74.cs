/*
 * Reads an extension module's calibration and writes it into the given input and output models.
 * The request is the module number as four big-endian bytes. The reply is read as eight bytes per
 * input followed by eight bytes per output, in collection order, so the collections must match the
 * module's channels in count and order. Each decoded pair and the whole reply are traced to the
 * logger.
 */
using ModbusLib;
using ModbusLib.Utility;
using System;
using System.Linq;
using System.Windows;
using ELRITOR.Model;
using System.Collections.ObjectModel;
using ELRITOR.Model.HibiscusModels;
using static ELRITOR.Model.HibiscusModels.DeviceModel;
using System.Security.Policy;

namespace ELRITOR.Infrastructure.MemoryMaps.Func0x41.UserTypes
{
    internal class Func_0x74
    {

        internal static MB_ErrorCodes ReadCalibrationFromExtModule(ModbusClient modbus, ObservableCollection<FKIKAInputs> FKIKAInputs, ObservableCollection<FKIKAOutput> FKIKAOutputs, uint numberExtModule = 1)
        {

            byte[] bytesSend = new byte[0];

            // A uint gives four bytes, and reversing them makes them big-endian on a little-endian
            // host; module 1 becomes 00 00 00 01.
            bytesSend = bytesSend.Concat(BitConverter.GetBytes(numberExtModule).Reverse()).ToArray();

            MB_ErrorCodes errorCodes = modbus.ExecuteUserFunction(MB_SubFunctions.READ_CALIBRATION_EXT_MODULE, bytesSend, out byte[] data);
            if (errorCodes == MB_ErrorCodes.NO_ERROR)
            {
                int offset = 0;
               
                // Inputs read the offset as a signed Int32 and the gain as a float; with two
                // inputs and two outputs the reply is read through 2 × 8 + 2 × 8 = 32 bytes.
                foreach (FKIKAInputs FKIKAInput in FKIKAInputs)
                {
                    FKIKAInput.AdcOffsetRange1 = ModbusConvert.ToInt32(data, offset, SwapFormat.BigEndian);
                    offset += 4;
                    FKIKAInput.GainFactorRange1 = ModbusConvert.ToSingle(data, offset, SwapFormat.BigEndian);
                    offset += 4;
                    DeviceModel.GetInstans().Logger.Trace($"AInput {FKIKAInput.AdcOffsetRange1} {FKIKAInput.GainFactorRange1}");
                }
                foreach (FKIKAOutput FKIKAOutput in FKIKAOutputs)
                {
                    // Outputs read the offset as a float, unlike inputs.
                    FKIKAOutput.AdcOffsetRange1 = ModbusConvert.ToSingle(data, offset, SwapFormat.BigEndian);
                    offset += 4;
                    FKIKAOutput.GainFactorRange1 = ModbusConvert.ToSingle(data, offset, SwapFormat.BigEndian);
                    offset += 4;
                    DeviceModel.GetInstans().Logger.Trace($"Aoutput {FKIKAOutput.AdcOffsetRange1} {FKIKAOutput.GainFactorRange1}");
                }



                // Each byte is appended as its decimal text with no separator, so bytes 1,23 and
                // 12,3 both show as "123".
                string currStr = "";
                for (int i = 0;i < data.Length; i++)
                {
                    currStr += data[i].ToString();
                }
                DeviceModel.GetInstans().Logger.Trace($"AOAI Response - {currStr}");
            }

            return errorCodes;

        }

    }

}
