/*
 * Runs function 0x41, whose request is the function byte, a subfunction, a transaction number, a
 * data length and the data. ExecuteTransactionForUserFunction sends one such frame through
 * Modbus.ExecuteTransaction, resends when the reply carries another transaction number, and
 * returns the reply's record. ExecuteFunc0x41 reads the first record byte as a response code in
 * the low 7 bits plus a flag in the top bit. When the flag is set, the record is fetched in chunks
 * with MB_READING_DATA_FROM_SERVER_BUFFER and joined into one array. The server is then told with
 * MB_NOTIFYING_SERVER_WHEN_READING_FROM_BUFFER_IS_COMPLETED before the joined data is returned.
 */
using ModbusLib.Utility;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ModbusLib
{
    internal static class ModbusFunc0x41
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Texts for the response code in the low 7 bits of the first record byte. Non-zero codes
        /// are returned as USER_FUNCTION_ERR_OFFSET plus the code, and the error-code ToString
        /// extension reads this table back.
        /// </summary>
        internal static readonly Dictionary<byte, String> mb65ResponseCode = new Dictionary<byte, string>
        {
            { 0x00, "Положительный ответ (запрос выполнен успешно)." },
            { 0x01, "Длина запроса не соответствует типу запроса." },
            { 0x02, "Некорректные параметры запроса." },
            { 0x03, "Ошибка в сервере при выполнении запроса." },
            { 0x04, "Нет прав доступа к ресурсу." },
            { 0x05, "Неправильный пароль." },
            { 0x06, "Сеанс связи закрыт." },
            { 0x07, "Истекло время хранения данных ответа в буфере сервера." },
            { 0x08, "Данные ответа не помещаются в буфер сервера." },
            { 0x09, "Ошибка при открытии файла." },
            { 0x0A, "Ошибка при чтении файла." },
            { 0x0B, "Ошибка при записи файла." },
            { 0x0C, "Ошибка при записи уставок." },
            { 0x0D, "Данные запроса не помещаются в буфер сервера." },
            { 0x0E, "Недопустимый идентификатор файла." },
            { 0x0F, "Недопустимый режим открытия файла." },
            { 0x10, "Операция с файлом не соответствует режиму открытия файла." },
            { 0x11, "Неизвестный код подфункции." },
            { 0x12, "Длина поля данных запроса не соответствует длине, указанной в заголовке запроса." },
            { 0x13, "Файл конфигурации пульта повреждён." },
            { 0x14, "Неверное значение уставки X1" },
            { 0x15, "Неверное значение уставки X2" },
            { 0x16, "Неверное значение уставки X3" },
            { 0x17, "Неверное значение уставки X4" },
            { 0x18, "Неверное значение уставки X5" },
            { 0x19, "Неверное значение уставки X6" },
            { 0x1A, "Неверное значение уставки X7" },
            { 0x1B, "Неверное значение уставки X8" },
            { 0x1C, "Попытка выполнить прошивку устройства по интерфейсу, отличному от USB" },
            { 0x1D, "Попытка выполнить прошивку устройства в режиме USB" },
            { 0x1E, "Запрошены невалидные данные" },
            { 0x1F, "Пароль слишком короткий" },
            { 0x20, "Пароль слишком длинный" },
            { 0x21, "Неверное значение идентификатора системной уставки" },
            { 0x22, "Серийный номер уже записан либо, ошибка записи" },
            { 0x23, "Ошибка записи конфигурации в боковой модуль" }
        };

        private const int MaxPduFrameLenght = 253;
        private const byte MaximumSizeOfUserData65Function = 244;
        private const byte USER_FUNCTION_CODE = 0x41;
        private const byte RESPONSE_CODE_OK = 0x00;
        /// <summary>
        /// Caps the chunk size asked for in each buffer read.
        /// </summary>
        private const int MaxDataLenForReadingServerBuffer = 239;
        /// <summary>
        /// Request and reply layout: function at 0, subfunction at 1, transaction number at 2, data
        /// length at 3, data from 4.
        /// </summary>
        private const int PDU_FUNCTION_CODE_IDX = 0;
        private const int PDU_SUBFUNCTION_CODE_IDX = 1;
        private const int PDU_TRANSACTION_NUMBER_IDX = 2;
        private const int PDU_USER65_DATA_LEN_IDX = 3;
        private const int PDU_USER65_DATA_IDX = 4;

        /// <summary>
        /// Frame length is 4 + the val length, so up to 249 data bytes fit the 253-byte limit;
        /// longer input gives ILLEGAL_DATA_LENGTH and a null request. A null val sends length 0.
        /// Example: transaction 5 with val {0xAA, 0xBB} gives 0x41, the subfunction, 05, 02, AA,
        /// BB.
        /// </summary>
        internal static MB_ErrorCodes GeneratePduFrameForUserFunctionRequest(MB_SubFunctions mB_SubFunctions, byte transactionNumber, byte[] val, out byte[] request)
        {
            MB_ErrorCodes result = MB_ErrorCodes.NO_ERROR;
            request = null;

            int count = val == null ? 0 : val.Length;

            int pduFrameLenght = 4 + count;

            if (pduFrameLenght <= MaxPduFrameLenght)
            {
                request = new byte[pduFrameLenght];

                request[PDU_FUNCTION_CODE_IDX] = USER_FUNCTION_CODE;
                request[PDU_SUBFUNCTION_CODE_IDX] = (byte)mB_SubFunctions;
                request[PDU_TRANSACTION_NUMBER_IDX] = transactionNumber;
                request[PDU_USER65_DATA_LEN_IDX] = (byte)count;
                if (val != null) Buffer.BlockCopy(val, 0, request, PDU_USER65_DATA_IDX, val.Length);
            }
            else
            {
                result = MB_ErrorCodes.ILLEGAL_DATA_LENGTH;
                request = null;
            }
            return result;
        }

        /// <summary>
        /// Loops until breakLoop is set. Without the top flag, the first OK reply is final, and
        /// receiveData becomes the record without its code byte. With the flag, the full length,
        /// the bytes joined so far (userFuncRecordLen) and the growing receivedDataFromRecord carry
        /// over between rounds. Each round rebuilds val, switches the subfunction and advances the
        /// local transaction number for the next request. A transport error, a negative code or a
        /// malformed length ends the loop with that error.
        /// </summary>
        internal static MB_ErrorCodes ExecuteFunc0x41(ModbusLib.Transport.ITransport Transport, byte DeviceAddress, MB_SubFunctions mB_SubFunctions, byte transactionNumber, byte[] val, out byte[] receiveData, int Timeout_ms)
        {
            MB_ErrorCodes mB_ErrorCodes;
            bool bundlingMode = false;
            bool breakLoop = false;
            int userFuncFullRecordLen = 0;
            int userFuncRecordLen = 0;
            Byte[] receivedDataFromRecord = null;

            do
            {
                mB_ErrorCodes = ExecuteTransactionForUserFunction(Transport, DeviceAddress, mB_SubFunctions, transactionNumber, val, out receiveData, Timeout_ms);
                if (mB_ErrorCodes == MB_ErrorCodes.NO_ERROR)
                {
                    // Example: a first byte of 0x80 gives code 0 with the flag set, and 0x05 gives
                    // code 5 without it.
                    byte responseCode = (byte)(receiveData[0] & 0b_0111_1111);
                    byte ms_bit = (byte)((receiveData[0] & 0b_1000_0000) != 0 ? 1 : 0);
                    if (responseCode == RESPONSE_CODE_OK)
                    {
                        if (ms_bit == 0)
                        {
                            if (receivedDataFromRecord == null)
                            {
                                // Sized to the record minus its code byte. In buffered mode this
                                // array already exists from the first reply.
                                receivedDataFromRecord = new byte[receiveData.Length - 1];
                            }

                            if (mB_SubFunctions == MB_SubFunctions.MB_READING_DATA_FROM_SERVER_BUFFER)
                            {
                                // A chunk reply carries the code byte and four more bytes before
                                // its data, so the data length is the record length minus 5. It
                                // must not be negative or run past the announced full length.
                                int endMergeIdx = receiveData.Length - 1 - PDU_USER65_DATA_IDX;
                                int requiredLen = userFuncRecordLen + endMergeIdx;
                                if (endMergeIdx < 0 || (bundlingMode && requiredLen > userFuncFullRecordLen))
                                {
                                    Logger.Warn("{0} Некорректная длина данных при чтении буфера.", Transport.GetPortName());
                                    mB_ErrorCodes = MB_ErrorCodes.BAD_RESPONSE;
                                    breakLoop = true;
                                }
                                else
                                {
                                    if (requiredLen > receivedDataFromRecord.Length)
                                    {
                                        // Grows at least to the needed size, doubles when that is
                                        // larger, and never goes beyond the full length. Example:
                                        // full length 600 with 200 bytes from the first reply. A
                                        // 239-byte chunk needs 439 and gets min(600, max(439,
                                        // 400)) = 439. The next 161-byte chunk needs 600 and gets
                                        // min(600, max(600, 878)) = 600.
                                        int newLen = bundlingMode ? Math.Min(userFuncFullRecordLen, Math.Max(requiredLen, receivedDataFromRecord.Length * 2)) : requiredLen;
                                        Array.Resize(ref receivedDataFromRecord, newLen);
                                    }
                                    Buffer.BlockCopy(receiveData, PDU_USER65_DATA_IDX + 1, receivedDataFromRecord, userFuncRecordLen, endMergeIdx);
                                    userFuncRecordLen = requiredLen;
                                    // A zero-length chunk leaves userFuncRecordLen unchanged, so
                                    // the next request would be identical. It is treated as
                                    // BAD_RESPONSE to end the loop.
                                    if (endMergeIdx == 0)
                                    {
                                        Logger.Warn("{0} Получен пакет 0 длины при чтении буфера.", Transport.GetPortName());
                                        mB_ErrorCodes = MB_ErrorCodes.BAD_RESPONSE;
                                        breakLoop = true;
                                    }
                                }

                            }
                            else if (mB_SubFunctions == MB_SubFunctions.MB_NOTIFYING_SERVER_WHEN_READING_FROM_BUFFER_IS_COMPLETED)
                            {
                                // The completion notice is the last round, and the joined record
                                // is returned rather than the notice's own reply.
                                receiveData = receivedDataFromRecord;
                                breakLoop = true;
                            }
                            else
                            {
                                // Plain single reply: copy everything after the code byte and
                                // finish.
                                Buffer.BlockCopy(receiveData, 1, receivedDataFromRecord, userFuncRecordLen, receiveData.Length - 1);
                                receiveData = receivedDataFromRecord;
                                breakLoop = true;
                            }
                        }
                        else
                        {
                            // The first flagged reply carries the code byte, a 4-byte full length
                            // and then the first data bytes, so it needs at least 5 bytes.
                            if (receiveData.Length < PDU_USER65_DATA_IDX + 1)
                            {
                                Logger.Warn("{0} Некорректная длина записи в ответе.", Transport.GetPortName());
                                mB_ErrorCodes = MB_ErrorCodes.BAD_RESPONSE;
                                breakLoop = true;
                            }
                            else
                            {
                                // Full record length is taken from bytes 1-4; the data after byte
                                // 4 is its first part and must not exceed it.
                                userFuncFullRecordLen = ModbusLib.Utility.ModbusConvert.ToInt32(receiveData, 1, SwapFormat.BigEndian);
                                userFuncRecordLen = receiveData.Length - 1 - PDU_USER65_DATA_IDX;
                                if (userFuncFullRecordLen < userFuncRecordLen)
                                {
                                    Logger.Warn("{0} Некорректная длина записи в ответе: {1}", Transport.GetPortName(), userFuncFullRecordLen);
                                    mB_ErrorCodes = MB_ErrorCodes.BAD_RESPONSE;
                                    breakLoop = true;
                                }
                                else
                                {
                                    receivedDataFromRecord = new byte[userFuncRecordLen];
                                    Buffer.BlockCopy(receiveData, PDU_USER65_DATA_IDX + 1, receivedDataFromRecord, 0, userFuncRecordLen);
                                    bundlingMode = true;
                                }
                            }
                        }

                        // Chooses the next request: another buffer read while bytes remain,
                        // otherwise the completion notice with no data.
                        if (bundlingMode && !breakLoop)
                        {
                            if (userFuncFullRecordLen != userFuncRecordLen)
                            {
                                // Buffer-read request data: the offset already received goes in
                                // bytes 0-3 and the chunk size in byte 4.
                                val = new byte[PDU_USER65_DATA_IDX + 1];
                                // Обратный порядок байт!!!
                                ModbusConvert.PutBytes(val, 0, userFuncRecordLen);
                                // Chunk size is the remaining count capped at 239, so 400
                                // remaining asks for 239, then 161.
                                val[PDU_USER65_DATA_IDX] = (byte)((userFuncFullRecordLen - userFuncRecordLen) > MaxDataLenForReadingServerBuffer ? MaxDataLenForReadingServerBuffer : userFuncFullRecordLen - userFuncRecordLen);
                                mB_SubFunctions = MB_SubFunctions.MB_READING_DATA_FROM_SERVER_BUFFER;
                                transactionNumber++;
                            }
                            else
                            {
                                val = null;
                                mB_SubFunctions = MB_SubFunctions.MB_NOTIFYING_SERVER_WHEN_READING_FROM_BUFFER_IS_COMPLETED;
                                transactionNumber++;
                            }
                        }
                    }
                    else
                    {
                        String errDesc;
                        if (mb65ResponseCode.TryGetValue(responseCode, out errDesc))
                        {
                            Logger.Warn("{0} Получен отрицательный ответ: {1} - {2}", Transport.GetPortName(), responseCode, errDesc);
                        }
                        else
                        {
                            Logger.Warn("{0} Получен отрицательный ответ: {1} - неизвестный код ответа", Transport.GetPortName(), responseCode);
                        }

                        // Any bytes after the code byte are returned in receiveData and logged; a
                        // one-byte record is left as it is.
                        if (receiveData.Length > 1)
                        {
                            receiveData = receiveData.Skip(1).ToArray();
                            Logger.Warn("{0} Данные ответа: {1}", Transport.GetPortName(), BitConverter.ToString(receiveData));
                        }
                        // For example, code 0x05 returns USER_FUNCTION_ERR_OFFSET + 5.
                        mB_ErrorCodes = MB_ErrorCodes.USER_FUNCTION_ERR_OFFSET + responseCode;
                        breakLoop = true;
                    }
                }
                else
                {
                    breakLoop = true;
                }
            } while (!breakLoop);

            return mB_ErrorCodes;
        }

        /// <summary>
        /// Builds the frame once and sends it up to 3 times while the exchange succeeds but byte 2
        /// of the reply differs from transactionNumber. Each Modbus.ExecuteTransaction call also
        /// has its own transport retries. The returned record is the number of bytes given by byte
        /// 3, starting at byte 4. A transport error ends the loop at once with that error.
        /// </summary>
        private static MB_ErrorCodes ExecuteTransactionForUserFunction(ModbusLib.Transport.ITransport Transport, byte DeviceAddress, MB_SubFunctions mB_SubFunctions, byte transactionNumber, byte[] val, out byte[] receiveData, int Timeout_ms)
        {
            int attemptCounter = 3; //Количество попыток
            // Starts at ushort.MaxValue, which no reply byte can equal, so only a decoded reply
            // can match.
            int responseTransactionNumber = ushort.MaxValue;
            receiveData = null;
            MB_ErrorCodes mB_ErrorCodes = GeneratePduFrameForUserFunctionRequest(mB_SubFunctions, transactionNumber, val, out byte[] request);
            if (mB_ErrorCodes == MB_ErrorCodes.NO_ERROR)
            {
                do
                {
                    mB_ErrorCodes = ModbusLib.Modbus.ExecuteTransaction(Transport, DeviceAddress, request, out byte[] response, Timeout_ms);
                    if (mB_ErrorCodes == MB_ErrorCodes.NO_ERROR)
                    {
                        responseTransactionNumber = response[PDU_TRANSACTION_NUMBER_IDX];
                        var lenRecord = response[PDU_USER65_DATA_LEN_IDX];
                        receiveData = new byte[lenRecord];
                        Buffer.BlockCopy(response, PDU_USER65_DATA_IDX, receiveData, 0, lenRecord);
                    }
                    --attemptCounter;
                    if (responseTransactionNumber != transactionNumber)
                    {
                        Logger.Trace($"Номер транзакции запроса и ответа не совпадает: responseTransactionNum = {responseTransactionNumber}, transactionNumber = {transactionNumber}");
                    }
                } while (mB_ErrorCodes == MB_ErrorCodes.NO_ERROR && responseTransactionNumber != transactionNumber && (attemptCounter > 0));

                // Three mismatched replies give WRONG_TRANSACTION_NUMBER. A transport error on the
                // third attempt after two mismatches is reported the same way.
                if (attemptCounter == 0 && responseTransactionNumber != transactionNumber) mB_ErrorCodes = MB_ErrorCodes.WRONG_TRANSACTION_NUMBER;
            }

            return mB_ErrorCodes;
        }
    }
}
