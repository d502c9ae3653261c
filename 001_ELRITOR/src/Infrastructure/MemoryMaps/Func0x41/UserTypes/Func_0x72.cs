/*
 * Reads the current values of the FCandC settings marked VisibileInFCandC in one round trip: the
 * request lists their ids, and the reply values are written back into the same setting objects.
 * Request and reply are matched only by position, so both loops walk FCandCSettingsList in the
 * same order and skip the same hidden entries.
 */
using ModbusLib;
using ModbusLib.Utility;
using System;
using System.Linq;
using ELRITOR.ModelView.ElritorViewModels;
using ELRITOR.Model;
using static ELRITOR.Model.HibiscusModels.DeviceModel;
using System.Windows.Controls;

namespace ELRITOR.Infrastructure.MemoryMaps.Func0x41.UserTypes
{
    internal class Func_0x72
    {
        internal static MB_ErrorCodes ReadFCandCSettingsValues(ModbusClient modbus, FCandCModel fCandCModel)
        {
           
            byte[] bytesSend = new byte[0];
            
            int countParameters = fCandCModel.FCandCSettingsList.Where(r => r.VisibileInFCandC).Count();
           
            // The request starts with the visible count as a big-endian UInt16, followed by each
            // visible setting's id with its BitConverter bytes reversed.
            bytesSend = bytesSend.Concat(BitConverter.GetBytes((UInt16)countParameters).Reverse()).ToArray();
           
            foreach (FCandCModelText FCandCSetting in fCandCModel.FCandCSettingsList)
            {
                if (FCandCSetting.VisibileInFCandC)
                    bytesSend = bytesSend.Concat(BitConverter.GetBytes(FCandCSetting.IdFCandC).Reverse()).ToArray();     

            }

           
            MB_ErrorCodes errorCodes = modbus.ExecuteUserFunction(MB_SubFunctions.READING_FCANDC_SETTINGS_VALUES, bytesSend, out byte[] data);
            if (errorCodes == MB_ErrorCodes.NO_ERROR)
            {
                int offset = 0;
                // The reply count is read big-endian, the same as the request count was sent.
                UInt16 receivedCountSettings = ModbusConvert.ToUInt16(data, offset, SwapFormat.BigEndian);
                offset += 2;

                // Values are applied only when the device echoes the same count; for three visible
                // settings the reply is read as 2 + 3 × 4 = 14 bytes. On a mismatch no value
                // changes, yet NO_ERROR is still returned.
                if( receivedCountSettings == countParameters)
                {
                    foreach (FCandCModelText FCandCSetting in fCandCModel.FCandCSettingsList)
                    {

                        if (FCandCSetting.VisibileInFCandC)
                        {
                            // Each visible setting takes the next four bytes as a big-endian
                            // Int32, in list order.
                            FCandCSetting.Value = ModbusConvert.ToInt32(data, offset, SwapFormat.BigEndian);
                            offset += 4;
                        }

                    }

                }
   
            }

            return errorCodes;


        }
    }
}
