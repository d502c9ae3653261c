/*
 * View model for a device page, driving all device work through the shared DeviceModel returned by
 * model. Its commands load, import, save and upload the configuration, enter and leave the ФКИК
 * mode, authorize, and open the user guide. Long Modbus operations run inside modal progress
 * dialogs whose lambdas return an int: negative values are local failures such as a user abort
 * (-1) or a timeout (-2), Success means done, and any other value is cast back to MB_ErrorCodes
 * for the message. The constructor subscribes to the model's parse-complete and connection-text
 * events, and the bottom-line message handler is subscribed only from the parse-complete handler,
 * so messages are shown only after a configuration has been parsed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DeviceConfiguration;
using DeviceConfiguration.Sections;
using ELRITOR.Command;
using ELRITOR.Dialogs;
using ELRITOR.Infrastructure.MemoryMaps;
using ELRITOR.Infrastructure.MemoryMaps.Func0x41;
using ELRITOR.Model;
using ELRITOR.Model.BaseModels;
using ELRITOR.Model.HibiscusModels;
using Helpers;
using ModbusLib;
using Image = System.Windows.Controls.Image;
using Application = System.Windows.Application;

namespace ELRITOR.ModelView.ElritorViewModels;

class HibiscusModelView : Notifier
{
      #region Version

    private string version;

    public string Version
    {
        get => version;
        set
        {
            version = value;
            NotifyPropertyChanged(nameof(Version));
        }
    }
    #endregion

      private string selectedSettingsPage;

   

    public string SelectedSettingsPage
    {
        get => selectedSettingsPage;
        set
        {
            selectedSettingsPage = value;
            NotifyPropertyChanged(nameof(SelectedSettingsPage));
        }
    }

    private string selectedModulePage;

    public string SelectedModulePage
    {
        get => selectedModulePage;
        set
        {
            selectedModulePage = value;
            NotifyPropertyChanged(nameof(SelectedModulePage));
        }
    }

      #region Commands--------------------------------------------------------------------

        public ICommand LoadPageCommand { get; }

    /// <summary>
    /// Runs when the page loads. Offline, it asks where the configuration should come from. Online,
    /// it downloads project.bin from the device and parses it.
    /// </summary>
    private void OnLoadPageCommandExecuted(object p)
    {
    
        // With no device to read, the user picks a test configuration, a file from the PC, or
        // cancels. Cancel, a closed dialog (null) and a rejected file all call ReturnToMain.
        if (model.IsOffline)
        {
            var config =
                ChooseFileConfigurationModalDialog.ShowChooseConfigModal(
                    true); // диалоговое окно с выбором действия при запуске в режиме оффлайн
            if (config != null)
            {
                switch (config.dialogResultCode)
                {
                    case DialogResultCode.Cancel:
                        (Application.Current.MainWindow as MainWindow)?.ReturnToMain();
                        return;
                    case DialogResultCode.NewFile: // если выбрали тестовую конфигурацию
                        // Version_CM is set from the dialog's version string before
                        // GenerateTestConfig runs, so that version is in place when the test
                        // configuration is built.
                        model.Version_CM.ParseVerFromString(config.version);
                        model.GenerateTestConfig();
                        return;

                    case DialogResultCode.ChooseFromPC: // если выбрали выбор файла с ПК
                        string selectedFile = config.path;
                        byte[] devConfigFile = File.ReadAllBytes(selectedFile);
                        // A file that ConfigFileImport does not accept for ConfigFileKind.USPD is
                        // never parsed, and the user is sent back to the main window.
                        if (!ConfigFileImport.IsAccepted(devConfigFile,
                                ConfigFileKind.USPD))
                        {
                            (Application.Current.MainWindow as MainWindow)?.ReturnToMain();
                            return;
                        }

                        model.ParseConfig(devConfigFile);
                        // Setting the name after ParseConfig overrides any project name the parse
                        // left in Header. OnSaveFileToPc later offers this name as the default
                        // file name.
                        model.Header.ProjectName = Path.GetFileName(selectedFile);
                        return;
                    default:
                        return;
                }
            }
            else
            {
                (Application.Current.MainWindow as MainWindow)?.ReturnToMain();

                return;
            }
        }


        // A negative result is shown only when ErrorStr has text, so a silent abort produces no
        // dialog. Success keeps the bytes and parses them, and any other value is treated as a
        // Modbus error code.
        var result = DownloadConfigurationFile(out byte[] file);
        if (result.Error < 0)
        {
            if (!string.IsNullOrEmpty(result.ErrorStr))
            {
                ErrorModalDialog.ShowErrorMessage(result.ErrorStr);
            }
        }
        else if (result.Error == ProgressWindowErrorCode.Success)
        {
            // The raw bytes are stored in FileConfigurationFromDevice as well as parsed.
            model.FileConfigurationFromDevice = file;
            model.ParseConfig(file);
        }
        else
        {
            // Answering yes calls this handler again, so each retry nests one more call. While
            // IsOffline is false the retry goes straight back to the download.
            if (ErrorModalDialog.ShowYesNoMessage(
                    $"Произошла ошибка. \nКод ошибки: {MB_ErrorCodesExtensions.ToString((MB_ErrorCodes)result.Error)}\nПовторить чтение файла конфигурации?", "Да", "Нет"))
            {
                OnLoadPageCommandExecuted(p);
            }
        }
        
    }
    
    /// <summary>
    /// Скачать файл конфигурации из прибора
    /// </summary>
    /// <param name="file">принятый файл</param>
    /// <returns></returns>
    private ProgressWindowError DownloadConfigurationFile(out byte[] file)
    {
        // projectFile is captured by the lambda, so the bytes that ReadFile writes into it are
        // visible after the dialog closes. It stays null if ReadFile never assigns it.
        byte[] projectFile = null;
        var result = DownloadingModalDialog.ShowProgressDialog("Подождите",
            "Скачивание файла конфигурации из устройства", (updateProgress, checkCancel) =>
            {
                var err = model.MMHibiscus.Func0x41.ReadFile("/PRJ/project.bin", out   projectFile,   updateProgress,      checkCancel);
                // A user abort is mapped to -1 so the caller's negative branch handles it. Every
                // other code, NO_ERROR included, is returned as its int value.
                if (err == MB_ErrorCodes.USER_ABORTED_REQUEST)
                    return -1;
                return (int)err;
            });
        file = projectFile;
        
        return result;
    }

    public ICommand UnloadPageCommand { get; }

    private bool CanUnloadPageCommandExecute(object p)
    {
        return true;
    }

    private void OnUnloadPageCommandExecuted(object p)
    {

    }

         public ICommand SaveFileToPc { get; }

    /// <summary>
    /// Serializes the model with ToByteArray(false) and writes the bytes to a file the user picks,
    /// offering the project name as the default file name.
    /// </summary>
    private void OnSaveFileToPc(object p)
    {
        var file = model.ToByteArray(false);

        var sfd = new Microsoft.Win32.SaveFileDialog {Filter = "Cfg (*.bin*)|*.bin*"};
        sfd.FileName = model.Header.ProjectName;

       
        // The test is Contains rather than EndsWith. For example 'a.bin.old' gets no suffix in the
        // dialog, and the EndsWith check after the dialog then saves it as 'a.bin.old.bin'.
        if (!model.Header.ProjectName.Contains(".bin"))
        {
            sfd.FileName += ".bin";
        }

        if (sfd.ShowDialog().GetValueOrDefault())
        {
            if (file == null)
                return;


            var fileName = sfd.FileName;
            // The check is case-insensitive: 'cfg.BIN' is kept as typed, while 'cfg' becomes
            // 'cfg.bin'.
            if (!fileName.ToLower().EndsWith(".bin")) fileName += ".bin";

            File.WriteAllBytes(fileName, file);
        }
    }

    public ICommand ShowBackUpConfigsCommand { get; }

    /// <summary>
    /// This command and the upload, ФКИК and authorization commands are disabled while IsOffline is
    /// true. Load, import and save have no CanExecute and stay available.
    /// </summary>
    private bool CanShowBackUpConfigsCommandExecute(object p)
    {
        return !model.IsOffline;
    }

    private void OnShowBackUpConfigsCommandExecuted(object p)
    {
        ShowBackUpConfigs.ShowBackUpConfigsModal(model);
    }

    public ICommand UploadConfigCommand { get; }

    private bool CanUploadConfigCommandExecute(object p)
    {
        return !model.IsOffline;
    }

    private void OnUploadConfigCommandExecuted(object p)
    {
        // A null result skips CheckErrors; any other result is passed to it with the flag set to
        // true.
        var result = model.UploadConfigurationFile();
        if (result != null)
            model.CheckErrors(result, true);
    }

    public ICommand ImportConfigFile { get; }

    /// <summary>
    /// Uses the same acceptance check and parse as the offline ChooseFromPC case. Here a rejected
    /// file simply returns and leaves the current configuration as it was.
    /// </summary>
    private void OnImportConfigFileExecuted(object p)
    {
        var sfd = new Microsoft.Win32.OpenFileDialog();

        sfd.Filter = "BIN (*.bin)|*.bin";


        if (sfd.ShowDialog().GetValueOrDefault())
        {
            string selectedFile = new FileConfiguration(sfd.FileName, DialogResultCode.ChooseFromPC).path;
            byte[] devConfigFile = File.ReadAllBytes(selectedFile);

            if (!ConfigFileImport.IsAccepted(devConfigFile, ConfigFileKind.USPD)) // проверка на разрешение чтения
                return;
            model.ParseConfig(devConfigFile); // чтение файла

            model.Header.ProjectName = Path.GetFileName(selectedFile);
        }
    }

    public ICommand RebootWithFunctionalControlCommand { get; }

    private bool CanRebootWithFunctionalControlCommandExecute(object p)
    {
        return !model.IsOffline;
    }

    /// <summary>
    /// Switches the device into ФКИК. It returns silently if the state read fails or the mode is
    /// already on, then requires access level 3 and a confirmation, reboots into the mode, and
    /// polls until the device answers again. IsShouldStopForTime stays raised for the whole
    /// operation and is cleared in finally, so it is reset on every return and on exceptions.
    /// </summary>
    public void OnRebootWithFunctionalControlCommandExecuted(object p)
    {
        model.IsShouldStopForTime = true;
        try
        {
            if (model.MMHibiscus.GetStateFKIK(out bool stateFkik) != MB_ErrorCodes.NO_ERROR)
            {
                return;
            }
            if (!stateFkik)
            {
                // Below level 3 the user is prompted through Authorizaion, and a false result
                // aborts with the administrator-level message.
                if (model.AccessLevel != 3)
                {
                    if(!model.Authorizaion())
                    {
                        ErrorModalDialog.ShowErrorMessage("Для перехода во ФКИК нужно иметь уровень доступа - Администратор");
                        return;

                    }
                }
                if (ErrorModalDialog.ShowYesNoMessage("Вы хотите перейти в режим\nфункционального контроля\nи калибровки?", "Да", "Нет"))
                {
                    // With timeUpdate 1 the polling limit is 1 * 60 * 1100 = 66 000 ms.
                    int timeUpdate = 1;
                    model.IsShouldStopForTime = true;
                    var result = DownloadingModalDialog.ShowIndeterminateProgressDialog("Подождите",
                        "Идет переход в режим ФКИК", (checkCancel) =>
                        {
                            // If the reboot request itself fails, its code is returned at once and
                            // no waiting or polling happens.
                            var err = model.MMHibiscus.RebootWithFKIK();
                            if (err != MB_ErrorCodes.NO_ERROR)
                                return (int)err;
                            
                            Thread.Sleep(5000);
                            // The Stopwatch starts only after the 5 s sleep, so the total wait
                            // before -2 is returned is about 5 + 66 = 71 s.
                            Stopwatch sp = new Stopwatch();
                            sp.Start();

                            do
                            {

                                // ReadInfoAboutDevice is retried with no pause between attempts
                                // until it returns NO_ERROR or the limit passes. Returning -2
                                // sends the caller into its negative branch.
                                err = model.MMHibiscus.ReadInfoAboutDevice(out _);
                                if (sp.ElapsedMilliseconds >= timeUpdate * 60 * 1100) //определяем, что прошла минута
                                {    
                                    return -2;
                                }

                                if (err == MB_ErrorCodes.NO_ERROR)
                                {
                                    // On the first successful read the ФКИК state is refreshed,
                                    // and InputSaveAccess is called if the mode is now on. The
                                    // loop then ends because err is NO_ERROR.
                                    model.GetFKIKState();
                                    if (model.IsFkikEnabled)
                                    {
                                        model.InputSaveAccess();
                                    }
                                }
                               

                            } while (err != MB_ErrorCodes.NO_ERROR);





                            // The loop only exits on NO_ERROR, so this branch never fires and
                            // the lambda returns 0.
                            if (err == MB_ErrorCodes.USER_ABORTED_REQUEST)
                                return -1;
                            return (int)err;
                        });
                    // Cleared here as well as in finally, so it is already false while the result
                    // messages below are on screen.
                    model.IsShouldStopForTime = false;


                    if (result.Error < 0)
                    {
                        if (!string.IsNullOrEmpty(result.ErrorStr))
                        {
                            ErrorModalDialog.ShowErrorMessage(result.ErrorStr);
                        }
                    }
                    else if (result.Error == ProgressWindowErrorCode.Success)
                    {
                        // Even after Success the state is read again. A failed read, or a mode
                        // that is still off, is reported as ФКИК not turning on.
                        if (model.MMHibiscus.GetStateFKIK(out bool trueFkikState) != MB_ErrorCodes.NO_ERROR || !trueFkikState)
                        {
                            ErrorModalDialog.ShowErrorMessage("Режим ФКиК не включился");
                            return;
                        }
                    }
                    else
                    {
                        // Codes that are neither negative nor Success are shown as MB_ErrorCodes
                        // text. Unlike the load path, no retry is offered.
                        ErrorModalDialog.ShowErrorMessage($"Произошла ошибка. \nКод ошибки: {MB_ErrorCodesExtensions.ToString((MB_ErrorCodes)result.Error)}");
                    }
                }
            }
           

        }
        catch (Exception e)
        {
           // Exceptions from any step, dialogs included, go only to the trace log, and the user
           // sees no message.
           model.Logger.Trace($"Произошла ошибка при переходе во фкик - {e}");
        }
        finally
        {
            model.IsShouldStopForTime = false;
        }
    }

    public ICommand RebootWithoutFunctionalControlCommand { get; }

    private bool CanRebootWithoutFunctionalControlCommandExecute(object p)
    {
        return !model.IsOffline;
    }

    /// <summary>
    /// When true, the next exit from ФКИК that passes the state check uploads the configuration and
    /// then resets this flag to false.
    /// </summary>
    public bool NeedUploadConfigAfterEscapeFCandC = false;

    /// <summary>
    /// Leaves ФКИК. It acts only if the state read succeeds and shows the mode on, requires level 3
    /// like entering does, calls ExitFKIKWithSave, then polls with the same 5 s pause and 66 000 ms
    /// limit.
    /// </summary>
    private void OnRebootWithoutFunctionalControlCommandExecuted(object p)
    {
        if (model.MMHibiscus.GetStateFKIK(out bool stateFkik) != MB_ErrorCodes.NO_ERROR)
        {
            return;
        }
        if (stateFkik)
        {
            if (model.AccessLevel != 3)
            {
                if (!model.Authorizaion())
                {
                    ErrorModalDialog.ShowErrorMessage("Для перехода во ФКИК нужно иметь уровень доступа - Администратор");
                    return;

                }
            }
            int timeUpdate = 1;
            model.IsShouldStopForTime = true;
            var result = DownloadingModalDialog.ShowIndeterminateProgressDialog("Подождите",
                "Идет выход из режима ФКИК", (checkCancel) =>
                {
                    // The exit result does not stop the sequence: the pause and the polling run
                    // even if the request failed. exitErr matters only when it is
                    // USER_ABORTED_REQUEST.
                    var exitErr = model.MMHibiscus.ExitFKIKWithSave();
                    Thread.Sleep(5000);
                    Stopwatch sp = new Stopwatch();
                    sp.Start();
                    MB_ErrorCodes err;

                    do
                    {

                        err = model.MMHibiscus.ReadInfoAboutDevice(out _);
                        if (sp.ElapsedMilliseconds >= timeUpdate * 60 * 1100) //определяем, что прошла минута
                        {
                            return -2;
                        }

                        if (err == MB_ErrorCodes.NO_ERROR)
                        {
                           model.GetFKIKState();
                            // This is the reverse of the entry path: InputSaveAccess is called
                            // when the refreshed state shows the mode off.
                            if (!model.IsFkikEnabled)
                            {
                                model.InputSaveAccess();
                            }
                        }


                    } while (err != MB_ErrorCodes.NO_ERROR);

                    if (exitErr == MB_ErrorCodes.USER_ABORTED_REQUEST)
                        return -1;
                    // Otherwise the lambda returns err, which is always NO_ERROR once the loop has
                    // ended.
                    return (int)err;
                });
            // The dialog result is not inspected. Whether the exit worked is decided only by
            // reading the state again below.
            model.IsShouldStopForTime = false;

            if ((model.MMHibiscus.GetStateFKIK(out bool trueFkikState) != MB_ErrorCodes.NO_ERROR) || trueFkikState == true)
            {
                ErrorModalDialog.ShowErrorMessage("Режим ФКиК не выключился");
                return;
            }

            // After a confirmed exit the ФКИК settings are read again into FCandCModel, and each
            // parameter model refreshes through UpdateData before any pending upload.
            model.MMHibiscus.ReadFCandCSettingsValues(model.FCandCModel);
            foreach (var paramModels in model.FCandCModel.FCandCSettingsList)
            {
                paramModels.UpdateData();
            }

            if (NeedUploadConfigAfterEscapeFCandC == true)
            {
                var uploadResult = model.UploadConfigurationFile();
                if (uploadResult != null)
                    model.CheckErrors(uploadResult, true);
                // The flag is cleared whatever the upload result, so a failed upload is not
                // attempted again on the next exit.
                NeedUploadConfigAfterEscapeFCandC = false;
            }

        }
    }

    public ICommand AuthorizaionCommand { get; set; }

    private bool CanAuthorizaionCommandExecute(object p)
    {
        return !model.IsOffline;
    }

    private void OnAuthorizaionCommandExecuted(object p)
    {
        AuthorizationPage.ShowDialogAuthorization(model);
    }

    public ICommand DeauthorizaionCommand { get; set; }

    private bool CanDeauthorizaionCommandExecute(object p)
    {
        return !model.IsOffline;
    }

    private void OnDeauthorizaionCommandExecuted(object p)
    {
        var err = model.MMHibiscus.EnterPasswordForSession("", "", out _);
    }


    #endregion


    /// <summary>
    /// Nothing is cached here. Every access calls DeviceModel.GetInstans(), the same accessor the
    /// module view models use.
    /// </summary>
    public DeviceModel model
    {
        get { return DeviceModel.GetInstans(); }
    }
      

    public bool CheckCrcFile(byte[] file)
    {
        return false;
    }

    private string connectionText = "Канал подключения: Offline";
    private string textMsg = "";
    private Visibility visibilityTextMsg = Visibility.Collapsed;
    /// <summary>
    /// This initial brush is the same colour the Success message sets, but it is not frozen because
    /// it bypasses the ColorGrid setter.
    /// </summary>
    private Brush colorGrid = (Brush)new BrushConverter().ConvertFromString("#907FFF9B");
    


    /// <summary>
    /// None of the handlers subscribed here is removed in this class, so the model keeps a
    /// reference to this view model for as long as the model itself lives.
    /// </summary>
    public HibiscusModelView()
    {
        LoadPageCommand =
            new LambdaCommand(OnLoadPageCommandExecuted, null);
        UnloadPageCommand = new LambdaCommand(OnUnloadPageCommandExecuted, CanUnloadPageCommandExecute);
        AuthorizaionCommand = new LambdaCommand(OnAuthorizaionCommandExecuted, CanAuthorizaionCommandExecute);
        DeauthorizaionCommand = new LambdaCommand(OnDeauthorizaionCommandExecuted, CanDeauthorizaionCommandExecute);
        UploadConfigCommand = new LambdaCommand(OnUploadConfigCommandExecuted, CanUploadConfigCommandExecute);
        ImportConfigFile = new LambdaCommand(OnImportConfigFileExecuted);
        SaveFileToPc = new LambdaCommand(OnSaveFileToPc);
        RebootWithFunctionalControlCommand = new LambdaCommand(OnRebootWithFunctionalControlCommandExecuted,
            CanRebootWithFunctionalControlCommandExecute);
        RebootWithoutFunctionalControlCommand = new LambdaCommand(OnRebootWithoutFunctionalControlCommandExecuted,
            CanRebootWithoutFunctionalControlCommandExecute);
        ShowBackUpConfigsCommand = new LambdaCommand(OnShowBackUpConfigsCommandExecuted,
            CanShowBackUpConfigsCommandExecute);
        ShowUserGuideCommand =
        new LambdaCommand(OnShowUserGuideCommandExecuted, CanShowUserGuideCommandExecute);
        ConnectionText = "Канал подключения: Offline";
        model.ParseConfigComplete += Model_ParseConfigComplete;
        model.ChangeConnText += Model_ChangeConnText;
        // Version stays unset when the executing assembly carries no
        // AssemblyInformationalVersionAttribute.
        var ver = Assembly.GetExecutingAssembly()
            .GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false)
            .FirstOrDefault() as AssemblyInformationalVersionAttribute;
        if (ver != null)
            Version = ver.InformationalVersion;
    }

   

    private void Model_ChangeConnText(string obj)
    {
        ConnectionText = obj;
    }

    public string ConnectionText
    {
        get => connectionText;
        set
        {
            connectionText = value;
            NotifyPropertyChanged(nameof(ConnectionText));
        }
    }


    private void Model_ParseConfigComplete()
    {
        // Subscribed once, however often the configuration is parsed again.
        model.SendMsgToBottomLineAction -= Model_SendMsgToBottomLine;
        model.SendMsgToBottomLineAction += Model_SendMsgToBottomLine;
        // Offline, the connection text keeps its last value. Online, the channel type is read from
        // the device, and a failed read also leaves the text unchanged.
        if (!model.IsOffline)
        {
            if (model.MMHibiscus.GetConnectionTypeFromDevice(out ushort typeConnect) == MB_ErrorCodes.NO_ERROR)
            {
                var typeConnection = (TypeConnection) typeConnect;
                string portOrIp = "";
                // Type codes up to 5 are shown with the COM port in brackets and ModbusTCP with
                // the IP. Any other type gets the description alone with no suffix.
                if ((uint)typeConnection <= 5)
                {
                    portOrIp = "(" + model.ComPort + ")";
                }
                else if (typeConnection == TypeConnection.ModbusTCP)
                {
                    portOrIp = "(" + model.IP + ")";
                }

                ConnectionText = "Канал подключения: " + typeConnection.GetDescription() + " " + portOrIp;
            }
        }
    }

    public string TextMsg
    {
        get => textMsg;
        set
        {
            textMsg = value;
            NotifyPropertyChanged(nameof(TextMsg));
        }
    }

    public Visibility VisibilityTextMsg
    {
        get => visibilityTextMsg;
        set
        {
            visibilityTextMsg = value;
            NotifyPropertyChanged(nameof(VisibilityTextMsg));
        }
    }

    /// <summary>
    /// The setter freezes every brush it receives, so a brush assigned here can no longer be
    /// modified by the code that created it.
    /// </summary>
    public Brush ColorGrid
    {
        get => colorGrid;
        set
        {
            colorGrid = value;
            colorGrid.Freeze();
            NotifyPropertyChanged(nameof(ColorGrid));
        }
    }

    /// <summary>
    /// Id of the latest bottom-line message, incremented atomically for each new message and read
    /// again when a message's hide timer expires.
    /// </summary>
    private int bottomLineMsgId;

    /// <summary>
    /// The colour and text are set on the calling thread; the brush is frozen so the binding can read
    /// it from the UI thread. Visibility is shown and then hidden after
    /// 2.5 s for success, or 5 s for errors and warnings. Only the timer of the latest message hides
    /// the line.
    /// </summary>
    private async void Model_SendMsgToBottomLine(string str,
        bool isDefault, ColorBottomLine res)
    {
        // A res outside the three cases leaves the colour and text unchanged, but the line is
        // still shown and a hide timer still starts.
        switch (res)
        {
            case ColorBottomLine.Success:
                ColorGrid = (Brush)new BrushConverter().ConvertFromString("#907FFF9B");
                
                if (isDefault)
                {
                    // With isDefault the text wraps str in a setpoint-applied phrase; otherwise
                    // str is shown as given.
                    TextMsg = $"Уставка {str} успешно применена";
                }
                else
                {
                    TextMsg = str;
                }
                break;
            case ColorBottomLine.Error:
                ColorGrid = (Brush)new BrushConverter().ConvertFromString("#98FF6B6B");
                TextMsg = $"Произошла ошибка - {str}";
                break;
            case ColorBottomLine.Warning:
                ColorGrid = (Brush)new BrushConverter().ConvertFromString("#98FFF97F");
                TextMsg = str;
                break;
        }

        // Example: an error (id 4) at 0 s followed by a success (id 5) at 1 s. The success timer
        // hides the line at about 3.5 s, and the error timer at 5 s sees 5, not 4, and does
        // nothing.
        var msgId = Interlocked.Increment(ref bottomLineMsgId);
        // VisibilityTextMsg is set inside Task.Run, so its change notification is raised off the
        // calling thread.
        await Task.Run(async () =>
        {
            VisibilityTextMsg = Visibility.Visible;
            if (res == ColorBottomLine.Success)
            {
                await Task.Delay(2500);
            }
            else
            {
                await System.Threading.Tasks.Task.Delay(5000);
            }
            if (msgId == Volatile.Read(ref bottomLineMsgId))
                VisibilityTextMsg = Visibility.Collapsed;
        });
    }

    public ICommand ShowUserGuideCommand { get; set; }

    private bool isInProcess;
    /// <summary>
    /// isInProcess blocks re-entry while a guide is being fetched. InvalidateRequerySuggested makes
    /// WPF query this method again, so the command is disabled at once and re-enabled in finally.
    /// </summary>
    public bool CanShowUserGuideCommandExecute(object p) => !isInProcess;

    public async void OnShowUserGuideCommandExecuted(object p)
    {
        // The flag is checked again here because the handler is public and can run without going
        // through CanExecute.
        if (isInProcess) return;
        isInProcess = true;
        CommandManager.InvalidateRequerySuggested();

        try
        {
            // With App.UseTestTheme only the PDF beside the executable is opened, and nothing is
            // downloaded.
            if (App.UseTestTheme)
            {
                string localPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Руководство по эксплуатации i-Link.pdf");
                if (File.Exists(localPath))
                {
                                   Process.Start(new ProcessStartInfo(localPath) { UseShellExecute = true });
                    return;
                }
                else
                {
                    ErrorModalDialog.ShowErrorMessage($"Файл руководства не найден:\n{localPath}");
                    return;
                }
            }

            string fileNameForDownload = "Rukovodstvo-po-ekspluatatsii-ELRITOR.pdf";
            string fileName = "Руководство по эксплуатации ELRITOR.pdf";

            string fileUrl = "https://docs.vendor.example/wp-content/uploads/2025/08/Rukovodstvo-po-ekspluatatsii-ELRITOR.pdf";
            string docsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Vendor", "ELRITOR", "docs");
            // CreateDirectory creates the folder under the user's Documents folder, including
            // missing parent folders, and does nothing if it already exists.
            Directory.CreateDirectory(docsPath);

            string fullPath = Path.Combine(docsPath, fileNameForDownload);
            string fallbackPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);


            try
            {
                using (var client = new WebClient())
                {
                    // If this first request fails, for example with no network, the catch below
                    // runs before the guide download is attempted.
                    await client.DownloadStringTaskAsync("https://dns.google/");
                    // The file is saved under fileNameForDownload and replaces any earlier
                    // download at that path.
                    await client.DownloadFileTaskAsync(new Uri(fileUrl), fullPath);
                }

                Process.Start(new ProcessStartInfo(fullPath) { UseShellExecute = true });
                return;
            }
            catch
            {
                if (File.Exists(fallbackPath))
                {
                    Process.Start(new ProcessStartInfo(fallbackPath) { UseShellExecute = true });
                    return;
                }
                else
                {
                    ErrorModalDialog.ShowErrorMessage("Не удалось скачать руководство, и локальный файл не найден.");
                    return;
                }
            }
        }
        finally
        {
            isInProcess = false;
            CommandManager.InvalidateRequerySuggested();
        }
    }

}
