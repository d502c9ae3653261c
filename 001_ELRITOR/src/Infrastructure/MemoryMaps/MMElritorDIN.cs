/*
 * Reads and writes the Modbus holding registers of one device and turns the raw bytes into model
 * objects, flags and out values. Each call either talks to the inherited modbus client directly or
 * forwards to Func0x41, a UserFunc built on the same client. Card-data addresses in the 0x01xx
 * range pass through GetActualAddressCardData, whose result depends on the public versionCardData
 * field, so that field must be set before any mapped call. Many fixed addresses in the
 * 0xFE00–0xFFFF area are used as is. Every method returns the transport's MB_ErrorCodes, and out
 * values keep their defaults when a read fails.
 */
using ELRITOR.ModelView.ElritorViewModels;
using Infrastructure.MemoryMaps;
using ModbusLib;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows;
using NLog;
using ELRITOR.Infrastructure.MemoryMaps.Func0x41;
using ELRITOR.Infrastructure.MemoryMaps.Func0x41.UserTypes;
using ELRITOR.Model.ElritorDIN_Models;
using ELRITOR.Model;
using ELRITOR.Model.HibiscusModels;
using ModbusLib.Utility;
using Infrastructure.MemoryMaps.Func0x41;
using System.Linq.Expressions;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
namespace ELRITOR.Infrastructure.MemoryMaps
{
    public class MMElritorDIN : MMBaseDevice
    {
        public const ushort DeviceId = 36;
        /// <summary>
        /// Built in the constructor on the same ModbusClient as the base class, so its calls share
        /// the connection, device address and timeouts with the direct register calls here. Some of
        /// its methods are also handed modbus explicitly.
        /// </summary>
        public UserFunc Func0x41;
        public Logger Logger { get; set; } = LogManager.GetCurrentClassLogger();
        public MMElritorDIN(ModbusClient modbus) : base(modbus)
        {
            Func0x41 = new UserFunc(modbus);
        }
        /// <summary>
        /// Register that takes one-word command codes. Most command methods pass it through
        /// GetActualAddressCardData, which turns it into 0xFFFE when versionCardData is 1.
        /// </summary>
        const ushort commandAddress = 0x0001;
        /// <summary>
        /// Selects the address layout used by GetActualAddressCardData: 0 keeps addresses
        /// unchanged, 1 moves them into the high block, and any other value maps every address to
        /// 0.
        /// </summary>
        public int versionCardData = 0;

        /// <summary>
        /// Translates a card-data register address for the layout chosen by versionCardData. In
        /// layout 1 the ranges are packed into one contiguous block from 0xFDE0 to 0xFE5A. Worked
        /// examples: 0x0101 + 0xFCE0 = 0xFDE1, 0x0132 + 0xFCDF = 0xFE11, and 0x0140 + 0xFCD8 =
        /// 0xFE18. Addresses with no slot, such as 0x0131, 0x0139–0x013F or 0x0180–0x01FC, return
        /// 0, and the caller then reads or writes register 0.
        /// </summary>
        public ushort GetActualAddressCardData(ushort address)
        {
            if (versionCardData == 0) return address;
            if (versionCardData == 1)
            {
                switch (address)
                {
                    // 0x0100–0x012B lands on 0xFDE0–0xFE0B.
                    case ushort a when (a >= 0x0100 && a <= 0x012B):
                        return (ushort)(address + 0xFCE0);
                    // This range uses the same offset as the range above, so 0x012C–0x012F
                    // continue contiguously at 0xFE0C–0xFE0F.
                    case ushort a when (a >= 0x012C && a <= 0x012F):
                        return (ushort)(address + 0xFCE0);
                    // 0x130 follows on at 0xFE10. The next slot, 0xFE11, belongs to 0x0132, which
                    // is why the offset drops by one there.
                    case 0x130:
                        return 0xFE10;
                    case ushort a when (a >= 0x0132 && a <= 0x0138):
                        return (ushort)(address + 0xFCDF);
                    // The offset shrinks again, to 0xFCD8, so that 0x0140 follows 0x0138's slot
                    // 0xFE17 directly at 0xFE18. The range ends with 0x017F at 0xFE57.
                    case ushort a when (a >= 0x0140 && a <= 0x017F):
                        return (ushort)(address + 0xFCD8);
                    // The last three card registers fill 0xFE58–0xFE5A right after the block
                    // above.
                    case 0x1FD:
                        return 0xFE58;
                    case 0x1FE:
                        return 0xFE59;
                    case 0x1FF:
                        return 0xFE5A;
                    // Command register 0x0001 and register 0x0002 move to the top of the address
                    // space.
                    case 0x0001:
                        return 0xFFFE;
                    case 0x0002:
                        return 0xFFFF;
                    // Unmapped addresses in layout 1 give 0, not the input address.
                    default:
                        return 0;
                }
            }
            return 0;
        }

        public MB_ErrorCodes GetVersionPO(DeviceIdentificationVersionPo deviceIdentificationVersionPo, out VersionPo version)
        {
            return Func0x41.GetVersionPo(deviceIdentificationVersionPo, out version);
        }

        /// <summary>
        /// Reads one register at the mapped 0x0101 (0xFDE1 in layout 1). serialNum stays 0 when the
        /// read fails. Only 16 bits are read, although the out type is int.
        /// </summary>
        public ModbusLib.MB_ErrorCodes GetSerialNum(out int serialNum)
        {
            serialNum = 0;
            MB_ErrorCodes ret = modbus.ReadHoldingRegisters(GetActualAddressCardData(0x0101), 1, out var buffer);
            if (ret == MB_ErrorCodes.NO_ERROR)
            {
                serialNum = ModbusConvert.ToUInt16(buffer, 0, SwapFormat.LittleEndianByteSwap);
            }
            return ret;
        }
        /// <summary>
        /// Получает состояние УСТ и ЦС ГАРА
        /// </summary>
        /// <param name="fCandCModel"></param>
        /// <returns></returns>
        public MB_ErrorCodes GetSystemUstValues(FCandCModel fCandCModel)
        {
            // Does the same thing as ReadFCandCSettingsValues further down: both forward to the
            // same Func0x41 call with the same arguments.
            return Func0x41.ReadFCandCSettingsValues(modbus, fCandCModel);

        }

        /// <summary>
        /// Получает состояние ОСЦИЛЛОГРАФА
        /// </summary>
        /// <returns></returns>
        public MB_ErrorCodes GetStateOsc(out StateOscillograph stateOsc)
        {
            // Ready is both the starting value and the fallback, so a failed read, a null buffer
            // and any unknown code all report Ready.
            stateOsc = StateOscillograph.Ready;

            // 0xFE18 is a fixed address, which is also the layout-1 slot of card register 0x0140,
            // so it does not depend on versionCardData.
            MB_ErrorCodes ret = modbus.ReadHoldingRegisters(0xFE18, 1, out var buffer);
            if (ret == MB_ErrorCodes.NO_ERROR && buffer != null)
            {
                ushort content = ModbusConvert.ToUInt16(buffer, 0, SwapFormat.LittleEndianByteSwap);
                // Only 1 means InProgress; 0 and every other value mean Ready.
                switch (content)
                {
                    case 0x00:
                        stateOsc = StateOscillograph.Ready;
                        break;
                    case 0x01:
                        stateOsc = StateOscillograph.InProgress;
                        break;
                    default:
                        stateOsc = StateOscillograph.Ready;
                        break;
                }
            }
            return ret;
        }
        /// <summary>
        /// Получает информацию о загрузке процессора
        /// </summary>
        /// <returns></returns>
        public MB_ErrorCodes GetCPUUsage(out ushort cpuUsageP)
        {
            cpuUsageP = 0;
            // ReadGdFirmwareUpdateStatus reads this same register 0xFE1D, so both methods return
            // the same word.
            MB_ErrorCodes ret = modbus.ReadHoldingRegisters(0xFE1D, 1, out var buffer);
            if (ret == MB_ErrorCodes.NO_ERROR && buffer != null)
            {
                cpuUsageP = ModbusConvert.ToUInt16(buffer, 0, SwapFormat.LittleEndianByteSwap);
            }
            return ret;
        }

        public MB_ErrorCodes GetRAMUsage(out ushort ramUsageP)
        {
            ramUsageP = 0;
            // Two registers give one 32-bit count at 0xFE1E–0xFE1F.
            MB_ErrorCodes ret = modbus.ReadHoldingRegisters(0xFE1E, 2, out var buffer);
            if (ret == MB_ErrorCodes.NO_ERROR && buffer != null)
            {
                uint occupiedMemory = ModbusConvert.ToUInt32(buffer, 0, SwapFormat.LittleEndianByteSwap);

                // Clamping keeps the subtraction below from going negative and wrapping around as
                // an unsigned value.
                if (occupiedMemory > 0x4B000)
                {
                    occupiedMemory = 0x4B000;
                }
                // The result is the unoccupied share of 0x4B000 as a percentage, truncated toward
                // zero. For example, an occupied count of 0x25800 (half of 0x4B000) gives 50, a
                // count of 0 gives 100, and any clamped count gives 0.
                ramUsageP = (ushort)((float)(0x4B000 - occupiedMemory) / 0x4B000 * 100);
            }
            return ret;
        }

        public MB_ErrorCodes SendCommandRebootModeUploader()
        {
            // Writes to 0xFFFE without mapping. That address is the layout-1 translation of
            // commandAddress.
            return modbus.WriteSingleRegisters(0xFFFE, 0x001F);
        }

        /// <summary>
        /// Получает текущий адрес устройства
        /// </summary>
        public byte GetDeviceAddress()
        {
            // Получаем тип ModbusClient
            var modbusType = typeof(ModbusClient);
            // Ищем поле DeviceAddress через рефлексию
            var fieldInfo = modbusType.GetField("DeviceAddress", BindingFlags.NonPublic | BindingFlags.Instance);

            // The field is looked up by name as a private instance field of ModbusClient. When it
            // is absent, 1 is returned without touching the client. The unboxing cast that follows
            // needs the field to hold a byte, or it throws InvalidCastException.
            if (fieldInfo == null)
                return 1; // значение по умолчанию

            // Получаем значение поля
            return (byte)fieldInfo.GetValue(modbus);
        }

        /// <summary>
        /// Устанавливает адрес устройства
        /// </summary>
        public void SetDeviceAddress(byte address)
        {
            // The client's address is shared with Func0x41, so every later request, including
            // UserFunc calls, goes to this address.
            modbus.SetDeviceAddress(address);
        }

        /// <summary>
        /// Подключается к устройству и переходит в сервисный режим Т113
        /// </summary>
        /// <param name="previousAddress">Предыдущий адрес устройства</param>
        /// <returns>Код ошибки</returns>
        public MB_ErrorCodes EnterT113ServiceMode(out byte previousAddress)
        {
            // Captured before switching so the caller can go back to it later with
            // SetDeviceAddress. This method never switches back, even when the write fails, so the
            // client stays on address 250 afterwards.
            previousAddress = GetDeviceAddress();

            // Устанавливаем временный адрес 250 для подключения к устройству
            modbus.SetDeviceAddress(250);

            // Отправляем команду на переход в сервисный режим Т113
            MB_ErrorCodes result = modbus.WriteSingleRegisters(0xFFF0, 0x16);

            // Both branches return the write's result, so the method's return value is simply the
            // result of the 0x16 command.
            if (result != MB_ErrorCodes.NO_ERROR)
            {
                return result;
            }

            return MB_ErrorCodes.NO_ERROR;
        }

        /// <summary>
        /// Отправляет команду на включение UD0, UD1, UD2, UD3
        /// </summary>
        public MB_ErrorCodes WriteUd0ToUd3()
        {
            // Fixed address 0xFE11 with a fixed command word.
            return modbus.WriteSingleRegisters(0xFE11, 0x80F7);
        }

        /// <summary>
        /// Запускает процесс обновления прошивки модуля ГД
        /// </summary>
        public MB_ErrorCodes StartGdFirmwareUpdate()
        {
            // 0xFFF0 takes several command codes: 0x15 here, 0x16 in EnterT113ServiceMode and 0x5
            // in RebootT113.
            return modbus.WriteSingleRegisters(0xFFF0, 0x15);
        }

        /// <summary>
        /// Проверяет статус обновления прошивки ГД
        /// </summary>
        public MB_ErrorCodes ReadGdFirmwareUpdateStatus(out ushort status)
        {
            status = 0;
            // Uses the same register 0xFE1D as GetCPUUsage, so the two methods cannot be told
            // apart by what they read. status stays 0 when the read fails.
            var result = modbus.ReadHoldingRegisters(0xFE1D, 1, out var buffer);
            if (result == MB_ErrorCodes.NO_ERROR && buffer != null)
            {
                status = ModbusConvert.ToUInt16(buffer, 0, SwapFormat.LittleEndianByteSwap);
            }
            return result;
        }

        /// <summary>
        /// Перезагружает микропроцессор Т113
        /// </summary>
        public MB_ErrorCodes RebootT113()
        {
            // Writes code 0x5 to the shared 0xFFF0 command register.
            return modbus.WriteSingleRegisters(0xFFF0, 0x5);
        }

        /// <summary>
        /// Отправляет команду теста связи аналог. модуля
        /// </summary>
        public MB_ErrorCodes PingDevice()
        {
            // The value read is thrown away. Only the error code, meaning whether register 0xFFFF
            // answered, tells the caller whether the device responded.
            return modbus.ReadHoldingRegisters(0xFFFF, 1, out var buffer);
        }
        /// <summary>
        /// Команда отключения от последовательного соединения
        /// </summary>
        /// <returns></returns>
        public MB_ErrorCodes DisconectModbus()
        {
            // Returns NO_ERROR whatever the disconnect did. A failure in Disconnect surfaces only
            // if it throws.
            modbus.Disconnect();
            return MB_ErrorCodes.NO_ERROR;
        }

        /// <summary>
        /// Cоединяется по последовательному каналу связи
        /// </summary>
        /// <returns></returns>
        public MB_ErrorCodes ConectModbus()
        {
            // Like DisconectModbus, this reports NO_ERROR unconditionally after Connect returns.
            modbus.Connect();
            return MB_ErrorCodes.NO_ERROR;
        }

        /// <summary>
        /// Получает тип интерфейса устройства
        /// </summary>
        public MB_ErrorCodes GetConnectionTypeFromDevice(out ushort numInterface)
        {
            // 0xFFFF marks the value as not read. The mapped 0x01FF is 0xFE5A in layout 1.
            numInterface = 0xFFFF;
            MB_ErrorCodes ret = modbus.ReadHoldingRegisters(GetActualAddressCardData(0x01FF), 1, out var buffer);
            if (ret == MB_ErrorCodes.NO_ERROR)
            {
                numInterface = ModbusConvert.ToUInt16(buffer, 0, SwapFormat.LittleEndianByteSwap);
            }
            return ret;
        }

        /// <summary>
        /// Получает информацию об устройстве
        /// </summary>
        /// <param name="mM_AboutDevice"></param>
        /// <returns></returns>
        public MB_ErrorCodes ReadInfoAboutDevice(out MM_AboutDevice mM_AboutDevice)
        {
            mM_AboutDevice = new MM_AboutDevice();
            // Eight registers from the mapped 0x0100 (0xFDE0 in layout 1) make a 16-byte block.
            // Bytes 6–7, the fourth register, are not decoded.
            MB_ErrorCodes ret = modbus.ReadHoldingRegisters(GetActualAddressCardData(0x0100), 8, out var buffer);
            if (ret == MB_ErrorCodes.NO_ERROR)
            {
                // On a short or long reply, mM_AboutDevice is left as the empty object created
                // above.
                if (buffer.Length != 16)
                {
                    return MB_ErrorCodes.BAD_RESPONSE;
                }

                mM_AboutDevice.Type = ModbusConvert.ToUInt16(buffer, 0, SwapFormat.LittleEndianByteSwap);
                mM_AboutDevice.SerialNum = ModbusConvert.ToUInt16(buffer, 2, SwapFormat.LittleEndianByteSwap);
                // Manufacture word: the top 4 bits are the month and the low 12 bits the year. For
                // example, 0xA005 gives month 10 and year 5. GetDateofManufacture splits register
                // 0x0102 the same way.
                ushort productDate = ModbusConvert.ToUInt16(buffer, 4, SwapFormat.LittleEndianByteSwap);
                mM_AboutDevice.ProductDate_M = (ushort)((productDate & 0xF000) >> 12);
                mM_AboutDevice.ProductDate_Y = (ushort)((productDate & 0x0FFF));
                mM_AboutDevice.Version_65Func = ModbusConvert.ToUInt16(buffer, 8, SwapFormat.LittleEndianByteSwap);
                mM_AboutDevice.VersionBFPO = ModbusConvert.ToUInt16(buffer, 10, SwapFormat.LittleEndianByteSwap);
                // Software-date word packed as day in bits 15–11, month in bits 10–7 and year in
                // bits 6–0. For example, 0x7A8C gives day 15, month 5 and year 12.
                productDate = ModbusConvert.ToUInt16(buffer, 12, SwapFormat.LittleEndianByteSwap);
                mM_AboutDevice.PoDate_D = (ushort)((productDate & 0xF800) >> 11);
                mM_AboutDevice.PoDate_M = (ushort)((productDate & 0x0780) >> 7);
                mM_AboutDevice.PoDate_Y = (ushort)((productDate & 0x007F));
                mM_AboutDevice.Sybtype = ModbusConvert.ToUInt16(buffer, 14, SwapFormat.LittleEndianByteSwap);
            }
            return ret;
        }

        /// <summary>
        /// Команда перехода в интерфейсной связи между УСПД и ГАРА
        /// </summary>
        /// <returns></returns>
        public MB_ErrorCodes SetConnectionUSPDandELRITOR()
        {
            // commandAddress is used here without GetActualAddressCardData, so this command always
            // goes to 0x0001 whatever versionCardData is.
            return modbus.WriteSingleRegisters(commandAddress, 0xA0C1);
        }

        /// <summary>
        /// Отправляет команду на обновление прошивки аналогового модуля
        /// </summary>
        public MB_ErrorCodes StartUpdateFrimwareAnalog_1()
        {
            // Codes 0x001B and 0x001C on 0xFFFE start the two analog-module updates. Their results
            // are read back from 0xFE27 and 0xFE28 by the ReadStatusUpdateAnalog methods.
            return modbus.WriteSingleRegisters(0xFFFE, 0x001B);
        }
        /// <summary>
        /// Отправляет команду на обновление прошивки аналогового модуля 2
        /// </summary>
        public MB_ErrorCodes StartUpdateFrimwareAnalog_2()
        {
            return modbus.WriteSingleRegisters(0xFFFE, 0x001C);
        }
        /// <summary>
        /// Получает код ошибки о процессе обновления прошивки аналогового модуля
        /// </summary>
        public MB_ErrorCodes ReadStatusUpdateAnalog_1(out ushort code)
        {
            code = 0;
            // Fixed address paired with StartUpdateFrimwareAnalog_1. code stays 0 on a failed
            // read.
            MB_ErrorCodes ret = modbus.ReadHoldingRegisters(0xFE27, 1, out var buffer);
            if (ret == MB_ErrorCodes.NO_ERROR)
            {
                code = ModbusConvert.ToUInt16(buffer, 0, SwapFormat.LittleEndianByteSwap);
            }
            return ret;
        }
        public MB_ErrorCodes ReadStatusUpdateAnalog_2(out ushort code)
        {
            code = 0;
            // Fixed address paired with StartUpdateFrimwareAnalog_2. It follows the same pattern
            // as ReadStatusUpdateAnalog_1.
            MB_ErrorCodes ret = modbus.ReadHoldingRegisters(0xFE28, 1, out var buffer);
            if (ret == MB_ErrorCodes.NO_ERROR)
            {
                code = ModbusConvert.ToUInt16(buffer, 0, SwapFormat.LittleEndianByteSwap);
            }
            return ret;
        }

        /// <summary>
        /// Получает время последнего сохраненного события из регистров 0xFE29-0xFE2A
        /// </summary>
        /// <param name="timestampSeconds">Unix timestamp в секундах</param>
        /// <returns>Код ошибки</returns>
        public MB_ErrorCodes GetLastSavedEventTimestamp(out uint timestampSeconds)
        {
            timestampSeconds = 0;
            MB_ErrorCodes result = modbus.ReadHoldingRegisters(0xFE29, 2, out var buffer);

            // A reply without exactly two registers leaves timestampSeconds at 0 while the method
            // still returns the transport's code.
            if (result == MB_ErrorCodes.NO_ERROR && buffer != null && buffer.Length == 4)
            {
                // Объединяем два uint16 в uint32 согласно протоколу
                timestampSeconds = ModbusConvert.ToUInt32(buffer, 0, SwapFormat.LittleEndianByteSwap);
            }

            return result;
        }

        public MB_ErrorCodes GetEventLogInfo(TypeJournal typeJournal, out InfoJournal infoJournal)
        {
            return Func0x41.GetEventLogInfo(modbus, typeJournal, out infoJournal);
        }
        /// <summary>
        /// The two GetUpdatedMessageLog overloads differ only in the element type of the out
        /// collection, so the compiler picks the overload from the type of the variable passed as
        /// out. This overload does not pass modbus to Func0x41.
        /// </summary>
        public MB_ErrorCodes GetUpdatedMessageLog(TypeJournal typeJournal, uint recordNumber, uint countNumbers, ulong lastRecordNum, out ObservableCollection<EventMessageElement> eventMessageElement)
        {
            return Func0x41.GetEventLog(typeJournal, recordNumber, countNumbers, lastRecordNum, out eventMessageElement);
        }
        /// <summary>
        /// Reads sync-journal records instead of message records, and passes modbus explicitly.
        /// </summary>
        public MB_ErrorCodes GetUpdatedMessageLog(TypeJournal typeJournal, uint recordNumber, uint countNumbers, ulong lastRecordNum, out ObservableCollection<EventSyncJournalElement> eventMessageElement)
        {
            return Func0x41.GetEventSyncLog(modbus, typeJournal, recordNumber, countNumbers, lastRecordNum, out eventMessageElement);
        }
        /// <summary>
        /// Packs the password as UTF-8 into 7 registers (14 bytes), two bytes per register with the
        /// first byte in the low half. Example: "ab" gives 0x6261 in the first register. A
        /// password longer than 14 bytes is cut to its first 14 bytes. An odd last byte
        /// is sent in the low half with a zero high half.
        /// </summary>
        public MB_ErrorCodes SetAccesLevel(string pass)
        {
            ushort[] passAdr = new ushort[7];
            byte[] parol = Encoding.UTF8.GetBytes(pass);
            // Pads an odd byte count with one zero byte so the loop below can always read whole
            // pairs. For example, "abc" becomes 4 bytes, with 0 in the high half of the second
            // register.
            Array.Resize(ref parol, parol.Length + parol.Length % 2);
            for (int i = 0; i < Math.Min(parol.Length / 2, passAdr.Length); i++)
            {
                // Only the first 7 pairs are packed. For longer input the zero-fill loop below
                // does not run, because parol.Length / 2 is already 7 or more.
                passAdr[i] = ModbusConvert.ToUInt16(new byte[] { parol[i * 2 + 1], parol[i * 2] }, 0, SwapFormat.LittleEndianByteSwap);
            }
            for (int i = parol.Length / 2; i < 7; i++)
            {
                passAdr[i] = 0;
            }
            return modbus.WriteMultipleRegisters(0x0132, passAdr);
        }

        /// <summary>
        /// Получает уровень доступа к УСТ
        /// </summary>
        /// <param name="accessLevel">0 - нет доступа, 1 - пользователь, 2-администратор</param>
        /// <returns></returns>
        public MB_ErrorCodes GetAccessLevel(out ushort accessLevel)
        {
            // The mapped 0x0130 is 0xFE10 in layout 1. accessLevel is set to 0 on every failed
            // read.
            MB_ErrorCodes retVal = modbus.ReadHoldingRegisters(GetActualAddressCardData(0x0130), 1, out var buffer);
            if (retVal == MB_ErrorCodes.NO_ERROR)
            {
                accessLevel = ModbusConvert.ToUInt16(buffer, 0, SwapFormat.LittleEndianByteSwap);
                return retVal;
            }
            accessLevel = 0;
            return retVal;
        }

        /// <summary>
        /// Создает пользователя
        /// </summary>
        /// <param name="code">Код привилегии пользователя</param>
        /// <param name="nameUser">Имя пользователя. Не более 12 символов. Хранится без '\0' в конце</param>
        /// <param name="passUser">Пароль пользователя. Не более 12 символов. Хранится без '\0' в конце</param>
        /// <returns></returns>
        public MB_ErrorCodes CreateUser(byte code, string nameUser, string passUser)
        {
            // These user and password calls all forward to Func0x41 with the shared client. Name
            // and password length limits are handled there, not here.
            return Func0x41.CreateUser(modbus, code, nameUser, passUser);
        }

        /// <summary>
        /// Удаляет пользователя
        /// </summary>
        /// <param name="nameUser"></param>
        /// <returns></returns>
        public MB_ErrorCodes DeleteUser(string nameUser)
        {
            return Func0x41.DeleteUser(modbus, nameUser);
        }

        /// <summary>
        /// Задание пароля для запуска сессии для работы с КИВИ
        /// </summary>
        /// <param name="nameUser"></param>
        /// <param name="passUser"></param>
        /// <returns></returns>
        public MB_ErrorCodes SetPasswordForRemoteControl(string nameUser, string passUser)
        {
            return Func0x41.SetPasswordForRemoteControl(modbus, nameUser, passUser);
        }

        /// <summary>
        /// Задание пароля для запуска сессии
        /// </summary>
        /// <param name="nameUser"></param>
        /// <param name="passUser"></param>
        /// <param name="answer"></param>
        /// <returns></returns>
        public MB_ErrorCodes EnterPasswordForSession(string nameUser, string passUser, out AnswerForEnterPass answer)
        {
            // answer carries the device's reply to the login attempt. Its content is decided
            // inside UserFunc.
            return Func0x41.EnterPasswordForSession(modbus, nameUser, passUser, out answer);
        }

        /// <summary>
        /// Задание пароля для запуска сессии для работы с по КИВИ
        /// </summary>
        /// <param name="nameUser"></param>
        /// <param name="passUser"></param>
        /// <returns></returns>
        public MB_ErrorCodes SetPasswordForKiwi(string nameUser, string passUser)
        {
            return Func0x41.SetPasswordForKiwi(modbus, nameUser, passUser);
        }

        /// <summary>
        /// Задание кода для запуска сессии для работы с по КИВИ
        /// </summary>
        /// <param name="code"></param>
        /// <param name="nameUser"></param>
        /// <returns></returns>
        public MB_ErrorCodes SetCodeAccess(byte code, string nameUser)
        {
            return Func0x41.SetCodeAccess(modbus, code, nameUser);
        }
        #region Функции для работы паролей и авторизации
        /// <summary>
        /// Чтение данных о текущем пользователе системы
        /// </summary>
        /// <param name="userData"></param>
        /// <returns></returns>
        public MB_ErrorCodes ReadCurrentUserData(out UserData0x41 userData)
        {
            return Func0x41.ReadCurrentUserData(modbus, out userData);
        }

        /// <summary>
        /// Чтение данных указанного пользователя
        /// </summary>
        /// <param name="name">Имя пользователя</param>
        /// <param name="userDataList">Считаные по имени пользователя данные</param>
        /// <returns></returns>
        public MB_ErrorCodes ReadUserData(string name, out ObservableCollection<UserData0x41> userDataList)
        {
            return Func0x41.ReadUserData(modbus, name, out userDataList);
        }

        /// <summary>
        /// Сменить имя пользователя
        /// </summary>
        /// <param name="pastNameUser"></param>
        /// <param name="newNameUser"></param>
        /// <returns></returns>
        public MB_ErrorCodes ChangeNameUser(string pastNameUser, string newNameUser)
        {
            return Func0x41.ChangeNameUser(modbus, pastNameUser, newNameUser);
        }

        #endregion

        #region Для настроек протоколов

        /// <summary>
        /// Команда задание настроек безопасности
        /// </summary>
        /// <param name="informationSecurity"></param>
        /// <returns></returns>
        public MB_ErrorCodes SetSecuritySettings(InformationSecurity informationSecurity)
        {
            // Security settings are sent and read in full through Func0x41. No caching happens
            // here, so each Get call reads from the device.
            return Func0x41.SetSecuritySettings(modbus, informationSecurity);
        }
        public MB_ErrorCodes GetSecuritySettings(out InformationSecurity informationSecurity)
        {
            return Func0x41.GetSecuritySettings(modbus, out informationSecurity);
        }

        /// <summary>
        /// Подтверждение поиска отвечяющих устройств на портах
        /// </summary>
        /// <param name="ports"></param>
        /// <returns></returns>
        public MB_ErrorCodes StartStopSearchOnPorts(ObservableCollection<PortsAndRangeOfAdress> ports, bool commandSearch)
        {
            // commandSearch chooses between starting and stopping the scan for the listed port
            // ranges. GetDevicesFromSearchedPorts then returns the found devices as raw bytes for
            // the caller to decode.
            return Func0x41.StartStopSearchOnPorts(modbus, ports, commandSearch);
        }
        /// <summary>
        /// Получаем список устройств из поиска по портам
        /// </summary>
        /// <param name="ports"></param>
        /// <returns></returns> 
        public MB_ErrorCodes GetDevicesFromSearchedPorts(ObservableCollection<PortsAndRangeOfAdress> ports, out byte[] data)
        {
            return Func0x41.GetDevicesFromSearchedPorts(modbus, ports, out data);
        }
        /// <summary>
        /// Получает состояние сетевых интерфейсов
        /// </summary>
        /// <param name="netInterfaces"></param>
        /// <returns></returns>
        public MB_ErrorCodes GetStateNetInterfaces(NetInterfaces netInterfaces)
        {
            // Forwards without modbus. Func0x41 uses the client it was built with.
            return Func0x41.GetStateNetInterfaces(netInterfaces);
        }
        /// <summary>
        /// Читает сигналы из устройства
        /// </summary>
        /// <param name="signals"></param>
        /// <returns></returns>
        public MB_ErrorCodes GetStateSignalsFromDevices(List<SignalsToRead> signals, byte version = 1)
        {
            // version defaults to 1 and is passed through unchanged. It selects the record format
            // inside UserFunc.
            return Func0x41.GetStateSignalsFromDevices(modbus, signals, version);
        }
        /// <summary>
        /// Записывает Виды поддерживаемых сигналов для заданного адреса устройства
        /// </summary>
        /// <param name="signal"></param>
        /// <returns></returns>
        public MB_ErrorCodes SetStateSignalsFromDevices(SignalsToWrite signal, byte version = 1)
        {
            return Func0x41.SetStateSignalsFromDevices(modbus, signal, version);
        }

        #endregion
        #region функции для снятия и выставления корректировок
        /// <summary>
        /// Получает смещение и коэффициент коррекций аналоговых сигналов
        /// </summary>
        /// <param name="FKIKAInputs"></param>
        /// <param name="FKIKAOutputs"></param>
        /// <returns></returns>
        public MB_ErrorCodes ReadCalibrationFromExtModule(ObservableCollection<FKIKAInputs> FKIKAInputs, ObservableCollection<FKIKAOutput> FKIKAOutputs, uint numberExtModule = 1)
        {
            // numberExtModule defaults to 1 and chooses the external module. Read results are
            // written into the two caller-owned collections.
            return Func0x41.ReadCalibrationFromExtModule(modbus, FKIKAInputs, FKIKAOutputs, numberExtModule);
        }
        /// <summary>
        /// Запись смещения и коэффициент коррекций аналоговых сигналов
        /// </summary>
        /// <param name="FKIKAInputs"></param>
        /// <param name="FKIKAOutputs"></param>
        /// <returns></returns>
        public MB_ErrorCodes WriteCalibrationToExtModule(ObservableCollection<FKIKAInputs> FKIKAInputs, ObservableCollection<FKIKAOutput> FKIKAOutputs, uint numberExtModule = 1)
        {
            return Func0x41.WriteCalibrationToExtModule(modbus, FKIKAInputs, FKIKAOutputs, numberExtModule);
        }
        /// <summary>
        /// Команда на запуск поиска сигналов на подключенном устройстве 
        /// </summary>
        /// <param name="numInterface"></param>
        /// <param name="deviceAddress"></param>
        /// <param name="deviceAddressASDU"></param>
        /// <param name="timeSearch"></param>
        /// <param name="flagScan"></param>
        /// <returns></returns>
        public MB_ErrorCodes StartSearchSignalsOnDevice(byte numInterface, uint deviceAddress, uint deviceAddressASDU, byte timeSearch, byte flagScan = 1)
        {
            return Func0x41.StartSearchSignalsOnDevice(modbus, numInterface, deviceAddress, deviceAddressASDU, flagScan, timeSearch);
        }
        /// <summary>
        /// Получает полученные сигналы на устройствах по транспорту МЭК 101 из правой платы
        /// </summary>
        /// <param name="numInterface"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public MB_ErrorCodes GetSignals101FromSearchedPorts(byte numInterface, out byte[] data)
        {
            // Returns raw bytes. Decoding them is left to the caller.
            return Func0x41.GetSignals101FromSearchedPorts(modbus, numInterface, out data);
        }
        #endregion

        #region УСТ и ЦС Гары

        /// <summary>
        /// Same call as GetSystemUstValues.
        /// </summary>
        public MB_ErrorCodes ReadFCandCSettingsValues(FCandCModel fCandCModel)
        {
            return Func0x41.ReadFCandCSettingsValues(modbus, fCandCModel);
        }
        #endregion

        /// <summary>
        /// Записывает заводской номер и дату выпуска (Код функции 0х41)
        /// </summary>
        /// <param name="serialNum"></param>
        /// <returns></returns>
        public MB_ErrorCodes WriteSerialNumAndDate(uint serialNum, byte versionStruct = 1, byte typeDevice = 13)
        {
            // versionStruct defaults to 1 and typeDevice to 13. Both are forwarded unchanged.
            return Func0x41.WriteSerialNumAndDate(modbus, serialNum, versionStruct, typeDevice);
        }


        public MB_ErrorCodes DownloadLogsInRange(TypeJournal typeJournal, uint startRecord, uint recordsCount, ulong lastRecordNum, out ObservableCollection<EventMessageElement> eventMessageElements)
        {
            // Stays null if reading the journal info fails.
            eventMessageElements = null;

            // 1. Получаем информацию о журнале - длина записи и количество записей
            MB_ErrorCodes result = Func0x41.GetEventLogInfo(modbus, typeJournal, out InfoJournal infoJournal);
            // If the call succeeds but gives no info, the method returns NO_ERROR with a null
            // collection.
            if (result != MB_ErrorCodes.NO_ERROR || infoJournal == null)
            {
                return result;
            }

            // 2. Проверяем, что запрошенный диапазон существует в журнале
            if (startRecord >= infoJournal.CountRecord || recordsCount == 0)
            {
                // An empty or out-of-range request still returns an empty collection, not null,
                // together with EXTENDED_USER_ERROR.
                eventMessageElements = new ObservableCollection<EventMessageElement>();
                return MB_ErrorCodes.EXTENDED_USER_ERROR;
            }

            // 3. Корректируем количество запрашиваемых записей
            recordsCount = Math.Min(recordsCount, infoJournal.CountRecord - startRecord);

            // Records are fetched in chunks of at most 253.
            const uint TARGET_CHUNK_LIMIT = 253; // Для журнала сообщений (FC 65)

            // Ceiling division. For example, start 100, a requested count of 600 and CountRecord
            // 500 clamp the count to 400, and (400 + 252) / 253 = 2 chunks.
            uint totalChunks = (recordsCount + TARGET_CHUNK_LIMIT - 1) / TARGET_CHUNK_LIMIT;

            eventMessageElements = new ObservableCollection<EventMessageElement>();

            for (uint chunk = 0; chunk < totalChunks; chunk++)
            {
                uint chunkStartRecord = startRecord + (chunk * TARGET_CHUNK_LIMIT);
                // Continuing the example: chunk 0 covers records 100–352 (253 records), and chunk
                // 1 starts at 353 and takes min(253, 400 − 253) = 147 records.
                uint chunkRecordsCount = Math.Min(TARGET_CHUNK_LIMIT, recordsCount - (chunk * TARGET_CHUNK_LIMIT));

                // Запрашиваем данные с учетом lastRecordNum для корректного энкодинга
                result = Func0x41.GetEventLog(typeJournal, chunkStartRecord, chunkRecordsCount, lastRecordNum, out ObservableCollection<EventMessageElement> chunkElements);

                // One failed chunk throws away the records already gathered, so the caller gets
                // either the whole range or null.
                if (result != MB_ErrorCodes.NO_ERROR)
                {
                    eventMessageElements = null;
                    return result;
                }

                // Chunks are appended in order, so the collection follows record order from
                // startRecord.
                foreach (var element in chunkElements)
                {
                    eventMessageElements.Add(element);
                }
            }

            return MB_ErrorCodes.NO_ERROR;
        }

        /// <summary>
        /// Same clamping, chunking and all-or-nothing rules as DownloadLogsInRange. The difference
        /// is that each chunk is read with GetEventSyncLog, which is handed modbus explicitly.
        /// </summary>
        public MB_ErrorCodes DownloadSyncLogsInRange(TypeJournal typeJournal, uint startRecord, uint recordsCount, ulong lastRecordNum, out ObservableCollection<EventSyncJournalElement> eventMessageElements)
        {
            eventMessageElements = null;

            // 1. Получаем информацию о журнале - длина записи и количество записей
            MB_ErrorCodes result = Func0x41.GetEventLogInfo(modbus, typeJournal, out InfoJournal infoJournal);
            if (result != MB_ErrorCodes.NO_ERROR || infoJournal == null)
            {
                return result;
            }

            // 2. Проверяем, что запрошенный диапазон существует в журнале
            if (startRecord >= infoJournal.CountRecord || recordsCount == 0)
            {
                // Empty collection with EXTENDED_USER_ERROR, matching the message-log version.
                eventMessageElements = new ObservableCollection<EventSyncJournalElement>();
                return MB_ErrorCodes.EXTENDED_USER_ERROR;
            }

            // 3. Корректируем количество запрашиваемых записей
            recordsCount = Math.Min(recordsCount, infoJournal.CountRecord - startRecord);

            // The same chunk size as the message journal is used here.
            const uint TARGET_CHUNK_LIMIT = 253; // Для журнала сообщений (FC 65)

            uint totalChunks = (recordsCount + TARGET_CHUNK_LIMIT - 1) / TARGET_CHUNK_LIMIT;

            eventMessageElements = new ObservableCollection<EventSyncJournalElement>();

            for (uint chunk = 0; chunk < totalChunks; chunk++)
            {
                uint chunkStartRecord = startRecord + (chunk * TARGET_CHUNK_LIMIT);
                uint chunkRecordsCount = Math.Min(TARGET_CHUNK_LIMIT, recordsCount - (chunk * TARGET_CHUNK_LIMIT));

                // Запрашиваем данные с учетом lastRecordNum для корректного энкодинга
                result = Func0x41.GetEventSyncLog(modbus, typeJournal, chunkStartRecord, chunkRecordsCount, lastRecordNum, out ObservableCollection<EventSyncJournalElement> chunkElements);

                if (result != MB_ErrorCodes.NO_ERROR)
                {
                    // Records from earlier chunks are dropped on failure.
                    eventMessageElements = null;
                    return result;
                }

                foreach (var element in chunkElements)
                {
                    eventMessageElements.Add(element);
                }
            }

            return MB_ErrorCodes.NO_ERROR;
        }

        /// <summary>
        /// Возвращает состояние выходных цепей к блоку
        /// </summary>
        /// <returns></returns>
        public bool[] GetStateFLDO()
        {
            // All 256 entries start false, so a failed or null read returns an all-false array and
            // no error code.
            bool[] fldo = new bool[256];

            // 0xA401 is outside every range listed in GetActualAddressCardData, so it is read as
            // is, like 0xA200 in GetStateFLAO.
            MB_ErrorCodes retCode = modbus.ReadHoldingRegisters(0xA401, 16, out var buffer);
            if (retCode == MB_ErrorCodes.NO_ERROR)
            {
                if (buffer != null)
                {
                    // 16 words × 16 bits fill indexes 0–255.
                    for (int i = 0; i < 16; i++)
                    {
                        ushort word = ModbusConvert.ToUInt16(buffer, i * 2, SwapFormat.LittleEndianByteSwap);
                        for (int j = 0; j < 16; j++)
                        {
                            // Bit j of word i goes to index i*16 + j. For example, word 1 equal to
                            // 0x0005 sets indexes 16 and 18.
                            if ((word & 1 << j) != 0)
                            {
                                fldo[i * 16 + j] = true;
                            }
                            else
                            {
                                fldo[i * 16 + j] = false;
                            }
                        }
                    }
                }
            }
            return fldo;
        }

        /// <summary>
        /// Отправляет команду на перезагрузку устройства
        /// </summary>
        public MB_ErrorCodes RebootWithFKIK()
        {
            // Writes 0xA0A1 to the mapped command register, 0xFFFE in layout 1. Like the other
            // commandAddress methods, it depends on versionCardData.
            return modbus.WriteSingleRegisters(GetActualAddressCardData(commandAddress), 0xA0A1);
        }

        /// <summary>
        /// Отправляет команду на выход из режима ФКИК без сохранения
        /// </summary>
        public MB_ErrorCodes ExitFKIKWithoutSave()
        {
            // 0xA0A0 is also the second step of ExitFKIKWithSave.
            return modbus.WriteSingleRegisters(GetActualAddressCardData(commandAddress), 0xA0A0);
        }

        /// <summary>
        /// Отправляет команду на выход из режима ФКИК с сохранением значений
        /// </summary>
        public MB_ErrorCodes ExitFKIKWithSave()
        {
            // Saving takes two commands in order: 0xA0B3 first, then the same 0xA0A0 exit as
            // ExitFKIKWithoutSave.
            var retCode = modbus.WriteSingleRegisters(GetActualAddressCardData(0x0001), 0xA0B3);
            if (retCode != MB_ErrorCodes.NO_ERROR)
            {
                return retCode;
            }

            // Only reached after the save write succeeded. If this exit write fails, the save has
            // already been sent.
            retCode = modbus.WriteSingleRegisters(GetActualAddressCardData(0x0001), 0xA0A0);

            return retCode;
        }

        /// <summary>
        /// Получает состояние ФКИК
        /// </summary>
        /// <param name="isFunctionalControlEnabled"></param>
        /// <returns></returns>
        public MB_ErrorCodes GetStateFKIK(out bool isFunctionalControlEnabled)
        {
            isFunctionalControlEnabled = false;
            // The mapped 0x0126 (0xFE06 in layout 1) holds several status bits. This method and
            // the next three each read it again and test a different mask.
            MB_ErrorCodes retCode = modbus.ReadHoldingRegisters(GetActualAddressCardData(0x0126), 1, out var buffer);

            if (retCode == MB_ErrorCodes.NO_ERROR && buffer.Length >= 2)
            {
                ushort value = ModbusConvert.ToUInt16(buffer, 0, SwapFormat.LittleEndianByteSwap); // читаем 2 байта

                // Bit 1 (mask 0x0002). For example, a register value of 0x0282 sets this flag, the
                // 0x80 flag and the 0x200 flag.
                isFunctionalControlEnabled = (value & 0x0002) != 0;
            }

            return retCode;
        }
        /// <summary>
        /// Получает состояние анализ отключен
        /// </summary>
        /// <param name="isFunctionalControlEnabled"></param>
        /// <returns></returns>
        public MB_ErrorCodes GetStateExtModule(out bool isFunctionalControlEnabled)
        {
            isFunctionalControlEnabled = false;
            // Same register as GetStateFKIK. Only the tested bit differs.
            MB_ErrorCodes retCode = modbus.ReadHoldingRegisters(GetActualAddressCardData(0x0126), 1, out var buffer);

            if (retCode == MB_ErrorCodes.NO_ERROR && buffer.Length >= 2)
            {
                ushort value = ModbusConvert.ToUInt16(buffer, 0, SwapFormat.LittleEndianByteSwap); // читаем 2 байта

                // Bit 7 (mask 0x80).
                isFunctionalControlEnabled = (value & 0x80) != 0;
            }

            return retCode;
        }
        /// <summary>
        /// Получает состояние очистки EMMC аналогового модуля
        /// </summary>
        /// <param name="stateEMMCClearing"></param>
        /// <returns></returns>
        public MB_ErrorCodes GetStateExtModuleEMMC(out bool stateEMMCClearing)
        {
            stateEMMCClearing = false;
            // Same status register again. This bit reports the clearing started by
            // ClearEMMCExtModule.
            MB_ErrorCodes retCode = modbus.ReadHoldingRegisters(GetActualAddressCardData(0x0126), 1, out var buffer);

            if (retCode == MB_ErrorCodes.NO_ERROR && buffer.Length >= 2)
            {
                ushort value = ModbusConvert.ToUInt16(buffer, 0, SwapFormat.LittleEndianByteSwap); // читаем 2 байта

                // Bit 8 (mask 0x100).
                stateEMMCClearing = (value & 0x100) != 0;
            }

            return retCode;
        }
        /// <summary>
        /// Получает состояние очистки EMMC базового модуля
        /// </summary>
        /// <param name="stateEMMCClearing"></param>
        /// <returns></returns>
        public MB_ErrorCodes GetStateBaseEMMC(out bool stateEMMCClearing)
        {
            stateEMMCClearing = false;
            // Same status register, read for the clearing started by ClearEMMCBase.
            MB_ErrorCodes retCode = modbus.ReadHoldingRegisters(GetActualAddressCardData(0x0126), 1, out var buffer);

            if (retCode == MB_ErrorCodes.NO_ERROR && buffer.Length >= 2)
            {
                ushort value = ModbusConvert.ToUInt16(buffer, 0, SwapFormat.LittleEndianByteSwap); // читаем 2 байта

                // Bit 9 (mask 0x200).
                stateEMMCClearing = (value & 0x200) != 0;
            }

            return retCode;
        }

        /// <summary>
        /// Отправляет команду на запуска автотеста светодиодов
        /// </summary>
        public MB_ErrorCodes StartAutoTestDiods()
        {
            // Start and stop of the LED self-test are two codes on the same mapped command
            // register: 0xA0A2 and 0xA0A3.
            return modbus.WriteSingleRegisters(GetActualAddressCardData(commandAddress), 0xA0A2);
        }

        /// <summary>
        /// Отправляет команду на остановку автотеста светодиодов
        /// </summary>
        public MB_ErrorCodes StopAutoTestDiods()
        {
            return modbus.WriteSingleRegisters(GetActualAddressCardData(commandAddress), 0xA0A3);
        }

        /// <summary>
        /// Возвращает состояние выходов аналоговых цепей к блоку
        /// </summary>
        /// <returns></returns>
        public float[] GetStateFLAO()
        {
            // Filled chunk by chunk. Chunks that fail stay zero, and no error is reported.
            float[] flao = new float[256]; // 256 float (1024 байта)

            // 5 chunks read 4 × 124 + 16 = 512 registers, which is 1024 bytes or 256 floats.
            ushort chunkSize = 124; // Возможно не более 125 регистров
            int totalChunks = 5;

            for (int chunk = 0; chunk < totalChunks; chunk++)
            {
                // Starts: 0xA200, 0xA27C, 0xA2F8, 0xA374 and 0xA3F0.
                ushort startAddr = (ushort)(0xA200 + (chunk * chunkSize));
                // The last chunk takes only what remains: 512 − 4 × 124 = 16 registers.
                ushort registersToRead = (ushort)(chunk == totalChunks - 1 ?
                    512 - (chunk * chunkSize) : chunkSize);

                MB_ErrorCodes result = modbus.ReadHoldingRegisters(startAddr, registersToRead, out var buffer);

                // A reply of the wrong length skips the whole chunk, so its 62 (or 8) floats stay
                // 0.
                if (result == MB_ErrorCodes.NO_ERROR && buffer.Length == registersToRead * 2)
                {
                    // A 124-register chunk is 248 bytes, which holds 62 whole floats. Each
                    // chunk's floats therefore start at chunk*62, and the 16-register last chunk
                    // supplies 8 floats at indexes 248–255.
                    int startFloatIndex = chunk * 62;
                    int floatsInChunk = buffer.Length / 4;

                    for (int i = 0; i < floatsInChunk; i++)
                    {
                        int bufferOffset = i * 4;
                        // 248 and 32 are both multiples of 4, so every i within floatsInChunk
                        // passes this bounds check.
                        if (bufferOffset + 3 < buffer.Length)
                        {
                            flao[startFloatIndex + i] = ModbusConvert.ToSingle(buffer, bufferOffset, SwapFormat.LittleEndianByteSwap);
                        }
                    }

                }

            }
            return flao;
        }

        /// <summary>
        /// Опрашивает устройство в режиме коммуникационной диагностики
        /// </summary>
        /// <param name="diagnostics"></param>
        /// <returns></returns>
        public MB_ErrorCodes ReadCommunicationDiagnostics(ObservableCollection<CommunicationDiagnosticsElement> diagnostics)
        {
            // The caller's collection must hold at least six elements. Each block of 12 registers
            // becomes six 32-bit counters read in BigEndian order, unlike most reads here.
            MB_ErrorCodes result = MB_ErrorCodes.NO_ERROR;

            // First block at 0xFF00. Later blocks are at 0xFF10, 0xFF20, 0xFF30, 0xFF80 and
            // 0xFF90, filling elements 1–5 in that order.
            result = modbus.ReadHoldingRegisters(0xff00, 12, out var buffer);
            if (result != MB_ErrorCodes.NO_ERROR)
                return result;

            if (buffer.Length != 24)
                return MB_ErrorCodes.BAD_RESPONSE;

            // Byte offsets 0, 4, 8, 12, 16 and 20 give the six counters.
            diagnostics[0].FrameSent = ModbusConvert.ToUInt32(buffer, 0, SwapFormat.BigEndian);
            diagnostics[0].FrameReceived = ModbusConvert.ToUInt32(buffer, 4, SwapFormat.BigEndian);
            diagnostics[0].ErrorsTransmit = ModbusConvert.ToUInt32(buffer, 8, SwapFormat.BigEndian);
            diagnostics[0].ErrorsHAL = ModbusConvert.ToUInt32(buffer, 12, SwapFormat.BigEndian);
            diagnostics[0].ErrorsFrame = ModbusConvert.ToUInt32(buffer, 16, SwapFormat.BigEndian);
            diagnostics[0].ErrorsCRC = ModbusConvert.ToUInt32(buffer, 20, SwapFormat.BigEndian);
            diagnostics[0].UpdateData();


            // A failure at any block returns at once. Elements filled before it keep their new
            // values and have already had UpdateData called.
            result = modbus.ReadHoldingRegisters(0xff10, 12, out buffer);
            if (result != MB_ErrorCodes.NO_ERROR)
                return result;

            if (buffer.Length != 24)
                return MB_ErrorCodes.BAD_RESPONSE;

            diagnostics[1].FrameSent = ModbusConvert.ToUInt32(buffer, 0, SwapFormat.BigEndian);
            diagnostics[1].FrameReceived = ModbusConvert.ToUInt32(buffer, 4, SwapFormat.BigEndian);
            diagnostics[1].ErrorsTransmit = ModbusConvert.ToUInt32(buffer, 8, SwapFormat.BigEndian);
            diagnostics[1].ErrorsHAL = ModbusConvert.ToUInt32(buffer, 12, SwapFormat.BigEndian);
            diagnostics[1].ErrorsFrame = ModbusConvert.ToUInt32(buffer, 16, SwapFormat.BigEndian);
            diagnostics[1].ErrorsCRC = ModbusConvert.ToUInt32(buffer, 20, SwapFormat.BigEndian);
            diagnostics[1].UpdateData();

            result = modbus.ReadHoldingRegisters(0xff20, 12, out buffer);
            if (result != MB_ErrorCodes.NO_ERROR)
                return result;

            if (buffer.Length != 24)
                return MB_ErrorCodes.BAD_RESPONSE;

            diagnostics[2].FrameSent = ModbusConvert.ToUInt32(buffer, 0, SwapFormat.BigEndian);
            diagnostics[2].FrameReceived = ModbusConvert.ToUInt32(buffer, 4, SwapFormat.BigEndian);
            diagnostics[2].ErrorsTransmit = ModbusConvert.ToUInt32(buffer, 8, SwapFormat.BigEndian);
            diagnostics[2].ErrorsHAL = ModbusConvert.ToUInt32(buffer, 12, SwapFormat.BigEndian);
            diagnostics[2].ErrorsFrame = ModbusConvert.ToUInt32(buffer, 16, SwapFormat.BigEndian);
            diagnostics[2].ErrorsCRC = ModbusConvert.ToUInt32(buffer, 20, SwapFormat.BigEndian);
            diagnostics[2].UpdateData();


            result = modbus.ReadHoldingRegisters(0xff30, 12, out buffer);
            if (result != MB_ErrorCodes.NO_ERROR)
                return result;

            if (buffer.Length != 24)
                return MB_ErrorCodes.BAD_RESPONSE;

            diagnostics[3].FrameSent = ModbusConvert.ToUInt32(buffer, 0, SwapFormat.BigEndian);
            diagnostics[3].FrameReceived = ModbusConvert.ToUInt32(buffer, 4, SwapFormat.BigEndian);
            diagnostics[3].ErrorsTransmit = ModbusConvert.ToUInt32(buffer, 8, SwapFormat.BigEndian);
            diagnostics[3].ErrorsHAL = ModbusConvert.ToUInt32(buffer, 12, SwapFormat.BigEndian);
            diagnostics[3].ErrorsFrame = ModbusConvert.ToUInt32(buffer, 16, SwapFormat.BigEndian);
            diagnostics[3].ErrorsCRC = ModbusConvert.ToUInt32(buffer, 20, SwapFormat.BigEndian);
            diagnostics[3].UpdateData();


            // The fifth block skips ahead to 0xFF80 and the sixth to 0xFF90. 0xFF40–0xFF7F are not
            // read.
            result = modbus.ReadHoldingRegisters(0xff80, 12, out buffer);
            if (result != MB_ErrorCodes.NO_ERROR)
                return result;

            if (buffer.Length != 24)
                return MB_ErrorCodes.BAD_RESPONSE;

            diagnostics[4].FrameSent = ModbusConvert.ToUInt32(buffer, 0, SwapFormat.BigEndian);
            diagnostics[4].FrameReceived = ModbusConvert.ToUInt32(buffer, 4, SwapFormat.BigEndian);
            diagnostics[4].ErrorsTransmit = ModbusConvert.ToUInt32(buffer, 8, SwapFormat.BigEndian);
            diagnostics[4].ErrorsHAL = ModbusConvert.ToUInt32(buffer, 12, SwapFormat.BigEndian);
            diagnostics[4].ErrorsFrame = ModbusConvert.ToUInt32(buffer, 16, SwapFormat.BigEndian);
            diagnostics[4].ErrorsCRC = ModbusConvert.ToUInt32(buffer, 20, SwapFormat.BigEndian);
            diagnostics[4].UpdateData();


            result = modbus.ReadHoldingRegisters(0xff90, 12, out buffer);
            if (result != MB_ErrorCodes.NO_ERROR)
                return result;

            if (buffer.Length != 24)
                return MB_ErrorCodes.BAD_RESPONSE;

            diagnostics[5].FrameSent = ModbusConvert.ToUInt32(buffer, 0, SwapFormat.BigEndian);
            diagnostics[5].FrameReceived = ModbusConvert.ToUInt32(buffer, 4, SwapFormat.BigEndian);
            diagnostics[5].ErrorsTransmit = ModbusConvert.ToUInt32(buffer, 8, SwapFormat.BigEndian);
            diagnostics[5].ErrorsHAL = ModbusConvert.ToUInt32(buffer, 12, SwapFormat.BigEndian);
            diagnostics[5].ErrorsFrame = ModbusConvert.ToUInt32(buffer, 16, SwapFormat.BigEndian);
            diagnostics[5].ErrorsCRC = ModbusConvert.ToUInt32(buffer, 20, SwapFormat.BigEndian);
            diagnostics[5].UpdateData();

            // Only reached when all six blocks succeeded, so this is NO_ERROR.
            return result;
        }

        /// <summary>
        /// Опрашивает устройство в части обшего времени работы и количества запусков 0x012C-0x012F
        /// </summary>
        /// <param name="InfoDeviceHibiscus"></param>
        /// <returns></returns>
        public MB_ErrorCodes ReadInfoAboutDevice(InfoDeviceHibiscus InfoDeviceHibiscus)
        {
            MB_ErrorCodes ret;

            // Overload of ReadInfoAboutDevice chosen by the argument type. It reads four registers
            // from the mapped 0x012C (0xFE0C in layout 1).
            ret = modbus.ReadHoldingRegisters(GetActualAddressCardData(0x012C), 4, out var buffer);
            if (ret != MB_ErrorCodes.NO_ERROR)
                return ret;

            // Two 32-bit values need exactly 8 bytes. Any other length leaves the model untouched
            // and skips UpdateData.
            if (buffer.Length != 8)
                return MB_ErrorCodes.BAD_RESPONSE;

            //Общее время работы устройства
            InfoDeviceHibiscus.DeviceTimeHours = ModbusConvert.ToUInt32(buffer, 0, SwapFormat.LittleEndianByteSwap);
            //Количество запусков устройства
            InfoDeviceHibiscus.DeviceActivationCount = ModbusConvert.ToUInt32(buffer, 4, SwapFormat.LittleEndianByteSwap);

            InfoDeviceHibiscus.UpdateData();
            return ret;
        }
        #region Коммуникационная диагностика для АДП Гато / ГАРА-Д
        /// <summary>
        /// Отправляет команду сброса счётчиков и критериев неисправности
        /// каналов последовательного интерфейса и Ethernet
        /// </summary>
        /// <returns></returns>
        public MB_ErrorCodes ClearCountersDiagnostic()
        {
            // Code 0xA090 on the mapped command register.
            return modbus.WriteSingleRegisters(GetActualAddressCardData(commandAddress), 0xA090);
        }
        #endregion

        #region Работа с функциями изменения времени

        /// <summary>
        /// Читает дату и время душа микроконтроллера.
        /// </summary>
        /// <param name="dateTime">Считанные дата и время.</param>
        /// <returns>Данные корректны или нет</returns>
        public MB_ErrorCodes GetDateTime(out DateTime dateTime)
        {
            dateTime = DateTime.MinValue;
            // Eight registers from the mapped 0x0108 (0xFDE8 in layout 1), in the same layout
            // SetDateTime writes.
            MB_ErrorCodes ret = modbus.ReadHoldingRegisters(GetActualAddressCardData(0x0108), 8, out var buffer);
            if (ret == MB_ErrorCodes.NO_ERROR)
            {
                // On BAD_RESPONSE, dateTime stays DateTime.MinValue.
                if (buffer.Length != 16)
                {
                    return MB_ErrorCodes.BAD_RESPONSE;
                }

                // Registers are ms, s, min, h, day of week, day, month and year. Bytes 8–9, the
                // day of week, are skipped because DateTime derives it itself.
                int Milliseconds = ModbusConvert.ToInt16(buffer, 0, SwapFormat.LittleEndianByteSwap);
                int Second = ModbusConvert.ToInt16(buffer, 2, SwapFormat.LittleEndianByteSwap);
                int Minute = ModbusConvert.ToInt16(buffer, 4, SwapFormat.LittleEndianByteSwap);
                int Hour = ModbusConvert.ToInt16(buffer, 6, SwapFormat.LittleEndianByteSwap);
                int Day = ModbusConvert.ToInt16(buffer, 10, SwapFormat.LittleEndianByteSwap);
                int Month = ModbusConvert.ToInt16(buffer, 12, SwapFormat.LittleEndianByteSwap);
                int Year = ModbusConvert.ToInt16(buffer, 14, SwapFormat.LittleEndianByteSwap);

                // A combination that cannot form a date, such as month 0 or day 31 in a 30-day
                // month, makes the constructor throw. The exception is swallowed, so dateTime
                // stays MinValue while the method still returns NO_ERROR.
                try
                {
                    dateTime = new DateTime(Year, Month, Day, Hour, Minute, Second, Milliseconds);
                }
                catch { }
            }
            return ret;
        }

        /// <summary>
        /// Читает часовой пояс в минутах от -720 до 840.
        /// </summary>
        /// <returns>Считанное значение.</returns>
        public MB_ErrorCodes GetTimeZone(out int[] timeZone)
        {
            // Element 0 is whole hours and element 1 the remaining minutes. Both stay 0 on a
            // failed read.
            timeZone = new int[2];
            MB_ErrorCodes ret = modbus.ReadHoldingRegisters(GetActualAddressCardData(0x0110), 1, out var buffer);
            if (ret == MB_ErrorCodes.NO_ERROR)
            {
                // Read as a signed BigEndian word, unlike most registers here.
                int tmp = ModbusConvert.ToInt16(buffer, 0, SwapFormat.BigEndian);

                // C# division truncates toward zero, so both parts carry the sign. For example,
                // 330 gives [5, 30] and −330 gives [−5, −30].
                timeZone[0] = tmp / 60;
                timeZone[1] = tmp % 60;
            }
            return ret;
        }

        /// <summary>
        /// Получает информацию по летнему переходу отдельным регистром.
        /// </summary>
        /// <returns>Считанное значение.</returns>
        public MB_ErrorCodes GetTimeZoneWithDaylight(out short timeZone)
        {
            timeZone = 0;
            // Mapped 0x0118 (0xFDF8 in layout 1) is returned unchanged as a signed BigEndian
            // value.
            MB_ErrorCodes ret = modbus.ReadHoldingRegisters(GetActualAddressCardData(0x0118), 1, out var buffer);
            if (ret == MB_ErrorCodes.NO_ERROR)
            {
                timeZone = ModbusConvert.ToInt16(buffer, 0, SwapFormat.BigEndian);
            }
            return ret;
        }
        public MB_ErrorCodes GetDateofManufacture(out string dateOfManufacture)
        {
            dateOfManufacture = "";
            // Reads only the manufacture word, the same register ReadInfoAboutDevice decodes from
            // bytes 4–5.
            MB_ErrorCodes ret = modbus.ReadHoldingRegisters(GetActualAddressCardData(0x0102), 1, out var buffer);
            if (ret == MB_ErrorCodes.NO_ERROR)
            {
                ushort dt = ModbusConvert.ToUInt16(buffer, 0, SwapFormat.LittleEndianByteSwap);
                // Bits 15–12 are the month and bits 11–0 the year.
                ushort month = (ushort)((dt >> 12) & 0x000F);
                ushort year = (ushort)(dt & 0x0FFF);
                // Formatted as year then month, with no zero padding. For example, 0xA005 gives
                // "5.10".
                dateOfManufacture = year.ToString() + "." + month.ToString();
            }
            return ret;
        }

        /// <summary>
        /// The four version getters call GetVersionREVPo with different identifiers, whereas
        /// GetVersionPO goes through GetVersionPo.
        /// </summary>
        public MB_ErrorCodes GetVersionBFPO(out VersionPo version)
        {
            return Func0x41.GetVersionREVPo(DeviceIdentificationVersionPo.BfpoVersion, out version);
        }

        public MB_ErrorCodes GetVersionT113(out VersionPo version)
        {
            return Func0x41.GetVersionREVPo(DeviceIdentificationVersionPo.VersionPO_KM, out version);
        }

        public MB_ErrorCodes GetVersionAnalog_1(out VersionPo version)
        {
            return Func0x41.GetVersionREVPo(DeviceIdentificationVersionPo.VersionPO_EXTModule, out version);
        }

        public MB_ErrorCodes GetVersionAnalog_2(out VersionPo version)
        {
            return Func0x41.GetVersionREVPo(DeviceIdentificationVersionPo.VersionPO_EXTModule_2, out version);
        }

        /// <summary>
        /// Читает информацию о переходах на летнее время
        /// </summary>
        /// <returns>Считанные значения</returns>
        public MB_ErrorCodes GetDaylightSavingTimeTransition(out DaylightSavingTimeTransition timeTransition)
        {
            // Starts as an empty object, which is also what a failed or bad-length read returns.
            timeTransition = new DaylightSavingTimeTransition();

            // Seven registers from the mapped 0x0119 (0xFDF9 in layout 1): the start rule in bytes
            // 0–5, the end rule in bytes 6–11 and the difference in bytes 12–13.
            MB_ErrorCodes ret = modbus.ReadHoldingRegisters(GetActualAddressCardData(0x0119), 7, out var buffer);
            if (ret == MB_ErrorCodes.NO_ERROR)
            {
                if (buffer.Length != 14)
                {
                    return MB_ErrorCodes.BAD_RESPONSE;
                }

                // Bytes 2 and 3 are then read as raw buffer bytes, not through ModbusConvert.
                timeTransition.DSTStartMonth = ModbusConvert.ToUInt16(buffer, 0, SwapFormat.LittleEndianByteSwap);
                // A day-of-week code of 0 means byte 3 is a day of the month. Any other code means
                // byte 3 is a week of the month. Only the matching field is set, and the other
                // keeps its default.
                if (buffer[2] == 0)
                {
                    timeTransition.DSTStartDay = buffer[3];
                }
                else
                {
                    timeTransition.DSTStartWeekOfMonth = buffer[3];
                }
                // The raw code is stored in both modes, so 0 shows that the rule is day-of-month.
                timeTransition.DSTStartDayOfWeekCode = buffer[2];
                timeTransition.DSTStartTimeMinute = buffer[4];
                timeTransition.DSTStartTimeHour = buffer[5];

                // The end rule repeats the start layout 6 bytes later.
                timeTransition.DSTEndMonth = ModbusConvert.ToUInt16(buffer, 6, SwapFormat.LittleEndianByteSwap);
                if (buffer[8] == 0)
                {
                    timeTransition.DSTEndDay = buffer[9];
                }
                else
                {
                    timeTransition.DSTEndWeekOfMonth = buffer[9];
                }
                timeTransition.DSTEndDayOfWeekCode = buffer[8];
                timeTransition.DSTEndTimeMinute = buffer[10];
                timeTransition.DSTEndTimeHour = buffer[11];

                // Signed value, so a negative difference survives the read.
                timeTransition.DSTMinuteDifference = ModbusConvert.ToInt16(buffer, 12, SwapFormat.LittleEndianByteSwap);
            }
            return ret;
        }

        /// <summary>
        /// Читает счётчик синхронизации. Если он отличается, то значит надо считать время. Также обновляет его в памяти класса.
        /// </summary>
        /// <returns>Считанное значение</returns>
        public MB_ErrorCodes GetCounterSyncWithDevice(ref ushort oldSyncCounter, out bool isNeed)
        {
            //Инициализация
            isNeed = false;
            // 0xFE59 is fixed, the layout-1 slot of card register 0x1FE, so it does not depend on
            // versionCardData.
            MB_ErrorCodes retCode = modbus.ReadHoldingRegisters(0xFE59, 1, out var buffer);
            if (retCode == MB_ErrorCodes.NO_ERROR)
            {
                ushort newSyncCounter = ModbusConvert.ToUInt16(buffer, 0, SwapFormat.LittleEndianByteSwap);

                // The caller keeps oldSyncCounter between calls. For example, a stored 4 and a
                // read 5 set isNeed and store 5, and the next read of 5 leaves isNeed false. A
                // failed read changes neither.
                if (newSyncCounter != oldSyncCounter)
                {
                    isNeed = true;
                    oldSyncCounter = newSyncCounter;
                }
            }
            return retCode;
        }

        /// <summary>
        /// Читает источник синхронизации времени.
        /// </summary>
        /// <param name="sourceSync">Считанное значение.</param>
        /// <returns>Данные корректны или нет.</returns>
        public MB_ErrorCodes GetSourceSyncFromDevice(out EventTimeSource sourceSync)
        {
            sourceSync = EventTimeSource.TIME_SOURCE_DEFAULT;
            // Fixed 0xFE58, the layout-1 slot of 0x1FD.
            MB_ErrorCodes retCode = modbus.ReadHoldingRegisters(0xFE58, 1, out var buffer);
            if (retCode == MB_ErrorCodes.NO_ERROR)
            {
                ushort tmp = ModbusConvert.ToUInt16(buffer, 0, SwapFormat.LittleEndianByteSwap);
                // Only codes 0–11 are cast to the enum. Larger values leave TIME_SOURCE_DEFAULT.
                if (tmp <= 11)
                {
                    sourceSync = (EventTimeSource)tmp;
                }
            }
            return retCode;
        }
        /// <summary>
        /// Получает номер канала синхронизации
        /// </summary>
        /// <param name="channelSync"></param>
        /// <returns></returns>
        public MB_ErrorCodes GetActiveChannelSync(out ushort channelSync)
        {
            channelSync = 0;
            // In layout 1 the mapped 0x01FD is 0xFE58, the same register GetSourceSyncFromDevice
            // reads.
            MB_ErrorCodes retCode = modbus.ReadHoldingRegisters(GetActualAddressCardData(0x01FD), 1, out var buffer);
            if (retCode == MB_ErrorCodes.NO_ERROR)
            {
                channelSync = ModbusConvert.ToUInt16(buffer, 0, SwapFormat.LittleEndianByteSwap);
            }
            return retCode;
        }

        /// <summary>
        /// Записывает информацию о переходах на летнее время
        /// </summary>
        /// <param name="timeTransition">Значения для записи</param>
        /// <returns>Данные корректны или нет</returns>
        public MB_ErrorCodes SetDaylightSavingTimeTransition(DaylightSavingTimeTransition timeTransition)
        {
            // Byte image of the seven registers, laid out as GetDaylightSavingTimeTransition reads
            // them.
            byte[] buffer = new byte[14];

            // If neither mode is checked, bytes 2, 3, 8 and 9 stay 0, which the reader treats as
            // day-of-month mode with day 0.
            if (timeTransition.IsCheckedDayMonth)
            {
                buffer[2] = 0;
                buffer[3] = timeTransition.DSTStartDay;
                buffer[8] = 0;
                buffer[9] = timeTransition.DSTEndDay;
            }
            else if (timeTransition.IsCheckedDayWeek)
            {
                // A code of 0 is replaced by 1 so that a week-based rule is never written with the
                // code that marks day-of-month mode.
                buffer[2] = (timeTransition.DSTStartDayOfWeekCode == 0) ? (byte)1 : timeTransition.DSTStartDayOfWeekCode;
                buffer[3] = timeTransition.DSTStartWeekOfMonth;
                buffer[8] = (timeTransition.DSTEndDayOfWeekCode == 0) ? (byte)1 : timeTransition.DSTEndDayOfWeekCode;
                buffer[9] = timeTransition.DSTEndWeekOfMonth;
            }

            buffer[4] = timeTransition.DSTStartTimeMinute;
            buffer[5] = timeTransition.DSTStartTimeHour;

            buffer[10] = timeTransition.DSTEndTimeMinute;
            buffer[11] = timeTransition.DSTEndTimeHour;

            // Split high byte first. For example, 60 puts 0 in byte 12 and 0x3C in byte 13.
            buffer[12] = (byte)(timeTransition.DSTMinuteDifference >> 8);
            buffer[13] = (byte)(timeTransition.DSTMinuteDifference & 0xff);

            // Month registers are copied directly. The others are packed from the byte image with
            // the same conversion the reader uses.
            ushort[] lineValues = new ushort[7];
            lineValues[0] = timeTransition.DSTStartMonth;
            lineValues[1] = ModbusConvert.ToUInt16(buffer, 2, SwapFormat.LittleEndianByteSwap);
            lineValues[2] = ModbusConvert.ToUInt16(buffer, 4, SwapFormat.LittleEndianByteSwap);
            lineValues[3] = timeTransition.DSTEndMonth;
            lineValues[4] = ModbusConvert.ToUInt16(buffer, 8, SwapFormat.LittleEndianByteSwap);
            lineValues[5] = ModbusConvert.ToUInt16(buffer, 10, SwapFormat.LittleEndianByteSwap);
            lineValues[6] = ModbusConvert.ToUInt16(buffer, 12, SwapFormat.LittleEndianByteSwap);
            // All seven registers are written in one request to the mapped 0x0119, the same
            // address the reader uses.
            return modbus.WriteMultipleRegisters(GetActualAddressCardData(0x0119), lineValues);
        }
        /// <summary>
        ///  Записывает часовой пояс в минутах с Гринвичем.
        /// </summary>
        /// <param name="timeZone">Записываемое значение. Возможно от -720 до 840.</param>
        /// <returns>Данные корректны или нет</returns>
        public MB_ErrorCodes SetTimeZone(int timeZone)
        {
            // The cast keeps the two's-complement bits, so −180 becomes 0xFF4C. GetTimeZone reads
            // it back as a signed value.
            ushort deviceValue = (ushort)timeZone;
            return modbus.WriteSingleRegisters(GetActualAddressCardData(0x0110), deviceValue);
        }

        public MB_ErrorCodes SetDateTimeELRITOR(uint idSource, ulong timeMilliseconds)
        {
            // Forwards the source id and the time in milliseconds. Encoding is done inside
            // UserFunc.
            return Func0x41.SetDateTimeELRITOR(idSource, timeMilliseconds);
        }

        /// <summary>
        /// Записывает дату и время в часы реального времени.
        /// </summary>
        /// <param name="dateTime">Записываемая дата и время.</param>
        /// <returns></returns>
        public MB_ErrorCodes SetDateTime(DateTimeOffset dateTime)
        {
            // Same eight-register layout GetDateTime reads. The values come from the
            // DateTimeOffset's own clock, not converted to UTC.
            ushort[] buffer = new ushort[8];
            buffer[0] = (ushort)dateTime.Millisecond;
            buffer[1] = (ushort)dateTime.Second;
            buffer[2] = (ushort)dateTime.Minute;
            buffer[3] = (ushort)dateTime.Hour;
            // DayOfWeek is numbered with Sunday as 0 and Saturday as 6. GetDateTime skips this
            // register.
            buffer[4] = (ushort)dateTime.DayOfWeek;
            buffer[5] = (ushort)dateTime.Day;
            buffer[6] = (ushort)dateTime.Month;
            buffer[7] = (ushort)dateTime.Year;
            // One write of eight registers to the mapped 0x0108.
            return modbus.WriteMultipleRegisters(GetActualAddressCardData(0x0108), buffer);
        }
        /// <summary>
        /// Получает список бэкаптов из устройства
        /// </summary>
        /// <param name="backUpConfigs"></param>
        /// <returns></returns>
        public MB_ErrorCodes GetFullListOfBackUps(out ObservableCollection<BackUpConfig> backUpConfigs)
        {
            // Stays null when the count cannot be read.
            backUpConfigs = null;

            // 1. Получаем количество бэкапов
            MB_ErrorCodes retCode = Func0x41.GetCountBackUps(out ushort countBackUps);
            // The count is read first so the list request can cover every backup from index 0.
            if (retCode == MB_ErrorCodes.NO_ERROR)
            {
                // 2. Получаем полный список бэкапов
                retCode = Func0x41.GetListBackUps(0, countBackUps, out backUpConfigs);
            }

            return retCode;
        }

        /// <summary>
        /// Читает настройки ФКИК
        /// </summary>
        /// <param name="fkikModel"></param>
        /// <returns></returns>
        public MB_ErrorCodes ReadInfoSettingsFKIK(ObservableCollection<FCandCModelText> fkikModel)
        {
            //3744 - 3748
            MB_ErrorCodes retCode = modbus.ReadHoldingRegisters(0x0EA0, 4, out var buffer);
            // Fixed address 0x0EA0, not mapped. A wrong-length reply leaves the model unchanged,
            // yet the method still returns the transport's code.
            if (retCode == MB_ErrorCodes.NO_ERROR && buffer.Length == 8)
            {
                // The collection needs at least four elements. Each register keeps only its low
                // byte. For example, 0x0102 stores 2.
                fkikModel[0].Value = (byte)ModbusConvert.ToUInt16(buffer, 0, SwapFormat.LittleEndianByteSwap);
                fkikModel[1].Value = (byte)ModbusConvert.ToUInt16(buffer, 2, SwapFormat.LittleEndianByteSwap);
                fkikModel[2].Value = (byte)ModbusConvert.ToUInt16(buffer, 4, SwapFormat.LittleEndianByteSwap);
                fkikModel[3].Value = (byte)ModbusConvert.ToUInt16(buffer, 6, SwapFormat.LittleEndianByteSwap);
            }
            return retCode;
        }

        /// <summary>
        /// Записывает настройки ФКИК
        /// </summary>
        /// <param name="fkikModel"></param>
        /// <returns></returns>
        public MB_ErrorCodes WriteFkikSettings(ObservableCollection<FCandCModelText> fkikModel)
        {
            // Writing goes through Func0x41, while ReadInfoSettingsFKIK reads registers directly.
            return Func0x41.SetSettingsFkik(fkikModel);
        }

        /// <summary>
        /// Записывает одну настройку ФКИК
        /// </summary>
        /// <param name="fkikModel"></param>
        /// <returns></returns>
        public MB_ErrorCodes WriteFkikSetting(FCandCModelText fkikModel)
        {
            return Func0x41.SetSettingFkik(fkikModel);
        }

        /// <summary>
        /// Очищает EMMC базового модуля
        /// </summary>
        /// <returns>Код ошибки</returns>
        public MB_ErrorCodes ClearEMMCBase()
        {
            // Codes 0x4F51 (base) and 0x4F52 (analog module) on the mapped command register.
            // Clearing progress is read back through GetStateBaseEMMC and GetStateExtModuleEMMC.
            return modbus.WriteSingleRegisters(GetActualAddressCardData(commandAddress), 0x4F51);
        }

        /// <summary>
        /// Очищает EMMC в аналоговом модуле
        /// </summary>
        /// <returns>Код ошибки</returns>
        public MB_ErrorCodes ClearEMMCExtModule()
        {
            return modbus.WriteSingleRegisters(GetActualAddressCardData(commandAddress), 0x4F52);
        }

        /// <summary>
        /// Читает колличество лог файлов на последовательном порту
        /// </summary>
        /// <param name="countLogFiles"></param>
        /// <returns></returns>
        public MB_ErrorCodes ReadCountLogFileOnRS(byte numPort, out ushort countLogFiles)
        {
            // The port number chooses the serial port. The count it returns can be used as
            // countLogFiles in ReadInfoAboutLogFilesOnRS below.
            return Func0x41.ReadCountLogFileOnRS(numPort, out countLogFiles);
        }

        public MB_ErrorCodes ReadInfoAboutLogFilesOnRS(byte numPort, ushort logIndex, ushort countLogFiles, out List<LogFileInfo> logFileInfoList)
        {
            return Func0x41.ReadInfoAboutLogFilesOnRS(numPort, logIndex, countLogFiles, out logFileInfoList);
        }

        /// <summary>
        /// Отправляет команду на очистку лог файлов
        /// </summary>
        /// <returns></returns>
        public MB_ErrorCodes SendCommandToClearLogs(byte numPort)
        {
            return Func0x41.SendCommandToClearLogs(numPort);
        }

        /// <summary>
        /// Отправляет команду на запуск записи сигналов во внутрений формат
        /// </summary>
        /// <returns></returns>
        public MB_ErrorCodes SendCommandToLogsON(byte numPort, ushort timeRunLogs)
        {
            return Func0x41.SendCommandToLogsON(numPort, timeRunLogs);
        }

        /// <summary>
        /// Отправляет команду на остановку записи сигналов во внутрений формат
        /// </summary>
        /// <returns></returns>
        public MB_ErrorCodes SendCommandToLogsOFF(byte numPort)
        {
            return Func0x41.SendCommandToLogsOFF(numPort);
        }

        /// <summary>
        /// Читает состояние лог журналов
        /// </summary>
        /// <param name="isActive"></param>
        /// <returns></returns>
        public MB_ErrorCodes GetStateActiveLogRS(out bool[] isActive)
        {
            isActive = new bool[6];

            // Mapped 0x0127 (0xFE07 in layout 1). All six flags stay false on a failed read.
            MB_ErrorCodes retCode = modbus.ReadHoldingRegisters(GetActualAddressCardData(0x0127), 1, out var buffer);
            if (retCode == MB_ErrorCodes.NO_ERROR)
            {
                ushort fldo = ModbusConvert.ToUInt16(buffer, 0, SwapFormat.LittleEndianByteSwap);
                // Bit i gives port i. For example, 0x0009 marks ports 0 and 3 as active.
                for (int i = 0; i < 6; i++)
                {
                    if ((fldo & (1 << i)) != 0)
                    {
                        isActive[i] = true;
                    }
                    else
                    {
                        isActive[i] = false;
                    }
                }
            }

            return retCode;
        }

        /// <summary>
        /// Читает информацию об осциллограммах
        /// </summary>
        /// <param name="countOsc"></param>
        /// <returns></returns>
        public MB_ErrorCodes ReadInfoOscillogram(ushort countOsc, out List<InfoOscFile> listOsc, ushort numOsc = 0)
        {
            // numOsc defaults to 0, the first record to read. countOsc can come from
            // ReadCountOscInDevice.
            return Func0x41.ReadInfoOscillogram(countOsc, out listOsc, numOsc);
        }
        /// <summary>
        /// Считывает количество осцилограмм записанных в устройстве
        /// </summary>
        /// <param name="countOsc"></param> 
        /// <returns></returns>
        public MB_ErrorCodes ReadCountOscInDevice(out ushort countOsc)
        {
            return Func0x41.ReadCountOscInDevice(out countOsc);
        }
        /// <summary>
        /// Отправляет команду на запуск записи осцилллографа
        /// </summary>
        /// <returns></returns>

        public MB_ErrorCodes PuskOscill()
        {
            // Start-recording code 1 on the mapped command register. Its progress is read by
            // GetStateOsc.
            ushort content = 0x0001;
            return modbus.WriteSingleRegisters(GetActualAddressCardData(commandAddress), content);
        }

        public MB_ErrorCodes DeleteAllOscill()
        {
            ushort content = 0x0006;
            // Deleting gets a longer read timeout for the reply. The timeout is then set to 2000,
            // whatever it was before the call, and this holds for every later request on the
            // shared client.
            modbus.SetReadTimeout(10000);
            MB_ErrorCodes retCode = modbus.WriteSingleRegisters(GetActualAddressCardData(commandAddress), content);
            modbus.SetReadTimeout(2000);
            return retCode;
        }


        #endregion

        /// <summary>
        /// Читает данные о аварии устройства в части ошибок модулей ввода/вывода и ошибок внешних цепей.
        /// </summary>
        /// <param name="diagnostics"></param>
        /// <returns></returns>
        public MB_ErrorCodes GetInfoDeviceDiagnostic(DiagnosticsElritorDIN diagnostics)
        {
            Logger.Trace("Запрос диагностики 0xFE1B-0xFE1C");
            // Two fixed registers, 0xFE1B and 0xFE1C, hold 32 fault flags. Both are inside the
            // layout-1 block, but they are read directly.
            MB_ErrorCodes retCode = modbus.ReadHoldingRegisters(0xFE1B, 2, out var buffer);
            if (retCode != MB_ErrorCodes.NO_ERROR)
                return retCode;

            // A read error or a wrong-length reply returns before any field of diagnostics is
            // touched.
            if (buffer == null || buffer.Length != 4)
                return MB_ErrorCodes.BAD_RESPONSE;

            Logger.Trace("Запрос диагностики 0xFE1B-0xFE1C без ошибок");
            ushort w0 = ModbusConvert.ToUInt16(buffer, 0, SwapFormat.LittleEndianByteSwap);
            ushort w1 = ModbusConvert.ToUInt16(buffer, 2, SwapFormat.LittleEndianByteSwap);

            // Регистр FE1B (WORD0)
            diagnostics.FreeStackError = (w0 & (1 << 0)) != 0;
            diagnostics.FreeHeapError = (w0 & (1 << 1)) != 0;
            diagnostics.BpDidoError = (w0 & (1 << 2)) != 0;
            diagnostics.EspNoRequests = (w0 & (1 << 3)) != 0;
            diagnostics.Reserved1 = (w0 & (1 << 4)) != 0;
            diagnostics.T113ConfigError = (w0 & (1 << 5)) != 0;
            diagnostics.EthPhyError = (w0 & (1 << 6)) != 0;
            diagnostics.NorFlashError = (w0 & (1 << 7)) != 0;
            diagnostics.Reserved2 = (w0 & (1 << 8)) != 0;
            diagnostics.DspIntOverflow = (w0 & (1 << 9)) != 0;
            diagnostics.Reserved4 = (w0 & (1 << 10)) != 0;
            diagnostics.Reserved5 = (w0 & (1 << 11)) != 0;
            diagnostics.Reserved6 = (w0 & (1 << 12)) != 0;
            diagnostics.NoPps = (w0 & (1 << 13)) != 0;
            diagnostics.CodeInternalError = (w0 & (1 << 14)) != 0;
            diagnostics.FlBindingError = (w0 & (1 << 15)) != 0;

            // Регистр FE1C (WORD1)
            diagnostics.FlInitError = ((w1 >> 0) & 1) != 0;
            diagnostics.ConfigError = ((w1 >> 1) & 1) != 0;
            diagnostics.HalError = ((w1 >> 2) & 1) != 0;
            diagnostics.FlRuntimeError = ((w1 >> 3) & 1) != 0;
            diagnostics.CpuOverload = ((w1 >> 4) & 1) != 0;
            diagnostics.ConfigBootSafeMode = ((w1 >> 5) & 1) != 0;
            diagnostics.HwConfigError = ((w1 >> 6) & 1) != 0;
            diagnostics.BpAiao1Error = ((w1 >> 7) & 1) != 0;
            diagnostics.BpAiao2Error = ((w1 >> 8) & 1) != 0;

            // Both words kept in one value. For example, w0 = 0x0001 and w1 = 0x0010 give
            // 0x00100001, which sets FreeStackError and CpuOverload.
            diagnostics.RawFlags = (uint)w0 | ((uint)w1 << 16);

            //Ошибки DIDO
            diagnostics.DidoErrorBaseMask = 0;
            diagnostics.DidoErrorCabinetMask = 0;
            // Optional second read. If it fails, both masks stay 0 and the method still succeeds.
            MB_ErrorCodes retCodeDido = modbus.ReadHoldingRegisters(0xFE33, 2, out var bufferDido);
            if (retCodeDido == MB_ErrorCodes.NO_ERROR && bufferDido != null && bufferDido.Length == 4)
            {
                diagnostics.DidoErrorBaseMask = ModbusConvert.ToUInt16(bufferDido, 0, SwapFormat.LittleEndianByteSwap);
                diagnostics.DidoErrorCabinetMask = ModbusConvert.ToUInt16(bufferDido, 2, SwapFormat.LittleEndianByteSwap);
            }

            // Called only after the flags and masks are set, so UpdateData sees one consistent
            // snapshot.
            diagnostics.UpdateData();

            // Once the first read succeeded, the result is NO_ERROR, whatever the DIDO read
            // returned.
            return MB_ErrorCodes.NO_ERROR;
        }
    }
}
