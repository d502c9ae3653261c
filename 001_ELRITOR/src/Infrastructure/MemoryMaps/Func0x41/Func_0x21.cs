/*
 * Reads one file block: it asks for FragmentLength bytes at ByteOffset and, on success, loads the
 * device's id, offset and data into the same fragment.
 */
using ModbusLib;
using ModbusLib.Utility;
using System;
using System.IO;

namespace Infrastructure.MemoryMaps.Func0x41
{
    internal static class Func_0x21
    {
        internal static MB_ErrorCodes ReadBlockFile(ModbusClient modbus, ref FileFragmentData fileFragmentData)
        {
            //  Запрос
            var req = new byte[] { fileFragmentData.FileId, 0, 0, 0, 0, fileFragmentData.FragmentLength };            
            // The offset overwrites the four zero placeholders at bytes 1–4, leaving the length
            // byte at index 5.
            ModbusConvert.PutBytes(req, 1, (int)fileFragmentData.ByteOffset);

            //  Ответ
            byte[] resp;
            var err = modbus.ExecuteUserFunction(MB_SubFunctions.MB_READING_FILE, req, out resp);
            if (err == MB_ErrorCodes.NO_ERROR)
            {
                // A reply needs the 5-byte header and at most Fragment.Length data bytes; with the
                // default 235-byte buffer this also keeps the byte cast below lossless.
                if (resp == null || resp.Length < 5 || resp.Length - 5 > fileFragmentData.Fragment.Length)
                    throw new InvalidDataException("Некорректная длина ответа при чтении блока файла");
                fileFragmentData.FileId = resp[0];
                fileFragmentData.ByteOffset = ModbusConvert.ToInt32(resp, 1, SwapFormat.BigEndian);
                fileFragmentData.FragmentLength = (byte)(resp.Length - 5);
                Array.Copy(resp, 5, fileFragmentData.Fragment, 0, fileFragmentData.FragmentLength);
            }
            return err;
        }
    }
}
