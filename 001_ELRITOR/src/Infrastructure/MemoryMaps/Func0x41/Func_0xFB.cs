/*
 * Sends the six bytes from RsConfig.GetBytes as the configuration write request and returns the
 * exchange code, ignoring any reply data.
 */
using ModbusLib;
using System.Text;

namespace Infrastructure.MemoryMaps.Func0x41
{
    internal static class Func_0xFB
    {
        internal static MB_ErrorCodes SetRsConfig(ModbusClient modbus, RsConfig config)
        {
            byte[] buf = config.GetBytes();
           return  modbus.ExecuteUserFunction(MB_SubFunctions.MB_WRITING_RS_485_INTERFACE_CONFIGURATION, buf, out byte[] bufData);
        }
    }
}
