/*
 * Converts a server address, a TCP port and a fixed set of client addresses to and from a
 * big-endian byte block. The outer FromByteArray and ToByteArray hand each client's 4 bytes to
 * ClientConnectionModbusTCP, so the client count follows the array length.
 */
using ModbusLib.Utility;
using System;
using System.Linq;

namespace ELRITOR.Infrastructure.Func0x41.UserTypes
{
    public class ModbusTCPParameters : IParam
    {
        public UInt32 ServerIPAddress { get; set; }
        /// <summary>
        /// Defaults to 502, the registered Modbus TCP port, until FromByteArray overwrites it.
        /// </summary>
        public UInt16 TCPPort { get; set; } = 502;
        /// <summary>
        /// The four slots hold null until FromByteArray creates each client, so deserialize before
        /// serializing.
        /// </summary>
        public ClientConnectionModbusTCP[] PriorityClients { get; set; } = new ClientConnectionModbusTCP[4];

        /// <summary>
        /// Layout is 22 bytes, big-endian: server address, TCP port, then the four priority
        /// clients' addresses.
        /// </summary>
        public void FromByteArray(byte[] bytes, int offset)
        {
            ServerIPAddress = ModbusConvert.ToUInt32(bytes, offset);
            TCPPort = ModbusConvert.ToUInt16(bytes, offset + 4);
            for (int i = 0; i < PriorityClients.Length; i++)
            {
                PriorityClients[i] = new ClientConnectionModbusTCP();
                // Clients start after the 4-byte address and 2-byte port, so client 3 uses bytes
                // offset+18 to offset+21, which ends the 22-byte block.
                PriorityClients[i].FromByteArray(bytes, offset + 6 + 4 * i);
            }
        }

        public byte[] ToByteArray()
        {
            return BitConverter.GetBytes(ServerIPAddress).Reverse()
                .Concat(BitConverter.GetBytes(TCPPort).Reverse())
                .Concat(PriorityClients.SelectMany(client => client.ToByteArray()))
                .ToArray();
        }
    }
    public class ClientConnectionModbusTCP : IParam
    {
        public UInt32 ClientIPAddress { get; set; }

        public void FromByteArray(byte[] bytes, int offset)
        {
            ClientIPAddress = ModbusConvert.ToUInt32(bytes, offset);
        }

        public byte[] ToByteArray()
        {
            // Reversing gives most significant byte first on a little-endian host, matching
            // ModbusConvert.ToUInt32 in FromByteArray.
            return BitConverter.GetBytes(ClientIPAddress).Reverse().ToArray();
        }
    }
}
