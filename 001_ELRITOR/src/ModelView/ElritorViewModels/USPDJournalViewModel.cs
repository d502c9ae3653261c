/*
 * Serves a device journal page bound to the shared DeviceModel singleton. Its commands import or
 * save a configuration .bin, clear counters, switch traffic logging on, off or clear it per RS-485
 * interface or for all of them, download one traffic log file, and export the event message
 * journal to CSV or PDF. Two bound collections hold the state: LogFileInfoList (log files of the
 * selected interface) and EventMessageElements (journal records, newest first). UpdateInfoLogs
 * runs once from the constructor and again on each NeedUpdateOtherPages raised by the model. It
 * reads the logging state first and then refreshes the file list. Work done off the UI thread
 * changes the collections through Dispatcher.Invoke.
 */
using ELRITOR.Command;
using ELRITOR.Dialogs;
using ELRITOR.Helpers;
using ELRITOR.Infrastructure.MemoryMaps.Func0x41.UserTypes;
using ELRITOR.Model;
using ELRITOR.Model.HibiscusModels;
using ModbusLib;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using static System.Net.Mime.MediaTypeNames;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;

namespace ELRITOR.ModelView.ElritorViewModels;

/// <summary>
/// Most commands can run only while the model is online. Saving to the PC, importing a file and
/// opening the logs folder have no such check.
/// </summary>
public class USPDJournalViewModel : Notifier
{
    #region Commands

    public ICommand UploadConfigCommand { get; }
    private bool CanUploadConfigCommandExecute(object p) => !model.IsOffline;
    private void OnUploadConfigCommandExecuted(object p)
    {
    }

    //Добавление .bin файла из ПК
    public ICommand ImportConfigFile { get; }
    /// <summary>
    /// Reads the chosen file and checks it as a USPD configuration. Only if that check passes does
    /// the file go to the model's parser.
    /// </summary>
    private void OnImportConfigFileExecuted(object p)
    {

        OpenFileDialog openFileDialog = new OpenFileDialog()
        {
            Filter = "BIN (*.bin)|*.bin"
        };

        if (openFileDialog.ShowDialog() == true)
        {

            var FileConfig = new FileConfiguration(openFileDialog.FileName, DialogResultCode.ChooseFromPC);

            var binFileForAccepted = File.ReadAllBytes(FileConfig.path);
            // A rejected file returns before ParseConfig, so the model's current configuration
            // stays as it was.
            if (!ConfigFileImport.IsAccepted(binFileForAccepted, DeviceConfiguration.ConfigFileKind.USPD))
                return;

            model.ParseConfig(binFileForAccepted);
            // The project name is the file name with its extension, e.g. "C:\cfg\site.bin" gives
            // "site.bin".
            model.Header.ProjectName = Path.GetFileName(FileConfig.path);


        }
    }
    public ICommand SaveFileToPc { get; }
    /// <summary>
    /// Serializes the whole model with ToByteArray(true). A null result means nothing is written
    /// and no message is shown.
    /// </summary>
    private void OnSaveFileToPc(object p)
    {
        SaveFileDialog saveFileDialog = new SaveFileDialog()
        {
            Filter = "Cfg (*.bin*)|*.bin*"
        };
        if (saveFileDialog.ShowDialog() == true)
        {
            var byteArray = model.ToByteArray(true);
            if (byteArray == null)
                return;
            var fileName = saveFileDialog.FileName;

            // The check ignores case, so "conf.BIN" is kept as it is, while "conf" becomes
            // "conf.bin".
            if (!fileName.ToLower().EndsWith(".bin"))
                fileName += ".bin";
            System.IO.File.WriteAllBytes(fileName, byteArray);
        }
    }

    public ICommand ClearCountersCommand { get; }
    private bool CanClearCountersCommandExecute(object p) => !model.IsOffline;

    private void OnClearCountersCommandExecuted(object p)
    {
        // Access level 3 skips the authorization prompt. Any other level must pass Authorizaion()
        // first, or nothing is sent.
        if (model.AccessLevel != 3
            && !model.Authorizaion()) return;
        // Only success is reported here; any other error code is dropped without a message.
        var mb_errorCode = model.MMHibiscus.ClearCountersDiagnostic();
        if (mb_errorCode == MB_ErrorCodes.NO_ERROR)
            ErrorModalDialog.ShowErrorMessage("Успешно!");
    }
    public ICommand DownloadPickedLogCommand { get; }
    /// <summary>
    /// Disabled while logging is active on the selected interface.
    /// </summary>
    private bool CanDownloadPickedLogCommandExecute(object p) => !model.IsOffline && !IsActiveLog;
    private void OnDownloadPickedLogCommandExecuted(object p)
    {
        // The command parameter must be the LogFileInfo of the picked row; any other value does
        // nothing.
        if (p is LogFileInfo logFileInfo)
        {
            var error = DownloadPickedFileFile(logFileInfo, out byte[] file);
            // Negative codes are dialog-level results, including the user abort mapped to -1
            // below, and may carry their own text. Success writes the file. Any other value is a
            // Modbus error code cast back for display.
            if (error.Error < 0)
            {
                if (!string.IsNullOrEmpty(error.ErrorStr))
                    ErrorModalDialog.ShowErrorMessage(error.ErrorStr);
                return;
            }
            else if (error.Error == ProgressWindowErrorCode.Success)
            {
                try
                {
                    var desktop = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    // The base folder is SpecialFolder.Personal, the user's Documents folder,
                    // whatever the variable says. The subfolder takes the second '_'-separated
                    // part of the file name, e.g. "a_1_b" gives "RS-485-1". A name without '_'
                    // throws, and the catch below shows that error.
                    string fileDesktopPath = Path.Combine(desktop, "MT", "ELRITOR", "LogsUSPD", $@"RS-485-{logFileInfo.NameOfFile.Split('_')[1]}", logFileInfo.NameOfFile);
                    string filePath = Path.Combine(desktop, "MT", "ELRITOR", "LogsUSPD", $@"RS-485-{logFileInfo.NameOfFile.Split('_')[1]}");
                    if (!Directory.Exists(filePath))
                        Directory.CreateDirectory(filePath);
                    File.WriteAllBytes(fileDesktopPath, file);
                    // Opens Explorer on the folder that now holds the saved file.
                    Process.Start("explorer.exe", filePath);
                }
                catch (Exception e)
                {
                    ErrorModalDialog.ShowErrorMessage($"Ошибка: {e.Message}");
                }
            }
            else
            {
                var mb_errorCode = (MB_ErrorCodes)error.Error;

                ErrorModalDialog.ShowErrorMessage(string.Format("Произошла ошибка. " +
                                                                "\nКод ошибки: " + MB_ErrorCodesExtensions.ToString(mb_errorCode)));
            }
        }
    }
    public ICommand ClearLogsOneCommand { get; }
    private bool CanClearLogsOneCommandExecute(object p) => !model.IsOffline;

    private void OnClearLogsOneCommandExecuted(object p)
    {
        // The device numbers interfaces from 1 while selectedRs counts from 0, so SelectedRS 2 is
        // sent as 3. The "All" commands send 0 instead.
        var mb_errorCode = model.MMHibiscus.SendCommandToClearLogs((byte)(selectedRs + 1));
        if (mb_errorCode == MB_ErrorCodes.NO_ERROR)
        {
            ErrorModalDialog.ShowErrorMessage("Успешно!");
            // Reloads the active state and the file list, so the page matches the device after the
            // change.
            UpdateInfoLogs();
        }
    }
    public ICommand ONLogsOneCommand { get; }
    private bool CanONLogsOneCommandExecute(object p) => !model.IsOffline;

    private void OnONLogsOneCommandExecuted(object p)
    {
        // TimeLogs goes with the enable command as typed in the page (default 10).
        var mb_errorCode = model.MMHibiscus.SendCommandToLogsON((byte)(selectedRs + 1), TimeLogs);
        if (mb_errorCode == MB_ErrorCodes.NO_ERROR)
        {
            ErrorModalDialog.ShowErrorMessage("Успешно!");
            UpdateInfoLogs();
        }
    }
    public ICommand OFFLogsOneCommand { get; }
    private bool CanOFFLogsOneCommandExecute(object p) => !model.IsOffline;

    private void OnOFFLogsOneCommandExecuted(object p)
    {
        var mb_errorCode = model.MMHibiscus.SendCommandToLogsOFF((byte)(selectedRs + 1));
        if (mb_errorCode == MB_ErrorCodes.NO_ERROR)
        {
            ErrorModalDialog.ShowErrorMessage("Успешно!");
            UpdateInfoLogs();
        }
    }

    public ICommand ClearLogsAllCommand { get; }
    private bool CanClearLogsAllCommandExecute(object p) => !model.IsOffline;

    private void OnClearLogsAllCommandExecuted(object p)
    {
        // Interface number 0 addresses every interface at once, unlike 1..6 in the
        // single-interface commands.
        var mb_errorCode = model.MMHibiscus.SendCommandToClearLogs(0);
        if (mb_errorCode == MB_ErrorCodes.NO_ERROR)
        {
            ErrorModalDialog.ShowErrorMessage("Успешно!");
            UpdateInfoLogs();
        }
    }
    public ICommand ONLogsAllCommand { get; }
    private bool CanONLogsAllCommandExecute(object p) => !model.IsOffline;

    private void OnONLogsAllCommandExecuted(object p)
    {
        // The all-interfaces enable uses its own duration, TimeLogsAll, not TimeLogs.
        var mb_errorCode = model.MMHibiscus.SendCommandToLogsON(0, TimeLogsAll);
        if (mb_errorCode == MB_ErrorCodes.NO_ERROR)
        {
            ErrorModalDialog.ShowErrorMessage("Успешно!");
            UpdateInfoLogs();
        }
    }
    public ICommand OFFLogsAllCommand { get; }
    private bool CanOFFLogsAllCommandExecute(object p) => !model.IsOffline;

    private void OnOFFLogsAllCommandExecuted(object p)
    {
        var mb_errorCode = model.MMHibiscus.SendCommandToLogsOFF(0);
        if (mb_errorCode == MB_ErrorCodes.NO_ERROR)
        {
            ErrorModalDialog.ShowErrorMessage("Успешно!");
            UpdateInfoLogs();
        }
    }

    #endregion
    #region private method

    /// <summary>
    /// Reads one traffic log file from the device inside a progress dialog and hands back its bytes
    /// together with the dialog's result code.
    /// </summary>
    private ProgressWindowError DownloadPickedFileFile(LogFileInfo logFileInfo, out byte[] file)
    {

        // Stays null if the read fails or never runs, so callers may use file only on Success.
        byte[] projectFile = null!;

        var result = DownloadingModalDialog.ShowProgressDialog
        ("Подождите",
        "Скачивание файла логов из устройства",
        (updateProgress, checkCancel) =>
        {
            var listIndex = LogFileInfoList.IndexOf(logFileInfo);
            // The list holds files in reverse of their device numbering. Example: with 25 entries,
            // list index 0 maps to file 24, named "0024", and list index 24 maps to "0000".
            var index = LogFileInfoList.Count - 1 - listIndex;
            var nameBin = index.ToString("D4");
            // This path uses the zero-based selectedRs directly, e.g.
            // "/trafficLog/rs485_1/0024.log" when SelectedRS is 1, unlike the +1 used by the
            // logging commands.
            string fileName = string.Format($@"/trafficLog/rs485_{selectedRs}/{nameBin}.log");

            var errorReadFile = model.MMHibiscus.Func0x41.ReadFile(fileName, out projectFile, updateProgress, checkCancel);

            // A user abort becomes -1, so the caller takes the negative (cancel) path instead of
            // showing it as a Modbus error.
            if (errorReadFile == MB_ErrorCodes.USER_ABORTED_REQUEST)
                return -1;

            return (int)errorReadFile;

        });

        // Copied out after the dialog has returned the callback's result.
        file = projectFile;
        return result;
    }

  
    #endregion

    #region Property

    public DeviceModel model => DeviceModel.GetInstans();
    public ushort TimeLogs { get; set; } = 10;
    public ushort TimeLogsAll { get; set; } = 10;

    /// <summary>
    /// Zero-based index into ListOfRSInterfaces and into the per-interface state array read from
    /// the device (0..5).
    /// </summary>
    private byte selectedRs;
    /// <summary>
    /// Setting the same value does nothing. A new value empties the list and reloads it for that
    /// interface; a download still running for the old interface sees the mismatch and stops.
    /// </summary>
    public byte SelectedRS
    {
        get => selectedRs;
        set
        {
            if (selectedRs != value)
            {
                selectedRs = value;
                NotifyPropertyChanged(nameof(SelectedRS));
                LogFileInfoList.Clear();
                IsAllLogDownloaded = false;
                UpdateInfoLogs();
            }
        }
    }

    private bool isActiveLog;

    /// <summary>
    /// Notifies on every set, even when the value does not change.
    /// </summary>
    public bool IsActiveLog
    {
        get => isActiveLog;
        set
        {
            isActiveLog = value;
            NotifyPropertyChanged(nameof(IsActiveLog));
        }
    }
    public ObservableCollection<LogFileInfo> LogFileInfoList { get; set; } = new();
    public ObservableCollection<EventMessageElement> EventMessageElements { get; set; } = new();
    /// <summary>
    /// Six entries whose order matches selectedRs and the device's logging-state array.
    /// </summary>
    public ObservableCollection<ComboRSPick> ListOfRSInterfaces { get; set; } = new()
    {
        new ComboRSPick(){ Name = "RS-485-1"},
        new ComboRSPick(){ Name = "RS-485-2"},
        new ComboRSPick(){ Name = "RS-485-3"},
        new ComboRSPick(){ Name = "RS-485-4"},
        new ComboRSPick(){ Name = "RS-485-5"},
        new ComboRSPick(){ Name = "RS-485-6"}

    };
    /// <summary>
    /// Setting false also empties LogFileInfoList. No change notification is raised for this
    /// property.
    /// </summary>
    public bool IsAllLogDownloaded
    {
        get => isAllLogDownloaded;
        set
        {
            if (isAllLogDownloaded != value)
            {
                isAllLogDownloaded = value;
                if (!value)
                    LogFileInfoList.Clear();
            }
        }
    }

    /// <summary>
    /// Set while DownloadInfoLogFiles pages the list, so a second call made meanwhile returns at
    /// once instead of interleaving pages.
    /// </summary>
    private bool isLogsDownloading = false;
    private bool isAllLogDownloaded = false;
    /// <summary>
    /// Set after GetAnotherLogsAsync has appended a batch.
    /// </summary>
    public bool isFirstLogsDownloaded = false;
    /// <summary>
    /// Set when an export download completes, or when the device answers a range request with
    /// EXTENDED_USER_ERROR.
    /// </summary>
    public bool FullLogDownloaded = false;

    #endregion
    /// <summary>
    /// Wires every command, loads the log information once, then refreshes it each time the model
    /// raises NeedUpdateOtherPages.
    /// </summary>
    public USPDJournalViewModel()
    {
        #region Commans
       
        SaveFileToPc = new LambdaCommand(OnSaveFileToPc);
        UploadConfigCommand = new LambdaCommand(OnUploadConfigCommandExecuted, CanUploadConfigCommandExecute);
        ImportConfigFile = new LambdaCommand(OnImportConfigFileExecuted);
        OpenFileDirectoryLogsCommand = new LambdaCommand(OnOpenFileDirectoryLogsCommandExecuted);
        ClearCountersCommand = new LambdaCommand(OnClearCountersCommandExecuted, CanClearCountersCommandExecute);
        DownloadPickedLogCommand = new LambdaCommand(OnDownloadPickedLogCommandExecuted, CanDownloadPickedLogCommandExecute);
        
        ClearLogsOneCommand = new LambdaCommand(OnClearLogsOneCommandExecuted, CanClearLogsOneCommandExecute);
        ONLogsOneCommand = new LambdaCommand(OnONLogsOneCommandExecuted, CanONLogsOneCommandExecute);
        OFFLogsOneCommand = new LambdaCommand(OnOFFLogsOneCommandExecuted, CanOFFLogsOneCommandExecute);


        ClearLogsAllCommand = new LambdaCommand(OnClearLogsAllCommandExecuted, CanClearLogsAllCommandExecute);
        ONLogsAllCommand = new LambdaCommand(OnONLogsAllCommandExecuted, CanONLogsAllCommandExecute);
        OFFLogsAllCommand = new LambdaCommand(OnOFFLogsAllCommandExecuted, CanOFFLogsAllCommandExecute);
        // Both exports reuse the counters command's check, so they are enabled only while online.
        DownloadLogsCsvCommand = new LambdaCommand(OnDownloadLogsCsvCommandExecuted, CanClearCountersCommandExecute);
        DownloadLogsPdfCommand = new LambdaCommand(OnDownloadLogsPdfCommandExecuted, CanClearCountersCommandExecute);

        #endregion
      
        UpdateInfoLogs();

        model.NeedUpdateOtherPages += UpdateInfoLogs;
    }
   

    /// <summary>
    /// Reads the logging state first so the isActiveLog check below is current. Active logging
    /// refreshes the first page on the calling thread; otherwise the full list is paged on the
    /// thread pool and the task is not awaited.
    /// </summary>
    public void UpdateInfoLogs()
    {
        GetStateActiveLog();
        if (isActiveLog)
        {
            UpdateActiveLogList(selectedRs);
        }
        else
        {
            _ = Task.Run(() => DownloadInfoLogFiles(selectedRs));
        }
    }
    /// <summary>
    /// Pages the file information of one interface into LogFileInfoList, 10 entries per request.
    /// Offline, it returns NO_ERROR and does nothing. USER_ABORTED_REQUEST means it did not reload:
    /// another run is busy, the count already matches, or the interface or logging state changed
    /// mid-run.
    /// </summary>
    public MB_ErrorCodes DownloadInfoLogFiles(byte numInterface)
    {
        if (isLogsDownloading)
            return MB_ErrorCodes.USER_ABORTED_REQUEST;

        MB_ErrorCodes errorCode = MB_ErrorCodes.NO_ERROR;

        if (!model.IsOffline)
        {
            isLogsDownloading = true;
            try
            {

                errorCode = model.MMHibiscus.ReadCountLogFileOnRS(numInterface, out ushort countLogFiles);

                if (errorCode == MB_ErrorCodes.NO_ERROR)
                {
                    // An equal count is taken as an unchanged list. This early return still passes
                    // through finally, which clears the busy flag.
                    if (LogFileInfoList.Count == countLogFiles)
                        return MB_ErrorCodes.USER_ABORTED_REQUEST;

                    // This method runs from Task.Run, and the bound collection is changed on the
                    // UI thread.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        LogFileInfoList.Clear();
                    });

                    ushort step = 10;
                    for (ushort readCountBytes = 0; readCountBytes < countLogFiles;)
                    {
                        // SelectedRS changed during the download, so the pages read so far belong
                        // to the old interface and are dropped.
                        if (numInterface != selectedRs)
                        {
                            LogFileInfoList.Clear();
                            IsAllLogDownloaded = false;
                            return MB_ErrorCodes.USER_ABORTED_REQUEST;
                        }
                        // Logging was switched on; from now on UpdateActiveLogList owns the list.
                        if (IsActiveLog)
                            return MB_ErrorCodes.USER_ABORTED_REQUEST;

                        // Clamps the last page. Example: 23 files are read as 10 at 0, 10 at 10,
                        // and 3 at 20.
                        step = (ushort)Math.Min(10, countLogFiles - readCountBytes);
                        errorCode = model.MMHibiscus.ReadInfoAboutLogFilesOnRS(numInterface, readCountBytes, step, out List<LogFileInfo> logsFileInfo);


                        // A failed page ends the download with its error. The model's next poll
                        // calls UpdateInfoLogs again, and the short list then makes it reload.
                        if (errorCode == MB_ErrorCodes.NO_ERROR)
                        {
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                LogFileInfoList.AddRange(logsFileInfo);
                            });
                            readCountBytes += step;
                        }
                        else
                            return errorCode;
                    }
                    // Reached only after every page arrived, so a partial list never sets this
                    // flag.
                    IsAllLogDownloaded = true;

                }
            }
            catch (Exception ex)
            {
                // An exception is only logged, and the method returns the error code last stored.
                model.Logger.Trace($"Произошла ошибка при скачивании информации о логах - {ex}");
            }
            finally
            {
                isLogsDownloading = false;
            }
        }
        return errorCode;
    }
    /// <summary>
    /// With logging active, it shows only the first page. It reads up to 10 entries from index 0
    /// and replaces the list in one dispatcher call. Example: a count of 4 gives step 4, and a
    /// count of 0 gives step 0.
    /// </summary>
    public void UpdateActiveLogList(byte numInterface)
    {
        var errCode = model.MMHibiscus.ReadCountLogFileOnRS(numInterface, out ushort countLogFiles);

        if (errCode == MB_ErrorCodes.NO_ERROR)
        {

            var step = Math.Min((ushort)10, countLogFiles);
            errCode = model.MMHibiscus.ReadInfoAboutLogFilesOnRS(numInterface, 0, step, out List<LogFileInfo> logsFileInfo);

            if (errCode == MB_ErrorCodes.NO_ERROR)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    LogFileInfoList.Clear();
                    LogFileInfoList.AddRange(logsFileInfo);
                });
            }
        }
    }
    /// <summary>
    /// The device returns one flag per interface. The selected flag drives IsActiveLog, and each
    /// combo entry gets its own flag.
    /// </summary>
    public void GetStateActiveLog()
    {
        if (!model.IsOffline)
        {
            var errorCode = model.MMHibiscus.GetStateActiveLogRS(out bool[] isActive);
            if (errorCode == MB_ErrorCodes.NO_ERROR)
            {
                // An array shorter than the six entries throws inside the dispatcher call. The
                // empty catch discards it, and entries set before the throw keep their new values.
                try
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        IsActiveLog = isActive[selectedRs];
                        for (int i = 0; i < ListOfRSInterfaces.Count; i++)
                        {
                            ListOfRSInterfaces[i].IsActiveLog = isActive[i];
                        }
                    });
                }
                catch (Exception)
                {

                }


            }
        }
    }

    /// <summary>
    /// Asks the model to pause its timed polling while the first 35 records load. The continuation
    /// resumes polling and then subscribes to live journal updates. It runs on the caller's
    /// synchronization context, so this must be called from the UI thread. It runs whatever the
    /// download result, and each call adds one more subscription.
    /// </summary>
    public void LoadLog()
    {
        if (!model.IsOffline)
        {
            model.IsShouldStopForTime = true;
            GetAnotherLogsAsync(recordsForDownloadStart)
                .ContinueWith(_ =>
                {
                    model.IsShouldStopForTime = false;
                    model.NeedUpdateOtherPages += Model_MessageLogsChanged;
                }, TaskScheduler.FromCurrentSynchronizationContext());
        }
    }

    /// <summary>
    /// Size of the first batch that LoadLog fetches.
    /// </summary>
    const uint recordsForDownloadStart = 35;

    public ICommand OpenFileDirectoryLogsCommand { get; set; }
    /// <summary>
    /// Reads the folder from a fresh SettingsAppModel and opens it in Explorer, or reports that the
    /// folder does not exist.
    /// </summary>
    private void OnOpenFileDirectoryLogsCommandExecuted(object p)
    {
      
        var set = new Dialogs.SettingsAppModel();
       
        if (Directory.Exists(set.PathDirectory))
            Process.Start("explorer.exe", set.PathDirectory);
        else
            ErrorModalDialog.ShowErrorMessage("Директория не найдена");
            
    }

    public ICommand DownloadLogsCsvCommand { get; set; }
    public ICommand DownloadLogsPdfCommand { get; set; }

    private void OnDownloadLogsCsvCommandExecuted(object p) => ExportEventLog(asPdf: false);
    private void OnDownloadLogsPdfCommandExecuted(object p) => ExportEventLog(asPdf: true);

    /// <summary>
    /// Downloads any records not yet held, then writes all of EventMessageElements, including those
    /// loaded earlier, to a timestamped file. The journals folder opens at the end. Any exception
    /// is logged at Debug level and shown to the user.
    /// </summary>
    private void ExportEventLog(bool asPdf)
    {
        try
        {
            var downloadResult = DownloadEventLogs();
            if (downloadResult.Error < 0)
            {
                if (!string.IsNullOrEmpty(downloadResult.ErrorStr))
                    ErrorModalDialog.ShowErrorMessage(downloadResult.ErrorStr);
                return;
            }

            if (downloadResult.Error == ProgressWindowErrorCode.Success)
            {
                FullLogDownloaded = true;
            }
            else
            {
                var mb_errorCode = (MB_ErrorCodes)downloadResult.Error;
                ErrorModalDialog.ShowErrorMessage(string.Format("Произошла ошибка. " +
                                                                "\nКод ошибки: " + MB_ErrorCodesExtensions.ToString(mb_errorCode)));
                return;
            }

            var path = JournalExportHelper.CreateTimestampedPath(asPdf ? ".pdf" : ".csv");
            var title = asPdf ? "Сохранение журнала в PDF" : "Сохранение журнала в CSV";
            var headers = new[] { "Порядковый номер", "Дата и время", "Сообщение", "Активный уровень доступа" };
            // The rows are built on the calling thread before the background step, so records that
            // arrive later are not part of this file. Null date or message text becomes an empty
            // cell.
            var rows = EventMessageElements.Select(e => new[]
            {
                e.RecordNumber.ToString(),
                e.DateTimestr ?? string.Empty,
                e.MsgTitle ?? string.Empty,
                e.KIWIAccessLevelID.ToString()
            }).ToList();

            var result = DownloadingModalDialog.ShowIndeterminateProgressDialog(
                "Подождите",
                title,
                checkCancel =>
                {
                    // Cancel is checked only before writing starts; once the write has begun it
                    // runs to the end.
                    if (checkCancel())
                        return -1;
                    if (asPdf)
                        JournalExportHelper.ExportPdf(path, "Журнал сообщений", headers, rows);
                    else
                        JournalExportHelper.ExportCsv(path, headers, rows);
                    return 0;
                });

            // A cancel returns silently. Any other non-zero result is shown, with a default text
            // when the dialog gave none.
            if (result.Error == ProgressWindowErrorCode.Canceled)
                return;
            if (result.Error != 0)
            {
                ErrorModalDialog.ShowErrorMessage(string.IsNullOrEmpty(result.ErrorStr)
                    ? "Не удалось сохранить журнал"
                    : result.ErrorStr);
                return;
            }

            JournalExportHelper.OpenJournalsDirectory();
        }
        catch (Exception ex)
        {
            model.Logger.Debug(ex.ToString());
            ErrorModalDialog.ShowErrorMessage($"Не удалось сохранить журнал: {ex.Message}");
        }
    }

    /// <summary>
    /// Resumes after the records already held and reads the rest in chunks of 253. Example:
    /// CountRecord 600 with 35 held leaves 565, so it makes 3 requests: 253 from 35, 253 from 288
    /// and 59 from 541.
    /// </summary>
    private ProgressWindowError DownloadEventLogs()
    {
        return DownloadingModalDialog.ShowProgressDialog
        ("Подождите",
        "Скачивание журнала событий из устройства",
        (updateProgress, checkCancel) =>
        {
            var mb_errorCode = model.MMHibiscus.GetEventLogInfo(TypeJournal.JournalMessage, out InfoJournal result);
            if (mb_errorCode != MB_ErrorCodes.NO_ERROR || result == null)
                return (int)mb_errorCode;

            const uint chunkSize = 253;

            uint alreadyDownloaded = (uint)EventMessageElements.Count;
            uint count = result.CountRecord - alreadyDownloaded;
            uint iterations = (count + chunkSize - 1) / chunkSize;
            // The RecordNumber of the last record held, or ulong.MaxValue when the list is empty,
            // goes with each chunk request.
            ulong lastRecord = EventMessageElements.Count > 0 ? (ulong)EventMessageElements.Last().RecordNumber : ulong.MaxValue;

            for (uint iteration = 0; iteration < iterations; iteration++)
            {
                if (checkCancel())
                    return (int)MB_ErrorCodes.USER_ABORTED_REQUEST;

                // Every chunk is full except the last, which takes the remainder, or a full chunk
                // when count divides evenly by 253.
                uint readRecords = iteration == iterations - 1 ? (count % chunkSize == 0 ? chunkSize : count % chunkSize) : chunkSize;
                uint startRecord = alreadyDownloaded + iteration * chunkSize;
                mb_errorCode = model.MMHibiscus.Func0x41.GetEventLog(TypeJournal.JournalMessage, startRecord, readRecords, lastRecord, out var events);
                if (mb_errorCode != MB_ErrorCodes.NO_ERROR)
                {
                    // A failed chunk keeps the records already added, so a later export resumes
                    // after them.
                    return (int)mb_errorCode;
                }

                Application.Current.Dispatcher.Invoke(() =>
                {
                    EventMessageElements.AddRange(events);
                });

                updateProgress((uint)(alreadyDownloaded + (iteration + 1) * readRecords), result.CountRecord);
            }
            return (int)mb_errorCode;
        });
    }
    /// <summary>
    /// Adds records that appeared on the device since the newest one held at index 0. Example: the
    /// held top is 100 and IdLastRecord is 104, so 4 records are requested. Does nothing while the
    /// list is empty.
    /// </summary>
    private void Model_MessageLogsChanged()
    {
        if (model.IsOffline)
            return;

        var mb_errorCode = model.MMHibiscus.GetEventLogInfo(TypeJournal.JournalMessage, out InfoJournal result);
        if (mb_errorCode == MB_ErrorCodes.NO_ERROR && result != null)
        {
            if (EventMessageElements.Count > 0 && EventMessageElements[0].RecordNumber != result.IdLastRecord)
            {
                mb_errorCode = model.MMHibiscus.GetUpdatedMessageLog(TypeJournal.JournalMessage, 0,
                    (uint)(result.IdLastRecord - EventMessageElements[0].RecordNumber),
                    EventMessageElements.First().RecordNumber,
                 out ObservableCollection<EventMessageElement> eventmessageList);
                if (mb_errorCode == MB_ErrorCodes.NO_ERROR && eventmessageList != null)
                {
                    try
                    {
                        var dispatcher = System.Windows.Application.Current.Dispatcher;
                        dispatcher.Invoke(new System.Action(() =>
                        {
                            // Inserting at 0 from the end of the batch backwards keeps the batch's
                            // own order at the top of the list.
                            for (int i = eventmessageList.Count - 1; i >= 0; i--)
                            {
                                EventMessageElements.Insert(0, eventmessageList[i]);
                            }
                        }));
                    }
                    catch (Exception ex)
                    {
                        model.Logger.Trace($"Ошибка: Вызов диспатчера в обновлении логов - " + ex.Message);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Fetches the next block of records after those already held, appends it, and reports success
    /// as true. EXTENDED_USER_ERROR is treated as the end of the journal: FullLogDownloaded is set
    /// and false returned. Other errors and exceptions are logged and also give false.
    /// </summary>
    public Task<bool> GetAnotherLogsAsync(uint recordsForDownload)
    {
        return Task.Run(() =>
        {
            try
            {
                model.Logger.Info("Скачивание журнала");
                int countRecordsAlreadyDownloaded = EventMessageElements.Count;
                // The RecordNumber of the newest held record, or ulong.MaxValue when the list is
                // empty, is passed along with the range request.
                ulong id0Record = EventMessageElements.Count > 0 ? (ulong)EventMessageElements.First().RecordNumber : ulong.MaxValue;

                var mb_errorCode = model.MMHibiscus.DownloadLogsInRange(
                                       TypeJournal.JournalMessage,
                                       (uint)countRecordsAlreadyDownloaded,
                                       recordsForDownload,
                                       id0Record,
                                       out ObservableCollection<EventMessageElement> eventMessageList);

                if (mb_errorCode == MB_ErrorCodes.NO_ERROR)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        EventMessageElements.AddRange(eventMessageList);
                    });
                    isFirstLogsDownloaded = true;
                    return true;
                }
                else if (mb_errorCode == MB_ErrorCodes.EXTENDED_USER_ERROR)
                {
                    FullLogDownloaded = true;
                    return false;
                }

                model.Logger.Error("Произошла ошибка при скачивании журнала - " + MB_ErrorCodesExtensions.ToString(mb_errorCode));
                return false;
            }
            catch (Exception ex)
            {
                model.Logger.Error("Произошла ошибка при скачивании журнала -" + ex.Message);
                return false;
            }
        });
    }


}

/// <summary>
/// One entry of the interface picker. Its logging flag raises a notification only when the value
/// changes.
/// </summary>
public class ComboRSPick : Notifier
{
    public string? Name { get; set; }
    private bool isActiveLog;
    public bool IsActiveLog
    {
        get => isActiveLog;
        set
        {
            if (isActiveLog != value)
            {
                isActiveLog = value;
                NotifyPropertyChanged(nameof(IsActiveLog));
            }
        }
    }
}
