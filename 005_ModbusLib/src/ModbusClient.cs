/*
 * Public client bound to one transport, serial or TCP, and one device address. Each read or write
 * method builds its frame through Modbus and takes the instance mutex with a 10 s limit. It then
 * runs the exchange through ExecuteTransactionAndUnlock, which releases the mutex, and decodes or
 * checks the reply. User function 0x41 calls take the same mutex and number each call with a
 * per-client counter. The port must be opened with Connect before any exchange, and the timeout
 * and poll-delay setters apply to later calls.
 */
using ModbusLib.Transport;
using ModbusLib.Utility;
using NLog;
using System.IO.Ports;
using System.Reflection.Emit;
using System.Threading;

namespace ModbusLib
{
    public class ModbusClient
    {
        ITransport Transport;
        byte DeviceAddress;
        /// <summary>
        /// Byte counter for user-function calls, changed only while the mutex is held. Being a
        /// byte, it wraps from 255 to 0 under default unchecked arithmetic.
        /// </summary>
        byte transactionNumberUserFunction = 0;

        /// <summary>
        /// Per-attempt reply timeout handed to the transport on every exchange; SetReadTimeout
        /// changes it.
        /// </summary>
        int Timeout_ms = 450;
        int lock_timeout_ms = 10000;
        /// <summary>
        /// One unnamed mutex per client that serializes exchanges across threads. It is
        /// thread-owned, so the thread that acquired it must be the one to release it.
        /// </summary>
        System.Threading.Mutex mutex = new System.Threading.Mutex();

        public ModbusClient(byte DeviceAddress, string portName, int baudRate, Parity parity, StopBits stopBits)
        {
            this.DeviceAddress = DeviceAddress;
            Transport = TransportFactory.GetSerialTransport(portName, baudRate, parity, stopBits);
        }

        /// <summary>
        /// TCP client: the device address starts at 1 and can be changed with SetDeviceAddress.
        /// </summary>
        public ModbusClient(string ipAddress, int port = 502)
        {
            DeviceAddress = 1;
            Transport = TransportFactory.GetTcpTransport(ipAddress, port);
        }

        public void SetDeviceAddress(byte DeviceAddress)
        {
            this.DeviceAddress = DeviceAddress;
        }

        public bool Connect()
        {
            return Transport.OpenPort();
        }

        public bool IsOpenPort()
        { return Transport.IsOpenPort(); }

        public void Disconnect()
        {
            Transport.ClosePort();
        }

        public void SetReadTimeout(int timeout)
        {
            Timeout_ms = timeout;
        }

        public void SetDelayBetweenPolls(int delayBetweenPolls_ms)
        {
            Transport.SetDelayBetweenPolls(delayBetweenPolls_ms);
        }

        public MB_ErrorCodes GeneralRequest()
        {
            return MB_ErrorCodes.NO_ERROR;
        }

        /// <summary>
        /// Returns true when the mutex is taken within 10 s. A System.Threading.Mutex is re-entrant
        /// for its owner, so a caller that already holds Lock can still call the read and write
        /// methods on the same thread. Each Lock then needs its own Unlock.
        /// </summary>
        public bool Lock()
        {
            return mutex.WaitOne(lock_timeout_ms);
        }
        /// <summary>
        /// Releases one acquisition. Calling it from a thread that does not own the mutex throws
        /// ApplicationException.
        /// </summary>
        public void Unlock()
        {
            mutex.ReleaseMutex();
        }

        // Runs one transaction while the caller holds the lock, and releases the lock even when the
        // transaction throws.
        private MB_ErrorCodes ExecuteTransactionAndUnlock(byte[] request, out byte[] response)
        {
            try
            {
                // DeviceAddress and Timeout_ms are read here, at send time, so the setters take
                // effect on the next exchange.
                return ModbusLib.Modbus.ExecuteTransaction(Transport, DeviceAddress, request, out response, Timeout_ms);
            }
            finally
            {
                Unlock();
            }
        }

        /// <summary>
        /// The frame is built before locking, so a frame error returns without touching the mutex,
        /// and a lock failure returns MUTEX_LOCK_TIMEOUT. On success, receiveData holds the reply's
        /// data bytes, with coil states packed into bytes; on any error it stays null.
        /// </summary>
        public MB_ErrorCodes ReadCoilStatus(ushort registerAddress, ushort lenght, out byte[] receiveData)
        {
            receiveData = null;
            MB_ErrorCodes mB_ErrorCodes = ModbusLib.Modbus.GeneratePduFrameForReadRequest(MB_Functions.MB_READ_COILS, registerAddress, lenght, out byte[] request);
            byte[] response;

            if (mB_ErrorCodes == MB_ErrorCodes.NO_ERROR)
            {
                if (Lock())
                {
                    mB_ErrorCodes = ExecuteTransactionAndUnlock(request, out response);
                    if (mB_ErrorCodes == MB_ErrorCodes.NO_ERROR)
                    {
                        receiveData = ModbusLib.Modbus.ExtractDataFromResponse(response);
                    }
                }
                else
                {
                    mB_ErrorCodes = MB_ErrorCodes.MUTEX_LOCK_TIMEOUT;
                }
            }
            return mB_ErrorCodes;
        }

        /// <summary>
        /// Same flow as ReadCoilStatus, for discrete inputs; receiveData is null on any error.
        /// </summary>
        public MB_ErrorCodes ReadInputStatus(ushort registerAddress, ushort lenght, out byte[] receiveData)
        {
            receiveData = null;
            MB_ErrorCodes mB_ErrorCodes = ModbusLib.Modbus.GeneratePduFrameForReadRequest(MB_Functions.MB_READ_DISCRETE_INPUTS, registerAddress, lenght, out byte[] request);
            byte[] response;

            if (mB_ErrorCodes == MB_ErrorCodes.NO_ERROR)
            {
                if (Lock())
                {
                    mB_ErrorCodes = ExecuteTransactionAndUnlock(request, out response);
                    if (mB_ErrorCodes == MB_ErrorCodes.NO_ERROR)
                    {
                        receiveData = ModbusLib.Modbus.ExtractDataFromResponse(response);
                    }
                }
                else
                {
                    mB_ErrorCodes = MB_ErrorCodes.MUTEX_LOCK_TIMEOUT;
                }
            }
            return mB_ErrorCodes;
        }

        /// <summary>
        /// Same flow for holding registers. receiveData holds two big-endian bytes per register, so
        /// count 2 gives 4 bytes, and any conversion is left to the caller.
        /// </summary>
        public MB_ErrorCodes ReadHoldingRegisters(ushort registerAddress, ushort lenght, out byte[] receiveData)
        {

            receiveData = null;
            MB_ErrorCodes mB_ErrorCodes = ModbusLib.Modbus.GeneratePduFrameForReadRequest(MB_Functions.MB_READ_HOLDING_REGISTERS, registerAddress, lenght, out byte[] request);
            byte[] response;

            if (mB_ErrorCodes == MB_ErrorCodes.NO_ERROR)
            {
                if (Lock())
                {
                    mB_ErrorCodes = ExecuteTransactionAndUnlock(request, out response);
                    if (mB_ErrorCodes == MB_ErrorCodes.NO_ERROR)
                    {
                        receiveData = ModbusLib.Modbus.ExtractDataFromResponse(response);
                    }
                }
                else
                {
                    mB_ErrorCodes = MB_ErrorCodes.MUTEX_LOCK_TIMEOUT;
                }
            }
            return mB_ErrorCodes;
        }

        /// <summary>
        /// Same flow for input registers, with up to 125 registers per call.
        /// </summary>
        public MB_ErrorCodes ReadInputRegisters(ushort registerAddress, ushort lenght, out byte[] receiveData)
        {
            receiveData = null;
            MB_ErrorCodes mB_ErrorCodes = ModbusLib.Modbus.GeneratePduFrameForReadRequest(MB_Functions.MB_READ_INPUT_REGISTERS, registerAddress, lenght, out byte[] request);
            byte[] response;

            if (mB_ErrorCodes == MB_ErrorCodes.NO_ERROR)
            {
                if (Lock())
                {
                    mB_ErrorCodes = ExecuteTransactionAndUnlock(request, out response);
                    if (mB_ErrorCodes == MB_ErrorCodes.NO_ERROR)
                    {
                        receiveData = ModbusLib.Modbus.ExtractDataFromResponse(response);
                    }
                }
                else
                {
                    mB_ErrorCodes = MB_ErrorCodes.MUTEX_LOCK_TIMEOUT;
                }
            }
            return mB_ErrorCodes;
        }

        /// <summary>
        /// The reply to a single-register write echoes the address and value. The value at reply
        /// bytes 3-4, decoded by ModbusConvert with the swap format shown, must equal
        /// registerValue; otherwise WRITTEN_REGISTER_IS_NOT_EQUAL_SENT_REGISTER is returned.
        /// </summary>
        public MB_ErrorCodes WriteSingleRegisters(ushort registerAddress, ushort registerValue)
        {
            MB_ErrorCodes mB_ErrorCodes = ModbusLib.Modbus.GeneratePduFrameForWriteRequest(MB_Functions.MB_WRITE_SINGLE_REGISTER, registerAddress, new ushort[] { registerValue }, out byte[] request);
            byte[] response;

            if (mB_ErrorCodes == MB_ErrorCodes.NO_ERROR)
            {
                if (Lock())
                {
                    mB_ErrorCodes = ExecuteTransactionAndUnlock(request, out response);
                    if (mB_ErrorCodes == MB_ErrorCodes.NO_ERROR)
                    {
                        if (registerValue != ModbusConvert.ToUInt16(response, 3, SwapFormat.LittleEndianByteSwap))
                            mB_ErrorCodes = MB_ErrorCodes.WRITTEN_REGISTER_IS_NOT_EQUAL_SENT_REGISTER;
                    }
                }
                else
                {
                    mB_ErrorCodes = MB_ErrorCodes.MUTEX_LOCK_TIMEOUT;
                }
            }
            return mB_ErrorCodes;
        }

        /// <summary>
        /// The reply echoes the start address and the quantity written, and the quantity at bytes
        /// 3-4 must match the array length. A null array is caught by the frame builder as
        /// ILLEGAL_DATA_LENGTH, so registerValue.Length is only reached with a non-null array.
        /// </summary>
        public MB_ErrorCodes WriteMultipleRegisters(ushort firstRegisterAddress, ushort[] registerValue)
        {
            MB_ErrorCodes MB_Error = ModbusLib.Modbus.GeneratePduFrameForWriteRequest(MB_Functions.MB_WRITE_MULTIPLE_REGISTERS, firstRegisterAddress, registerValue, out byte[] request);
            byte[] response;
            if (MB_Error == MB_ErrorCodes.NO_ERROR)
            {
                if (Lock())
                {
                    MB_Error = ExecuteTransactionAndUnlock(request, out response);
                    if (MB_Error == MB_ErrorCodes.NO_ERROR)
                    {
                        if (registerValue.Length != ModbusConvert.ToUInt16(response, 3, SwapFormat.LittleEndianByteSwap))
                            MB_Error = MB_ErrorCodes.NUMBER_OF_WRITTEN_REGISTERS_IS_NOT_EQUAL_SENT_REGISTERS;
                    }
                }
                else
                {
                    MB_Error = MB_ErrorCodes.MUTEX_LOCK_TIMEOUT;
                }
            }
            return MB_Error;
        }

        public MB_ErrorCodes ExecuteUserFunction(MB_SubFunctions mB_SubFunctions, byte[] val, out byte[] receiveData)
        {
            receiveData = null;
            // Starts as MUTEX_LOCK_TIMEOUT, which is what is returned if the lock is not taken.
            MB_ErrorCodes MB_Error = MB_ErrorCodes.MUTEX_LOCK_TIMEOUT;
            if (Lock())
            {
                // Advanced before the call so each call starts with a new number. ExecuteFunc0x41
                // receives a copy, and its increments for follow-up requests are not written back
                // here.
                transactionNumberUserFunction++;
                try
                {
                    MB_Error = ModbusFunc0x41.ExecuteFunc0x41(Transport, DeviceAddress, mB_SubFunctions, transactionNumberUserFunction, val, out receiveData, Timeout_ms);
                }
                finally
                {
                    Unlock();
                }
            }

            return MB_Error;
        }
    }
}
