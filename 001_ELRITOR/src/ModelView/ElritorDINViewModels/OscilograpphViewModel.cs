/*
 * Keeps the oscillograph signal choices in step with the loaded configuration and runs the
 * oscillograph operations on the connected device. The constructor subscribes to three model
 * events and then builds the signal list at once. Flags come from the OscSettings section into
 * SignalModelOscs after each config parse, and go back into the section before export. Device
 * calls go through model.MMElritorDINDevice, and failures are shown on the bottom line. State
 * polling comes from NeedUpdateOtherPages, and the new value is set on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Configuration.Sections;
using ELRITOR.Command;
using ELRITOR.Dialogs;
using ELRITOR.Model;
using ELRITOR.Model.BaseModels;
using ELRITOR.Model.ElritorDIN_Models;
using Helpers;
using ModbusLib;

namespace ELRITOR.ModelView.ElritorDINViewModels
{
    /// <summary>
    /// The oscillograph page: which signals are recorded and which start a record (the
    /// OscSettings section), and online the oscillograms stored in the device, its state, a
    /// manual start and the deletion of all records.
    /// </summary>
    public class OscilograpphViewModel : Notifier
    {
        public DeviceModel model => DeviceModel.GetInstans();
        /// <summary>
        /// Reads model.OscSettings on every access, so the OscSettings notification sent after a
        /// parse makes bindings pick up the section the model now holds.
        /// </summary>
        public OscSettings OscSettings => model.OscSettings;

        /// <summary>
        /// Signals of the configuration with their record and start flags
        /// </summary>
        public ObservableCollection<SignalModelOsc> SignalModelOscs { get; } = new ObservableCollection<SignalModelOsc>();

        /// <summary>
        /// Осциллограммы в устройстве
        /// </summary>
        public ObservableCollection<InfoOscFile> OscFiles { get; } = new ObservableCollection<InfoOscFile>();

        private StateOscillograph stateOsc = StateOscillograph.Ready;
        public StateOscillograph StateOsc
        {
            get => stateOsc;
            // There is no equality check: every assignment raises both notifications, and
            // StateOscText is raised too because it derives from this value.
            set
            {
                stateOsc = value;
                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(StateOscText));
            }
        }
        /// <summary>
        /// With no live connection the fixed "Нет связи" text is shown, whatever stateOsc holds.
        /// </summary>
        public string StateOscText => model.HasLiveConnection ? StateOsc.GetDescription() : "Нет связи";

        public ICommand RefreshOscListCommand { get; }
        public ICommand StartOscCommand { get; }
        public ICommand DeleteAllOscCommand { get; }

        public OscilograpphViewModel()
        {
            // All three commands share one gate, so they are disabled whenever the model has no
            // live connection.
            RefreshOscListCommand = new LambdaCommand(OnRefreshOscListCommandExecuted, CanDeviceCommandExecute);
            StartOscCommand = new LambdaCommand(OnStartOscCommandExecuted, CanDeviceCommandExecute);
            DeleteAllOscCommand = new LambdaCommand(OnDeleteAllOscCommandExecuted, CanDeviceCommandExecute);

            model.ParseConfigComplete += Model_ParseConfigComplete;
            model.PrepareToExportConfig += Model_PrepareToExportConfig;
            model.NeedUpdateOtherPages += Model_NeedUpdateOtherPages;
            // Runs once by hand so the list is filled at construction, before any parse event
            // arrives.
            Model_ParseConfigComplete();
        }

        private void Model_ParseConfigComplete()
        {
            // Clearing first leaves the preserve step with nothing to preserve, so after a parse
            // every flag comes from the newly loaded OscSettings section.
            SignalModelOscs.Clear();
            RefreshSignalModelOscsPreserveState();
            NotifyPropertyChanged(nameof(OscSettings));
        }

        /// <summary>
        /// Rebuilds the signal list from the current modules and flexible logic. A signal already
        /// listed keeps its flags; a new one takes them from the OscSettings section.
        /// </summary>
        public void RefreshSignalModelOscsPreserveState()
        {
            // Ids in the current list must be unique, since ToDictionary throws on a duplicate
            // key.
            var previous = SignalModelOscs.ToDictionary(s => s.Id, s => s);
            // A null list in the section becomes an empty set, so no signal gets that flag.
            var start = new HashSet<uint>(OscSettings.StartSignalIds ?? new List<uint>());
            var record = new HashSet<uint>(OscSettings.RecordSignalIds ?? new List<uint>());

            // Only signals that GetSignals still yields are added back, so signals removed from
            // the configuration drop out along with their flags.
            SignalModelOscs.Clear();
            foreach (var (id, name) in GetSignals())
            {
                // A signal already in the list keeps its object and its flags; only its name is
                // refreshed.
                if (previous.TryGetValue(id, out var signal))
                {
                    signal.Name = name;
                }
                else
                {
                    // For example, an id found in StartSignalIds but not in RecordSignalIds gets
                    // IsPuskOrgan true and IsCompoundInOsc false.
                    signal = new SignalModelOsc
                    {
                        Id = id,
                        Name = name,
                        IsCompoundInOsc = record.Contains(id),
                        IsPuskOrgan = start.Contains(id)
                    };
                }
                // Аналоговый сигнал пуск не запускает
                if (signal.TypeSignal == TypeSignal.Analog)
                    signal.IsPuskOrgan = false;
                SignalModelOscs.Add(signal);
            }
        }

        private IEnumerable<(uint, string)> GetSignals()
        {
            foreach (var d in model.DInpExt.DInputs)
                yield return (d.Id, $"{model.GetModuleNameBySignalId(d.Id)} @{d.Name}");
            foreach (var d in model.DOutExt.DOutputs)
                yield return (d.SelfId, $"{model.GetModuleNameBySignalId(d.SelfId)} @{d.Name}");
            foreach (var a in model.AInpExt.AInputs)
                yield return (a.Id, $"{model.GetModuleNameBySignalId(a.Id)} @{model.FormatAnalogChannelName(a)}");
            foreach (var a in model.AOutExt.AOutputs)
                yield return (a.SelfId, $"{model.GetModuleNameBySignalId(a.SelfId)} @{a.Name}");
            foreach (var t in model.TInpExt.TInputs)
                yield return (t.Id, $"База @{t.Name}");
            foreach (var f in model.FLByteCode.DiscreteOutputSignalProps)
                yield return (f.Id, f.NameCombo);
            foreach (var f in model.FLByteCode.AnalogOutputSignalProps)
                yield return (f.Id, f.NameCombo);
        }

        /// <summary>
        /// The chosen signals go into the OscSettings section before export.
        /// </summary>
        private void Model_PrepareToExportConfig(bool isNeedValidate)
        {
            // Only flagged signals are written, in list order. Ids that are no longer in the list
            // are dropped from the section.
            OscSettings.StartSignalIds = SignalModelOscs.Where(s => s.IsPuskOrgan).Select(s => s.Id).ToList();
            OscSettings.RecordSignalIds = SignalModelOscs.Where(s => s.IsCompoundInOsc).Select(s => s.Id).ToList();
        }

        private void Model_NeedUpdateOtherPages()
        {
            // The poll runs only while the oscillograph page is shown and a connection is live.
            if (model.CurrentPage != CurrentPage.Oscillograph || !model.HasLiveConnection) return;
            // If the device object is null, the lifted comparison is false and nothing happens.
            if (model.MMElritorDINDevice?.GetStateOsc(out var state) == MB_ErrorCodes.NO_ERROR)
            {
                // The state is read on the calling thread, and the assignment is marshalled
                // synchronously to the UI thread. It is skipped when there is no Application.
                Application.Current?.Dispatcher.Invoke(() => StateOsc = state);
            }
        }

        private bool CanDeviceCommandExecute(object p) => model.HasLiveConnection;

        /// <summary>
        /// Reads the number of oscillograms and their descriptions from the device.
        /// </summary>
        private void OnRefreshOscListCommandExecuted(object p)
        {
            // A count of 0 skips the info read and leaves res as NO_ERROR, so the displayed list
            // is cleared to empty.
            var res = model.MMElritorDINDevice.ReadCountOscInDevice(out ushort count);
            List<InfoOscFile> list = new List<InfoOscFile>();
            if (res == MB_ErrorCodes.NO_ERROR && count > 0)
                res = model.MMElritorDINDevice.ReadInfoOscillogram(count, out list);
            // On any error the message is shown and OscFiles keeps its previous contents.
            if (res != MB_ErrorCodes.NO_ERROR)
            {
                model.SendMessageToBottomLine(MB_ErrorCodesExtensions.ToString(res), true, ColorBottomLine.Error);
                return;
            }

            OscFiles.Clear();
            int number = 1;
            foreach (var osc in list)
            {
                // Numbers start at 1, in the order the device returned the records.
                osc.Number = number++;
                OscFiles.Add(osc);
            }
        }

        private void OnStartOscCommandExecuted(object p)
        {
            // At access level 0 authorization must succeed first; if it fails the command returns
            // silently.
            if (model.AccessLevel == 0 && !model.Authorizaion()) return;
            var res = model.MMElritorDINDevice.PuskOscill();
            if (res == MB_ErrorCodes.NO_ERROR)
                model.SendMessageToBottomLine("Пуск осциллографа выполнен", false, ColorBottomLine.Success);
            else
                model.SendMessageToBottomLine(MB_ErrorCodesExtensions.ToString(res), true, ColorBottomLine.Error);
        }

        private void OnDeleteAllOscCommandExecuted(object p)
        {
            // Confirmation is asked before authorization, so declining never prompts for access.
            if (!ErrorModalDialog.ShowYesNoMessage("Удалить все осциллограммы из устройства?", "Да", "Нет")) return;
            if (model.AccessLevel == 0 && !model.Authorizaion()) return;
            var res = model.MMElritorDINDevice.DeleteAllOscill();
            if (res == MB_ErrorCodes.NO_ERROR)
            {
                // The local list is cleared only after the device reports success.
                OscFiles.Clear();
                model.SendMessageToBottomLine("Осциллограммы удалены", false, ColorBottomLine.Success);
            }
            else
            {
                model.SendMessageToBottomLine(MB_ErrorCodesExtensions.ToString(res), true, ColorBottomLine.Error);
            }
        }
    }
}
