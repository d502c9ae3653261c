/*
 * Writes interfaces and protocols to the device. The framing matches the read request, but each
 * identifier is followed by its parameter block. Only the function's error code is returned, and
 * the reply bytes are not used.
 */
using ModbusLib;
using System.Collections.Generic;
using System.Linq;

namespace ELRITOR.Infrastructure.Func0x41.UserTypes
{
    internal static class Func_0xF4
    {
        public static MB_ErrorCodes WriteCommunicationInterfacesAndProtocols(ModbusClient modbus, List<IdentificatorInteface> identificatorsIntefaceList, List<IdentificatorProtocol> identificatorsProtocolsList)
        {
            byte[] data = new byte[0];
            // Every item needs Parameters set, because ToByteArrayForWrite serializes it.
            data = [.. data.Concat(new byte[] { (byte)identificatorsIntefaceList.Count })];

            foreach (var item in identificatorsIntefaceList)
                data = [.. data.Concat(item.ToByteArrayForWrite())];

            data = [.. data.Concat(new byte[] { (byte)identificatorsProtocolsList.Count })];
            foreach (var item in identificatorsProtocolsList)
                data = [.. data.Concat(item.ToByteArrayForWrite())];

            return modbus.ExecuteUserFunction(MB_SubFunctions.MB_WRITING_PARAMETERS_OF_COMMUNICATION_INTERFACES_AND_PROTOCOLS, data, out byte[] bytes);
        }
    }
}
