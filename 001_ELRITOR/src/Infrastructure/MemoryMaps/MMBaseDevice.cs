/*
 * Reads the device name through a user-defined Modbus function, and the device ID from holding
 * register 0x100, over a shared ModbusClient. Each method returns the Modbus error code and sets
 * its out value only on success.
 */
using ModbusLib;
using ModbusLib.Utility;
using System.Text;

namespace ELRITOR.Infrastructure.MemoryMaps
{
    public class MMBaseDevice
    {
        protected ModbusClient modbus;
        public MMBaseDevice(ModbusClient modbus)
        {
            this.modbus = modbus;
        }
        public MB_ErrorCodes GetDeviceName(out string devName)
        {
            devName = "";
            byte sfcDevName = 0x02;
            byte[] data;
            MB_ErrorCodes err = modbus.ExecuteUserFunction(MB_SubFunctions.MB_READING_DEVICE_INFORMATION, new byte[] { sfcDevName }, out data);
            if (err == MB_ErrorCodes.NO_ERROR)
            {
                // The character count sits at data[1] and data[2] in little-endian order. For
                // example, 05 00 gives 5, so data[3] through data[7] are decoded.
                ushort charCount = ModbusConvert.ToUInt16(data, 1, SwapFormat.LittleEndianByteSwap);
                devName = Encoding.UTF8.GetString(data, 3, charCount);
            }
            return err;

        }

        public MB_ErrorCodes GetId(out ushort id)
        {
            id = 0;
            byte[] data;
            // Reads one register at address 0x100, which returns two bytes decoded big-endian
            // below.
            MB_ErrorCodes err = modbus.ReadHoldingRegisters(0x100, 1, out data);
            if (err == MB_ErrorCodes.NO_ERROR)
            {
                id = ModbusConvert.ToUInt16(data, 0, SwapFormat.BigEndian);
            }
            return err;
        }
    }
}
