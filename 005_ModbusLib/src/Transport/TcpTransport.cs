/*
 * Runs Modbus TCP transactions over one TcpClient connection, returning failures as MB_ErrorCodes
 * values. OpenPort connects within a three-second limit and keeps the stream, which
 * ExecutePduTransaction needs. Each transaction sleeps the set delay, numbers the request with the
 * next transaction number, drops unread bytes, writes the MBAP header and PDU, then reads the
 * 7-byte header and as many PDU bytes as its length field gives. Only after the whole reply is
 * read are its transaction number, protocol identifier and unit identifier checked. The connection
 * and the transaction counter are shared by all calls.
 */
using ModbusLib.Utility;
using System;
using System.IO;
using System.Net.Sockets;

namespace ModbusLib.Transport
{
    /// <summary>
    /// Modbus TCP: MBAP header [transaction u16][protocol 0 u16][length u16 = 1 + PDU][unit id] before the PDU, all big endian
    /// </summary>
    internal class TcpTransport : ITransport
    {
        private const int ConnectTimeout_ms = 3000;
        private readonly string ipAddress;
        private readonly int port;
        private TcpClient client;
        private NetworkStream stream;
        /// <summary>
        /// Incremented before each request, so the first one is numbered 1; in an unchecked context
        /// it wraps from 65535 to 0.
        /// </summary>
        private ushort transactionNumber;
        private int delayBetweenPolls_ms;

        internal TcpTransport(string ipAddress, int port)
        {
            this.ipAddress = ipAddress;
            this.port = port;
        }

        public TransportType Type => TransportType.TCP;

        public string GetPortName() => $"{ipAddress}:{port}";

        public bool OpenPort()
        {
            // A connected client is reused; any other leftover client is closed before a new one
            // is made.
            if (IsOpenPort()) return true;
            ClosePort();
            client = new TcpClient();
            try
            {
                // A timed-out wait throws TimeoutException, and a failed connect comes out of Wait
                // as an exception too; both land in the catch below.
                if (!client.ConnectAsync(ipAddress, port).Wait(ConnectTimeout_ms)) throw new TimeoutException();
                stream = client.GetStream();
                return true;
            }
            catch (Exception)
            {
                // Clearing client and stream makes IsOpenPort false after a failed connect.
                ClosePort();
                return false;
            }
        }

        /// <summary>
        /// TcpClient.Connected reflects the last socket operation, so a peer that dropped may still
        /// look connected until a read or write fails.
        /// </summary>
        public bool IsOpenPort() => client != null && client.Connected;

        public void ClosePort()
        {
            client?.Close();
            client = null;
            stream = null;
        }

        public void SetDelayBetweenPolls(int DelayBetweenPolls_ms) => delayBetweenPolls_ms = DelayBetweenPolls_ms;

        public MB_ErrorCodes ExecutePduTransaction(byte address, byte[] ReqPdu, out byte[] RspPdu, int Timeout_ms)
        {
            RspPdu = null;
            if (!IsOpenPort()) return MB_ErrorCodes.CONNECTION_ERROR;
            // The delay is a fixed sleep before every transaction, not measured from the previous
            // one.
            if (delayBetweenPolls_ms > 0) System.Threading.Thread.Sleep(delayBetweenPolls_ms);
            transactionNumber++;
            // Six MBAP bytes plus the unit id; bytes 2 and 3 stay zero for protocol 0. A 5-byte
            // PDU gives length field 6 and a 12-byte frame.
            byte[] request = new byte[7 + ReqPdu.Length];
            ModbusConvert.PutBytes(request, 0, transactionNumber);
            ModbusConvert.PutBytes(request, 4, (ushort)(ReqPdu.Length + 1));
            request[6] = address;
            Buffer.BlockCopy(ReqPdu, 0, request, 7, ReqPdu.Length);
            try
            {
                // A reply that came after an earlier timeout is dropped
                while (stream.DataAvailable) stream.ReadByte();
                stream.WriteTimeout = Timeout_ms;
                stream.Write(request, 0, request.Length);
            }
            catch (Exception)
            {
                // Any failure while dropping old bytes or writing, a timeout included, is TX_ERR.
                return MB_ErrorCodes.TX_ERR;
            }

            try
            {
                stream.ReadTimeout = Timeout_ms;
                byte[] header = new byte[7];
                if (!Read(header)) return MB_ErrorCodes.CONNECTION_CLOSED;
                // The length field counts the unit id plus the PDU, so the PDU is one byte
                // shorter.
                int length = ModbusConvert.ToUInt16(header, 4);
                // At least the unit id and a function code must be present; a field of 6 gives a
                // 5-byte PDU.
                if (length < 2 || length > 254) return MB_ErrorCodes.ILLEGAL_DATA_LENGTH;
                RspPdu = new byte[length - 1];
                if (!Read(RspPdu)) return MB_ErrorCodes.CONNECTION_CLOSED;
                // These checks come after the PDU is read so that a rejected reply does not leave
                // its bytes in the stream.
                if (ModbusConvert.ToUInt16(header, 0) != transactionNumber) return MB_ErrorCodes.WRONG_TRANSACTION_NUMBER;
                if (header[2] != 0 || header[3] != 0) return MB_ErrorCodes.WRONG_IDENTIFIER;
                if (header[6] != address) return MB_ErrorCodes.WRONG_DEVICE_ADDRESS;
                return MB_ErrorCodes.NO_ERROR;
            }
            catch (IOException ex) when (ex.InnerException is SocketException se && se.SocketErrorCode == SocketError.TimedOut)
            {
                // A read timeout surfaces as an IOException wrapping a SocketException with
                // TimedOut.
                return MB_ErrorCodes.RX_TIMEOUT;
            }
            catch (Exception)
            {
                return MB_ErrorCodes.RX_ERR;
            }
        }

        // Fills buf; false when the peer closed the connection
        private bool Read(byte[] buf)
        {
            for (int offset = 0; offset < buf.Length;)
            {
                int n = stream.Read(buf, offset, buf.Length - offset);
                // A read of zero bytes means the peer closed the connection.
                if (n == 0) return false;
                offset += n;
            }
            return true;
        }
    }
}
