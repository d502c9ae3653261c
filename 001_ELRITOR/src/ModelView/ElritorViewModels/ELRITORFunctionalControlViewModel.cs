/*
 * Backs the device's functional-control screen. It reads and writes the device's
 * functional-control settings, the extension module's calibration and manual output values, and
 * runs admin-only service actions such as EMMC clearing, connection resets and writing the serial
 * number. All device access goes through the model singleton and its MMHibiscus object, and
 * results are reported in modal dialogs or on the model's bottom line. SetupFKIK rebuilds the
 * bound collections from the model, then ReadInfoFKIK fills them from the device; both run again
 * when the model raises its state and access events. IsAdmin, derived from access level 3, gates
 * most commands, and the isReading flag blocks writes while a read is running.
 */
using DeviceConfiguration.Sections;
using ELRITOR.Command;
using ELRITOR.Dialogs;
using ELRITOR.Model;
using ELRITOR.Model.BaseModels;
using ELRITOR.Model.HibiscusModels;
using Helpers;
using ModbusLib;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml;
using ELRITOR.Helpers;

namespace ELRITOR.ModelView.ElritorViewModels
{
    public class ELRITORFunctionalControlViewModel : Notifier
    {
        /// <summary>
        /// Set to true by WriteSettingsFkikOnce after a single setting is written successfully, and
        /// reset to false when functional control becomes enabled.
        /// </summary>
        public bool SomeChangedInFCandC = false;
        /// <summary>
        /// Evaluated on every access by calling DeviceModel.GetInstans(), so every other property
        /// here reads through whatever that call returns.
        /// </summary>
        public DeviceModel model => DeviceModel.GetInstans();
        public DInpExt DInpExt => model.DInpExt1;
        public DOutExt DOutExt => model.DOutExt1;

        public AInpExt AInpExt => model.AInpExt1;

        public AOutExt AOutExt => model.AOutExt1;

        /// <summary>
        /// True only when the device reports an extension module (ExtModule above zero) and the
        /// model reports it connected; for example, ExtModule 1 with the module offline gives
        /// false.
        /// </summary>
        public bool IsExtModuleExist => DevInfo.ExtModule > 0 && model.IsExtOnConnection ;

        /// <summary>
        /// Unlike IsExtModuleExist, this is also true when no module is configured (ExtModule zero
        /// or less), so it is false only when a module is expected but not connected.
        /// </summary>
        public bool IsExtOnConnection => DevInfo.ExtModule <= 0 || model.IsExtOnConnection;

        /// <summary>
        /// Mirrors model.AccessLevel == 3; it is recomputed in the constructor, when functional
        /// control is enabled and when access changes.
        /// </summary>
        private bool isAdmin = false;
        private uint serialNumber;
        private bool isAutoTestOn;
        /// <summary>
        /// SetupFKIK writes this field directly without a change notification, while ReadInfoFKIK
        /// goes through IsReading; the write guards test the field.
        /// </summary>
        private bool isReading = false;

        public DevInfo DevInfo => model.DevInfo;

        public bool IsAdmin
        {
            get { return isAdmin; }
            set
            {
                isAdmin = value;
                NotifyPropertyChanged("IsAdmin");
            }
        }

        public uint SerialNumber
        {
            get
            {
                return serialNumber;
            }

            set
            {
                // Raises the change only when the value differs; SetupFKIK bypasses this setter
                // and raises the notification itself.
                if (serialNumber != value)
                {
                    serialNumber = value;
                    NotifyPropertyChanged("SerialNumber");
                }
            }
        }

        public ICommand EnterSerialNumCommand { get; set; }

        public bool CanEnterSerialNumCommandExecute(object p)
        {
            return IsAdmin;
        }

        public void OnEnterSerialNumCommandExecuted(object p)
        {
            // Asks for confirmation first because the prompt warns that the number can be written
            // only once; the two trailing arguments are passed unchanged to WriteSerialNumAndDate.
            bool res = ErrorModalDialog.ShowYesNoMessage("Записать серийный номер возможно только 1 раз! Продолжить?", "Да", "Нет");
            if (res)
            {
                MB_ErrorCodes err = model.MMHibiscus.WriteSerialNumAndDate(SerialNumber, 1, 13);
                if (err == MB_ErrorCodes.NO_ERROR)
                {
                    ErrorModalDialog.ShowErrorMessage("Успешно!");
                }
                else
                {
                    ErrorModalDialog.ShowErrorMessage("Произошла ошибка при записи - " + MB_ErrorCodesExtensions.ToString(err));
                }
            }
        }
        public ICommand DownloadBaseCommand { get; set; }

        public bool CanDownloadBaseCommandExecute(object p)
        {
            // Available only in developer mode (model.IsDev), whatever the access level.
            return model.IsDev;
        }

        public void OnDownloadBaseCommandExecuted(object p)
        {
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter = "XAML files (*.xaml)|*.xaml|All files (*.*)|*.*",
                DefaultExt = "xaml",
                FileName = "baseUSPD",
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                // Serialises the whole FkikModel, both its settings list and its system signals,
                // as XAML text through SerializeToXaml.
                var xamlData = SerializeToXaml(FkikModel);
                File.WriteAllText(saveFileDialog.FileName, xamlData);
            }
        }

        public ICommand ResetSettingsRSToDefaultCommand { get; set; }

        public bool CanResetSettingsRSToDefaultCommandExecute(object p)
        {
            // Enabled only for administrators and only while the active connection is not RS485;
            // the handler passes 1 to ResetConnectionSettings, while the Ethernet variant passes
            // 2.
            return model.TypeConnection != TypeConnections.RS485 && IsAdmin;
        }

        public void OnResetSettingsRSToDefaultCommandExecuted(object p)
        {
            MB_ErrorCodes err = this.model.MMHibiscus.Func0x41.ResetConnectionSettings(1);
            if (err != MB_ErrorCodes.NO_ERROR)
            {
                ErrorModalDialog.ShowErrorMessage("Произошла ошибка - " + MB_ErrorCodesExtensions.ToString(err));
                return;
            }
            ErrorModalDialog.ShowErrorMessage("Успешно!");
        }

        public ICommand ResetSettingsETHToDefaultCommand { get; set; }

        public bool CanResetSettingsETHToDefaultCommandExecute(object p)
        {
            // Mirrors the RS485 check: disabled while connected over Ethernet, and for
            // non-administrators.
            return model.TypeConnection != TypeConnections.Ethernet && IsAdmin;
        }

        public void OnResetSettingsETHToDefaultCommandExecuted(object p)
        {
            MB_ErrorCodes err = this.model.MMHibiscus.Func0x41.ResetConnectionSettings(2);
            if (err != MB_ErrorCodes.NO_ERROR)
            {
                ErrorModalDialog.ShowErrorMessage("Произошла ошибка - " + MB_ErrorCodesExtensions.ToString(err));
                return;
            }
            ErrorModalDialog.ShowErrorMessage("Успешно!");
        }

        public ICommand ClearEMMCBaseCommand { get; set; }

        public bool CanClearEMMCBaseCommandExecute(object p)
        {
            return IsAdmin;
        }

        public void OnClearEMMCBaseCommandExecuted(object p)
        {
            var progressResult = this.ClearEMMCBase();
            CheckErrorsClearEmmcBase(progressResult);
        }

        public void CheckErrorsClearEmmcBase(ProgressWindowError progressResult, bool withSuccessMessage = true)
        {
            // A negative error shows only the dialog's ErrorStr, and nothing at all when that
            // string is empty.
            if ((int)progressResult.Error < 0)
            {
                if (!String.IsNullOrEmpty(progressResult.ErrorStr))
                {
                    ErrorModalDialog.ShowErrorMessage(progressResult.ErrorStr);
                }
            }
            else if (progressResult.Error == ProgressWindowErrorCode.Success)
            {
                if (withSuccessMessage)
                {
                    ErrorModalDialog.ShowErrorMessage("Успешно!");
                }
            }
            else
            {
                // Any other non-success value is cast to MB_ErrorCodes, so positive codes returned
                // by the clearing lambdas are shown by their Modbus error name.
                var err = (MB_ErrorCodes)progressResult.Error;
                ErrorModalDialog.ShowErrorMessage(string.Concat(string.Format("Произошла ошибка. \nКод ошибки: {0}", MB_ErrorCodesExtensions.ToString(err))) ?? "");
            }
        }
        public ICommand ClearEMMCExtModuleCommand { get; set; }

        public bool CanClearEMMCExtModuleCommandExecute(object p)
        {
            // Needs both administrator access and a connected extension module.
            return IsAdmin  && IsExtModuleExist;
        }
        public ProgressWindowError ClearEMMCBase()
        {
            // With timeUpdate 1, the polling limit is 1 * 60 * 1100 = 66000 ms, counted from after
            // the initial 5-second wait.
            int timeUpdate = 1;
            // IsShouldStopForTime is raised for as long as the progress dialog runs and lowered
            // once it returns.
            this.model.IsShouldStopForTime = true;
            var result = DownloadingModalDialog.ShowIndeterminateProgressDialog("Подождите", "Идет очистка EMMC базы", (checkCancel) =>
            {
                Stopwatch stopwatch = new Stopwatch();
                // If the clear command itself fails, the lambda returns -2 at once without
                // polling.
                MB_ErrorCodes errorCode = model.MMHibiscus.ClearEMMCBase();
                if (errorCode != MB_ErrorCodes.NO_ERROR)
                {
                    return -2;
                }
                // Waits 5 s before the first state query and only then starts the stopwatch, so
                // the total wait can reach about 71 s.
                Thread.Sleep(5000);
                stopwatch.Start();
                bool isClear;
                // Queries GetStateBaseEMMC back to back, with no pause between queries, until the
                // device answers without error and reports the base clear, or until the time limit
                // returns -2.
                do
                {
                    errorCode = model.MMHibiscus.GetStateBaseEMMC(out isClear);
                    if (stopwatch.ElapsedMilliseconds >= timeUpdate * 60 * 1100)
                    {
                        return -2;
                    }
                } while (errorCode != MB_ErrorCodes.NO_ERROR || !isClear);
                // After the loop errorCode is always NO_ERROR, so this branch does not fire
                // and the method returns 0 on success.
                if (errorCode == MB_ErrorCodes.WRONG_CRC)
                {
                    return -1;
                }
                return (int)errorCode;
            });
            this.model.IsShouldStopForTime = false;
            return result;
        }
        public ProgressWindowError ClearEMMCExt()
        {
            int timeUpdate = 1;
            this.model.IsShouldStopForTime = true;
            var result = DownloadingModalDialog.ShowIndeterminateProgressDialog("Подождите", "Идет очистка EMMC доп модуля", (checkCancel) =>
            {
                // Checks first: if the module memory already reports clear, a message is shown and
                // -1 is returned without sending the clear command.
                model.MMHibiscus.GetStateExtModuleEMMC(out bool isClear);
                if (isClear)
                {
                    ErrorModalDialog.ShowErrorMessage("Память EMMC бокового модуля была недавно очиищена");
                    return -1;
                }
                Stopwatch stopwatch = new Stopwatch();
                MB_ErrorCodes errorCode = model.MMHibiscus.ClearEMMCExtModule();
                if (errorCode != MB_ErrorCodes.NO_ERROR)
                {
                    return -2;
                }
                Thread.Sleep(5000);
                stopwatch.Start();
                do
                {
                    // Uses the same polling and the same 66000 ms limit as ClearEMMCBase, but
                    // reads the extension module's state.
                    errorCode = model.MMHibiscus.GetStateExtModuleEMMC(out isClear);
                    if (stopwatch.ElapsedMilliseconds >= timeUpdate * 60 * 1100)
                    {
                        return -2;
                    }
                } while (errorCode != MB_ErrorCodes.NO_ERROR || !isClear);
                if (errorCode == MB_ErrorCodes.WRONG_CRC)
                {
                    return -1;
                }
                return (int)errorCode;
            });
            this.model.IsShouldStopForTime = false;
            return result;
        }
        public void OnClearEMMCExtModuleCommandExecuted(object p)
        {
            // The completion message appears only when ClearEMMCExt reports success.
            var progressResult = ClearEMMCExt();
            // Passes false so the generic success dialog is suppressed and only the
            // module-specific message below appears.
            CheckErrorsClearEmmcBase(progressResult, false);
            if (progressResult.Error == ProgressWindowErrorCode.Success)
            {
                ErrorModalDialog.ShowErrorMessage("Очистка EMMC доп модуля завершена");
            }
            return;
        }

        public ICommand StartStopAutoTestDiodCommand { get; set; }

        public bool CanStartStopAutoTestDiodCommandExecute(object p)
        {
            return IsAdmin;
        }

        public void OnStartStopAutoTestDiodCommandExecuted(object p)
        {
            // Sends StartAutoTestDiods on each invocation and reports the device result in a modal
            // dialog either way.
            MB_ErrorCodes err = model.MMHibiscus.StartAutoTestDiods();
            if (err == MB_ErrorCodes.NO_ERROR)
            {
                ErrorModalDialog.ShowErrorMessage("Успешно!");
            }
            else
            {
                ErrorModalDialog.ShowErrorMessage("Произошла ошибка - " + MB_ErrorCodesExtensions.ToString(err));
            }
        }
        
        public ICommand SaveConfigDeviceOnPC { get; set; }

        public void OnSaveConfigDeviceOnPCCommandExecuted(object p)
        {
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.Filter = "Cfg (*.bin*)|*.bin*";
            // Offers the project name as the file name; after saving, ProjectName becomes the
            // chosen name without its directory (SafeFileName), which may include the extension.
            saveFileDialog.FileName = model.Header.ProjectName;
            if (saveFileDialog.ShowDialog() == true)
            {
                model.Header.ProjectName = saveFileDialog.SafeFileName;
                // Writes the raw configuration bytes the model already holds; nothing is read from
                // the device here.
                var bytesToSave = model.FileConfigurationFromDevice;
                var fileName = saveFileDialog.FileName;
                // The filter does not force the extension, so .bin is appended when it is missing;
                // the check ignores case, so CONFIG.BIN is kept as is.
                if (!fileName.ToLower().EndsWith(".bin"))
                {
                    fileName += ".bin";
                }
                File.WriteAllBytes(fileName, bytesToSave);
                ErrorModalDialog.ShowErrorMessage("Успешно!");
            }
        }

        /// <summary>
        /// XamlWriter.Save writes through an XmlWriter set up for indentation, so the output is
        /// multi-line XAML. The XmlWriter is disposed before the StringWriter is read, which
        /// flushes all buffered output into it.
        /// </summary>
        public string SerializeToXaml(object obj)
        {
            using (StringWriter stringWriter = new StringWriter())
            {
                XmlWriterSettings settings = new XmlWriterSettings
                {
                    Indent = true, // Enable indentation for better readability
                    IndentChars = "    ", // Optional: Set the indentation characters
                    NewLineOnAttributes = true, // Optional: Start attributes on a new line
                };

                using (XmlWriter writer = XmlWriter.Create(stringWriter, settings))
                {
                    System.Windows.Markup.XamlWriter.Save(obj, writer);
                }
                return stringWriter.ToString();
            }
        }

        /// <summary>
        /// There is one debouncer per kind of write (DO values, AO values, analog parameters, base
        /// settings), so each is scheduled on its own; all of them take timeOutForRunCommand as
        /// their delay argument.
        /// </summary>
        private Debouncer _debouncerDOValues = new Debouncer();
        private Debouncer _debouncerAOValues = new Debouncer();
        private Debouncer _debouncerAnalogParameters = new Debouncer();
        private Debouncer _debouncerBaseFCandCParameters = new Debouncer();
        private int timeOutForRunCommand = 300;
        /// <summary>
        /// Holds the functional-control settings. SetupFKIK reloads its list from the model's
        /// version-1 file, and ReadInfoFKIK fills in the values from the device.
        /// </summary>
        public FCandCModel FkikModel { get; set; } = new FCandCModel();
        /// <summary>
        /// These wrapper collections are rebuilt by SetupFKIK with one entry per module point, in
        /// the module's order; the write helpers read the manual values from them.
        /// </summary>
        public ObservableCollection<FKIKDOutputs> FKIKDOutputs { get; set; } = new ObservableCollection<FKIKDOutputs>();
        public ObservableCollection<FKIKAInputs> FKIKAInputs { get; set; } = new ObservableCollection<FKIKAInputs>();
        public ObservableCollection<FKIKAOutput> FKIKAOutputs { get; set; } = new ObservableCollection<FKIKAOutput>();
        public string[] CountRS485List { get; } = new string[] { "нет", "1RS", "2RS", "3RS", "4RS", "5RS", "6RS"};
        public string[] EthTypeList { get; } = new string[] { "1xTX", "1xFX", "2xTX", "2xFX" };
        public string[] Module4GList { get; } = new string[] { "Нет", "Есть" };
        public string[] VoltageList { get; } = new string[] { "220", "110", "24"};
        public ELRITORFunctionalControlViewModel()
        {
            // SetupFKIK runs here unconditionally, and again through Model_StateFkikChanged at the
            // end when functional control is already enabled, so construction can read from the
            // device twice.
            SetupFKIK();
            IsAdmin = (this.model.AccessLevel == 3);

            this.model.StateFkikChanged += Model_StateFkikChanged;
            this.model.StateExtChanged += Model_StateExtChanged;
            // Each command pairs an execute handler with a can-execute check. SaveConfigDeviceOnPC
            // reuses the auto-test check, so it is admin-only as well.
            DownloadBaseCommand = new LambdaCommand(OnDownloadBaseCommandExecuted, CanDownloadBaseCommandExecute);
            ClearEMMCExtModuleCommand  = new LambdaCommand(OnClearEMMCExtModuleCommandExecuted, CanClearEMMCExtModuleCommandExecute);
            ClearEMMCBaseCommand = new LambdaCommand(OnClearEMMCBaseCommandExecuted, CanClearEMMCBaseCommandExecute);
            ResetSettingsETHToDefaultCommand = new LambdaCommand(OnResetSettingsETHToDefaultCommandExecuted, CanResetSettingsETHToDefaultCommandExecute);
            ResetSettingsRSToDefaultCommand = new LambdaCommand(OnResetSettingsRSToDefaultCommandExecuted, CanResetSettingsRSToDefaultCommandExecute);
            EnterSerialNumCommand = new LambdaCommand(OnEnterSerialNumCommandExecuted, CanEnterSerialNumCommandExecute);
            StartStopAutoTestDiodCommand = new LambdaCommand(OnStartStopAutoTestDiodCommandExecuted, CanStartStopAutoTestDiodCommandExecute);
            SaveConfigDeviceOnPC = new LambdaCommand(OnSaveConfigDeviceOnPCCommandExecuted, CanStartStopAutoTestDiodCommandExecute);
            WriteAnalogParametersToDeviceCommand = new LambdaCommand(OnWriteAnalogParametersToDeviceCommandExecuted, CanWriteAnalogParametersToDeviceCommandExecute);
            WriteAnalogOutValuesToDeviceCommand = new LambdaCommand(OnWriteAnalogOutValuesToDeviceCommandExecuted, CanWriteAnalogOutValuesToDeviceCommandExecute);
            // Applies the current state as if the event had fired, so AccessChanged is subscribed
            // when functional control is already enabled.
            Model_StateFkikChanged(this.model.IsFkikEnabled);
        }

        private void Model_StateExtChanged(bool ExtState)
        {
            // Only the module becoming available triggers a refresh; a false state leaves the
            // bound values as they are.
            if (ExtState)
            {
                NotifyPropertyChanged("IsExtModuleExist");
                NotifyPropertyChanged("IsExtOnConnection");
                ReadInfoFKIK();
            }
        }

        private void Model_StateFkikChanged(bool fkikState)
        {
            // On enable, subscribes to access changes, recomputes admin rights, rebuilds the
            // collections and resets the change flag; on disable, it only unsubscribes.
            if (fkikState)
            {
                model.AccessChanged += Model_AccessChanged;
                IsAdmin = (this.model.AccessLevel == 3);
                NotifyPropertyChanged("IsAdmin");
                SetupFKIK();
                SomeChangedInFCandC = false;
            }
            else
            {
                model.AccessChanged -= Model_AccessChanged;
            }
        }

        private void Model_AccessChanged()
        {
            // Gaining administrator access re-reads the device data; losing it only clears the
            // flag and leaves the last values on screen.
            if (model.AccessLevel == 3)
            {
                IsAdmin = true;
                ReadInfoFKIK();
            }
            else
            {
                IsAdmin = false;
            }
        }

        public void SetupFKIK()
        {
            // Any exception from the dispatcher call or the device read is caught and ignored, so
            // the later steps are skipped once an earlier one throws.
            try
            {
                // The collections are rebuilt through the dispatcher because they are bound
                // ObservableCollections that must change on the UI thread; the device calls after
                // this block run on the caller's thread.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    isReading = true;
                    // Each wrapper list is cleared and refilled from the model's extension lists,
                    // so an item's index matches its point on the module.
                    FKIKDOutputs.Clear();
                    foreach (var dOutput in DOutExt.DOutputs)
                    {
                        FKIKDOutputs.Add(new FKIKDOutputs() { DOutput = dOutput });
                    }
                    FKIKAInputs.Clear();
                    foreach (var aInput in AInpExt.AInputs)
                    {
                        FKIKAInputs.Add(new FKIKAInputs() { AInput = aInput });
                    }
                    FKIKAOutputs.Clear();
                    foreach (var aOutput in AOutExt.AOutputs)
                    {
                        FKIKAOutputs.Add(new FKIKAOutput() { AOutput = aOutput });
                    }
                    FkikModel.FCandCSettingsList.Clear();
                    // The settings descriptions come from the model's version-1 file and replace
                    // the previous list.
                    FkikModel.FCandCSettingsList.AddRange(model.GetFCandCFileByVersion(1).FCandCSettingsList);
                    isReading = false;
                });
                int sn;
                // Sets the backing field directly, skipping the setter's equality check; on a read
                // error the previous number stays.
                var err1 = model.MMHibiscus.GetSerialNum(out sn);
                if (err1 == MB_ErrorCodes.NO_ERROR)
                {
                    serialNumber = (uint)sn;
                    NotifyPropertyChanged("SerialNumber");
                }
                NotifyPropertyChanged("IsExtModuleExist");
                NotifyPropertyChanged("IsExtOnConnection");
                NotifyPropertyChanged("IsAdmin");
                ReadInfoFKIK();
            }
            catch (Exception)
            {
            }
        }

        public bool IsReading
        {
            get { return isReading; }
            set
            {
                isReading = value;
                NotifyPropertyChanged("IsReading");
            }
        }
        /// <summary>
        /// Does nothing while offline. Otherwise it reads the settings values into FkikModel,
        /// refreshes each item's bindings and, when an extension module is connected, reads its
        /// calibration. As an async void method, its callers carry on before the retries finish.
        /// </summary>
        public async void ReadInfoFKIK()
        {
            if (!model.IsOffline)
            {
                IsReading = true;
                model.MMHibiscus.ReadFCandCSettingsValues(FkikModel);
                foreach (var item in FkikModel.FCandCSettingsList)
                {
                    // UpdateData raises a change for the whole item, so every bound field of it
                    // reads its value again.
                    item.UpdateData();
                }
                if (IsExtModuleExist)
                {
                    MB_ErrorCodes err = MB_ErrorCodes.NO_ERROR;
                    // Makes up to three attempts one second apart; for example, two failures then
                    // a success take about 2 s of delays, and err keeps the code of the last
                    // attempt.
                    for (int i = 0; i < 3; i++)
                    {
                        err = this.model.MMHibiscus.ReadCalibrationFromExtModule(FKIKAInputs, FKIKAOutputs);
                        if (err == MB_ErrorCodes.NO_ERROR)
                        {
                            break;
                        }
                        await Task.Delay(1000);
                    }
                    if (err != MB_ErrorCodes.NO_ERROR)
                    {
                        // Shown through the dispatcher so the dialog opens on the UI thread
                        // whichever thread the method resumed on after Task.Delay.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            ErrorModalDialog.ShowErrorMessage("Произошла ошибка при чтении калибровок из допоолнительного модуля - " +
                                                              MB_ErrorCodesExtensions.ToString(err));
                        });
                    }
                }
                NotifyPropertyChanged("IsAdmin");
                IsReading = false;
            }
        }

        
        public ICommand WriteAnalogParametersToDeviceCommand { get; set; }

        public bool CanWriteAnalogParametersToDeviceCommandExecute(object p)
        {
            // Blocked while ReadInfoFKIK is running, so calibration is not written from
            // collections that are being refilled.
            return IsAdmin && !IsReading;
        }

        public void OnWriteAnalogParametersToDeviceCommandExecuted(object p)
        {
            MB_ErrorCodes err = WriteAnalogParametersToDevice();
            if (err == MB_ErrorCodes.NO_ERROR)
            {
                this.model.SendMessageToBottomLine("Параметры калибровки AI/AO успешно записаны", false, ColorBottomLine.Success);
                // Re-reads after a successful write so the screen shows what the device now holds.
                ReadInfoFKIK();
            }
            else
            {
                this.model.SendMessageToBottomLine(MB_ErrorCodesExtensions.ToString(err), true, ColorBottomLine.Error);
            }


        }

        public MB_ErrorCodes WriteAnalogParametersToDevice()
        {
            // Sends the calibration of every wrapped input and output in one call and returns the
            // device's code unchanged.
            return model.MMHibiscus.WriteCalibrationToExtModule(FKIKAInputs, FKIKAOutputs);
        }
        public ICommand WriteAnalogOutValuesToDeviceCommand { get; set; }

        public bool CanWriteAnalogOutValuesToDeviceCommandExecute(object p)
        {
            return IsAdmin;
        }

        public void OnWriteAnalogOutValuesToDeviceCommandExecuted(object p)
        {
            // Sends immediately rather than through the debouncer, with no offline or reading
            // check, and reports the result in a modal dialog.
            MB_ErrorCodes err = model.MMHibiscus.SetStateSignalsFromDevices(GetValuesAOForWrite());
            if (err == MB_ErrorCodes.NO_ERROR)
            {
                ErrorModalDialog.ShowErrorMessage("Успешно!");
            }
            else
            {
                ErrorModalDialog.ShowErrorMessage("Произошла ошибка, код ошибки - " + MB_ErrorCodesExtensions.ToString(err));
            }
        }
        public void WriteSettingsFkik()
        {
            // Skipped while offline, during a read or without administrator access; each call
            // hands the debouncer a write of the whole settings list.
            if (!model.IsOffline && !isReading && isAdmin)
            {
                _debouncerBaseFCandCParameters.Debounce(() =>
                {
                    model.MMHibiscus.WriteFkikSettings(FkikModel.FCandCSettingsList);
                }, this.timeOutForRunCommand);
            }
        }

        public MB_ErrorCodes WriteSettingsFkikOnce(FCandCModelText fCandCModelText)
        {
            // CONNECTION_ERROR is returned when the write is not attempted because the device is offline, a
            // read is in progress or access is not administrator.
            MB_ErrorCodes err = MB_ErrorCodes.CONNECTION_ERROR; 
            if (!model.IsOffline && !isReading && isAdmin)
            {
                // Writes only this one setting, straight away; on success it shows the setting's
                // short name and marks that something changed.
                err = model.MMHibiscus.WriteFkikSetting(fCandCModelText);
                if (err == MB_ErrorCodes.NO_ERROR)
                {
                    model.SendMessageToBottomLine(fCandCModelText.ShortName, true, ColorBottomLine.Success);
                    SomeChangedInFCandC = true;
                }
                else
                {
                    model.SendMessageToBottomLine(MB_ErrorCodesExtensions.ToString(err), true, ColorBottomLine.Error);
                }
            }

            return err;
        }

        public SignalsToWrite GetValuesDOForWrite()
        {
            SignalsToWrite signalsToWrite = new SignalsToWrite();
            signalsToWrite.TypeRange = (ushort)TypeRange.RangeDOut;
            signalsToWrite.ValueCount = (ushort)FKIKDOutputs.Count;
            // Only the first output's id and a count are sent. ValueFirst is the upper 16 bits of
            // that SelfId, so 0x00030007 gives 3. First() throws when the collection is empty.
            signalsToWrite.ValueFirst = (ushort)(FKIKDOutputs.First().DOutput.SelfId >> 16 & 0xFFFF);
            signalsToWrite.ValuesArray = new float[FKIKDOutputs.Count];
            for (int i = 0; i < FKIKDOutputs.Count; i++)
            {
                // Each manual checkbox is sent as 1 or 0 as a float, in collection order.
                signalsToWrite.ValuesArray[i] = FKIKDOutputs[i].IsCheckedManual ? 1 : 0;
            }
            return signalsToWrite;
        }
        public SignalsToWrite GetValuesAOForWrite()
        {
            SignalsToWrite signalsToWrite = new SignalsToWrite();
            signalsToWrite.TypeRange = (ushort)TypeRange.RangeAOut;
            signalsToWrite.ValueCount = (ushort)FKIKAOutputs.Count;
            // Same layout as the DO packet, but each output's ManualValue is sent as is.
            signalsToWrite.ValueFirst = (ushort)(FKIKAOutputs.First().AOutput.SelfId >> 16 & 0xFFFF);
            signalsToWrite.ValuesArray = new float[FKIKAOutputs.Count];
            for (int i = 0; i < FKIKAOutputs.Count; i++)
            {
                signalsToWrite.ValuesArray[i] = FKIKAOutputs[i].ManualValue;
            }
            return signalsToWrite;
        }
        public void WriteDiscretOutputsValuesToDevice()
        {
            // Same guards as WriteSettingsFkik: nothing is scheduled while offline, during a read
            // or without administrator access.
            if (!model.IsOffline && !isReading && isAdmin)
            {
                _debouncerDOValues.Debounce(() =>
                {
                    MB_ErrorCodes err = model.MMHibiscus.SetStateSignalsFromDevices(GetValuesDOForWrite());
                    if (err == MB_ErrorCodes.NO_ERROR)
                    {
                        model.SendMessageToBottomLine("Значения DO отправлены успешно", false, ColorBottomLine.Success);
                    }
                    else
                    {
                        model.SendMessageToBottomLine(MB_ErrorCodesExtensions.ToString(err), true, ColorBottomLine.Error);
                    }
                }, this.timeOutForRunCommand);
            }
        }
        /// <summary>
        /// Unlike the DO variant, this schedules the write with no offline, reading or admin check.
        /// </summary>
        public MB_ErrorCodes WriteAnalogOutputsValuesToDevice()
        {
            MB_ErrorCodes err = MB_ErrorCodes.NO_ERROR;
            // The write runs later through the debouncer, so the returned code is the initial
            // NO_ERROR and does not reflect the device reply.
            _debouncerAOValues.Debounce(() =>
            {
                 err = model.MMHibiscus.SetStateSignalsFromDevices(GetValuesAOForWrite());
                if (err == MB_ErrorCodes.NO_ERROR)
                {
                    model.SendMessageToBottomLine("Значения DO отправлены успешно", false, ColorBottomLine.Success);
                }
                else
                {
                    model.SendMessageToBottomLine(MB_ErrorCodesExtensions.ToString(err), true, ColorBottomLine.Error);
                }
            }, this.timeOutForRunCommand);

            return err;
        }

    }


    /// <summary>
    /// Container that DownloadBase serialises to XAML; it exposes only these two collections.
    /// </summary>
    public class FCandCModel : Notifier
    {
        public ObservableCollection<FCandCModelText> FCandCSettingsList { get; set; } = new ObservableCollection<FCandCModelText>();
        public ObservableCollection<DeviceSystemSignal> DeviceSystemSignals { get; set; } = new ObservableCollection<DeviceSystemSignal>();
    }

    public class DeviceSystemSignal : Notifier
    {
        public uint Id { get; set; }
        public uint Number { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Lim { get; set; }
        /// <summary>
        /// Value raises no change notification of its own; UpdateValues raises it after the value
        /// has been set.
        /// </summary>
        public bool Value { get; set; }
        public Visibility Visibility
        {
            get
            {
                // Collapsed, so it takes no layout space, when LimCheck.CheckFuncLim rejects Lim.
                if (!LimCheck.CheckFuncLim(Lim)) return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        public void UpdateValues()
        {
            NotifyPropertyChanged("Value");
        }
    }

    public class FCandCModelText : Notifier
    {
        public ushort Id { get; set; }
        public ushort IdGroup { get; set; }

        public ushort IdFCandC { get; set; }
        public byte UnitId { get; set; }
        public int Multiplier { get; set; }
        public int Devider { get; set; }
        public int MinValue { get; set; }
        public int MaxValue { get; set; }
        public int Step { get; set; }
        public string ShortName { get; set; }
        public string LimName { get; set; }
        public string Name { get; set; }
        public bool VisibileInFCandC { get; set; }
        /// <summary>
        /// IsUsed, ValueCount and NumberUst default to 1 when an item is created without setting
        /// them.
        /// </summary>
        public byte IsUsed { get; set; } = 1;
        public byte ValueCount { get; set; } = 1;
        public uint NumberUst { get; set; } = 1;
        private int _value;

        public int Value
        {
            get => _value;
            set
            {
                _value = value;
                NotifyPropertyChanged("Value");
            }
        }

        /// <summary>
        /// Compares the description fields with a SetPoint and returns false for null. Value,
        /// IdFCandC, ShortName, LimName and VisibileInFCandC are not compared, so items with
        /// different current values can still match.
        /// </summary>
        public bool EqualsToSetPoint(SetPoint setPoint)
        {
            if(setPoint == null) return false;
            return Id  == setPoint.Id &&
                   IdGroup == setPoint.IdGroup &&
                   IsUsed == setPoint.IsUsed &&
                   ValueCount == setPoint.ValueCount &&
                   NumberUst == setPoint.NumberUst &&
                   UnitId == setPoint.UnitId &&
                   Multiplier == setPoint.Multiplier &&
                   Devider == setPoint.Devider &&
                   MinValue == setPoint.MinValue &&
                   MaxValue == setPoint.MaxValue &&
                   Step == setPoint.Step &&
                   Name == setPoint.Name;
        }
        public void UpdateData()
        {
            // A null property name tells WPF bindings that every property changed, so the whole
            // item refreshes at once.
            NotifyPropertyChanged(null);
        }
    }

    /// <summary>
    /// Adds a list of text options to a setting.
    /// </summary>
    public class FСandCModelCombo : FCandCModelText
    {
        public ObservableCollection<string> List { get; set; } = new ObservableCollection<string>();
    }

    
    
}
