/*
 * Requests analog parameter values by id and decodes the reply into AnalogValue records.
 * GetAnalogValues builds and sends the request through ReadParametrs. It parses the reply only
 * when the exchange succeeded, the data is non-empty and its first attribute byte is in an
 * accepted range. Otherwise values stays null, even if the error code reports success.
 */
using ModbusLib;
using ModbusLib.Utility;
using System;

namespace Infrastructure.MemoryMaps.Func0x41
{
    public class AnalogValue
    {
        public UInt16 ID;

        public byte Units;

        public float Value;
    }

    internal static class Func_0x0A
    {
        internal static MB_ErrorCodes GetAnalogValues(ModbusClient modbus, AnalogParameterType type, UInt16[] pars, out AnalogValue[] values)
        {
            values = null; // устанавливаем null на случай ошибок

            MB_ErrorCodes err;
            byte[] data;
            err = ReadParametrs(modbus, (byte)type, pars, out data);

            if (err == MB_ErrorCodes.NO_ERROR && data != null && data.Length != 0)
            {
                // ответ на чтение, если данные накоплены
                byte attr = data[0];

                if ((attr >= 1 && attr <= 4) || (attr >= 13 && attr <= 16))
                {
                    // The record count is a little-endian ushort at bytes 1–2, and the records
                    // start at byte 3.
                    int count = ModbusConvert.ToUInt16(data, 1, SwapFormat.LittleEndian);

                    values = new AnalogValue[count];

                    for (int i = 0; i < values.Length; i++)
                    {
                        // Each record is 7 bytes: a little-endian ID, one units byte, then a
                        // big-endian float; record 1 has its ID at 10, units at 12 and value at
                        // 13–16.
                        values[i] = new AnalogValue()
                        {
                            ID = ModbusConvert.ToUInt16(data, 3 + 7 * i, SwapFormat.LittleEndian),
                            Units = data[5 + 7 * i],
                            Value = ModbusConvert.ToSingle(data, 6 + 7 * i, SwapFormat.BigEndian),
                        };
                    }
                }
            }

            return err;
        }

        /// <summary>
        /// Чтение аналоговых параметров
        /// </summary>
        /// <param name="modbus"></param>
        /// <param name="type"></param>
        /// <param name="pars"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        private static MB_ErrorCodes ReadParametrs(ModbusClient modbus, byte type, UInt16[] pars, out byte[] data)
        {
            UInt16 countPars = (UInt16)pars.Length;
            // The request is a type byte, a 2-byte count, then 2 bytes per id, so 3 ids give 9
            // bytes.
            byte[] buff = new byte[3 + 2 * countPars];

            ModbusConvert.PutBytes(buff, 0, type);
            ModbusConvert.PutBytes(buff, 1, countPars);
            for (int i = 0; i < countPars; i++)
            {
                ModbusConvert.PutBytes(buff, 3 + 2 * i, pars[i]);
            }

            MB_ErrorCodes err = modbus.ExecuteUserFunction(MB_SubFunctions.MB_READING_PARAMETERS, buff, out data);

            return err;
        }
    }
}
