using System;

namespace ELRITOR.Infrastructure.Func0x41.UserTypes
{
    public class ModbusTCPParameters : IParam
    {
        public UInt32 ServerIPAddress { get; set; }
        public UInt16 TCPPort { get; set; } = 502;
        /// <summary>
        /// The array starts with four null slots that callers must fill before use.
        /// </summary>
        public ClientConnectionModbusTCP[] PriorityClients { get; set; } = new ClientConnectionModbusTCP[4];
    }
    public class ClientConnectionModbusTCP : IParam
    {
        public UInt32 ClientIPAddress { get; set; }
    }
}
