/*
 * RsConfig holds a six-byte interface settings record: Init unpacks it from a device reply and
 * GetBytes packs it back in the same field order, so a record read by GetRsConfig can be changed
 * and sent back with Func_0xFB. Two helpers convert between baud rate codes and numeric rates,
 * each falling back to 115200 for values it does not list. GetRsConfig sends the byte n as the
 * request and fills the record only when the exchange reports NO_ERROR.
 */
using ModbusLib;
using System;

namespace Infrastructure.MemoryMaps.Func0x41
{
    public class RsConfig
    {
        public byte n;
        public RsBaudrateCode RsBaudrate;
        public DataBits DataBits;
        public StopBits StopBits;
        public Parity Parity;
        public byte Addr;

        /// <summary>
        /// Throws ArgumentException for a null buffer or one shorter than 6 bytes; bytes beyond the
        /// sixth are ignored. Enum casts do not check their range, so an undefined byte is stored
        /// as is.
        /// </summary>
        public void Init(byte[] buf)
        {
            if (buf == null || buf.Length < 6)
            {
                throw new ArgumentException("Invalid buffer length or null buffer.");
            }

            // Заполнение полей структуры
            n = buf[0];
            RsBaudrate = (RsBaudrateCode)buf[1];
            DataBits = (DataBits)buf[2];
            StopBits = (StopBits)buf[3];
            Parity = (Parity)buf[4];
            Addr = buf[5];
        }

        /// <summary>
        /// Byte order matches Init, so Init followed by GetBytes gives back the same six bytes.
        /// </summary>
        public byte[] GetBytes()
        {
            return new byte[6] { n, (byte)RsBaudrate, (byte)DataBits, (byte)StopBits, (byte)Parity, Addr };
        }

        /// <summary>
        /// Any code not listed, including an undefined one stored by Init, yields 115200.
        /// </summary>
        public int GetIntBaudrate()
        {
            int baudrate;
            switch (RsBaudrate)
            {
                case RsBaudrateCode.Baud_2400:
                    baudrate = 2400;
                    break;
                case RsBaudrateCode.Baud_4800:
                    baudrate = 4800;
                    break;
                case RsBaudrateCode.Baud_9600:
                    baudrate = 9600;
                    break;
                case RsBaudrateCode.Baud_14400:
                    baudrate = 14400;
                    break;
                case RsBaudrateCode.Baud_19200:
                    baudrate = 19200;
                    break;
                case RsBaudrateCode.Baud_38400:
                    baudrate = 38400;
                    break;
                case RsBaudrateCode.Baud_57600:
                    baudrate = 57600;
                    break;
                case RsBaudrateCode.Baud_115200:
                    baudrate = 115200;
                    break;
                default:
                    baudrate = 115200;
                    break;
            }
            return baudrate;
        }

        /// <summary>
        /// Example: 56000 is not listed and maps to Baud_115200, so GetIntBaudrate then returns
        /// 115200 rather than the input.
        /// </summary>
        public RsBaudrateCode GetBaudrateFromInt(UInt32 value)
        {
            RsBaudrateCode baudrate;
            switch (value)
            {
                case 2400:
                    baudrate = RsBaudrateCode.Baud_2400;
                    break;
                case 4800:
                    baudrate = RsBaudrateCode.Baud_4800;
                    break;
                case 9600:
                    baudrate = RsBaudrateCode.Baud_9600;
                    break;
                case 14400:
                    baudrate = RsBaudrateCode.Baud_14400;
                    break;
                case 19200:
                    baudrate = RsBaudrateCode.Baud_19200;
                    break;
                case 38400:
                    baudrate = RsBaudrateCode.Baud_38400;
                    break;
                case 57600:
                    baudrate = RsBaudrateCode.Baud_57600;
                    break;
                case 115200:
                    baudrate = RsBaudrateCode.Baud_115200;
                    break;
                default:
                    baudrate = RsBaudrateCode.Baud_115200;
                    break;
            }
            return baudrate;
        }
    }

    internal static class Func_0xFA
    {
        internal static MB_ErrorCodes GetRsConfig(ModbusClient modbus, byte n, out RsConfig config)
        {
            // The out value is never null; after a failed exchange it keeps its default zero
            // fields.
            config = new RsConfig();
            byte[] buf = new byte[1] { n };
            MB_ErrorCodes err = modbus.ExecuteUserFunction(MB_SubFunctions.MB_READ_RS_485_INTERFACE_CONFIGURATION, buf, out byte[] bufRet);
            if (err == MB_ErrorCodes.NO_ERROR)
            {
                // A reply shorter than 6 bytes makes Init throw out of this method.
                config.Init(bufRet);
            }
            return err;
        }
    }
}
