/*
 * Reads the device's communication interfaces and protocols with a Modbus user function. The
 * request is a count byte followed by 2-byte interface identifiers, then a count byte followed by
 * 3-byte protocol identifiers. The reply has the same framing, with a parameter block after each
 * identifier. On success the caller's lists are cleared and refilled from the reply.
 * GetParametersProtocol picks the block type from the identifier and moves the shared offset past
 * it, so records must be parsed strictly in order.
 */
using ModbusLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ELRITOR.Infrastructure.Func0x41.UserTypes
{
    public static class Func_0xF3
    {
        public static MB_ErrorCodes ReadCommunicationInterfacesAndProtocols(ModbusClient modbus, List<IdentificatorInteface> identificatorsIntefaceList, List<IdentificatorProtocol> identificatorsProtocolsList)
        {
            byte[] data = new byte[0];
            // Counts go out as one byte, so a list longer than 255 items wraps the count.
            data = [.. data.Concat(new byte[] { (byte)identificatorsIntefaceList.Count })];

            foreach (var item in identificatorsIntefaceList)
                data = [.. data.Concat(item.ToByteArray())];

            data = [.. data.Concat(new byte[] { (byte)identificatorsProtocolsList.Count })];

            foreach (var item in identificatorsProtocolsList)
                data = [.. data.Concat(item.ToByteArray())];

            var errorCode = modbus.ExecuteUserFunction(MB_SubFunctions.MB_READING_PARAMETERS_OF_COMMUNICATION_INTERFACES_AND_PROTOCOLS, data, out byte[] bytes);

            // On any error code the caller's lists keep the identifiers they were passed.
            if (errorCode == MB_ErrorCodes.NO_ERROR)
            {
                // The same lists serve as request and result, so their old contents are replaced
                // by what the device returned.
                identificatorsIntefaceList.Clear();
                identificatorsProtocolsList.Clear();

                int offset = 0;
                int countInterfaces = bytes[offset++];

                for (int i = 0; i < countInterfaces; i++)
                {
                    var identificator = new IdentificatorInteface();
                    identificator.FromByteArray(bytes, offset);
                    // FromByteArray does not move the offset, so the two identifier bytes are
                    // skipped here before the parameter block is read.
                    offset += 2; // Skip Interface Type and NumInterface
                    // For an interface type with no matching case, Parameters becomes null and the
                    // offset is not moved.
                    identificator.Parameters = GetParametersProtocol(identificator, bytes, ref offset);

                    identificatorsIntefaceList.Add(identificator);
                }

                // The protocol count byte comes right after the last interface's parameter block.
                int countProtocols = bytes[offset++];

                for (int i = 0; i < countProtocols; i++)
                {
                    var identificator = new IdentificatorProtocol();
                    identificator.FromByteArray(bytes, offset);
                    // Three bytes: the protocol code plus the nested interface type and number.
                    offset += 3; // Skip Protocol Type, Interface Type and NumInterface
                    identificator.Parameters = GetParametersProtocol(identificator, bytes, ref offset);

                    identificatorsProtocolsList.Add(identificator);
                }
                
            }
           
            return errorCode;
        }

        /// <summary>
        /// Decodes the parameter block at offset for an interface or protocol identifier and
        /// advances offset past it. The type is chosen by InterfaceType or by protocol code. An
        /// unknown code or identifier type returns null and leaves offset unchanged.
        /// </summary>
        public static IParam? GetParametersProtocol(IParam Identificator, byte[] bytes, ref int offset)
        {
            if (Identificator is IdentificatorInteface identificator)
            {
                switch (identificator.InterfaceType)
                {
                    case InterfaceType.RS485:
                        RS485Parameters RS485parameters = new RS485Parameters();
                        RS485parameters.FromByteArray(bytes, offset);
                        // The block length is found by serializing the decoded object again; for
                        // RS485 that is 5 bytes, so an offset of 10 becomes 15.
                        offset += RS485parameters.ToByteArray().Length;
                        return RS485parameters;
                    case InterfaceType.Ethernet:
                        EthernetParameters Ethernetparameters = new EthernetParameters();
                        Ethernetparameters.FromByteArray(bytes, offset);
                        offset += Ethernetparameters.ToByteArray().Length;
                        return Ethernetparameters;
                    case InterfaceType.Bt:
                        BluetoothParameters Btparameters = new BluetoothParameters();
                        Btparameters.FromByteArray(bytes, offset);
                        offset += Btparameters.ToByteArray().Length;
                        return Btparameters;
                    default:
                        return null;
                }
            }
            else if (Identificator is IdentificatorProtocol protocol)
            {
                switch (protocol.Protocol)
                {
                    case CodeCommunicationProtocols.ModbusRTU:
                        ModbusRTUParameters Modbusparameters = new ModbusRTUParameters();
                        Modbusparameters.FromByteArray(bytes, offset);
                        offset += Modbusparameters.ToByteArray().Length;
                        return Modbusparameters;
                    case CodeCommunicationProtocols.IEC101Ver1:
                        IEC60870_5_101_V1_Parameters IEC101parameters = new IEC60870_5_101_V1_Parameters();
                        IEC101parameters.FromByteArray(bytes, offset);
                        offset += IEC101parameters.ToByteArray().Length;
                        return IEC101parameters;
                    case CodeCommunicationProtocols.IEC104Ver1:
                        IEC104ProtocolParameters IEC104parameters = new IEC104ProtocolParameters();
                        IEC104parameters.FromByteArray(bytes, offset);
                        offset += IEC104parameters.ToByteArray().Length;
                        return IEC104parameters;

                    case CodeCommunicationProtocols.IP:
                        IPParameters IPparameters = new IPParameters();
                        IPparameters.FromByteArray(bytes, offset);
                        // IP blocks are 17 bytes: four 4-byte values and a flag byte.
                        offset += IPparameters.ToByteArray().Length;
                        return IPparameters;
                    
                    case CodeCommunicationProtocols.IPDHCP:
                        IPDHCPParameters IPDHCPparameters = new IPDHCPParameters();
                        IPDHCPparameters.FromByteArray(bytes, offset);
                        offset += IPDHCPparameters.ToByteArray().Length;
                        return IPDHCPparameters;
                    
                    case CodeCommunicationProtocols.SNTP:
                        SNTPParameters SNTPparameters = new SNTPParameters();
                        SNTPparameters.FromByteArray(bytes, offset);
                        offset += SNTPparameters.ToByteArray().Length;
                        return SNTPparameters;
                    
                    case CodeCommunicationProtocols.GOOSE:
                        GOOSEParameters GOOSEparameters = new GOOSEParameters();
                        GOOSEparameters.FromByteArray(bytes, offset);
                        offset += GOOSEparameters.ToByteArray().Length;
                        return GOOSEparameters;

                    case CodeCommunicationProtocols.ModbusTCP:
                        ModbusTCPParameters ModbusTCPparameters = new ModbusTCPParameters();
                        ModbusTCPparameters.FromByteArray(bytes, offset);
                        offset += ModbusTCPparameters.ToByteArray().Length;
                        return ModbusTCPparameters;
                    default:
                        return null;
                }
            }
            return null;
        }
    }
}
