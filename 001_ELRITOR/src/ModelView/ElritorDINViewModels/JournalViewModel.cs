/*
 * Backs the device's journal page. It lists the traffic log files for each RS-485 port, and
 * switches logging on, off or clears it for one port or for all ports. It can also save a picked
 * log file under the user's Documents folder, and it holds the device event journal in
 * EventMessageElements for export to CSV or PDF. UpdateInfoLogs runs in the background: it first
 * reads which ports are logging, then loads either the first ten file records or a paged full
 * list. The event journal is reread only when the device's last-saved-event timestamp changes or a
 * reload is forced, and _eventLogReadLock keeps the refresh and export reads from overlapping.
 */
using ELRITOR.Command;
using ELRITOR.Dialogs;
using ELRITOR.Helpers;
using ELRITOR.Infrastructure.MemoryMaps.Func0x41.UserTypes;
using ELRITOR.Model;
using ELRITOR.Model.ElritorDIN_Models;
using ModbusLib;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace ELRITOR.ModelView.ElritorDINViewModels
{
    public class JournalViewModel : ELRITOR.Model.Notifier
    {
        /// <summary>
        /// Every access goes through DeviceModel.GetInstans(), so all commands and reads here act
        /// on one shared model, including its connection state and Modbus device.
        /// </summary>
        public ELRITOR.Model.ElritorDIN_Models.DeviceModel model => ELRITOR.Model.ElritorDIN_Models.DeviceModel.GetInstans();

        /// <summary>
        /// TimeLogs is sent with the ON command for the selected port, and TimeLogsAll with the ON
        /// command for all ports. Both start at 10.
        /// </summary>
        public ushort TimeLogs { get; set; } = 10;
        public ushort TimeLogsAll { get; set; } = 10;

        /// <summary>
        /// The device's last-saved-event timestamp from when EventMessageElements was last filled.
        /// RefreshEventLogIfNeededAsync compares against it to skip rereading an unchanged journal.
        /// It starts at 0.
        /// </summary>
        private uint _lastSavedEventTimestamp;
        /// <summary>
        /// Zero-based index into ListOfRSInterfaces. Device commands send it plus one, because 0
        /// there addresses all ports, while file paths and the active-state array use it as is.
        /// </summary>
        private byte selectedRs;
        private bool isActiveLog;
        /// <summary>
        /// Set while DownloadInfoLogFiles pages through records, so a second overlapping call
        /// returns at once instead of filling the list twice.
        /// </summary>
        private bool isLogsDownloading;

        /// <summary>
        /// True once every file record of the current port is in LogFileInfoList.
        /// </summary>
        private bool isAllLogDownloaded;
        private bool isDidoErrorIndexesExpanded;
        public ObservableCollection<LogFileInfo> LogFileInfoList { get; set; } = new ObservableCollection<LogFileInfo>();
        /// <summary>
        /// Both flags are set to true after each successful event journal read.
        /// </summary>
        public bool isFirstLogsDownloaded = false;
        public bool FullLogDownloaded = false; 
        /// <summary>
        /// Record count that LoadLog passes to GetAnotherLogsAsync.
        /// </summary>
        private const uint recordsForDownloadStart = 35;
        /// <summary>
        /// Single-slot lock around event journal reads. Export waits on it synchronously and
        /// refresh waits asynchronously, so the two never read the device file at the same time.
        /// </summary>
        private readonly SemaphoreSlim _eventLogReadLock = new SemaphoreSlim(1, 1);
        public ObservableCollection<EventLogRow> EventMessageElements { get; set; } = new ObservableCollection<EventLogRow>();
        public ObservableCollection<UnknownDiagnosticBit> UnknownDiagnosticBits { get; } = new ObservableCollection<UnknownDiagnosticBit>();
        /// <summary>
        /// Six fixed entries whose index matches SelectedRS and the position in the active-log
        /// array read by GetStateActiveLog.
        /// </summary>
        public ObservableCollection<ComboRSPick> ListOfRSInterfaces { get; set; } = new ObservableCollection<ComboRSPick>()
                                                                                    {
                                                                                        new ComboRSPick(){Name = "RS-485-1"},
                                                                                        new ComboRSPick(){Name = "RS-485-2"},
                                                                                        new ComboRSPick(){Name = "RS-485-3"},
                                                                                        new ComboRSPick(){Name = "RS-485-4"},
                                                                                        new ComboRSPick(){Name = "RS-485-5"},
                                                                                        new ComboRSPick(){Name = "RS-485-6"},
                                                                                     };

        #region Команды
        //Команда сброса счетчиков
        public ICommand ClearCountersCommand { get; }
        private bool CanClearCountersCommandExecute(object p) => model.HasLiveConnection;
        private void OnClearCountersCommandExecuted(object p)
        {
            // Goes on only at access level 3, or when model.Authorizaion() returns true; otherwise
            // nothing is sent to the device.
            if (model.AccessLevel != 3 && !model.Authorizaion() )
                return;
            // Any result other than NO_ERROR ends silently without a message.
            var res = model.MMElritorDINDevice.ClearCountersDiagnostic();
            if (res == MB_ErrorCodes.NO_ERROR)
            {
                ErrorModalDialog.ShowErrorMessage("Успешно!");
            }
        }

        public ICommand DownloadPickedLogCommand { get; }
        /// <summary>
        /// Also blocked while IsActiveLog is true, a flag that GetStateActiveLog sets from the
        /// device.
        /// </summary>
        private bool CanDownloadPickedLogCommandExecute(object p) => model.HasLiveConnection && !IsActiveLog;
        private void OnDownloadPickedLogCommandExecuted(object p)
        {
            if (p is LogFileInfo logFileInfo)
            {
                var res = DownloadPickedFileFile(logFileInfo, out byte[] file);

                // Negative codes show only the dialog's message text, if there is one. Success
                // writes the file, and any other code is reported by name.
                if ((int)res.Error < 0)
                {
                    if (!string.IsNullOrEmpty(res.ErrorStr))
                        ErrorModalDialog.ShowErrorMessage(res.ErrorStr);
                }
                else if (res.Error == ProgressWindowErrorCode.Success)
                {
                    try
                    {
                        string dir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                        // The port folder number is the second underscore-separated part of the
                        // file name. For example, "log_3_0001" is saved as
                        // Documents\PRIRONOR\ELRITOR\LogsUSPD\RS-485-3\log_3_0001. A name with no
                        // underscore throws, and the catch below reports it.
                        string path = Path.Combine(dir, "PRIRONOR", "ELRITOR", "LogsUSPD", $"RS-485-{logFileInfo.NameOfFile.Split('_')[1]}", $"{logFileInfo.NameOfFile}");
                        string pathDir = Path.Combine(dir, "PRIRONOR", "ELRITOR", "LogsUSPD", $"RS-485-{logFileInfo.NameOfFile.Split('_')[1]}");
                        if (!Directory.Exists(pathDir))
                            Directory.CreateDirectory(pathDir);
                        File.WriteAllBytes(path, file);
                        // Opens Explorer on the port folder once the bytes are written.
                        Process.Start("explorer.exe", $@"{pathDir}");
                    }
                    catch (Exception ex)
                    {
                        // Covers failures in creating the directory, writing the file and starting
                        // Explorer.
                        ErrorModalDialog.ShowErrorMessage($"Ошибка: {ex.Message}");
                    }
                }
                else
                {
                    var errorCode = res.Error;
                    ErrorModalDialog.ShowErrorMessage(string.Format($"Произошла ошибка. \nКод ошибки: {errorCode.ToString()}"));
                }

            }
        }
        //Команда очистки журнала диагностики на одном
        public ICommand ClearLogsOneCommand { get; }
        private bool CanClearLogsOneCommandExecute(object p) => model.HasLiveConnection;
        private void OnClearLogsOneCommandExecuted(object p)
        {
            // The zero-based index is shifted by one, because 0 in these device commands means
            // every port, as the All commands use it.
            var res = model.MMElritorDINDevice.SendCommandToClearLogs((byte)(selectedRs + 1));
            if (res == MB_ErrorCodes.NO_ERROR)
            {
                ErrorModalDialog.ShowErrorMessage("Успешно!");
                // Reloads the logging state and file list in the background so the page shows the
                // new state.
                UpdateInfoLogs();
            }
        }

        //Команда включения диагностики на одном
        public ICommand ONLogsOneCommand { get; }
        private bool CanONLogsOneCommandExecute(object p) => model.HasLiveConnection;
        private void OnONLogsOneCommandExecuted(object p)
        {
            // Only this port receives TimeLogs; the all-ports command sends TimeLogsAll.
            var res = model.MMElritorDINDevice.SendCommandToLogsON((byte)(selectedRs + 1), TimeLogs);
            if (res == MB_ErrorCodes.NO_ERROR)
            {
                ErrorModalDialog.ShowErrorMessage("Успешно!");
                UpdateInfoLogs();
            }
        }


        //Команда выключения диагностики на одном
        public ICommand OFFLogsOneCommand { get; }
        private bool CanOFFLogsOneCommandExecute(object p) => model.HasLiveConnection;
        private void OnOFFLogsOneCommandExecuted(object p)
        {
            var res = model.MMElritorDINDevice.SendCommandToLogsOFF((byte)(selectedRs + 1));
            if (res == MB_ErrorCodes.NO_ERROR)
            {
                ErrorModalDialog.ShowErrorMessage("Успешно!");
                UpdateInfoLogs();
            }
        }

        //Команда очистки журнала диагностики на всех
        public ICommand ClearLogsAllCommand { get; }
        private bool CanClearLogsAllCommandExecute(object p) => model.HasLiveConnection;
        private void OnClearLogsAllCommandExecuted(object p)
        {
            // Port number 0 clears the logs on every interface at once.
            var res = model.MMElritorDINDevice.SendCommandToClearLogs(0);
            if (res == MB_ErrorCodes.NO_ERROR)
            {
                ErrorModalDialog.ShowErrorMessage("Успешно!");
                UpdateInfoLogs();
            }
        }

        //Команда включения диагностики на всех
        public ICommand ONLogsAllCommand { get; }
        private bool CanONLogsAllCommandExecute(object p) => model.HasLiveConnection;
        private void OnONLogsAllCommandExecuted(object p)
        {
            // Port number 0 switches logging on for every interface, with TimeLogsAll as the
            // value.
            var res = model.MMElritorDINDevice.SendCommandToLogsON(0, TimeLogsAll);
            if (res == MB_ErrorCodes.NO_ERROR)
            {
                ErrorModalDialog.ShowErrorMessage("Успешно!");
                UpdateInfoLogs();
            }
        }

        //Команда выключения диагностики на всех
        public ICommand OFFLogsAllCommand { get; }
        private bool CanOFFLogsAllCommandExecute(object p) => model.HasLiveConnection;
        private void OnOFFLogsAllCommandExecuted(object p)
        {
            // Port number 0 switches logging off on every interface.
            var res = model.MMElritorDINDevice.SendCommandToLogsOFF(0);
            if (res == MB_ErrorCodes.NO_ERROR)
            {
                ErrorModalDialog.ShowErrorMessage("Успешно!");
                UpdateInfoLogs();
            }
        }


        #endregion

        #region Методы команд



        /// <summary>
        /// Runs the device read inside a modal progress dialog and returns the dialog's outcome.
        /// The bytes come back through file, which stays null if the read never filled it.
        /// </summary>
        private ProgressWindowError DownloadPickedFileFile(LogFileInfo logFileInfo, out byte[] file)
        {
            byte[] projectFile = null;
            var error = DownloadingModalDialog.ShowProgressDialog("Подождите", "Скачивание файла логов из устройства",
                (updateProgress, checkCancel) =>
                {
                    int index = LogFileInfoList.IndexOf(logFileInfo);
                    // List position is reversed to get the file number. With 5 entries, index 0
                    // reads 0004.log and index 4 reads 0000.log.
                    int numFile = LogFileInfoList.Count - 1 - index;
                    string str = numFile.ToString("D4");
                    // The path uses the zero-based port index, unlike the commands. For example,
                    // selectedRs 1 with file 3 reads /trafficLog/rs485_1/0003.log.
                    string path = $@"/trafficLog/rs485_{selectedRs}/{str}.log";
                    var res = model.MMElritorDINDevice.Func0x41.ReadFile(path, out projectFile, updateProgress, checkCancel);
                    // A user abort becomes -1; any other Modbus code passes through as its integer
                    // value.
                    if (res == MB_ErrorCodes.USER_ABORTED_REQUEST)
                        return -1;
                    return (int)res;
                });
            file = projectFile;
            return error;

        }
        #endregion

        public byte SelectedRS
        {
            get => selectedRs;
            set
            {
                // Setting the same port again does nothing. A new port clears the old port's
                // records, resets the downloaded flag and starts a reload.
                if (selectedRs != value)
                {
                    selectedRs = value;
                    NotifyPropertyChanged("SelectedRS");
                    LogFileInfoList.Clear();
                    IsAllLogDownloaded = false;
                    UpdateInfoLogs();
                }
            }
        }
        public bool IsActiveLog
        {
            get => isActiveLog;
            set
            {
                isActiveLog = value;
                NotifyPropertyChanged("IsActiveLog");
            }
        }

        public bool IsAllLogDownloaded
        {
            set
            {
                // Resetting to false also empties LogFileInfoList.
                if (isAllLogDownloaded != value)
                {
                    isAllLogDownloaded = value;
                    if (!value)
                    {
                        LogFileInfoList.Clear();
                    }
                }
            }
            get => isAllLogDownloaded;
        }

        /// <summary>
        /// Reads a port's file count, then fetches records in batches of up to ten and appends them
        /// on the UI thread, returning the last Modbus code. USER_ABORTED_REQUEST means an early
        /// stop: another download was running, the list was already complete, the port changed, or
        /// the port began logging. For example, 23 files are read as 0–9, 10–19, then 20–22.
        /// </summary>
        public MB_ErrorCodes DownloadInfoLogFiles(byte numInterface)
        {

            if (isLogsDownloading)
                return MB_ErrorCodes.USER_ABORTED_REQUEST;
            MB_ErrorCodes res = MB_ErrorCodes.NO_ERROR;
            // With no connection this returns NO_ERROR without touching the list.
            if (model.HasLiveConnection)
            {
                isLogsDownloading = true;
                try
                {
                    res = model.MMElritorDINDevice.ReadCountLogFileOnRS(numInterface, out var numOfAllFiles);
                    if (res == MB_ErrorCodes.NO_ERROR)
                    {
                        // A list whose count already equals the device count is kept as it is.
                        if (LogFileInfoList.Count == numOfAllFiles)
                        {
                            return MB_ErrorCodes.USER_ABORTED_REQUEST;
                        }


                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            LogFileInfoList.Clear();
                        }));

                        ushort num = 10;
                        for (ushort i = 0; i < numOfAllFiles;)
                        {
                            // Stops if another port was picked during the download, so records
                            // from two ports never mix in one list.
                            if (numInterface != selectedRs)
                            {
                                LogFileInfoList.Clear();
                                IsAllLogDownloaded = false;
                                return MB_ErrorCodes.USER_ABORTED_REQUEST;
                            }


                            
                            // A logging port is handled by UpdateActiveLogList instead, so paging
                            // stops here.
                            if (IsActiveLog)
                            {
                                return MB_ErrorCodes.USER_ABORTED_REQUEST;
                            }

                            // Each batch is 10 records, except the last, which takes the
                            // remainder.
                            num = (ushort)Math.Min(10, numOfAllFiles - i);
                            res = model.MMElritorDINDevice.ReadInfoAboutLogFilesOnRS(numInterface, i, num, out var logsFileInfo);

                            // A failed read ends the download with its error; the next
                            // UpdateInfoLogs finds the list short and reloads it.
                            if (res == MB_ErrorCodes.NO_ERROR)
                            {
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    LogFileInfoList.AddRange(logsFileInfo);
                                }));
                                i += num;
                            }
                            else
                                return res;
                        }
                        // Reached only after every batch succeeded.
                        IsAllLogDownloaded = true;
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged, not rethrown, and res keeps the last code it held.
                    model.Logger.Trace($"Произошла ошибка при скачивании информации о логах - {ex}");
                }
                finally
                {
                    // Cleared on every exit, including the early returns, so later downloads can
                    // start.
                    isLogsDownloading = false;
                }
            }
            return res;
        }

        /// <summary>
        /// For a logging port, replaces the list with only the first records, up to ten, starting
        /// at record 0. A failed count or info read leaves the list untouched.
        /// </summary>
        public void UpdateActiveLogList(byte numInterface)
        {
            if (model.MMElritorDINDevice.ReadCountLogFileOnRS(numInterface, out var numOfAllFiles) == MB_ErrorCodes.NO_ERROR)
            {
                ushort num = Math.Min((ushort)10, numOfAllFiles);
                if (model.MMElritorDINDevice.ReadInfoAboutLogFilesOnRS(numInterface, 0, num, out var logsFileInfo) == MB_ErrorCodes.NO_ERROR)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        LogFileInfoList.Clear();
                        LogFileInfoList.AddRange(logsFileInfo);
                    }));
                }
            }
        }
        /// <summary>
        /// Reads which ports are logging and, on the UI thread, sets IsActiveLog for the selected
        /// port and each combo entry's flag, indexing the device array by the zero-based port
        /// index. Exceptions inside that update are ignored, so flags not yet reached keep their
        /// old values.
        /// </summary>
        public void GetStateActiveLog()
        {
            if (model.HasLiveConnection)
            {
                if (model.MMElritorDINDevice.GetStateActiveLogRS(out bool[] isActive) == MB_ErrorCodes.NO_ERROR)
                {
                    try
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            IsActiveLog = isActive[selectedRs];
                            for (int i = 0; i < ListOfRSInterfaces.Count; i++)
                            {
                                ListOfRSInterfaces[i].IsActiveLog = isActive[i];
                            }
                        }));
                    }
                    catch (Exception) { }

                }

            }
        }

        /// <summary>
        /// Builds the commands, subscribes to the shared model's events, fills the unknown
        /// diagnostic bits and starts the first background load.
        /// </summary>
        public JournalViewModel()
        {
            //Перемещение в проводник
            OpenFileDirectoryLogsCommand = new LambdaCommand(OnOpenFileDirectoryLogsCommandExecuted);

            ClearCountersCommand = new LambdaCommand(OnClearCountersCommandExecuted, CanClearCountersCommandExecute);

            DownloadPickedLogCommand = new LambdaCommand(OnDownloadPickedLogCommandExecuted, CanDownloadPickedLogCommandExecute);
            //Команда очистки журнала диагностики на одном
            ClearLogsOneCommand = new LambdaCommand(OnClearLogsOneCommandExecuted, CanClearLogsOneCommandExecute);
            //Команда включения диагностики на одном
            ONLogsOneCommand = new LambdaCommand(OnONLogsOneCommandExecuted, CanONLogsOneCommandExecute);
            //Команда выключения диагностики на одном
            OFFLogsOneCommand = new LambdaCommand(OnOFFLogsOneCommandExecuted, CanOFFLogsOneCommandExecute);
            //Команда очистки журнала диагностики на всех
            ClearLogsAllCommand = new LambdaCommand(OnClearLogsAllCommandExecuted, CanClearLogsAllCommandExecute);
            //Команда включения диагностики на всех
            ONLogsAllCommand = new LambdaCommand(OnONLogsAllCommandExecuted, CanONLogsAllCommandExecute);
            //Команда выключения диагностики на всех
            OFFLogsAllCommand = new LambdaCommand(OnOFFLogsAllCommandExecuted, CanOFFLogsAllCommandExecute);

            // Both exports reuse the clear-counters CanExecute, so they are enabled only with a
            // live connection.
            DownloadLogsCsvCommand = new LambdaCommand(OnDownloadLogsCsvCommandExecuted, CanClearCountersCommandExecute);
            DownloadLogsPdfCommand = new LambdaCommand(OnDownloadLogsPdfCommandExecuted, CanClearCountersCommandExecute);

            // The page-update event refreshes both the diagnostic bits and the event journal.
            // Property changes refresh only the bits.
            model.NeedUpdateOtherPages += OnNeedUpdateOtherPages;
            model.PropertyChanged += OnModelPropertyChanged;
            RefreshUnknownDiagnosticBits();
            // The port shown first gets its log list and state on opening; later the port choice
            // reloads them.
            UpdateInfoLogs();
        }

        private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // An empty property name means every property changed, so it is handled like an
            // IsDebug change.
            if (string.IsNullOrEmpty(e.PropertyName)
                || e.PropertyName == nameof(ELRITOR.Model.ElritorDIN_Models.DeviceModel.IsDebug))
            {
                RefreshUnknownDiagnosticBits();
            }
        }

        private void OnNeedUpdateOtherPages()
        {
            RefreshUnknownDiagnosticBits();
            // The journal refresh is not awaited; it catches and logs its own exceptions.
            _ = RefreshEventLogIfNeededAsync();
        }

        /// <summary>
        /// Rebuilds the list of set diagnostic flag bits that have no known description and are not
        /// reserved. If called off the UI thread, it re-invokes itself through the dispatcher. For
        /// example, RawFlags 0x5, where bit 0 is described and bit 2 is not, gives one entry with
        /// Code 2.
        /// </summary>
        private void RefreshUnknownDiagnosticBits()
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.Invoke(new Action(RefreshUnknownDiagnosticBits));
                return;
            }

            var bits = new System.Collections.Generic.List<UnknownDiagnosticBit>();
            // Outside debug mode, bits stays empty, so the shown list is cleared.
            if (model.IsDebug)
            {
                uint diagFlags = model.DeviceDiagnostic.RawFlags;
                for (int b = 0; b < 32; b++)
                {
                    if ((diagFlags & (1u << b)) == 0) continue;
                    if (EventLogParser.HasKnownDiagnosticDescription((byte)b)) continue;
                    if (EventLogParser.IsReservedDiagnosticBit((byte)b)) continue;

                    bits.Add(new UnknownDiagnosticBit
                    {
                        Code = b,
                        Name = EventLogParser.FormatDiagnosticBitName((byte)b),
                        IsSet = true
                    });
                }
            }

            // Collapses the error-index section when there are no indexes to show.
            if (!model.DeviceDiagnostic.HasDidoErrorIndexes)
            {
                IsDidoErrorIndexesExpanded = false;
            }

            // Same codes in the same order leaves the collection alone, so it raises no collection
            // events.
            if (UnknownDiagnosticBits.Count == bits.Count &&
                UnknownDiagnosticBits.Select(b => b.Code).SequenceEqual(bits.Select(b => b.Code)))
            {
                return;
            }

            UnknownDiagnosticBits.Clear();
            foreach (var bit in bits)
            {
                UnknownDiagnosticBits.Add(bit);
            }
        }
        public bool IsDidoErrorIndexesExpanded
        {
            get => isDidoErrorIndexesExpanded;
            set
            {
                if (isDidoErrorIndexesExpanded == value)
                    return;
                isDidoErrorIndexesExpanded = value;
                NotifyPropertyChanged(nameof(IsDidoErrorIndexesExpanded));
            }
        }
        /// <summary>
        /// Runs on a thread-pool task. The logging state is read first because it decides the path:
        /// a logging port gets its first ten records, and an idle port gets a full paged download.
        /// </summary>
        public void UpdateInfoLogs()
        {
            Task.Run(() =>
            {
                GetStateActiveLog();

                if (isActiveLog)
                {
                    UpdateActiveLogList(selectedRs);
                }
                else
                {
                    DownloadInfoLogFiles(selectedRs);
                }
            });
        }
        /// <summary>
        /// Forces a full journal reread when connected; the returned task is not awaited.
        /// </summary>
        public void LoadLog()
        {
            if (!model.HasLiveConnection)
                return;

            GetAnotherLogsAsync(recordsForDownloadStart);
        }
        #region Открытие папки с логами
        /// <summary>Открыть директорию с логами</summary>
        public ICommand OpenFileDirectoryLogsCommand { get; set; }
        /// <summary>Открыть директорию с логами</summary>
        private void OnOpenFileDirectoryLogsCommandExecuted(object p)
        {
            // The directory comes from a freshly created SettingsAppModel.
            var settings = new SettingsAppModel();
            if (Directory.Exists(settings.PathDirectory))
                Process.Start("explorer.exe", settings.PathDirectory);
            else
                ErrorModalDialog.ShowErrorMessage("Директория не найдена");
        }
        #endregion

        public ICommand DownloadLogsCsvCommand { get; set; }
        public ICommand DownloadLogsPdfCommand { get; set; }

        private void OnDownloadLogsCsvCommandExecuted(object p)
        {
            ExportEventLog(asPdf: false);
        }

        private void OnDownloadLogsPdfCommandExecuted(object p)
        {
            ExportEventLog(asPdf: true);
        }

        /// <summary>
        /// Writes the journal to a new timestamped file under a cancelable progress dialog, then
        /// opens the journals folder. Each row becomes six text columns in header order, with null
        /// fields written as empty strings. A cancel returns quietly; other failures show the
        /// dialog's message or a default one.
        /// </summary>
        private void ExportEventLog(bool asPdf)
        {
            string path = JournalExportHelper.CreateTimestampedPath(asPdf ? ".pdf" : ".csv");
            string progressTitle = asPdf ? "Сохранение журнала в PDF" : "Сохранение журнала в CSV";

            var error = DownloadingModalDialog.ShowIndeterminateProgressDialog("Подождите", progressTitle, checkCancel =>
            {
                // -1 tells the dialog the work was cancelled; cancellation is checked before and
                // after the device read.
                if (checkCancel.Invoke())
                    return -1;

                var rows = LoadEventLogForExport(checkCancel);

                if (checkCancel.Invoke())
                    return -1;

                string[] headers = { "Порядковый номер", "Дата и время", "Тип события", "Сообщение", "Источник времени", "Активный уровень доступа" };
                var records = rows.Select(e => new[]
                {
                    e.RecordNumber.ToString(),
                    e.DateTimestr ?? string.Empty,
                    e.EventTypeDescription ?? string.Empty,
                    e.Message ?? string.Empty,
                    e.TimeSourceDescription ?? string.Empty,
                    e.AccessLevel.ToString()
                }).ToList();

                if (asPdf)
                    JournalExportHelper.ExportPdf(path, "Журнал событий", headers, records);
                else
                    JournalExportHelper.ExportCsv(path, headers, records);

                return 0;
            });

            if (error.Error == ProgressWindowErrorCode.Canceled)
                return;

            if (error.Error != ProgressWindowErrorCode.Success)
            {
                ErrorModalDialog.ShowErrorMessage(string.IsNullOrEmpty(error.ErrorStr)
                    ? "Не удалось сохранить журнал"
                    : error.ErrorStr);
                return;
            }

            JournalExportHelper.OpenJournalsDirectory();
        }

        /// <summary>
        /// Returns the rows to export. With no connection, on cancel, or when the timestamp or file
        /// read fails, it returns a copy of the rows already shown. Otherwise it rereads the whole
        /// file regardless of timestamp, replaces the shown rows and stores the timestamp. Copies
        /// and replacements go through the UI dispatcher.
        /// </summary>
        private List<EventLogRow> LoadEventLogForExport(Func<bool> checkCancel)
        {
            if (!model.HasLiveConnection)
            {
                return Application.Current.Dispatcher.Invoke(() => EventMessageElements.ToList());
            }

            // Blocks this worker until no refresh holds the lock, so device reads never
            // interleave.
            _eventLogReadLock.Wait();
            try
            {
                if (checkCancel.Invoke())
                {
                    return Application.Current.Dispatcher.Invoke(() => EventMessageElements.ToList());
                }

                // The timestamp is read before the file, so the stored value is never newer than
                // the parsed data; an event saved in between makes the next refresh read again.
                var ts = model.MMElritorDINDevice.GetLastSavedEventTimestamp(out uint eventTimestamp);
                if (ts != MB_ErrorCodes.NO_ERROR)
                {
                    return Application.Current.Dispatcher.Invoke(() => EventMessageElements.ToList());
                }

                var err = model.MMElritorDINDevice.Func0x41.ReadFile("/s/el", out byte[] fileData, (done, total) => { }, checkCancel);
                if (err != MB_ErrorCodes.NO_ERROR || fileData == null || fileData.Length == 0)
                {
                    return Application.Current.Dispatcher.Invoke(() => EventMessageElements.ToList());
                }

                var parsedEvents = EventLogParser.Parse(fileData);
                Application.Current.Dispatcher.Invoke(() =>
                {
                    EventMessageElements.Clear();
                    EventMessageElements.AddRange(parsedEvents);
                });
                // Lets the next refresh skip the reread if nothing new has been saved.
                _lastSavedEventTimestamp = eventTimestamp;

                FullLogDownloaded = true;
                isFirstLogsDownloaded = true;

                return parsedEvents;
            }
            finally
            {
                _eventLogReadLock.Release();
            }
        }

        /// <summary>
        /// Rereads the journal only when the device's last-saved timestamp differs from the stored
        /// one, or always when forceReload is set. Device reads run on a pool thread, parsing runs
        /// after them, and the collection swap runs on the UI thread. Any failure keeps the shown
        /// rows and the stored timestamp unchanged, and exceptions are logged.
        /// </summary>
        private async Task RefreshEventLogIfNeededAsync(bool forceReload = false)
        {
            if (!model.HasLiveConnection)
                return;

            // ConfigureAwait(false) keeps the rest off the UI thread; only the collection swap
            // goes back through the dispatcher.
            await _eventLogReadLock.WaitAsync().ConfigureAwait(false);
            try
            {
                var downloadResult = await Task.Run(() =>
                {
                    var ts = model.MMElritorDINDevice.GetLastSavedEventTimestamp(out uint eventTimestamp);

                    if (ts != MB_ErrorCodes.NO_ERROR)
                    {
                        return (isDownloaded: false, timestamp: 0u, data: (byte[])null);
                    }

                    // For example, a stored value of 1200 and a device value of 1200 skips the
                    // read, while a device value of 1260 reads the file.
                    if (!forceReload && _lastSavedEventTimestamp == eventTimestamp)
                    {
                        return (isDownloaded: false, timestamp: eventTimestamp, data: (byte[])null);
                    }

                    // The background refresh reports no progress and cannot be cancelled.
                    var err = model.MMElritorDINDevice.Func0x41.ReadFile("/s/el", out byte[] fileData, (done, total) => { }, () => false);
                    if (err != MB_ErrorCodes.NO_ERROR || fileData == null || fileData.Length == 0)
                    {
                        return (isDownloaded: false, timestamp: eventTimestamp, data: (byte[])null);
                    }

                    return (isDownloaded: true, timestamp: eventTimestamp, data: fileData);
                }).ConfigureAwait(false);

                if (!downloadResult.isDownloaded || downloadResult.data == null)
                    return;

                var parsedEvents = EventLogParser.Parse(downloadResult.data);

                // Without an application dispatcher the rows are not replaced, but the timestamp
                // and flags still update.
                var dispatcher = Application.Current?.Dispatcher;
                if (dispatcher != null)
                {
                    await dispatcher.InvokeAsync(() =>
                    {
                        EventMessageElements.Clear();
                        EventMessageElements.AddRange(parsedEvents);
                    });
                }

                _lastSavedEventTimestamp = downloadResult.timestamp;
                FullLogDownloaded = true;
                isFirstLogsDownloaded = true;
            }
            catch (Exception ex)
            {
                model.Logger.Trace("Ошибка обновления журнала событий: " + ex.Message);
            }
            finally
            {
                _eventLogReadLock.Release();
            }
        }

        /// <summary>
        /// Runs a forced journal reload on a pool thread; the task completes with false once the
        /// reload ends.
        /// </summary>
        public Task<bool> GetAnotherLogsAsync(uint recordsForDownload)
        {
            return Task.Run(async () =>
            {
                await RefreshEventLogIfNeededAsync(forceReload: true).ConfigureAwait(false);
                return false;
            });
        }
    }

    /// <summary>
    /// One unknown diagnostic flag: its bit position from 0 to 31, a formatted name, and IsSet,
    /// which is always true for entries built in this file.
    /// </summary>
    public class UnknownDiagnosticBit
    {
        public int Code { get; set; }
        public string Name { get; set; }
        public bool IsSet { get; set; }
    }

    /// <summary>
    /// One entry in the port combo. GetStateActiveLog sets its IsActiveLog from the device array,
    /// and a notification is raised only on a real change.
    /// </summary>
    public class ComboRSPick : ELRITOR.Model.Notifier
    {
        public string Name { get; set; }

        private bool isActiveLog;
        public bool IsActiveLog
        {
            get => isActiveLog;
            set
            {
                if (isActiveLog != value)
                {
                    isActiveLog = value;
                    NotifyPropertyChanged("IsActiveLog");
                }
            }
        }
    }
}
