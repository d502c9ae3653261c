// Stand-in for a device (ELRITOR's controllers are not to be had here): a plain Modbus device that answers over
// TCP on 127.0.0.1 and over a serial port (RTU with CRC-16). Every reply is computed from the request and its state:
// - holding registers 0..Size-1 (FC 3, 6, 16) and input registers 0..Size-1 (FC 4, input register i starts as i);
// - coils (FC 1) are the bits of the holding registers, discrete inputs (FC 2) the bits of the input registers,
//   coil n = bit n % 16 of register n / 16;
// - user function 0x41, sub-function 10 (reading parameters): request [type][count u16 BE][count x id u16 BE],
//   reply [type][count u16 LE][count x (id u16 LE, unit 0, input register id as float BE)]; a reply longer than
//   one frame waits in the server buffer and is read with sub-functions 241 (read at offset) and 242 (done);
// - a Modbus exception 2 for addresses out of range, 3 for bad counts, 1 for other functions; a negative 0x41
//   response 0x11 for other sub-functions.
using ModbusLib;
using ModbusLib.Utility;
using System;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ModbusDevice
{
    public class Device
    {
        public const int Size = 0x1000;
        private const int MaxRecord = 249;      // 253-byte PDU less the 4 header bytes of function 0x41
        private const int MaxFirstSegment = MaxRecord - 5;
        private readonly ushort[] holding = new ushort[Size];
        private readonly ushort[] input = new ushort[Size];
        private readonly object sync = new object();
        private byte[] serverBuffer;            // 0x41 reply waiting to be read in segments

        public byte Address { get; set; } = 1;

        public Device()
        {
            for (int i = 0; i < Size; i++) input[i] = (ushort)i;
        }

        /// <summary>Answers one request PDU with a response PDU.</summary>
        public byte[] Process(byte[] pdu)
        {
            lock (sync)
            {
                try
                {
                    return Execute(pdu);
                }
                catch (IndexOutOfRangeException)
                {
                    return Error(pdu[0], 3);    // request shorter than its function needs
                }
            }
        }

        private byte[] Execute(byte[] pdu)
        {
            byte function = pdu[0];
            if (function == 0x41) return UserFunction(pdu);
            int addr = ModbusConvert.ToUInt16(pdu, 1), count = ModbusConvert.ToUInt16(pdu, 3);
            switch (function)
            {
                case 1:
                case 2:
                    {
                        if (count < 1 || count > 2000) return Error(function, 3);
                        if (addr + count > Size * 16) return Error(function, 2);
                        ushort[] regs = function == 1 ? holding : input;
                        byte[] reply = new byte[2 + (count + 7) / 8];
                        reply[0] = function;
                        reply[1] = (byte)(reply.Length - 2);
                        for (int i = 0; i < count; i++)
                            if ((regs[(addr + i) / 16] >> ((addr + i) % 16) & 1) != 0) reply[2 + i / 8] |= (byte)(1 << (i % 8));
                        return reply;
                    }
                case 3:
                case 4:
                    {
                        if (count < 1 || count > 125) return Error(function, 3);
                        if (addr + count > Size) return Error(function, 2);
                        ushort[] regs = function == 3 ? holding : input;
                        byte[] reply = new byte[2 + 2 * count];
                        reply[0] = function;
                        reply[1] = (byte)(2 * count);
                        for (int i = 0; i < count; i++) ModbusConvert.PutBytes(reply, 2 + 2 * i, regs[addr + i]);
                        return reply;
                    }
                case 6:
                    if (addr >= Size) return Error(function, 2);
                    holding[addr] = (ushort)count;
                    return pdu[..5];
                case 16:
                    if (count < 1 || count > 123 || pdu[5] != 2 * count || pdu.Length != 6 + 2 * count) return Error(function, 3);
                    if (addr + count > Size) return Error(function, 2);
                    for (int i = 0; i < count; i++) holding[addr + i] = ModbusConvert.ToUInt16(pdu, 6 + 2 * i);
                    return pdu[..5];
                default:
                    return Error(function, 1);
            }
        }

        private static byte[] Error(byte function, byte code) => new byte[] { (byte)(function | 0x80), code };

        // Request [0x41][sub][transaction][len][data], response [0x41][sub][transaction][len][record]
        private byte[] UserFunction(byte[] pdu)
        {
            byte[] data = pdu[4..];
            byte[] record;
            if (data.Length != pdu[3]) record = new byte[] { 0x12 };
            else if (pdu[1] == (byte)MB_SubFunctions.MB_READING_PARAMETERS) record = ReadParameters(data);
            else if (pdu[1] == (byte)MB_SubFunctions.MB_READING_DATA_FROM_SERVER_BUFFER)
            {
                int offset = ModbusConvert.ToInt32(data, 0), count = data[4];
                if (serverBuffer == null || offset < 0 || offset + count > serverBuffer.Length) record = new byte[] { 0x02 };
                else record = [0, .. data[..4], .. serverBuffer.AsSpan(offset, count)];
            }
            else if (pdu[1] == (byte)MB_SubFunctions.MB_NOTIFYING_SERVER_WHEN_READING_FROM_BUFFER_IS_COMPLETED)
            {
                serverBuffer = null;
                record = new byte[] { 0 };
            }
            else record = new byte[] { 0x11 };
            return [pdu[0], pdu[1], pdu[2], (byte)record.Length, .. record];
        }

        private byte[] ReadParameters(byte[] data)
        {
            int count = ModbusConvert.ToUInt16(data, 1);
            if (data.Length != 3 + 2 * count) return new byte[] { 0x01 };
            byte[] payload = new byte[3 + 7 * count];
            payload[0] = data[0];
            ModbusConvert.PutBytes(payload, 1, (ushort)count, SwapFormat.LittleEndian);
            for (int i = 0; i < count; i++)
            {
                ushort id = ModbusConvert.ToUInt16(data, 3 + 2 * i);
                if (id >= Size) return new byte[] { 0x02 };
                ModbusConvert.PutBytes(payload, 3 + 7 * i, id, SwapFormat.LittleEndian);
                ModbusConvert.PutBytes(payload, 6 + 7 * i, BitConverter.SingleToInt32Bits(input[id]));
            }
            if (1 + payload.Length <= MaxRecord) return [0, .. payload];
            // Too long for one frame: the first segment carries the full length, the rest waits in the server buffer
            serverBuffer = payload;
            byte[] first = new byte[5];
            first[0] = 0x80;
            ModbusConvert.PutBytes(first, 1, payload.Length);
            return [.. first, .. payload[..MaxFirstSegment]];
        }

        /// <summary>Modbus TCP server on 127.0.0.1 (port 0 picks a free one); Stop() the listener to end it.</summary>
        public TcpListener ServeTcp(int port)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Run(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    Run(() => ServeTcpClient(client));
                }
            });
            return listener;
        }

        private void ServeTcpClient(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                byte[] header = new byte[7];
                while (true)
                {
                    stream.ReadExactly(header);
                    byte[] pdu = new byte[ModbusConvert.ToUInt16(header, 4) - 1];
                    stream.ReadExactly(pdu);
                    if (ModbusConvert.ToUInt16(header, 2) != 0) continue;
                    byte[] reply = Process(pdu);
                    ModbusConvert.PutBytes(header, 4, (ushort)(reply.Length + 1));
                    stream.Write([.. header, .. reply]);
                }
            }
        }

        /// <summary>Modbus RTU server on a serial port; Close() the port to end it.</summary>
        public SerialPort ServeSerial(string portName, int baudRate)
        {
            var port = new SerialPort(portName, baudRate);
            port.Open();
            Run(() =>
            {
                while (true)
                {
                    try
                    {
                        // The shortest request has 7 bytes; they tell the length of the rest
                        port.ReadTimeout = SerialPort.InfiniteTimeout;
                        byte[] frame = new byte[7];
                        frame[0] = (byte)port.ReadByte();
                        port.ReadTimeout = 200;
                        Read(port, frame, 1);
                        int length = frame[1] switch { >= 1 and <= 6 => 8, 16 => 9 + frame[6], 0x41 => 7 + frame[4], _ => 0 };
                        if (length < frame.Length) throw new TimeoutException();
                        Array.Resize(ref frame, length);
                        Read(port, frame, 7);
                        if (CRC.CRC16(frame, 0, length - 2) != ModbusConvert.ToUInt16(frame, length - 2, SwapFormat.LittleEndian) || frame[0] != Address) continue;
                        byte[] reply = [Address, .. Process(frame[1..^2]), 0, 0];
                        ModbusConvert.PutBytes(reply, reply.Length - 2, CRC.CRC16(reply, 0, reply.Length - 2), SwapFormat.LittleEndian);
                        port.Write(reply, 0, reply.Length);
                    }
                    catch (TimeoutException)
                    {
                        port.DiscardInBuffer();     // broken frame: wait for the next one
                    }
                }
            });
            return port;
        }

        private static void Read(SerialPort port, byte[] buf, int offset)
        {
            while (offset < buf.Length) offset += port.Read(buf, offset, buf.Length - offset);
        }

        // Background loop that ends when its listener, port or connection is closed
        private static void Run(Action loop)
        {
            new Thread(() =>
            {
                try { loop(); }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }
    }
}
