/*
 * Wraps one ModbusClient and exposes the device's user functions; most methods delegate to a
 * static Func_0x.. helper and pass along its error code unchanged. ReadFile and WriteFile combine
 * several helpers: open the file to get its id and size, move it in blocks of up to 235 bytes with
 * up to three attempts per block, then close it. Many methods take their own ModbusClient
 * parameter, which shadows the field, so they run on whichever client the caller passes rather
 * than the one given to the constructor. ReadFile also throws its own InvalidDataException when a
 * block's offset falls outside the file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using ELRITOR.ModelView.ElritorViewModels;
using ELRITOR.Model.HibiscusModels;
using ELRITOR.Infrastructure.MemoryMaps.Func0x41.UserTypes;
using ModbusLib;
using ELRITOR.Model;
using ELRITOR.Model.ElritorDIN_Models;

namespace Infrastructure.MemoryMaps.Func0x41
{
    public class UserFunc
    {
        /// <summary>
        /// This client is used by every method without its own ModbusClient parameter, and the
        /// timeout and poll-delay setters below change it.
        /// </summary>
        private readonly ModbusClient modbus;
        /// <summary>
        /// Stores the client as given; no connection is made and no check happens here.
        /// </summary>
        public UserFunc(ModbusClient modbus)
        {
            this.modbus = modbus;
        }

        /// <summary>
        /// Changes the read timeout on the stored client, so it affects later calls of the methods
        /// that use the field.
        /// </summary>
        public void SetReadTimeOut(int timeoutMS)
        {
            modbus.SetReadTimeout(timeoutMS);
        }

        /// <summary>
        /// Sets the pause between polls on the stored client; methods that are given another client
        /// instance are not affected.
        /// </summary>
        public void SetDelayBetweenPolls(int timeoutMS)
        {
            modbus.SetDelayBetweenPolls(timeoutMS);
        }
        
        /// <summary>
        ///  Разрешение заливки Альтей
        /// </summary>
        /// <returns></returns>
        public MB_ErrorCodes UpdateDeviceSoftware(UpdateCode code = UpdateCode.Altey)
        {
            // The helper drops the reply payload, so only the error code comes back.
            return Func_0x03.UpdateDeviceSoftware(modbus, code);
        }

        /// <summary>
        ///  Чтение аналоговых параметров
        /// </summary>
        /// <returns></returns>
        public MB_ErrorCodes GetAnalogValues(AnalogParameterType type, UInt16[] pars, out AnalogValue[] param)
        {
            // param stays null when the reply is empty or its attribute byte is outside the ranges
            // the helper accepts, even if the error code reports success.
            return Func_0x0A.GetAnalogValues(modbus, type, pars, out param);
        }

        /// <summary>
        /// Reads a whole device file into memory. updateProgress receives bytes done and the total
        /// size after each block, checkCancel is polled after each attempt, and either may be null.
        /// </summary>
        public MB_ErrorCodes ReadFile(string pathFile, out byte[] file, Action<UInt32, UInt32> updateProgress, Func<bool> checkCancel)
        {
            file = null; // null в случае ошибок
            MB_ErrorCodes err;
            // открыть файл для чтения
            err = OpenFile(pathFile, OpenFileMode.READ, out FileInfo_t fileInfo);
            // When opening fails, nothing is transferred or closed and file stays null.
            if (err == 0)
            {
                // The MemoryStream grows as blocks are written at the offsets the device reports.
                using (var buffer = new MemoryStream())
                {
                    // Starts at offset 0 with the id from the open reply; the length is set per
                    // block inside the loop.
                    var fileFragmentData = new FileFragmentData
                    {
                        FileId = fileInfo.id,
                        ByteOffset = 0
                    };

                    // Runs until the device-reported offsets cover fileInfo.size or an attempt
                    // fails; a zero-size file skips the loop and yields an empty array.
                    while (fileFragmentData.ByteOffset < fileInfo.size && err == 0)
                    {
                        // Requests min(remaining, 235) bytes: for a 500-byte file that is 235,
                        // 235, then 30. The byte cast is lossless because the value never exceeds
                        // 235.
                        fileFragmentData.FragmentLength = (byte)((fileInfo.size - fileFragmentData.ByteOffset) > FileFragmentData.MAX_LENGHT_BLOCK ? FileFragmentData.MAX_LENGHT_BLOCK : fileInfo.size - fileFragmentData.ByteOffset);
                        // три попытки на передачу одного блока данных
                        for (int i = 0; i < 3 && err != MB_ErrorCodes.USER_ABORTED_REQUEST; i++)
                        {
                            // On success this overwrites FileId, ByteOffset and FragmentLength
                            // with the device's reply, so the steps below use the returned values
                            // rather than the requested ones.
                            err = ReadBlockFile(ref fileFragmentData);

                            // Cancellation is checked after each attempt, even a successful one,
                            // so a block read just before cancelling is not stored.
                            if (checkCancel != null && checkCancel.Invoke())
                            {
                                err = MB_ErrorCodes.USER_ABORTED_REQUEST;
                                break;
                            }

                            if (err == 0)
                            {
                                // Only offsets from 0 to the current buffer length are accepted,
                                // so a block may overwrite or extend stored data but never leave a
                                // gap, and it must end within the file size. With 235 bytes
                                // stored, a reply at offset 470 is rejected.
                                if (fileFragmentData.ByteOffset < 0
                                    || fileFragmentData.ByteOffset > buffer.Length
                                    || (long)fileFragmentData.ByteOffset + fileFragmentData.FragmentLength > fileInfo.size)
                                {
                                    // Closes the device file before throwing so this path does not
                                    // leave it open.
                                    CloseFile(fileInfo);
                                    throw new InvalidDataException("Смещение фрагмента выходит за пределы файла");
                                }
                                // Writes at the offset the device returned, not the one requested.
                                buffer.Position = fileFragmentData.ByteOffset;
                                buffer.Write(fileFragmentData.Fragment, 0, fileFragmentData.FragmentLength);
                                // Once a block is stored, no more attempts are made for it.
                                break;
                            }
                        }
                        // Advances from the returned offset by the returned length. If all three
                        // attempts failed, nothing was overwritten, so the requested length is
                        // added and the loop condition then stops on err.
                        fileFragmentData.ByteOffset += fileFragmentData.FragmentLength;
                        // Progress is reported after every block, including a last one that failed
                        // or was cancelled.
                        updateProgress?.Invoke((uint)fileFragmentData.ByteOffset, fileInfo.size);
                    }

                    // This runs whenever the file was opened, so after a failure or cancellation
                    // file holds the bytes gathered so far instead of null.
                    file = buffer.ToArray();
                }

                // закрыть файл
                CloseFile(fileInfo);
            }

            // Returns the transfer result; the result of CloseFile is not checked.
            return err;
        }

        /// <summary>
        /// Sends a stream to a device file in blocks. file must support Length, and reading starts
        /// at the stream's current position while device offsets start at 0.
        /// </summary>
        public MB_ErrorCodes WriteFile(string pathFile, Stream file, Action<UInt32, UInt32> updateProgress, Func<bool> checkCancel)
        {
            MB_ErrorCodes err;
            // открыть файл для записи
            err = OpenFile(pathFile, OpenFileMode.WRITE, out FileInfo_t fileInfo);
            // Without a successful open, nothing is sent or closed.
            if (err == 0)
            {
                // The offset starts at 0 with the id from the open reply.
                var fileFragmentData = new FileFragmentData
                {
                    FileId = fileInfo.id,
                    ByteOffset = 0
                };

                // Loops until the offset reaches the stream length or an attempt fails; an empty
                // stream only opens and closes the device file.
                while (fileFragmentData.ByteOffset < file.Length && err == 0)
                {
                    // Read may return fewer than 235 bytes; the offset moves by the actual count,
                    // so short reads still line up.
                    int lenRead = file.Read(fileFragmentData.Fragment, 0, FileFragmentData.MAX_LENGHT_BLOCK);
                    // The cast is lossless because at most 235 bytes are read.
                    fileFragmentData.FragmentLength = (byte)lenRead;
                    // три попытки на передачу одного блока данных
                    for (int i = 0; i < 3 && err != MB_ErrorCodes.USER_ABORTED_REQUEST; i++)
                    {
                        // A retry resends the same Fragment bytes; on success the helper replaces
                        // ByteOffset and FragmentLength with the device's echo.
                        err = WriteBlockFile(ref fileFragmentData);

                        // This is checked after each attempt, so a block that was already written
                        // can still end the transfer as cancelled.
                        if (checkCancel != null && checkCancel.Invoke())
                        {
                            err = MB_ErrorCodes.USER_ABORTED_REQUEST;
                            break;
                        }

                        // Success ends the attempts for this block.
                        if (err == 0)
                            break;
                    }
                    // Adds the locally read count, not the echoed length, to the offset the device
                    // returned; a 500-byte stream goes 0, 235, 470, then 500.
                    fileFragmentData.ByteOffset += lenRead;
                    // Progress is the number of bytes sent so far against the stream length.
                    updateProgress?.Invoke((uint)fileFragmentData.ByteOffset, (uint)file.Length);
                }

                // закрыть файл
                CloseFile(fileInfo);
            }
            // The CloseFile result is ignored, and the last transfer error is returned.
            return err;
        }

        public MB_ErrorCodes OpenFile(string pathFile, OpenFileMode mode, out FileInfo_t fileInfo)
        {
            // The mode is sent as a single byte before the path; fileInfo stays null unless the
            // open succeeds.
            return Func_0x1F.OpenFile(modbus, pathFile, mode, out fileInfo);
        }

        public MB_ErrorCodes WriteBlockFile(ref FileFragmentData fileFragmentData)
        {
            // On success the fragment is changed in place from the device's echo.
            return Func_0x20.WriteBlockFile(modbus, ref fileFragmentData);
        }

        public MB_ErrorCodes ReadBlockFile(ref FileFragmentData fileFragmentData)
        {
            // This can throw InvalidDataException on a reply shorter than its 5-byte header or
            // with more data than Fragment holds.
            return Func_0x21.ReadBlockFile(modbus, ref fileFragmentData);
        }

        public MB_ErrorCodes CloseFile(FileInfo_t fileInfo)
        {
            // Only fileInfo.id is sent, so fileInfo must not be null.
            return Func_0x22.CloseFile(modbus, fileInfo);
        }
        public MB_ErrorCodes DeleteFile(string pathFile)
        {
            // The path is sent as UTF-8 followed by one zero byte.
            return Func_0x23.DeleteFile(modbus, pathFile);
        }

        public MB_ErrorCodes ApplyFileConfig(ApplyConfigType typeApply = ApplyConfigType.WithoutCalibrationTables)
        {
            // Uses WithoutCalibrationTables when no type is given.
            return Func_0x24.ApplyFileConfig(modbus, typeApply);
        }

        /// <summary>
        /// Запрос на получение настроек порта
        /// </summary>
        /// <returns></returns>
        public MB_ErrorCodes GetRsConfig(byte n, out RsConfig config)
        {
            // Uses the stored client, like SetRsConfig below.
            return Func_0xFA.GetRsConfig(modbus, n, out config);
        }

        /// <summary>
        /// Запрос на запись настроек порта
        /// </summary>
        /// <returns></returns>
        public MB_ErrorCodes SetRsConfig(RsConfig config)
        {
            return Func_0xFB.SetRsConfig(modbus, config);
        }

        public MB_ErrorCodes GetVersionPo(DeviceIdentificationVersionPo device, out VersionPo version)
        {
            // Both version queries go through Func_0xFE on the stored client and differ only in
            // the helper method they call.
            return Func_0xFE.GetVersionPo(modbus, device, out version);
        }

        public MB_ErrorCodes GetVersionREVPo(DeviceIdentificationVersionPo device, out VersionPo version)
        {
            return Func_0xFE.GetVersionREVPo(modbus, device, out version);
        }
        #region 0x41
        #region 0x17 => Функция чтения информации журнале причин и последствий
        public MB_ErrorCodes GetEventLogInfo(ModbusClient modbus, TypeJournal code, out InfoJournal infoJournal)
        {
            // Uses the modbus parameter, which shadows the field, not the stored client.
            return Func_0x17.GetInfoJournal(modbus, code, out infoJournal);
        }
        #endregion

        #region 0x19 => Функция читает сообщения из журнала  
        /// <summary>
        /// Функция читает сообщения из установленного журнала начинает со записи recordNumber и записывает максимум countNumbers
        /// </summary>
        public MB_ErrorCodes GetEventLog(TypeJournal code, uint recordNumber, uint countNumbers, ulong lastRecordNum, out ObservableCollection<EventMessageElement> eventMessageList)
        {
            // Unlike GetEventSyncLog, this one uses the stored client.
            return Func_0x19.ReadJournalMessage(modbus, code, recordNumber, countNumbers, lastRecordNum, out eventMessageList);
        }

        public MB_ErrorCodes GetEventSyncLog(ModbusClient modbus, TypeJournal code, uint recordNumber, uint countNumbers, ulong lastRecordNum, out ObservableCollection<EventSyncJournalElement> eventMessageList)
        {
            // Uses the passed-in client and takes the same arguments as GetEventLog, but yields
            // sync journal elements.
            return Func_0x19.ReadSyncJournal(modbus, code, recordNumber, countNumbers, lastRecordNum, out eventMessageList);
        }

        #endregion

        #region 0x34 => Создать(редактировать) нового пользователя
        public  MB_ErrorCodes CreateUser(ModbusClient modbus, byte code, string nameUser, string passUser)
        {
            // The helper's raw reply goes to a discarded local, so only the error code is
            // returned; the same holds for the other wrappers here that have an unused data out
            // value.
            return Func_0x34.CreateUser(modbus, code, nameUser, passUser, out byte[] data);
        }
        #endregion

        #region 0x35 => Удалить нового пользователя
        public  MB_ErrorCodes DeleteUser(ModbusClient modbus, string nameUser)
        {
            return Func_0x35.DeleteUser(modbus, nameUser, out byte[] data);
        }
        #endregion

        #region 0x36 => Задать пароль для доступа к удаленному управлению
        public  MB_ErrorCodes SetPasswordForRemoteControl(ModbusClient modbus, string nameUser, string passUser)
        {
            return Func_0x36.SetPasswordForRemoteControl(modbus, nameUser, passUser, out byte[] data);
        }
        #endregion

        #region 0x37 => Вход в архив по паролю
        public  MB_ErrorCodes EnterPasswordForSession(ModbusClient modbus, string nameUser, string passUser, out AnswerForEnterPass answerForEnterPass)
        {
            // Uses the passed client; the parsed reply comes back in answerForEnterPass.
            return Func_0x37.EnterPasswordForSession(modbus, nameUser, passUser, out answerForEnterPass);
        }
        #endregion

        #region 0x01 => Вход в КИВИ по паролю
        public  MB_ErrorCodes SetPasswordForKiwi(ModbusClient modbus, string nameUser, string passUser)
        {
            return Func_0x01.SetPasswordForKiwi(modbus, nameUser, passUser, out byte[] data);
        }
        #endregion

        #region 0x38 => Установить код доступа для пользователя
        public  MB_ErrorCodes SetCodeAccess(ModbusClient modbus, byte code, string nameUser)
        {
            return Func_0x38.SetCodeAccess(modbus, code, nameUser, out byte[] data);
        }
        #endregion

        #region 0x39 => Чтение настроек текущего юзера
        public  MB_ErrorCodes ReadCurrentUserData(ModbusClient modbus, out UserData0x41 userData)
        {
            // Uses the passed client rather than the stored one.
            return Func_0x39.ReadCurrentUserData(modbus, out userData);
        }
        #endregion

        #region 0x3A => Чтение настроек отдельного юзера
        public  MB_ErrorCodes ReadUserData(ModbusClient modbus, string name, out ObservableCollection<UserData0x41> userDataList)
        {
            return Func_0x3A.ReadUserData(modbus, name, out userDataList);
        }
        #endregion

        #region 0x3B
        public  MB_ErrorCodes SetSecuritySettings(ModbusClient modbus, InformationSecurity informationSecurity)
        {
            // Security settings are set here and read in GetSecuritySettings, both through the
            // passed client.
            return Func_0x3B.SetSecuritySettings(modbus, informationSecurity);
        }
        #endregion
        #region 0x3C
        public  MB_ErrorCodes GetSecuritySettings(ModbusClient modbus, out InformationSecurity informationSecurity)
        {
            return Func_0x3C.GetSecuritySettings(modbus, out informationSecurity);
        }
        #endregion

        #region 0x3D => Изменить имя пользователя
        public MB_ErrorCodes ChangeNameUser(ModbusClient modbus, string pastNameUser, string newNameUser)
        {
            return Func_0x3D.ChangeNameUser(modbus, pastNameUser, newNameUser, out byte[] data);
        }
        #endregion

        #region 0x33
        /// <summary>
        /// Получить количество резервных копий
        /// </summary>
        /// <returns></returns>
        public MB_ErrorCodes GetCountBackUps(out UInt16 countBackUps)
        {
            // Uses the stored client, unlike the user-management calls above.
            return Func_0x33.ReadCountBackUpConfigs(modbus, out countBackUps);
        }

        /// <summary>
        /// Прочитать информацию о резервных копиях
        /// </summary>
        /// <returns></returns>
        public MB_ErrorCodes GetListBackUps(UInt16 numberBackUp, UInt16 countBackUp, out ObservableCollection<BackUpConfig> backUpConfigs)
        {
            // numberBackUp and countBackUp are passed to the helper unchanged.
            return Func_0x33.ReadInfoBackUpConfigs(modbus, numberBackUp, countBackUp, out backUpConfigs);
        }
        #endregion

        /// <summary>
        /// Функция отправки коэффициентов на прибор
        /// </summary>
        /// <returns></returns>
        public MB_ErrorCodes SetSettingsFkik(ObservableCollection<FCandCModelText> fcicModels)
        {
            // Sends all models in one helper call; SetSettingFkik below sends a single model.
            return Func_0x67.SetSettingsFkik(modbus, fcicModels);
        }

        public MB_ErrorCodes SetSettingFkik(FCandCModelText fcicModel)
        {
            return Func_0x67.SetSettingFkik(modbus, fcicModel);
        }

        /// <summary>
        /// Сбросить настройки приобра связи к первоначальным
        /// </summary>
        /// <returns></returns>
        public MB_ErrorCodes ResetConnectionSettings(byte type)
        {
            // Uses the stored client; type is passed unchanged.
            return Func_0x76.ResetConnectionSettings(modbus, type);
        }

        /// <summary>
        /// Запустить\Остановить Процесс  поиска устройств по выбранным интерфейсам 
        /// </summary>
        /// <param name="ports"></param>
        /// <param name="commandSearch"></param>
        /// <returns></returns>
        public MB_ErrorCodes StartStopSearchOnPorts(ModbusClient modbus, ObservableCollection<PortsAndRangeOfAdress> ports, bool commandSearch)
        {
            // Uses the passed-in client, as does GetDevicesFromSearchedPorts.
            return Func_0x6D.StartStopSearchOnPorts(modbus, ports, commandSearch);
        }

        public MB_ErrorCodes GetDevicesFromSearchedPorts(ModbusClient modbus, ObservableCollection<PortsAndRangeOfAdress> ports, out byte[] data)
        {
            return Func_0x6E.GetDevicesFromSearchedPorts(modbus, ports, out data);
        }

        public MB_ErrorCodes GetStateNetInterfaces(NetInterfaces netInterfaces)
        {
            // Uses the stored client and passes netInterfaces to the helper.
            return Func_0x7D.GetStateNetInterfaces(modbus, netInterfaces);
        }

        /// <summary>
        /// Запрос опроса сигналов с устройств
        /// Режим ПЧ ТУ
        /// </summary>
        /// <returns></returns>
        public MB_ErrorCodes GetStateSignalsFromDevices(ModbusClient modbus, List<SignalsToRead> signals, byte version = 1)
        {
            // version defaults to 1 and is passed unchanged; SetStateSignalsFromDevices has the
            // same default.
            return Func_0x6F_ReadingSignalsDevices.GetStateSignalsFromDevices(modbus, signals, version);
        }

        public MB_ErrorCodes SetStateSignalsFromDevices(ModbusClient modbus, SignalsToWrite signal, byte version = 1)
        {
            return Func_0x73_WriteStateDevice.SetStateSignalsFromDevices(modbus, signal, version);
        }

        public MB_ErrorCodes ReadCalibrationFromExtModule(ModbusClient modbus, ObservableCollection<FKIKAInputs> FKIKAInputs, ObservableCollection<FKIKAOutput> FKIKAOutputs, uint numberExtModule = 1)
        {
            // numberExtModule defaults to 1 for both the calibration read and the calibration
            // write.
            return Func_0x74.ReadCalibrationFromExtModule(modbus, FKIKAInputs, FKIKAOutputs, numberExtModule);
        }
        public MB_ErrorCodes WriteCalibrationToExtModule(ModbusClient modbus, ObservableCollection<FKIKAInputs> FKIKAInputs, ObservableCollection<FKIKAOutput> FKIKAOutputs, uint numberExtModule = 1)
        {
            return Func_0x75.WriteCalibrationToExtModule(modbus, FKIKAInputs, FKIKAOutputs, numberExtModule);
        }

        public MB_ErrorCodes StartSearchSignalsOnDevice(ModbusClient modbus, byte numInterface, uint deviceAddress, uint deviceAddressASDU, byte flagScan, byte timeSearch)
        {
            // Uses the passed-in client; all search arguments are passed unchanged.
            return Func_0x70.StartSearchSignalsOnDevice(modbus, numInterface, deviceAddress, deviceAddressASDU, flagScan, timeSearch);
        }

        public MB_ErrorCodes GetSignals101FromSearchedPorts(ModbusClient modbus, byte numInterface, out byte[] data)
        {
            return Func_0x71.GetSignals101FromSearchedPorts(modbus, numInterface, out data);
        }

        public MB_ErrorCodes ReadFCandCSettingsValues(ModbusClient modbus, FCandCModel fCandCModel)
        {
            return Func_0x72.ReadFCandCSettingsValues(modbus, fCandCModel);
        }

        public MB_ErrorCodes WriteSerialNumAndDate(ModbusClient modbus, uint serialNum, byte versionStruct, byte typeDevice)
        {
            // Uses the passed client; serialNum, versionStruct and typeDevice are passed
            // unchanged.
            return Func_0x77.WriteSerialNumAndDate(modbus, serialNum, versionStruct, typeDevice);
        }

        /// <summary>
        /// Чтение кол-ва логов на RS
        /// </summary>
        /// <param name="numPort"></param>
        /// <param name="countLogFiles"></param>
        /// <returns></returns>
        public MB_ErrorCodes ReadCountLogFileOnRS(byte numPort, out ushort countLogFiles)
        {
            // Uses the stored client for the log count on the given port.
            return Func_0x78.ReadCountLogFileOnRS(modbus, numPort, out countLogFiles);
        }

        /// <summary>
        /// Чтение информации о логах на RS
        /// </summary>
        /// <param name="numPort"></param>
        /// <param name="logFileInfoList"></param>
        public MB_ErrorCodes ReadInfoAboutLogFilesOnRS(byte numPort, ushort logIndex, ushort countLogFiles, out List<LogFileInfo> logFileInfoList)
        {
            // logIndex and countLogFiles are passed to the helper unchanged.
            return Func_0x79.ReadInfoAboutLogFilesOnRS(modbus, numPort, logIndex, countLogFiles, out logFileInfoList);
        }


        /// <summary>
        /// Отправка команды на стирание логов
        /// </summary>
        /// <param name="numPort"></param>
       /// <returns></returns>
        public MB_ErrorCodes SendCommandToClearLogs(byte numPort)
        {
            // Clearing and switching logging on or off all go through Func_0x7A on the stored
            // client.
            return Func_0x7A.SendCommandToClearLogs(modbus, numPort);
        }

        /// <summary>
        /// Отправка команды на включение логирования 
        /// </summary>
        /// <param name="numPort"></param>
        /// <param name="timeRunLogs"></param>
        public MB_ErrorCodes SendCommandToLogsON(byte numPort, ushort timeRunLogs)
        {
            return Func_0x7A.SendCommandToLogsON(modbus, numPort, timeRunLogs);
        }

        /// <summary>
        /// Отправка команды на выключение логирования 
        /// </summary>
        /// <param name="numPort"></param>
        public MB_ErrorCodes SendCommandToLogsOFF(byte numPort)
        {
            return Func_0x7A.SendCommandToLogsOFF(modbus, numPort);
        }

        public MB_ErrorCodes SetDateTimeELRITOR(uint idSource, ulong timeMilliseconds)
        {
            // Uses the stored client; idSource and timeMilliseconds are passed unchanged.
            return Func_0x7B.SetDateTimeELRITOR(modbus, idSource, timeMilliseconds);
        }

        /// <summary>
        /// Функция работы с модулем 4G
        /// </summary>
        /// <param name="stateModule4G"></param>
        /// <returns></returns>
        public MB_ErrorCodes GetState4G(StateModule4G stateModule4G)
        {
            // Passes stateModule4G to the helper on the stored client.
            return Func_0x83.GetState4G(modbus, stateModule4G);
        }

        /// <summary>
        /// Чтение информации об осцилограммах
        /// </summary>
        /// <param name="countOsc"></param>
        /// <param name="listOsc"></param>
        /// <returns></returns>
        public MB_ErrorCodes ReadInfoOscillogram(UInt16 countOsc, out List<InfoOscFile> listOsc, UInt16 numOsc = 0)
        {
            // numOsc defaults to 0 and is passed after the out list, matching the helper's
            // parameter order.
            return Func_0x16.ReadInfoOscillogram(modbus, countOsc, out listOsc, numOsc);
        }

        /// <summary>
        /// Чтение кол-ва осциллограмм в устройстве
        /// </summary>
        /// <returns></returns>
        public MB_ErrorCodes ReadCountOscInDevice(out UInt16 countOsc)
        {
            // Uses the stored client.
            return Func_0x15.ReadCountOscInDevice(modbus, out countOsc);
        }
        #endregion
    }
}
