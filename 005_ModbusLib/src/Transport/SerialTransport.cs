using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Threading;

namespace ModbusLib.Transport
{
    /// <summary>
    /// Modbus RTU over a serial port: [address][PDU][CRC-16 low byte][CRC-16 high byte]
    /// </summary>
    internal class SerialTransport : ITransport
    {
        private readonly SerialPort port;
        private int delayBetweenPolls_ms;
        /// <summary>
        /// Started at construction and restarted after each transaction that gets past the
        /// open-port check, so the pause is measured from the end of the previous one.
        /// </summary>
        private readonly Stopwatch sinceLastPoll = Stopwatch.StartNew();

        internal SerialTransport(string portName, int baudRate, Parity parity, StopBits stopBits)
        {
            // The port always uses 8 data bits and is not opened here; OpenPort does that.
            port = new SerialPort(portName, baudRate, parity, 8, stopBits);
        }

        public TransportType Type => TransportType.SERIAL;

        public string GetPortName() => port.PortName;

        public bool OpenPort()
        {
            try
            {
                // Opening an already open port is skipped; any exception from Open makes the
                // result false.
                if (!port.IsOpen) port.Open();
            }
            catch (Exception)
            {
                return false;
            }
            return port.IsOpen;
        }

        public bool IsOpenPort() => port.IsOpen;

        public void ClosePort() => port.Close();

        public void SetDelayBetweenPolls(int DelayBetweenPolls_ms) => delayBetweenPolls_ms = DelayBetweenPolls_ms;

        public MB_ErrorCodes ExecutePduTransaction(byte address, byte[] ReqPdu, out byte[] RspPdu, int Timeout_ms)
        {
            RspPdu = null;
            if (!port.IsOpen) return MB_ErrorCodes.CONNECTION_ERROR;
            // Example: a delay of 50 ms and 20 ms since the last poll sleeps 30 ms; after 80 ms
            // the pause is negative and there is no sleep.
            int pause = delayBetweenPolls_ms - (int)sinceLastPoll.ElapsedMilliseconds;
            if (pause > 0) Thread.Sleep(pause);
            try
            {
                // Three extra bytes hold the address and the two CRC bytes; a 5-byte PDU makes an
                // 8-byte frame.
                byte[] request = new byte[ReqPdu.Length + 3];
                request[0] = address;
                Buffer.BlockCopy(ReqPdu, 0, request, 1, ReqPdu.Length);
                // The CRC covers the address and the PDU but not its own two bytes.
                ushort crc = CRC.CRC16(request, 0, request.Length - 2);
                request[request.Length - 2] = (byte)crc;
                request[request.Length - 1] = (byte)(crc >> 8);
                // Bytes left from an earlier late reply are dropped so that the head read below
                // starts with the new reply.
                port.DiscardInBuffer();
                port.WriteTimeout = Timeout_ms;
                try
                {
                    port.Write(request, 0, request.Length);
                }
                catch (TimeoutException)
                {
                    return MB_ErrorCodes.TX_TIMEOUT;
                }
                catch (Exception)
                {
                    return MB_ErrorCodes.TX_ERR;
                }

                // The shortest reply (an exception) has 5 bytes; they tell the length of the rest.
                port.ReadTimeout = Timeout_ms;
                byte[] head = new byte[5];
                // Blocks until all requested bytes are in; each port read has its own ReadTimeout,
                // and a TimeoutException becomes RX_TIMEOUT.
                Read(head, 0, head.Length);
                int length = ResponseLength(head);
                // ResponseLength gives 0 for a function it does not know, which is below 5 and so
                // ends here; an exception reply is exactly 5 and needs no further read.
                if (length < head.Length) return MB_ErrorCodes.WRONG_FUNCTION_CODE;
                byte[] response = new byte[length];
                Buffer.BlockCopy(head, 0, response, 0, head.Length);
                Read(response, head.Length, length - head.Length);

                ushort rxCrc = (ushort)(response[length - 2] | (response[length - 1] << 8));
                // The CRC is checked before the address, so a corrupted frame reports WRONG_CRC
                // even if its address byte is wrong.
                if (rxCrc != CRC.CRC16(response, 0, length - 2)) return MB_ErrorCodes.WRONG_CRC;
                if (response[0] != address) return MB_ErrorCodes.WRONG_DEVICE_ADDRESS;
                // Strips the address and the CRC: a holding-register read of 2 registers has byte
                // count 4, length 9, and a 6-byte PDU.
                RspPdu = new byte[length - 3];
                Buffer.BlockCopy(response, 1, RspPdu, 0, RspPdu.Length);
                return MB_ErrorCodes.NO_ERROR;
            }
            catch (TimeoutException)
            {
                return MB_ErrorCodes.RX_TIMEOUT;
            }
            catch (Exception)
            {
                return MB_ErrorCodes.RX_ERR;
            }
            finally
            {
                // Runs on every return inside the try, including the write errors and the failed
                // checks.
                sinceLastPoll.Restart();
            }
        }

        /// <summary>
        /// SerialPort.Read returns at least one byte or throws on timeout, so the loop moves
        /// forward until count reaches zero.
        /// </summary>
        private void Read(byte[] buf, int offset, int count)
        {
            while (count > 0)
            {
                int n = port.Read(buf, offset, count);
                offset += n;
                count -= n;
            }
        }

        // Whole reply length from its first 5 bytes: address, function code and the length fields
        private static int ResponseLength(byte[] head)
        {
            byte function = head[1];
            // An exception reply is address, function code with bit 0x80 set, exception code and
            // two CRC bytes.
            if ((function & 0x80) != 0) return 5;
            switch ((MB_Functions)function)
            {
                case MB_Functions.MB_READ_COILS:
                case MB_Functions.MB_READ_DISCRETE_INPUTS:
                case MB_Functions.MB_READ_HOLDING_REGISTERS:
                case MB_Functions.MB_READ_INPUT_REGISTERS:
                    // Address, function code, byte count, the data and two CRC bytes; a byte count
                    // of 4 gives 9.
                    return 5 + head[2];
                case MB_Functions.MB_WRITE_SINGLE_COIL:
                case MB_Functions.MB_WRITE_SINGLE_REGISTER:
                case MB_Functions.MB_WRITE_MULTIPLE_REGISTERS:
                    // Address, function code, two two-byte fields and two CRC bytes.
                    return 8;
                case MB_Functions.MB_USER_FUNCTION_65:
                    // The length is the fifth byte plus 7; a fifth byte of 10 gives 17.
                    return 7 + head[4];
                default:
                    return 0;
            }
        }
    }
}
