/*
 * Groups several small device service requests: resetting RS-485/Ethernet settings, writing the
 * serial number and manufacture time, reading and controlling an RS-485 port's log files, and
 * setting the device clock. Each request builds a fixed big-endian payload and calls
 * ExecuteUserFunction; only the log-file reads decode their replies. LogFileInfo is the 33-byte
 * record those reads produce, and the count from Func_0x78 can bound the index and count passed to
 * Func_0x79.
 */
using ModbusLib;
using ModbusLib.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static ELRITOR.Model.HibiscusModels.DeviceModel;
using ELRITOR.Model;
using ELRITOR.Infrastructure.MemoryMaps.Func0x41.UserTypes;
using System.Windows;
using System.Data.SqlTypes;

namespace ELRITOR.Infrastructure.MemoryMaps.Func0x41.UserTypes
{
    internal class Func_0x76
    {

        public static MB_ErrorCodes ResetConnectionSettings(ModbusClient modbus,byte type)
        {
            byte[] bytesSend = new byte[1];
            // The single byte is passed through as given; the device defines its values.
            bytesSend[0] = type;
            return modbus.ExecuteUserFunction(MB_SubFunctions.RESET_RS485_ETH_TO_DEFAULT, bytesSend, out byte[] data);
        }
    }

    internal class Func_0x77
    {
        /// <summary>
        /// Builds a 12-byte payload: version at 0, device type at 1, serial at 2–5, year at 6–7,
        /// then month, day, hour and minute at 8–11, all taken from local time via DateTime.Now.
        /// </summary>
        public static MB_ErrorCodes WriteSerialNumAndDate(ModbusClient modbus, uint serialNum, byte versionStruct, byte typeDevice)
        {
            byte[] bytesSend = new byte[2];
            bytesSend[0] = versionStruct;
            bytesSend[1] = typeDevice;
            bytesSend = bytesSend.Concat(BitConverter.GetBytes(serialNum).Reverse()).ToArray();

            System.DateTime dateTime = System.DateTime.Now;

            bytesSend = bytesSend.Concat(BitConverter.GetBytes((UInt16)dateTime.Year).Reverse()).ToArray();
            // Four zero bytes extend the array to 12, so the indexed writes below have slots to
            // fill.
            bytesSend = bytesSend.Concat(Enumerable.Repeat((byte)0, 4)).ToArray();

            bytesSend[8] = (byte)dateTime.Month;
            bytesSend[9] = (byte)dateTime.Day;
            bytesSend[10] = (byte)dateTime.Hour;
            bytesSend[11] = (byte)dateTime.Minute;
            


            return modbus.ExecuteUserFunction(MB_SubFunctions.WRITE_SERIALNUM_DATEMANUFACTURE, bytesSend, out byte[] data);
        }
    }

    /// <summary>
    /// One log-file record: Timestamp and SizeOfLog are big-endian UInt32 values, and NameOfFile
    /// comes from a 25-byte field, 33 bytes in all.
    /// </summary>
    public class LogFileInfo : DeviceConfiguration.Utils.Notifier
    {
        public UInt32 Timestamp { get; set; }
        public UInt32 SizeOfLog { get; set; }

        public string NameOfFile { get; set; }

        public string DateTime

        {
            get
            {
                // Timestamp counts seconds from the Unix epoch in UTC. It is shown as UTC with a
                // leading space and two spaces between date and time; Timestamp 90 gives 00:01:30
                // on the epoch day.
                double milliseconds = Timestamp * 1000.0;
                DateTime offset = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                return offset.AddMilliseconds(milliseconds).ToString(" dd.MM.yyyy  HH:mm:ss");
                
            }

        }

        public void FromByteArray(byte[] bytes,int offset)
        {
           
            Timestamp = ModbusConvert.ToUInt32(bytes, offset, SwapFormat.BigEndian);
            offset += 4;
            SizeOfLog = ModbusConvert.ToUInt32(bytes, offset, SwapFormat.BigEndian);
            offset += 4;

            // The 25 name bytes are decoded as UTF-8 and cut at the first NUL; with no NUL, all 25
            // bytes are kept.
            NameOfFile = Encoding.UTF8.GetString(bytes, offset, 25).Split(new char[1]
            {
            '\0'
            })[0];
        }

    }


    internal class Func_0x78
    {

        public static MB_ErrorCodes ReadCountLogFileOnRS(ModbusClient modbus, byte numPort, out UInt16 countLogFiles)
        {
            countLogFiles = 0;
            byte[] bytesSend = new byte[] { numPort};
            MB_ErrorCodes errorCodes = modbus.ExecuteUserFunction(MB_SubFunctions.READ_COUNT_LOGFILES_FROM_RS485, bytesSend, out byte[] data);
            if (errorCodes == MB_ErrorCodes.NO_ERROR)
            {
                // The count is read little-endian, unlike the big-endian fields elsewhere in these
                // requests; on an error it stays 0.
                countLogFiles = ModbusConvert.ToUInt16(data, 0, SwapFormat.LittleEndian);
            }
            
          
            return errorCodes;
        }
    }

    internal class Func_0x79
    {
        public static MB_ErrorCodes ReadInfoAboutLogFilesOnRS(ModbusClient modbus, byte numPort, UInt16 logIndex, UInt16 countLogFiles, out List<LogFileInfo> logFileInfoList)
        {
            logFileInfoList = new List<LogFileInfo>();

            // The request is five bytes: the port, then the start index and count as big-endian
            // UInt16.
            byte[] bytesSend = new byte[] { numPort};
            bytesSend = bytesSend.Concat(BitConverter.GetBytes(logIndex).Reverse()).ToArray();
            bytesSend = bytesSend.Concat(BitConverter.GetBytes(countLogFiles).Reverse()).ToArray();
            MB_ErrorCodes errorCodes = modbus.ExecuteUserFunction(MB_SubFunctions.READ_INFO_LOGFILES_FROM_RS485, bytesSend, out byte[] data);
            if (errorCodes == MB_ErrorCodes.NO_ERROR)
            {
                // Records are parsed only when the reply is exactly 33 bytes per requested file,
                // for example 99 bytes for three. Any other length returns an empty list with
                // NO_ERROR.
                if (data.Length == countLogFiles * 33)
                {
                    int offset = 0;
                    for (int i = 0; i < countLogFiles; i++)
                    {
                        LogFileInfo logFileInfoTemp = new LogFileInfo();

                        logFileInfoTemp.FromByteArray(data, offset);
                        offset += 33;

                        logFileInfoList.Add(logFileInfoTemp);
                    }
                }
                
            }
           
           

            return errorCodes;
        }
    }

    internal class Func_0x7A
    {
        /// <summary>
        /// All three log commands share one sub-function. Each starts with a big-endian UInt16
        /// command word, 0x1111 here, followed by the port byte, three bytes in all.
        /// </summary>
        public static MB_ErrorCodes SendCommandToClearLogs(ModbusClient modbus, byte numPort)
        {
            byte[] bytesSend = new byte[0];
           
            bytesSend = bytesSend.Concat(BitConverter.GetBytes((UInt16)0x1111).Reverse()).ToArray();

            bytesSend = bytesSend.Concat(new byte[] { numPort }).ToArray();

            MB_ErrorCodes errorCodes = modbus.ExecuteUserFunction(MB_SubFunctions.SEND_COMMAND_TO_CONROL_RS_LOGS, bytesSend, out byte[] data);

            return errorCodes;
        }

        public static MB_ErrorCodes SendCommandToLogsON(ModbusClient modbus, byte numPort,UInt16 timeRunLogs)
        {
            byte[] bytesSend = new byte[0];

            // Command word 0x2222, then the port, then timeRunLogs as a big-endian UInt16, five
            // bytes in all.
            bytesSend = bytesSend.Concat(BitConverter.GetBytes((UInt16)0x2222).Reverse()).ToArray();

            bytesSend = bytesSend.Concat(new byte[] { numPort }).ToArray();

            bytesSend = bytesSend.Concat(BitConverter.GetBytes(timeRunLogs).Reverse()).ToArray();

            MB_ErrorCodes errorCodes = modbus.ExecuteUserFunction(MB_SubFunctions.SEND_COMMAND_TO_CONROL_RS_LOGS, bytesSend, out byte[] data);

            return errorCodes;
        }


        public static MB_ErrorCodes SendCommandToLogsOFF(ModbusClient modbus, byte numPort)
        {
            byte[] bytesSend = new byte[0];

            // Command word 0x3333 with only the port byte, three bytes in all.
            bytesSend = bytesSend.Concat(BitConverter.GetBytes((UInt16)0x3333).Reverse()).ToArray();

            bytesSend = bytesSend.Concat(new byte[] { numPort }).ToArray();

            MB_ErrorCodes errorCodes = modbus.ExecuteUserFunction(MB_SubFunctions.SEND_COMMAND_TO_CONROL_RS_LOGS, bytesSend, out byte[] data);

            return errorCodes;
        }

    }

    public static class Func_0x7B
    {
        /// <summary>
        /// The payload is 16 bytes: four zero bytes from the int literal 0, idSource as four
        /// big-endian bytes, then timeMilliseconds as eight big-endian bytes.
        /// </summary>
        internal static MB_ErrorCodes SetDateTimeELRITOR(ModbusClient modbus, uint idSource, UInt64 timeMilliseconds)
        {
            byte[] bytesSend = new byte[0];
            bytesSend = bytesSend.Concat(BitConverter.GetBytes(0).Reverse()).ToArray();
            bytesSend = bytesSend.Concat(BitConverter.GetBytes(idSource).Reverse()).ToArray();
            bytesSend = bytesSend.Concat(BitConverter.GetBytes(timeMilliseconds).Reverse()).ToArray();

            MB_ErrorCodes errorCodes = modbus.ExecuteUserFunction(MB_SubFunctions.EXTENSION_SET_DATETIME, bytesSend, out byte[] data);

            return errorCodes;
        }

    }
}
