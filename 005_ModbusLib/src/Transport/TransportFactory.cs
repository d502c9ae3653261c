/*
 * Picks the ITransport for a connection: a SerialTransport built from port name, baud rate, parity
 * and stop bits, or a TcpTransport built from an IP address and port, new on each call.
 */
using System.IO.Ports;

namespace ModbusLib.Transport
{
    /// <summary>
    /// Creates the transport of a ModbusClient
    /// </summary>
    internal static class TransportFactory
    {
        internal static ITransport GetSerialTransport(string portName, int baudRate, Parity parity, StopBits stopBits)
        {
            return new SerialTransport(portName, baudRate, parity, stopBits);
        }

        internal static ITransport GetTcpTransport(string ipAddress, int port)
        {
            return new TcpTransport(ipAddress, port);
        }
    }
}
