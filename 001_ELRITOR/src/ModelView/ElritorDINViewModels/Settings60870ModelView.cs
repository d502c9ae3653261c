/*
 * Keeps the device's IEC 60870-5-101/104 server settings in step with its configured signals and
 * drives the screen that edits them. On config parse or before export, the model's events run a
 * fixed sequence. That sequence drops element entries whose signal ids no longer exist from the
 * first IEC-104 server, adds default entries with free addresses for new signals, rebuilds the
 * per-module list MemoryMaps60870, and refreshes notifications. ApplyFilters turns that list into
 * FilteredMemoryMaps60870 by device, signal type, server-1 group and server-1 address range, and
 * most bulk commands act only on that filtered copy. Other commands keep IEC-104 and IEC-101
 * servers paired by index (at most two), and keep each server's data sets numbered from 1 in list
 * order (at most 64).
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using ELRITOR.Command;
using ELRITOR.Control;
using ELRITOR.Dialogs;
using ELRITOR.Model;
using ElritorDIN_Models =  ELRITOR.Model.ElritorDIN_Models;

using Configuration.Sections;
using DeviceConfiguration.Sections;
using ELRITOR.Helpers;

namespace ELRITOR.ModelView.ElritorDINViewModels
{
    /// <summary>
    /// View model behind the 101/104 settings tabs; it reads and writes the DeviceModel singleton
    /// directly, so every change made here lands in the shared model.
    /// </summary>
    public class Settings60870ModelView : Notifier
    {
        /// <summary>
        /// Default settings for one signal kind: where its address block starts, which data-set
        /// group it joins and its element type (1 for TS lists, 2 for TI lists).
        /// </summary>
        private struct IecDefaults
        {
            public ushort AddressStart;
            public byte Group;
            public byte ElementType;
        }

        /// <summary>
        /// Each kind owns a block of 1000 addresses, e.g. DI 1001–2000 and DO 2001–3000;
        /// SyncIecServer uses the next kind's AddressStart as the exclusive end of the block being
        /// filled.
        /// </summary>
        private static readonly IecDefaults DI_DEFAULT = new IecDefaults { AddressStart = 1001, Group = 1, ElementType = 1 };
        private static readonly IecDefaults DO_DEFAULT = new IecDefaults { AddressStart = 2001, Group = 2, ElementType = 1 };
        private static readonly IecDefaults FLDO_DEFAULT = new IecDefaults { AddressStart = 3001, Group = 3, ElementType = 1 };
        private static readonly IecDefaults AI_DEFAULT = new IecDefaults { AddressStart = 4001, Group = 4, ElementType = 2 };
        private static readonly IecDefaults AO_DEFAULT = new IecDefaults { AddressStart = 5001, Group = 5, ElementType = 2 };
        /// <summary>
        /// The KIS and 8U analog-input defaults reuse the 4001 start of AI_DEFAULT and differ only
        /// in group, so all analog inputs share one address block and are told apart by group.
        /// </summary>
        private static readonly IecDefaults AI_4AI4AO_KIS_DEFAULT = new IecDefaults { AddressStart = 4001, Group = 6, ElementType = 2 };
        private static readonly IecDefaults AI_8U_DEFAULT = new IecDefaults { AddressStart = 4001, Group = 7, ElementType = 2 };
        private static readonly IecDefaults FLAO_DEFAULT = new IecDefaults { AddressStart = 6001, Group = 8, ElementType = 2 };
        /// <summary>
        /// SELF_DIAG_DEFAULT's AddressStart is read in this class only as the exclusive upper bound
        /// of the FLAO block (6001–7000).
        /// </summary>
        private static readonly IecDefaults SELF_DIAG_DEFAULT = new IecDefaults { AddressStart = 7001, Group = 9, ElementType = 1 };

        private const int BaseTUCount = 128;
        private const uint TuBaseSuffix = 1299u;

        /// <summary>
        /// Tab index last passed to OnRebuildCardDataExecuted; it is compared with the incoming
        /// index so the sync runs only when the user switches to tab 2, not on repeated selections
        /// of it.
        /// </summary>
        public int selectedIndex;

        /// <summary>
        /// Read from DeviceModel.GetInstans() on every access rather than held in a field, so all
        /// the shortcut properties below follow whatever the singleton holds at the moment of the
        /// call.
        /// </summary>
        public ElritorDIN_Models.DeviceModel model { get => ElritorDIN_Models.DeviceModel.GetInstans(); }
        public ModuleDIN ModuleDIN => model.ModuleDIN;
        public TInpExt TInpExt => model.TInpExt;
        public DevInfo DevInfo => model.DevInfo;
        public Iec101Svr Iec101Svr => model.Iec101Svr;
        public Iec104Svr Iec104Svr => model.Iec104Svr;
        public DInpExt DInpExt => model.DInpExt;
        public DOutExt DOutExt1 => model.DOutExt;
        public AInpExt AInpExt => model.AInpExt;
        public AOutExt AOutExt => model.AOutExt;
        public FLByteCode FLByteCode => model.FLByteCode;

        private bool isCheckedTS;
        /// <summary>
        /// Master checkbox for TS elements; the field is written before CheckSignals because
        /// CheckSignals reads the property to push the new state onto the visible inputs.
        /// </summary>
        public bool IsCheckedTS
        {
            get { return isCheckedTS; }
            set
            {
                isCheckedTS = value;
                CheckSignals();
                NotifyPropertyChanged();
            }
        }

        private bool isCheckedTI;
        public bool IsCheckedTI
        {
            get { return isCheckedTI; }
            // Master checkbox for TI elements, applied the same way as IsCheckedTS.
            set
            {
                isCheckedTI = value;
                CheckSignals();
                NotifyPropertyChanged();
            }
        }

        private bool isCheckedTU;

        /// <summary>
        /// Master checkbox for TU elements, applied the same way as IsCheckedTS.
        /// </summary>
        public bool IsCheckedTU
        {
            get { return isCheckedTU; }
            set
            {
                isCheckedTU = value;
                CheckSignals();
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Copies the three master checkbox states onto inputs by element type (1 TS, 2 TI, 3 TU);
        /// only inputs in the filtered view are touched, and inputs with any other type keep their
        /// IsChecked value.
        /// </summary>
        public void CheckSignals()
        {
            foreach (var device in FilteredMemoryMaps60870)
            {
                foreach (var input in device.MemoryMap60870Inputs)
                {
                    switch (input.CardDataElement.ElementTypeIdentifier)
                    {
                        case 1:
                            input.IsChecked = IsCheckedTS;
                            break;
                        case 2:
                            input.IsChecked = IsCheckedTI;
                            break;
                        case 3:
                            input.IsChecked = IsCheckedTU;
                            break;
                    }
                }
            }
        }


        /// <summary>
        /// Built anew on every read from the first IEC-104 server's data sets, pairing group name
        /// with group id; empty when no server exists, and the UI only sees renamed or added groups
        /// after a change notification for this property.
        /// </summary>
        public BindingList<ElritorDIN_Models.TypeAndValue> GroupsComboS1
        {
            get
            {
                BindingList<ElritorDIN_Models.TypeAndValue> combodata = new BindingList<ElritorDIN_Models.TypeAndValue>();
                if (model.Iec104Svr.ServerIec104List.Count > 0)
                {
                    foreach (var group in model.Iec104Svr.ServerIec104List[0].ConfigurationGroup)
                    {
                        combodata.Add(new ElritorDIN_Models.TypeAndValue() { DisplayName = group.GroupName, Value = group.GroupIdentifier });
                    }
                }
                return combodata;
            }
        }
        /// <summary>
        /// Filled only when exactly two IEC-104 servers exist, which is the cap enforced by
        /// AddServer; otherwise it is empty.
        /// </summary>
        public BindingList<ElritorDIN_Models.TypeAndValue> GroupsComboS2
        {
            get
            {
                BindingList<ElritorDIN_Models.TypeAndValue> combodata = new BindingList<ElritorDIN_Models.TypeAndValue>();
                if (model.Iec104Svr.ServerIec104List.Count == 2)
                {
                    foreach (var group in model.Iec104Svr.ServerIec104List[1].ConfigurationGroup)
                    {
                        combodata.Add(new ElritorDIN_Models.TypeAndValue() { DisplayName = group.GroupName, Value = group.GroupIdentifier });
                    }
                }
                return combodata;
            }
        }

        /// <summary>
        /// Prepends an entry with value 65, which ApplyFilters treats as "no group filter"; real
        /// group ids run from 1 to at most 64 after renumbering, so 65 never collides with one.
        /// </summary>
        public BindingList<ElritorDIN_Models.TypeAndValueWithNoPicked> GroupsComboS1WithAll
        {
            get
            {
                BindingList<ElritorDIN_Models.TypeAndValueWithNoPicked> combodata = new BindingList<ElritorDIN_Models.TypeAndValueWithNoPicked>();
                combodata.Add(new ElritorDIN_Models.TypeAndValueWithNoPicked() { DisplayName = "Все", Value = 65 });
                foreach (var item in GroupsComboS1)
                {
                    combodata.Add(new ElritorDIN_Models.TypeAndValueWithNoPicked() { DisplayName = item.DisplayName, Value = item.Value });
                }
                return combodata;
            }
        }
        /// <summary>
        /// Same construction as GroupsComboS1WithAll, but over the second server's data sets.
        /// </summary>
        public BindingList<ElritorDIN_Models.TypeAndValueWithNoPicked> GroupsComboS2WithAll
        {
            get
            {
                BindingList<ElritorDIN_Models.TypeAndValueWithNoPicked> combodata = new BindingList<ElritorDIN_Models.TypeAndValueWithNoPicked>();
                combodata.Add(new ElritorDIN_Models.TypeAndValueWithNoPicked() { DisplayName = "Все", Value = 65 });
                foreach (var item in GroupsComboS2)
                {
                    combodata.Add(new ElritorDIN_Models.TypeAndValueWithNoPicked() { DisplayName = item.DisplayName, Value = item.Value });
                }
                return combodata;
            }
        }
        /// <summary>
        /// -1 at start matches no element type; the setter runs UpdatePickedSignal before
        /// notifying, so the checkbox states are already changed when the UI re-reads the property.
        /// </summary>
        private int pickedSignal = -1;
        public int PickedSignal { get { return pickedSignal; } set { pickedSignal = value; UpdatePickedSignal(); NotifyPropertyChanged(); } }

        /// <summary>
        /// First address written by OnSetStartAddressCommandExecuted; further selected inputs get
        /// consecutive addresses after it.
        /// </summary>
        private uint startAddress;
        public uint StartAddress { get => startAddress; set { startAddress = value; NotifyPropertyChanged(); } }
        /// <summary>
        /// How many data sets one AddDataSetCommand call tries to add; the 64-per-server cap still
        /// applies.
        /// </summary>
        private int countToAdd = 1;
        public int CountToAdd { get => countToAdd; set { countToAdd = value; NotifyPropertyChanged(); } }

        /// <summary>
        /// -1 means all devices; any other value is an index into MemoryMaps60870, matching the
        /// Value of the entries in MemoryMaps60870Combo.
        /// </summary>
        private int selectedIECDevice = -1;

        // Копируем выбранные фильтры, формируем новую коллекцию
        public ObservableCollection<ElritorDIN_Models.IEC60870Server> FilteredMemoryMaps60870 { get; } = new ObservableCollection<ElritorDIN_Models.IEC60870Server>();

        /// <summary>
        /// Each assignment rebuilds the filtered list at once, so changing the device selection
        /// needs no separate refresh.
        /// </summary>
        public int SelectedIECDevice
        {
            get => selectedIECDevice;
            set
            {
                selectedIECDevice = value;
                NotifyPropertyChanged();
                ApplyFilters();
            }
        }
        private byte typeSignal;

        /// <summary>
        /// 0 applies no type filter; 1, 2 and 3 keep only inputs with that ElementTypeIdentifier,
        /// in the same order as CardDataElementList.
        /// </summary>
        public byte TypeSignal
        {
            get => typeSignal;
            set
            {
                typeSignal = value;
                NotifyPropertyChanged();
                ApplyFilters();
            }
        }
        /// <summary>
        /// 65 is the "no group filter" value that GroupsComboS1WithAll lists first; ApplyFilters
        /// also lets -1 through unfiltered.
        /// </summary>
        private int selectedGroupServer1 = 65;
        public int SelectedGroupServer1
        {
            get => selectedGroupServer1;
            set
            {
                selectedGroupServer1 = value; NotifyPropertyChanged();
                ApplyFilters();
            }
        }
        /// <summary>
        /// Uses the same 65 default as server 1.
        /// </summary>
        private int selectedGroupServer2 = 65;
        public int SelectedGroupServer2
        {
            get => selectedGroupServer2;
            set
            {
                selectedGroupServer2 = value; NotifyPropertyChanged();
                ApplyFilters();
            }
        }
        /// <summary>
        /// Range text in "min-max" form; the default spans the whole uint range, so every address
        /// passes.
        /// </summary>
        private string rangeS1 = "0-4294967295"; // Диапазон по умолчанию

        /// <summary>
        /// The text is parsed into MinValueS1/MaxValueS1 before filtering, so ApplyFilters always
        /// sees bounds that match the new text.
        /// </summary>
        public string RangeS1
        {
            get => rangeS1;
            set
            {
                rangeS1 = value;
                NotifyPropertyChanged();
                ParseRange();
                ApplyFilters();
            }
        }

        private uint minValueS1;
        /// <summary>
        /// Lower address bound applied to AddressServer in ApplyFilters; only ParseRange writes it.
        /// </summary>
        public uint MinValueS1
        {
            get => minValueS1;
            private set
            {
                minValueS1 = value;
                NotifyPropertyChanged();
            }
        }

        private uint maxValueS1 = 4294967295;
        /// <summary>
        /// Upper address bound applied to AddressServer in ApplyFilters; starts at uint.MaxValue so
        /// nothing is excluded by default.
        /// </summary>
        public uint MaxValueS1
        {
            get => maxValueS1;
            private set
            {
                maxValueS1 = value;
                NotifyPropertyChanged();
            }
        }
        private string rangeS2 = "0-4294967295"; // Диапазон по умолчанию

        /// <summary>
        /// Stored and parsed into MinValueS2/MaxValueS2 the same way as RangeS1.
        /// </summary>
        public string RangeS2
        {
            get => rangeS2;
            set
            {
                rangeS2 = value;
                NotifyPropertyChanged();
                ParseRange();
                ApplyFilters();
            }
        }

        private uint minValueS2;
        public uint MinValueS2
        {
            get => minValueS2;
            private set
            {
                minValueS2 = value;
                NotifyPropertyChanged();
            }
        }

        private uint maxValueS2 = 4294967295;
        public uint MaxValueS2
        {
            get => maxValueS2;
            private set
            {
                maxValueS2 = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Parses both range strings on every call. "1001-2000" splits into two parts and sets min
        /// 1001, max 2000. Null, empty, or text with no dash or more than one dash leaves the
        /// bounds as they were. A part that is not a uint, such as "-5" giving ["", "5"], resets
        /// the text to the default. That assignment re-enters the setter, which parses the default
        /// and ends with bounds 0..uint.MaxValue.
        /// </summary>
        private void ParseRange()
        {
            if (!string.IsNullOrEmpty(RangeS1))
            {
                string[] parts = RangeS1.Split('-');
                if (parts.Length == 2)
                {
                    if (uint.TryParse(parts[0].Trim(), out uint min) &&
                        uint.TryParse(parts[1].Trim(), out uint max) &&
                        IsValidRange(min, max))
                    {
                        MinValueS1 = min;
                        MaxValueS1 = max;
                    }
                    else
                    {
                        // Если формат неверный, сбрасываем на значения по умолчанию
                        MinValueS1 = 0;
                        MaxValueS1 = 0;
                        RangeS1 = "0-4294967295";
                    }
                }
            }

            if (!string.IsNullOrEmpty(RangeS2))
            {
                string[] parts = RangeS2.Split('-');
                if (parts.Length == 2)
                {
                    if (uint.TryParse(parts[0].Trim(), out uint min) &&
                        uint.TryParse(parts[1].Trim(), out uint max) &&
                        IsValidRange(min, max))
                    {
                        MinValueS2 = min;
                        MaxValueS2 = max;
                    }
                    else
                    {
                        // Если формат неверный, сбрасываем на значения по умолчанию
                        MinValueS2 = 0;
                        MaxValueS2 = 0;
                        RangeS2 = "0-4294967295";
                    }
                }
            }
        }

        private bool IsValidRange(uint min, uint max)
        {
            return min >= 0 && min <= uint.MaxValue && max >= 0 && max <= uint.MaxValue;
        }

        /// <summary>
        /// Resets every filter; each assignment already rebuilds the list through its setter, and
        /// the final ApplyFilters repeats that once more.
        /// </summary>
        public ICommand ClearFiltresCommand { get; }
        private void OnClearFiltresCommandExecuted(object a)
        {
            SelectedIECDevice = -1; TypeSignal = 0; 
            SelectedGroupServer1 = 65; SelectedGroupServer2 = 65;
            RangeS1 = "0-4294967295"; RangeS2 = "0-4294967295";
            ApplyFilters();
        }
        public ICommand ClearDataSet1Command { get; }
        /// <summary>
        /// Clears only the server-1 group filter back to 65.
        /// </summary>
        private void OnClearDataSet1CommandExecuted(object a)
        {
            SelectedGroupServer1 = 65;
            ApplyFilters();
        }
        public ICommand ClearDataSet2Command { get; }
        /// <summary>
        /// Clears only the server-2 group filter back to 65.
        /// </summary>
        private void OnClearDataSet2CommandExecuted(object a)
        {
            SelectedGroupServer2 = 65;
            ApplyFilters();
        }
        public ICommand ClearSelectedDeviceCommand { get; }
        /// <summary>
        /// Clears only the device selection back to -1.
        /// </summary>
        private void OnClearSelectedDeviceCommandExecuted(object a)
        {
            SelectedIECDevice = -1;
            ApplyFilters();
        }

        /// <summary>
        /// Rebuilt on each read: an "all" entry with value -1 followed by one entry per device with
        /// its list index, so the picked Value can be assigned straight to SelectedIECDevice.
        /// </summary>
        public ObservableCollection<ElritorDIN_Models.TypeAndValueWithNoPicked> MemoryMaps60870Combo
        {
            get
            {
                var res = new ObservableCollection<ElritorDIN_Models.TypeAndValueWithNoPicked>()
                {
                    new ElritorDIN_Models.TypeAndValueWithNoPicked { DisplayName = "Все", Value = -1 }
                };

                for (int i = 0; i < MemoryMaps60870.Count; i++)
                {
                    res.Add(new ElritorDIN_Models.TypeAndValueWithNoPicked { DisplayName = MemoryMaps60870[i].Name, Value = i });
                }
                return res;
            }
        }

        public ICommand ResetAddressServerCommand { get; }
        /// <summary>
        /// Renumbers every input's element address across all devices in list order, not just the
        /// filtered view. TU counts up from 1. TS addresses are split by input kind into counters
        /// starting at 1001 (DI), 2001 (DO) and 3001 (FLDO). TI addresses are split into 4001 (AI),
        /// 5001 (AO) and 6001 (FLAO). Example: two DI inputs and one AO input become 1001, 1002 and
        /// 5001. Type 1 or 2 inputs of any other kind keep their address. All analog inputs share
        /// one 4001 counter whatever their module type.
        /// </summary>
        public void OnResetAddressServerCommandExecuted(object p)
        {
            if (MemoryMaps60870 == null || MemoryMaps60870.Count == 0)
                return;

            // Стартовые счетчики для каждого типа элемента
            ushort currentDIAddress = 1001, currentDOAddress = 2001, currentFLDOAddress = 3001;
            ushort currentAIAddress = 4001, currentAOAddress = 5001, TiFLAOAddress = 6001;
            ushort currentTuAddress = 1;

            // Проход по всем устройствам и их входам
            foreach (var dev in MemoryMaps60870) // Устройства текущего визуализированного списка
            {
                foreach (var signal in dev.MemoryMap60870Inputs) // Входы текущего устройства
                {
                    var signalID = signal.CardDataElement;

                    // Обработка для типа элемента TU
                    if (signalID.ElementTypeIdentifier == 3)
                    {
                        signalID.ElementAddress = currentTuAddress++;
                        continue;
                    }
                    // Сброс для типов TS и TI
                    if (signalID.ElementTypeIdentifier == 1)
                    {
                        if (signal is ElritorDIN_Models.MemoryMaps60870DI)
                            signalID.ElementAddress = currentDIAddress++;
                        else if (signal is ElritorDIN_Models.MemoryMaps60870DO)
                            signalID.ElementAddress = currentDOAddress++;
                        else if (signal is ElritorDIN_Models.MemoryMaps60870FLDO)
                            signalID.ElementAddress = currentFLDOAddress++;
                    }
                    else if (signalID.ElementTypeIdentifier == 2)
                    {
                        if (signal is ElritorDIN_Models.MemoryMaps60870AI)
                            signalID.ElementAddress = currentAIAddress++;
                        else if (signal is ElritorDIN_Models.MemoryMaps60870AO)
                            signalID.ElementAddress = currentAOAddress++;
                        else if (signal is ElritorDIN_Models.MemoryMaps60870FLAO)
                            signalID.ElementAddress = TiFLAOAddress++;
                    }
                }
            }
            // The filtered copies show addresses as they were when built, so the list is rebuilt
            // to show the new numbering.
            ApplyFilters();
        }

        // обновляем фильтрованную коллекцию
        private void ApplyFilters()
        {
            // Clears and rebuilds the filtered view from scratch on each call; every entry is a
            // new IEC60870Server named after its source device, holding only the inputs that pass
            // the filters.
            FilteredMemoryMaps60870.Clear();

            // An index outside the list, for example one left over after the device list shrank,
            // yields an empty source instead of throwing.
            var filteredSource = (SelectedIECDevice == -1)
                ? MemoryMaps60870
                : (SelectedIECDevice >= 0 && SelectedIECDevice < MemoryMaps60870.Count)
                    ? new[] { MemoryMaps60870[SelectedIECDevice] }
                    : Enumerable.Empty<ElritorDIN_Models.IEC60870Server>();

            foreach (var device in filteredSource)
            {
                var filteredInputs = new List<ElritorDIN_Models.MemoryMaps60870Input>();

                foreach (var input in device.MemoryMap60870Inputs)
                {
                    // Проверка диапазона адресов для сервера 1
                    if (input.AddressServer >= MinValueS1 && input.AddressServer <= MaxValueS1)
                    {
                        // Проверка группы для сервера 1
                        if (SelectedGroupServer1 == 65 || SelectedGroupServer1 == -1 || input.GroupServer == SelectedGroupServer1)
                        {
                            // Проверка типа сигнала
                            if (TypeSignal != 0)
                            {
                                // Example: with TypeSignal 2, an input with ElementTypeIdentifier
                                // 1 or 3 is skipped here, and one with 2 falls through to be kept.
                                if ((TypeSignal == 1 && input.CardDataElement.ElementTypeIdentifier != 1) ||
                                    (TypeSignal == 2 && input.CardDataElement.ElementTypeIdentifier != 2) ||
                                    (TypeSignal == 3 && input.CardDataElement.ElementTypeIdentifier != 3))
                                {
                                    continue;
                                }
                            }
                            filteredInputs.Add(input);
                        }
                    }
                }

                // Devices left with no matching inputs are dropped from the view entirely.
                if (filteredInputs.Count > 0)
                {
                    var newDevice = new ElritorDIN_Models.IEC60870Server(device.Name)
                    {
                        MemoryMap60870Inputs = new ObservableCollection<ElritorDIN_Models.MemoryMaps60870Input>(filteredInputs)
                    };

                    // Устанавливаем IsNotExpanded в зависимости от SelectedIECDevice
                    newDevice.IsNotExpanded = !(SelectedIECDevice == -1);

                    // IsNotExpanded is false for each device when all devices are shown and true
                    // when one device is selected, before the size rule below.
                    FilteredMemoryMaps60870.Add(newDevice);
                }
            }

            // Логика проверки количества устройств
            if (FilteredMemoryMaps60870.Count < 3)
            {
                // When fewer than three devices remain, all of them get IsNotExpanded = true,
                // overriding the value set above.
                foreach (var device in FilteredMemoryMaps60870)
                {
                    device.IsNotExpanded = true;
                }
            }
        }

        /// <summary>
        /// Attached in the constructor to the collection instance present then; a collection later
        /// assigned through the MemoryMaps60870 setter is not watched. Each Add during
        /// UpdateList104Server fires this handler, so the filtered view is rebuilt once per added
        /// device. The Clear that precedes the adds raises a reset whose NewItems is null, so only
        /// the filter refresh runs for it.
        /// </summary>
        private void MemoryMaps60870_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (var newDevice in e.NewItems.OfType<ElritorDIN_Models.IEC60870Server>())
                {
                    var deviceView = CollectionViewSource.GetDefaultView(newDevice.MemoryMap60870Inputs);
                    if (deviceView != null)
                    {
                        // The default collection view of each new device's inputs gets a filter
                        // that passes every item, so that view shows all inputs of the device.
                        deviceView.Filter = _ => true; // Включить все элементы в показ
                    }
                }
            }
            ApplyFilters();
        }


        public ICommand AddDataSetCommand { get; set; }
        /// <summary>
        /// Takes the target IEC-104 server as parameter; other parameter types do nothing. Example:
        /// a server with 62 data sets and CountToAdd 5 gets two new sets, then the 64 limit message
        /// appears once and the loop stops. A CountToAdd of zero or less adds nothing. Either way
        /// all servers are renumbered afterwards.
        /// </summary>
        void OnAddDataSetCommandExecuted(object p)
        {
            if (p is ServerIec104 srv)
            {
                for (int i = 0; i < CountToAdd; i++)
                {
                    if (srv.ConfigurationGroup.Count < 64)
                        srv.ConfigurationGroup.Add(new ConfigurationGroup());
                    else
                    {
                        ErrorModalDialog.ShowErrorMessage("Максимальное кол-во наборов данных - 64");
                        break;
                    }
                }
                ReCountConfigurationGroups();
            }
        }
        /// <summary>
        /// Numbers each server's data sets 1, 2, 3 … in list order, so ids always equal position +
        /// 1 after add or delete; the byte counter stays in range because a server holds at most 64
        /// sets.
        /// </summary>
        private void ReCountConfigurationGroups()
        {
            foreach (var srv in Iec104Svr.ServerIec104List)
            {
                byte index = 1;
                foreach (var grp in srv.ConfigurationGroup)
                {
                    grp.GroupIdentifier = index;
                    index++;
                }
            }
        }

        public ICommand DeleteConfigurationGroupCommand { get; set; }
        /// <summary>
        /// Remove returns false when the set is not in the first server's list, and only then is
        /// the second server's list tried; renumbering closes the gap, so deleting set 2 of 1, 2, 3
        /// leaves 1, 2.
        /// </summary>
        void OnDeleteConfigurationGroupCommandExecuted(object p)
        {
            if (p is ConfigurationGroup grp)
            {
                if (!Iec104Svr.ServerIec104List[0].ConfigurationGroup.Remove(grp))
                    Iec104Svr.ServerIec104List[1].ConfigurationGroup.Remove(grp);
                ReCountConfigurationGroups();
            }
        }

        public ICommand DeleteConfigurationGroupFromServerCommand { get; set; }
        /// <summary>
        /// Removes all data sets of the given server only after the user confirms, then renumbers.
        /// </summary>
        void OnDeleteConfigurationGroupFromServerCommandExecuted(object p)
        {
            if (p is ServerIec104 srv)
                if (ErrorModalDialog.ShowYesNoMessage("Вы уверены, что хотить удалить все наборы данных с текущего сервера?", "Да", "Нет"))
                {
                    srv.ConfigurationGroup.Clear();
                    ReCountConfigurationGroups();
                }
        }

        public ICommand DeleteServerCommand { get; set; }
        /// <summary>
        /// Removes the IEC-104 server and the IEC-101 server with the same ServerNumber as a pair.
        /// The remaining pairs are then renumbered by list position, so deleting server 0 of two
        /// turns the former server 1 into number 0, named with №1. The loop is bounded by the 101
        /// list's count and indexes both lists, so the two lists must stay the same length. That
        /// holds because servers are only added and removed in pairs here.
        /// </summary>
        void OnDeleteServerCommandExecuted(object p)
        {
            if (p is ServerIec104 srv)
            {
                var srv101 = Iec101Svr.ServerIec101List.FirstOrDefault(r => r.SettingsServerIec101.ServerNumber == srv.SettingsServerIec104.ServerNumber);
                Iec104Svr.ServerIec104List.Remove(srv);
                Iec101Svr.ServerIec101List.Remove(srv101);
                for (byte i = 0; i < Iec101Svr.ServerIec101List.Count; i++)
                {
                    Iec104Svr.ServerIec104List[i].SettingsServerIec104.ServerNumber = i;
                    Iec104Svr.ServerIec104List[i].SettingsServerIec104.ServerName = $"Сервер IEC-101/104 №{i + 1}";
                    Iec104Svr.ServerIec104List[i].SettingsServerIec104.UpdateData();

                    Iec101Svr.ServerIec101List[i].SettingsServerIec101.ServerNumber = i;
                    Iec101Svr.ServerIec101List[i].SettingsServerIec101.ServerName = $"Сервер IEC-101/104 №{i + 1}";
                    Iec101Svr.ServerIec101List[i].SettingsServerIec101.UpdateData();
                }
                // The enable flags are computed from the list count, so they are re-raised after
                // it changes.
                NotifyPropertyChanged("IsEnableSetServ1");
                NotifyPropertyChanged("IsEnableSetServ2");
            }
        }

        /// <summary>
        /// True once one server exists; IsEnableSetServ2 needs two.
        /// </summary>
        public bool IsEnableSetServ1
        {
            get => Iec104Svr.ServerIec104List.Count > 0;
        }

        public bool IsEnableSetServ2
        {
            get => Iec104Svr.ServerIec104List.Count > 1;
        }

        public ICommand AddServerCommand { get; set; }
        /// <summary>
        /// Adds a paired IEC-104 and IEC-101 server while fewer than two exist, then renumbers all
        /// pairs from 0 and renames them with numbers from №1, matching the scheme in
        /// OnDeleteServerCommandExecuted.
        /// </summary>
        void OnAddServerCommandExecuted(object p)
        {
            if (Iec104Svr.ServerIec104List.Count < 2)
            {
                var srv104 = new ServerIec104();
                Iec104Svr.ServerIec104List.Add(srv104);

                var srv101 = new ServerIec101();
                Iec101Svr.ServerIec101List.Add(srv101);

                for (byte i = 0; i < Iec101Svr.ServerIec101List.Count; i++)
                {
                    Iec104Svr.ServerIec104List[i].SettingsServerIec104.ServerNumber = i;
                    Iec104Svr.ServerIec104List[i].SettingsServerIec104.ServerName = $"Сервер IEC-101/104 №{i + 1}";
                    Iec104Svr.ServerIec104List[i].SettingsServerIec104.UpdateData();

                    Iec101Svr.ServerIec101List[i].SettingsServerIec101.ServerNumber = i;
                    Iec101Svr.ServerIec101List[i].SettingsServerIec101.ServerName = $"Сервер IEC-101/104 №{i + 1}";
                    Iec101Svr.ServerIec101List[i].SettingsServerIec101.UpdateData();
                }
                NotifyPropertyChanged("IsEnableSetServ1");
                NotifyPropertyChanged("IsEnableSetServ2");
            }
            else
                ErrorModalDialog.ShowErrorMessage("Достигнуто максимальное количество серверов - 2");
        }

        public ICommand RebuildCardData { get; set; }
        /// <summary>
        /// The parameter is a tab index given as text or a number. When the view moves to index 2
        /// from any other index, the element lists are pruned and refilled and the device list is
        /// rebuilt. Re-selecting index 2 or moving to any other index only stores the new index.
        /// </summary>
        public void OnRebuildCardDataExecuted(object p)
        {
            if (int.TryParse(p.ToString(), out int selectedIndex))
            {
                if (this.selectedIndex != selectedIndex && selectedIndex == 2)
                {
                    if (selectedIndex == 2)
                    {
                        CheckCardElementFromSrvInCli();
                        CheckCardElementsFromCliInSrv();
                        UpdateList104Server();
                    }
                }

                this.selectedIndex = selectedIndex;
            }
        }

        public ICommand ClearTableCommand { get; set; }
        /// <summary>
        /// Asks for confirmation, then resets the transfer settings of every data set of the given
        /// server to their defaults.
        /// </summary>
        void OnClearTableCommandExecuted(object p)
        {
            if (p is ServerIec104 item)
            {
                if (!ErrorModalDialog.ShowYesNoMessage("Вы уверены что хотите сбросить значения на стандартные?", "Да", "Нет"))
                    return;

                foreach (var group in item.ConfigurationGroup)
                    group.ResetToDefaultTransfer();
            }
        }

        public ICommand ChangeAddressCommand { get; set; }
        void OnChangeAddressCommandExecuted(object p)
        {
            if (p is UstBoxControl box)
            {
                if (box.DataContext is ElritorDIN_Models.MemoryMaps60870Input mp)
                {
                }
            }
        }

        public ICommand SetAllSettingsForPickedSignalsCommand { get; }
        /// <summary>
        /// Currently applies only the start-address step to the picked signals.
        /// </summary>
        public void OnSetAllSettingsForPickedSignalsCommandExecuted(object p)
        {
            OnSetStartAddressCommandExecuted(null);
        }

        public ICommand SetStartAddressCommand { get; set; }

        /// <summary>
        /// The address commands are enabled only while at least one IEC-101 server exists.
        /// </summary>
        public bool CanSetStartAddressCommandExecute(object p) => Iec101Svr.ServerIec101List.Count > 0;
        /// <summary>
        /// Gives consecutive server-1 addresses to inputs in the filtered view that are both
        /// checked and enabled for server 1, in view order. Example: StartAddress 100 and three
        /// such inputs give 100, 101 and 102. Unchecked or disabled inputs are skipped without
        /// using up an address.
        /// </summary>
        private void OnSetStartAddressCommandExecuted(object p)
        {
            uint baseAdd = 0;
            foreach (var device in FilteredMemoryMaps60870)
            {
                foreach (var signal in device.MemoryMap60870Inputs)
                {
                    if (signal.IsChecked && signal.IsEnabledS1)
                    {
                        signal.AddressServer = baseAdd + StartAddress;
                        baseAdd++;
                    }
                }
            }
        }
        
        public ICommand SetGroup_1_Command { get; set; }
        public bool CanSetGroup_1_CommandExecute(object p) => Iec101Svr.ServerIec101List.Count > 0;
        /// <summary>
        /// Sets the server-1 group of every checked, server-1 enabled input in the view to
        /// GroupIndefierS1, but only if a server-1 data set with that id exists. The result is true
        /// when at least one input was left unchanged because no data set has that id. The default
        /// 0 never matches, since ids start at 1. The command wraps this in a lambda, so that
        /// result goes unused when run from the UI.
        /// </summary>
        private bool OnSetGroup_1_CommandExecuted(object p)
        {
            bool someElementWrong = false;
            foreach (var device in FilteredMemoryMaps60870)
            {
                foreach (var signal in device.MemoryMap60870Inputs)
                {
                    if (signal.IsChecked && signal.IsEnabledS1)
                    {
                        if (GroupsComboS1.Any(r => r.Value == GroupIndefierS1))
                        {
                            signal.GroupServer = GroupIndefierS1;
                        }
                        else
                        {
                            someElementWrong = true;
                        }
                    }
                }
            }
            return someElementWrong;
        }
        public ICommand SetGroup_2_Command { get; set; }
        public bool CanSetGroup_2_CommandExecute(object p) => Iec101Svr.ServerIec101List.Count > 1;
        private bool OnSetGroup_2_CommandExecuted(object p)
        {
            var success = false;
            foreach (var device in FilteredMemoryMaps60870)
            {

            }
            return success;
        }

        public ICommand ActivateSelectCommand { get; }
        /// <summary>
        /// Turns on server-1 use for every checked input in the filtered view, only while an
        /// IEC-101 server exists.
        /// </summary>
        public void OnActivateSelectCommandExecute(object p)
        {
            foreach (var device in FilteredMemoryMaps60870)
            {
                foreach (var signal in device.MemoryMap60870Inputs)
                {
                    if (signal.IsChecked && Iec101Svr.ServerIec101List.Count > 0)
                        signal.IsEnabledS1 = true;
                }
            }
        }

        public ICommand DisableSelectCommand { get; }
        /// <summary>
        /// Turns off server-1 use for every checked input in the filtered view, with the same
        /// server condition.
        /// </summary>
        public void OnDisableSelectCommandExecute(object p)
        {
            foreach (var device in FilteredMemoryMaps60870)
            {
                foreach (var signal in device.MemoryMap60870Inputs)
                {
                    if (signal.IsChecked && Iec101Svr.ServerIec101List.Count > 0)
                        signal.IsEnabledS1 = false;
                }
            }
        }

        public ICommand CheckAllInGroupCommand { get; }
        /// <summary>
        /// Sets the device-level check on each filtered device wrapper; how that reaches the inputs
        /// is left to IEC60870Server.
        /// </summary>
        public void OnCheckAllInGroupCommandExecute(object p)
        {
            foreach (var device in FilteredMemoryMaps60870)
            {
                device.IsChecked_Device = true;
            }
        }
        public ICommand UnCheckAllInGroupCommand { get; }
        /// <summary>
        /// Clears the device-level check on each filtered device wrapper.
        /// </summary>
        public void OnUnCheckAllInGroupCommandExecute(object p)
        {
            foreach (var device in FilteredMemoryMaps60870)
            {
                device.IsChecked_Device = false;
            }
        }

        private byte groupIndefierS1 = 0;
        /// <summary>
        /// Group id applied by SetGroup_1_Command; 0 means none picked and matches no data set.
        /// </summary>
        public byte GroupIndefierS1
        {
            get => groupIndefierS1;
            set
            {
                groupIndefierS1 = value;
                NotifyPropertyChanged();
            }
        }
        private byte groupIndefierS2 = 0;
        public byte GroupIndefierS2
        {
            get => groupIndefierS2;
            set
            {
                groupIndefierS2 = value;
                NotifyPropertyChanged();
            }
        }

        private uint offsetTS = 0;
        public uint OffsetTS
        {
            get => offsetTS;
            set
            {
                offsetTS = value;
                NotifyPropertyChanged();
            }
        }

        private uint offsetTI = 0;
        public uint OffsetTI
        {
            get => offsetTI;
            set
            {
                offsetTI = value;
                NotifyPropertyChanged();
            }
        }

        private uint offsetTU = 0;
        public uint OffsetTU
        {
            get => offsetTU;
            set
            {
                offsetTU = value;
                NotifyPropertyChanged();
            }
        }

        public ICommand ExpandAllInGroupCommand { get; }
        /// <summary>
        /// Expects a bool: true sets IsNotExpanded to false on every filtered device, false sets it
        /// to true; any other parameter does nothing.
        /// </summary>
        public void OnExpandAllInGroupCommandExecute(object p)
        {
            if (p is bool target)
                foreach (var device in FilteredMemoryMaps60870)
                    device.IsNotExpanded = !target;
        }

        /// <summary>
        /// Positions 0–3 line up with the TypeSignal values ApplyFilters reads: 0 for no type
        /// filter, then TS, TI and TU.
        /// </summary>
        public string[] CardDataElementList { get; } = { "Все", "Все ТС", "Все ТИ", "Все ТУ" };
        private ObservableCollection<ElritorDIN_Models.IEC60870Server> memoryMaps60870 = new ObservableCollection<ElritorDIN_Models.IEC60870Server>();
        /// <summary>
        /// Replacing the collection here keeps the CollectionChanged subscription on the old
        /// instance, so ApplyFilters is no longer triggered by the new one.
        /// </summary>
        public ObservableCollection<ElritorDIN_Models.IEC60870Server> MemoryMaps60870 { get => memoryMaps60870; set { memoryMaps60870 = value; NotifyPropertyChanged(); } }

        public Settings60870ModelView()
        {
            CheckAllInGroupCommand = new LambdaCommand(OnCheckAllInGroupCommandExecute);
            UnCheckAllInGroupCommand = new LambdaCommand(OnUnCheckAllInGroupCommandExecute);
            AddDataSetCommand = new LambdaCommand(OnAddDataSetCommandExecuted);
            ResetAddressServerCommand = new LambdaCommand(OnResetAddressServerCommandExecuted);
            DeleteServerCommand = new LambdaCommand(OnDeleteServerCommandExecuted);
            ClearTableCommand = new LambdaCommand(OnClearTableCommandExecuted);
            AddServerCommand = new LambdaCommand(OnAddServerCommandExecuted);
            SetStartAddressCommand = new LambdaCommand(OnSetStartAddressCommandExecuted, CanSetStartAddressCommandExecute);
            // Wrapped in a lambda because the handler returns a bool and the command expects a
            // void action.
            SetGroup_1_Command = new LambdaCommand(p => OnSetGroup_1_CommandExecuted(p), CanSetGroup_1_CommandExecute);
            ChangeAddressCommand = new LambdaCommand(OnChangeAddressCommandExecuted);
            ActivateSelectCommand = new LambdaCommand(OnActivateSelectCommandExecute);
            DisableSelectCommand = new LambdaCommand(OnDisableSelectCommandExecute);
            RebuildCardData = new LambdaCommand(OnRebuildCardDataExecuted);
            ExpandAllInGroupCommand = new LambdaCommand(OnExpandAllInGroupCommandExecute);
            DeleteConfigurationGroupCommand = new LambdaCommand(OnDeleteConfigurationGroupCommandExecuted);
            DeleteConfigurationGroupFromServerCommand = new LambdaCommand(OnDeleteConfigurationGroupFromServerCommandExecuted);
            CleanColumnDataSetsCommand = new LambdaCommand(OnCleanColumnDataSetsCommandExecuted);
            SetAllSettingsForPickedSignalsCommand = new LambdaCommand(OnSetAllSettingsForPickedSignalsCommandExecuted);
            // The singleton's events keep a reference to this view model; these handlers run the
            // sync sequence after a config is parsed and before one is exported.
            model.ParseConfigComplete += Model_ParseConfigComplete;
            model.PrepareToExportConfig += Model_PrepareToExpotrConfig;
            ClearFiltresCommand = new LambdaCommand(OnClearFiltresCommandExecuted);
            ClearSelectedDeviceCommand = new LambdaCommand(OnClearSelectedDeviceCommandExecuted);
            ClearDataSet1Command = new LambdaCommand(OnClearDataSet1CommandExecuted);
            ClearDataSet2Command = new LambdaCommand(OnClearDataSet2CommandExecuted);

            // Подписка на изменения коллекции устройств
            MemoryMaps60870.CollectionChanged += MemoryMaps60870_CollectionChanged;
            // At this point MemoryMaps60870 is still empty, so this leaves the filtered view empty
            // until the first rebuild.
            ApplyFilters(); // Начальная фильтрация
        }

        //Метод для установки идентификаторов наборов данных по порядку
        public void SetIdToDataSets()
        {
            // Same numbering as ReCountConfigurationGroups (ids 1..n by position), written with an
            // index; e.g. three sets get 1, 2 and 3.
            foreach (var srv in Iec104Svr.ServerIec104List)
            {
                for (int i = 0; i < srv.ConfigurationGroup.Count; i++)
                {
                    srv.ConfigurationGroup[i].GroupIdentifier = (byte)(i + 1);
                }
            }

        }

        //Проверка серверов на повторяющиеся адреса и ошибки наборов данных
        public void ValidateServers()
        {
            // Builds one report section per server for repeated addresses and one per server for
            // data-set errors; each builder starts with its header so a section counts as
            // non-empty only when text was added after it.
            var usedAddresses1 = new Dictionary<uint, List<string>>();
            var usedAddresses2 = new Dictionary<uint, List<string>>();
            var sb1 = new StringBuilder("[Сервер №1]\nПовторяющиеся адреса:\n");
            var sb2 = new StringBuilder("[Сервер №2]\nПовторяющиеся адреса:\n");
            var sbGroup1 = new StringBuilder("[Сервер №1]\nОшибки по наборам данных:\n");
            var sbGroup2 = new StringBuilder("[Сервер №2]\nОшибки по наборам данных:\n");

            foreach (var server in MemoryMaps60870)
            {
                foreach (var signal in server.MemoryMap60870Inputs)
                {
                }
            }

            // Only addresses listed for more than one element go into the report, each followed by
            // the names that share it.
            foreach (var kvp in usedAddresses1)
            {
                if (kvp.Value.Count > 1)
                {
                    sb1.AppendLine($"\nАдрес {kvp.Key}:");
                    foreach (var info in kvp.Value)
                        sb1.AppendLine(info);
                }
            }

            foreach (var kvp in usedAddresses2)
            {
                if (kvp.Value.Count > 1)
                {
                    sb2.AppendLine($"\nАдрес {kvp.Key}:");
                    foreach (var info in kvp.Value)
                        sb2.AppendLine(info);
                }
            }

            var errors = new List<string>();
            // The repeated-address sections are added to the error list only when at least one
            // address has two or more names.
            var hasDuplicates1 = usedAddresses1.Any(kvp => kvp.Value.Count > 1);
            var hasDuplicates2 = usedAddresses2.Any(kvp => kvp.Value.Count > 1);
            if (hasDuplicates1) errors.Add(sb1.ToString());
            if (hasDuplicates2) errors.Add(sb2.ToString());

            // The group-error sections are added only when their builders grew past the header
            // length.
            var hasGroupErrors1 = (sbGroup1.Length > "[Сервер №1]\nОшибки по наборам данных:\n".Length);
            var hasGroupErrors2 = (sbGroup2.Length > "[Сервер №2]\nОшибки по наборам данных:\n".Length);
            if (hasGroupErrors1) errors.Add(sbGroup1.ToString());
            if (hasGroupErrors2) errors.Add(sbGroup2.ToString());

            // With any error found, the model is first flagged through SetErrorByPrepareToExport
            // and then the full message is shown in one dialog.
            if (errors.Count > 0)
            {
                string message = "Обнаружены ошибки 101/104 сервера:\n\n" + string.Join("\n", errors);
                model.SetErrorByPrepareToExport();
                ErrorModalDialog.ShowExtendedErrorMessage(message);
            }
        }
        void ValidateElement(BindingList<ElritorDIN_Models.TypeAndValue> list, CardDataElementIec config, string elementName, string deviceName, string serverName, int maxGroupCount, HashSet<uint> addressSet, Dictionary<uint, List<string>> addressElementMap, StringBuilder invalidGroupErrors, ref bool hasErrors)
        {
            if (config == null) return;
            var fullElementName = $"{deviceName} {elementName}";

            if (config.ActivityIndicator == 1 && config.ElementAddress != 0)
            {
                if (!addressSet.Add(config.ElementAddress))
                {
                    if (!addressElementMap.ContainsKey(config.ElementAddress))
                        addressElementMap[config.ElementAddress] = new List<string>();
                    addressElementMap[config.ElementAddress].Add(fullElementName);
                }
                else
                {
                    addressElementMap[config.ElementAddress] = new List<string> { fullElementName };
                }

                if (!list.Any(r => r.Value == config.GroupIdentifier))
                    config.GroupIdentifier = 0;

                if (config.ElementTypeIdentifier != 3 && config.GroupIdentifier == 0)
                {
                    invalidGroupErrors.AppendLine($"{fullElementName} – Не выбран набор данных");
                    hasErrors = true;
                }

                if (config.ElementTypeIdentifier != 3 && config.GroupIdentifier > maxGroupCount)
                {
                    invalidGroupErrors.AppendLine($"{fullElementName} – Набор данных {config.GroupIdentifier}, макс допустимый={maxGroupCount}");
                    hasErrors = true;
                }
            }
        }

        /// <summary>
        /// Runs before export. Clearing the three master checkboxes also unchecks every visible
        /// input of those types through CheckSignals. Signals are copied to the IEC-101 servers
        /// before server 0 is pruned and refilled. The device list is rebuilt, validation runs only
        /// when asked, and a final UpdateData refreshes group visibility and bindings.
        /// </summary>
        private void Model_PrepareToExpotrConfig(bool isNeedValidate)
        {
            IsCheckedTS = false;
            IsCheckedTI = false;
            IsCheckedTU = false;
            CopySignals(); // Копирование входных-выходных сигналов из Сервера 104 в Сервер 101/102
            CheckCardElementFromSrvInCli(); // Сброс входных-выходных сигналов на Сервере 101/102 которых нет в конфигурации
            CheckCardElementsFromCliInSrv(); // Заполнение Сервера 104 входными-выходными сигналами по умолчанию
            UpdateList104Server();
            if (isNeedValidate)
                ValidateServers();
            UpdateData();
        }

        // Копирование входных-выходных сигналов из Сервера 104 в Сервер 101/102
        public void CopySignals()
        {

            // Both 101 servers get server 0's collections by reference, not copies, so later edits
            // to server 0's groups also show up in both 101 servers. Nothing is copied while no
            // server exists, and the second 101 server is filled only when it exists.
            if (Iec104Svr.ServerIec104List.Count == 0 || Iec101Svr.ServerIec101List.Count == 0)
                return;
            Iec101Svr.ServerIec101List[0].TSGroup = Iec104Svr.ServerIec104List[0].TSGroup;
            Iec101Svr.ServerIec101List[0].TIGroup = Iec104Svr.ServerIec104List[0].TIGroup;
            Iec101Svr.ServerIec101List[0].TUGroup = Iec104Svr.ServerIec104List[0].TUGroup;

            if (Iec101Svr.ServerIec101List.Count > 1)
            {
                Iec101Svr.ServerIec101List[1].TSGroup = Iec104Svr.ServerIec104List[0].TSGroup;
                Iec101Svr.ServerIec101List[1].TIGroup = Iec104Svr.ServerIec104List[0].TIGroup;
                Iec101Svr.ServerIec101List[1].TUGroup = Iec104Svr.ServerIec104List[0].TUGroup;
            }

            Iec101Svr.ServerIec101List[0].ConfigurationGroup = Iec104Svr.ServerIec104List[0].ConfigurationGroup;
            if (Iec101Svr.ServerIec101List.Count > 1)
                Iec101Svr.ServerIec101List[1].ConfigurationGroup = Iec104Svr.ServerIec104List[0].ConfigurationGroup;
        }

        public void RebuildIDs()
        {
            foreach (var dev in MemoryMaps60870) // Устройства текущего визуализированного списка
            {
            }

        }

        /// <summary>
        /// Same sequence as before export, minus the copy to the IEC-101 servers and the
        /// validation: uncheck, prune, fill in defaults, rebuild the device list, refresh.
        /// </summary>
        private void Model_ParseConfigComplete()
        {
            IsCheckedTS = false;
            IsCheckedTI = false;
            IsCheckedTU = false;
            CheckCardElementFromSrvInCli();       // Сброс входных-выходных сигналов на Сервере 101/102 которых нет в конфигурации
            CheckCardElementsFromCliInSrv();       // Заполнение Сервера 104 входными-выходными сигналами по умолчанию
            UpdateList104Server();
            UpdateData();
        }

        /// <summary>
        /// Takes bits 8–15 of the signal id; e.g. 0x1203 gives 0x12 = 18.
        /// </summary>
        private byte GetModuleNoFromSignalId(uint id)
        {
            return (byte)((id >> 8) & 0xFF);
        }

        /// <summary>
        /// Yields the base module first, then the analog modules, then the discrete ones; yields
        /// nothing when ModuleDIN is null, and is evaluated lazily on each enumeration.
        /// </summary>
        private IEnumerable<ElritorDINModule> EnumerateAllModules()
        {
            if (ModuleDIN == null) yield break;
            if (ModuleDIN.BaseModule != null) yield return ModuleDIN.BaseModule;
            foreach (var m in ModuleDIN.AnalogModules) yield return m;
            foreach (var m in ModuleDIN.DiscreteModules) yield return m;
        }

        /// <summary>
        /// A module matches when UID - 1 + 16 equals the number, so UID 3 matches 18; together with
        /// GetModuleNoFromSignalId, signal 0x1203 maps to the module with UID 3. Returns null when
        /// no module matches.
        /// </summary>
        private ModuleType? GetModuleTypeByUid(byte uid)
        {
            var module = EnumerateAllModules()
                .FirstOrDefault(x => x.UID - 1 + 16 == uid);
            return module?.Type;
        }

        /// <summary>
        /// Picks the data-set group for an analog input from its module's type: 6 for 4AI4AO_KIS, 7
        /// for 8U, and 4 for any other type or when no module is found.
        /// </summary>
        private byte GetAiGroupBySignalId(uint signalId)
        {
            var moduleNo = GetModuleNoFromSignalId(signalId);
            var type = GetModuleTypeByUid(moduleNo);

            if (type == ModuleType.Analog_4AI4AO_KIS)
                return AI_4AI4AO_KIS_DEFAULT.Group;

            if (type == ModuleType.Analog_8U)
                return AI_8U_DEFAULT.Group;

            return AI_DEFAULT.Group; // AI_8I_8TC и другие
        }

        /// <summary>
        /// Collects the signal ids that may stay in the TS list (discrete inputs, discrete outputs,
        /// flexible-logic discrete outputs) and the TI list (analog inputs, analog outputs,
        /// flexible-logic analog outputs). Missing sources are skipped, and both sets are always
        /// created, so an empty configuration gives empty sets rather than null.
        /// </summary>
        private void CollectValidIds(out HashSet<uint> tsValidIds, out HashSet<uint> tiValidIds)
        {
            tsValidIds = new HashSet<uint>();
            tiValidIds = new HashSet<uint>();

            if (DInpExt?.DInputs != null)
                foreach (var di in DInpExt.DInputs)
                    tsValidIds.Add(di.Id);

            if (DOutExt1?.DOutputs != null)
                foreach (var d0 in DOutExt1.DOutputs)
                    tsValidIds.Add(d0.SelfId);

            if (FLByteCode?.DiscreteOutputSignalProps != null)
                foreach (var fldo in FLByteCode.DiscreteOutputSignalProps)
                    tsValidIds.Add(fldo.Id);

            if (AInpExt?.AInputs != null)
                foreach (var ai in AInpExt.AInputs)
                    tiValidIds.Add(ai.Id);

            if (AOutExt?.AOutputs != null)
                foreach (var a0 in AOutExt.AOutputs)
                    tiValidIds.Add(a0.SelfId);

            if (FLByteCode?.AnalogOutputSignalProps != null)
                foreach (var flao in FLByteCode.AnalogOutputSignalProps)
                    tiValidIds.Add(flao.Id);
        }

        /// <summary>
        /// Удаляет из Сервера 0 IEC 101/104 элементы с UniqueSignalIdentifier,
        /// которых нет в нашей конфигурации.
        /// </summary>
        public void CheckCardElementFromSrvInCli()
        {
            // TU ids are gathered here because CollectValidIds covers only TS and TI.
            CollectValidIds(out var tsValidIds, out var tiValidIds);

            var tuValidIds = new HashSet<uint>();
            if (TInpExt?.TInputs != null)
                foreach (var tinp in TInpExt.TInputs)
                    tuValidIds.Add(tinp.Id);

            // Only the first IEC-104 server is pruned; with no server nothing happens.
            if (Iec104Svr?.ServerIec104List != null && Iec104Svr.ServerIec104List.Count > 0)
            {
                var srv = Iec104Svr.ServerIec104List[0];
                // Walking backwards keeps RemoveAt from shifting elements not yet visited.
                // Example: [a, b, c] with b invalid checks c at 2, removes b at 1, then checks a
                // at 0.
                for (int i = srv.TSGroup.Count - 1; i >= 0; i--)
                {
                    var el = srv.TSGroup[i];
                    if (!tsValidIds.Contains(el.UniqueSignalIdentifier))
                        srv.TSGroup.RemoveAt(i);
                }

                for (int i = srv.TIGroup.Count - 1; i >= 0; i--)
                {
                    var el = srv.TIGroup[i];
                    if (!tiValidIds.Contains(el.UniqueSignalIdentifier))
                        srv.TIGroup.RemoveAt(i);
                }

                for (int i = srv.TUGroup.Count - 1; i >= 0; i--)
                {
                    var el = srv.TUGroup[i];
                    if (!tuValidIds.Contains(el.UniqueSignalIdentifier))
                        srv.TUGroup.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// An address counts as taken if any TS, TI or TU element of the server uses it, so one
        /// server never gets two elements at the same address from the default assignment.
        /// </summary>
        private static bool IsIecAddressOccupied(ServerIec104 server, uint address)
        {
            return server.TSGroup.Any(e => e.ElementAddress == address) ||
                   server.TIGroup.Any(e => e.ElementAddress == address) ||
                   server.TUGroup.Any(e => e.ElementAddress == address);
        }

        /// <summary>
        /// Returns the lowest free address in [start, endExclusive), or 0 when the whole block is
        /// taken; e.g. start 1001 with 1001 and 1002 taken gives 1003. Each step scans all three
        /// lists, so the cost grows with their size.
        /// </summary>
        private static uint GetNextFreeIecAddress(ServerIec104 server, ushort start, ushort endExclusive)
        {
            uint addr = start;
            while (addr < endExclusive && IsIecAddressOccupied(server, addr))
                addr++;
            return (addr < endExclusive) ? addr : 0u;
        }

        /// <summary>
        /// The address is computed before the element is added to the server, so callers must add
        /// the element right after this call; otherwise the next call would see the same address as
        /// free and hand it out again.
        /// </summary>
        private void AssignIecDefaults(CardDataElementIec el, ServerIec104 server, IecDefaults def, ushort rangeEndExclusive)
        {
            el.ElementTypeIdentifier = def.ElementType;
            el.ElementAddress = GetNextFreeIecAddress(server, def.AddressStart, rangeEndExclusive);
            el.GroupIdentifier = def.Group;
            el.ActivityIndicator = 0;
        }

        /// <summary>
        /// Fills in defaults on the first IEC-104 server only; with no server nothing is added.
        /// </summary>
        public void CheckCardElementsFromCliInSrv()
        {
            CollectValidIds(out var tsValidIds, out var tiValidIds);

            if (Iec104Svr?.ServerIec104List != null && Iec104Svr.ServerIec104List.Count > 0)
            {
                var server = Iec104Svr.ServerIec104List[0];
                SyncIecServer(server, tsValidIds, tiValidIds);
            }
        }
        /// <summary>
        /// Adds missing elements for every configured signal and gives them defaults. The hash sets
        /// of ids already present turn each membership test into a set lookup. They are updated
        /// after every add, so an id that appears twice in a source list still yields only one
        /// element.
        /// </summary>
        private void SyncIecServer(ServerIec104 server, HashSet<uint> tsValidIds, HashSet<uint> tiValidIds)
        {
            var tsHashServer = server.TSGroup.Select(e => e.UniqueSignalIdentifier).ToHashSet();
            var tiHashServer = server.TIGroup.Select(e => e.UniqueSignalIdentifier).ToHashSet();
            var tuHashServer = server.TUGroup.Select(e => e.UniqueSignalIdentifier).ToHashSet();

            if (DInpExt?.DInputs != null)
            {
                foreach (var id in DInpExt.DInputs.Select(d => d.Id).Where(id => tsValidIds.Contains(id)))
                {
                    if (!tsHashServer.Contains(id))
                    {
                        var el = new CardDataElementIec { UniqueSignalIdentifier = id };
                        // DI elements get addresses from 1001 up to, but not including, the DO
                        // block start 2001, and default group 1.
                        AssignIecDefaults(el, server, DI_DEFAULT, DO_DEFAULT.AddressStart);

                        server.TSGroup.Add(el);
                        tsHashServer.Add(id);
                    }
                }
            }

            if (DOutExt1?.DOutputs != null)
            {
                foreach (var id in DOutExt1.DOutputs.Select(d => d.SelfId).Where(id => tsValidIds.Contains(id)))
                {
                    if (!tsHashServer.Contains(id))
                    {
                        var el = new CardDataElementIec { UniqueSignalIdentifier = id };
                        // DO elements get addresses in 2001–3000 and group 2, still in the TS
                        // list.
                        AssignIecDefaults(el, server, DO_DEFAULT, FLDO_DEFAULT.AddressStart);

                        server.TSGroup.Add(el);
                        tsHashServer.Add(id);
                    }
                }
            }

            if (FLByteCode?.DiscreteOutputSignalProps != null)
            {
                foreach (var id in FLByteCode.DiscreteOutputSignalProps.Select(x => x.Id).Where(id => tsValidIds.Contains(id)))
                {
                    if (!tsHashServer.Contains(id))
                    {
                        var el = new CardDataElementIec { UniqueSignalIdentifier = id };
                        // Flexible-logic discrete outputs get addresses in 3001–4000 and group 3,
                        // also in the TS list.
                        AssignIecDefaults(el, server, FLDO_DEFAULT, AI_DEFAULT.AddressStart);

                        server.TSGroup.Add(el);
                        tsHashServer.Add(id);
                    }
                }
            }

            if (AInpExt?.AInputs != null)
            {
                // New analog inputs are added first with no address or group, so all of them exist
                // before the second pass assigns defaults in module order.
                foreach (var id in AInpExt.AInputs.Select(a => a.Id).Where(tiValidIds.Contains))
                {
                    if (!tiHashServer.Contains(id))
                    {
                        var el = new CardDataElementIec { UniqueSignalIdentifier = id, ElementTypeIdentifier = 2, ActivityIndicator = 0 };
                        server.TIGroup.Add(el);
                        tiHashServer.Add(id);
                    }
                }

                // The second pass orders analog inputs by module number, then by id, so addresses
                // follow the module order; e.g. ids 0x1201 and 0x1101 are handled 0x1101 first
                // (module 17 before 18). Every analog input gets its group from its module type,
                // existing ones included. Only those with address 0 get a new address in 4001–5000
                // and have ActivityIndicator cleared.
                foreach (var id in AInpExt.AInputs.Select(a => a.Id).Where(tiValidIds.Contains).OrderBy(id => GetModuleNoFromSignalId(id)).ThenBy(id => id))//Выстраиваем адреса ТИ по порядку модулей 
                {
                    // First cannot fail here, because the pass above added any id missing from the
                    // TI list.
                    var el = server.TIGroup.First(e => e.UniqueSignalIdentifier == id);

                    el.ElementTypeIdentifier = 2;
                    el.GroupIdentifier = GetAiGroupBySignalId(id);
                    if (el.ElementAddress == 0)
                    {
                        el.ActivityIndicator = 0;
                        el.ElementAddress = GetNextFreeIecAddress(server, AI_DEFAULT.AddressStart, AO_DEFAULT.AddressStart);
                    }
                }
            }

            if (AOutExt?.AOutputs != null)
            {
                foreach (var id in AOutExt.AOutputs.Select(a => a.SelfId).Where(tiValidIds.Contains))
                {
                    if (!tiHashServer.Contains(id))
                    {
                        var el = new CardDataElementIec { UniqueSignalIdentifier = id };
                        // Analog outputs get addresses in 5001–6000 and group 5.
                        AssignIecDefaults(el, server, AO_DEFAULT, FLAO_DEFAULT.AddressStart);

                        server.TIGroup.Add(el);
                        tiHashServer.Add(id);
                    }
                }
            }

            if (FLByteCode?.AnalogOutputSignalProps != null)
            {
                foreach (var id in FLByteCode.AnalogOutputSignalProps.Select(a => a.Id).Where(tiValidIds.Contains))
                {
                    if (!tiHashServer.Contains(id))
                    {
                        var el = new CardDataElementIec { UniqueSignalIdentifier = id };
                        // Flexible-logic analog outputs get addresses in 6001–7000 and group 8.
                        AssignIecDefaults(el, server, FLAO_DEFAULT, SELF_DIAG_DEFAULT.AddressStart);

                        server.TIGroup.Add(el);
                        tiHashServer.Add(id);
                    }
                }
            }

            if (TInpExt?.TInputs != null)
            {
                // TU ids are not checked against a valid set; every configured TU input gets an
                // element with type 3, group id 253 and address 0 when missing.
                foreach (var id in TInpExt.TInputs.Select(t => t.Id))
                {
                    if (!tuHashServer.Contains(id))
                    {
                        var el = new CardDataElementIec
                        {
                            ElementTypeIdentifier = 3,
                            UniqueSignalIdentifier = id,
                            ActivityIndicator = 0,
                            GroupIdentifier = 253
                        };
                        server.TUGroup.Add(el);
                        tuHashServer.Add(id);
                    }
                }

                // Only addresses 1–128 count as used, since TU addresses are handed out in that
                // range only.
                var usedTuAddresses = new HashSet<uint>();
                foreach (var el in server.TUGroup)
                {
                    if (el.ElementAddress != 0 && el.ElementAddress <= 128)
                        usedTuAddresses.Add(el.ElementAddress);
                }

                uint nextTuAddress = 1;
                // Zero-address TU elements get the lowest free address in 1–128, walking the TU
                // inputs in Number order; e.g. with 1 and 2 taken, two new inputs get 3 and 4.
                // Once 128 is passed, the remaining ones keep address 0.
                foreach (var tinp in TInpExt.TInputs.OrderBy(t => t.Number))
                {
                    var el = server.TUGroup.FirstOrDefault(e => e.UniqueSignalIdentifier == tinp.Id);
                    if (el == null) continue;

                    if (el.ElementAddress == 0)
                    {
                        while (usedTuAddresses.Contains(nextTuAddress) && nextTuAddress <= 128)
                            nextTuAddress++;

                        if (nextTuAddress <= 128)
                        {
                            el.ElementAddress = nextTuAddress;
                            usedTuAddresses.Add(nextTuAddress);
                            nextTuAddress++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the device list in a fixed order: a flexible-logic entry first when any
        /// flexible-logic outputs exist, then the base module, analog modules and discrete modules.
        /// SelectedIECDevice and MemoryMaps60870Combo use these positions as indices. Each Add
        /// triggers a filter rebuild through the CollectionChanged handler.
        /// </summary>
        public void UpdateList104Server()
        {
            MemoryMaps60870.Clear();
            var devices = new List<ElritorDINModule>();
            if (FLByteCode.AnalogOutputSignalProps.Count > 0 || FLByteCode.DiscreteOutputSignalProps.Count > 0)
                MemoryMaps60870.Add(new ElritorDIN_Models.IEC60870Server("Гибкая логика"));
            if (ModuleDIN.BaseModule != null)
                devices.Add(ModuleDIN.BaseModule);
            devices.AddRange(ModuleDIN.AnalogModules);
            devices.AddRange(ModuleDIN.DiscreteModules);

            foreach (var device in devices)
                MemoryMaps60870.Add(new ElritorDIN_Models.IEC60870Server(device));

            // Refreshes group visibility and bindings after the new device list is in place.
            UpdateData();
        }

        public void UpdateOffsets()
        {
            foreach (var device in FilteredMemoryMaps60870)
            {
                foreach (var signal in device.MemoryMap60870Inputs)
                {
                }
            }
        }
        //Изменение названий наборов данных
        public void UpdateNamesGroups()
        {
            // The group combo getters build new lists on each read, so raising these notifications
            // is what makes the UI pick up renamed data sets.
            NotifyPropertyChanged(nameof(GroupsComboS1));
            NotifyPropertyChanged(nameof(GroupsComboS2));
        }

        /// <summary>
        /// Checks every module, including the base and discrete ones, for the given type.
        /// </summary>
        private bool HasAnalogModule(ModuleType moduleType)
        {
            return EnumerateAllModules().Any(m => m.Type == moduleType);
        }

        /// <summary>
        /// Combines the two lookups: the bits 8–15 module number of the signal, then the module
        /// with the matching UID.
        /// </summary>
        private ModuleType? GetModuleTypeBySignalId(uint signalId)
        {
            return GetModuleTypeByUid(GetModuleNoFromSignalId(signalId));
        }

        /// <summary>
        /// Returns an empty set when there are no flexible-logic discrete outputs, so callers can
        /// test Count without a null check.
        /// </summary>
        private HashSet<uint> GetFlexibleLogicDiscreteOutputIds()
        {
            if (FLByteCode?.DiscreteOutputSignalProps == null || FLByteCode.DiscreteOutputSignalProps.Count == 0)
                return new HashSet<uint>();

            return new HashSet<uint>(FLByteCode.DiscreteOutputSignalProps.Select(x => x.Id));
        }

        /// <summary>
        /// Same as the discrete variant, for flexible-logic analog outputs.
        /// </summary>
        private HashSet<uint> GetFlexibleLogicAnalogOutputIds()
        {
            if (FLByteCode?.AnalogOutputSignalProps == null || FLByteCode.AnalogOutputSignalProps.Count == 0)
                return new HashSet<uint>();

            return new HashSet<uint>(FLByteCode.AnalogOutputSignalProps.Select(x => x.Id));
        }

        /// <summary>
        /// The analog-input group for a module type is visible when a module of that type exists or
        /// when any configured analog input id maps to such a module.
        /// </summary>
        private bool IsAnalogAiGroupVisible(ServerIec104 server, ModuleType moduleType)
        {
            if (HasAnalogModule(moduleType))
                return true;

            if (AInpExt?.AInputs == null)
                return false;

            var moduleAiIds = new HashSet<uint>(
                AInpExt.AInputs
                    .Where(ai => GetModuleTypeBySignalId(ai.Id) == moduleType)
                    .Select(ai => ai.Id));

            if (moduleAiIds.Count > 0)
                return true;

            return server?.TIGroup != null &&
                   server.TIGroup.Any(e => moduleAiIds.Contains(e.UniqueSignalIdentifier));
        }

        /// <summary>
        /// The analog-output group is visible when a 4AI4AO or 4AI4AO_KIS module exists, or when
        /// any configured analog output id maps to one; with no analog outputs configured it is
        /// hidden unless such a module exists.
        /// </summary>
        private bool IsAoGroupVisible(ServerIec104 server)
        {
            if (HasAnalogModule(ModuleType.Analog_4AI4AO) || HasAnalogModule(ModuleType.Analog_4AI4AO_KIS))
                return true;

            if (AOutExt?.AOutputs == null || !AOutExt.AOutputs.Any())
                return false;

            var moduleAoIds = new HashSet<uint>(
                AOutExt.AOutputs
                    .Where(ao =>
                    {
                        var type = GetModuleTypeBySignalId(ao.SelfId);
                        return type == ModuleType.Analog_4AI4AO || type == ModuleType.Analog_4AI4AO_KIS;
                    })
                    .Select(ao => ao.SelfId));

            if (moduleAoIds.Count > 0)
                return true;

            return server?.TIGroup != null &&
                   server.TIGroup.Any(e => moduleAoIds.Contains(e.UniqueSignalIdentifier));
        }

        /// <summary>
        /// The flexible-logic discrete group is visible whenever flexible-logic discrete outputs
        /// are configured.
        /// </summary>
        private bool IsFldoGroupVisible(ServerIec104 server)
        {
            var fldoIds = GetFlexibleLogicDiscreteOutputIds();
            if (fldoIds.Count > 0)
                return true;

            return server?.TSGroup != null &&
                   server.TSGroup.Any(e => fldoIds.Contains(e.UniqueSignalIdentifier));
        }

        /// <summary>
        /// The flexible-logic analog group is visible whenever flexible-logic analog outputs are
        /// configured.
        /// </summary>
        private bool IsFlaoGroupVisible(ServerIec104 server)
        {
            var flaoIds = GetFlexibleLogicAnalogOutputIds();
            if (flaoIds.Count > 0)
                return true;

            return server?.TIGroup != null &&
                   server.TIGroup.Any(e => flaoIds.Contains(e.UniqueSignalIdentifier));
        }

        /// <summary>
        /// Decides each data set's visibility from its id, and the ids match the Group values in
        /// the IecDefaults table: 1 and 2 always, 3 for flexible-logic discrete, 4, 6 and 7 for
        /// analog inputs by module type, 5 for analog outputs and 8 for flexible-logic analog. Any
        /// other id is visible. Since ids are renumbered by position, a set's visibility follows
        /// its place in the list.
        /// </summary>
        public void UpdateConfigurationGroupVisibility()
        {
            if (Iec104Svr?.ServerIec104List == null)
                return;

            foreach (var server in Iec104Svr.ServerIec104List)
            {
                foreach (var group in server.ConfigurationGroup)
                {
                    bool isVisible;

                    switch (group.GroupIdentifier)
                    {
                        case 1:
                        case 2:
                            isVisible = true;
                            break;

                        case 3:
                            isVisible = IsFldoGroupVisible(server);
                            break;

                        case 4:
                            isVisible = IsAnalogAiGroupVisible(server, ModuleType.Analog_4AI4AO);
                            break;

                        case 5:
                            isVisible = IsAoGroupVisible(server);
                            break;

                        case 6:
                            isVisible = IsAnalogAiGroupVisible(server, ModuleType.Analog_4AI4AO_KIS);
                            break;

                        case 7:
                            isVisible = IsAnalogAiGroupVisible(server, ModuleType.Analog_8U);
                            break;

                        case 8:
                            isVisible = IsFlaoGroupVisible(server);
                            break;

                        default:
                            isVisible = true;
                            break;
                    }

                    group.IsVisibleInSettings = isVisible;
                }
            }
        }

        // Метод  управлением отображения в Мемориных карт по типу ID
        public void UpdatePickedSignal()
        {
            // Works on the full device list, not the filtered view. For 0 it sets the device-level
            // check on every device that has at least one input. For any other value it checks
            // inputs whose element type equals PickedSignal and unchecks the rest, so -1 unchecks
            // every input.
            foreach (var server in MemoryMaps60870)
            {
                foreach (var signal in server.MemoryMap60870Inputs)
                {
                    if (PickedSignal == 0)
                        server.IsChecked_Device = true; // для всех
                    else
                        if (signal.CardDataElement.ElementTypeIdentifier == PickedSignal)
                            signal.IsChecked = true; // Для отмеченного типа
                    else
                        signal.IsChecked = false;
                }
            }
        }

        // Метод очистки дубликатов в памяти
        private void CleanDuplicates(ObservableCollection<CardDataElementIec> collection)
        {
            var distinctList = collection
                .GroupBy(e => e.UniqueSignalIdentifier)
                .Select(g => g.First())
                .ToList();

            collection.Clear();
            foreach (var item in distinctList)
                collection.Add(item);
        }

        // Новый метод проверки сигналов в соответствующих группах (должен быть один сигнал на сигнал в группах) в серверах
        public void CheckCardDataElementInServer(HashSet<uint> hashSet, HashSet<uint> hashSetSrv1, uint id, byte type, ServerIec101 srv0, ServerIec101 srv1)
        {
            if (!hashSet.Contains(id))
            {
                var element = new CardDataElementIec(id, type);
                srv0.AddToGroup(type, element);
            }
            if (srv1 != null)
            {
                if (!hashSetSrv1.Contains(id))
                {
                    var element = new CardDataElementIec(id, type);
                    srv1.AddToGroup(type, element);
                }
            }
        }
        /// <summary>
        /// Adds a new element with the given id and type to the first server when the id is not in
        /// hashSet, and to the second server when one is given and the id is not in hashSetSrv1.
        /// Neither set is updated here, so the caller must add the id itself before calling again
        /// with the same id, or a second element is created.
        /// </summary>
        public void CheckCardDataElementInServer(HashSet<uint> hashSet, HashSet<uint> hashSetSrv1, uint id, byte type, ServerIec104 srv0, ServerIec104 srv1)
        {
            if (!hashSet.Contains(id))
            {
                var element = new CardDataElementIec(id, type);
                srv0.AddToGroup(type, element);
            }
            if (srv1 != null)
            {
                if (!hashSetSrv1.Contains(id))
                {
                    var element = new CardDataElementIec(id, type);
                    srv1.AddToGroup(type, element);
                }
            }
        }

        //Методы для очистки столбцов на вкладке наборы данных
        public ICommand CleanColumnDataSetsCommand { get; }
        /// <summary>
        /// Expects "serverIndex_column", e.g. "0_3" zeroes the sporadic-transmission ASDU type of
        /// every data set on server 0. "1_All" asks for confirmation and then resets server 1's
        /// data sets to their defaults. A non-numeric index does nothing. An unknown column changes
        /// no field, but each data set still gets UpdateData.
        /// </summary>
        public void OnCleanColumnDataSetsCommandExecuted(object p)
        {
            if (p is string cleanSettings)
            {
                var nameSettings = cleanSettings.Split('_');
                if (!int.TryParse(nameSettings[0], out int index))
                    return;
                string typeDSS = nameSettings[1];
                if (typeDSS == "All" && !ErrorModalDialog.ShowYesNoMessage("Вы уверены что хотите сбросить значения на стандартные?", "Да", "Нет"))
                    return;

                foreach (ConfigurationGroup group in Iec104Svr.ServerIec104List[index].ConfigurationGroup)
                {
                    switch (typeDSS)
                    {
                        case "1":
                            group.CyclicTransmissionASDUType = 0;
                            break;
                        case "2":
                            group.BackgroundScanningASDUType = 0;
                            break;
                        case "3":
                            group.SporadicTransmissionASDUType = 0;
                            break;
                        case "4":
                            group.GeneralSurveyASDUType = 0;
                            break;
                        case "5":
                            group.GroupSurveyASDU = 0;
                            break;
                        case "6":
                            group.GroupSurveyASDUType = 0;
                            break;
                        case "7":
                            group.CounterSurveyASDUType = 0;
                            break;
                        case "8":
                            group.CounterGroupSurveyASDU = 0;
                            break;
                        case "9":
                            group.CounterGroupSurveyASDUType = 0;
                            break;
                        case "All":
                            group.ResetToDefaultDataSets();
                            break;
                    }
                    group.UpdateData();
                }
            }
        }

        /// <summary>
        /// Group visibility is recomputed first so that the notifications that follow show current
        /// values; the null-name notification is followed by named ones for the selection
        /// properties.
        /// </summary>
        public void UpdateData()
        {
            UpdateConfigurationGroupVisibility();
            NotifyPropertyChanged(null);
            NotifyPropertyChanged(nameof(SelectedIECDevice));
            NotifyPropertyChanged(nameof(SelectedGroupServer1));
            NotifyPropertyChanged(nameof(SelectedGroupServer2));
            NotifyPropertyChanged(nameof(GroupIndefierS1));
            NotifyPropertyChanged(nameof(GroupIndefierS2));
        }
    }
}
