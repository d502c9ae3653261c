using System;

namespace ModbusLib.Transport
{
    interface ITransport
    {
        TransportType Type { get; }
        /// <summary>
        /// Return port name
        /// </summary>
        string GetPortName();

        /// <summary>
        /// Open port
        /// </summary>
        /// <returns>Is port opened</returns>
        bool OpenPort();

        /// <summary>
        /// Is port opened
        /// </summary>
        /// <returns>Is port opened</returns>
        bool IsOpenPort();

        /// <summary>
        /// Close port
        /// </summary>
        void ClosePort();

        /// <summary>
        /// Set delay between consecutive polls
        /// </summary>
        /// <param name="DelayBetweenPolls_ms">Delay in milliseconds</param>
        void SetDelayBetweenPolls(int DelayBetweenPolls_ms);

        /// <summary>
        /// Execute Modbus PDU transaction and return response PDU.
        /// If device returns exception (with function code | 0x80) in response returns exception code as error code
        /// </summary>
        /// <param name="address">Address of slave Modbus device</param>
        /// <param name="ReqPdu">Request PDU with function code as first byte</param>
        /// <param name="RspPdu">Response PDU with function code as first byte</param>
        /// <param name="Timeout_ms">Timeout in milliseconds</param>
        MB_ErrorCodes ExecutePduTransaction(byte address, byte[] ReqPdu, out byte[] RspPdu, int Timeout_ms);
    }

    /// <summary>
    /// Allowed transport types
    /// </summary>
    public enum TransportType
    {
        /// <summary>
        /// Serial port. (Modbus RTU/Modbus ASCII)
        /// </summary>
        SERIAL,
        /// <summary>
        /// TCP connection  (Modbus TCP)
        /// </summary>
        TCP
    }
}
