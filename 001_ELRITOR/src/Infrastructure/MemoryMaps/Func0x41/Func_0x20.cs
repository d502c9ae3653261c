/*
 * Writes one file block to the device and, on success, replaces the fragment's id, offset and
 * length with the values the device echoes back.
 */
using Infrastructure.MemoryMaps.Func0x41;
using ModbusLib;
using ModbusLib.Utility;
using System;

namespace Infrastructure.MemoryMaps.Func0x41
{
    internal static class Func_0x20
    {
        internal static MB_ErrorCodes WriteBlockFile(ModbusClient modbus, ref FileFragmentData fileFragmentData)
        {
            // Request layout: id at byte 0, a 4-byte offset at bytes 1–4, then FragmentLength
            // payload bytes from byte 5.
            var req = new byte[5 + fileFragmentData.FragmentLength]; 

            ModbusConvert.PutBytes(req, 0, fileFragmentData.FileId);            
            ModbusConvert.PutBytes(req, 1, fileFragmentData.ByteOffset);            
            Array.Copy(fileFragmentData.Fragment, 0, req, 5, fileFragmentData.FragmentLength);

            //  Send
            byte[] data;
            var err = modbus.ExecuteUserFunction(MB_SubFunctions.MB_WRITING_FILE, req, out data);
            //parse
            if (err == MB_ErrorCodes.NO_ERROR)
            {
                fileFragmentData.FileId = data[0];
                // The reply offset is read big-endian, and reply byte 5 becomes the new
                // FragmentLength.
                fileFragmentData.ByteOffset = ModbusConvert.ToInt32(data, 1, SwapFormat.BigEndian);
                fileFragmentData.FragmentLength = data[5];
            }

            return err;
        }
    }
}
