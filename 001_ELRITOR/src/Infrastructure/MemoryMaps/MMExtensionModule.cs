/*
 * Drives an extension module over Modbus by turning named operations into holding-register reads
 * and writes on the ModbusClient given to the constructor, which is also handed to the base class.
 * User, journal, version, analog-value and backup requests go to a UserFunc built on that same
 * client. Multi-byte values are decoded big-endian, bit fields are split with masks, and each
 * 32-bit float spans two registers. Many actions are a single write of a command code to register
 * 0x0001, and ExitFKIKWithSave is just two such writes in a fixed order. Most reads return an
 * MB_ErrorCodes and fill out parameters or caller-supplied objects, while GetDO, GetDI, GetAO and
 * GetAI return null on failure. Journal downloads first ask for the record count and then fetch
 * the records in bounded chunks.
 */
using ELRITOR.Infrastructure.MemoryMaps.Func0x41;
using ELRITOR.Model;
using Infrastructure.MemoryMaps.Func0x41;
using ModbusLib;
using ModbusLib.Utility;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;


namespace ELRITOR.Infrastructure.MemoryMaps
{
    /// <summary>
    /// Each public method is one exchange with the device or a short fixed sequence of them. Beyond
    /// the client and the UserFunc built in the constructor, the class keeps no state of its own
    /// between calls.
    /// </summary>
    public class MMExtensionModule : MMBaseDevice
    {
        public const ushort DeviceId = 0X8201;
        /// <summary>
        /// Built on the constructor's ModbusClient, so its calls and the direct register calls in
        /// this class go through the same client instance.
        /// </summary>
        public UserFunc Func0x41;
        /// <summary>
        /// GetDI reads ten input bits from the low bits of register 0x0130. The register is 16 bits
        /// wide, so any bit past 15 would always read false.
        /// </summary>
        private const int COUNT_DI = 10;
        /// <summary>
        /// GetDO reads nine output bits from register 0x0134, and WriteFKIKDOutputs writes that
        /// same register.
        /// </summary>
        private const int COUNT_DO = 9;

        #region инициализация

        /// <summary>
        /// The client is passed to the base class and to a new UserFunc, so every call path in this
        /// class uses one ModbusClient instance.
        /// </summary>
        public MMExtensionModule(ModbusClient modbus) : base(modbus)
        {
            Func0x41 = new UserFunc(modbus);
        }

        #endregion

        #region Чтения
        /// <summary>
        /// Reads register 0x0101 on its own. ReadInfoAboutDevice gets the same value from bytes 2-3
        /// of its block. serialNum stays 0 when the read fails.
        /// </summary>
        public MB_ErrorCodes GetSerialNum(out int serialNum)
        {
            serialNum = 0;
            MB_ErrorCodes res = modbus.ReadHoldingRegisters(0X0101, 1, out var data);
            if (res == MB_ErrorCodes.NO_ERROR)
                serialNum = ModbusConvert.ToUInt16(data, 0, SwapFormat.BigEndian);
            return res;
        }
        /// <summary>
        /// Reports NO_ERROR unconditionally once Disconnect returns.
        /// </summary>
        public MB_ErrorCodes DisconectModbus()
        {
            modbus.Disconnect();
            return MB_ErrorCodes.NO_ERROR;
        }
        /// <summary>
        /// Forwards to UserFunc, asking for the main CPU software version entry.
        /// </summary>
        public MB_ErrorCodes GetVersionPO(out VersionPo version)
        {
            return Func0x41.GetVersionPo(DeviceIdentificationVersionPo.MainCpuSoftwareVersion, out version);
        }
        /// <summary>
        /// Reads register 0x011B. code stays 0 on a failed read, so a zero result means something
        /// only together with NO_ERROR.
        /// </summary>
        public MB_ErrorCodes GetCodeRestart(out ushort code)
        {
            code = 0;
            var err = modbus.ReadHoldingRegisters(0X011B, 1, out var data);
            if (err == MB_ErrorCodes.NO_ERROR)
                code = ModbusConvert.ToUInt16(data, 0, SwapFormat.BigEndian);
            return err;
        }
        /// <summary>
        /// Passes device address 0 and the client straight to Func_0xFA instead of going through
        /// the UserFunc instance.
        /// </summary>
        public MB_ErrorCodes GetRSConfig(out RsConfig rsConfig)
        {
            byte addr = 0;
            return Func_0xFA.GetRsConfig(modbus, addr, out rsConfig);
        }
        /// <summary>
        /// Start and stop differ only in the command code written to register 0x0001, the register
        /// that most of the action methods in this class write to.
        /// </summary>
        public MB_ErrorCodes StartAutoTestDiods()
        {
            return modbus.WriteSingleRegisters(0x0001, 0xA0A2);
        }
        public MB_ErrorCodes StopAutoTestDiods()
        {
            return modbus.WriteSingleRegisters(0x0001, 0xA0A3);
        }
        /// <summary>
        /// Uses UpdateCode.Altey when the caller passes no code.
        /// </summary>
        public MB_ErrorCodes UpdateDeviceSoftware(UpdateCode code = UpdateCode.Altey)
        {
            return Func0x41.UpdateDeviceSoftware(code);
        }
        public MB_ErrorCodes GetDateofManufacture(out string dateOfManufacture)
        {
            dateOfManufacture = "";
            var err = modbus.ReadHoldingRegisters(0x0102, 1, out var data);
            if (err == MB_ErrorCodes.NO_ERROR)
            {
                // The register holds the month in bits 15-12 and the year in bits 11-0. For 0x5123
                // that is month 5 and year 0x123 = 291, giving "291.5". Neither part is
                // zero-padded, and the string stays empty on a failed read.
                ushort date = ModbusConvert.ToUInt16(data, 0, SwapFormat.BigEndian);
                ushort month = (ushort)((date >> 12) & 0xF);
                ushort year = (ushort)((ushort)(date) & 0xFFF);
                dateOfManufacture = $"{year}.{month}";
            }
            return err;
        }
        public MB_ErrorCodes ReadInfoAboutDevice(out MM_AboutDevice mM_AboutDevice)
        {
            // The struct is reset first, so a failed read or a reply of the wrong length leaves
            // every field at 0.
            mM_AboutDevice = default(MM_AboutDevice);
            //читаем 16 байт
            var err = modbus.ReadHoldingRegisters(0X0100, 8, out var data);
            if (err == MB_ErrorCodes.NO_ERROR)
            {
                if (data.Length != 16) return MB_ErrorCodes.ILLEGAL_DATA_LENGTH;
                // The 16-byte block from 0x0100 is sliced by offset. Bytes 6-7 (register 0x0103)
                // are not used.
                mM_AboutDevice.Type = ModbusConvert.ToUInt16(data, 0, SwapFormat.BigEndian);
                mM_AboutDevice.SerialNum = ModbusConvert.ToUInt16(data, 2, SwapFormat.BigEndian);
                ushort tmp = ModbusConvert.ToUInt16(data, 4, SwapFormat.BigEndian);
                // Same month/year split as GetDateofManufacture, applied to bytes 4-5 (register
                // 0x0102).
                mM_AboutDevice.ProductDate_M = (ushort)((tmp & 0xF000) >> 12);
                mM_AboutDevice.ProductDate_Y = (ushort)((ushort)(tmp) & 0xFFF);
                mM_AboutDevice.Version_65Func = ModbusConvert.ToUInt16(data, 8, SwapFormat.BigEndian);
                mM_AboutDevice.VersionBFPO = ModbusConvert.ToUInt16(data, 10, SwapFormat.BigEndian);
                tmp = ModbusConvert.ToUInt16(data, 12, SwapFormat.BigEndian);
                // The software date holds the day in bits 15-11, the month in bits 10-7 and a
                // 7-bit year in bits 6-0. For example, 0x1B8A splits into day 3, month 7 and year
                // 10.
                mM_AboutDevice.PoDate_D = (ushort)((tmp & 0xF800) >> 11);
                mM_AboutDevice.PoDate_M = (ushort)((tmp & 0x780) >> 7);
                mM_AboutDevice.PoDate_Y = (ushort)((ushort)(tmp) & 0x7F);
                mM_AboutDevice.Sybtype = ModbusConvert.ToUInt16(data, 14, SwapFormat.BigEndian);
            }
            return err;
        }
        public MB_ErrorCodes SetAccesLevel(string pass)
        {
            // The password block is 7 registers, 14 bytes; longer passwords are cut to 14 bytes. An
            // odd last byte is padded with a zero byte, and registers after the password are
            // zero-filled.
            ushort[] pasArray = new ushort[7];
            // UTF-8 encoding means a non-ASCII character uses two or more of the 14 available
            // bytes.
            byte[] pasByteArray = Encoding.UTF8.GetBytes(pass);
            // Rounding the length up to an even number lets the loop read whole byte pairs without
            // running past the end. For example, "abc" becomes 61 62 63 00.
            Array.Resize(ref pasByteArray, pasByteArray.Length + pasByteArray.Length % 2);

            // Each pair is swapped before the big-endian conversion, so the first byte of a pair
            // lands in the low half of its register. For example, "ab" gives 0x6261.
            for (int i = 0; i < Math.Min(pasByteArray.Length / 2, pasArray.Length); ++i)
                pasArray[i] = ModbusConvert.ToUInt16(new byte[] { pasByteArray[i * 2 + 1], pasByteArray[i * 2] }, 0, SwapFormat.BigEndian);

            // The loop starts after the last filled register. For a password of 14 bytes or more
            // the start index is 7 or higher, so the loop does nothing.
            for (int i = pasByteArray.Length / 2; i < 7; ++i)
                pasArray[i] = 0;

            // The block fills registers 0x0202-0x0208. GetAccessLevel reads register 0x0200
            // instead.
            return modbus.WriteMultipleRegisters(0x0202, pasArray);
        }
        /// <summary>
        /// accessLevel is set to 0 on any failed read.
        /// </summary>
        public MB_ErrorCodes GetAccessLevel(out ushort accessLevel)
        {
            MB_ErrorCodes command = modbus.ReadHoldingRegisters(0x200, 1, out var data);
            if (command == MB_ErrorCodes.NO_ERROR)
            {
                accessLevel = ModbusConvert.ToUInt16(data, 0, SwapFormat.BigEndian);
                return command;
            }
            accessLevel = default;
            return command;
        }
        /// <summary>
        /// Returns the register's two raw bytes in wire order, high byte first, without combining
        /// them. ReadInfoAboutDevice reads the same register 0x0105 as a single number.
        /// </summary>
        public MB_ErrorCodes GetBFPOVersion(out byte[] versionBFPO)
        {
            versionBFPO = new byte[2];
            var err = modbus.ReadHoldingRegisters(0x0105, 1, out var data);
            if (err == MB_ErrorCodes.NO_ERROR)
            {
                versionBFPO[0] = data[0];
                versionBFPO[1] = data[1];
            }
            return err;
        }
        /// <summary>
        /// Reads eight registers from 0x0108 in this order: ms, s, min, h, one register at bytes
        /// 8-9 that is not used, then day, month and year. SetDateTime writes the day of week into
        /// that unused register.
        /// </summary>
        public MB_ErrorCodes GetDateTime(out DateTime dateTime)
        {
            dateTime = DateTime.MinValue;
            //читаем 16 байт
            var err = modbus.ReadHoldingRegisters(0x0108, 8, out var data);
            if (err == MB_ErrorCodes.NO_ERROR)
            {
                if (data.Length != 16) return MB_ErrorCodes.ILLEGAL_DATA_LENGTH;
                Int32 mSec = ModbusConvert.ToInt16(data, 0, SwapFormat.BigEndian); 
                Int32 sec = ModbusConvert.ToInt16(data, 2, SwapFormat.BigEndian);
                Int32 min = ModbusConvert.ToInt16(data, 4, SwapFormat.BigEndian);
                Int32 hour = ModbusConvert.ToInt16(data, 6, SwapFormat.BigEndian);
                Int32 day = ModbusConvert.ToInt16(data, 10, SwapFormat.BigEndian);
                Int32 month = ModbusConvert.ToInt16(data, 12, SwapFormat.BigEndian);
                Int32 year = ModbusConvert.ToInt16(data, 14, SwapFormat.BigEndian);
                // Values the DateTime constructor rejects, such as month 0 or a day past the end
                // of the month, throw. The catch leaves dateTime at MinValue while err still
                // reports NO_ERROR, so callers must also test for MinValue.
                try
                {
                    dateTime = new DateTime(year, month, day, hour, min, sec, mSec);
                }
                catch { }
            }
            return err;
        }
        public MB_ErrorCodes GetTimeZone(out int[] timeZone)
        {
            timeZone = new int[2];
            var err = modbus.ReadHoldingRegisters(0x0110, 1, out var data);
            if (err == MB_ErrorCodes.NO_ERROR)
            {
                // The whole register is read as a signed value. Its value in minutes is split into
                // hours and minutes, so 180 gives {3, 0} and 90 gives {1, 30}.
                short offsetMinutes = ModbusConvert.ToInt16(data, 0, SwapFormat.BigEndian);
                // Integer division truncates toward zero, so a negative offset keeps its sign in
                // both parts. For example, -90 gives {-1, -30}.
                timeZone[0] = offsetMinutes / 60;
                timeZone[1] = offsetMinutes % 60;
            }
            return err;
        }
        public MB_ErrorCodes SetTimeZone(int timeZone)
        {
            // The int is cut to 16 bits, so -60 is sent as 0xFFC4 and GetTimeZone reads it back as
            // -60. SetDateTime also writes this register 0x0110 as its ninth value.
            ushort shortTimeZone = (ushort)timeZone;
            return modbus.WriteSingleRegisters(0x0110, shortTimeZone);
        }
        public MB_ErrorCodes GetDaylightSavingTimeTransition(out DaylightSavingTimeTransition timeTransition)
        {
            timeTransition = new DaylightSavingTimeTransition();
            // The eight registers from 0x0111 hold: a start month register, start day and
            // day-of-week code bytes, start hour and minute bytes, the same three registers for
            // the end at bytes 6-11, and two signed minute values. Byte fields come straight from
            // the high and low halves of their registers.
            var err = modbus.ReadHoldingRegisters(0x0111, 8, out var data);
            if (err == MB_ErrorCodes.NO_ERROR)
            {
                if (data.Length != 16) return MB_ErrorCodes.ILLEGAL_DATA_LENGTH;
                timeTransition.DSTStartMonth = ModbusConvert.ToUInt16(data, 0, SwapFormat.BigEndian);
                timeTransition.DSTStartDay = data[2];
                timeTransition.DSTStartDayOfWeekCode = data[3];
                timeTransition.DSTStartTimeHour = data[4];
                timeTransition.DSTStartTimeMinute = data[5];
                timeTransition.DSTEndMonth = ModbusConvert.ToUInt16(data, 6, SwapFormat.BigEndian);
                timeTransition.DSTEndDay = data[8];
                timeTransition.DSTEndDayOfWeekCode = data[9];
                timeTransition.DSTEndTimeHour = data[10];
                timeTransition.DSTEndTimeMinute = data[11];
                // Both minute differences are read as signed, so negative offsets come back
                // intact.
                timeTransition.DSTMinuteDifference = ModbusConvert.ToInt16(data, 12, SwapFormat.BigEndian);
                timeTransition.LocaltimeDifferenceUTC = ModbusConvert.ToInt16(data, 14, SwapFormat.BigEndian);
            }
            return err;
        }
        public MB_ErrorCodes SetDaylightSavingTimeTransition(DaylightSavingTimeTransition timeTransition)
        {
            // Builds the reader's layout in reverse. Byte fields go into a 16-byte scratch buffer
            // at the offsets the getter reads, and each byte pair is then joined into one
            // big-endian register.
            byte[] tmpData = new byte[16];
            tmpData[2] = timeTransition.DSTStartDay;
            tmpData[3] = timeTransition.DSTStartDayOfWeekCode;
            tmpData[4] = timeTransition.DSTStartTimeHour;
            tmpData[5] = timeTransition.DSTStartTimeMinute;
            tmpData[8] = timeTransition.DSTEndDay;
            tmpData[9] = timeTransition.DSTEndDayOfWeekCode;
            tmpData[10] = timeTransition.DSTEndTimeHour;
            tmpData[11] = timeTransition.DSTEndTimeMinute;
            // Right-shifting the signed value keeps its sign bits, so -60 (0xFFC4) is stored as
            // bytes 0xFF and 0xC4 and the getter reads it back as -60.
            tmpData[12] = (byte)(timeTransition.DSTMinuteDifference >> 8);
            tmpData[13] = (byte)(timeTransition.DSTMinuteDifference & 0xff);
            tmpData[14] = (byte)(timeTransition.LocaltimeDifferenceUTC >> 8);
            tmpData[15] = (byte)(timeTransition.LocaltimeDifferenceUTC & 0xff);

            ushort[] data = new ushort[8];
            // The months are written as whole registers, so bytes 0-1 and 6-7 of the scratch
            // buffer stay unused.
            data[0] = timeTransition.DSTStartMonth;
            data[1] = ModbusConvert.ToUInt16(tmpData, 2, SwapFormat.BigEndian);
            data[2] = ModbusConvert.ToUInt16(tmpData, 4, SwapFormat.BigEndian);
            data[3] = timeTransition.DSTEndMonth;
            data[4] = ModbusConvert.ToUInt16(tmpData, 8, SwapFormat.BigEndian);
            data[5] = ModbusConvert.ToUInt16(tmpData, 10, SwapFormat.BigEndian);
            data[6] = ModbusConvert.ToUInt16(tmpData, 12, SwapFormat.BigEndian);
            data[7] = ModbusConvert.ToUInt16(tmpData, 14, SwapFormat.BigEndian);
            return modbus.WriteMultipleRegisters(0x0111, data);
        }
        public bool SetDateTime(DateTimeOffset dateTime)
        {
            // Writes nine registers from 0x0108: the eight that GetDateTime reads, with the
            // day-of-week slot filled, plus 0x0110, the time-zone register, set to the offset in
            // minutes. The caller only learns success or failure, not the error code.
            var data = new ushort[9];
            data[0] = (ushort)(dateTime.Millisecond);
            data[1] = (ushort)(dateTime.Second);
            data[2] = (ushort)(dateTime.Minute);
            data[3] = (ushort)(dateTime.Hour);
            // DayOfWeek counts Sunday as 0 and Saturday as 6.
            data[4] = (ushort)(dateTime.DayOfWeek);
            data[5] = (ushort)(dateTime.Day);
            data[6] = (ushort)(dateTime.Month);
            data[7] = (ushort)(dateTime.Year);
            // A fractional-minute offset is truncated. A negative offset such as -300 wraps to
            // 0xFED4, which GetTimeZone reads back as -300.
            data[8] = (ushort)(dateTime.Offset.TotalMinutes);
            return modbus.WriteMultipleRegisters(0x0108, data) == MB_ErrorCodes.NO_ERROR;
        }
        /// <summary>
        /// Returns null both when the read fails and when the reply is not exactly one register, so
        /// callers cannot tell these two cases apart.
        /// </summary>
        public bool[] GetDO()
        {
            bool[] DOstate = new bool[COUNT_DO];
            int addr = 0x0134;
            if (modbus.ReadHoldingRegisters((ushort)addr, 1, out var data) == MB_ErrorCodes.NO_ERROR)
            {
                if (data.Length != 2) return null;
                ushort state = ModbusConvert.ToUInt16(data, 0, SwapFormat.BigEndian);
                for (int i = 0; i < COUNT_DO; i++)
                {
                    // Bit i of the register is output i. For example, 0x0105 sets outputs 0, 2 and
                    // 8.
                    DOstate[i] = (state & (1 << i)) != 0;
                }
                return DOstate;
            }
            else return null;
        }
        /// <summary>
        /// Same decoding as GetDO, but from register 0x0130 and for ten inputs in bits 0-9.
        /// </summary>
        public bool[] GetDI()
        {
            bool[] DIstate = new bool[COUNT_DI];
            int addr = 0x0130;
            if (modbus.ReadHoldingRegisters((ushort)addr, 1, out var data) == MB_ErrorCodes.NO_ERROR)
            {
                if (data.Length != 2) return null;
                ushort state = ModbusConvert.ToUInt16(data, 0, SwapFormat.BigEndian);
                for (int i = 0; i < COUNT_DI; i++)
                {
                    DIstate[i] = (state & (1 << i)) != 0;
                }
                return DIstate;
            }
            else return null;
        }
        /// <summary>
        /// Reads four floats from eight registers at 0x0C00. Each float spans two registers, so
        /// value i starts at byte 4*i. A failed read or any reply other than 16 bytes gives null.
        /// </summary>
        public float[] GetAO()
        {
            var AOcount = 4;
            float[] AOstate = new float[AOcount];
            var addr = 0x0C00;
            ushort valuesPerRead = 2;
            ushort valuesReadCount = (ushort)(AOstate.Length * valuesPerRead);
            if (modbus.ReadHoldingRegisters((ushort)addr, valuesReadCount, out var data) != MB_ErrorCodes.NO_ERROR)
            {
                return null;
            }
            if (data.Length != 16) return null;
            for (int i = 0; i < AOstate.Length; i++)
            {
                AOstate[i] = ModbusConvert.ToSingle(data, i * 4, SwapFormat.BigEndian);
            }
            return AOstate;
        }
        /// <summary>
        /// Same scheme as GetAO for six floats: twelve registers from 0x0C80, expected as 24 bytes.
        /// </summary>
        public float[] GetAI()
        {
            var AIcount = 6;
            float[] AIstate = new float[AIcount];
            var addr = 0x0C80;
            ushort valuesPerRead = 2;
            ushort valuesReadCount = (ushort)(AIstate.Length * valuesPerRead);
            if (modbus.ReadHoldingRegisters((ushort)addr, valuesReadCount, out var data) != MB_ErrorCodes.NO_ERROR)
            {
                return null;
            }
            if (data.Length != 24) return null;
            for (int i = 0; i < AIstate.Length; i++)
            {
                AIstate[i] = ModbusConvert.ToSingle(data, i * 4, SwapFormat.BigEndian);
            }
            return AIstate;
        }
        /// <summary>
        /// Sixteen registers from 0xA401 give 256 flags, with bit j of register i stored at index
        /// i*16+j. For example, bit 3 of the second register is index 19. Unlike GetDO, a failed
        /// read returns an all-false array; only a reply of the wrong length gives null.
        /// </summary>
        public bool[] GetStateFLDO()
        {
            const int DOcount = 256;
            bool[] DOstate = new bool[DOcount];
            ushort addr = 0xA401;
            ushort values = 16;
            if (modbus.ReadHoldingRegisters(addr, values, out var data) == MB_ErrorCodes.NO_ERROR && data != null)
            {
                if (data.Length != 32)
                {
                    return null;
                }
                for (int i = 0; i < 16; i++)
                {
                    ushort state = ModbusConvert.ToUInt16(data, i * 2, SwapFormat.BigEndian);
                    for (int j = 0; j < 16; j++)
                    {
                        DOstate[i * 16 + j] = (state & (1 << j)) != 0;
                    }
                }
            }
            return DOstate;
        }
        /// <summary>
        /// Reads 256 floats (512 registers) from 41472 (0xA200) in five requests. The first four
        /// read 124 registers (62 floats) each, and the last reads 512 - 4*124 = 16 registers (8
        /// floats). Chunk i fills indices from i*62, so the last chunk covers 248-255.
        /// </summary>
        public float[] GetStateFLAO()
        {
            const int AOcount = 256;
            float[] AOstate = new float[AOcount];
            int numReads = 5;
            for (int i = 0; i < numReads; i++)
            {
                ushort startAddr = (ushort)(41472 + i * 124);
                ushort valuesToRead = (ushort)((i == numReads - 1) ? (512 - i * 124) : 124);
                // If a chunk's read fails, that chunk is skipped and its floats stay 0. A reply of
                // the wrong length makes the method return null.
                if (modbus.ReadHoldingRegisters(startAddr, valuesToRead, out var data) == MB_ErrorCodes.NO_ERROR && data != null)
                {
                    if (data.Length != valuesToRead * 2)
                    {
                        return null;
                    }
                    int totalFloats = data.Length / 4;
                    for (int j = 0; j < totalFloats; j++)
                    {
                        int byteIndex = j * 4;
                        if (byteIndex + 3 < data.Length)
                        {
                            AOstate[i * 62 + j] = ModbusConvert.ToSingle(data, byteIndex, SwapFormat.BigEndian);
                        }
                    }
                }
            }
            return AOstate;
        }
        /// <summary>
        /// Channel numbers start at 1 and each channel uses four registers, so channel 1 reads from
        /// 0x1520 and channel 3 from 0x1528. The caller's object is updated only when the read
        /// succeeds with at least 8 bytes.
        /// </summary>
        public MB_ErrorCodes ReadFKIKAInputs(FKIKAInputs input, int channel)
        {
            ushort addr = (ushort)(0x1520 + (channel - 1) * 4);
            var res = modbus.ReadHoldingRegisters(addr, 4, out var data);
            if (res == MB_ErrorCodes.NO_ERROR && data.Length >= 8)
            {
                // The offset arrives as a float and the cast truncates toward zero: 12.7 becomes
                // 12 and -3.9 becomes -3.
                input.AdcOffsetRange1 = (int)ModbusConvert.ToSingle(data, 0, SwapFormat.BigEndian);
                input.GainFactorRange1 = ModbusConvert.ToSingle(data, 4, SwapFormat.BigEndian);
            }
            return res;
        }
        /// <summary>
        /// Same layout as ReadFKIKAInputs, but from 0x1600, and the offset is kept as a float.
        /// </summary>
        public MB_ErrorCodes ReadFKIKAOuput(FKIKAOutput output, int channel)
        {
            ushort addr = (ushort)(0x1600 + (channel - 1) * 4);
            var res = modbus.ReadHoldingRegisters(addr, 4, out var data);
            if (res == MB_ErrorCodes.NO_ERROR && data.Length >= 8)
            {
                output.AdcOffsetRange1 = ModbusConvert.ToSingle(data, 0, SwapFormat.BigEndian);
                output.GainFactorRange1 = ModbusConvert.ToSingle(data, 4, SwapFormat.BigEndian);
            }
            return res;
        }
        /// <summary>
        /// Tests bit 8 (mask 0x100) of register 0x0393. GetStateFKIK tests bit 1 of the same
        /// register, and GetInfoDeviceDiagnostic decodes it as its fourth word.
        /// </summary>
        public MB_ErrorCodes GetStateExtModuleEMMC(out bool stateEMMCClearing)
        {
            stateEMMCClearing = false;
            var res = modbus.ReadHoldingRegisters(0x393, 1, out var data);
            if (res == MB_ErrorCodes.NO_ERROR && data.Length >= 2)
            {
                ushort System = ModbusConvert.ToUInt16(data, 0, SwapFormat.BigEndian);
                stateEMMCClearing = (System & 0x100) != 0 ? true : false;
            }
            return res;
        }
        /// <summary>
        /// Writes one command code to register 0x0001 and returns without polling for completion.
        /// </summary>
        public MB_ErrorCodes ClearEMMCExtModule()
        {
            return modbus.WriteSingleRegisters(0x0001, 0x4F51);
        }
        /// <summary>
        /// Writes each item as four consecutive registers from 0x1520, with item i at 0x1520+4*i,
        /// which matches ReadFKIKAInputs for channel i+1. All items go out in a single
        /// WriteMultipleRegisters call.
        /// </summary>
        public MB_ErrorCodes WriteFKIKAInputs(ObservableCollection<FKIKAInputs> FKIKAInputs)
        {
            ushort startAddress = 0x1520; 
            ushort[] data = new ushort[0];
            for (int i = 0; i < FKIKAInputs.Count; i++)
            {
                ushort[] tmpData = new ushort[4];

                // The int offset is converted to float first, so the registers hold the same float
                // encoding that ReadFKIKAInputs decodes.
                byte[] UintBuff = BitConverter.GetBytes((float)FKIKAInputs[i].AdcOffsetRange1);
                byte[] IntBuff = BitConverter.GetBytes(FKIKAInputs[i].GainFactorRange1);

                // BitConverter follows machine byte order (little-endian on x86), so the high half
                // of each float is taken from offset 2 and goes into the first register of its pair.
                tmpData[0] = BitConverter.ToUInt16(UintBuff, 2);
                tmpData[1] = BitConverter.ToUInt16(UintBuff, 0);
                tmpData[2] = BitConverter.ToUInt16(IntBuff, 2);
                tmpData[3] = BitConverter.ToUInt16(IntBuff, 0);

               

                // Concat plus ToArray copies the whole buffer for each item and keeps the
                // registers in collection order.
                data = data.Concat(tmpData).ToArray();
            }
            return modbus.WriteMultipleRegisters(startAddress, data);
        }
        /// <summary>
        /// Same as WriteFKIKAInputs but for outputs at 0x1600. The offset is already a float, so no
        /// cast is needed.
        /// </summary>
        public MB_ErrorCodes WriteFKIKAOutput(ObservableCollection<FKIKAOutput>  FKIKAOutputs)
        {
            ushort startAddress = 0x1600; 
            ushort[] data = new ushort[0];
            for (int i = 0; i < FKIKAOutputs.Count; i++)
            {
                ushort[] tmpData = new ushort[4];

                byte[] UintBuff = BitConverter.GetBytes(FKIKAOutputs[i].AdcOffsetRange1);
                byte[] IntBuff = BitConverter.GetBytes(FKIKAOutputs[i].GainFactorRange1);

                // Uses the same high-word-first order as the input writer.
                tmpData[0] = BitConverter.ToUInt16(UintBuff, 2);
                tmpData[1] = BitConverter.ToUInt16(UintBuff, 0);
                tmpData[2] = BitConverter.ToUInt16(IntBuff, 2);
                tmpData[3] = BitConverter.ToUInt16(IntBuff, 0);

                data = data.Concat(tmpData).ToArray();
            }
            return modbus.WriteMultipleRegisters(startAddress, data);
        }
        public MB_ErrorCodes ApplyFkikParam()
        {
            // Writes the same command code that ExitFKIKWithSave sends first.
            return modbus.WriteSingleRegisters(0x001, 0xA0B6);
        }
        /// <summary>
        /// Builds one value for register 0x0134, the register GetDO reads, setting bit i when item
        /// i is checked. For example, checked items 0 and 2 give 0x0005. Every bit not set by a
        /// checked item is written as 0.
        /// </summary>
        public MB_ErrorCodes WriteFKIKDOutputs(ObservableCollection<FKIKDOutputs> FKIKDOutputs)
        {
            ushort addr = 0x0134;
            ushort value = 0;
            for (int i = 0; i < FKIKDOutputs.Count; i++)
            {
                if (FKIKDOutputs[i].IsCheckedManual) value |= (ushort)(1 << i);
            }
            return modbus.WriteSingleRegisters(addr, value);
        }
        public AnalogValue[] GetAnalogValues(AnalogParameterType type, ushort[] pars)
        {
            // Turns any error code from UserFunc into null, so the caller sees only that the call
            // failed, not why.
            if (Func0x41.GetAnalogValues(type, pars, out var values) == MB_ErrorCodes.NO_ERROR)
            {
                return values;
            }
            return null;
        }

        public MB_ErrorCodes GetEventLogInfo(Func0x41.UserTypes.TypeJournal typeJournal, out Func0x41.UserTypes.InfoJournal infoJournal)
        {
            return Func0x41.GetEventLogInfo(modbus, typeJournal, out infoJournal);
        }

        public MB_ErrorCodes GetUpdatedMessageLog(Func0x41.UserTypes.TypeJournal typeJournal, uint recordNumber, uint countNumbers, ulong lastRecordNum, out ObservableCollection<Func0x41.UserTypes.EventMessageElement> eventMessageElement)
        {
            // recordNumber, countNumbers and lastRecordNum go to UserFunc.GetEventLog unchanged.
            // The download methods below always pass ulong.MaxValue as lastRecordNum.
            return Func0x41.GetEventLog(typeJournal, recordNumber, countNumbers, lastRecordNum, out eventMessageElement);
        }

        #endregion

        #region Управление пользователями
        /// <summary>
        /// The methods from here through GetSecuritySettings forward to UserFunc with the client
        /// and return its code unchanged.
        /// </summary>
        public MB_ErrorCodes CreateUser(byte code, string nameUser, string passUser)
        {
            return Func0x41.CreateUser(modbus, code, nameUser, passUser);
        }

        public MB_ErrorCodes DeleteUser(string nameUser)
        {
            return Func0x41.DeleteUser(modbus, nameUser);
        }

        public MB_ErrorCodes SetPasswordForRemoteControl(string nameUser, string passUser)
        {
            return Func0x41.SetPasswordForRemoteControl(modbus, nameUser, passUser);
        }

        public MB_ErrorCodes EnterPasswordForSession(string nameUser, string passUser, out Func0x41.UserTypes.AnswerForEnterPass answer)
        {
            return Func0x41.EnterPasswordForSession(modbus, nameUser, passUser, out answer);
        }

        public MB_ErrorCodes SetPasswordForKiwi(string nameUser, string passUser)
        {
            return Func0x41.SetPasswordForKiwi(modbus, nameUser, passUser);
        }

        public MB_ErrorCodes SetCodeAccess(byte code, string nameUser)
        {
            return Func0x41.SetCodeAccess(modbus, code, nameUser);
        }

        public MB_ErrorCodes ReadCurrentUserData(out Func0x41.UserTypes.UserData0x41 userData)
        {
            return Func0x41.ReadCurrentUserData(modbus, out userData);
        }

        public MB_ErrorCodes ReadUserData(string name, out ObservableCollection<Func0x41.UserTypes.UserData0x41> userDataList)
        {
            return Func0x41.ReadUserData(modbus, name, out userDataList);
        }

        public MB_ErrorCodes ChangeNameUser(string pastNameUser, string newNameUser)
        {
            return Func0x41.ChangeNameUser(modbus, pastNameUser, newNameUser);
        }

        public MB_ErrorCodes SetSecuritySettings(Func0x41.UserTypes.InformationSecurity informationSecurity)
        {
            return Func0x41.SetSecuritySettings(modbus, informationSecurity);
        }

        public MB_ErrorCodes GetSecuritySettings(out Func0x41.UserTypes.InformationSecurity informationSecurity)
        {
            return Func0x41.GetSecuritySettings(modbus, out informationSecurity);
        }

        public MB_ErrorCodes DownloadAllLogs(Func0x41.UserTypes.TypeJournal typeJournal, Action<uint, uint> updateProgress, Func<bool> checkCancel, out ObservableCollection<Func0x41.UserTypes.EventMessageElement> eventMessageElements)
        {
            // Gets the record count first, then pulls the journal in requests of at most 50
            // records. It checks for cancellation before each request and reports progress after
            // each one. With 120 records that is three requests of 50, 50 and 20; with 0 records
            // no request is made and an empty collection is returned.
            var res = Func0x41.GetEventLogInfo(modbus, typeJournal, out var infoJournal);
            eventMessageElements = null;
            // If this first call fails, eventMessageElements stays null.
            if (res != MB_ErrorCodes.NO_ERROR || infoJournal == null) return res;

            uint MAXCOUNTRECORDS = 50;
            uint reqCount = (infoJournal.CountRecord + MAXCOUNTRECORDS - 1) / MAXCOUNTRECORDS;
            eventMessageElements = new ObservableCollection<Func0x41.UserTypes.EventMessageElement>();
            for (uint i = 0; i < reqCount; i++)
            {
                // Cancelling returns USER_ABORTED_REQUEST and leaves the records fetched so far in
                // the out collection.
                if (checkCancel())
                {
                    return MB_ErrorCodes.USER_ABORTED_REQUEST;
                }
                // The last request takes the remainder: (120 - 1) % 50 + 1 = 20. A total that
                // divides evenly, such as 100, gives 50 here rather than 0.
                uint count = (i == reqCount - 1) ? (infoJournal.CountRecord - 1) % MAXCOUNTRECORDS + 1 : MAXCOUNTRECORDS;
                res = Func0x41.GetEventLog(typeJournal, i * MAXCOUNTRECORDS, count, ulong.MaxValue, out var newMessages);

                if (res != MB_ErrorCodes.NO_ERROR)
                {
                    // A failed request throws away all records fetched so far, unlike cancelling.
                    eventMessageElements = null;
                    return res;
                }
                foreach (var message in newMessages)
                {
                    eventMessageElements.Add(message);
                }
               
                // Progress is the number of records requested so far against the total, for
                // example (100, 120) after the second of three requests.
                updateProgress(i * MAXCOUNTRECORDS + count, infoJournal.CountRecord);
            }
            return MB_ErrorCodes.NO_ERROR;
        }
        public MB_ErrorCodes DownloadLogsInRange(Func0x41.UserTypes.TypeJournal typeJournal, uint startRecord, uint recordsCount, out ObservableCollection<Func0x41.UserTypes.EventMessageElement> eventMessageElements)
        {
            // Fetches a slice of the journal in requests of at most 253 records, after clamping
            // the slice to the journal's size.
            eventMessageElements = null;
            var res = Func0x41.GetEventLogInfo(modbus, typeJournal, out var infoJournal);
            if (res != MB_ErrorCodes.NO_ERROR || infoJournal == null) return res;
            // A start at or past the record count, or a zero count, returns EXTENDED_USER_ERROR
            // with an empty collection rather than null.
            if (startRecord >= infoJournal.CountRecord || recordsCount == 0)
            {
                eventMessageElements = new ObservableCollection<Func0x41.UserTypes.EventMessageElement>();
                return MB_ErrorCodes.EXTENDED_USER_ERROR;
            }
            // Clamps the range so it ends at the last record. Start 10 with count 600 on a
            // 500-record journal gives 490 records, fetched as 253 and then 237.
            recordsCount = Math.Min(recordsCount, infoJournal.CountRecord - startRecord);

            uint MAXCOUNTRECORDS = 253;
            uint reqCount = (recordsCount + MAXCOUNTRECORDS - 1) / MAXCOUNTRECORDS;

            eventMessageElements = new ObservableCollection<Func0x41.UserTypes.EventMessageElement>();
            for (uint i = 0; i < reqCount; i++)
            {
                uint currentStart = startRecord + i * MAXCOUNTRECORDS;
                uint count = Math.Min(MAXCOUNTRECORDS, recordsCount - i * MAXCOUNTRECORDS);

                res = Func0x41.GetEventLog(typeJournal, currentStart, count, ulong.MaxValue, out var newMessages);
                if (res != MB_ErrorCodes.NO_ERROR)
                {
                    // A failed request discards the records already gathered and returns its own
                    // error code.
                    eventMessageElements = null;
                    return res;
                }

                foreach (var message in newMessages)
                {
                    eventMessageElements.Add(message);
                }
            }
            return MB_ErrorCodes.NO_ERROR;
        }
        #endregion

        #region Диагностика

        public MB_ErrorCodes GetInfoDeviceDiagnostic(DeviceDiagnostic diagnostics)
        {
            // Fills the caller's object from three reads: four bit-field registers at 0x0390,
            // three registers at 0x03A0, and twenty counter registers from 0x03AB. A failed or
            // short read returns at once, so fields from earlier steps are already set and
            // UpdateData is not called.
            var res = modbus.ReadHoldingRegisters(0x390, 4, out var data);
            if (res != MB_ErrorCodes.NO_ERROR)
                return res;
            if (data.Length != 8)
                return MB_ErrorCodes.ILLEGAL_DATA_LENGTH;
            // The four words are registers 0x0390-0x0393 in order, and each flag is one bit. For
            // example, 0x8002 in the first word sets AdcMkFault and CalibrationParamsMismatch.
            ushort codeWarning1_old = ModbusConvert.ToUInt16(data, 0, SwapFormat.BigEndian);
            ushort codeWarning2_old = ModbusConvert.ToUInt16(data, 2, SwapFormat.BigEndian);
            ushort errorCode_old = ModbusConvert.ToUInt16(data, 4, SwapFormat.BigEndian);
            ushort codeSensor_old = ModbusConvert.ToUInt16(data, 6, SwapFormat.BigEndian);
            diagnostics.StateReserve = (codeWarning1_old & (1 << 0)) != 0;
            diagnostics.AdcMkFault = (codeWarning1_old & (1 << 1)) != 0;
            diagnostics.ExternalAdc1Fault = (codeWarning1_old & (1 << 2)) != 0;
            diagnostics.MasterCrystalOscillatorFault = (codeWarning1_old & (1 << 11)) != 0;
            diagnostics.EmmcWriteProtection = (codeWarning1_old & (1 << 12)) != 0;
            diagnostics.NandMmcChipFault = (codeWarning1_old & (1 << 13)) != 0;
            diagnostics.RealTimeClockFault = (codeWarning1_old & (1 << 14)) != 0;
            diagnostics.CalibrationParamsMismatch = (codeWarning1_old & (1 << 15)) != 0;
            diagnostics.CalibrationParamsNotSet = (codeWarning2_old & (1 << 0)) != 0;
            diagnostics.IncorrectDateTime = (codeWarning2_old & (1 << 6)) != 0;
            diagnostics.SettingsStorageChecksumError = (codeWarning2_old & (1 << 7)) != 0;
            diagnostics.SettingsStorageStructureMismatch = (codeWarning2_old & (1 << 8)) != 0;
            diagnostics.CounterStorageFault = (codeWarning2_old & (1 << 9)) != 0;
            diagnostics.FactorySettingsNotSetByUser = (codeWarning2_old & (1 << 10)) != 0;
            diagnostics.McuTemperatureSensorFault = (codeWarning2_old & (1 << 11)) != 0;
            diagnostics.UserPanelFault = (codeWarning2_old & (1 << 12)) != 0;
            diagnostics.MasterSlaveCommError = (errorCode_old & (1 << 2)) != 0;
            diagnostics.SdramChipFault = (errorCode_old & (1 << 5)) != 0;
            diagnostics.SubGModuleFault = (errorCode_old & (1 << 6)) != 0;
            diagnostics.HardwareConfigFault = (errorCode_old & (1 << 7)) != 0;
            diagnostics.CommModuleCommError = (errorCode_old & (1 << 8)) != 0;
            // Bit 1 of register 0x0393 is the same bit that GetStateFKIK reports.
            diagnostics.FunctionalControlMode = (codeSensor_old & (1 << 1)) != 0;
            diagnostics.LedCheck = (codeSensor_old & (1 << 2)) != 0;
            diagnostics.BlinkerCheck = (codeSensor_old & (1 << 3)) != 0;
            diagnostics.RemoteControlButtonsCheck = (codeSensor_old & (1 << 4)) != 0;
            diagnostics.DisplayCheck = (codeSensor_old & (1 << 5)) != 0;
            res = modbus.ReadHoldingRegisters(0x3A0, 3, out data);
            if (res != MB_ErrorCodes.NO_ERROR)
                return res;
            if (data.Length != 6)
                return MB_ErrorCodes.ILLEGAL_DATA_LENGTH;
            // Bytes 0-1, which hold register 0x03A0, are not mapped to any field.
            diagnostics.AdcMkErrorCount = ModbusConvert.ToUInt16(data, 2, SwapFormat.BigEndian);
            diagnostics.ExternalAdc1ErrorCount = ModbusConvert.ToUInt16(data, 4, SwapFormat.BigEndian);
            res = modbus.ReadHoldingRegisters(0x3AB, 20, out data);
            if (res != MB_ErrorCodes.NO_ERROR)
                return res;
            if (data.Length != 40)
                return MB_ErrorCodes.ILLEGAL_DATA_LENGTH;
            // Byte offsets 8, 14, 26 and 36-39 of this block are read but not mapped to any field.
            diagnostics.MasterCrystalOscillatorErrorCount = ModbusConvert.ToUInt16(data, 0, SwapFormat.BigEndian);
            diagnostics.EmmcWriteProtectionErrorCount = ModbusConvert.ToUInt16(data, 2, SwapFormat.BigEndian);
            diagnostics.NandMmcChipErrorCount = ModbusConvert.ToUInt16(data, 4, SwapFormat.BigEndian);
            diagnostics.RealTimeClockErrorCount = ModbusConvert.ToUInt16(data, 6, SwapFormat.BigEndian);
            diagnostics.CalibrationParamsNotSetCount = ModbusConvert.ToUInt16(data, 10, SwapFormat.BigEndian);
            diagnostics.IncorrectDateTimeErrorCount = ModbusConvert.ToUInt16(data, 12, SwapFormat.BigEndian);
            diagnostics.SettingsStorageStructureMismatchCount = ModbusConvert.ToUInt16(data, 16, SwapFormat.BigEndian);
            diagnostics.CounterStorageErrorCount = ModbusConvert.ToUInt16(data, 18, SwapFormat.BigEndian);
            diagnostics.FactorySettingsNotSetByUserCount = ModbusConvert.ToUInt16(data, 20, SwapFormat.BigEndian);
            diagnostics.McuTemperatureSensorErrorCount = ModbusConvert.ToUInt16(data, 22, SwapFormat.BigEndian);
            diagnostics.UserPanelErrorCount = ModbusConvert.ToUInt16(data, 24, SwapFormat.BigEndian);
            diagnostics.NorChipErrorCount = ModbusConvert.ToUInt16(data, 28, SwapFormat.BigEndian);
            diagnostics.SdramChipErrorCount = ModbusConvert.ToUInt16(data, 30, SwapFormat.BigEndian);
            diagnostics.EepromChipErrorCount = ModbusConvert.ToUInt16(data, 32, SwapFormat.BigEndian);
            diagnostics.HardwareConfigErrorCount = ModbusConvert.ToUInt16(data, 34, SwapFormat.BigEndian);

            // Reached only after all three reads have succeeded.
            diagnostics.UpdateData();
            return res;
        }
        public MB_ErrorCodes ReadCommunicationDiagnostics(ObservableCollection<CommunicationDiagnosticsElement> diagnostics)
        {
            // The collection must already hold at least four elements. Elements 0-3 receive the
            // counter blocks at 0xA020, 0xA030, 0xA080 and 0xA090, in that order. Each block is
            // twelve registers holding six 32-bit counters.
            MB_ErrorCodes result = MB_ErrorCodes.NO_ERROR;

            result = modbus.ReadHoldingRegisters(0xA020, 12, out var data);
            if (result != MB_ErrorCodes.NO_ERROR)
                return result;
            if (data.Length != 24)
                return MB_ErrorCodes.ILLEGAL_DATA_LENGTH;
            // ToUInt32 is called without a SwapFormat, so the byte and word order come from
            // ModbusLib's default rather than the explicit BigEndian used elsewhere in this class.
            diagnostics[0].FrameSent = ModbusConvert.ToUInt32(data, 0);
            diagnostics[0].FrameReceived = ModbusConvert.ToUInt32(data, 4);
            diagnostics[0].ErrorsTransmit = ModbusConvert.ToUInt32(data, 8);
            diagnostics[0].ErrorsHAL = ModbusConvert.ToUInt32(data, 12);
            diagnostics[0].ErrorsFrame = ModbusConvert.ToUInt32(data, 16);
            diagnostics[0].ErrorsCRC = ModbusConvert.ToUInt32(data, 20);
            // Each element is refreshed as soon as its block is decoded, so a failure in a later
            // block leaves the earlier elements already updated.
            diagnostics[0].UpdateData();
            result = modbus.ReadHoldingRegisters(0xA030, 12, out data);
            if (result != MB_ErrorCodes.NO_ERROR)
                return result;
            if (data.Length != 24)
                return MB_ErrorCodes.ILLEGAL_DATA_LENGTH;
            diagnostics[1].FrameSent = ModbusConvert.ToUInt32(data, 0);
            diagnostics[1].FrameReceived = ModbusConvert.ToUInt32(data, 4);
            diagnostics[1].ErrorsTransmit = ModbusConvert.ToUInt32(data, 8);
            diagnostics[1].ErrorsHAL = ModbusConvert.ToUInt32(data, 12);
            diagnostics[1].ErrorsFrame = ModbusConvert.ToUInt32(data, 16);
            diagnostics[1].ErrorsCRC = ModbusConvert.ToUInt32(data, 20);
            diagnostics[1].UpdateData();
            result = modbus.ReadHoldingRegisters(0xA080, 12, out data);
            if (result != MB_ErrorCodes.NO_ERROR)
                return result;
            if (data.Length != 24)
                return MB_ErrorCodes.ILLEGAL_DATA_LENGTH;
            diagnostics[2].FrameSent = ModbusConvert.ToUInt32(data, 0);
            diagnostics[2].FrameReceived = ModbusConvert.ToUInt32(data, 4);
            diagnostics[2].ErrorsTransmit = ModbusConvert.ToUInt32(data, 8);
            diagnostics[2].ErrorsHAL = ModbusConvert.ToUInt32(data, 12);
            diagnostics[2].ErrorsFrame = ModbusConvert.ToUInt32(data, 16);
            diagnostics[2].ErrorsCRC = ModbusConvert.ToUInt32(data, 20);
            diagnostics[2].UpdateData();
            result = modbus.ReadHoldingRegisters(0xA090, 12, out data);
            if (result != MB_ErrorCodes.NO_ERROR)
                return result;
            if (data.Length != 24)
                return MB_ErrorCodes.ILLEGAL_DATA_LENGTH;
            diagnostics[3].FrameSent = ModbusConvert.ToUInt32(data, 0);
            diagnostics[3].FrameReceived = ModbusConvert.ToUInt32(data, 4);
            diagnostics[3].ErrorsTransmit = ModbusConvert.ToUInt32(data, 8);
            diagnostics[3].ErrorsHAL = ModbusConvert.ToUInt32(data, 12);
            diagnostics[3].ErrorsFrame = ModbusConvert.ToUInt32(data, 16);
            diagnostics[3].ErrorsCRC = ModbusConvert.ToUInt32(data, 20);
            diagnostics[3].UpdateData();
            return result;
        }

        public MB_ErrorCodes ReadInfoAboutDevice(InfoDeviceHibiscus InfoDeviceHibiscus)
        {
            // Reads two big-endian 32-bit values from four registers at 0x03D0. A reply that is
            // not 8 bytes returns NO_ERROR, leaves the object untouched and skips UpdateData.
            MB_ErrorCodes err_ = MB_ErrorCodes.NO_ERROR;

            err_ = modbus.ReadHoldingRegisters(0x3D0, 4, out var data);

            if (err_ != MB_ErrorCodes.NO_ERROR)
            {
                return err_;
            }

            if (data.Length != 8)
            {
                return err_;
            }

            InfoDeviceHibiscus.DeviceTimeHours = ModbusConvert.ToUInt32(data, 0, SwapFormat.BigEndian);
            InfoDeviceHibiscus.DeviceActivationCount = ModbusConvert.ToUInt32(data, 4, SwapFormat.BigEndian);

            InfoDeviceHibiscus.UpdateData();

            return err_;
        }

        public MB_ErrorCodes ClearCountersDiagnostic()
        {
            // Like the other command methods, sends one fixed code to register 0x0001 and returns
            // the write's result.
            return modbus.WriteSingleRegisters(0x0001, 0xA090);
        }
        public MB_ErrorCodes RebootWithFKIK()
        {
            return modbus.WriteSingleRegisters(0x0001, 0xA0A1);
        }
        public MB_ErrorCodes GetStateFKIK(out bool isFunctionalControlEnabled)
        {
            // Tests bit 1 (mask 0x2) of register 0x0393, which GetInfoDeviceDiagnostic reports as
            // FunctionalControlMode. The flag stays false on a failed or short read.
            isFunctionalControlEnabled = false;
            var res = modbus.ReadHoldingRegisters(0x393, 1, out var data);
            if (res == MB_ErrorCodes.NO_ERROR && data.Length >= 2)
            {
                ushort System = ModbusConvert.ToUInt16(data, 0, SwapFormat.BigEndian);
                isFunctionalControlEnabled = (System & 0x2) != 0 ? true : false;
            }
            return res;
        }

        public MB_ErrorCodes ApplyCalibrationInFlashMemory()
        {
            return modbus.WriteSingleRegisters(0x0001, 0xA0B3);
        }

        public MB_ErrorCodes ExitFKIKWithoutSave()
        {
            return modbus.WriteSingleRegisters(0x0001, 0xA0A0);
        }

        public MB_ErrorCodes ExitFKIKWithSave()
        {
            // Sends the ApplyFkikParam code and then the ExitFKIKWithoutSave code. The second
            // write is sent only if the first succeeds.
            MB_ErrorCodes res = modbus.WriteSingleRegisters(0x0001, 0xA0B6);
            if (res != MB_ErrorCodes.NO_ERROR) return res;
            res = modbus.WriteSingleRegisters(0x0001, 0xA0A0);
            return res;
        }
        #endregion

        #region Бэкапы

        public MB_ErrorCodes GetFullListOfBackUps(out ObservableCollection<Func0x41.UserTypes.BackUpConfig> backUpConfigs)
        {
            // Makes two UserFunc calls: first the count, then the list from index 0 for that many
            // entries. A failed count leaves backUpConfigs null.
            backUpConfigs = null;
            var result = Func0x41.GetCountBackUps(out var count);
            if (result == MB_ErrorCodes.NO_ERROR)
                result = Func0x41.GetListBackUps(0, count, out backUpConfigs);

            return result;
        }
        #endregion
    }
}
