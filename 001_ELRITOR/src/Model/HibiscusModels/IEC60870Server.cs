/*
 * Builds and holds the list of memory-map rows for one device node of an IEC 60870 server tree,
 * and keeps the node's three tri-level checkboxes in step with those rows. The constructor chooses
 * a fill routine by the device name. Each routine pairs a device signal with its entries on the
 * first and, when exactly two servers exist, the second IEC 101 server, looked up by signal
 * identifier. The constructor then subscribes to each row's CheckedChanged. Parent setters push a
 * value down to every row behind the _updatingFromParent flag, so row callbacks stay quiet until
 * one batched notification is raised.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Configuration.Sections;
using DeviceConfiguration.Sections;

namespace ELRITOR.Model.HibiscusModels
{
    /// <summary>
    /// Notifier supplies NotifyPropertyChanged, which every setter here calls after updating its
    /// state.
    /// </summary>
    public class IEC60870Server: Notifier
    {
        /// <summary>
        /// Raw device name passed to the constructor; it selects the fill routine and is returned
        /// by GetNameDevice and DeviceKey.
        /// </summary>
        public string name;
        /// <summary>
        /// Evaluated on every access, so each use of model, Iec101Svr or Iec104Svr reads through
        /// whatever GetInstans currently returns.
        /// </summary>
        public DeviceModel model => DeviceModel.GetInstans();
        public Iec101Svr Iec101Svr => model.Iec101Svr;
        public Iec104Svr Iec104Svr => model.Iec104Svr;
        /// <summary>
        /// While true, UpdateIsCheckedParent returns at once, so the per-row callbacks fired during
        /// a bulk set do not each raise three notifications.
        /// </summary>
        private bool _updatingFromParent;

        public bool IsChecked_Device
        {
            // True only when both server columns are fully checked across all rows.
            get => IsCheckedServ_1_Device && IsCheckedServ_2_Device;
            set
            {
                // Each inner setter sets and clears the flag itself, so after the first assignment
                // the flag is already false until the second setter raises it again.
                _updatingFromParent = true; // ВКЛЮЧАЕМ ФЛАГ
                try
                {
                    IsCheckedServ_1_Device = value;
                    IsCheckedServ_2_Device = value;
                }
                finally
                {
                    _updatingFromParent = false; // ВЫКЛЮЧАЕМ ФЛАГ
                }
                NotifyPropertyChanged(nameof(IsChecked_Device));
            }
        }
        public bool IsCheckedServ_1_Device
        {
            // All returns true for an empty collection, so a device with no rows reports this
            // column, and IsChecked_Device, as checked.
            get => memoryMap60870Inputs.All(r => r.IsCheckedServ_1) ? true : false;
            set
            {
                // The flag must go up before the loop, because each row assignment may raise
                // CheckedChanged back into UpdateIsCheckedParent.
                _updatingFromParent = true; // ВКЛЮЧАЕМ ФЛАГ
                try
                {
                    foreach (var item in MemoryMap60870Inputs)
                    {
                        item.IsCheckedServ_1 = value;
                    }
                }
                finally
                {
                    // Resetting in finally keeps the callbacks working even if a row setter throws
                    // partway through the loop.
                    _updatingFromParent = false; // ВЫКЛЮЧАЕМ ФЛАГ
                }

                // ТЕПЕРЬ НОТИФИКАЦИЯ ОБЩЕГО CHECKBOX'А
                NotifyPropertyChanged(nameof(IsChecked_Device));
                // Both column properties are raised because views bound to either one, and to the
                // combined box, must re-read after a bulk change.
                NotifyPropertyChanged(nameof(IsCheckedServ_1_Device));
                NotifyPropertyChanged(nameof(IsCheckedServ_2_Device));
            }
        }

        public bool IsCheckedServ_2_Device
        {
            // Same rule as the first column, applied to the second server's check state.
            get => memoryMap60870Inputs.All(r => r.IsCheckedServ_2) ? true : false;
            set
            {
                _updatingFromParent = true; // ВКЛЮЧАЕМ ФЛАГ
                try
                {
                    foreach (var item in MemoryMap60870Inputs)
                    {
                        item.IsCheckedServ_2 = value;
                    }
                }
                finally
                {
                    _updatingFromParent = false; // ВЫКЛЮЧАЕМ ФЛАГ
                }

                // ТЕПЕРЬ НОТИФИКАЦИЯ ОБЩЕГО CHECKBOX'А
                NotifyPropertyChanged(nameof(IsChecked_Device));
                NotifyPropertyChanged(nameof(IsCheckedServ_1_Device));
                NotifyPropertyChanged(nameof(IsCheckedServ_2_Device));
            }
        }
        private bool isNotExpanded = false;
        /// <summary>
        /// Plain UI state for the tree node; no other member here reads it.
        /// </summary>
        public bool IsNotExpanded
        {
            get => isNotExpanded;
            set
            {
                isNotExpanded = value;
                NotifyPropertyChanged(nameof(IsNotExpanded));
            }
        }
        private ObservableCollection<MemoryMaps60870Input> memoryMap60870Inputs = new ObservableCollection<MemoryMaps60870Input>();
        /// <summary>
        /// Replacing the collection does not move the CheckedChanged handlers, because
        /// SubscribeChangeChilds only covers rows present when it runs.
        /// </summary>
        public ObservableCollection<MemoryMaps60870Input> MemoryMap60870Inputs
        {
            get => memoryMap60870Inputs;
            set
            {
                memoryMap60870Inputs = value;
                NotifyPropertyChanged(nameof(MemoryMap60870Inputs));
            }
        }
        /// <summary>
        /// Appends rows in a fixed order: discrete inputs, discrete outputs, analog inputs, analog
        /// outputs. Discrete signals are matched in TSGroup, analog signals in TIGroup.
        /// </summary>
        public void GetChildDiscreteAndAnalog()
        {
            foreach (var item in model.DInpExt1.DInputs)
            {
                // FirstOrDefault yields null when the first server has no entry with this
                // identifier; the row is still added with that null.
                var iec101Svr1 = Iec101Svr.ServerIec101List[0].TSGroup.FirstOrDefault(r => r.UniqueSignalIdentifier == item.Id);
                // The second server is consulted only when the list holds exactly two servers;
                // with one server, or any other count, the second slot is null.
                var iec101Svr2 = Iec101Svr.ServerIec101List?.Count == 2 ?
                    Iec101Svr.ServerIec101List[1].TSGroup.FirstOrDefault(r => r.UniqueSignalIdentifier == item.Id) : null;
                MemoryMap60870Inputs.Add(new MemoryMaps60870DI(iec101Svr1, iec101Svr2, item));
            }
            foreach (var item in model.DOutExt1.DOutputs)
            {
                // Outputs are matched by SelfId, whereas inputs are matched by Id.
                var iec101Svr1 = Iec101Svr.ServerIec101List[0].TSGroup.FirstOrDefault(r => r.UniqueSignalIdentifier == item.SelfId);
                var iec101Svr2 = Iec101Svr.ServerIec101List?.Count == 2 ?
                    Iec101Svr.ServerIec101List[1].TSGroup.FirstOrDefault(r => r.UniqueSignalIdentifier == item.SelfId) : null;
                MemoryMap60870Inputs.Add(new MemoryMaps60870DO(iec101Svr1, iec101Svr2, item));
            }
            foreach (var item in model.AInpExt1.AInputs)
            {
                var iec101Svr1 = Iec101Svr.ServerIec101List[0].TIGroup.FirstOrDefault(r => r.UniqueSignalIdentifier == item.Id);
                var iec101Svr2 = Iec101Svr.ServerIec101List?.Count == 2 ?
                    Iec101Svr.ServerIec101List[1].TIGroup.FirstOrDefault(r => r.UniqueSignalIdentifier == item.Id) : null;
                MemoryMap60870Inputs.Add(new MemoryMaps60870AI(iec101Svr1, iec101Svr2, item));
            }
            foreach (var item in model.AOutExt1.AOutputs)
            {
                var iec101Svr1 = Iec101Svr.ServerIec101List[0].TIGroup.FirstOrDefault(r => r.UniqueSignalIdentifier == item.SelfId);
                var iec101Svr2 = Iec101Svr.ServerIec101List?.Count == 2 ?
                    Iec101Svr.ServerIec101List[1].TIGroup.FirstOrDefault(r => r.UniqueSignalIdentifier == item.SelfId) : null;
                MemoryMap60870Inputs.Add(new MemoryMaps60870AO(iec101Svr1, iec101Svr2, item));
            }
        }
        public string Name => GetNameDevice();
        /// <summary>
        /// Virtual so a derived node can supply a display name other than the raw name; Name always
        /// routes through this method.
        /// </summary>
        public virtual string GetNameDevice()
        {
            return name;
        }
        /// <summary>
        /// Defaults to the raw name; a derived type may override it to key the node differently.
        /// </summary>
        public virtual object DeviceKey => name;
        public IEC60870Server(string name)
        {
            this.name = name;
            // Only the two names listed trigger a fill; any other name leaves the collection
            // empty, so both column getters then report true.
            switch (name)
            {
                case "Дополнительный модуль":
                    GetChildDiscreteAndAnalog();
                    break;
                case "Гибкая логика":
                    GetChildFlexibleLogic();
                    break;
                default:
                    break;
            }
            // Runs after the fill so that every row created by the constructor is wired to
            // UpdateIsCheckedParent.
            SubscribeChangeChilds();
        }
        /// <summary>
        /// Builds the rows for flexible-logic signals: discrete outputs, analog outputs, then
        /// telecontrol inputs. It first collects the IEC 104 configuration groups of each server,
        /// sorted by data type.
        /// </summary>
        void GetChildFlexibleLogic()
        {
            var iec104_1 = new Dictionary<string, BindingList<TypeAndValue>>
            {
                ["TS"] = new BindingList<TypeAndValue>(),
                ["TS2"] = new BindingList<TypeAndValue>(),
                ["TI_UInt32"] = new BindingList<TypeAndValue>(),
                ["TI_Float"] = new BindingList<TypeAndValue>(),
                ["TI_Int32"] = new BindingList<TypeAndValue>()
            };
            var iec104_2 = new Dictionary<string, BindingList<TypeAndValue>>
            {
                ["TS"] = new BindingList<TypeAndValue>(),
                ["TS2"] = new BindingList<TypeAndValue>(),
                ["TI_UInt32"] = new BindingList<TypeAndValue>(),
                ["TI_Float"] = new BindingList<TypeAndValue>(),
                ["TI_Int32"] = new BindingList<TypeAndValue>()
            };
            // Index 0 fills iec104_1 and every later index fills iec104_2, so a third server would
            // merge into the second dictionary.
            for (int i = 0; i < model.Iec104Svr.ServerIec104List.Count; i++)
            {
                var iec104Svr = i == 0 ? iec104_1 : iec104_2;
                foreach (var item in model.Iec104Svr.ServerIec104List[i].ConfigurationGroup)
                {
                    TypeAndValue typeAndValue = new TypeAndValue()
                    {
                        DisplayName = item.GroupName,
                        Value = item.GroupIdentifier
                    };
                    // DataType 0 to 4 picks the bucket; for example, a group with DataType 3 lands
                    // in TI_Float. Any other value is dropped.
                    switch (item.DataType)
                    {
                        case 0:
                            iec104Svr["TS"].Add(typeAndValue);
                            break;
                        case 1:
                            iec104Svr["TS2"].Add(typeAndValue);
                            break;
                        case 2:
                            iec104Svr["TI_UInt32"].Add(typeAndValue);
                            break;
                        case 3:
                            iec104Svr["TI_Float"].Add(typeAndValue);
                            break;
                        case 4:
                            iec104Svr["TI_Int32"].Add(typeAndValue);
                            break;
                        default:
                            break;
                    }
                }
            }
            // Only the TS buckets are used below; the discrete rows get the first and second
            // server's TS group lists as their choices.
            var DICG1 = iec104_1["TS"];
            var DICG1_2 = iec104_2["TS"];
            foreach (var item in model.FLByteCode.DiscreteOutputSignalProps)
            {
                var iec101Svr1 = Iec101Svr.ServerIec101List[0].TSGroup.FirstOrDefault(r => r.UniqueSignalIdentifier == item.Id);
                var iec101Svr2 = Iec101Svr.ServerIec101List?.Count == 2 ?
                    Iec101Svr.ServerIec101List[1].TSGroup.FirstOrDefault(r => r.UniqueSignalIdentifier == item.Id) : null;
                MemoryMap60870Inputs.Add(new MemoryMaps60870FLDO(iec101Svr1, iec101Svr2, item, DICG1, DICG1_2));
            }
            foreach (var item in model.FLByteCode.AnalogOutputSignalProps)
            {
                var iec101Svr1 = Iec101Svr.ServerIec101List[0].TIGroup.FirstOrDefault(r => r.UniqueSignalIdentifier == item.Id);
                var iec101Svr2 = Iec101Svr.ServerIec101List?.Count == 2 ?
                    Iec101Svr.ServerIec101List[1].TIGroup.FirstOrDefault(r => r.UniqueSignalIdentifier == item.Id) : null;
                MemoryMap60870Inputs.Add(new MemoryMaps60870FLAO(iec101Svr1, iec101Svr2, item));
            }
            // Telecontrol inputs are matched in TUGroup on both the IEC 101 and the IEC 104
            // servers.
            foreach (var item in model.FLByteCode.TeleControlInputSignalProps)
            {
                var iec101Svr1 = Iec101Svr.ServerIec101List[0].TUGroup.FirstOrDefault(r => r.UniqueSignalIdentifier == item.Id);
                var iec101Svr2 = Iec101Svr.ServerIec101List?.Count == 2 ?
                    Iec101Svr.ServerIec101List[1].TUGroup.FirstOrDefault(r => r.UniqueSignalIdentifier == item.Id) : null;
                var iec1041 = Iec104Svr.ServerIec104List[0].TUGroup.FirstOrDefault(r => r.UniqueSignalIdentifier == item.Id);
                var iec1042 = Iec104Svr.ServerIec104List?.Count == 2 ?
                    Iec104Svr.ServerIec104List[1].TUGroup.FirstOrDefault(r => r.UniqueSignalIdentifier == item.Id) : null;
                // A row is created only when both first-server entries exist; if either is
                // missing, the signal is skipped and no entry is modified.
                if (iec101Svr1 != null && iec1041 != null)
                {
                    // All matched entries, including the second-server ones that exist, get
                    // ElementTypeIdentifier 3 before the row is built. This changes the shared
                    // server configuration itself, not a copy.
                    iec101Svr1.ElementTypeIdentifier = 3;
                    iec1041.ElementTypeIdentifier = 3;
                    if (iec101Svr2 != null)
                    {
                        iec101Svr2.ElementTypeIdentifier = 3;
                    }
                    if (iec1042 != null)
                    {
                        iec1042.ElementTypeIdentifier = 3;
                    }
                    MemoryMap60870Inputs.Add(new MemoryMaps60870FLTC(iec101Svr1, iec101Svr2, item, iec1041, iec1042));
                }
            }
        }
        /// <summary>
        /// Handler for a row's CheckedChanged; it re-raises the two column properties and the
        /// combined one so the parent checkboxes recompute from the rows.
        /// </summary>
        public void UpdateIsCheckedParent()
        {
            if (_updatingFromParent) return;// ЕСЛИ ОБНОВЛЯЕМ ИЗ РОДИТЕЛЯ - ВЫХОДИМ

            NotifyPropertyChanged(nameof(IsCheckedServ_1_Device));
            NotifyPropertyChanged(nameof(IsCheckedServ_2_Device));
            NotifyPropertyChanged(nameof(IsChecked_Device));
        }
        public void SubscribeChangeChilds()
        {
            foreach (var item in MemoryMap60870Inputs)
            {
                item.CheckedChanged += UpdateIsCheckedParent;
            }
        }
        /// <summary>
        /// Detaches the same handler from each current row; rows added after subscription were
        /// never attached, so removing them is a no-op.
        /// </summary>
        public void UnSubscribeChangeChilds()
        {
            foreach (var item in MemoryMap60870Inputs)
            {
                item.CheckedChanged -= UpdateIsCheckedParent;
            }
        }
    }
}
