namespace ModbusLib
{
    /// <summary>
    /// Error codes
    /// </summary>
    public enum MB_ErrorCodes
    {
        /// <summary>
        /// No error
        /// </summary>
        NO_ERROR = 0,
        /// <summary>
        /// Connection error
        /// </summary>
        CONNECTION_ERROR = 1,
        /// <summary>
        /// Receive error
        /// </summary>
        RX_ERR = 2,
        /// <summary>
        /// Receive timeout
        /// </summary>
        RX_TIMEOUT = 3,
        /// <summary>
        /// Response error
        /// </summary>
        BAD_RESPONSE = 4,
        /// <summary>
        /// Transmit error
        /// </summary>
        TX_ERR = 5,
        /// <summary>
        /// Transmit timeout
        /// </summary>
        TX_TIMEOUT = 6,
        /// <summary>
        /// CRC check error
        /// </summary>
        WRONG_CRC = 7,
        /// <summary>
        /// Identifier is wrong
        /// </summary>
        WRONG_IDENTIFIER = 8,
        /// <summary>
        /// Address check error
        /// </summary>
        WRONG_DEVICE_ADDRESS,
        /// <summary>
        /// Function code check error
        /// </summary>
        WRONG_FUNCTION_CODE,
        /// <summary>
        /// Data length error
        /// </summary>
        ILLEGAL_DATA_LENGTH,
        /// <summary>
        /// Connection closed by remote machine
        /// </summary>
        CONNECTION_CLOSED,
        /// <summary>
        /// Modbus exceptin returned by server
        /// </summary>
        MODBUS_EXCEPTION,
        /// <summary>
        /// Written register is not equal to sent register in requests with function code 6
        /// </summary>
        WRITTEN_REGISTER_IS_NOT_EQUAL_SENT_REGISTER,
        /// <summary>
        /// Number of written registers is not equal to sent registers in requests with function code 16
        /// </summary>
        NUMBER_OF_WRITTEN_REGISTERS_IS_NOT_EQUAL_SENT_REGISTERS,
        /// <summary>
        /// Transaction was aborted by user
        /// </summary>
        USER_ABORTED_REQUEST,
        /// <summary>
        /// Serial transport queue mutex timeout
        /// </summary>
        MUTEX_LOCK_TIMEOUT,
        /// <summary>
        /// Wrong transaction number
        /// </summary>
        WRONG_TRANSACTION_NUMBER,

        /// <summary>
        /// First error code used for extended error.
        /// Corresponding status must be read to determine error code.
        /// </summary>
        EXTENDED_ERROR = 100,

        /// <summary>
        /// First error code used for operation result error (user specific).
        /// Corresponding status must be read to determine error code.
        /// </summary>
        EXTENDED_USER_ERROR = 200,

        /// <summary>
        /// Modbus exception returned by server: this offset plus the exception code
        /// </summary>
        MODBUS_FUNCTION_ERR_OFFSET = 100,

        /// <summary>
        /// Negative response of user function 65: this offset plus the response code
        /// </summary>
        USER_FUNCTION_ERR_OFFSET = 200,
    }
}
