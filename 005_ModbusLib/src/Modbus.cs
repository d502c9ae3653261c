/*
 * Builds Modbus request PDUs for the read and write functions, sends them through an ITransport
 * with retries, checks the reply's function byte and pulls the data out of read replies. A caller
 * gets a frame from a GeneratePduFrame method and passes it to ExecuteTransaction. Only on
 * NO_ERROR does it hand the reply to ExtractDataFromResponse. 16-bit fields go out high byte first
 * through PutUInt16. Apart from the logger, the only shared state is the read-only exception
 * table.
 */
using ModbusLib.Transport;
using ModbusLib.Utility;
using NLog;
using System;
using System.Collections.Generic;
using System.Threading;

namespace ModbusLib
{
    internal static class Modbus
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Per-request limits from the Modbus specification: 123 registers per multiple-register
        /// write and 125 per register read.
        /// </summary>
        private const int NumberOfRegistersCanBeWrittenAtOnce = 123;
        private const int NumberOfRegistersCanBeReadAtOnce = 125;

        /// <summary>
        /// Exception texts keyed by the code in byte 1 of an exception reply. CheckFunctionCode
        /// logs them, and the error-code ToString extension appends them.
        /// </summary>
        internal static readonly Dictionary<byte, String> mbErrCode = new Dictionary<byte, string>
        {
            { 0x01, "Принятый код функции не может быть обработан." },
            { 0x02, "Адрес данных, указанный в запросе, недоступен." },
            { 0x03, "Значение, содержащееся в поле данных запроса, является недопустимой величиной."},
            { 0x04, "Невосстанавливаемая ошибка имела место, пока ведомое устройство пыталось выполнить затребованное действие."},
            { 0x05, "Ведомое устройство приняло запрос и обрабатывает его, но это требует много времени. Этот ответ предохраняет ведущее устройство от генерации ошибки тайм-аута."},
            { 0x06, "Ведомое устройство занято обработкой команды. Ведущее устройство должно повторить сообщение позже, когда ведомое освободится."},
            { 0x07, "Ведомое устройство не может выполнить программную функцию, заданную в запросе. Этот код возвращается для неуспешного программного запроса, использующего функции с номерами 13 или 14. Ведущее устройство должно запросить диагностическую информацию или информацию об ошибках от ведомого."},
            { 0x08, "Ведомое устройство при чтении расширенной памяти обнаружило ошибку паритета. Ведущее устройство может повторить запрос, но обычно в таких случаях требуется ремонт."},
            { 0x0A, "Шлюз неправильно настроен или перегружен запросами."},
            { 0x0B, "Slave устройства нет в сети или от него нет ответа."}
        };

        private const int MaxPduFrameLenght = 253;
        /// <summary>
        /// Request layout: the function is at 0, the start address at 1-2, the quantity or single
        /// value at 3-4, the byte count at 5, and register data from 6. In a reply, byte 1 holds
        /// the exception code or byte count and data starts at 2.
        /// </summary>
        private const int PDU_FUNC_CODE_IDX = 0;
        private const int PDU_ERROR_CODE_IDX = 1;
        private const int PDU_RESPNS_LEN_IDX = 1;
        private const int PDU_RESPNS_DATA_IDX = 2;
        private const int PDU_REQST_REGISTER_ADDR_IDX = 1;
        private const int PDU_REQST_SINGLE_DATA_IDX = 3;
        private const int PDU_REQST_DATA_CNT_IDX = 3;
        private const int PDU_REQST_DATA_LEN_IDX = 5;
        private const int PDU_REQST_DATA_IDX = 6;

        /// <summary>
        /// Always builds a 5-byte frame: function, start address, quantity. Coils and discrete
        /// inputs allow up to 2000 items and registers up to 125; a count of 0 passes. Example:
        /// holding registers at 0x0010 with count 2 give the function byte, then 00 10 00 02.
        /// </summary>
        internal static MB_ErrorCodes GeneratePduFrameForReadRequest(MB_Functions mB_Functions, ushort registerAddr, ushort count, out byte[] request)
        {
            MB_ErrorCodes result = MB_ErrorCodes.NO_ERROR;
            int pduFrameLenght = 5;
            request = new byte[pduFrameLenght];

            // Length is checked first, so an unsupported function with an oversized count reports
            // ILLEGAL_DATA_LENGTH.
            if (count <= ((mB_Functions == MB_Functions.MB_READ_COILS || mB_Functions == MB_Functions.MB_READ_DISCRETE_INPUTS) ? 2000 : NumberOfRegistersCanBeReadAtOnce))
            {
                switch (mB_Functions)
                {
                    case MB_Functions.MB_READ_COILS:
                    case MB_Functions.MB_READ_DISCRETE_INPUTS:
                    case MB_Functions.MB_READ_HOLDING_REGISTERS:
                    case MB_Functions.MB_READ_INPUT_REGISTERS:
                        request[PDU_FUNC_CODE_IDX] = (byte)mB_Functions;

                        PutUInt16(request, PDU_REQST_REGISTER_ADDR_IDX, registerAddr);
                        PutUInt16(request, PDU_REQST_DATA_CNT_IDX, count);

                        break;
                    default:
                        result = MB_ErrorCodes.WRONG_FUNCTION_CODE;
                        break;
                }
            }
            else
            {
                result = MB_ErrorCodes.ILLEGAL_DATA_LENGTH;
            }
            return result;
        }

        /// <summary>
        /// Single coil and single register frames are 5 bytes, with val[0] as the value. A
        /// multiple-register frame is 6 + 2n bytes; for example, two values give 10 bytes with
        /// count 2 and byte count 4. A null val or more than 123 values leaves request null.
        /// </summary>
        internal static MB_ErrorCodes GeneratePduFrameForWriteRequest(MB_Functions mB_Functions, ushort registerAddr, ushort[] val, out byte[] request)
        {
            MB_ErrorCodes result = MB_ErrorCodes.NO_ERROR;
            request = null;

            // Null-safe, so it runs before val is checked. 123 registers give 6 + 246 = 252 bytes,
            // within 253.
            int pduFrameLenght = (mB_Functions == MB_Functions.MB_WRITE_MULTIPLE_REGISTERS) ? 6 + (val?.Length ?? 0) * 2 : 5;

            if (pduFrameLenght <= MaxPduFrameLenght && val != null && val.Length <= NumberOfRegistersCanBeWrittenAtOnce)
            {
                request = new byte[pduFrameLenght];

                request[PDU_FUNC_CODE_IDX] = (byte)mB_Functions;

                PutUInt16(request, PDU_REQST_REGISTER_ADDR_IDX, registerAddr);

                switch (mB_Functions)
                {
                    case MB_Functions.MB_WRITE_SINGLE_COIL:
                    case MB_Functions.MB_WRITE_SINGLE_REGISTER:
                        PutUInt16(request, PDU_REQST_SINGLE_DATA_IDX, val[0]);
                        break;
                    case MB_Functions.MB_WRITE_MULTIPLE_REGISTERS:
                        PutUInt16(request, PDU_REQST_DATA_CNT_IDX, (ushort)val.Length);
                        request[PDU_REQST_DATA_LEN_IDX] = (byte)(val.Length * 2);
                        // Обратный порядок байт!
                        for (int i = 0; i < val.Length; i++)
                        {
                            PutUInt16(request, PDU_REQST_DATA_IDX + 2 * i, val[i]);
                        }
                        break;
                    default:
                        result = MB_ErrorCodes.WRONG_FUNCTION_CODE;
                        break;
                }
            }
            else
            {
                result = MB_ErrorCodes.ILLEGAL_DATA_LENGTH;
            }

            return result;
        }


        /// <summary>
        /// Writes Value big-endian, so 0x1234 becomes 0x12, 0x34. Buf must have room at ByteOffs +
        /// 1.
        /// </summary>
        private static void PutUInt16(byte[] Buf, int ByteOffs, ushort Value)
        {
            Buf[ByteOffs] = (byte)(Value >> 8);
            Buf[ByteOffs + 1] = (byte)(Value & 0xFF);
        }

        /// <summary>
        /// Wraps one PDU exchange in two nested retry loops. The inner loop makes up to 3 attempts
        /// while the transport reports RX_TIMEOUT, WRONG_CRC, RX_ERR or MUTEX_LOCK_TIMEOUT; any
        /// other error ends it at once. A clean exchange is then checked for an exception or a
        /// wrong function byte. If the device answers with exception 6 (busy), the outer loop waits
        /// 2 s and starts over, up to 8 rounds. The worst case is therefore 24 sends and 16 s of
        /// sleeping.
        /// </summary>
        internal static MB_ErrorCodes ExecuteTransaction(ITransport Transport, byte DeviceAddress, byte[] request, out byte[] response, int Timeout_ms)
        {
            MB_ErrorCodes checkErr;
            int attemptCounterAgain = 8; //Количество попыток только для ошибки "ведомое устройство занято" (MODBUS_FUNCTION_ERR_OFFSET + 6)
            do
            {
                int attemptCounter = 3; //Количество попыток
                do
                {
                    checkErr = Transport.ExecutePduTransaction(DeviceAddress, request, out response, Timeout_ms);

                    if (checkErr != MB_ErrorCodes.NO_ERROR) Logger.Warn($"{Transport.GetPortName()} {checkErr}");
                } while (--attemptCounter > 0 && (checkErr == MB_ErrorCodes.RX_TIMEOUT || checkErr == MB_ErrorCodes.WRONG_CRC || checkErr == MB_ErrorCodes.RX_ERR || checkErr == MB_ErrorCodes.MUTEX_LOCK_TIMEOUT));
                if (checkErr == MB_ErrorCodes.NO_ERROR) checkErr = CheckFunctionCode(Transport, response, (MB_Functions)request[PDU_FUNC_CODE_IDX]);
                // Exception 6 is the busy entry of mbErrCode. The sleep also runs on the last
                // round, before the loop gives up.
                if (checkErr == MB_ErrorCodes.MODBUS_FUNCTION_ERR_OFFSET + 6) System.Threading.Thread.Sleep(2000);
            } while (--attemptCounterAgain > 0 && checkErr == MB_ErrorCodes.MODBUS_FUNCTION_ERR_OFFSET + 6);

            return checkErr;
        }



        /// <summary>
        /// A set 0x80 bit in the reply's function byte marks an exception reply. The result then
        /// becomes MODBUS_FUNCTION_ERR_OFFSET plus the code in byte 1; for example, 0x83 0x02 gives
        /// offset + 2, logged with its table text (none for an unknown code). Otherwise the
        /// function byte must equal the requested one, or WRONG_FUNCTION_CODE is returned.
        /// </summary>
        private static MB_ErrorCodes CheckFunctionCode(ITransport Transport, byte[] buf, MB_Functions mB_Function)
        {
            MB_ErrorCodes checkErr = MB_ErrorCodes.NO_ERROR;

            byte ModFunc = buf[PDU_FUNC_CODE_IDX];
            if ((ModFunc & 0x80) != 0)
            {
                byte exceptionCode = buf[PDU_ERROR_CODE_IDX];
                checkErr = MB_ErrorCodes.MODBUS_FUNCTION_ERR_OFFSET + exceptionCode;
                String errDesc;
                mbErrCode.TryGetValue(exceptionCode, out errDesc);
                Logger.Warn(String.Format("{0} устройство вернуло ошибку: {1} {2}", Transport.GetPortName(), exceptionCode, errDesc));
            }
            else
            {
                if (ModFunc != (byte)mB_Function)
                {
                    checkErr = MB_ErrorCodes.WRONG_FUNCTION_CODE;
                    Logger.Warn(String.Format("{0} ожидался функциональный код: {1}. вернулся: {2}", Transport.GetPortName(), mB_Function, ModFunc));
                }
                else
                {
                    checkErr = MB_ErrorCodes.NO_ERROR;
                }
            }
            return checkErr;
        }

        /// <summary>
        /// For the four read functions, byte 1 is the data byte count, and that many bytes are
        /// copied from byte 2; a reply with count 4 followed by 00 0A 00 0B yields those four
        /// bytes. Write replies and any other function give an empty array. Array.Copy throws if
        /// the count exceeds the bytes received.
        /// </summary>
        internal static byte[] ExtractDataFromResponse(byte[] responsePdu)
        {
            MB_Functions receivedFunctionCode = (MB_Functions)responsePdu[PDU_FUNC_CODE_IDX];

            int len = 0;
            switch (receivedFunctionCode)
            {
                case MB_Functions.MB_READ_COILS:
                case MB_Functions.MB_READ_DISCRETE_INPUTS:
                case MB_Functions.MB_READ_HOLDING_REGISTERS:
                case MB_Functions.MB_READ_INPUT_REGISTERS:
                    len = responsePdu[PDU_RESPNS_LEN_IDX];
                    break;
                case MB_Functions.MB_WRITE_SINGLE_COIL:
                case MB_Functions.MB_WRITE_SINGLE_REGISTER:
                case MB_Functions.MB_WRITE_MULTIPLE_REGISTERS:
                default:
                    break;
            }

            Byte[] Buf = new byte[len];
            Array.Copy(responsePdu, PDU_RESPNS_DATA_IDX, Buf, 0, len);

            return Buf;
        }
    }
}
