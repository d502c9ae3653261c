/*
 * Shows the device's message journal as a list that grows by pages and at its head, with commands
 * to export it, open a local folder and clear diagnostic counters. The constructor creates the
 * commands and calls LoadLog. When the device is online, LoadLog fetches a first page of 35
 * records on a worker thread. Only after that request finishes does the view model subscribe to
 * MessageLogsChanged. GetAnotherLogsAsync pages forward from the current count, and the change
 * handler prepends newer records. Both change EventMessageElements only through the application
 * dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using ELRITOR.Command;
using ELRITOR.Dialogs;
using ELRITOR.Helpers;
using ELRITOR.Model;
using ELRITOR.Model.AdditionalModels;
using ELRITOR.Infrastructure.MemoryMaps.Func0x41;
using ModbusLib;
using ELRITOR.Infrastructure.MemoryMaps.Func0x41.UserTypes;

namespace ELRITOR.ModelView.AdditionalModelViews
{
    public class JournalViewModel : Notifier
    {
        /// <summary>
        /// Set to true only when a page request returns result code 200. Nothing in this class sets
        /// it back to false.
        /// </summary>
        public bool FullLogDownloaded;

        /// <summary>
        /// Page size for the first load and for refilling an empty list.
        /// </summary>
        private const uint recordsForDownloadStart = 35;

        public DeviceModel model => DeviceModel.GetInstans();

        public ICommand ClearCountersCommand { get; }

        private bool CanClearCountersCommandExecute(object p) { return !model.IsOffline; }

        private void OnClearCountersCommandExecuted(object p)
        {
            // Administrators go straight through. Because of the short-circuit, Authorizaion() is
            // called only for other users, and a failed call returns without any message.
            if (model.AccessLevel != AccessLevels.Administrator && !model.Authorizaion()) return;

            var answer = model.MMExtensionModule.ClearCountersDiagnostic();
            // Only NO_ERROR shows a message. Any other result code ends the command with no
            // feedback here.
            if (answer == MB_ErrorCodes.NO_ERROR)
                ErrorModalDialog.ShowErrorMessage("Успешно!");
        }

        public ICommand DownloadLogsFromDeviceCommand { get; set; }

        private bool CanDownloadLogsFromDeviceCommandExecute(object p) { return !model.IsOffline; }

        private void OnDownloadLogsFromDeviceCommandExecuted(object p)
        {
            var sfd = new Microsoft.Win32.SaveFileDialog
                { Filter = "TXT (*.txt*)|*.txt*" };
            if (sfd.ShowDialog().GetValueOrDefault())
            {
                var txtName = sfd.FileName;
                // The check lowercases the name first, so "LOG.TXT" is kept as it is while "log"
                // becomes "log.txt".
                if (!txtName.ToLower().EndsWith(".txt"))
                    txtName += ".txt";

                // The export holds a header line, then one line per record already held in
                // EventMessageElements, in the collection's current order. Device records that
                // were never loaded are not written.
                List<string> lines = new() {"ID записи - Дата и время - Уровень доступа - Текст сообщения"};
                foreach (EventMessageElement a in EventMessageElements)
                {
                    string all = $"{a.RecordNumber} - {a.DateTimestr} - {a.KIWIAccessLevelID} - {a.MsgTitle}";
                    lines.Add(all);
                }

                // WriteAllLines replaces any existing file with the same name.
                File.WriteAllLines(txtName, lines);
            }
        }

        public ICommand OpenFileDirectoryLogsCommand { get; set; }

        private void OnOpenFileDirectoryLogsCommandExecuted(object p)
        {
            // Personal resolves to the user's Documents folder, and the path adds two fixed
            // subfolders beneath it. Nothing here creates them, so a missing folder only produces
            // the error dialog.
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "PRIRONOR", "ELRITOR");
            if (Directory.Exists(path))
                Process.Start("explorer.exe", path);
            else
                ErrorModalDialog.ShowErrorMessage("Директория не найдена");
        }

        public JournalViewModel()
        {
            DownloadLogsFromDeviceCommand = new LambdaCommand(OnDownloadLogsFromDeviceCommandExecuted,
                CanDownloadLogsFromDeviceCommandExecute);
            // No can-execute predicate is passed, so this command does not depend on the device
            // being online.
            OpenFileDirectoryLogsCommand = new LambdaCommand(OnOpenFileDirectoryLogsCommandExecuted, null);
            ClearCountersCommand = new LambdaCommand(OnClearCountersCommandExecuted, CanClearCountersCommandExecute);
            // If the device is offline at construction, LoadLog does nothing. The list then stays
            // empty and MessageLogsChanged is never subscribed by this instance.
            LoadLog();
            model.ParseConfigComplete += Model_ParseConfigComplete;
        }

        /// <summary>
        /// A null property name refreshes every binding on this view model after a new
        /// configuration is parsed.
        /// </summary>
        private void Model_ParseConfigComplete() { NotifyPropertyChanged(null); }


        public void LoadLog()
        {
            if (!model.IsOffline)
            {
                // The flag stays raised while the first page downloads. The continuation lowers it
                // whether the download succeeded, failed or threw, because ContinueWith without
                // options runs on any outcome.
                model.IsShouldStopForTime = true;
                // FromCurrentSynchronizationContext runs the continuation on the calling UI
                // thread, so the flag reset and the subscription happen there.
                GetAnotherLogsAsync(recordsForDownloadStart).ContinueWith(_ =>
                {
                    model.IsShouldStopForTime = false;
                    model.MessageLogsChanged += Model_MessageLogsChanged;
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        /// <summary>
        /// Prepends records newer than the current head. Example: head 120, device last id 125
        /// gives a request for 5 records, inserted in reverse so the newest lands at index 0. An
        /// empty list is filled with the first page instead, before the next poll.
        /// </summary>
        private void Model_MessageLogsChanged()
        {
            if (EventMessageElements.Count == 0)
            {
                GetAnotherLogsAsync(recordsForDownloadStart).Wait();
                return;
            }
            // Prepending goes ahead only when the info read succeeds, returns a non-null object,
            // and the head record id differs from the device's last id. Equal ids mean there is
            // nothing new.
            if (model.MMExtensionModule.GetEventLogInfo(TypeJournal.JournalMessage, out InfoJournal logInfo) ==
                MB_ErrorCodes.NO_ERROR && logInfo != null && EventMessageElements.Count > 0 &&
                EventMessageElements[0].RecordNumber != logInfo.IdLastRecord)
            {
                if (model.MMExtensionModule.GetUpdatedMessageLog(TypeJournal.JournalMessage, 0,
                        (uint)(logInfo.IdLastRecord - EventMessageElements[0].RecordNumber), ulong.MaxValue, out ObservableCollection<EventMessageElement> eventmessageList) == MB_ErrorCodes.NO_ERROR &&
                    eventmessageList != null)
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        for (int i = eventmessageList.Count - 1; i >= 0; i--)
                            EventMessageElements.Insert(0, eventmessageList[i]);
                    });
            }
        }

        public ObservableCollection<EventMessageElement> EventMessageElements { get; set; } = new();

        public bool IsLogDownloaded { get; set; }

        /// <summary>
        /// Runs DownloadAllLogs inside a modal progress dialog and hands it the dialog's progress
        /// and cancel callbacks. A user abort returns -1, and any other code returns its integer
        /// value. The out list is whatever the download produced, or null if the callback never
        /// ran.
        /// </summary>
        private ProgressWindowError DownloadEventLogs(out ObservableCollection<EventMessageElement> eventMessageElements)
        {
            ObservableCollection<EventMessageElement> eventElements = null;
            var result = DownloadingModalDialog.ShowProgressDialog("Подождите", "Скачивание журнала событий из устройства",
                (updateProgress, checkCancel) =>
                {
                    var res = model.MMExtensionModule.DownloadAllLogs(
                        TypeJournal.JournalMessage, updateProgress, checkCancel, out eventElements);
                    if (res == MB_ErrorCodes.USER_ABORTED_REQUEST)
                        return -1;
                    return (int) res;
                });

            eventMessageElements = eventElements;
            return result;
        }

        /// <summary>
        /// The current count is the start offset, so each call requests the page after what is
        /// already loaded. For example, with 35 records held and a page size of 35, the request
        /// starts at offset 35. Success appends the records on the UI thread and returns true.
        /// Result code 200 marks the log as fully downloaded and returns false without logging. Any
        /// other code is logged as an error and returns false.
        /// </summary>
        public Task<bool> GetAnotherLogsAsync(uint recordsForDownload) =>
            Task.Run(() =>
            {
                int countElements = EventMessageElements.Count;
                var answer = model.MMExtensionModule.DownloadLogsInRange(
                    TypeJournal.JournalMessage, (uint) countElements, recordsForDownload, out var eventMessageList);
                if (answer == MB_ErrorCodes.NO_ERROR)
                {
                    Application.Current.Dispatcher.Invoke(() => EventMessageElements.AddRange(eventMessageList));
                    return true;
                }

                if ((int) answer == 200)
                {
                    FullLogDownloaded = true;
                    return false;
                }

                model.Logger.Error("Произошла ошибка при скачивании журнала - " + MB_ErrorCodesExtensions.ToString(answer));
                return false;
            });
    }
}
