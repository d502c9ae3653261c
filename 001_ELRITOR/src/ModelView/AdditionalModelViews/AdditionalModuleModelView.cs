/*
 * Backs the additional-module page with commands that act on the singleton device model. On load,
 * an offline session either generates a test configuration or parses a chosen file. An online
 * session downloads the device's project file, parses it and keeps a copy, with retry or a return
 * to device search on failure. Other commands import, save or upload configuration bytes, open
 * backups, log in or out, and reboot the device into or out of the FKIK mode. The two reboot
 * commands wait until the device answers again and then re-read the mode. Most commands are
 * disabled while the model is offline.
 */
using ELRITOR.Command;
using ELRITOR.Dialogs;
using ELRITOR.Model;
using ELRITOR.Model.AdditionalModels;
using ModbusLib;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Input;

namespace ELRITOR.ModelView.AdditionalModelViews
{
    public class AdditionalModuleModelView : Notifier
    {
        /// <summary>
        /// The device's answer 0x04 to function 0x41: no access to the resource.
        /// </summary>
        private const MB_ErrorCodes NoAccessError = MB_ErrorCodes.USER_FUNCTION_ERR_OFFSET + 4;

        /// <summary>
        /// Filled once in the constructor from the assembly's informational version attribute. It
        /// stays null if the attribute is absent.
        /// </summary>
        private string version;
        public string Version { get => version; set { version = value; NotifyPropertyChanged(nameof(Version)); } }

        private string selectedSettingsPage;
        private string selectedModulePage;
        public string SelectedSettingsPage { get => selectedSettingsPage; set { selectedSettingsPage = value; NotifyPropertyChanged(nameof(SelectedSettingsPage)); } }
        public string SelectedModulePage { get => selectedModulePage; set { selectedModulePage = value; NotifyPropertyChanged(nameof(SelectedModulePage)); } }

        public ICommand UploadConfigCommand { get; }
        private bool CanUploadConfigCommandExecute(object p) => !model.IsOffline;
        private void OnUploadConfigCommandExecuted(object p)
        {
            // The upload result goes straight to the model's error handling; nothing else is done
            // here.
            ProgressWindowError result = model.UploadAndApplyConfigurationFile();
            model.CheckErrors(result, true);
        }
        public ICommand ImportConfigFile { get; }

        /// <summary>
        /// Only .bin files are offered. A file rejected by ConfigFileImport.IsAccepted for the
        /// extension-module kind is ignored without a message.
        /// </summary>
        private void OnImportConfigFileExecuted(object p)
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "BIN (*.bin)|*.bin",
            };
            if (dialog.ShowDialog() == true)
            {
                string filePath = new FileConfiguration(dialog.FileName, DialogResultCode.ChooseFromPC).path;
                byte[] fileData = File.ReadAllBytes(filePath);
                var isAccepted = ConfigFileImport.IsAccepted(fileData, DeviceConfiguration.ConfigFileKind.ExtensionModule);
                if (!isAccepted)
                    return;

                model.ParseConfig(fileData);
                // After parsing, the project name is taken from the file name without its folder.
                model.Header.ProjectName = Path.GetFileName(filePath);
            }
        }



        public ICommand SaveFileToPc { get; }
        /// <summary>
        /// The chosen path always ends in ".bin", compared without case. "cfg" becomes "cfg.bin",
        /// while "A.BIN" is kept as is.
        /// </summary>
        private void OnSaveFileToPc(object p)
        {
            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter = $"Cfg (*.bin*)|*.bin*"
            };
            if (dialog.ShowDialog() == true)
            {
                byte[] data = model.ToByteArray();
                string path = dialog.FileName;
                if (!path.ToLower().EndsWith(".bin"))
                    path += ".bin";
                File.WriteAllBytes(path, data);
            }
        }

        public ICommand ShowBackUpConfigsCommand { get; }
        private bool CanShowBackUpConfigsCommandExecute(object p) => !model.IsOffline;
        private void OnShowBackUpConfigsCommandExecuted(object p)
        {
           ShowBackUpConfigs.ShowBackUpConfigsModal(model);
        }



        public ICommand RebootWithFunctionalControlCommand { get; }

        private bool CanRebootWithFunctionalControlCommandExecute(object p) => !model.IsOffline;
        /// <summary>
        /// Does nothing if the mode state cannot be read or the device is already in FKIK. Entry
        /// needs the administrator level, and the model's authorization prompt is tried first when the level
        /// is different.
        /// </summary>
        public void OnRebootWithFunctionalControlCommandExecuted(object p)
        {
            if (model.MMExtensionModule.GetStateFKIK(out bool isFKIK) != MB_ErrorCodes.NO_ERROR)
                return;

            if (!isFKIK)
            {
                   
                if (model.AccessLevel != AccessLevels.Administrator)
                {
                    if (!model.Authorizaion())
                    {
                        ErrorModalDialog.ShowErrorMessage("Для перехода во ФКИК нужно иметь уровень доступа - Администратор");
                        return;
                    }
                }
                if (ErrorModalDialog.ShowYesNoMessage("Вы хотите перейти в режим\nфункционального контроля\nи калибровки?", "Да", "Нет"))
                {
                    int timeUpdate = 1;
                    // The flag stays raised for the whole wait and is cleared when the dialog
                    // returns.
                    model.IsShouldStopForTime = true;
                    // The lambda sends the reboot, pauses 5 s, then polls device info until a read
                    // succeeds. It returns -2 after timeUpdate × 60 × 1100 ms, which is 66 000 ms
                    // for 1. A no-access error from the reboot is reported as -1 only once the
                    // device answers. The dialog's result is not used; success is judged by
                    // re-reading the state afterwards.
                    DownloadingModalDialog.ShowIndeterminateProgressDialog("Подождите", "Идет переход в режим ФКИК", (checkCancel) =>
                    {
                        var resultReboot = model.MMExtensionModule.RebootWithFKIK();
                        Thread.Sleep(5000);
                        var watch = new System.Diagnostics.Stopwatch();
                        watch.Start();
                        MB_ErrorCodes result;
                        do
                        {
                            var result1 = model.MMExtensionModule.ReadInfoAboutDevice(out Infrastructure.MemoryMaps.MM_AboutDevice aboutDevice);
                            // The timeout check runs after each read, so one last read happens
                            // even when time is up.
                            if (watch.ElapsedMilliseconds >= (timeUpdate * 60) * 1100)
                                return -2;
                            result =result1;
                        } while (result != MB_ErrorCodes.NO_ERROR);
                        if (resultReboot == NoAccessError)
                            return -1;
                        return (int)result;
                    });
                    model.IsShouldStopForTime = false;
                    // Reports failure both when the state cannot be read and when the mode is
                    // still off.
                    if ((model.MMExtensionModule.GetStateFKIK(out bool state) != MB_ErrorCodes.NO_ERROR) || (!state))
                        ErrorModalDialog.ShowErrorMessage("Режим ФКиК не включился");
                }
            }
        }

        public ICommand RebootWithoutFunctionalControlCommand { get; }
        private bool CanRebootWithoutFunctionalControlCommandExecute(object p) => !model.IsOffline;

        /// <summary>
        /// Only acts when the device is in FKIK. Answering Yes picks the exit that saves FKIK
        /// settings, and No picks the exit that discards them. The wait and polling match entry,
        /// including the 5 s pause and the 66 s limit.
        /// </summary>
        private void OnRebootWithoutFunctionalControlCommandExecuted(object p)
        {
            if (model.MMExtensionModule.GetStateFKIK(out bool isFKIK) != MB_ErrorCodes.NO_ERROR)
                return;

            if (isFKIK)
            {
                bool isShouldSave = false;
                if (ErrorModalDialog.ShowYesNoMessage("Сохранить внесённые измененеия?\nОтказ приведёт к потере изменений настроек ФКиК","Да","Нет"))
                    isShouldSave = true;

                int timeUpdate = 1;
                model.IsShouldStopForTime = true;
                DownloadingModalDialog.ShowIndeterminateProgressDialog("Подождите", "Идет выход из режима ФКИК", (checkCancel) =>
                {
                    MB_ErrorCodes resultReboot;
                    if (isShouldSave)
                        resultReboot = model.MMExtensionModule.ExitFKIKWithSave();
                    else
                        resultReboot = model.MMExtensionModule.ExitFKIKWithoutSave();
                    Thread.Sleep(5000);
                    var watch = new System.Diagnostics.Stopwatch();
                    watch.Start();
                    MB_ErrorCodes result;
                    do
                    {
                        var result1 = model.MMExtensionModule.ReadInfoAboutDevice(out Infrastructure.MemoryMaps.MM_AboutDevice aboutDevice);
                        if (watch.ElapsedMilliseconds >= (timeUpdate * 60) * 1100)
                            return -2;
                        result = result1;
                    } while (result != MB_ErrorCodes.NO_ERROR);
                    if (resultReboot == NoAccessError)
                        return -1;
                    return (int)result;
                });
                model.IsShouldStopForTime = false;
                // Here a state that is still on counts as failure.
                if ((model.MMExtensionModule.GetStateFKIK(out bool state) != MB_ErrorCodes.NO_ERROR) || (state))
                    ErrorModalDialog.ShowErrorMessage("Режим ФКиК не выключился");
            }
        }


        public ICommand LoadPageCommand { get; }
        /// <summary>
        /// Offline, the file chooser decides the outcome. Cancel, no result, or a rejected file
        /// returns to the main window. NewFile generates a test configuration. A valid file is
        /// parsed. Online, the device's file is downloaded. A negative error shows its message, if
        /// any, and goes to device search. Zero parses the file. A positive value is a Modbus code,
        /// and the user may retry.
        /// </summary>
        private void OnLoadPageCommandExecuted(object p)
        {
            if (model.IsOffline)
            {
                FileConfiguration result = ChooseFileConfigurationModalDialog.ShowChooseConfigModal(false);
                if (result != null)
                {
                    switch (result.dialogResultCode)
                    {
                        case DialogResultCode.Cancel:
                            (System.Windows.Application.Current.MainWindow as MainWindow)?.ReturnToMain();
                            break;
                        case DialogResultCode.NewFile:
                            model.GenerateTestConfig();
                            return;
                        case DialogResultCode.ChooseFromPC:
                            string filePath = result.path;
                            byte[] fileData = File.ReadAllBytes(filePath);
                            var isAccepted = ConfigFileImport.IsAccepted(fileData, DeviceConfiguration.ConfigFileKind.ExtensionModule);
                            if (!isAccepted) 
                                (System.Windows.Application.Current.MainWindow as MainWindow)?.ReturnToMain();
                            else
                            {
                                model.ParseConfig(fileData);
                                model.Header.ProjectName = Path.GetFileName(filePath);
                            }
                            break;
                        default:
                            break;
                    }
                }
                else 
                {
                    (System.Windows.Application.Current.MainWindow as MainWindow)?.ReturnToMain();
                }
            }
            else
            {
                ProgressWindowError result = DownloadConfigurationFile(out byte[] downloadedFile);
                if (result.Error < 0)
                {
                    if(!string.IsNullOrEmpty(result.ErrorStr))
                        ErrorModalDialog.ShowErrorMessage(result.ErrorStr);
                    model.MMExtensionModule.DisconectModbus();
                    (System.Windows.Application.Current.MainWindow as MainWindow)?.GoToDeviceSearch();
                }
                else if (result.Error == ProgressWindowErrorCode.Success)
                {
                    model.ParseConfig(downloadedFile);
                    // The stored copy is a separate array from the bytes handed to ParseConfig.
                    model.configFromDevice = (byte[])downloadedFile.Clone();
                    
                }
                else
                {
                    var modbusError = (MB_ErrorCodes)result.Error;
                    if (ErrorModalDialog.ShowYesNoMessage($"Произошла ошибка. \nКод ошибки: {MB_ErrorCodesExtensions.ToString(modbusError)}"
                        + $"\nПовторить чтение файла конфигурации?", "Да", "Нет"))
                    {
                        // A retry calls this method again recursively, so each further failure
                        // asks again.
                        OnLoadPageCommandExecuted(p);
                    }
                    else
                    {
                        model.MMExtensionModule.DisconectModbus();
                        (System.Windows.Application.Current.MainWindow as MainWindow)?.GoToDeviceSearch();
                    }
                }
            }
        }
        /// <summary>
        /// Reads "/PRJ/project.bin" through Func0x41 with the dialog's progress and cancel
        /// callbacks. The lambda turns a no-access error into -1 and otherwise returns the raw error
        /// code. The captured buffer is copied to the out parameter after the dialog returns, and
        /// it may be null when the read failed.
        /// </summary>
        private ProgressWindowError DownloadConfigurationFile(out byte[] file)
        {
            byte[] projectFile = null;
            ProgressWindowError resultOfExcution = DownloadingModalDialog.ShowProgressDialog("Подождите", $"Скачивание файла конфигурации из устройства", (updateProgress, checkCancel) =>
            {
                MB_ErrorCodes result = model.MMExtensionModule.Func0x41.ReadFile("/PRJ/project.bin", out projectFile, updateProgress, checkCancel);
                if (result == NoAccessError)
                    return -1;
                return (int)result;
            });
            file = projectFile;
            return resultOfExcution;
        }
        public ICommand UnloadPageCommand { get; }
        private bool CanUnloadPageCommandExecute(object p) => true;
        private void OnUnloadPageCommandExecuted(object p)
        {
            // Sets the model's stop flag for updates when the page unloads.
            model.ShouldStopUpdate = true;
        }

        public ICommand AuthorizaionCommand { get; set; }
        private bool CanAuthorizaionCommandExecute(object p) => !model.IsOffline;

        private void OnAuthorizaionCommandExecuted(object p)
        {
            AuthorizationPage.ShowDialogAuthorization(model);
        }

        public ICommand DeauthorizaionCommand { get; set; }
        private bool CanDeauthorizaionCommandExecute(object p) => !model.IsOffline;
        private void OnDeauthorizaionCommandExecuted(object p)
        {
            // The out answer is ignored, so no result of this call reaches the user.
            model.EnterPasswordForSession("", "", out var answer);
        }
        public DeviceModel model => DeviceModel.GetInstans();
        public AdditionalModuleModelView()
        {
            /* инцилизация команд */
            LoadPageCommand = new LambdaCommand(OnLoadPageCommandExecuted);
            UnloadPageCommand = new LambdaCommand(OnUnloadPageCommandExecuted, CanUnloadPageCommandExecute);
            AuthorizaionCommand = new LambdaCommand(OnAuthorizaionCommandExecuted, CanAuthorizaionCommandExecute);
            DeauthorizaionCommand = new LambdaCommand(OnDeauthorizaionCommandExecuted, CanDeauthorizaionCommandExecute);

            SaveFileToPc = new LambdaCommand(OnSaveFileToPc);
            UploadConfigCommand = new LambdaCommand(OnUploadConfigCommandExecuted, CanUploadConfigCommandExecute);
            ImportConfigFile = new LambdaCommand(OnImportConfigFileExecuted);
            ShowBackUpConfigsCommand = new LambdaCommand(OnShowBackUpConfigsCommandExecuted, CanShowBackUpConfigsCommandExecute);
            RebootWithFunctionalControlCommand = new LambdaCommand(OnRebootWithFunctionalControlCommandExecuted, CanRebootWithFunctionalControlCommandExecute);
            RebootWithoutFunctionalControlCommand = new LambdaCommand(OnRebootWithoutFunctionalControlCommandExecuted, CanRebootWithoutFunctionalControlCommandExecute);



            

            var version = (AssemblyInformationalVersionAttribute)Assembly.GetExecutingAssembly()
             .GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false)
             .FirstOrDefault();
            if (version != null)
                Version = version.InformationalVersion;

            model.ParseConfigComplete += Model_ParseConfigComplete;
        }

        private void Model_ParseConfigComplete()
        {
            // A null property name asks bindings to refresh every property after a configuration
            // is parsed.
            NotifyPropertyChanged(null);
        }

       

        


    }
}
