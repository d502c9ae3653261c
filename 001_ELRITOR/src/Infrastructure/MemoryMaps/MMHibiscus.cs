/*
 * Reads and writes a device's Modbus holding-register map through one ModbusClient, turning
 * register words into out values, flags, numbers and passed-in models, and sending single command
 * words. Most map addresses go through GetActualAddressCardData, so the value of versionCardData
 * at call time decides whether they are used as is or shifted into the 0xFDE0..0xFE5A window; a
 * few blocks such as 0xA200, 0xA401, 0xFF00..0xFF90 and 0x0EA0 are read at fixed addresses.
 * Command methods write different command words to map register 0x0001. Journal, user, security,
 * search, calibration, backup and port-log work is handed to the UserFunc in Func0x41, which is
 * built over the same client; DownloadLogsInRange and DownloadSyncLogsInRange split long journal
 * reads into chunks of at most 253 records. Methods mostly return MB_ErrorCodes and leave their
 * defaults in place when a read fails.
 */
using ELRITOR.Infrastructure.MemoryMaps.Func0x41;
using ELRITOR.Infrastructure.MemoryMaps.Func0x41.UserTypes;
using ELRITOR.Model;
using ELRITOR.Model.HibiscusModels;
using ELRITOR.ModelView.ElritorViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using Helpers;
using ModbusLib;
using ModbusLib.Utility;
using Infrastructure.MemoryMaps.Func0x41;
using NLog;

namespace ELRITOR.Infrastructure.MemoryMaps
{
    public class MMHibiscus : MMBaseDevice
    {
        /// <summary>
        /// Logger defaults to the NLog logger for this class, and within this class it only writes
        /// the trace lines in GetInfoDeviceDiagnostic. The constructor hands the client to the base
        /// class and also wraps it in a UserFunc, so the direct register reads here and the
        /// Func0x41 calls use one connection.
        /// </summary>
        public Logger Logger { get; set; } = LogManager.GetCurrentClassLogger(); public MMHibiscus(ModbusClient modbus) : base(modbus)
        {
            Func0x41 = new UserFunc(modbus);
        }

        public const ushort DeviceId = 0x8200;
        /// <summary>
        /// Func0x41 is a public, reassignable field. Some of its methods below get the client
        /// passed in again as an argument, while others take no client argument at all.
        /// </summary>
        public UserFunc Func0x41;

        /* Карта памяти хибискусов */
        public int versionCardData = 0; // версия карты данных запроса 0x4E


        /// <summary>
        /// Reads the device type from register 0x0107. On a failed read, type stays
        /// TypeDevice.Elritor.
        /// </summary>
        public MB_ErrorCodes GetTypeDeviсе(out TypeDevice type)
        {
            type = TypeDevice.Elritor;

            // Тип
            ushort startAddress = 0x0107;
            ushort countRegisters = 1;
            // The register holds one 16-bit word. The cast to TypeDevice accepts any value,
            // including one with no named member, because C# enum casts do no range check.
            MB_ErrorCodes mb_error = modbus.ReadHoldingRegisters(GetActualAddressCardData(startAddress), countRegisters, out byte[] data);

            if (mb_error == MB_ErrorCodes.NO_ERROR)
            {
                type = (TypeDevice)ModbusConvert.ToUInt16(data, 0, SwapFormat.LittleEndianByteSwap);
            }
            return mb_error;
        }

        /// <summary>
        /// Reads two words from 0x0124 and returns true when bit 10 or bit 14 of the first, or bit
        /// 8 of the second, is set. These are the same bits that GetInfoDeviceDiagnostic maps to
        /// ConfigFileFault, InputLineErrorSignal and HardwareConfigFault. A failed read, a null
        /// reply or one shorter than 4 bytes returns false, so a communication error looks the same
        /// as no fault to the caller.
        /// </summary>
        public bool HasDiagnosticFaultForcingDefaultType()
        {
            // Попытка прочитать часть байт вне области диагностического запроса (0x0124..0x012D)
            ushort startAddress = 0x0124; // 292
            ushort countRegisters = 2;
            MB_ErrorCodes mb_error = modbus.ReadHoldingRegisters(GetActualAddressCardData(startAddress), countRegisters, out byte[] data);
            if (mb_error != MB_ErrorCodes.NO_ERROR || data == null || data.Length < 4)
            {
                return false;
            }
            ushort word1 = ModbusConvert.ToUInt16(data, 0, SwapFormat.LittleEndianByteSwap); // 0x0124
            ushort word2 = ModbusConvert.ToUInt16(data, 2, SwapFormat.LittleEndianByteSwap); // 0x0125

            // Example: word1 0x0400 sets bit 10 and the method returns true. Word1 0x0200 with
            // word2 0x0080 leaves all three tested bits clear and returns false.
            bool bit10 = (word1 & (1 << 10)) != 0;
            bool bit14 = (word1 & (1 << 14)) != 0;
            bool bit8Word2 = (word2 & (1 << 8)) != 0;

            return bit10 || bit14 || bit8Word2;

        }
        /// <summary>
        /// Translates a map address for the current versionCardData. Version 0 returns the address
        /// unchanged. Version 1 moves each listed range by its own offset, so the translated map
        /// runs contiguously from 0xFDE0 to 0xFE5A, with 0x0131 and 0x0139..0x013F left out. It
        /// also turns 0x0001 and 0x0002 into 0xFFFE and 0xFFFF. Under version 1 any other address
        /// gives 0, and so does any versionCardData other than 0 or 1.
        /// </summary>
        public ushort GetActualAddressCardData(ushort address)
        {
            if (versionCardData == 0)
            {
                return address;
            }
            else if (versionCardData == 1) // Пересчет адреса для карты данных запроса 0x4E
            {
                // The first case's three conditions together cover all of 0x0100..0x0130, so
                // 0x0123 becomes 0xFE03 and 0x0126 becomes 0xFE06. For every listed address the
                // sum stays below 0x10000, so the ushort casts never wrap.
                switch (address)
                {
                    // With versionCardData 1 the map is shifted into high addresses: 0x100..0x130
                    // move by 0xFCE0, so 0x0100 becomes 0xFDE0 (where the device search reads the
                    // ID), 0x0107 becomes 0xFDE7 and 0x0130 becomes 0xFE10.
                    case var addr when (addr >= 0x100 && addr <= 0x12B) || (addr == 0x130)|| (addr >= 0x12C && addr <= 0x12F):
                        return (ushort)(address + 0xFCE0);
                    // This block moves by 0xFCDF, one less than the block above, so 0x0132 maps to
                    // 0xFE11 and follows right after the remapped 0x0130.
                    case var addr when (addr >= 0x132 && addr <= 0x138):
                        return (ushort)(address + 0xFCDF);
                    // The 0x140..0x17F block moves by 0xFCD8, so 0x0140 becomes 0xFE18 and 0x017F
                    // becomes 0xFE57.
                    case var addr when (addr >= 0x140 && addr <= 0x17F):
                        return (ushort)(address + 0xFCD8);
                    // 0x1FD..0x1FF move by 0xFC5B and follow right after the remapped 0x017F, so
                    // 0x01FD becomes 0xFE58 and 0x01FF becomes 0xFE5A (where the device search
                    // reads the interface).
                    case 0x1FD:
                        return (ushort)(address + 0xFC5B);
                    case 0x1FE:
                        return (ushort)(address + 0xFC5B);
                    case 0x1FF:
                        return (ushort)(address + 0xFC5B);
                    // Register 0x0001 is the command register that all the single-word command
                    // methods below write to. Under version 1 it goes out as 0xFFFE.
                    case 0x001:
                        return 0xFFFE;
                    case 0x002:
                        return 0xFFFF;
                }
            }
            // This line is reached when no case matched, or when versionCardData is neither 0 nor
            // 1. Callers hand the 0 to the client as the register address.
            return (ushort)0x0;
        }

        public MB_ErrorCodes GetVersionPO(DeviceIdentificationVersionPo deviceIdentificationVersionPo, out VersionPo version)
        {
            // Passes the chosen identification to UserFunc. The parameterless GetVersionPO further
            // down always asks for MainCpuSoftwareVersion.
            return Func0x41.GetVersionPo(deviceIdentificationVersionPo, out version);
        }

        /// <summary>
        /// Reads one register at 0x0101 (0xFDE1 under version 1). The unsigned 16-bit value widens
        /// to int, so serialNum is in the range 0..65535, and it is 0 when the read fails.
        /// </summary>
        public MB_ErrorCodes GetSerialNum(out int serialNum)
        {
            serialNum = 0;
            // Серийный номер
            ushort startAddress = 0x0101;
            ushort countRegisters = 1;
            MB_ErrorCodes mb_error = modbus.ReadHoldingRegisters(GetActualAddressCardData(startAddress), countRegisters, out byte[] data);

            if (mb_error == MB_ErrorCodes.NO_ERROR)
            {
                serialNum = ModbusConvert.ToUInt16(data, 0, SwapFormat.LittleEndianByteSwap);
            }

            return mb_error;
        }

        /// <summary>
        /// Closes the client and reports NO_ERROR without looking at any outcome of Disconnect.
        /// </summary>
        public MB_ErrorCodes DisconectModbus()
        {
            modbus.Disconnect();
            return MB_ErrorCodes.NO_ERROR;
        }

        /// <summary>
        /// numInterface stays 0xFFFF when the read fails. Otherwise it holds the raw word from
        /// 0x01FF.
        /// </summary>
        public MB_ErrorCodes GetConnectionTypeFromDevice(out ushort numInterface)
        {
            numInterface = 0xFFFF;
            ushort startAddress = 0x01FF;
            ushort countRegisters = 1;
            MB_ErrorCodes mb_error = modbus.ReadHoldingRegisters(GetActualAddressCardData(startAddress), countRegisters, out byte[] data);

            if (mb_error == MB_ErrorCodes.NO_ERROR)
            {
                numInterface = ModbusConvert.ToUInt16(data, 0, SwapFormat.LittleEndianByteSwap);
            }
            return mb_error;
        }

        /// <summary>
        /// Reads eight registers at 0x0100. A reply that is not exactly 16 bytes returns
        /// ILLEGAL_DATA_LENGTH, and mM_AboutDevice is left at its defaults.
        /// </summary>
        public MB_ErrorCodes ReadInfoAboutDevice(out MM_AboutDevice mM_AboutDevice)
        {
            // The 16 bytes are laid out as follows: 0 type, 2 serial number, 4 production date, 8
            // Version_65Func, 10 VersionBFPO, 12 software date and 14 Sybtype. Bytes 6..7 are not
            // decoded into any field.
            mM_AboutDevice = new MM_AboutDevice();

            ushort startAddress = 0x0100;
            ushort countRegisters = 8;
            MB_ErrorCodes modbusError = modbus.ReadHoldingRegisters(GetActualAddressCardData(startAddress), countRegisters, out byte[] data);
            if (modbusError == MB_ErrorCodes.NO_ERROR)
            {
                if (data.Length != 16)
                {
                    return MB_ErrorCodes.ILLEGAL_DATA_LENGTH;
                }

                mM_AboutDevice.Type = ModbusConvert.ToUInt16(data, 0, SwapFormat.LittleEndianByteSwap);
                mM_AboutDevice.SerialNum = ModbusConvert.ToUInt16(data, 2, SwapFormat.LittleEndianByteSwap);
                ushort date = ModbusConvert.ToUInt16(data, 4, SwapFormat.LittleEndianByteSwap);
                // The production date keeps the month in the top 4 bits and the year in the low 12
                // bits, so 0x2010 gives month 2 and year 16. GetDateofManufacture decodes the same
                // word on its own.
                mM_AboutDevice.ProductDate_M = ((ushort)((date & 0xF000) >> 12));
                mM_AboutDevice.ProductDate_Y = ((ushort)(date & 0x0FFF));
                mM_AboutDevice.Version_65Func = ModbusConvert.ToUInt16(data, 8, SwapFormat.LittleEndianByteSwap);
                mM_AboutDevice.VersionBFPO = ModbusConvert.ToUInt16(data, 10, SwapFormat.LittleEndianByteSwap);
                date = ModbusConvert.ToUInt16(data, 12, SwapFormat.LittleEndianByteSwap);
                // The software date keeps the day in bits 11..15, the month in bits 7..10 and the
                // year in bits 0..6, so the year ranges from 0 to 127. Example: 0x0A8A gives day
                // 1, month 5 and year 10.
                mM_AboutDevice.PoDate_D = ((ushort)((date & 0xF800) >> 11));
                mM_AboutDevice.PoDate_M = ((ushort)((date & 0x0780) >> 7));
                mM_AboutDevice.PoDate_Y = ((ushort)(date & 0x007F));
                mM_AboutDevice.Sybtype = ModbusConvert.ToUInt16(data, 14, SwapFormat.LittleEndianByteSwap);
            }
            return modbusError;

        }

        /// <summary>
        /// Writes command word 0xA0C1 to command register 0x0001 (0xFFFE under version 1). The
        /// outcome comes back only as the error code.
        /// </summary>
        public MB_ErrorCodes SetConnectionUSPDandELRITOR()
        {
            ushort address = 0x0001;
            ushort cmd = 0xA0C1;
            return modbus.WriteSingleRegisters(GetActualAddressCardData(address), cmd);
        }

        /// <summary>
        /// Journal queries go through UserFunc. The two GetUpdatedMessageLog overloads below are
        /// chosen by the element type of the out collection: EventMessageElement or
        /// EventSyncJournalElement.
        /// </summary>
        public MB_ErrorCodes GetEventLogInfo(TypeJournal typeJournal, out InfoJournal infoJournal)
        {
            return Func0x41.GetEventLogInfo(modbus, typeJournal, out infoJournal);
        }

        /// <summary>
        /// Reads one chunk of plain event records. DownloadLogsInRange calls the same UserFunc
        /// method repeatedly to cover longer ranges.
        /// </summary>
        public MB_ErrorCodes GetUpdatedMessageLog(TypeJournal typeJournal, uint recordNumber, uint countNumbers, ulong lastRecordNum, out ObservableCollection<EventMessageElement> eventMessageElement)
        {
            return Func0x41.GetEventLog(typeJournal, recordNumber, countNumbers, lastRecordNum, out eventMessageElement);
        }

        public MB_ErrorCodes GetUpdatedMessageLog(TypeJournal typeJournal, uint recordNumber, uint countNumbers, ulong lastRecordNum, out ObservableCollection<EventSyncJournalElement> eventMessageElement)
        {
            return Func0x41.GetEventSyncLog(modbus, typeJournal, recordNumber, countNumbers, lastRecordNum, out eventMessageElement);
        }

        /// <summary>
        /// Writes the password as seven registers starting at 0x0132. The UTF-8 bytes are taken in
        /// pairs, the first byte going into the low half. Example: "ab" gives 0x6261.
        /// </summary>
        public MB_ErrorCodes SetAccesLevel(string pass)
        {
            // Example: a 15-byte password is padded to 16 bytes and the loop stops after 7
            // registers, so bytes 14 and 15 are dropped. Characters outside ASCII take two or more
            // UTF-8 bytes each, so fewer of them fit into the seven registers.
            ushort address = 0x0132;
            ushort[] regs = new ushort[7];
            byte[] arrayByte = Encoding.UTF8.GetBytes(pass);
            // An odd trailing byte is padded with a zero byte; bytes past 14 are not sent.
            Array.Resize(ref arrayByte, arrayByte.Length + arrayByte.Length % 2);
            for (int i = 0; i < Math.Min(arrayByte.Length / 2, regs.Length); i++)
            {
                regs[i] = ModbusConvert.ToUInt16(new byte[] { arrayByte[i * 2 + 1], arrayByte[i * 2] }, 0, SwapFormat.LittleEndianByteSwap);
            }

            // Registers after the last filled pair stay zero, because new ushort[] already holds
            // zeros. When the password fills all seven registers, the loop starts at or past 7 and
            // does nothing. An empty password writes seven zero registers.
            for (int j = arrayByte.Length / 2; j < 7; j++)
            {
                regs[j] = 0;
            }
            // All seven registers go out in one multiple-register write, so a shorter password
            // also clears the registers left over from a longer one.
            return modbus.WriteMultipleRegisters(address, regs);
        }

        /// <summary>
        /// accessLevel is assigned on both paths because it is an out parameter. A failed read
        /// gives 0.
        /// </summary>
        public MB_ErrorCodes GetAccessLevel(out ushort accessLevel)
        {
            // Уровень доступа
            ushort startAddress = 0x0130;
            ushort countRegisters = 1;

            MB_ErrorCodes mb_error = modbus.ReadHoldingRegisters(GetActualAddressCardData(startAddress), countRegisters, out byte[] data);

            if (mb_error == MB_ErrorCodes.NO_ERROR)
            {
                accessLevel = ModbusConvert.ToUInt16(data, 0, SwapFormat.LittleEndianByteSwap);
                return mb_error;
            }
            accessLevel = 0;
            return mb_error;
        }

        /// <summary>
        /// Starts at RestartCode.Unknown and keeps it if the read fails. A successful read casts
        /// the raw word from 0x011B (0xFDFB under version 1) without checking that it names a
        /// RestartCode member.
        /// </summary>
        public MB_ErrorCodes GetCodeRestart(out RestartCode codeRestart)
        {
            codeRestart = RestartCode.Unknown;

            // Код перезапуска
            ushort startAddress = 0x011B;
            ushort countRegisters = 1;

            MB_ErrorCodes mb_error = modbus.ReadHoldingRegisters(GetActualAddressCardData(startAddress), countRegisters, out byte[] data);

            if (mb_error == MB_ErrorCodes.NO_ERROR)
            {
                codeRestart = (RestartCode)ModbusConvert.ToUInt16(data, 0, SwapFormat.LittleEndianByteSwap);
            }

            return mb_error;
        }

        /// <summary>
        /// User management is delegated to UserFunc along with the client. Names, passwords and
        /// access codes are passed through unchanged, and this class does no checking or encoding
        /// of them.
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
        public MB_ErrorCodes EnterPasswordForSession(string nameUser, string passUser, out AnswerForEnterPass answer)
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
        public MB_ErrorCodes ReadCurrentUserData(out UserData0x41 userData)
        {
            return Func0x41.ReadCurrentUserData(modbus, out userData);
        }
        public MB_ErrorCodes ReadUserData(string name, out ObservableCollection<UserData0x41> userDataList)
        {
            return Func0x41.ReadUserData(modbus, name, out userDataList);
        }
        public MB_ErrorCodes ChangeNameUser(string pastNameUser, string newNameUser)
        {
            return Func0x41.ChangeNameUser(modbus, pastNameUser, newNameUser);
        }

        /// <summary>
        /// Security settings are passed to UserFunc as an InformationSecurity model.
        /// SetSecuritySettings takes one in, and GetSecuritySettings returns one through its out
        /// parameter.
        /// </summary>
        public MB_ErrorCodes SetSecuritySettings(InformationSecurity informationSecurity)
        {
            return Func0x41.SetSecuritySettings(modbus, informationSecurity);
        }

        public MB_ErrorCodes GetSecuritySettings(out InformationSecurity informationSecurity)
        {
            return Func0x41.GetSecuritySettings(modbus, out informationSecurity);
        }

        /// <summary>
        /// The port list and commandSearch go to UserFunc as given. GetDevicesFromSearchedPorts
        /// returns the raw reply bytes from UserFunc for the caller to parse.
        /// </summary>
        public MB_ErrorCodes StartStopSearchOnPorts(ObservableCollection<PortsAndRangeOfAdress> ports, bool commandSearch)
        {
            return Func0x41.StartStopSearchOnPorts(modbus, ports, commandSearch);
        }

        public MB_ErrorCodes GetDevicesFromSearchedPorts(ObservableCollection<PortsAndRangeOfAdress> ports, out byte[] data)
        {
            return Func0x41.GetDevicesFromSearchedPorts(modbus, ports, out data);
        }

        /// <summary>
        /// Fills the given NetInterfaces through UserFunc, with no client argument.
        /// </summary>
        public MB_ErrorCodes GetStateNetInterfaces(NetInterfaces netInterfaces)
        {
            return Func0x41.GetStateNetInterfaces(netInterfaces);
        }

        /// <summary>
        /// version defaults to 1 in both signal calls and is handed to UserFunc unchanged.
        /// </summary>
        public MB_ErrorCodes GetStateSignalsFromDevices(List<SignalsToRead> signals, byte version = 1)
        {
            return Func0x41.GetStateSignalsFromDevices(modbus, signals, version);
        }

        public MB_ErrorCodes SetStateSignalsFromDevices(SignalsToWrite signal, byte version = 1)
        {
            return Func0x41.SetStateSignalsFromDevices(modbus, signal, version);
        }

        /// <summary>
        /// numberExtModule defaults to 1. Both collections are passed to UserFunc for reading and
        /// for writing calibration.
        /// </summary>
        public MB_ErrorCodes ReadCalibrationFromExtModule(ObservableCollection<FKIKAInputs> FKIKAInputs, ObservableCollection<FKIKAOutput> FKIKAOutputs, uint numberExtModule = 1)
        {
            return Func0x41.ReadCalibrationFromExtModule(modbus, FKIKAInputs, FKIKAOutputs, numberExtModule);
        }

        public MB_ErrorCodes WriteCalibrationToExtModule(ObservableCollection<FKIKAInputs> FKIKAInputs, ObservableCollection<FKIKAOutput> FKIKAOutputs, uint numberExtModule = 1)
        {
            return Func0x41.WriteCalibrationToExtModule(modbus, FKIKAInputs, FKIKAOutputs, numberExtModule);
        }

        /// <summary>
        /// The arguments reach UserFunc in a different order from this method's parameters: there,
        /// flagScan comes before timeSearch.
        /// </summary>
        public MB_ErrorCodes StartSearchSignalsOnDevice(byte numInterface, uint deviceAddress, uint deviceAddressASDU, byte timeSearch, byte flagScan = 1)
        {
            return Func0x41.StartSearchSignalsOnDevice(modbus, numInterface, deviceAddress, deviceAddressASDU, flagScan, timeSearch);
        }

        public MB_ErrorCodes GetSignals101FromSearchedPorts(byte numInterface, out byte[] data)
        {
            return Func0x41.GetSignals101FromSearchedPorts(modbus, numInterface, out data);
        }

        public MB_ErrorCodes ReadFCandCSettingsValues(FCandCModel fCandCModel)
        {
            return Func0x41.ReadFCandCSettingsValues(modbus, fCandCModel);
        }

        /// <summary>
        /// versionStruct defaults to 1 and typeDevice to 0x0D. Both are forwarded as given.
        /// </summary>
        public MB_ErrorCodes WriteSerialNumAndDate(uint serialNum, byte versionStruct = 1, byte typeDevice = 0x0D)
        {
            return Func0x41.WriteSerialNumAndDate(modbus, serialNum, versionStruct, typeDevice);
        }

        /// <summary>
        /// Downloads a record range in several requests. It first asks GetEventLogInfo for the
        /// journal's record count, then clamps the range to it. It then fetches chunks of at most
        /// 253 records in order and appends them to one collection. The collection is null on any
        /// failure and empty when the range is out of bounds.
        /// </summary>
        public MB_ErrorCodes DownloadLogsInRange(TypeJournal typeJournal, uint startRecord, uint recordsCount, ulong lastRecordNum, out ObservableCollection<EventMessageElement> eventMessageElements)
        {
            eventMessageElements = null;

            // Получаем информацию о журнале
            MB_ErrorCodes result = Func0x41.GetEventLogInfo(modbus, typeJournal, out InfoJournal infoJournal);
            // If the info call reports NO_ERROR but yields null, the method returns NO_ERROR while
            // eventMessageElements is still null, so callers need to check the collection as well.
            if (result != MB_ErrorCodes.NO_ERROR || infoJournal == null)
            {
                return result;
            }

            // Проверяем, что запрашиваемый диапазон находится в пределах доступных записей
            if (startRecord >= infoJournal.CountRecord || recordsCount == 0)
            {
                // A start at or past CountRecord, or a zero count, returns EXTENDED_USER_ERROR
                // with an empty collection rather than null. Example: CountRecord 100 with
                // startRecord 100 ends here.
                eventMessageElements = new ObservableCollection<EventMessageElement>();
                return MB_ErrorCodes.EXTENDED_USER_ERROR;
            }

            // Ограничиваем количество записей, если запрошено больше чем доступно
            recordsCount = Math.Min(recordsCount, infoJournal.CountRecord - startRecord);
            // After clamping, CountRecord 1000, start 900 and a request for 500 give 100 records
            // in one request. Starting at 0, 600 records give ceil(600/253) = 3 requests: 253
            // records from 0, 253 from 253 and 94 from 506.
            uint maxRecordSize = 253;
            // Рассчитываем количество запросов
            uint numRequestForDown = (recordsCount + maxRecordSize - 1) / maxRecordSize;
            eventMessageElements = new ObservableCollection<EventMessageElement>();

            for (uint i = 0; i < numRequestForDown; i++)
            {
                uint recordNumber = startRecord + i * maxRecordSize;
                // Inside the loop, i * maxRecordSize is always less than recordsCount, so the uint
                // subtraction never wraps and the last chunk gets the remainder, which is at least
                // 1.
                uint countNumbers = Math.Min(maxRecordSize, recordsCount - i * maxRecordSize);

                // lastRecordNum is passed unchanged to every chunk.
                result = Func0x41.GetEventLog(typeJournal, recordNumber, countNumbers, lastRecordNum, out ObservableCollection<EventMessageElement> partElements);

                if (result != MB_ErrorCodes.NO_ERROR)
                {
                    // A failing chunk throws away the records already gathered and returns that
                    // chunk's error with a null collection.
                    eventMessageElements = null;
                    return result;
                }

                foreach (var item in partElements)
                {
                    eventMessageElements.Add(item);
                }
            }

            return MB_ErrorCodes.NO_ERROR;
        }

        /// <summary>
        /// Uses the same range checks and 253-record chunking as DownloadLogsInRange, but fetches
        /// the chunks with GetEventSyncLog. The record count still comes from GetEventLogInfo for
        /// the same journal type.
        /// </summary>
        public MB_ErrorCodes DownloadSyncLogsInRange(TypeJournal typeJournal, uint startRecord, uint recordsCount, ulong lastRecordNum, out ObservableCollection<EventSyncJournalElement> eventMessageElements)
        {
            eventMessageElements = null;

            // Получаем информацию о журнале
            MB_ErrorCodes result = Func0x41.GetEventLogInfo(modbus, typeJournal, out InfoJournal infoJournal);
            if (result != MB_ErrorCodes.NO_ERROR || infoJournal == null)
            {
                return result;
            }

            // Проверяем, что запрашиваемый диапазон находится в пределах доступных записей
            if (startRecord >= infoJournal.CountRecord || recordsCount == 0)
            {
                // As in DownloadLogsInRange, an out-of-range start or a zero count gives an empty
                // collection together with EXTENDED_USER_ERROR.
                eventMessageElements = new ObservableCollection<EventSyncJournalElement>();
                return MB_ErrorCodes.EXTENDED_USER_ERROR;
            }

            // Ограничиваем количество записей, если запрошено больше чем доступно
            recordsCount = Math.Min(recordsCount, infoJournal.CountRecord - startRecord);
            uint maxRecordSize = 253;
            // Рассчитываем количество запросов
            uint numRequestForDown = (recordsCount + maxRecordSize - 1) / maxRecordSize;
            eventMessageElements = new ObservableCollection<EventSyncJournalElement>();

            for (uint i = 0; i < numRequestForDown; i++)
            {
                uint recordNumber = startRecord + i * maxRecordSize;
                uint countNumbers = Math.Min(maxRecordSize, recordsCount - i * maxRecordSize);

                result = Func0x41.GetEventSyncLog(modbus, typeJournal, recordNumber, countNumbers, lastRecordNum, out ObservableCollection<EventSyncJournalElement> partElements);

                if (result != MB_ErrorCodes.NO_ERROR)
                {
                    // A failed chunk drops everything gathered so far and returns null, as in the
                    // plain-log version.
                    eventMessageElements = null;
                    return result;
                }

                foreach (var item in partElements)
                {
                    eventMessageElements.Add(item);
                }
            }

            return MB_ErrorCodes.NO_ERROR;
        }

        /// <summary>
        /// Updates the given model in two reads. The first reads fault flags from four registers at
        /// 0x0123, and the second reads matching error counters from 43 registers at 0x0140.
        /// UpdateData is called only after both reads succeed with the expected lengths.
        /// </summary>
        public MB_ErrorCodes GetInfoDeviceDiagnostic(DiagnosticsHibiscus diagnostics)
        {
            Logger.Trace("Запрос 390-393");
            ushort startAddress = 0x0123;
            ushort countRegisters = 0x0004;

            MB_ErrorCodes modbusError = modbus.ReadHoldingRegisters(GetActualAddressCardData(startAddress), countRegisters, out byte[] data);

            if (modbusError != MB_ErrorCodes.NO_ERROR)
            {
                return modbusError;
            }

            if (data.Length != 8)
            {
                return MB_ErrorCodes.ILLEGAL_DATA_LENGTH;
            }
            Logger.Trace("Запрос 390-393 без ошибок");
            // word01, word23 and word45 are the words at 0x0123, 0x0124 and 0x0125. The fourth
            // word, 0x0126, is the status word that GetStateFKIK and the getters after it test.
            ushort word01 = ModbusConvert.ToUInt16(data, 0, SwapFormat.LittleEndianByteSwap);
            ushort word23 = ModbusConvert.ToUInt16(data, 2, SwapFormat.LittleEndianByteSwap);
            ushort word45 = ModbusConvert.ToUInt16(data, 4, SwapFormat.LittleEndianByteSwap);
            ushort word67 = ModbusConvert.ToUInt16(data, 6, SwapFormat.LittleEndianByteSwap);

            // Only bits 11..15 of word01 carry flags here. Each flag is one bit tested with a
            // shifted mask.
            diagnostics.MasterCrystalOscillatorFault = (word01 & (1 << 11)) != 0;
            diagnostics.EmmcWriteProtection = (word01 & (1 << 12)) != 0;
            diagnostics.NandMmcChipFault = (word01 & (1 << 13)) != 0;
            diagnostics.RealTimeClockFault = (word01 & (1 << 14)) != 0;
            diagnostics.ConfigFileVersionFault = (word01 & (1 << 15)) != 0;

            diagnostics.CalibrationParamsNotSet = (word23 & (1 << 0)) != 0;
            diagnostics.QuartzResonatorAuxFault = (word23 & (1 << 2)) != 0;
            diagnostics.IncorrectDateTime = (word23 & (1 << 6)) != 0;
            diagnostics.VersionSettingsIncorrect = (word23 & (1 << 8)) != 0;
            diagnostics.NonVolatileMemoryFault = (word23 & (1 << 9)) != 0;
            diagnostics.ConfigFileFault = (word23 & (1 << 10)) != 0;
            diagnostics.InputLineErrorSignal = (word23 & (1 << 14)) != 0;
            diagnostics.FaultExtModule = (word23 & (1 << 15)) != 0;

            diagnostics.FailureExtModule = (word45 & (1 << 0)) != 0;
            diagnostics.MasterAuxCommErrorMaster = (word45 & (1 << 2)) != 0;
            diagnostics.MasterAuxCommErrorAux = (word45 & (1 << 3)) != 0;
            diagnostics.SdramFault = (word45 & (1 << 5)) != 0;
            diagnostics.HardwareConfigFault = (word45 & (1 << 8)) != 0;
            diagnostics.T113CommFault = (word45 & (1 << 9)) != 0;
            diagnostics.ConfigDifferent = (word45 & (1 << 10)) != 0;


            Logger.Trace("Запрос 0x03A0-0x03С9");
            // Each counter is at register index 16*k + b, where b is the flag's bit and k is 0, 1
            // or 2 for word01, word23 or word45. The byte offset is twice that index. For example,
            // ConfigFileFault, bit 10 of word23, is index 26 at byte 52. The last counter,
            // ConfigDifferent at bit 10 of word45, is index 42 at byte 84, which is why 43
            // registers are read. Under version 1 the read starts at 0xFE18.
            startAddress = 0x0140;
            countRegisters = 0x002B;
            modbusError = modbus.ReadHoldingRegisters(GetActualAddressCardData(startAddress), countRegisters, out data);

            if (modbusError != MB_ErrorCodes.NO_ERROR)
            {
                // If this second read fails, the flags above are already written into diagnostics
                // while the counters keep their old values and UpdateData is not called.
                return modbusError;
            }

            if (data.Length != 86)
            {
                return MB_ErrorCodes.ILLEGAL_DATA_LENGTH;
            }
            Logger.Trace("Запрос 0x03A0-0x03С9 без ошибок");

            // The counters are decoded with SwapFormat.BigEndian, unlike the flag words above,
            // which use LittleEndianByteSwap.
            diagnostics.MasterCrystalOscillatorErrorCount = ModbusConvert.ToUInt16(data, 22, SwapFormat.BigEndian);
            diagnostics.EmmcWriteProtectionErrorCount = ModbusConvert.ToUInt16(data, 24, SwapFormat.BigEndian);
            diagnostics.NandMmcChipErrorCount = ModbusConvert.ToUInt16(data, 26, SwapFormat.BigEndian);
            diagnostics.RealTimeClockErrorCount = ModbusConvert.ToUInt16(data, 28, SwapFormat.BigEndian);
            diagnostics.ConfigFileVersionMismatchCount = ModbusConvert.ToUInt16(data, 30, SwapFormat.BigEndian);
            diagnostics.CalibrationParamsNotSetCount = ModbusConvert.ToUInt16(data, 32, SwapFormat.BigEndian);
            diagnostics.QuartzResonatorAuxFaultCount = ModbusConvert.ToUInt16(data, 36, SwapFormat.BigEndian);
            diagnostics.IncorrectDateTimeErrorCount = ModbusConvert.ToUInt16(data, 44, SwapFormat.BigEndian);
            diagnostics.VersionSettingsIncorrectCount = ModbusConvert.ToUInt16(data, 48, SwapFormat.BigEndian);
            diagnostics.NonVolatileMemoryFaultCount = ModbusConvert.ToUInt16(data, 50, SwapFormat.BigEndian);
            diagnostics.ConfigFileFaultCount = ModbusConvert.ToUInt16(data, 52, SwapFormat.BigEndian);
            diagnostics.InputLineErrorCount = ModbusConvert.ToUInt16(data, 60, SwapFormat.BigEndian);
            diagnostics.FaultExtModuleCount = ModbusConvert.ToUInt16(data, 62, SwapFormat.BigEndian);
            diagnostics.FailureExtModuleCount = ModbusConvert.ToUInt16(data, 64, SwapFormat.BigEndian);
            diagnostics.MasterAuxCommErrorMasterSideCount = ModbusConvert.ToUInt16(data, 68, SwapFormat.BigEndian);
            diagnostics.MasterAuxCommErrorAuxSideCount = ModbusConvert.ToUInt16(data, 70, SwapFormat.BigEndian);
            diagnostics.SdramChipErrorCount = ModbusConvert.ToUInt16(data, 74, SwapFormat.BigEndian);
            diagnostics.HardwareConfigErrorCount = ModbusConvert.ToUInt16(data, 80, SwapFormat.BigEndian);
            diagnostics.T113CommFaultCount = ModbusConvert.ToUInt16(data, 82, SwapFormat.BigEndian);
            diagnostics.ConfigDifferentCount = ModbusConvert.ToUInt16(data, 84, SwapFormat.BigEndian);


            // UpdateData runs only after every flag and counter has been set.
            diagnostics.UpdateData();
            return modbusError;
        }


        /// <summary>
        /// Returns 256 flags from 16 registers, with bit j of register i placed at index i*16+j.
        /// For example, bit 3 of the second register lands at index 19. A failed read or a null
        /// reply returns all false, and no error code reaches the caller.
        /// </summary>
        public bool[] GetStateFLDO()
        {

            // 2.1 Запрос на чтение состояния ДО (Адрес 0xA401, 16 регистров)
            bool[] fLDO = new bool[256];
            // 0xA401 lies outside the data map, so it is read as is, without translation, like
            // 0xA200 in GetStateFLAO.
            ushort doStateAddress = 0xA401;
            ushort doStateCount = 16;

            if (modbus.ReadHoldingRegisters(doStateAddress, doStateCount, out byte[] doStateResponse) == MB_ErrorCodes.NO_ERROR && doStateResponse != null)
            {
                for (int i = 0; i < 16; i++)
                {
                    ushort word = ModbusConvert.ToUInt16(doStateResponse, i * 2, SwapFormat.LittleEndianByteSwap);
                    for (int j = 0; j < 16; j++)
                    {
                        fLDO[i * 16 + j] = (word & (1 << j)) != 0;
                    }
                }
            }

            return fLDO;

        }

        /// <summary>
        /// Sends command word 0xA0A1 to command register 0x0001 (0xFFFE under version 1).
        /// </summary>
        public MB_ErrorCodes RebootWithFKIK()
        {
            ushort address = 0x0001;
            ushort cmd = 0xA0A1;
            return modbus.WriteSingleRegisters(GetActualAddressCardData(address), cmd);
        }

        /// <summary>
        /// Sends 0xA0A0 alone. ExitFKIKWithSave sends the same word as its second step.
        /// </summary>
        public MB_ErrorCodes ExitFKIKWithoutSave()
        {
            ushort address = 0x0001;
            ushort cmd = 0xA0A0;
            return modbus.WriteSingleRegisters(GetActualAddressCardData(address), cmd);
        }

        /// <summary>
        /// Sends 0xA0B3 first and then 0xA0A0. If the first write fails, the second is not sent and
        /// the first error is returned.
        /// </summary>
        public MB_ErrorCodes ExitFKIKWithSave()
        {
            ushort address = 0x0001;
            ushort cmd = 0xA0B3;
            var resExitFKIK = modbus.WriteSingleRegisters(GetActualAddressCardData(address), cmd);
            if (resExitFKIK != MB_ErrorCodes.NO_ERROR)
            {
                return resExitFKIK;
            }

            cmd = 0xA0A0;
            resExitFKIK = modbus.WriteSingleRegisters(GetActualAddressCardData(address), cmd);
            return resExitFKIK;
        }

        /// <summary>
        /// GetStateFKIK, GetStateExtModule, GetStateExtModuleEMMC and GetStateBaseEMMC each read
        /// register 0x0126 (0xFE06 under version 1) and test one bit with masks 0x0002, 0x0080,
        /// 0x0100 and 0x0200. Example: a word of 0x0082 makes both this method and
        /// GetStateExtModule report true. A reply shorter than 2 bytes leaves false while NO_ERROR
        /// is returned.
        /// </summary>
        public MB_ErrorCodes GetStateFKIK(out bool isFunctionalControlEnabled)
        {
            isFunctionalControlEnabled = false;
            ushort faultStatusAddress = 0x0126; // 294
            ushort faultStatusCount = 1;

            MB_ErrorCodes mb_error = modbus.ReadHoldingRegisters(GetActualAddressCardData(faultStatusAddress), faultStatusCount, out byte[] statusBytes);
            if (mb_error == MB_ErrorCodes.NO_ERROR)
            {
                if (statusBytes.Length >= 2)
                {
                    ushort word = ModbusConvert.ToUInt16(statusBytes, 0, SwapFormat.LittleEndianByteSwap);
                    isFunctionalControlEnabled = (word & 0x0002) != 0; // 1 бит
                }
            }

            return mb_error;
        }

        /// <summary>
        /// Same read and checks as GetStateFKIK; only the mask differs.
        /// </summary>
        public MB_ErrorCodes GetStateExtModule(out bool isFunctionalControlEnabled)
        {
            isFunctionalControlEnabled = false;
            ushort faultStatusAddress = 0x0126; // 294
            ushort faultStatusCount = 1;

            MB_ErrorCodes mb_error = modbus.ReadHoldingRegisters(GetActualAddressCardData(faultStatusAddress), faultStatusCount, out byte[] statusBytes);
            if (mb_error == MB_ErrorCodes.NO_ERROR)
            {
                if (statusBytes.Length >= 2)
                {
                    ushort word = ModbusConvert.ToUInt16(statusBytes, 0, SwapFormat.LittleEndianByteSwap);
                    isFunctionalControlEnabled = (word & 0x0080) != 0; // 7 бит
                }
            }

            return mb_error;
        }

        /// <summary>
        /// This method and GetStateBaseEMMC test neighbouring bits 8 and 9 of the same word.
        /// ClearEMMCExtModule and ClearEMMCBase send 0x4F52 and 0x4F51 to the command register.
        /// </summary>
        public MB_ErrorCodes GetStateExtModuleEMMC(out bool stateEMMCClearing)
        {
            stateEMMCClearing = false;
            ushort faultStatusAddress = 0x0126; // 294
            ushort faultStatusCount = 1;

            MB_ErrorCodes mb_error = modbus.ReadHoldingRegisters(GetActualAddressCardData(faultStatusAddress), faultStatusCount, out byte[] statusBytes);
            if (mb_error == MB_ErrorCodes.NO_ERROR)
            {
                if (statusBytes.Length >= 2)
                {
                    ushort word = ModbusConvert.ToUInt16(statusBytes, 0, SwapFormat.LittleEndianByteSwap);
                    stateEMMCClearing = (word & 0x0100) != 0; // 8 бит
                }
            }

            return mb_error;
        }

        /// <summary>
        /// Same read and checks as the three getters above, testing mask 0x0200.
        /// </summary>
        public MB_ErrorCodes GetStateBaseEMMC(out bool stateEMMCClearing)
        {
            stateEMMCClearing = false;
            ushort faultStatusAddress = 0x0126; // 294
            ushort faultStatusCount = 1;

            MB_ErrorCodes mb_error = modbus.ReadHoldingRegisters(GetActualAddressCardData(faultStatusAddress), faultStatusCount, out byte[] statusBytes);
            if (mb_error == MB_ErrorCodes.NO_ERROR)
            {
                if (statusBytes.Length >= 2)
                {
                    ushort word = ModbusConvert.ToUInt16(statusBytes, 0, SwapFormat.LittleEndianByteSwap);
                    stateEMMCClearing = (word & 0x0200) != 0; // 9 бит
                }
            }

            return mb_error;
        }

        /// <summary>
        /// Start and stop are the paired command words 0xA0A2 and 0xA0A3 on register 0x0001.
        /// </summary>
        public MB_ErrorCodes StartAutoTestDiods()
        {
            ushort address = 0x0001;
            ushort cmd = 0xA0A2;
            return modbus.WriteSingleRegisters(GetActualAddressCardData(address), cmd);
        }

        public MB_ErrorCodes StopAutoTestDiods()
        {
            ushort address = 0x0001;
            ushort cmd = 0xA0A3;
            return modbus.WriteSingleRegisters(GetActualAddressCardData(address), cmd);
        }

        /// <summary>
        /// Reads 512 registers from 0xA200 in 5 requests: four of 124 and a last one of 16. The
        /// address is used as is, without translation, and a failed chunk leaves its entries at 0.
        /// </summary>
        public float[] GetStateFLAO()
        {
            // 5.3. Запрос чтения состояния FLAO (Адрес 0xA200, 512 регистров) Таблица 30
            float[] fLAO = new float[256];
            // Request n starts at 0xA200 + 124*n, which gives 0xA200, 0xA27C, 0xA2F8, 0xA374 and
            // 0xA3F0.
            ushort FLAOStateAddress = 0xA200;
            int numReg = 5;
            for (int numRequest = 0; numRequest < numReg; numRequest++)
            {
                // 124 registers per request stays within the Modbus limit of 125 registers for a
                // single holding-register read and keeps each float within one request.
                ushort dataShift = (ushort)124;
                if (numRequest == numReg - 1)
                {
                    // For the last request, 512 - 4*124 leaves 16 registers.
                    dataShift = (ushort)(512 - numRequest * 124);
                }
                ushort countRegisters = dataShift;
                ushort faultStatusAddress = (ushort)(FLAOStateAddress + numRequest * 124);
                if (modbus.ReadHoldingRegisters(faultStatusAddress, countRegisters, out byte[] statusBytes) == MB_ErrorCodes.NO_ERROR)
                {
                    // A reply of any other length is skipped just like a failed read, so its 62 or
                    // 8 entries stay 0. The float[] return carries no error code.
                    if (statusBytes.Length == countRegisters * 2)
                    {
                        // A 124-register chunk holds 248 bytes, so 62 floats.
                        int countAO = statusBytes.Length / 4;
                        for (int j = 0; j < countAO; j++)
                        {
                            int firstAddressByte = j * 4;

                            if (firstAddressByte + 3 < statusBytes.Length)
                            {
                                // Chunk n fills indexes n*62 onward. The last chunk supplies 8
                                // floats, at 248..255.
                                fLAO[numRequest * 62 + j] = ModbusConvert.ToSingle(statusBytes, firstAddressByte, SwapFormat.LittleEndianByteSwap);
                            }
                        }
                    }
                }
            }
            return fLAO;
        }

        /// <summary>
        /// Fills diagnostics[0..5] from six fixed blocks at 0xFF00, 0xFF10, 0xFF20, 0xFF30, 0xFF80
        /// and 0xFF90, read without address translation. Each block is 12 registers (24 bytes),
        /// decoded as six 32-bit counters at offsets 0, 4, 8, 12, 16 and 20 with
        /// SwapFormat.BigEndian. The collection needs at least six elements, or indexing throws
        /// ArgumentOutOfRangeException. The first failed read or wrong length returns at once,
        /// leaving earlier elements updated and later ones untouched.
        /// </summary>
        public MB_ErrorCodes ReadCommunicationDiagnostics(ObservableCollection<CommunicationDiagnosticsElement> diagnostics)
        {
            MB_ErrorCodes modbusError = MB_ErrorCodes.NO_ERROR;
            ushort startAddress = 0xFF00;
            ushort countRegisters = 0x000C;
            modbusError = modbus.ReadHoldingRegisters(startAddress, countRegisters, out byte[] data);

            if (modbusError != MB_ErrorCodes.NO_ERROR)
            {
                return modbusError;
            }

            if (data.Length != 24)
            {
                return MB_ErrorCodes.ILLEGAL_DATA_LENGTH;
            }
            diagnostics[0].FrameSent = ModbusConvert.ToUInt32(data, 0, SwapFormat.BigEndian);
            diagnostics[0].FrameReceived = ModbusConvert.ToUInt32(data, 4, SwapFormat.BigEndian);
            diagnostics[0].ErrorsTransmit = ModbusConvert.ToUInt32(data, 8, SwapFormat.BigEndian);
            diagnostics[0].ErrorsHAL = ModbusConvert.ToUInt32(data, 12, SwapFormat.BigEndian);
            diagnostics[0].ErrorsFrame = ModbusConvert.ToUInt32(data, 16, SwapFormat.BigEndian);
            diagnostics[0].ErrorsCRC = ModbusConvert.ToUInt32(data, 20, SwapFormat.BigEndian);
            diagnostics[0].UpdateData();


            // The second block fills diagnostics[1], with the same layout and length check.
            startAddress = 0xFF10;
            countRegisters = 0x000C;
            modbusError = modbus.ReadHoldingRegisters(startAddress, countRegisters, out data);

            if (modbusError != MB_ErrorCodes.NO_ERROR)
            {
                return modbusError;
            }

            if (data.Length != 24)
            {
                return MB_ErrorCodes.ILLEGAL_DATA_LENGTH;
            }
            diagnostics[1].FrameSent = ModbusConvert.ToUInt32(data, 0, SwapFormat.BigEndian);
            diagnostics[1].FrameReceived = ModbusConvert.ToUInt32(data, 4, SwapFormat.BigEndian);
            diagnostics[1].ErrorsTransmit = ModbusConvert.ToUInt32(data, 8, SwapFormat.BigEndian);
            diagnostics[1].ErrorsHAL = ModbusConvert.ToUInt32(data, 12, SwapFormat.BigEndian);
            diagnostics[1].ErrorsFrame = ModbusConvert.ToUInt32(data, 16, SwapFormat.BigEndian);
            diagnostics[1].ErrorsCRC = ModbusConvert.ToUInt32(data, 20, SwapFormat.BigEndian);
            diagnostics[1].UpdateData();


            // The third block fills diagnostics[2].
            startAddress = 0xFF20;
            countRegisters = 0x000C;
            modbusError = modbus.ReadHoldingRegisters(startAddress, countRegisters, out data);

            if (modbusError != MB_ErrorCodes.NO_ERROR)
            {
                return modbusError;
            }

            if (data.Length != 24)
            {
                return MB_ErrorCodes.ILLEGAL_DATA_LENGTH;
            }
            diagnostics[2].FrameSent = ModbusConvert.ToUInt32(data, 0, SwapFormat.BigEndian);
            diagnostics[2].FrameReceived = ModbusConvert.ToUInt32(data, 4, SwapFormat.BigEndian);
            diagnostics[2].ErrorsTransmit = ModbusConvert.ToUInt32(data, 8, SwapFormat.BigEndian);
            diagnostics[2].ErrorsHAL = ModbusConvert.ToUInt32(data, 12, SwapFormat.BigEndian);
            diagnostics[2].ErrorsFrame = ModbusConvert.ToUInt32(data, 16, SwapFormat.BigEndian);
            diagnostics[2].ErrorsCRC = ModbusConvert.ToUInt32(data, 20, SwapFormat.BigEndian);
            diagnostics[2].UpdateData();


            // The fourth block fills diagnostics[3].
            startAddress = 0xFF30;
            countRegisters = 0x000C;
            modbusError = modbus.ReadHoldingRegisters(startAddress, countRegisters, out data);

            if (modbusError != MB_ErrorCodes.NO_ERROR)
            {
                return modbusError;
            }

            if (data.Length != 24)
            {
                return MB_ErrorCodes.ILLEGAL_DATA_LENGTH;
            }
            diagnostics[3].FrameSent = ModbusConvert.ToUInt32(data, 0, SwapFormat.BigEndian);
            diagnostics[3].FrameReceived = ModbusConvert.ToUInt32(data, 4, SwapFormat.BigEndian);
            diagnostics[3].ErrorsTransmit = ModbusConvert.ToUInt32(data, 8, SwapFormat.BigEndian);
            diagnostics[3].ErrorsHAL = ModbusConvert.ToUInt32(data, 12, SwapFormat.BigEndian);
            diagnostics[3].ErrorsFrame = ModbusConvert.ToUInt32(data, 16, SwapFormat.BigEndian);
            diagnostics[3].ErrorsCRC = ModbusConvert.ToUInt32(data, 20, SwapFormat.BigEndian);
            diagnostics[3].UpdateData();



            // The fifth block jumps from 0xFF30 to 0xFF80, so 0xFF40..0xFF7F are not read. It
            // fills diagnostics[4].
            startAddress = 0xFF80;
            countRegisters = 0x000C;
            modbusError = modbus.ReadHoldingRegisters(startAddress, countRegisters, out data);

            if (modbusError != MB_ErrorCodes.NO_ERROR)
            {
                return modbusError;
            }

            if (data.Length != 24)
            {
                return MB_ErrorCodes.ILLEGAL_DATA_LENGTH;
            }
            diagnostics[4].FrameSent = ModbusConvert.ToUInt32(data, 0, SwapFormat.BigEndian);
            diagnostics[4].FrameReceived = ModbusConvert.ToUInt32(data, 4, SwapFormat.BigEndian);
            diagnostics[4].ErrorsTransmit = ModbusConvert.ToUInt32(data, 8, SwapFormat.BigEndian);
            diagnostics[4].ErrorsHAL = ModbusConvert.ToUInt32(data, 12, SwapFormat.BigEndian);
            diagnostics[4].ErrorsFrame = ModbusConvert.ToUInt32(data, 16, SwapFormat.BigEndian);
            diagnostics[4].ErrorsCRC = ModbusConvert.ToUInt32(data, 20, SwapFormat.BigEndian);
            diagnostics[4].UpdateData();


            // The last block fills diagnostics[5]. Reaching the return means all six reads
            // succeeded.
            startAddress = 0xFF90;
            countRegisters = 0x000C;
            modbusError = modbus.ReadHoldingRegisters(startAddress, countRegisters, out data);

            if (modbusError != MB_ErrorCodes.NO_ERROR)
            {
                return modbusError;
            }

            if (data.Length != 24)
            {
                return MB_ErrorCodes.ILLEGAL_DATA_LENGTH;
            }
            diagnostics[5].FrameSent = ModbusConvert.ToUInt32(data, 0, SwapFormat.BigEndian);
            diagnostics[5].FrameReceived = ModbusConvert.ToUInt32(data, 4, SwapFormat.BigEndian);
            diagnostics[5].ErrorsTransmit = ModbusConvert.ToUInt32(data, 8, SwapFormat.BigEndian);
            diagnostics[5].ErrorsHAL = ModbusConvert.ToUInt32(data, 12, SwapFormat.BigEndian);
            diagnostics[5].ErrorsFrame = ModbusConvert.ToUInt32(data, 16, SwapFormat.BigEndian);
            diagnostics[5].ErrorsCRC = ModbusConvert.ToUInt32(data, 20, SwapFormat.BigEndian);
            diagnostics[5].UpdateData();
            return modbusError;
        }

        /// <summary>
        /// Reads four registers at 0x012C (0xFE0C under version 1) as two 32-bit values with
        /// LittleEndianByteSwap: bytes 0..3 hold the device hours and bytes 4..7 the activation
        /// count. The model changes, and UpdateData runs, only on a full 8-byte reply.
        /// </summary>
        public MB_ErrorCodes ReadInfoAboutDevice(InfoDeviceHibiscus InfoDeviceHibiscus)
        {
            ushort startAddress = 0x012C;
            ushort countRegisters = 0x0004;

            MB_ErrorCodes modbusError = modbus.ReadHoldingRegisters(GetActualAddressCardData(startAddress), countRegisters, out byte[] data);

            if (modbusError != MB_ErrorCodes.NO_ERROR)
            {
                return modbusError;
            }

            if (data.Length != 8)
            {
                return MB_ErrorCodes.ILLEGAL_DATA_LENGTH;
            }

           
            InfoDeviceHibiscus.DeviceTimeHours = ModbusConvert.ToUInt32(data, 0, SwapFormat.LittleEndianByteSwap);
            InfoDeviceHibiscus.DeviceActivationCount = ModbusConvert.ToUInt32(data, 4, SwapFormat.LittleEndianByteSwap);
            InfoDeviceHibiscus.UpdateData();
           

            return modbusError;
        }
        /// <summary>
        /// Sends command word 0xA090 to command register 0x0001.
        /// </summary>
        public MB_ErrorCodes ClearCountersDiagnostic()
        {
            ushort address = 0x0001;
            ushort cmd = 0xA090;
            return modbus.WriteSingleRegisters(GetActualAddressCardData(address), cmd);
        }


        /// <summary>
        /// Reads eight registers from 0x0108 in this order: millisecond, second, minute, hour,
        /// weekday, day, month and year. SetDateTime writes the same order back. dateTime stays
        /// DateTime.MinValue when the read fails.
        /// </summary>
        public MB_ErrorCodes GetDateTime(out DateTime dateTime)
        {
            dateTime = DateTime.MinValue;
            // дата/время
            ushort startAddress = 0x0108;
            ushort countRegisters = 0x0008;

            MB_ErrorCodes mb_error = modbus.ReadHoldingRegisters(GetActualAddressCardData(startAddress), countRegisters, out byte[] data);

            if (mb_error == MB_ErrorCodes.NO_ERROR)
            {
                if (data.Length != 16)
                {
                    return MB_ErrorCodes.ILLEGAL_DATA_LENGTH;
                }

                int mS = ModbusConvert.ToInt16(data, 0, SwapFormat.LittleEndianByteSwap);
                int S = ModbusConvert.ToInt16(data, 2, SwapFormat.LittleEndianByteSwap);
                int Mn = ModbusConvert.ToInt16(data, 4, SwapFormat.LittleEndianByteSwap);
                int H = ModbusConvert.ToInt16(data, 6, SwapFormat.LittleEndianByteSwap);

                // The weekday at bytes 8..9 is read but not passed to DateTime, which works out
                // its own weekday from the date.
                int wd = ModbusConvert.ToInt16(data, 8, SwapFormat.LittleEndianByteSwap);
                int D = ModbusConvert.ToInt16(data, 10, SwapFormat.LittleEndianByteSwap);
                int M = ModbusConvert.ToInt16(data, 12, SwapFormat.LittleEndianByteSwap);
                int Y = ModbusConvert.ToInt16(data, 14, SwapFormat.LittleEndianByteSwap);

                try
                {
                    // A value the DateTime constructor rejects, such as month 0 or day 31 in a
                    // 30-day month, throws ArgumentOutOfRangeException. The empty catch leaves
                    // DateTime.MinValue in place while NO_ERROR is still returned.
                    dateTime = new DateTime(Y, M, D, H, Mn, S, mS);
                }
                catch
                {

                }

            }

            return mb_error;
        }

        /// <summary>
        /// The register holds a signed offset in minutes, read with BigEndian. C# integer division
        /// truncates toward zero, so both parts share the sign: 180 gives [3, 0] and -330 gives
        /// [-5, -30]. Both stay 0 when the read fails.
        /// </summary>
        public MB_ErrorCodes GetTimeZone(out int[] timeZone)
        {
            timeZone = new int[2];
            // часовой пояс
            ushort startAddress = 0x0110;
            ushort countRegisters = 0x0001;

            MB_ErrorCodes mb_error = modbus.ReadHoldingRegisters(GetActualAddressCardData(startAddress), countRegisters, out byte[] data);

            if (mb_error == MB_ErrorCodes.NO_ERROR)
            {
                int totalMinutes = ModbusConvert.ToInt16(data, 0, SwapFormat.BigEndian);

                timeZone[0] = totalMinutes / 60; // дельта часов
                timeZone[1] = totalMinutes % 60; // дельта минут
            }
            return mb_error;
        }

        /// <summary>
        /// Returns the signed word at 0x0118 as read, without splitting it into hours and minutes.
        /// </summary>
        public MB_ErrorCodes GetTimeZoneWithDaylight(out short timeZone)
        {
            timeZone = 0;
            // часовой пояс
            ushort startAddress = 0x0118;
            ushort countRegisters = 0x0001;

            MB_ErrorCodes mb_error = modbus.ReadHoldingRegisters(GetActualAddressCardData(startAddress), countRegisters, out byte[] data);

            if (mb_error == MB_ErrorCodes.NO_ERROR)
            {
                timeZone = ModbusConvert.ToInt16(data, 0, SwapFormat.BigEndian);
            }
            return mb_error;
        }

        /// <summary>
        /// Decodes register 0x0102 with the same month/year packing as ReadInfoAboutDevice. The
        /// string is the year, a dot, then the month, with no padding, so 0x2010 gives "16.2". A
        /// failed read leaves an empty string.
        /// </summary>
        public MB_ErrorCodes GetDateofManufacture(out string dateOfManufacture)
        {
            dateOfManufacture = "";
            // Дата выпуска
            ushort startAddress = 0x0102;
            ushort countRegisters = 1;
            MB_ErrorCodes mb_error = modbus.ReadHoldingRegisters(GetActualAddressCardData(startAddress), countRegisters, out byte[] data);

            if (mb_error == MB_ErrorCodes.NO_ERROR)
            {
                ushort date = ModbusConvert.ToUInt16(data, 0, SwapFormat.LittleEndianByteSwap);
                ushort m = (ushort)((date >> 12) & 0xF);
                ushort y = ((ushort)((date) & 0xFFF));

                dateOfManufacture = y.ToString() + "." + m.ToString();
            }
            return mb_error;
        }

        /// <summary>
        /// Shortcut that always asks UserFunc for MainCpuSoftwareVersion.
        /// </summary>
        public MB_ErrorCodes GetVersionPO(out VersionPo version)
        {
            return this.Func0x41.GetVersionPo(DeviceIdentificationVersionPo.MainCpuSoftwareVersion, out version);
        }

        /// <summary>
        /// Reads seven registers at 0x0111 (0xFDF1 under version 1). The 14 bytes are: 0..1 start
        /// month, 2 start code, 3 start day or week, 4 start minute, 5 start hour, 6..7 end month,
        /// 8 end code, 9 end day or week, 10 end minute, 11 end hour, and 12..13 the signed minute
        /// difference.
        /// </summary>
        public MB_ErrorCodes GetDaylightSavingTimeTransition(out DaylightSavingTimeTransition timeTransition)
        {
            timeTransition = new DaylightSavingTimeTransition();

            ushort startAddress = 0x0111;
            ushort countRegisters = 0x0007;

            MB_ErrorCodes mb_error = modbus.ReadHoldingRegisters(GetActualAddressCardData(startAddress), countRegisters, out byte[] data);
            if (mb_error == MB_ErrorCodes.NO_ERROR)
            {
                if (data.Length != 14)
                {
                    return MB_ErrorCodes.ILLEGAL_DATA_LENGTH;
                }

                timeTransition.DSTStartMonth = ModbusConvert.ToUInt16(data, 0, SwapFormat.LittleEndianByteSwap);

                // Only one of DSTStartDay and DSTStartWeekOfMonth is set from byte 3; the other
                // keeps its default. The code byte is stored either way.
                if (data[2] == 0) //по дню месяца
                {
                    timeTransition.DSTStartDay = data[3];
                }
                else//по дню недели
                {
                    timeTransition.DSTStartWeekOfMonth = data[3];
                }
                timeTransition.DSTStartDayOfWeekCode = data[2];
                timeTransition.DSTStartTimeMinute = data[4];
                timeTransition.DSTStartTimeHour = data[5];

                timeTransition.DSTEndMonth = ModbusConvert.ToUInt16(data, 6, SwapFormat.LittleEndianByteSwap);
                // The end rule follows the same branching on byte 8 as the start rule does on byte
                // 2.
                if (data[8] == 0)//по дню месяца
                {
                    timeTransition.DSTEndDay = data[9];
                }
                else//по дню недели
                {
                    timeTransition.DSTEndWeekOfMonth = data[9];
                }
                timeTransition.DSTEndDayOfWeekCode = data[8];
                timeTransition.DSTEndTimeMinute = data[10];
                timeTransition.DSTEndTimeHour = data[11];

                // Bytes 2..5 and 8..11 are taken as single bytes straight from the reply with no
                // swap. Only the months and this difference go through ModbusConvert.
                timeTransition.DSTMinuteDifference = ModbusConvert.ToInt16(data, 12, SwapFormat.LittleEndianByteSwap);
            }
            return mb_error;
        }

        /// <summary>
        /// Any nonzero word at 0x01FE (0xFE59 under version 1) counts as true. isNeed stays false
        /// when the read fails.
        /// </summary>
        public MB_ErrorCodes GetFlagNeedSyncWithDevice(out bool isNeed)
        {
            isNeed = false;
            // Код запроса об источники синхронизации и нужно ли обновить дату время, если источник контроллера
            ushort startAddress = 0x01FE;
            ushort countRegisters = 1;

            MB_ErrorCodes mb_error = modbus.ReadHoldingRegisters(GetActualAddressCardData(startAddress), countRegisters, out byte[] data);

            if (mb_error == MB_ErrorCodes.NO_ERROR)
            {
                isNeed = (ModbusConvert.ToUInt16(data, 0, SwapFormat.LittleEndianByteSwap) != 0);
            }
            return mb_error;
        }

        /// <summary>
        /// Writes 0 to the same register that GetFlagNeedSyncWithDevice tests for nonzero.
        /// </summary>
        public MB_ErrorCodes SetFlagSyncWithDevice()
        {
            ushort address = 0x01FE;
            ushort cmd = 0x0000;
            return modbus.WriteSingleRegisters(GetActualAddressCardData(address), cmd);
        }

        /// <summary>
        /// Raw word from 0x01FD (0xFE58 under version 1). channelSync stays 0 when the read fails.
        /// </summary>
        public MB_ErrorCodes GetActiveChannelSync(out ushort channelSync)
        {
            channelSync = 0;
            // Активный канал синхронизации
            ushort startAddress = 0x01FD;
            ushort countRegisters = 1;

            MB_ErrorCodes mb_error = modbus.ReadHoldingRegisters(GetActualAddressCardData(startAddress), countRegisters, out byte[] data);

            if (mb_error == MB_ErrorCodes.NO_ERROR)
            {
                channelSync = ModbusConvert.ToUInt16(data, 0, SwapFormat.LittleEndianByteSwap);
            }
            return mb_error;
        }





        /// <summary>
        /// Builds the same 14-byte layout that GetDaylightSavingTimeTransition reads, then packs it
        /// into seven registers and writes them in one request at 0x0111. IsCheckedDayMonth wins if
        /// both flags are set. If neither is set, bytes 2, 3, 8 and 9 stay 0.
        /// </summary>
        public MB_ErrorCodes SetDaylightSavingTimeTransition(DaylightSavingTimeTransition timeTransition)
        {
            byte[] regBytes = new byte[14];
            if (timeTransition.IsCheckedDayMonth)
            {
                regBytes[2] = 0x00;
                regBytes[3] = timeTransition.DSTStartDay;
                regBytes[8] = 0x00;
                regBytes[9] = timeTransition.DSTEndDay;
            }
            else if (timeTransition.IsCheckedDayWeek)
            {
                // A week-based rule with code 0 is sent as 1, because a code byte of 0 is what
                // marks a day-of-month rule when it is read back.
                regBytes[2] = timeTransition.DSTStartDayOfWeekCode == 0 ? (byte)1 : timeTransition.DSTStartDayOfWeekCode;
                regBytes[3] = timeTransition.DSTStartWeekOfMonth;
                regBytes[8] = timeTransition.DSTEndDayOfWeekCode == 0 ? (byte)1 : timeTransition.DSTEndDayOfWeekCode;
                regBytes[9] = timeTransition.DSTEndWeekOfMonth;
            }
            regBytes[4] = timeTransition.DSTStartTimeMinute;
            regBytes[5] = timeTransition.DSTStartTimeHour;
            regBytes[10] = timeTransition.DSTEndTimeMinute;
            regBytes[11] = timeTransition.DSTEndTimeHour;
            //Выполняем преобразование прямого и обратного порядка байтов
            regBytes[12] = (byte)(timeTransition.DSTMinuteDifference >> 8);
            // Example: a difference of 60 puts 0x00 in byte 12 and 0x3C in byte 13, while -60 puts
            // 0xFF and 0xC4.
            regBytes[13] = (byte)(timeTransition.DSTMinuteDifference & 0xFF);
            //Создаём массив регистров
            ushort[] registers = new ushort[7];
            // The months go into registers 0 and 3 as whole words, so regBytes 0..1 and 6..7 are
            // never filled and never read.
            registers[0] = (ushort)timeTransition.DSTStartMonth;
            registers[1] = ModbusConvert.ToUInt16(regBytes, 2, SwapFormat.LittleEndianByteSwap);
            registers[2] = ModbusConvert.ToUInt16(regBytes, 4, SwapFormat.LittleEndianByteSwap);
            registers[3] = (ushort)timeTransition.DSTEndMonth;

            registers[4] = ModbusConvert.ToUInt16(regBytes, 8, SwapFormat.LittleEndianByteSwap);
            registers[5] = ModbusConvert.ToUInt16(regBytes, 10, SwapFormat.LittleEndianByteSwap);
            registers[6] = ModbusConvert.ToUInt16(regBytes, 12, SwapFormat.LittleEndianByteSwap);

            ushort startAddress = 0x0111;
            return modbus.WriteMultipleRegisters(GetActualAddressCardData(startAddress), registers);
        }
        /// <summary>
        /// The offset is written as one register. The ushort cast keeps the two's-complement bits,
        /// so -330 is sent as 0xFEB6. GetTimeZone reads the same register as a signed value.
        /// </summary>
        public MB_ErrorCodes SetTimeZone(int timeZone)
        {
            ushort startAddress = 0x0110;
            ushort value = (ushort)timeZone;
            return modbus.WriteSingleRegisters(GetActualAddressCardData(startAddress), value);
        }

        public MB_ErrorCodes SetDateTimeELRITOR(uint idSource, UInt64 timeMilliseconds)
        {
            return Func0x41.SetDateTimeELRITOR(idSource, timeMilliseconds);
        }

        /// <summary>
        /// Writes eight registers from 0x0108 in the order GetDateTime reads them, taking the
        /// weekday from DayOfWeek, where Sunday is 0. The fields are the clock values at the offset
        /// given, with no conversion to UTC. Only success is reported, as true; the error code
        /// itself is lost.
        /// </summary>
        public bool SetDateTime(DateTimeOffset dateTime)
        {
            ushort startAddress = 0x0108;
            ushort[] numRegsForWrite = {(ushort)dateTime.Millisecond, (ushort)dateTime.Second, (ushort)dateTime.Minute,
                (ushort)dateTime.Hour, (ushort)dateTime.DayOfWeek, (ushort)dateTime.Day,
                (ushort)dateTime.Month, (ushort)dateTime.Year };
            return modbus.WriteMultipleRegisters(GetActualAddressCardData(startAddress), numRegsForWrite) == MB_ErrorCodes.NO_ERROR;
        }

        /// <summary>
        /// Gets the backup count first, then asks for that many entries starting at index 0.
        /// backUpConfigs stays null when the count read fails.
        /// </summary>
        public MB_ErrorCodes GetFullListOfBackUps(out ObservableCollection<BackUpConfig> backUpConfigs)
        {
            backUpConfigs = null;
            // получим колво конфигураций
            MB_ErrorCodes mb_error = Func0x41.GetCountBackUps(out ushort countBackUps);

            if (mb_error == MB_ErrorCodes.NO_ERROR)
            {
                mb_error = Func0x41.GetListBackUps(0, countBackUps, out backUpConfigs);
            }

            return mb_error;
        }

        /// <summary>
        /// Reads four registers at the fixed address 0x0EA0 without translation. Each word is cast
        /// to byte, which keeps its low 8 bits, so 0x0105 becomes 0x05. fkikModel needs at least
        /// four elements. A reply of the wrong length leaves them unchanged while NO_ERROR is still
        /// returned.
        /// </summary>
        public MB_ErrorCodes ReadInfoSettingsFKIK(ObservableCollection<FCandCModelText> fkikModel)
        {
            ushort startAddress = 0x0EA0;
            ushort countRegisters = 0x04;
            MB_ErrorCodes mb_error = modbus.ReadHoldingRegisters(startAddress, countRegisters, out byte[] data);

            if (mb_error == MB_ErrorCodes.NO_ERROR && data.Length == 8)
            {
                fkikModel[0].Value = (byte)ModbusConvert.ToUInt16(data, 0, SwapFormat.LittleEndianByteSwap);
                fkikModel[1].Value = (byte)ModbusConvert.ToUInt16(data, 2, SwapFormat.LittleEndianByteSwap);
                fkikModel[2].Value = (byte)ModbusConvert.ToUInt16(data, 4, SwapFormat.LittleEndianByteSwap);
                fkikModel[3].Value = (byte)ModbusConvert.ToUInt16(data, 6, SwapFormat.LittleEndianByteSwap);
            }
            return mb_error;
        }

        /// <summary>
        /// WriteFkikSettings sends the whole collection and WriteFkikSetting sends one item, both
        /// through UserFunc.
        /// </summary>
        public MB_ErrorCodes WriteFkikSettings(ObservableCollection<FCandCModelText> fkikModel)
        {
            return Func0x41.SetSettingsFkik(fkikModel);
        }

        public MB_ErrorCodes WriteFkikSetting(FCandCModelText fkikModel)
        {
            return Func0x41.SetSettingFkik(fkikModel);
        }

        /// <summary>
        /// ClearEMMCBase and ClearEMMCExtModule send 0x4F51 and 0x4F52 to command register 0x0001.
        /// GetStateBaseEMMC and GetStateExtModuleEMMC test bits 9 and 8 of 0x0126.
        /// </summary>
        public MB_ErrorCodes ClearEMMCBase()
        {
            ushort address = 0x0001;
            ushort cmd = 0x4F51;
            return modbus.WriteSingleRegisters(GetActualAddressCardData(address), cmd);
        }

        public MB_ErrorCodes ClearEMMCExtModule()
        {
            ushort address = 0x0001;
            ushort cmd = 0x4F52;
            return modbus.WriteSingleRegisters(GetActualAddressCardData(address), cmd);
        }

        /// <summary>
        /// The port log-file calls pass the port number and counts to UserFunc unchanged.
        /// GetStateActiveLogRS below reads the on/off state from the register map instead.
        /// </summary>
        public MB_ErrorCodes ReadCountLogFileOnRS(byte numPort, out ushort countLogFiles)
        {
            return Func0x41.ReadCountLogFileOnRS(numPort, out countLogFiles);
        }

        public MB_ErrorCodes ReadInfoAboutLogFilesOnRS(byte numPort, ushort logIndex, ushort countLogFiles, out List<LogFileInfo> logFileInfoList)
        {
            return Func0x41.ReadInfoAboutLogFilesOnRS(numPort, logIndex, countLogFiles, out logFileInfoList);
        }

        public MB_ErrorCodes SendCommandToClearLogs(byte numPort)
        {
            return Func0x41.SendCommandToClearLogs(numPort);
        }

        public MB_ErrorCodes SendCommandToLogsON(byte numPort, ushort timeRunLogs)
        {
            return Func0x41.SendCommandToLogsON(numPort, timeRunLogs);
        }

        public MB_ErrorCodes SendCommandToLogsOFF(byte numPort)
        {
            return Func0x41.SendCommandToLogsOFF(numPort);
        }

        /// <summary>
        /// Bits 0..5 of the word at 0x0127 (0xFE07 under version 1) become six flags, so 0x0005
        /// marks entries 0 and 2 as active. Higher bits are ignored, and a failed read leaves all
        /// six false.
        /// </summary>
        public MB_ErrorCodes GetStateActiveLogRS(out bool[] isActive)
        {
            isActive = new bool[6];
            // Включен ли лог
            ushort startAddress = 0x0127;
            ushort countRegisters = 1;
            MB_ErrorCodes mb_error = modbus.ReadHoldingRegisters(GetActualAddressCardData(startAddress), countRegisters, out byte[] data);

            if (mb_error == MB_ErrorCodes.NO_ERROR)
            {
                ushort word = ModbusConvert.ToUInt16(data, 0, SwapFormat.LittleEndianByteSwap);

                for (int i = 0; i < 6; i++)
                {
                    isActive[i] = ((word & (1 << i)) != 0);
                }

            }
            return mb_error;
        }

        /// <summary>
        /// Fills the given StateModule4G through UserFunc, with no client argument.
        /// </summary>
        public MB_ErrorCodes GetState4G(StateModule4G stateModule4G)
        {
            return Func0x41.GetState4G(stateModule4G);
        }

    }

}
