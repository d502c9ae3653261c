using ModbusLib;

namespace Infrastructure.MemoryMaps.Func0x41
{
    //Установка конфигурации из файла
    internal static class Func_0x24
    {
        /// <summary>
        /// Sends the apply type as a single byte; any reply payload is ignored.
        /// </summary>
        internal static MB_ErrorCodes ApplyFileConfig(ModbusClient modbus, ApplyConfigType typeApply)
        {
            byte[] buf = new byte[1] { (byte)typeApply }; //в буфере передается тип диапозона для установки
            return modbus.ExecuteUserFunction(MB_SubFunctions.MB_APPLYING_CONFIGURATION_FILE, buf, out byte[] bufData);
        }
    }

   
}
