/*
 * Runs a ModbusClient against the in-process Device. Since xUnit builds a new class instance for
 * each test, every test gets a fresh Device, a TCP server on a free loopback port and a connected
 * client, all ended in Dispose. Serial tests serve the device on one port of a SerialPair and
 * connect the client to the other. Some tests replace the device with a hand-written peer that
 * sends a wrong CRC, another transaction number or stale user-function numbers, and check the code
 * the client returns. The last test pins ModbusConvert byte orders and the CRC.
 */
using ModbusDevice;
using ModbusLib.Utility;
using System;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace ModbusLib.Tests
{
    public class ModbusClientTests : IDisposable
    {
        /// <summary>
        /// Holding registers start at 0 and input register i holds i, which the expected bytes
        /// below rely on.
        /// </summary>
        private readonly Device device = new Device();
        private readonly TcpListener listener;
        private readonly ModbusClient tcp;

        public ModbusClientTests()
        {
            // Port 0 lets the system choose a free port, and the next line reads the chosen port
            // back from LocalEndpoint.
            listener = device.ServeTcp(0);
            tcp = new ModbusClient("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            Assert.True(tcp.Connect());
        }

        public void Dispose()
        {
            // Stopping the listener ends the device's accept thread, because Run swallows the
            // exception that follows.
            tcp.Disconnect();
            listener.Stop();
        }

        // Request of sub-function 10: [type][count u16][ids u16]; its reply holds 7 bytes per id after 3 header bytes
        private static byte[] ReadParametersRequest(int count)
        {
            // For count 2 the request is [1][00 02][00 00][00 01]. The count is written
            // big-endian, as ReadParameters reads it. Because the ids are 0..count-1, the float
            // returned for id i equals i.
            byte[] request = new byte[3 + 2 * count];
            request[0] = 1;
            ModbusConvert.PutBytes(request, 1, (ushort)count);
            for (int i = 0; i < count; i++) ModbusConvert.PutBytes(request, 3 + 2 * i, (ushort)i);
            return request;
        }

        [Fact]
        public void Tcp_WritesAndReadsRegisters()
        {
            // The single write to 11 overwrites the middle of the three values, so reading 10..12
            // gives 0x0001, 0x1234, 0xABCD, each high byte first.
            Assert.Equal(MB_ErrorCodes.NO_ERROR, tcp.WriteMultipleRegisters(10, new ushort[] { 1, 2, 0xABCD }));
            Assert.Equal(MB_ErrorCodes.NO_ERROR, tcp.WriteSingleRegisters(11, 0x1234));
            Assert.Equal(MB_ErrorCodes.NO_ERROR, tcp.ReadHoldingRegisters(10, 3, out byte[] holding));
            Assert.Equal(new byte[] { 0, 1, 0x12, 0x34, 0xAB, 0xCD }, holding);
            Assert.Equal(MB_ErrorCodes.NO_ERROR, tcp.ReadInputRegisters(7, 1, out byte[] input));
            Assert.Equal(new byte[] { 0, 7 }, input);
        }

        [Fact]
        public void Tcp_ReadsCoilsAndDiscreteInputs()
        {
            // Coils 16..31 are bits 0..15 of register 1. The first reply byte holds bits 0..7
            // (0x05) and the second holds bits 8..15 (0xA0). Inputs 48..55 are the low bits of
            // input register 3, which gives 0x03.
            Assert.Equal(MB_ErrorCodes.NO_ERROR, tcp.WriteSingleRegisters(1, 0xA005));
            Assert.Equal(MB_ErrorCodes.NO_ERROR, tcp.ReadCoilStatus(16, 16, out byte[] coils));
            Assert.Equal(new byte[] { 0x05, 0xA0 }, coils);
            Assert.Equal(MB_ErrorCodes.NO_ERROR, tcp.ReadInputStatus(3 * 16, 8, out byte[] inputs));
            Assert.Equal(new byte[] { 0x03 }, inputs);
        }

        [Fact]
        public void Tcp_ReadsMoreDiscreteInputsThanRegisterLimit()
        {
            // 200 bits fill 25 bytes. Input registers 0, 1 and 2 each contribute a low byte and
            // then a high byte: 0,0 then 1,0 then 2,0.
            Assert.Equal(MB_ErrorCodes.NO_ERROR, tcp.ReadInputStatus(0, 200, out byte[] inputs));
            Assert.Equal(25, inputs.Length);
            Assert.Equal(new byte[] { 0, 0, 1, 0, 2, 0 }, inputs[..6]);
        }

        [Fact]
        public void UserFunction_ShortReply()
        {
            // Two ids give a payload of 3 + 14 = 17 bytes. Since 1 + 17 is no more than 249, the
            // device answers in one frame.
            Assert.Equal(MB_ErrorCodes.NO_ERROR, tcp.ExecuteUserFunction(MB_SubFunctions.MB_READING_PARAMETERS, ReadParametersRequest(2), out byte[] data));
            Assert.Equal(3 + 7 * 2, data.Length);
            // Each 7-byte record is id (2 bytes), unit (1 byte) and float (4 bytes). The float of
            // id 1 therefore starts at 3 + 7 + 3 and reads big-endian.
            Assert.Equal(1f, ModbusConvert.ToSingle(data, 3 + 7 + 3));
        }

        [Fact]
        public void UserFunction_SegmentedReplyIsAssembled()
        {
            // 703 bytes: the first reply and two reads from the server buffer, then the closing sub-function
            Assert.Equal(MB_ErrorCodes.NO_ERROR, tcp.ExecuteUserFunction(MB_SubFunctions.MB_READING_PARAMETERS, ReadParametersRequest(100), out byte[] data));
            // Since 1 + 703 exceeds 249, the device keeps the payload in its server buffer. Its
            // first segment carries 0x80, the total length 703 and the first 244 payload bytes.
            Assert.Equal(3 + 7 * 100, data.Length);
            // Every float equalling its index shows that the segments were joined in order at the
            // right offsets.
            Assert.All(Enumerable.Range(0, 100), i => Assert.Equal(i, ModbusConvert.ToSingle(data, 3 + 7 * i + 3)));
        }

        [Fact]
        public void Rtu_RegistersAndUserFunctionOverSerialLine()
        {
            using var pair = new SerialPair();
            // Disposing the SerialPort closes it, which ends the device's serial loop.
            using var devicePort = device.ServeSerial(pair.DevicePort, 19200);
            // Slave address 1 matches the Device's default Address.
            var rtu = new ModbusClient(1, pair.ClientPort, 19200, Parity.None, StopBits.One);
            Assert.True(rtu.Connect());
            try
            {
                Assert.Equal(MB_ErrorCodes.NO_ERROR, rtu.WriteMultipleRegisters(100, new ushort[] { 0x0102, 0x0304 }));
                Assert.Equal(MB_ErrorCodes.NO_ERROR, rtu.ReadHoldingRegisters(100, 2, out byte[] holding));
                Assert.Equal(new byte[] { 1, 2, 3, 4 }, holding);
                // 40 ids give 283 payload bytes, which is over the one-frame limit, so the
                // segmented path also runs over RTU.
                Assert.Equal(MB_ErrorCodes.NO_ERROR, rtu.ExecuteUserFunction(MB_SubFunctions.MB_READING_PARAMETERS, ReadParametersRequest(40), out byte[] data));
                Assert.Equal(3 + 7 * 40, data.Length);

                // A device at another address stays silent
                rtu.SetDeviceAddress(2);
                // The device skips frames for other addresses without answering. The short timeout
                // keeps the expected RX_TIMEOUT quick.
                rtu.SetReadTimeout(100);
                Assert.Equal(MB_ErrorCodes.RX_TIMEOUT, rtu.ReadHoldingRegisters(100, 2, out _));
            }
            finally
            {
                // The finally block closes the client port even if an assertion fails.
                rtu.Disconnect();
            }
        }

        [Fact]
        public void ExceptionAndNegativeReplies_BecomeErrorCodes()
        {
            // Address Device.Size with count 1 fails the addr + count > Size check, so the device
            // returns exception code 2.
            var err = tcp.ReadHoldingRegisters(Device.Size, 1, out _);
            Assert.Equal(MB_ErrorCodes.MODBUS_FUNCTION_ERR_OFFSET + 2, err);
            Assert.Contains("недоступен", MB_ErrorCodesExtensions.ToString(err));

            // The device answers any sub-function other than 10, 241 and 242 with a negative
            // record 0x11.
            err = tcp.ExecuteUserFunction(MB_SubFunctions.MB_OPENING_COMMUNICATION_SESSION, null, out _);
            Assert.Equal(MB_ErrorCodes.USER_FUNCTION_ERR_OFFSET + 0x11, err);
            Assert.Contains("Неизвестный код подфункции", MB_ErrorCodesExtensions.ToString(err));
        }

        [Fact]
        public void Rtu_ReplyWithBadCrc_IsRejected()
        {
            using var pair = new SerialPair();
            using var fake = new SerialPort(pair.DevicePort, 9600);
            fake.Open();
            // The 5-second timeout lets the helper thread end through its catch if no request
            // arrives.
            fake.ReadTimeout = 5000;
            new Thread(() =>
            {
                // Answers each FC3 request for one register with the right frame but a wrong CRC
                try
                {
                    // Up to three requests are answered, so the wrong CRC holds even if the client
                    // sends the request again.
                    for (int i = 0; i < 3; i++)
                    {
                        // An FC3 RTU request is 8 bytes: address, function, start (2 bytes), count
                        // (2 bytes) and CRC (2 bytes).
                        for (int n = 0; n < 8; n++) fake.ReadByte();
                        byte[] reply = { 1, 3, 2, 0, 5, 0, 0 };
                        // Flipping bit 0 of the correct CRC guarantees a mismatch while the
                        // payload stays valid.
                        ModbusConvert.PutBytes(reply, 5, (ushort)(CRC.CRC16(reply, 0, 5) ^ 1), SwapFormat.LittleEndian);
                        fake.Write(reply, 0, reply.Length);
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();

            var rtu = new ModbusClient(1, pair.ClientPort, 9600, Parity.None, StopBits.One);
            Assert.True(rtu.Connect());
            Assert.Equal(MB_ErrorCodes.WRONG_CRC, rtu.ReadHoldingRegisters(0, 1, out _));
            rtu.Disconnect();
        }

        [Fact]
        public void Tcp_ReplyWithOtherTransactionNumber_IsRejected()
        {
            var fake = new TcpListener(IPAddress.Loopback, 0);
            fake.Start();
            new Thread(() =>
            {
                using var peer = fake.AcceptTcpClient();
                var stream = peer.GetStream();
                byte[] request = new byte[12];
                // 12 bytes are the 7-byte MBAP header plus the 5-byte FC3 PDU.
                stream.ReadExactly(request);
                // Only the low byte of the big-endian transaction id changes. A value of 0xFF
                // wraps to 0 and still differs.
                request[1]++;
                // The length field is bytes 4..5. With request[4] copied, 5 counts the unit byte
                // plus the 4-byte PDU 03 02 00 05.
                stream.Write([.. request[..5], 5, 1, 3, 2, 0, 5]);
            }) { IsBackground = true }.Start();

            var client = new ModbusClient("127.0.0.1", ((IPEndPoint)fake.LocalEndpoint).Port);
            Assert.True(client.Connect());
            Assert.Equal(MB_ErrorCodes.WRONG_TRANSACTION_NUMBER, client.ReadHoldingRegisters(0, 1, out _));
            client.Disconnect();
            fake.Stop();
        }

        [Fact]
        public void UserFunction_MatchingReplyOnLastAttempt_IsAccepted()
        {
            var fake = new TcpListener(IPAddress.Loopback, 0);
            fake.Start();
            new Thread(() =>
            {
                // Answers three times, the first two with a stale 0x41 transaction number
                using var peer = fake.AcceptTcpClient();
                var stream = peer.GetStream();
                for (int stale = 2; stale >= 0; stale--)
                {
                    // With null data the request is the 7-byte header plus
                    // [0x41][sub][transaction][0], so request[9] is the 0x41 transaction number.
                    byte[] request = new byte[11];
                    stream.ReadExactly(request);
                    // The first two replies carry that number minus 2 and minus 1, wrapping as a
                    // byte. Each loop waits for a fresh request, so NO_ERROR is reached only if
                    // the client sends a third time and accepts the matching reply.
                    stream.Write([.. request[..5], 6, 1, 0x41, request[8], (byte)(request[9] - stale), 1, 0]);
                }
            }) { IsBackground = true }.Start();

            var client = new ModbusClient("127.0.0.1", ((IPEndPoint)fake.LocalEndpoint).Port);
            Assert.True(client.Connect());
            Assert.Equal(MB_ErrorCodes.NO_ERROR, client.ExecuteUserFunction(MB_SubFunctions.MB_READING_PARAMETERS, null, out _));
            client.Disconnect();
            fake.Stop();
        }

        [Fact]
        public void ModbusConvert_ByteOrdersAndCrc()
        {
            byte[] buf = { 0x11, 0x22, 0x33, 0x44 };
            // Each assertion follows one layout of Index: ABCD, DCBA, BADC and then CDAB.
            Assert.Equal(0x11223344u, ModbusConvert.ToUInt32(buf));
            Assert.Equal(0x44332211u, ModbusConvert.ToUInt32(buf, 0, SwapFormat.LittleEndian));
            Assert.Equal(0x22114433u, ModbusConvert.ToUInt32(buf, 0, SwapFormat.BigEndianByteSwap));
            Assert.Equal(0x33441122u, ModbusConvert.ToUInt32(buf, 0, SwapFormat.LittleEndianByteSwap));
            Assert.Equal(0x2211, ModbusConvert.ToUInt16(buf, 0, SwapFormat.LittleEndian));
            byte[] put = new byte[8];
            // Here -2 is an int, so four bytes are written at 4..7 and bytes 0..3 stay zero.
            ModbusConvert.PutBytes(put, 4, -2);
            Assert.Equal(new byte[] { 0, 0, 0, 0, 0xFF, 0xFF, 0xFF, 0xFE }, put);
            // The device sends this CRC little-endian, so the complete frame ends 84 0A.
            Assert.Equal(0x0A84, CRC.CRC16(new byte[] { 1, 3, 0, 0, 0, 1 }, 0, 6));
        }
    }
}
