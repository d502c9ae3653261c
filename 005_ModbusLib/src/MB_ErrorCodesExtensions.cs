/*
 * Turns an MB_ErrorCodes value into its enum name, then appends a device description when the
 * value lies above one of the two offsets. User-function codes are checked before plain Modbus
 * exception codes.
 */
namespace ModbusLib
{
    public static class MB_ErrorCodesExtensions
    {
        public static string ToString(this MB_ErrorCodes value)
        {
            // The enum's own ToString takes precedence over this extension, so this call gives the
            // bare name and does not recurse.
            var resStr = value.ToString();
            if (value > MB_ErrorCodes.USER_FUNCTION_ERR_OFFSET)
            {
                var str = string.Empty;
                if (ModbusFunc0x41.mb65ResponseCode.TryGetValue((byte)(value - MB_ErrorCodes.USER_FUNCTION_ERR_OFFSET), out str))
                {
                    resStr = $"{resStr} {str}";
                }
            }
            else if(value > MB_ErrorCodes.MODBUS_FUNCTION_ERR_OFFSET)
            {
                var str = string.Empty;
                if (Modbus.mbErrCode.TryGetValue((byte)(value - MB_ErrorCodes.MODBUS_FUNCTION_ERR_OFFSET), out str))
                {
                    resStr = $"{resStr} {str}";
                }
            }
            return resStr;
        }
    }
}
