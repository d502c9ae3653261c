/*
 * Reads the addresses of the device's network interfaces into a NetInterfaces model. The request
 * is the single byte 1, and the reply is walked from offset 1. Each interface takes a 36-byte
 * block whose first twelve bytes are the IP address, mask and gateway as big-endian UInt32; the
 * rest of the block is skipped. Interfaces 1 and 2 are filled when the reply has at least 72
 * bytes, and interfaces 3 and 4 only when it has at least 144; fields not reached keep their
 * previous values.
 */
using ModbusLib;
using ModbusLib.Utility;
using static ELRITOR.Model.HibiscusModels.DeviceModel;
using ELRITOR.Model;
using ELRITOR.Infrastructure.MemoryMaps.Func0x41.UserTypes;
using System.Windows;
using System.Data.SqlTypes;
using System.Data.Common;
using System.Dynamic;


namespace ELRITOR.Infrastructure.MemoryMaps.Func0x41.UserTypes
{
    public static class Func_0x7D
    {

        public static MB_ErrorCodes GetStateNetInterfaces(ModbusClient modbus, NetInterfaces netInterfaces)
        {
            MB_ErrorCodes errorCodes = modbus.ExecuteUserFunction(MB_SubFunctions.GET_STATE_NET_INTERFACES, new byte[] { 1 }, out byte[] data);
            if (errorCodes == MB_ErrorCodes.NO_ERROR)
            {
                // Interfaces 1 and 2 together need bytes up to offset 49, well inside this
                // threshold.
                if (data.Length >= 72)
                {
                    int offset = 1;
                    netInterfaces.Ipaddres_1 = ModbusConvert.ToUInt32(data, offset, SwapFormat.BigEndian);
                    offset += 4;
                    netInterfaces.Mask_1 =  ModbusConvert.ToUInt32(data, offset, SwapFormat.BigEndian);
                    offset += 4;
                    netInterfaces.GateWay_1 = ModbusConvert.ToUInt32(data, offset, SwapFormat.BigEndian);
                    // After the gateway read, offset is 9; adding 28 skips the gateway's four
                    // bytes and 24 more, landing on 37, where interface 2 starts.
                    offset += 28;

                    netInterfaces.Ipaddres_2 = ModbusConvert.ToUInt32(data, offset, SwapFormat.BigEndian);
                    offset += 4;
                    netInterfaces.Mask_2 = ModbusConvert.ToUInt32(data, offset, SwapFormat.BigEndian);
                    offset += 4;
                    netInterfaces.GateWay_2 = ModbusConvert.ToUInt32(data, offset, SwapFormat.BigEndian);

                    if (data.Length >= 144)
                    {

                        // Interface 3 starts at 73 and interface 4 at 109, so the last gateway
                        // ends at byte 121, inside the 144-byte threshold.
                        offset += 28;
                        netInterfaces.Ipaddres_3 = ModbusConvert.ToUInt32(data, offset, SwapFormat.BigEndian);
                        offset += 4;
                        netInterfaces.Mask_3 = ModbusConvert.ToUInt32(data, offset, SwapFormat.BigEndian);
                        offset += 4;
                        netInterfaces.GateWay_3 = ModbusConvert.ToUInt32(data, offset, SwapFormat.BigEndian);

                        offset += 28;
                        netInterfaces.Ipaddres_4 = ModbusConvert.ToUInt32(data, offset, SwapFormat.BigEndian);
                        offset += 4;
                        netInterfaces.Mask_4 = ModbusConvert.ToUInt32(data, offset, SwapFormat.BigEndian);
                        offset += 4;
                        netInterfaces.GateWay_4 = ModbusConvert.ToUInt32(data, offset, SwapFormat.BigEndian);
                    }
                }
            }

            return errorCodes;
        }

    }
}
