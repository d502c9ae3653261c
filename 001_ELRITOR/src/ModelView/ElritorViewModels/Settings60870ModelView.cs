/*
 * Backs a WPF settings view for up to two paired IEC-101/104 server slots, kept as parallel lists
 * in Iec101Svr and Iec104Svr. It builds one device container per client device in MemoryMaps60870:
 * Modbus devices, IEC-101 client devices, and optional extra-module and flexible-logic entries. A
 * filtered copy of that list, FilteredMemoryMaps60870, is what the user sees and what bulk
 * commands act on. Model events trigger a fixed sequence: server signal entries whose client
 * source is gone are removed, entries for new client signals are added, then the device list is
 * rebuilt and refiltered. For export it also forces two server pairs, copies collections between
 * the 101 and 104 lists, renumbers identifiers and can validate addresses and data-set groups,
 * reporting errors in a dialog.
 */
using ELRITOR.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Configuration.Sections;
using ELRITOR.Dialogs;
using ELRITOR.Model.HibiscusModels;
using ELRITOR.Model.BaseModels;
using System.Collections.ObjectModel;
using System.ComponentModel;
using ELRITOR.Command;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Collections.Specialized;
using NLog;
using DeviceConfiguration.Sections;
using ELRITOR.Control;
using System.Security.AccessControl;
using ELRITOR.Helpers;
using System.Windows.Interop;
namespace ELRITOR.ModelView.ElritorViewModels
{
    /// <summary>
    /// All device data comes from the object returned by DeviceModel.GetInstans(), reached through
    /// the model property. This class adds filter state, bulk-edit inputs and the two derived
    /// device lists on top of it. NotifyPropertyChanged, inherited from Model.Notifier, is what
    /// keeps the bindings current after each setter and rebuild.
    /// </summary>
    public class Settings60870ModelView : Model.Notifier
    {
        #region Fields

        /// <summary>
        /// Signal type used for bulk checking in UpdatePickedSignal. The initial value is -1. A
        /// value of 0 checks every device that has inputs, and any other value checks exactly those
        /// inputs whose server-1 element type equals it.
        /// </summary>
        int pickedSignal = -1;
        private bool isCheckedTS;
        private bool isCheckedTI;
        private bool isCheckedTU;
        private uint startAddress = 0;
        private byte typeSignal = 0; // Тип группы сигналов(СУИ ТС/СУВ ТИ/СДЕЗ ТУ)
        /// <summary>
        /// Number of data sets AddDataSetCommand tries to append per call. The loop can stop early
        /// when the server reaches its 64-set cap.
        /// </summary>
        private int countToAdd = 1;
        private uint minValueS1 = 0; // Минимальное значение диапазона адресов
        private string rangeS1 = "0-4294967295"; // Строка диапазона адресов
        private uint minValueS2 = 0; // Минимальное значение диапазона адресов
        private string rangeS2 = "0-4294967295"; // Строка диапазона адресов
        /// <summary>
        /// Tab index last passed to RebuildCardData. It starts at -1, so the first call with index
        /// 2 counts as a change and runs the server synchronisation.
        /// </summary>
        public int selectedIndex = -1;
        private byte groupIndefierS1 = 0;
        private byte groupIndefierS2 = 0;
        /// <summary>
        /// Per-type address offsets between server 1 and server 2, one field each for TS, TI and
        /// TU, matching element types 1, 2 and 3. ChangeAddress, SetStartAddress and UpdateOffsets
        /// add the offset to a server-1 address to get the server-2 address.
        /// </summary>
        private uint offsetTS = 0;
        private uint offsetTI = 0;
        private uint offsetTU = 0;
        private uint maxValueS1 = 4294967295; // Максимальное значение диапазона адресов
        private uint maxValueS2 = 4294967295; // Максимальное значение диапазона адресов
        /// <summary>
        /// In ApplyFilters, -1 means all devices, matching the "Все" entry of MemoryMaps60870Combo,
        /// which also carries -1. An index outside the list yields an empty filtered list.
        /// </summary>
        private int selectedIECDevice = -1; // Выбранное IEC-устройство
        /// <summary>
        /// In ApplyFilters, 65 is treated like -1, meaning no group filter for that server. The
        /// "Все" entries of the WithAll combo lists carry this same value.
        /// </summary>
        private int selectedGroupServer1 = 65; // Выбранная группа (по умолчанию "Все")
        private int selectedGroupServer2 = 65; // Выбранная группа (по умолчанию "Все")
        /// <summary>
        /// ApplyFilters rebuilds this display list from scratch. Each item is a new IEC60870Server
        /// holding the same input row objects as the matching device in MemoryMaps60870, so edits
        /// made through it change the full list as well. The bulk commands iterate this list, so
        /// they touch only rows the filters let through.
        /// </summary>
        public ObservableCollection<IEC60870Server> FilteredMemoryMaps60870 { get; } = new ObservableCollection<IEC60870Server>();
        /// <summary>
        /// Full device list, cleared and refilled by UpdateListModbusServer. The constructor
        /// attaches a CollectionChanged handler to it that reruns ApplyFilters after each add,
        /// remove or clear.
        /// </summary>
        private ObservableCollection<IEC60870Server> memoryMaps60870 = new ObservableCollection<IEC60870Server>();
        public string[] CardDataElementList { get; } = new string[4] { "Все", "Все ТС", "Все ТИ", "Все ТУ" }; // Содержимое юоох LVL1

        /// <summary>
        /// DeviceModel.GetInstans() is called on every access. All the shortcut properties below,
        /// such as Iec101Svr, Iec104Svr, ModbusCli and FLByteCode, read through this call.
        /// </summary>
        public DeviceModel model  => DeviceModel.GetInstans();
        public DevInfo DevInfo => model.DevInfo;
        public Iec101Cli Iec101Cli => model.Iec101Cli;
        public ModbusCli ModbusCli => model.ModbusCli;
        public Iec101Svr Iec101Svr => model.Iec101Svr;
        public Iec104Svr Iec104Svr => model.Iec104Svr;
        public DInpExt DInpExt1 => model.DInpExt1;
        public DOutExt DOutExt1 => model.DOutExt1;
        public AInpExt AInpExt1 => model.AInpExt1;
        public AOutExt AOutExt1 => model.AOutExt1;
        public FLByteCode FLByteCode => model.FLByteCode;
        
        /// <summary>
        /// Each of the three type checkboxes stores its flag before calling CheckSignals, because
        /// CheckSignals reads the property back. The reverse order would push the old value onto
        /// the rows. The notification is raised after the rows have been updated.
        /// </summary>
        public bool IsCheckedTS 
        {
            get => isCheckedTS;
            set
            {
                isCheckedTS = value;
                CheckSignals();
                NotifyPropertyChanged("IsCheckedTS");
            }
        }
        
        public bool IsCheckedTI 
        {
            get => isCheckedTI;
            set
            {
                isCheckedTI = value;
                CheckSignals();
                NotifyPropertyChanged("IsCheckedTI");
            }
        }

        public bool IsCheckedTU
        {
            get => isCheckedTU;
            set
            {
                isCheckedTU = value;
                CheckSignals();
                NotifyPropertyChanged("IsCheckedTU");
            }
        }

        /// <summary>
        /// Copies each type checkbox onto the IsChecked flag of every filtered input whose server-1
        /// element type is 1 (TS), 2 (TI) or 3 (TU). Inputs of any other type keep their flag. Rows
        /// hidden by the current filters are not touched, so a filter change after checking leaves
        /// hidden rows as they were.
        /// </summary>
        public void CheckSignals()
        {
            foreach (IEC60870Server device in FilteredMemoryMaps60870)
            {
                foreach (var memoryMap in device.MemoryMap60870Inputs)
                {
                    switch (memoryMap.CardDataElementServ1.ElementTypeIdentifier)
                    {
                        case 1:
                            memoryMap.IsChecked = IsCheckedTS;
                            break;
                        case 2:
                            memoryMap.IsChecked = IsCheckedTI;
                            break;
                        case 3:
                            memoryMap.IsChecked = IsCheckedTU;
                            break;
                    }
                }
            }
        }

        // Заполнение группы сигналов
        public BindingList<TypeAndValue> GroupsComboS1
        {
            get
            {
                BindingList<TypeAndValue> temp = new BindingList<TypeAndValue>();
                // The list is rebuilt from server 0's ConfigurationGroup on every get, one entry
                // per data set with its name and GroupIdentifier. Bindings therefore see new data
                // sets only after a change notification, for example from UpdateNamesGroups or
                // UpdateData. With no 104 server the list is empty.
                if (model.Iec104Svr.ServerIec104List.Count > 0)
                    foreach (var item in model.Iec104Svr.ServerIec104List[0].ConfigurationGroup)
                    {
                        temp.Add(new TypeAndValue() { DisplayName = item.GroupName, Value = item.GroupIdentifier });
                    }
                return temp;
            }
        }

        public BindingList<TypeAndValue> GroupsComboS2
        {
            get
            {
                BindingList<TypeAndValue> temp = new BindingList<TypeAndValue>();
                // Filled only when exactly two 104 servers exist. Otherwise the server-2 group
                // list, and the filter list derived from it, contain nothing besides the "Все"
                // entry added below.
                if (model.Iec104Svr.ServerIec104List.Count == 2)
                    foreach (var item in model.Iec104Svr.ServerIec104List[1].ConfigurationGroup)
                    {
                        temp.Add(new TypeAndValue() { DisplayName = item.GroupName, Value = item.GroupIdentifier });
                    }
                return temp;
            }
        }
        
        // Заполнение группы сигналов для фильтра
        public BindingList<TypeAndValueWithNoPicked> GroupsComboS1WithAll
        {
            get
            {
                BindingList<TypeAndValueWithNoPicked> temp = new BindingList<TypeAndValueWithNoPicked>();
                // The leading "Все" entry carries 65, the same value as the default
                // selectedGroupServer1. A fresh view therefore shows it selected, and ApplyFilters
                // skips the server-1 group test. The other entries copy the data sets of
                // GroupsComboS1 in order.
                temp.Add(new TypeAndValueWithNoPicked() { DisplayName = "Все", Value = 65 });
                foreach (var item in GroupsComboS1)
                {
                    temp.Add(new TypeAndValueWithNoPicked() { DisplayName = item.DisplayName, Value = item.Value });
                }
                return temp;
            }
        }

        // Заполнение группы сигналов для фильтра
        public BindingList<TypeAndValueWithNoPicked> GroupsComboS2WithAll
        {
            get
            {
                BindingList<TypeAndValueWithNoPicked> temp = new BindingList<TypeAndValueWithNoPicked>();
                // Same construction for server 2: a "Все" entry with 65, followed by the data sets
                // of GroupsComboS2, which is empty unless two 104 servers exist.
                temp.Add(new TypeAndValueWithNoPicked() { DisplayName = "Все", Value = 65 });
                foreach (var item in GroupsComboS2)
                {
                    temp.Add(new TypeAndValueWithNoPicked() { DisplayName = item.DisplayName, Value = item.Value });
                }
                return temp;
            }
        }

        public int PickedSignal
        {
            get
            {
                return pickedSignal;
            }
            set
            {
                // The field is set before UpdatePickedSignal runs, because that method reads
                // pickedSignal directly.
                pickedSignal = value;
                UpdatePickedSignal();
                NotifyPropertyChanged("PickedSignal");
            }
        }

        public uint StartAddress
        {
            get
            {
                return startAddress;
            }
            set
            {
                // StartAddress is the first address given by SetStartAddress to the first checked,
                // enabled row on each server. Changing it does not reassign anything until the
                // command runs.
                startAddress = value;
                NotifyPropertyChanged("StartAddress");
            }
        }

        public int CountToAdd
        {
            get
            {
                return countToAdd;
            }
            set
            {
                countToAdd = value;
                NotifyPropertyChanged("CountToAdd");
            }
        }

        public int SelectedIECDevice
        {
            get => selectedIECDevice;
            set
            {
                // Stored and notified, then ApplyFilters rebuilds the filtered list for the new
                // device index. UpdateListModbusServer writes the field directly instead, so that
                // filtering runs only once there.
                selectedIECDevice = value;
                NotifyPropertyChanged("SelectedIECDevice");
                ApplyFilters();
            }
        }

        public byte TypeSignal
        {
            get => typeSignal; // Тип группы сигналов(СУИ ТС/СУВ ТИ/СДЕЗ ТУ)
            set
            {
                // A value of 0 turns the type filter off. Values 1, 2 and 3 select the identifier
                // low-byte sets tested in ApplyFilters, and any other value lets every input
                // through.
                typeSignal = value;
                NotifyPropertyChanged("TypeSignal");
                ApplyFilters();
            }
        }

        public int SelectedGroupServer1
        {
            get => selectedGroupServer1;
            set
            {
                // Each group setter immediately refilters. ClearDataSet commands call ApplyFilters
                // once more after it.
                selectedGroupServer1 = value;
                NotifyPropertyChanged("SelectedGroupServer1");
                ApplyFilters();
            }
        }

        public int SelectedGroupServer2
        {
            get => selectedGroupServer2;
            set
            {
                selectedGroupServer2 = value;
                NotifyPropertyChanged("SelectedGroupServer2");
                ApplyFilters();
            }
        }

        public string RangeS1
        {
            get => rangeS1; // Строка диапазона адресов
            set
            {
                rangeS1 = value;
                NotifyPropertyChanged("RangeS1");
                // ParseRange reparses both range strings, not only this one. ApplyFilters then
                // runs with the updated bounds.
                ParseRange();
                ApplyFilters();
            }
        }

        /// <summary>
        /// The setter is private, so only ParseRange changes the bounds, which keeps them in step
        /// with the range strings.
        /// </summary>
        public uint MinValueS1
        {
            get => minValueS1; // Минимальное значение диапазона адресов
            private set
            {
                minValueS1 = value;
                NotifyPropertyChanged("MinValueS1");
            }
        }

        public uint MaxValueS1
        {
            get => maxValueS1; // Максимальное значение диапазона адресов
            private set
            {
                maxValueS1 = value;
                NotifyPropertyChanged("MaxValueS1");
            }
        }

        public string RangeS2
        {
            get => rangeS2; // Строка диапазона адресов
            set
            {
                rangeS2 = value;
                NotifyPropertyChanged("RangeS2");
                ParseRange();
                ApplyFilters();
            }
        }

        public uint MinValueS2
        {
            get => minValueS2; // Минимальное значение диапазона адресов
            private set
            {
                minValueS2 = value;
                NotifyPropertyChanged("MinValueS2");
            }
        }

        public uint MaxValueS2
        {
            get => maxValueS2; // Максимальное значение диапазона адресов
            private set
            {
                maxValueS2 = value;
                NotifyPropertyChanged("MaxValueS2");
            }
        }

        /// <summary>
        /// Turns each "min-max" string into numeric bounds. Example: "10 - 20" splits into "10 "
        /// and " 20", which trim and parse to 10 and 20, giving bounds 10..20. A null or empty
        /// string, or one that does not split into exactly two parts on '-', leaves the previous
        /// bounds unchanged.
        /// </summary>
        private void ParseRange()
        {
            if (!string.IsNullOrEmpty(RangeS1))
            {
                var parts = RangeS1.Split('-');
                if (parts.Length == 2)
                {
                    // Both parts must parse as uint, and the minimum must not exceed the maximum.
                    // A negative number or text fails the parse and takes the reset branch.
                    if (uint.TryParse(parts[0].Trim(), out uint min) && uint.TryParse(parts[1].Trim(), out uint max) && IsValidRange(min, max))
                    {
                        MinValueS1 = min;
                        MaxValueS1 = max;
                    }
                    else
                    {
                        MinValueS1 = 0;
                        MaxValueS1 = 0;
                        // On failure the bounds are zeroed, then the default string is assigned
                        // through the setter, which calls ParseRange again. That string parses to
                        // 0..4294967295, so the recursion ends after one level and the final
                        // bounds cover the whole uint range. Example: "20-10" fails min <= max and
                        // ends as 0..4294967295.
                        RangeS1 = "0-4294967295";
                    }
                }
            }

            if (!string.IsNullOrEmpty(RangeS2))
            {
                var parts = RangeS2.Split('-');
                if (parts.Length == 2)
                {
                    if (uint.TryParse(parts[0].Trim(), out uint min) && uint.TryParse(parts[1].Trim(), out uint max) && IsValidRange(min, max))
                    {
                        MinValueS2 = min;
                        MaxValueS2 = max;
                    }
                    else
                    {
                        MinValueS2 = 0;
                        MaxValueS2 = 0;
                        RangeS2 = "0-4294967295";
                    }
                }
            }
        }

        /// <summary>
        /// For uint arguments the bound checks always pass, so only the parse step and the
        /// requirement that min is not greater than max reject input.
        /// </summary>
        private bool IsValidRange(uint min, uint max)
        {
            return min >= 0 && min <= uint.MaxValue && max >= 0 && max <= uint.MaxValue && min <= max;
        }

        public ICommand ClearFiltresCommand { get; }

        /// <summary>
        /// Resets every filter to its default: all devices (-1), no type filter (0), group 65 on
        /// both servers, and full address ranges. Each setter already reruns ApplyFilters and the
        /// range setters reparse the bounds, so the final call only repeats the filtering once all
        /// state is settled.
        /// </summary>
        private void OnClearFiltresCommandExecuted(object p)
        {
            SelectedIECDevice = -1;
            TypeSignal = 0;
            SelectedGroupServer1 = 65;
            SelectedGroupServer2 = 65;
            RangeS1 = "0-4294967295";
            RangeS2 = "0-4294967295";

            ApplyFilters();
        }

        public ICommand ClearDataSet1Command { get; }

        /// <summary>
        /// Resets only the server-1 group filter to the 65 value. The other filters keep their
        /// settings.
        /// </summary>
        private void OnClearDataSet1CommandExecuted(object p)
        {
            SelectedGroupServer1 = 65;

            ApplyFilters();
        }
        public ICommand ClearDataSet2Command { get; }

        /// <summary>
        /// Same reset for the server-2 group filter.
        /// </summary>
        private void OnClearDataSet2CommandExecuted(object p)
        {
            SelectedGroupServer2 = 65;

            ApplyFilters();
        }

        public ICommand ClearSelectedDeviceCommand { get; }

        /// <summary>
        /// Returns the device filter to -1, so every device passes again. The other filters are
        /// kept.
        /// </summary>
        private void OnClearSelectedDeviceCommandExecuted(object p)
        {
            SelectedIECDevice = -1;

            ApplyFilters();
        }

        /// <summary>
        /// Rebuilt on every get: a "Все" entry with -1 comes first, then one entry per device whose
        /// Value is its index in MemoryMaps60870. Because indices can shift when the list is
        /// rebuilt, UpdateListModbusServer raises this property's notification after restoring the
        /// selection.
        /// </summary>
        public ObservableCollection<TypeAndValueWithNoPicked> MemoryMaps60870Combo
        {
            get
            {
                var list = new ObservableCollection<TypeAndValueWithNoPicked> { new TypeAndValueWithNoPicked() { DisplayName = "Все", Value = -1 } };

                for (int i = 0; i < MemoryMaps60870.Count; i++)
                {
                    list.Add(new TypeAndValueWithNoPicked() { DisplayName = MemoryMaps60870[i].Name, Value = i });
                }
                return list;
            }
        }

        /// <summary>
        /// Rebuilds FilteredMemoryMaps60870 from MemoryMaps60870. An input passes when both its
        /// addresses lie inside their ranges, its groups match any active group filters, and its
        /// identifier fits the type filter. The first failed test skips it. Devices left with no
        /// passing input are left out of the result.
        /// </summary>
        private void ApplyFilters()
        {

            FilteredMemoryMaps60870.Clear();

            IEnumerable<IEC60870Server> selectedSerwers;
            // -1 selects all devices, an index within the list selects just that device, and any
            // other value, such as a stale index, selects none.
            if (SelectedIECDevice == -1)
                selectedSerwers = MemoryMaps60870;
            else
            if (SelectedIECDevice >= 0 && SelectedIECDevice < MemoryMaps60870.Count)
                selectedSerwers = new IEC60870Server[] { MemoryMaps60870[SelectedIECDevice] };
            else
                selectedSerwers = Enumerable.Empty<IEC60870Server>();

            foreach (var iecDevice in selectedSerwers)
            {
                var filteredInputs = new List<MemoryMaps60870Input>();

                // Each input is tested against the current fields in a fixed order: address
                // ranges, then groups, then signal type.
                foreach (var input in iecDevice.MemoryMap60870Inputs)
                {
                    // 1. Проверка диапазона адресов
                    if (input.AddressServer1 < MinValueS1 || input.AddressServer1 > MaxValueS1)
                        continue;
                    // Both servers' ranges must hold. With the default bounds 0..4294967295, every
                    // uint address passes.
                    if (input.AddressServer2 < MinValueS2 || input.AddressServer2 > MaxValueS2)
                        continue;

                    // 2. Группа (любой сервер)
                    if (SelectedGroupServer1 != 65 && SelectedGroupServer1 != -1)
                    {
                        // The test applies only when the filter is neither 65 nor -1. Example:
                        // SelectedGroupServer1 = 3 drops any input whose GroupServer1 is not 3,
                        // while SelectedGroupServer2 = 65 leaves server 2 unchecked.
                        if (input.GroupServer1 != SelectedGroupServer1)                            
                            continue;
                    }
                    if (SelectedGroupServer2 != 65 && SelectedGroupServer2 != -1)
                    {
                        if (input.GroupServer2 != SelectedGroupServer2)
                            continue;
                    }

                    // 3. Тип сигнала (ТС/ТИ/ТУ)
                    if (TypeSignal != 0)
                    {
                        // Only the low byte of the server-1 unique identifier is compared.
                        // Example: an identifier ending in 0x12 passes type 2, one ending in 0x14
                        // passes type 1, and one ending in 0x16 passes type 3. TypeSignal values
                        // other than 1, 2 and 3 apply no test.
                        uint elementTypeIdentifier = input.CardDataElementServ1.UniqueSignalIdentifier & 0xFF;

                        // Фильтр для TypeSignal
                        if (TypeSignal == 1) // ТС
                        {
                            if (elementTypeIdentifier != 0x11 && elementTypeIdentifier != 0x14) // 17 и 20
                                continue;
                        }
                        else if (TypeSignal == 2) // ТИ
                        {
                            if (elementTypeIdentifier != 0x12) // 18
                                continue;
                        }
                        else if (TypeSignal == 3) // ТУ
                        {
                            if (elementTypeIdentifier != 0x13 && elementTypeIdentifier != 0x15 && 
                                elementTypeIdentifier != 0x16 && elementTypeIdentifier != 0x17 && elementTypeIdentifier != 0x18) 
                                // 19, 21, 22, 23, 24
                                continue;
                        }
                    }

                    filteredInputs.Add(input);
                }

                // Devices with no surviving inputs are dropped, so a selected device that matches
                // nothing vanishes from the view instead of showing empty.
                if (filteredInputs.Count > 0)
                {
                    // A new container named after the source device holds the filtered rows; the
                    // rows themselves are the original objects. IsNotExpanded starts true when a
                    // specific device is selected and false when all devices are shown.
                    var newItem = new IEC60870Server(iecDevice.Name)
                    {
                        MemoryMap60870Inputs = new ObservableCollection<MemoryMaps60870Input>(filteredInputs),
                        IsNotExpanded = SelectedIECDevice != -1
                    };

                    FilteredMemoryMaps60870.Add(newItem);
                }
            }
            // With fewer than three devices in the result, IsNotExpanded is set true on each of
            // them, whatever the device selection.
            if (FilteredMemoryMaps60870.Count < 3)
            {
                foreach (var iecDevice in FilteredMemoryMaps60870)
                {
                    iecDevice.IsNotExpanded = true;
                }
            }
        }

        /// <summary>
        /// Runs for every change to MemoryMaps60870, including the Clear and each Add inside
        /// UpdateListModbusServer, so the filtered list is rebuilt once per change. Each added
        /// device gets an accept-all filter on the default collection view of its inputs before
        /// refiltering.
        /// </summary>
        private void MemoryMaps60870_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (IEC60870Server newItem in e.NewItems)
                {
                    // GetDefaultView can return null, and only a non-null view gets the filter.
                    var view = CollectionViewSource.GetDefaultView(newItem.MemoryMap60870Inputs);

                    if (view != null)
                    {
                        view.Filter = _ => true;
                    }
                }
            }

            // Обновляем фильтрованную коллекцию
            ApplyFilters();
        }


        public ICommand AddDataSetCommand { get; set; }

        /// <summary>
        /// The parameter must be a ServerIec104; anything else does nothing. Up to CountToAdd new
        /// data sets are appended, and once the server holds 64 one error is shown and the loop
        /// stops. Example: with 62 sets and CountToAdd 5, two are added and the message appears on
        /// the third pass. Renumbering then runs for both servers.
        /// </summary>
        private void OnAddDataSetCommandExecuted(object p)
        {
            if (p is ServerIec104 server) 
            {
                for (int i = 0; i < CountToAdd; i++)
                {
                    if(server.ConfigurationGroup.Count < 64)
                        server.ConfigurationGroup.Add(new ConfigurationGroup());
                    else
                    {
                        ErrorModalDialog.ShowErrorMessage("Максимальное кол-во наборов данных - 64");
                        break;
                    }
                }
                // New sets are numbered from their position, so the two just added in the example
                // above get ids 63 and 64.
                ReCountConfigurationGroups();
            }
        }


        /// <summary>
        /// Gives each server's data sets consecutive GroupIdentifier values from 1 in list order,
        /// so ids follow positions after adds and deletes. Example: deleting the second of sets 1,
        /// 2, 3 leaves ids 1, 2. With at most 64 sets per server, as AddDataSet enforces, the byte
        /// counter stays in range.
        /// </summary>
        private void ReCountConfigurationGroups()
        {
            foreach (var t in Iec104Svr.ServerIec104List)
            {
                byte n = 1;
                foreach (var i in t.ConfigurationGroup)
                {
                    i.GroupIdentifier = n;
                    n++;
                }
            }
        }

        public ICommand DeleteConfigurationGroupCommand { get; set; }

        /// <summary>
        /// The parameter must be a ConfigurationGroup. Server 0's list is tried first, then server
        /// 1's list if the set was not there.
        /// </summary>
        private void OnDeleteConfigurationGroupCommandExecuted(object p)
        {
            if(p is ConfigurationGroup s) 
            {
                bool isDeleted = Iec104Svr.ServerIec104List[0].ConfigurationGroup.Remove(s);

                if (!isDeleted)
                    Iec104Svr.ServerIec104List[1].ConfigurationGroup.Remove(s);

                // Renumbering closes the gap left by the removed set, so ids stay consecutive and
                // the group combo lists built from them stay in step.
                ReCountConfigurationGroups();
            }
        }

        public ICommand DeleteConfigurationGroupFromServerCommand { get; set; }

        /// <summary>
        /// After a yes/no confirmation, empties the data-set list of the given server. The
        /// renumbering that follows changes nothing for the emptied server and leaves the other
        /// server's ids as they were.
        /// </summary>
        private void OnDeleteConfigurationGroupFromServerCommandExecuted(object p)
        {
            if (p is ServerIec104 s)
            {
                if (ErrorModalDialog.ShowYesNoMessage("Вы уверены, что хотить удалить все наборы данных с текущего сервера?", "Да", "Нет"))
                {
                    s.ConfigurationGroup.Clear();
                    ReCountConfigurationGroups();
                }

            }
        }


        public ICommand DeleteServerCommand { get; set; }
        /// <summary>
        /// Removes a 104 server and the 101 server with the same ServerNumber, then renumbers the
        /// remaining pairs from 0 and names them with a 1-based number. Example: deleting server 0
        /// of two leaves the former server 1 as number 0, named "Сервер IEC-101/104 №1".
        /// </summary>
        private void OnDeleteServerCommandExecuted(object p)
        {
            if (p is ServerIec104 s)
            {
                // The 101 partner is looked up by ServerNumber before anything is removed. If no
                // server matches, delItem is null.
                ServerIec101 delItem = Iec101Svr.ServerIec101List.FirstOrDefault(r => r.SettingsServerIec101.ServerNumber == s.SettingsServerIec104.ServerNumber);
                Iec104Svr.ServerIec104List.Remove(s);
                Iec101Svr.ServerIec101List.Remove(delItem);

                // Each remaining pair gets the same number and name on both lists, then UpdateData
                // on its settings object.
                for (byte i = 0; i < Iec101Svr.ServerIec101List.Count; i++)
                {
                    Iec104Svr.ServerIec104List[i].SettingsServerIec104.ServerNumber = i;
                    Iec104Svr.ServerIec104List[i].SettingsServerIec104.ServerName = $"Сервер IEC-101/104 №{i + 1}";
                    Iec104Svr.ServerIec104List[i].SettingsServerIec104.UpdateData();

                    Iec101Svr.ServerIec101List[i].SettingsServerIec101.ServerNumber = i;
                    Iec101Svr.ServerIec101List[i].SettingsServerIec101.ServerName = $"Сервер IEC-101/104 №{i + 1}";
                    Iec101Svr.ServerIec101List[i].SettingsServerIec101.UpdateData();
                }

                // Both enable flags are computed from the 104 list count. Notifying them lets
                // bound controls follow the new server count.
                NotifyPropertyChanged("IsEnableSetServ1");
                NotifyPropertyChanged("IsEnableSetServ2");
            }
        }

        /// <summary>
        /// True while at least one 104 server exists. IsEnableSetServ2 needs two.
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
        /// While fewer than two 104 servers exist, appends a new 104 server and a new 101 server
        /// and renumbers every pair so numbers and names follow list position. At two servers it
        /// shows an error instead. Model_PrepareToExpotrConfig relies on each successful call
        /// adding exactly one pair.
        /// </summary>
        private void OnAddServerCommandExecuted(object p)
        {
            if (Iec104Svr.ServerIec104List.Count < 2)
            {
                ServerIec104 newServerIec104 = new ServerIec104();
                Iec104Svr.ServerIec104List.Add(newServerIec104);

                ServerIec101 newServerIec101 = new ServerIec101();
                Iec101Svr.ServerIec101List.Add(newServerIec101);

                // Renumbering all pairs, not just the new one, keeps server numbers equal to list
                // positions. Example: adding to one existing pair gives numbers 0 and 1, named №1
                // and №2.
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
            {
                ErrorModalDialog.ShowErrorMessage("Достигнуто максимальное количество серверов - 2");
            }
            
        }

        
        public ICommand RebuildCardData { get; set; }
        public int SelectedIndex { get => selectedIndex; set => selectedIndex = value; }

        /// <summary>
        /// The string form of p is parsed as a tab index. Only a change to 2 runs the
        /// synchronisation: removal of stale server entries, addition of missing ones, and a
        /// rebuild of the device list. Example: moving from 0 to 2 runs it; 2 to 2 does not. A
        /// non-numeric p leaves the stored index unchanged.
        /// </summary>
        public void OnRebuildCardDataExecuted(object p)
        {
            if (int.TryParse(p.ToString(), out int newIndex))
            {
                if (selectedIndex != newIndex)
                {
                    if (newIndex == 2)
                    {
                        if (newIndex == 2)
                        {
                            CheckCardElementFromSrvInCli();
                            CheckCardElementsFromCliInSrv();
                            UpdateListModbusServer();
                        }
                    }
                }
                // Any parsed index is stored, whether or not the sync ran, so the next call
                // compares against it.
                selectedIndex = newIndex;
            }
        }

        public ICommand ClearTableCommand { get; set; }
        /// <summary>
        /// The parameter must be a ServerIec104. After confirmation, ResetToDefaultTransfer is
        /// called on each of its data sets; declining returns without changes.
        /// </summary>
        private void OnClearTableCommandExecuted(object p)
        {
            if (p is ServerIec104 server)
            {
                if (!ErrorModalDialog.ShowYesNoMessage("Вы уверены что хотите сбросить значения на стандартные?", "Да", "Нет"))
                    { return; }
                foreach (var dataSet in server.ConfigurationGroup)
                {
                    dataSet.ResetToDefaultTransfer();
                }
            }
        }

        public ICommand ChangeAddressCommand { get; set; }
        /// <summary>
        /// Keeps a row's two server addresses consistent after the user edits one of them in a
        /// UstBoxControl named AddressS1 or AddressS2. Setting either address to 0 sets the other
        /// to 0. Otherwise the partner is derived from the type offset: with OffsetTI 1000, typing
        /// 100 into AddressS1 of a type-2 row gives AddressServer2 1100, and typing 1100 into
        /// AddressS2 gives back 100.
        /// </summary>
        private void OnChangeAddressCommandExecuted(object p)
        {
            if (p is UstBoxControl element)
            {
                var cont = element.DataContext;
                if (cont is MemoryMaps60870Input row)
                {
                    // An edit of the server-1 address propagates only when more than one 101
                    // server exists. A row whose type is not 1, 2 or 3 keeps its server-2 address.
                    if (element.Name == "AddressS1" && Iec101Svr.ServerIec101List.Count > 1)
                    {
                        if (row.AddressServer1 == 0)
                        {
                            row.AddressServer2 = 0; return;
                        }

                        switch (row.CardDataElementServ1.ElementTypeIdentifier)
                        {
                            case 1:
                                row.AddressServer2 = row.AddressServer1 + OffsetTS;
                                break;
                            case 2:
                                row.AddressServer2 = row.AddressServer1 + OffsetTI;
                                break;
                            case 3:
                                row.AddressServer2 = row.AddressServer1 + OffsetTU;
                                break;
                        }
                    }
                    // The server-2 branch has no server-count test. For types other than 1, 2 and
                    // 3, the default case returns without touching server 1.
                    if (element.Name == "AddressS2")
                    {
                        if (row.AddressServer2 == 0)
                        {
                            row.AddressServer1 = 0; return;
                        }

                        switch (row.CardDataElementServ1.ElementTypeIdentifier)
                        {
                            default: return;
                            case 1:
                                row.AddressServer1 = row.AddressServer2 - OffsetTS;
                                break;
                            case 2:
                                row.AddressServer1 = row.AddressServer2 - OffsetTI;
                                break;
                            case 3:
                                row.AddressServer1 = row.AddressServer2 - OffsetTU;
                                break;
                        }
                    }
                }
            }
        }


        public ICommand SetAllSettingsForPickedSignalsCommand { get; }
        /// <summary>
        /// Runs the bulk edits in a fixed order. First sequential addresses are assigned, then
        /// server-2 addresses are recomputed from server 1 plus the offset, then groups are
        /// assigned on both servers. If either group step reports a row it could not assign, one
        /// warning appears on the bottom line.
        /// </summary>
        public void OnSetAllSettingsForPickedSignalsCommandExecuted(object p)
        {
            OnSetStartAddressCommandExecuted(null);
            // UpdateOffsets overwrites the server-2 addresses just numbered for rows enabled and
            // checked on server 2. Those rows end up at their server-1 address plus the type
            // offset.
            UpdateOffsets();
            bool b1 = OnSetGroup_1_CommandExecuted(null);
            bool b2 = OnSetGroup_2_CommandExecuted(null);

            // The warning names no rows. Rows that were not assigned keep their previous group.
            if(b1 || b2)
                model.SendMessageToBottomLine("Не все наборы данных подошли, выполнено назначение только на подходящие сигналы", false, ColorBottomLine.Warning);

        }


        public ICommand SetStartAddressCommand { get; set; }
        /// <summary>
        /// Server-1 address and group commands need at least one 101 server; the server-2 group
        /// command needs two.
        /// </summary>
        public bool CanSetStartAddressCommandExecute(object p) => Iec101Svr.ServerIec101List.Count > 0;
        /// <summary>
        /// Numbers the checked, enabled rows of the filtered list from StartAddress, with one
        /// counter per server shared by all types. Server-2 addresses add the row's type offset.
        /// Example: StartAddress 100, OffsetTS 0, OffsetTI 500, and rows TS, TI, TS checked and
        /// enabled on both servers give server 1 addresses 100, 101, 102 and server 2 addresses
        /// 100, 601, 102.
        /// </summary>
        private void OnSetStartAddressCommandExecuted(object p)
        {
            uint[] currentAddresses = new uint[2] { 0, 0 }; // Массив для максимального адреса ТС, ТИ и ТУ для сервера1 и сервееера2

            foreach (var iecDevice in FilteredMemoryMaps60870)
            {
                foreach (var memoryMaps60870Input in iecDevice.MemoryMap60870Inputs)
                {
                    uint offset = 0;
                    // Types other than 1, 2 and 3 keep an offset of 0, so their server-2 address
                    // equals the counter value plus StartAddress.
                    switch (memoryMaps60870Input.CardDataElementServ1.ElementTypeIdentifier)
                    {
                        case 1:
                            offset = OffsetTS;
                            break;
                        case 2:
                            offset = OffsetTI;
                            break;
                        case 3:
                            offset = OffsetTU;
                            break;
                    }

                    // Dual-server TU rows go through the same steps using the members of the
                    // derived type. A row skipped on one server does not advance that server's
                    // counter.
                    if(memoryMaps60870Input is MemoryMaps60870TuDualServer tu)
                    {
                        if (tu.IsCheckedServ_1 && tu.IsEnabledS1)
                        {
                            tu.AddressServer1 = currentAddresses[0] + StartAddress;
                            currentAddresses[0]++; 
                        }
                        if (tu.IsCheckedServ_2 && tu.IsEnabledS2)
                        {
                            tu.AddressServer2 = currentAddresses[1] + StartAddress + offset;
                            currentAddresses[1]++; 
                        }
                    }
                    else
                    {
                        if (memoryMaps60870Input.IsCheckedServ_1 && memoryMaps60870Input.IsEnabledS1)
                        {
                            memoryMaps60870Input.AddressServer1 = currentAddresses[0] + StartAddress;
                            currentAddresses[0]++; // Увеличиваем адрес для типа TypeId
                        }
                        if (memoryMaps60870Input.IsCheckedServ_2 && memoryMaps60870Input.IsEnabledS2)
                        {
                            memoryMaps60870Input.AddressServer2 = currentAddresses[1] + StartAddress + offset;
                            currentAddresses[1]++; // Увеличиваем адрес для типа TypeId
                        }
                    }
                }
            }
        }

        public ICommand SetGroup_1_Command { get; set; }
        public bool CanSetGroup_1_CommandExecute(object p) => Iec101Svr.ServerIec101List.Count > 0;
        /// <summary>
        /// Sets GroupServer1 to GroupIndefierS1 on each checked, enabled filtered row whose own
        /// server-1 group list offers that value. A row that lacks the value keeps its group and
        /// makes the method return true. Through SetGroup_1_Command the result is discarded;
        /// SetAllSettings uses it for its warning.
        /// </summary>
        private bool OnSetGroup_1_CommandExecuted(object p)
        {
            bool someElementWrong = false;
            uint[] currentAddresses = new uint[2] { 0, 0 }; // Массив для максимального адреса ТС, ТИ и ТУ для сервера1 и сервееера2
            foreach (var iecDevice in FilteredMemoryMaps60870)
            {
                foreach (var memoryMaps60870Input in iecDevice.MemoryMap60870Inputs)
                {
                    if (memoryMaps60870Input.IsCheckedServ_1 && memoryMaps60870Input.IsEnabledS1)
                    {
                        // The list is the row's own GroupsComboS1, so rows can differ in which
                        // group ids they accept.
                        if (memoryMaps60870Input.GroupsComboS1.Any(r => r.Value == GroupIndefierS1))
                        {
                            memoryMaps60870Input.GroupServer1 = GroupIndefierS1;
                        }
                        else
                        {
                            someElementWrong = true;
                        }
                        currentAddresses[0]++;
                    }
                }
            }
            return someElementWrong;
        }

        public ICommand SetGroup_2_Command { get; set; }
        public bool CanSetGroup_2_CommandExecute(object p) => Iec101Svr.ServerIec101List.Count > 1;
        /// <summary>
        /// Same as the server-1 version, but it uses the server-2 flags, the row's GroupsComboS2
        /// and GroupIndefierS2.
        /// </summary>
        private bool OnSetGroup_2_CommandExecuted(object p)
        {
            bool someElementWrong = false;
            uint[] currentAddresses = new uint[2] { 0, 0 }; // Массив для максимального адреса ТС, ТИ и ТУ для сервера1 и сервееера2
            foreach (var iecDevice in FilteredMemoryMaps60870)
            {
                foreach (var memoryMaps60870Input in iecDevice.MemoryMap60870Inputs)
                {
                    if (memoryMaps60870Input.IsCheckedServ_2 && memoryMaps60870Input.IsEnabledS2)
                    {
                        if (memoryMaps60870Input.GroupsComboS2.Any(r => r.Value == GroupIndefierS2))
                        {
                            memoryMaps60870Input.GroupServer2 = GroupIndefierS2;
                        }
                        else
                        {
                            someElementWrong = true;
                        }
                        currentAddresses[0]++;
                    }
                }
            }
            return someElementWrong;
        }


        public ICommand ActivateSelectCommand { get; }
        /// <summary>
        /// Enables the checked rows of the filtered list on each server that exists: server 1 needs
        /// one 101 server, server 2 needs two. A dual-server TU row with an ActivationBlockedReason
        /// stays unchanged and is counted, and only the first reason found is shown. Example: three
        /// blocked rows show that reason followed by "(и ещё 2 ...)", while a single blocked row
        /// shows the reason alone.
        /// </summary>
        public void OnActivateSelectCommandExecute(object p)
        {
            string blockedActivationReason = null;
            int numberOfBlockedSignals = 0;
            foreach (var device in FilteredMemoryMaps60870)
            {

                foreach (var input in device.MemoryMap60870Inputs)
                {
                    if(input is MemoryMaps60870TuDualServer tu)
                    {
                        bool isChosenServer1 = input.IsCheckedServ_1 && Iec101Svr.ServerIec101List.Count > 0;
                        bool isChosenServer2 = input.IsCheckedServ_2 && Iec101Svr.ServerIec101List.Count > 1;

                        if (isChosenServer1 || isChosenServer2)
                        {
                            // A blocked TU row is left unchanged on both servers, even if only one
                            // of them was chosen.
                            if (tu.ActivationBlockedReason != null)
                            {
                                // Если активация ТУ с двумя серверами на один адрес не допускается, то сообщение об этом выводится лишь один раз,
                                // а остальные случаи с такими ТУ просто не приведут к ошибке
                                if (blockedActivationReason == null) 
                                    blockedActivationReason = tu.ActivationBlockedReason;
                                ++numberOfBlockedSignals;
                            }
                            else
                            {
                                if (isChosenServer1)
                                    tu.IsEnabledS1 = true;
                                if (isChosenServer2)
                                    tu.IsEnabledS2 = true;
                            }
                        }
                    }
                    else
                    {
                        if (input.IsCheckedServ_1 && Iec101Svr.ServerIec101List.Count > 0)
                            input.IsEnabledS1 = true;

                        if (input.IsCheckedServ_2 && Iec101Svr.ServerIec101List.Count > 1)
                            input.IsEnabledS2 = true;
                    }

                }
            }
            // With no blocked rows, no message is sent.
            if (numberOfBlockedSignals == 1)
                model.SendMessageToBottomLine(blockedActivationReason, false, ColorBottomLine.Warning);
            else
                if(numberOfBlockedSignals > 1)
                    model.SendMessageToBottomLine($"{blockedActivationReason} (и ещё {numberOfBlockedSignals - 1} сигнал(ов) не активированы по той же причине)", false, ColorBottomLine.Warning);
        }

        public ICommand DisableSelectCommand { get; }
        /// <summary>
        /// Disables the checked filtered rows on each existing server. Dual-server TU rows go
        /// through SetTuDualServerEnabled with enabled false; that call never returns a block
        /// reason, so it always clears the flag.
        /// </summary>
        public void OnDisableSelectCommandExecute(object p)
        {
            foreach (var device in FilteredMemoryMaps60870)
            {
                foreach (var input in device.MemoryMap60870Inputs)
                {
                    if(input is MemoryMaps60870TuDualServer tu)
                    {
                        if (input.IsCheckedServ_1 && Iec101Svr.ServerIec101List.Count > 0)
                            SetTuDualServerEnabled(tu, server1: true, false);
                        if (input.IsCheckedServ_2 && Iec101Svr.ServerIec101List.Count > 1)
                            SetTuDualServerEnabled(tu, server1: false, false);
                    }
                    else
                    {
                        if (input.IsCheckedServ_1 && Iec101Svr.ServerIec101List.Count > 0)
                            input.IsEnabledS1 = false;
                        if (input.IsCheckedServ_2 && Iec101Svr.ServerIec101List.Count > 1)
                            input.IsEnabledS2 = false;
                    }
                }
            }
        }

        public ICommand CheckAllInGroupCommand { get; }
        /// <summary>
        /// Sets IsChecked_Device on each filtered device. Hidden devices are untouched;
        /// UnCheckAllInGroup clears the same flag the same way.
        /// </summary>
        public void OnCheckAllInGroupCommandExecute(object p)
        {
            foreach (var device in FilteredMemoryMaps60870)
            {
                device.IsChecked_Device = true;
            }
        }

        public ICommand UnCheckAllInGroupCommand { get; }
        public void OnUnCheckAllInGroupCommandExecute(object p)
        {
            foreach (var device in FilteredMemoryMaps60870)
            {
                device.IsChecked_Device = false;
            }
        }



        /// <summary>
        /// Group id applied by SetGroup_1; it must match a value in a row's GroupsComboS1 for that
        /// row to accept it.
        /// </summary>
        public byte GroupIndefierS1
        {
            get { return groupIndefierS1; }
            set
            {
                groupIndefierS1 = value;
                NotifyPropertyChanged("GroupIndefierS1");
            }
        }

        public byte GroupIndefierS2
        {
            get { return groupIndefierS2; }
            set
            {
                groupIndefierS2 = value;
                NotifyPropertyChanged("GroupIndefierS2");
            }
        }
        /// <summary>
        /// Offset for type-1 rows. OffsetTI and OffsetTU play the same part for types 2 and 3.
        /// </summary>
        public uint OffsetTS
        {
            get { return offsetTS; }
            set
            {
                offsetTS = value;
                NotifyPropertyChanged("OffsetTS");
            }
        }

        public uint OffsetTI
        {
            get { return offsetTI; }
            set
            {
                offsetTI = value;
                NotifyPropertyChanged("OffsetTI");
            }
        }

        public uint OffsetTU
        {
            get { return offsetTU; }
            set
            {
                offsetTU = value;
                NotifyPropertyChanged("OffsetTU");
            }
        }

        public ObservableCollection<Server60870> Server60870
        {
            get { return server60870; }
            set
            {
                server60870 = value;
                NotifyPropertyChanged("Server60870");
            }
        }

        public ICommand ExpandAllInGroupCommand { get; }
        /// <summary>
        /// The parameter must be a bool. True sets IsNotExpanded false on each filtered device,
        /// false sets it true, and other parameter types are ignored.
        /// </summary>
        public void OnExpandAllInGroupCommandExecute(object p)
        {
            if (p is bool i)
            {
                foreach (var device in FilteredMemoryMaps60870)
                {
                    device.IsNotExpanded = !i;
                }
            }
        }
        private ObservableCollection<Server60870> server60870;


        /// <summary>
        /// Replacing the collection through this setter notifies bindings. The CollectionChanged
        /// handler stays attached to the collection created with the field.
        /// </summary>
        public ObservableCollection<IEC60870Server> MemoryMaps60870
        {
            get { return memoryMaps60870; }
            set
            {
                memoryMaps60870 = value;
                NotifyPropertyChanged("MemoryMaps60870");
            }
        }

        #endregion

        /// <summary>
        /// Wires each command to its handler. Only the address and group commands have can-execute
        /// checks. The constructor also subscribes to the model events that drive synchronisation,
        /// so it expects the model to be in place.
        /// </summary>
        public Settings60870ModelView()
        {
            // Инициализация команд
            CheckAllInGroupCommand = new LambdaCommand(OnCheckAllInGroupCommandExecute, null);
            UnCheckAllInGroupCommand = new LambdaCommand(OnUnCheckAllInGroupCommandExecute, null);
            AddDataSetCommand = new LambdaCommand(OnAddDataSetCommandExecuted, null);
            DeleteServerCommand = new LambdaCommand(OnDeleteServerCommandExecuted, null);
            ClearTableCommand = new LambdaCommand(OnClearTableCommandExecuted, null);
            AddServerCommand = new LambdaCommand(OnAddServerCommandExecuted, null);
            SetStartAddressCommand = new LambdaCommand(OnSetStartAddressCommandExecuted, CanSetStartAddressCommandExecute);
            SetGroup_1_Command = new LambdaCommand(p => OnSetGroup_1_CommandExecuted(p), CanSetGroup_1_CommandExecute);
            SetGroup_2_Command = new LambdaCommand(p => OnSetGroup_2_CommandExecuted(p), CanSetGroup_2_CommandExecute);
            ChangeAddressCommand = new LambdaCommand(OnChangeAddressCommandExecuted, null);
            ActivateSelectCommand = new LambdaCommand(OnActivateSelectCommandExecute, null);
            DisableSelectCommand = new LambdaCommand(OnDisableSelectCommandExecute, null);
            RebuildCardData = new LambdaCommand(OnRebuildCardDataExecuted, null);
            ExpandAllInGroupCommand = new LambdaCommand(OnExpandAllInGroupCommandExecute, null);
            DeleteConfigurationGroupCommand = new LambdaCommand(OnDeleteConfigurationGroupCommandExecuted, null);
            DeleteConfigurationGroupFromServerCommand = new LambdaCommand(OnDeleteConfigurationGroupFromServerCommandExecuted, null);
            CleanColumnDataSetsCommand = new LambdaCommand(OnCleanColumnDataSetsCommandExecuted, null);
            SetAllSettingsForPickedSignalsCommand = new LambdaCommand(OnSetAllSettingsForPickedSignalsCommandExecuted, null);
            model.ParseConfigComplete += Model_ParseConfigComplete;
            model.PrepareToExportConfig += Model_PrepareToExpotrConfig;
            // Two handlers are attached, sync first and rebuild second. A multicast event invokes
            // them in that order, so the device list is rebuilt from server entries that are
            // already synchronised.
            model.NeedToPrepareServerPairings += SyncIecCardsBeforePairing;
            model.NeedToPrepareServerPairings += UpdateListModbusServer;
            model.NeedToStampServerIds += RebuildIDs;

            ClearFiltresCommand = new LambdaCommand(OnClearFiltresCommandExecuted, null);
            ClearSelectedDeviceCommand = new LambdaCommand(OnClearSelectedDeviceCommandExecuted, null);
            ClearDataSet1Command = new LambdaCommand(OnClearDataSet1CommandExecuted, null);
            ClearDataSet2Command = new LambdaCommand(OnClearDataSet2CommandExecuted, null);

            // The handler is attached to the collection that exists now. ApplyFilters then builds
            // the initial filtered list, which is empty because MemoryMaps60870 holds no devices
            // yet.
            MemoryMaps60870.CollectionChanged += MemoryMaps60870_CollectionChanged;
            ApplyFilters();
        }


        /// <summary>
        /// Assigns 1-based GroupIdentifier values by position, giving the same result as
        /// ReCountConfigurationGroups. The export path calls it before RebuildIDs.
        /// </summary>
        public void SetIdToDataSets()
        {
            foreach (var serv in Iec104Svr.ServerIec104List)
            {
                for (int i = 0; i < serv.ConfigurationGroup.Count; i++)
                {
                    serv.ConfigurationGroup[i].GroupIdentifier = (byte)(i + 1);
                }
            }
        }


        // Валидация серверов перед отправкой в модуль
        public void ValidateServers()
        {
            // Walks the full device list, not the filtered one. Each input is validated once per
            // existing 104 server: server 1 uses CardDataElementServ1 and server 2 uses
            // CardDataElementServ2. Duplicate addresses and group errors are collected separately
            // per server, and a dialog appears only if at least one of the four lists has content.
            bool hasErrors = false;
            var addressMapServer1 = new Dictionary<uint, List<string>>();
            var addressMapServer2 = new Dictionary<uint, List<string>>();

            var duplicateErrorsServer1 = new StringBuilder("[Сервер №1]\nПовторяющиеся адреса:\n");
            var duplicateErrorsServer2 = new StringBuilder("[Сервер №2]\nПовторяющиеся адреса:\n");

            var invalidGroupErrorsServer1 = new StringBuilder("[Сервер №1]\nОшибки по наборам данных:\n");
            var invalidGroupErrorsServer2 = new StringBuilder("[Сервер №2]\nОшибки по наборам данных:\n");

            // The number of data sets on each server is used as the largest valid group id. A
            // missing server counts as 0.
            int dataSet1Count = (Iec104Svr.ServerIec104List.Count > 0 ? Iec104Svr.ServerIec104List[0].ConfigurationGroup.Count : 0);
            int dataSet2Count = (Iec104Svr.ServerIec104List.Count > 1 ? Iec104Svr.ServerIec104List[1].ConfigurationGroup.Count : 0);

            var server1Name = "Сервер №1";
            var server2Name = "Сервер №2";

            // Address sets and maps are kept per server, so the same address on server 1 and
            // server 2 is not a duplicate.
            var addresses1 = new HashSet<uint>();
            var addresses2 = new HashSet<uint>();
            foreach (var device in MemoryMaps60870)
            {
                foreach (var input in device.MemoryMap60870Inputs)
                {
                    if (input != null)
                    {
                        // Server 1 is checked when at least one 104 server exists, server 2 when
                        // two exist.
                        if (Iec104Svr.ServerIec104List.Count > 0)
                            ValidateElement(GetValidationListS1(input), input.CardDataElementServ1, input.Name, device.Name, server1Name, dataSet1Count, addresses1, addressMapServer1, invalidGroupErrorsServer1, ref hasErrors);

                        if (Iec104Svr.ServerIec104List.Count > 1)
                            ValidateElement(GetValidationListS2(input), input.CardDataElementServ2, input.Name, device.Name, server2Name, dataSet2Count, addresses2, addressMapServer2, invalidGroupErrorsServer2, ref hasErrors);
                    }
                }
            }

            // Only addresses with two or more signals are written out, each under an "Адрес N"
            // line followed by one device-and-signal line per signal.
            foreach (var kvp in addressMapServer1)
            {
                if (kvp.Value.Count > 1)
                {
                    duplicateErrorsServer1.AppendLine($"\nАдрес {kvp.Key}:");
                    foreach (var item in kvp.Value) duplicateErrorsServer1.AppendLine(item);
                }
            }

            foreach (var kvp in addressMapServer2)
            {
                if (kvp.Value.Count > 1)
                {
                    duplicateErrorsServer2.AppendLine($"\nАдрес {kvp.Key}:");
                    foreach (var item in kvp.Value) duplicateErrorsServer2.AppendLine(item);
                }
            }

            var allErrors = new List<string>();

            bool hasDuplicatesServer1 = addressMapServer1.Any(kvp => kvp.Value.Count > 1);
            bool hasDuplicatesServer2 = addressMapServer2.Any(kvp => kvp.Value.Count > 1);

            if (hasDuplicatesServer1) allErrors.Add(duplicateErrorsServer1.ToString());
            if (hasDuplicatesServer2) allErrors.Add(duplicateErrorsServer2.ToString());

            // Group errors exist when a builder has grown past its fixed header text.
            bool hasInvalidGroupsServer1 = invalidGroupErrorsServer1.Length > "[Сервер №1]\nОшибки по наборам данных:\n".Length;
            bool hasInvalidGroupsServer2 = invalidGroupErrorsServer2.Length > "[Сервер №2]\nОшибки по наборам данных:\n".Length;

            if (hasInvalidGroupsServer1) allErrors.Add(invalidGroupErrorsServer1.ToString());
            if (hasInvalidGroupsServer2) allErrors.Add(invalidGroupErrorsServer2.ToString());

            if (allErrors.Count > 0)
            {
                // The message lists duplicate blocks first, then group blocks, separated by blank
                // lines. SetErrorByPrepareToExport is called before the dialog is shown.
                string message = "Обнаружены ошибки 101/104 сервера:\n\n" + string.Join("\n", allErrors);
                model.SetErrorByPrepareToExport();
                ErrorModalDialog.ShowExtendedErrorMessage(message);
            }
        }

        /// <summary>
        /// Checks one server element of one row. Elements with an ActivityIndicator other than 1,
        /// or with address 0, are skipped entirely. The check also changes the element: TU group
        /// ids are normalised, and a group id missing from the validation list is set to 0 before
        /// the group rules run.
        /// </summary>
        private void ValidateElement(
            BindingList<TypeAndValue> list,
            CardDataElementIec config,
            string elementName,
            string deviceName,
            string serverName,
            int maxGroupCount,
            HashSet<uint> addressSet,
            Dictionary<uint, List<string>> addressElementMap,
            StringBuilder invalidGroupErrors,
            ref bool hasErrors)
        {
            // A row without an element for this server is skipped.
            if (config == null)
                return;

            string signalDescription = $"{deviceName} {elementName}";

            if (config.ActivityIndicator == 1 && config.ElementAddress != 0)
            {
                // TU elements (type 3) get their group id normalised by MemoryMaps60870Input
                // before the lookup, and they are exempt from the two group errors below.
                if (config.ElementTypeIdentifier == 3)
                    config.GroupIdentifier = MemoryMaps60870Input.NormalizeSupportedTuGroupIdentifier(config.GroupIdentifier);

                // --- Проверка дублей адресов ---
                if (!addressSet.Add(config.ElementAddress))
                {
                    // The first element at an address creates a one-entry list in the else branch,
                    // and each later one appends to it. An address holding two or more entries is
                    // therefore a duplicate. Example: two active signals at address 5 give a list
                    // of two and one block under "Адрес 5".
                    if (!addressElementMap.ContainsKey(config.ElementAddress))
                        addressElementMap[config.ElementAddress] = new List<string>();

                    addressElementMap[config.ElementAddress].Add(signalDescription);
                }
                else
                {
                    addressElementMap[config.ElementAddress] = new List<string> { signalDescription };
                }

                // A group id the validation list does not offer is reset to 0, so a non-TU row
                // then reports "Не выбран набор данных" on the next check.
                if (!list.Any(r => r.Value == config.GroupIdentifier))
                {
                    config.GroupIdentifier = 0;
                }

                // --- Проверка корректности набора данных ---
                if (config.ElementTypeIdentifier != 3 && config.GroupIdentifier == 0)
                {
                    invalidGroupErrors.AppendLine($"{signalDescription} – Не выбран набор данных");
                    hasErrors = true;
                }

                // This check only sees ids the list accepted, since any others were just set to 0.
                // Example: with maxGroupCount 3 and group 5 offered by the list, "Набор данных 5,
                // макс допустимый=3" is reported.
                if (config.ElementTypeIdentifier != 3 && config.GroupIdentifier > maxGroupCount)
                {
                    invalidGroupErrors.AppendLine($"{signalDescription} – Набор данных {config.GroupIdentifier}, макс допустимый={maxGroupCount}");
                    hasErrors = true;
                }
            }
        }



        /// <summary>
        /// Prepares the configuration for export in a fixed order. It clears the type checkboxes,
        /// forces two server pairs, copies collections between the 101 and 104 lists, invalidates
        /// both client caches, renumbers data sets and ids, synchronises server entries with the
        /// clients, rebuilds the device list, optionally validates, then refreshes bindings.
        /// </summary>
        private void Model_PrepareToExpotrConfig(bool isNeedValidate)
        {
            // Очистка фильтров
            IsCheckedTS = false;
            IsCheckedTI = false;
            IsCheckedTU = false;

            // Each AddServer call adds one pair while there are fewer than two, so the loop ends
            // at exactly two.
            if (Iec104Svr.ServerIec104List.Count < 2)
            {
                do 
                {
                    OnAddServerCommandExecuted(null);

                } while (Iec104Svr.ServerIec104List.Count != 2);
            }


            // The copy needs both pairs, which the loop above guarantees. The sync below then
            // works on the copied collections.
            CopySignals();
            ModbusCli.InvalidateCache();
            Iec101Cli.InvalidateCache();

            SetIdToDataSets();
            RebuildIDs();

            // Removal runs before addition and both run before the rebuild, so the device list
            // reflects the final server entries.
            CheckCardElementFromSrvInCli();
            CheckCardElementsFromCliInSrv();
            UpdateListModbusServer();

            // Validation runs after the rebuild. It can rewrite group ids while checking them.
            if (isNeedValidate)
                ValidateServers();

            UpdateData();
        }


        /// <summary>
        /// With two 104 servers, each 104 server takes the TS and TI groups of the 101 server at
        /// the same index, and each 101 server takes the ConfigurationGroup of its 104 partner. TU
        /// groups are not copied; the sync methods maintain the 101 and 104 TU lists separately.
        /// With any other server count nothing happens.
        /// </summary>
        public void CopySignals()
        {
            if (Iec104Svr.ServerIec104List.Count == 2)
            {
                Iec104Svr.ServerIec104List[0].TSGroup = Iec101Svr.ServerIec101List[0].TSGroup;
                Iec104Svr.ServerIec104List[0].TIGroup = Iec101Svr.ServerIec101List[0].TIGroup;
                Iec104Svr.ServerIec104List[1].TSGroup = Iec101Svr.ServerIec101List[1].TSGroup;
                Iec104Svr.ServerIec104List[1].TIGroup = Iec101Svr.ServerIec101List[1].TIGroup;

                Iec101Svr.ServerIec101List[0].ConfigurationGroup = Iec104Svr.ServerIec104List[0].ConfigurationGroup;
                Iec101Svr.ServerIec101List[1].ConfigurationGroup = Iec104Svr.ServerIec104List[1].ConfigurationGroup;
            }
        }
        /// <summary>
        /// Calls GetIDs on every input of IEC-101 and RTU device entries. Entries named
        /// "Дополнительный модуль" or "Гибкая логика" are excluded, and plain IEC60870Server
        /// entries match neither type test.
        /// </summary>
        public void RebuildIDs()
        {
            foreach (var device in MemoryMaps60870)
            {
                if (device is Iec60870Server101 d)
                    if (d.Name != "Дополнительный модуль" && d.Name != "Гибкая логика")
                        foreach (var input in device.MemoryMap60870Inputs)
                            input.GetIDs();
                if (device is Iec60870ServerRTU f)
                    if (f.Name != "Дополнительный модуль" && f.Name != "Гибкая логика")
                        foreach (var input in device.MemoryMap60870Inputs)
                            input.GetIDs();
            }
        }

        /// <summary>
        /// After a configuration is loaded, clears the type checkboxes, renumbers data sets,
        /// removes server entries without a client source, adds missing ones, rebuilds the device
        /// list and refreshes bindings, in that order.
        /// </summary>
        private void Model_ParseConfigComplete()
        {

            IsCheckedTS = false;
            IsCheckedTI = false;
            IsCheckedTU = false;

            ReCountConfigurationGroups();
            CheckCardElementFromSrvInCli();
            CheckCardElementsFromCliInSrv();
            UpdateListModbusServer();
            UpdateData();
        }
        /// <summary>
        /// For filtered rows enabled and checked on server 2, sets AddressServer2 to AddressServer1
        /// plus the type offset. Example: a TU row at server-1 address 40 with OffsetTU 2000 gets
        /// 2040. Rows of other types use offset 0, so their server-2 address equals their server-1
        /// address.
        /// </summary>
        public void UpdateOffsets()
        {
            foreach (var iecDevice in FilteredMemoryMaps60870)
            {
                foreach (var memoryMaps60870Input in iecDevice.MemoryMap60870Inputs)
                {
                    if (memoryMaps60870Input.IsEnabledS2)
                    {
                        uint offset = 0;
                        switch (memoryMaps60870Input.CardDataElementServ1.ElementTypeIdentifier)
                        {
                            case 1:
                                offset = OffsetTS;
                                break;
                            case 2:
                                offset = OffsetTI;
                                break;
                            case 3:
                                offset = OffsetTU;
                                break;
                        }

                        if (memoryMaps60870Input.IsCheckedServ_2)
                            memoryMaps60870Input.AddressServer2 = memoryMaps60870Input.AddressServer1 + offset;
                    }
                }
            }
        }

        /// <summary>
        /// Raising change notifications for the two group lists makes bindings rebuild them from
        /// the current data sets.
        /// </summary>
        public void UpdateNamesGroups()
        {
            NotifyPropertyChanged("GroupsComboS1");
            NotifyPropertyChanged("GroupsComboS2");
        }

        /// <summary>
        /// Applies PickedSignal to the full device list, not the filtered one. With 0, each device
        /// containing at least one input gets IsChecked_Device true. Otherwise each input is
        /// checked exactly when its server-1 element type equals the picked value, and unchecked
        /// when it does not.
        /// </summary>
        public void UpdatePickedSignal()
        {
            foreach (var device in MemoryMaps60870)
            {
                foreach (var input in device.MemoryMap60870Inputs)
                {
                    // 0 это фильтр все сигналы, то есть true для всех
                    if (pickedSignal == 0) device.IsChecked_Device = true;
                    else
                    {
                        // Или только если тип элемента соотвествует
                        if (input.CardDataElementServ1.ElementTypeIdentifier == PickedSignal)
                            input.IsChecked = true;
                        else
                            input.IsChecked = false;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps one entry per UniqueSignalIdentifier: the first active one if any, otherwise the
        /// first, logging a warning for each entry removed. Example: three entries share an id and
        /// only the second is active, so the first and third are removed. UpdateListModbusServer
        /// runs this before ToDictionary, which throws ArgumentException on a repeated key.
        /// </summary>
        private void CleanDuplicates(ObservableCollection<CardDataElementIec> collection)
        {
            // Находим все группы по UniqueSignalIdentifier, где есть дубликаты
            var duplicatedGroups = collection
                .GroupBy(e => e.UniqueSignalIdentifier)
                .Where(group => group.Count() > 1)
                .ToList();

            if (duplicatedGroups.Count == 0) return;

            foreach (var group in duplicatedGroups)
            {
                // Ищем запись с ActivityIndicator == 1, если она есть, оставляем её (сохраняем её свойства)
                var toKeep = group.FirstOrDefault(item => item.ActivityIndicator == 1) ?? group.First();

                // The groups were gathered into a list before any removal, so removing items from
                // the collection here does not disturb the loop.
                foreach (var item in group)
                {
                    if (item != toKeep)
                    {
                        model.Logger.Warn(
                            $"CleanDuplicates (101/104): найдена дублирующаяся запись " +
                            $"UniqueSignalIdentifier=0x{item.UniqueSignalIdentifier:X8} " +
                            $"(адрес={item.ElementAddress}, активна={item.ActivityIndicator == 1}). " +
                            $"Удалена как дубликат, сохранена запись с адресом={toKeep.ElementAddress} " +
                            $"(активна={toKeep.ActivityIndicator == 1}).");
                        collection.Remove(item);
                    }
                }
            }
        }

        /// <summary>
        /// Handler for NeedToPrepareServerPairings. The client caches are invalidated before the
        /// removal and addition passes, the same order used on export. UpdateListModbusServer, the
        /// second handler, then rebuilds the device list.
        /// </summary>
        private void SyncIecCardsBeforePairing()
        {
            ModbusCli.InvalidateCache();
            Iec101Cli.InvalidateCache();
            CheckCardElementFromSrvInCli();
            CheckCardElementsFromCliInSrv();
        }

        /// <summary>
        /// Rebuilds MemoryMaps60870 from the current clients. With no 101 server the list stays
        /// empty. Otherwise the flexible-logic and extra-module entries come first when present,
        /// then one RTU entry per Modbus device, then one IEC-101 entry per IEC-101 client device.
        /// Each entry is built from lookup tables of the servers' signal entries.
        /// </summary>
        public void UpdateListModbusServer()
        {
            // Запоминаем выбранное устройство по его ключу до пересборки списка
            var previousSelectedKey = SelectedIECDevice >= 0 && SelectedIECDevice < MemoryMaps60870.Count
                ? MemoryMaps60870[SelectedIECDevice].DeviceKey
                : null;

            // Old devices drop their child subscriptions before the list is cleared. The Clear
            // itself refilters through CollectionChanged.
            foreach (var item in MemoryMaps60870)
                item.UnSubscribeChangeChilds();

            MemoryMaps60870.Clear();

            // This return skips the selection restore and the final refresh. The filtered list was
            // already emptied by the Clear.
            if(Iec101Svr.ServerIec101List.Count == 0)
                return;

            // Заполняем список для сопоставления по исходным элементам

            if(FLByteCode.DiscreteOutputSignalProps.Count > 0 
                || FLByteCode.AnalogOutputSignalProps.Count > 0
                || FLByteCode.TeleControlInputSignalProps.Count > 0)
            {
                // The flexible-logic entry appears when any of its three signal lists is
                // non-empty, and the extra-module entry when ExtModule is 1. Both come before
                // client devices and shift their indices.
                MemoryMaps60870.Add(new IEC60870Server("Гибкая логика"));
            }

            if(DevInfo.ExtModule == 1)
            {
                MemoryMaps60870.Add(new IEC60870Server("Дополнительный модуль"));
            }


            // Duplicates are removed first, because the dictionaries below need unique keys.
            foreach (var server in Iec101Svr.ServerIec101List)
            {
                CleanDuplicates(server.TSGroup);
                CleanDuplicates(server.TIGroup);
                CleanDuplicates(server.TUGroup);
            }

            // Each dictionary maps UniqueSignalIdentifier to an entry in server 0's TS, TI or TU
            // group. The second set of three comes from server 1 and is null when only one server
            // exists.
            var elementsServ1 = Iec101Svr.ServerIec101List[0].TSGroup.ToDictionary(e => e.UniqueSignalIdentifier);
            var elementsServ2 = Iec101Svr.ServerIec101List[0].TIGroup.ToDictionary(e => e.UniqueSignalIdentifier);
            var elementsServ3 = Iec101Svr.ServerIec101List[0].TUGroup.ToDictionary(e => e.UniqueSignalIdentifier);

            var elementsServ1_1 = Iec101Svr.ServerIec101List?.Count > 1 ? Iec101Svr.ServerIec101List[1].TSGroup.ToDictionary(e => e.UniqueSignalIdentifier) : null;
            var elementsServ2_1 = Iec101Svr.ServerIec101List?.Count > 1 ? Iec101Svr.ServerIec101List[1].TIGroup.ToDictionary(e => e.UniqueSignalIdentifier) : null;
            var elementsServ3_1 = Iec101Svr.ServerIec101List?.Count > 1 ? Iec101Svr.ServerIec101List[1].TUGroup.ToDictionary(e => e.UniqueSignalIdentifier) : null;


            // Each device entry receives all six lookup tables to match its signals against the
            // server entries.
            foreach (var mp in model.ModbusCli.ClientModbusList)
            {
                foreach (var d in mp.DeviceClientList)
                {
                    MemoryMaps60870.Add(new Iec60870ServerRTU(d, elementsServ1, elementsServ2, elementsServ3,
                                                                                                 elementsServ1_1, elementsServ2_1, elementsServ3_1));

                }
            }

            foreach (var mp in model.Iec101Cli.ClientIec101s)
            {
                foreach (var d in mp.DeviceClients)
                {
                    MemoryMaps60870.Add(new Iec60870Server101(d, elementsServ1, elementsServ2, elementsServ3,
                                                                                                 elementsServ1_1, elementsServ2_1, elementsServ3_1));

                }
            }

            // The selection is restored by DeviceKey rather than by index, because placeholder
            // entries and device order can change. Example: a device selected at index 3 that now
            // sits at 2 becomes selection 2, and a device that is gone gets -1, meaning all
            // devices. Setting the field skips the setter's ApplyFilters, so filtering runs once
            // below.
            if (previousSelectedKey != null)
            {
                int restoredIndex = MemoryMaps60870.ToList()
                    .FindIndex(s => Equals(s.DeviceKey, previousSelectedKey));
                selectedIECDevice = restoredIndex;
                NotifyPropertyChanged(nameof(SelectedIECDevice));
                NotifyPropertyChanged(nameof(MemoryMaps60870Combo));
            }

            // Bindings are refreshed before the final filter pass, so the filter combos show the
            // restored values.
            UpdateData();
            ApplyFilters();
        }

        // Проверяем что ТС и ТИ с IEC-устройства присутствуют в конфигурации сервера, если нет - то удаляем
        public void CheckCardElementFromSrvInCli()
        {
            // Removal pass: drops server entries whose source is gone from the client
            // configurations. Each removal also deletes the same identifier from server 1 when
            // there are two servers. Every loop iterates a copy, because removing from a
            // collection while enumerating it throws InvalidOperationException.
            if (Iec101Svr.ServerIec101List.Count == 0)
                return;
            var Server0 = Iec101Svr.ServerIec101List[0];

            if (Server0.TSGroup.Count > 0)
            {
                ObservableCollection<CardDataElementIec> localList0 = new ObservableCollection<CardDataElementIec>();
                localList0.AddRange(Server0.TSGroup);
                foreach (var cardDataElement in localList0)
                {
                    // Identifiers are matched on their low 16 bits. Those starting 0x02 are
                    // checked with Iec101Cli and those starting 0x01 with ModbusCli. The type
                    // passed follows the low byte: 0x11→1, 0x12→2, 0x14→4, 0x13→3 and
                    // 0x15–0x18→5–8. Example: an id ending in 0x0211 stays only if Iec101Cli
                    // confirms it for type 1.
                    if ((cardDataElement.UniqueSignalIdentifier & 0xFFFF) == 0x0211 && !Iec101Cli.CheckIdentifierInConfigFrom101Serv(1, cardDataElement.UniqueSignalIdentifier))
                    {
                        Server0.TSGroup.Remove(cardDataElement);     
                        if(Iec101Svr.ServerIec101List.Count == 2)
                        {
                            var delData = Iec101Svr.ServerIec101List[1].TSGroup.FirstOrDefault(r => r.UniqueSignalIdentifier == cardDataElement.UniqueSignalIdentifier);
                            if (delData != null)
                                Iec101Svr.ServerIec101List[1].TSGroup.Remove(delData);
                        };
                    }
                        
                    if ((cardDataElement.UniqueSignalIdentifier & 0xFFFF) == 0x0111 && !ModbusCli.CheckIdentifierInConfigFromMBServ(1, cardDataElement.UniqueSignalIdentifier))
                    {
                        // Если диагностического сигнала нет в конфигурации модбаса, то удаляем его
                        Server0.TSGroup.Remove(cardDataElement);
                        if (Iec101Svr.ServerIec101List.Count == 2)
                        {
                            var delData = Iec101Svr.ServerIec101List[1].TSGroup.FirstOrDefault(r => r.UniqueSignalIdentifier == cardDataElement.UniqueSignalIdentifier);
                            if (delData != null)
                                Iec101Svr.ServerIec101List[1].TSGroup.Remove(delData);
                        };
                    }
                }
            }

            if (Server0.TIGroup.Count > 0)
            {
                ObservableCollection<CardDataElementIec> localList1 = new ObservableCollection<CardDataElementIec>();
                localList1.AddRange(Server0.TIGroup);
                foreach (var cardDataElement in localList1)
                {
                    // The TI list is checked for 0x0212 and 0x0112 with type 2, and for 0x0114 and
                    // 0x0214 with type 4.
                    if ((cardDataElement.UniqueSignalIdentifier & 0xFFFF) == 0x0212 && !Iec101Cli.CheckIdentifierInConfigFrom101Serv(2, cardDataElement.UniqueSignalIdentifier))
                    {
                        Server0.TIGroup.Remove(cardDataElement);
                        if (Iec101Svr.ServerIec101List.Count == 2)
                        {
                            var delData = Iec101Svr.ServerIec101List[1].TIGroup.FirstOrDefault(r => r.UniqueSignalIdentifier == cardDataElement.UniqueSignalIdentifier);
                            if (delData != null)
                                Iec101Svr.ServerIec101List[1].TIGroup.Remove(delData);
                        }
                    }

                    if ((cardDataElement.UniqueSignalIdentifier & 0xFFFF) == 0x0112 && !ModbusCli.CheckIdentifierInConfigFromMBServ(2, cardDataElement.UniqueSignalIdentifier))
                    {
                        // Если диагностического сигнала нет в конфигурации модбаса, то удаляем его
                        Server0.TIGroup.Remove(cardDataElement);
                        if (Iec101Svr.ServerIec101List.Count == 2)
                        {
                            var delData = Iec101Svr.ServerIec101List[1].TIGroup.FirstOrDefault(r => r.UniqueSignalIdentifier == cardDataElement.UniqueSignalIdentifier);
                            if (delData != null)
                                Iec101Svr.ServerIec101List[1].TIGroup.Remove(delData);
                        };
                    }

                    if ((cardDataElement.UniqueSignalIdentifier & 0xFFFF) == 0x0114 && !ModbusCli.CheckIdentifierInConfigFromMBServ(4, cardDataElement.UniqueSignalIdentifier))
                    {
                        // Если диагностического сигнала нет в конфигурации модбаса, то удаляем его
                        Server0.TIGroup.Remove(cardDataElement);
                        if (Iec101Svr.ServerIec101List.Count == 2)
                        {
                            var delData = Iec101Svr.ServerIec101List[1].TIGroup.FirstOrDefault(r => r.UniqueSignalIdentifier == cardDataElement.UniqueSignalIdentifier);
                            if (delData != null)
                                Iec101Svr.ServerIec101List[1].TIGroup.Remove(delData);
                        };
                    }

                    if ((cardDataElement.UniqueSignalIdentifier & 0xFFFF) == 0x0214 && !Iec101Cli.CheckIdentifierInConfigFrom101Serv(4, cardDataElement.UniqueSignalIdentifier))
                    {
                        Server0.TIGroup.Remove(cardDataElement);
                        if (Iec101Svr.ServerIec101List.Count == 2)
                        {
                            var delData = Iec101Svr.ServerIec101List[1].TIGroup.FirstOrDefault(r => r.UniqueSignalIdentifier == cardDataElement.UniqueSignalIdentifier);
                            if (delData != null)
                                Iec101Svr.ServerIec101List[1].TIGroup.Remove(delData);
                        }
                    }
                }
            }

            if (Server0.TUGroup.Count > 0)
            {
                ObservableCollection<CardDataElementIec> localList2 = new ObservableCollection<CardDataElementIec>();
                localList2.AddRange(Server0.TUGroup);
                foreach (var cardDataElement in localList2)
                {
                    // The TU list is checked for 0x0213 and 0x0113 with type 3, 0x0115–0x0118
                    // through ModbusCli with types 5–8, and 0x0215–0x0218 through Iec101Cli with
                    // types 5–8.
                    if ((cardDataElement.UniqueSignalIdentifier & 0xFFFF) == 0x0213 && !Iec101Cli.CheckIdentifierInConfigFrom101Serv(3, cardDataElement.UniqueSignalIdentifier))
                    {
                        Server0.TUGroup.Remove(cardDataElement);
                        if (Iec101Svr.ServerIec101List.Count == 2)
                        {
                            var delData = Iec101Svr.ServerIec101List[1].TUGroup.FirstOrDefault(r => r.UniqueSignalIdentifier == cardDataElement.UniqueSignalIdentifier);
                            if (delData != null)
                                Iec101Svr.ServerIec101List[1].TUGroup.Remove(delData);
                        };
                    }

                    if ((cardDataElement.UniqueSignalIdentifier & 0xFFFF) == 0x0113 && !ModbusCli.CheckIdentifierInConfigFromMBServ(3, cardDataElement.UniqueSignalIdentifier))
                    {
                        // Если диагностического сигнала нет в конфигурации модбаса, то удаляем его
                        Server0.TUGroup.Remove(cardDataElement);
                        if (Iec101Svr.ServerIec101List.Count == 2)
                        {
                            var delData = Iec101Svr.ServerIec101List[1].TUGroup.FirstOrDefault(r => r.UniqueSignalIdentifier == cardDataElement.UniqueSignalIdentifier);
                            if (delData != null)
                                Iec101Svr.ServerIec101List[1].TUGroup.Remove(delData);
                        };
                    }

                    if ((cardDataElement.UniqueSignalIdentifier & 0xFFFF) == 0x0115 && !ModbusCli.CheckIdentifierInConfigFromMBServ(5, cardDataElement.UniqueSignalIdentifier))
                    {
                        // Если диагностического сигнала нет в конфигурации модбаса, то удаляем его
                        Server0.TUGroup.Remove(cardDataElement);
                        if (Iec101Svr.ServerIec101List.Count == 2)
                        {
                            var delData = Iec101Svr.ServerIec101List[1].TUGroup.FirstOrDefault(r => r.UniqueSignalIdentifier == cardDataElement.UniqueSignalIdentifier);
                            if (delData != null)
                                Iec101Svr.ServerIec101List[1].TUGroup.Remove(delData);
                        };
                    }

                    if ((cardDataElement.UniqueSignalIdentifier & 0xFFFF) == 0x0116 && !ModbusCli.CheckIdentifierInConfigFromMBServ(6, cardDataElement.UniqueSignalIdentifier))
                    {
                        // Если диагностического сигнала нет в конфигурации модбаса, то удаляем его
                        Server0.TUGroup.Remove(cardDataElement);
                        if (Iec101Svr.ServerIec101List.Count == 2)
                        {
                            var delData = Iec101Svr.ServerIec101List[1].TUGroup.FirstOrDefault(r => r.UniqueSignalIdentifier == cardDataElement.UniqueSignalIdentifier);
                            if (delData != null)
                                Iec101Svr.ServerIec101List[1].TUGroup.Remove(delData);
                        };
                    }

                    if ((cardDataElement.UniqueSignalIdentifier & 0xFFFF) == 0x0117 && !ModbusCli.CheckIdentifierInConfigFromMBServ(7, cardDataElement.UniqueSignalIdentifier))
                    {
                        // Если диагностического сигнала нет в конфигурации модбаса, то удаляем его
                        Server0.TUGroup.Remove(cardDataElement);
                        if (Iec101Svr.ServerIec101List.Count == 2)
                        {
                            var delData = Iec101Svr.ServerIec101List[1].TUGroup.FirstOrDefault(r => r.UniqueSignalIdentifier == cardDataElement.UniqueSignalIdentifier);
                            if (delData != null)
                                Iec101Svr.ServerIec101List[1].TUGroup.Remove(delData);
                        };
                    }

                    if ((cardDataElement.UniqueSignalIdentifier & 0xFFFF) == 0x0118 && !ModbusCli.CheckIdentifierInConfigFromMBServ(8, cardDataElement.UniqueSignalIdentifier))
                    {
                            // Если диагностического сигнала нет в конфигурации модбаса, то удаляем его
                            Server0.TUGroup.Remove(cardDataElement);
                        if (Iec101Svr.ServerIec101List.Count == 2)
                        {
                            var delData = Iec101Svr.ServerIec101List[1].TUGroup.FirstOrDefault(r => r.UniqueSignalIdentifier == cardDataElement.UniqueSignalIdentifier);
                            if (delData != null)
                                Iec101Svr.ServerIec101List[1].TUGroup.Remove(delData);
                        };
                    }

                    if ((cardDataElement.UniqueSignalIdentifier & 0xFFFF) == 0x0215 && !Iec101Cli.CheckIdentifierInConfigFrom101Serv(5, cardDataElement.UniqueSignalIdentifier))
                    {
                        Server0.TUGroup.Remove(cardDataElement);
                        if (Iec101Svr.ServerIec101List.Count == 2)
                        {
                            var delData = Iec101Svr.ServerIec101List[1].TUGroup.FirstOrDefault(r => r.UniqueSignalIdentifier == cardDataElement.UniqueSignalIdentifier);
                            if (delData != null)
                                Iec101Svr.ServerIec101List[1].TUGroup.Remove(delData);
                        };
                    }

                    if ((cardDataElement.UniqueSignalIdentifier & 0xFFFF) == 0x0216 && !Iec101Cli.CheckIdentifierInConfigFrom101Serv(6, cardDataElement.UniqueSignalIdentifier))
                    {
                        Server0.TUGroup.Remove(cardDataElement);
                        if (Iec101Svr.ServerIec101List.Count == 2)
                        {
                            var delData = Iec101Svr.ServerIec101List[1].TUGroup.FirstOrDefault(r => r.UniqueSignalIdentifier == cardDataElement.UniqueSignalIdentifier);
                            if (delData != null)
                                Iec101Svr.ServerIec101List[1].TUGroup.Remove(delData);
                        };
                    }

                    if ((cardDataElement.UniqueSignalIdentifier & 0xFFFF) == 0x0217 && !Iec101Cli.CheckIdentifierInConfigFrom101Serv(7, cardDataElement.UniqueSignalIdentifier))
                    {
                        Server0.TUGroup.Remove(cardDataElement);
                        if (Iec101Svr.ServerIec101List.Count == 2)
                        {
                            var delData = Iec101Svr.ServerIec101List[1].TUGroup.FirstOrDefault(r => r.UniqueSignalIdentifier == cardDataElement.UniqueSignalIdentifier);
                            if (delData != null)
                                Iec101Svr.ServerIec101List[1].TUGroup.Remove(delData);
                        };
                    }

                    if ((cardDataElement.UniqueSignalIdentifier & 0xFFFF) == 0x0218 && !Iec101Cli.CheckIdentifierInConfigFrom101Serv(8, cardDataElement.UniqueSignalIdentifier))
                    {
                        Server0.TUGroup.Remove(cardDataElement);
                        if (Iec101Svr.ServerIec101List.Count == 2)
                        {
                            var delData = Iec101Svr.ServerIec101List[1].TUGroup.FirstOrDefault(r => r.UniqueSignalIdentifier == cardDataElement.UniqueSignalIdentifier);
                            if (delData != null)
                                Iec101Svr.ServerIec101List[1].TUGroup.Remove(delData);
                        }
                    }
                }

                // The same TU checks are repeated on the first 104 server's TU list, removing from
                // both 104 servers. This pass sits inside the 101 TU block, so it runs only when
                // server 0 of the 101 list has TU entries.
                ObservableCollection<CardDataElementIec> localList3 = new ObservableCollection<CardDataElementIec>();
                localList3.AddRange(Iec104Svr.ServerIec104List[0].TUGroup);
                foreach (var cardDataElement in localList3)
                {
                    var identifier = (ushort)(cardDataElement.UniqueSignalIdentifier & 0xFFFF);
                    bool isRemove = false;
                    switch (identifier)
                    {
                        case 0x0213:
                            isRemove = !Iec101Cli.CheckIdentifierInConfigFrom101Serv(3, cardDataElement.UniqueSignalIdentifier);
                            break;
                        case 0x0113:
                            isRemove = !ModbusCli.CheckIdentifierInConfigFromMBServ(3, cardDataElement.UniqueSignalIdentifier);
                            break;
                        case 0x0115:
                            isRemove = !ModbusCli.CheckIdentifierInConfigFromMBServ(5, cardDataElement.UniqueSignalIdentifier);
                            break;
                        case 0x0116:
                            isRemove = !ModbusCli.CheckIdentifierInConfigFromMBServ(6, cardDataElement.UniqueSignalIdentifier);
                            break;
                        case 0x0117:
                            isRemove = !ModbusCli.CheckIdentifierInConfigFromMBServ(7, cardDataElement.UniqueSignalIdentifier);
                            break;
                        case 0x0118:
                            isRemove = !ModbusCli.CheckIdentifierInConfigFromMBServ(8, cardDataElement.UniqueSignalIdentifier);
                            break;
                        case 0x0215:
                            isRemove = !Iec101Cli.CheckIdentifierInConfigFrom101Serv(5, cardDataElement.UniqueSignalIdentifier);
                            break;
                        case 0x0216:
                            isRemove = !Iec101Cli.CheckIdentifierInConfigFrom101Serv(6, cardDataElement.UniqueSignalIdentifier);
                            break;
                        case 0x0217:
                            isRemove = !Iec101Cli.CheckIdentifierInConfigFrom101Serv(7, cardDataElement.UniqueSignalIdentifier);
                            break;
                        case 0x0218:
                            isRemove = !Iec101Cli.CheckIdentifierInConfigFrom101Serv(8, cardDataElement.UniqueSignalIdentifier);
                            break;

                            // Протоколы, которые не относятся к ТУ — не обрабатываем сложные условия
                        case 0x0112:
                        case 0x0114:
                        case 0x0214:
                            break;
                        default:
                            // Все остальные — не ТУ, пропускаем
                            break;
                    }

                    // isRemove is set only by the TU cases of the switch, and this test repeats
                    // that restriction before removing.
                    if (isRemove)
                    {
                        // Допустимые идентификаторы для ТУ
                        if (identifier == 0x0213 || identifier == 0x0113 || identifier == 0x0215 || identifier == 0x0216 ||
                            identifier == 0x0217 || identifier == 0x0218 || identifier == 0x0115 || identifier == 0x0116 ||
                            identifier == 0x0117 || identifier == 0x0118)
                        {
                            Iec104Svr.ServerIec104List[0].TUGroup.Remove(cardDataElement);
                            if (Iec104Svr.ServerIec104List.Count == 2)
                            {
                                var delData = Iec104Svr.ServerIec104List[1].TUGroup
                                    .FirstOrDefault(r => r.UniqueSignalIdentifier == cardDataElement.UniqueSignalIdentifier);
                                if (delData != null)
                                    Iec104Svr.ServerIec104List[1].TUGroup.Remove(delData);
                            }
                        }
                    }
                }
            }

            // Without the extra module, entries matching the module's digital inputs and outputs
            // (TS) or analog inputs and outputs (TI) are removed. CheckCardElementsFromCliInSrv
            // adds them only when ExtModule is 1.
            if (DevInfo.ExtModule == 0)
            {
                foreach (var dInput in DInpExt1.DInputs)
                {
                    var val = Iec101Svr.ServerIec101List[0].TSGroup.FirstOrDefault(r => r.UniqueSignalIdentifier == dInput.Id);

                    if (val != null)
                    {
                        Iec101Svr.ServerIec101List[0].TSGroup.Remove(val);
                        if (Iec101Svr.ServerIec101List.Count == 2)
                        {
                            var delData = Iec101Svr.ServerIec101List[1].TSGroup.FirstOrDefault(r => r.UniqueSignalIdentifier == val.UniqueSignalIdentifier);
                            if (delData != null)
                                Iec101Svr.ServerIec101List[1].TSGroup.Remove(delData);
                        };
                    }
                }

                foreach (var dOutput in DOutExt1.DOutputs)
                {
                    var val = Iec101Svr.ServerIec101List[0].TSGroup.FirstOrDefault(r => r.UniqueSignalIdentifier == dOutput.SelfId);

                    if (val != null)
                    {
                        Iec101Svr.ServerIec101List[0].TSGroup.Remove(val);
                        if (Iec101Svr.ServerIec101List.Count == 2)
                        {
                            var delData = Iec101Svr.ServerIec101List[1].TSGroup.FirstOrDefault(r => r.UniqueSignalIdentifier == val.UniqueSignalIdentifier);
                            if (delData != null)
                                Iec101Svr.ServerIec101List[1].TSGroup.Remove(delData);
                        };
                    }
                }
                foreach (var aInput in AInpExt1.AInputs)
                {
                    var val = Iec101Svr.ServerIec101List[0].TIGroup.FirstOrDefault(r => r.UniqueSignalIdentifier == aInput.Id);
                    if (val != null)
                    {
                        Iec101Svr.ServerIec101List[0].TIGroup.Remove(val);
                        if (Iec101Svr.ServerIec101List.Count == 2)
                        {
                            var delData = Iec101Svr.ServerIec101List[1].TIGroup.FirstOrDefault(r => r.UniqueSignalIdentifier == val.UniqueSignalIdentifier);
                            if (delData != null)
                                Iec101Svr.ServerIec101List[1].TIGroup.Remove(delData);
                        };
                    }
                }

                foreach (var aOutput in AOutExt1.AOutputs)
                {
                    var val = Iec101Svr.ServerIec101List[0].TIGroup.FirstOrDefault(r => r.UniqueSignalIdentifier == aOutput.SelfId);
                    if (val != null)
                    {
                        Iec101Svr.ServerIec101List[0].TIGroup.Remove(val);
                        if (Iec101Svr.ServerIec101List.Count == 2)
                        {
                            var delData = Iec101Svr.ServerIec101List[1].TIGroup.FirstOrDefault(r => r.UniqueSignalIdentifier == val.UniqueSignalIdentifier);
                            if (delData != null)
                                Iec101Svr.ServerIec101List[1].TIGroup.Remove(delData);
                        };
                    }
                }
            }

            // Flexible-logic outputs: TI entries whose low 16 bits are 0x8001 and TS entries
            // ending in 0x8000 are removed when the matching FLByteCode list holds no equal Id.
            if (FLByteCode.AnalogOutputSignalProps != null)
            {
                ObservableCollection<CardDataElementIec> localList4 = new ObservableCollection<CardDataElementIec>();
                localList4.AddRange(Iec101Svr.ServerIec101List[0].TIGroup);
                foreach (var cardDataElement in localList4)
                {
                    if ((cardDataElement.UniqueSignalIdentifier & 0xFFFF) == 0x8001 && FLByteCode.AnalogOutputSignalProps.FirstOrDefault(r => r.Id == cardDataElement.UniqueSignalIdentifier) == null)
                    {
                        Iec101Svr.ServerIec101List[0].TIGroup.Remove(cardDataElement);
                        if (Iec101Svr.ServerIec101List.Count == 2)
                        {
                            var delData = Iec101Svr.ServerIec101List[1].TIGroup.FirstOrDefault(r => r.UniqueSignalIdentifier == cardDataElement.UniqueSignalIdentifier);
                            if (delData != null)
                                Iec101Svr.ServerIec101List[1].TIGroup.Remove(delData);
                        };
                    }
                }
            }

            if(FLByteCode.DiscreteOutputSignalProps != null)
            {
                ObservableCollection<CardDataElementIec> localList5 = new ObservableCollection<CardDataElementIec>();
                localList5.AddRange(Iec101Svr.ServerIec101List[0].TSGroup);
                foreach (var cardDataElement in localList5)
                {
                    if ((cardDataElement.UniqueSignalIdentifier & 0xFFFF) == 0x8000 && FLByteCode.DiscreteOutputSignalProps.FirstOrDefault(r => r.Id == cardDataElement.UniqueSignalIdentifier) == null)
                    {
                        Iec101Svr.ServerIec101List[0].TSGroup.Remove(cardDataElement);
                        if (Iec101Svr.ServerIec101List.Count == 2)
                        {
                            var delData = Iec101Svr.ServerIec101List[1].TSGroup.FirstOrDefault(r => r.UniqueSignalIdentifier == cardDataElement.UniqueSignalIdentifier);
                            if (delData != null)
                                Iec101Svr.ServerIec101List[1].TSGroup.Remove(delData);
                        };
                    }
                }
            }

            // Flexible-logic TU entries, recognised by ModbusInputs.IsFlexibleLogicTcId, are
            // removed from both the 101 and the 104 TU lists when TeleControlInputSignalProps
            // lacks their id.
            if (FLByteCode.TeleControlInputSignalProps != null)
            {
                ObservableCollection<CardDataElementIec> localList5 = new ObservableCollection<CardDataElementIec>();
                localList5.AddRange(Iec101Svr.ServerIec101List[0].TUGroup);
                foreach (var cardDataElement in localList5)
                {
                    if (ModbusInputs.IsFlexibleLogicTcId(cardDataElement.UniqueSignalIdentifier) && FLByteCode.TeleControlInputSignalProps.FirstOrDefault(r => r.Id == cardDataElement.UniqueSignalIdentifier) == null)
                    {
                        Iec101Svr.ServerIec101List[0].TUGroup.Remove(cardDataElement);
                        if (Iec101Svr.ServerIec101List.Count == 2)
                        {
                            var delData = Iec101Svr.ServerIec101List[1].TUGroup.FirstOrDefault(r => r.UniqueSignalIdentifier == cardDataElement.UniqueSignalIdentifier);
                            if (delData != null)
                                Iec101Svr.ServerIec101List[1].TUGroup.Remove(delData);
                        };
                    }
                }

                ObservableCollection<CardDataElementIec> localList4 = new ObservableCollection<CardDataElementIec>();
                localList4.AddRange(Iec104Svr.ServerIec104List[0].TUGroup);
                foreach (var cardDataElement in localList4)
                {
                    if (ModbusInputs.IsFlexibleLogicTcId(cardDataElement.UniqueSignalIdentifier) && FLByteCode.TeleControlInputSignalProps.FirstOrDefault(r => r.Id == cardDataElement.UniqueSignalIdentifier) == null)
                    {
                        Iec104Svr.ServerIec104List[0].TUGroup.Remove(cardDataElement);
                        if (Iec104Svr.ServerIec104List.Count == 2)
                        {
                            var delData = Iec104Svr.ServerIec104List[1].TUGroup.FirstOrDefault(r => r.UniqueSignalIdentifier == cardDataElement.UniqueSignalIdentifier);
                            if (delData != null)
                                Iec104Svr.ServerIec104List[1].TUGroup.Remove(delData);
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Adds a new CardDataElementIec for id and type to srv0 when id is not in hashSet, and to
        /// srv1 when srv1 exists and id is not in hashSetSrv1. hashSetSrv1 is not read when srv1 is
        /// null, so it may be null then. The sets are not updated here, so an id offered twice is
        /// added twice; CleanDuplicates, run later by UpdateListModbusServer, keeps one.
        /// </summary>
        public void CheckCardDataElementInServer(HashSet<uint> hashSet, HashSet<uint> hashSetSrv1, uint id, byte type, ServerIec101 srv0, ServerIec101 srv1)
        {
            if (!hashSet.Contains(id) )
            {
                var t = new CardDataElementIec(id, type);
                srv0.AddToGroup(type, t);
            }

            if (srv1 != null && !hashSetSrv1.Contains(id))
            {
                var t = new CardDataElementIec(id, type);
                srv1.AddToGroup(type, t);
            }
        }

        /// <summary>
        /// Same as the overload above, but for the pair of 104 servers.
        /// </summary>
        public void CheckCardDataElementInServer(HashSet<uint> hashSet, HashSet<uint> hashSetSrv1, uint id, byte type, ServerIec104 srv0, ServerIec104 srv1)
        {
            if (!hashSet.Contains(id))
            {
                var t = new CardDataElementIec(id, type);
                srv0.AddToGroup(type, t);
            }

            if (srv1 != null && !hashSetSrv1.Contains(id))
            {
                var t = new CardDataElementIec(id, type);
                srv1.AddToGroup(type, t);
            }
        }

        public ICommand CleanColumnDataSetsCommand { get; }
        /// <summary>
        /// The parameter has the form "&lt;server index&gt;_&lt;column&gt;". Example: "1_3" clears
        /// SporadicTransmissionASDUType on every data set of server 1, while "0_All" asks for
        /// confirmation and resets every data set of server 0 to its defaults. Columns 1–9 each
        /// zero one field. An unknown column changes nothing but still calls UpdateData for each
        /// set.
        /// </summary>
        public void OnCleanColumnDataSetsCommandExecuted(object p)
        {
            if (p is string param)
            {
                var parts = param.Split('_');
                // A non-numeric server part returns at once. The server index is then used
                // directly as an index into the 104 list.
                if (!int.TryParse(parts[0], out int part)) return;

                var columnName = parts[1];
                if (columnName == "All")
                    if (!ErrorModalDialog.ShowYesNoMessage("Вы уверены что хотите сбросить значения на стандартные?", "Да", "Нет"))
                    { return; }

                foreach (var dataSet in Iec104Svr.ServerIec104List[part].ConfigurationGroup)
                {
                    switch (columnName)
                    {
                        case "1":
                            dataSet.CyclicTransmissionASDUType = 0;
                            break;
                        case "2":
                            dataSet.BackgroundScanningASDUType = 0;
                            break;
                        case "3":
                            dataSet.SporadicTransmissionASDUType = 0;
                            break;
                        case "4":
                            dataSet.GeneralSurveyASDUType = 0;
                            break;
                        case "5":
                            dataSet.GroupSurveyASDU = 0;
                            break;
                        case "6":
                            dataSet.GroupSurveyASDUType = 0;
                            break;
                        case "7":
                            dataSet.CounterSurveyASDUType = 0;
                            break;
                        case "8":
                            dataSet.CounterGroupSurveyASDU = 0;
                            break;
                        case "9":
                            dataSet.CounterGroupSurveyASDUType = 0;
                            break;
                        case "All":
                            dataSet.ResetToDefaultDataSets();
                            break;
                    }
                    // UpdateData runs for each data set after the change, whichever column was
                    // chosen.
                    dataSet.UpdateData();
                }
            }
        }

        // Проверяем, что все элементы из IEC-устройства присутствуют в конфигурации сервера, если нет - добавляем
        public void CheckCardElementsFromCliInSrv()
        {

            // Addition pass: each identifier reported by the clients, the extra module and
            // flexible logic gets an entry on both 101 servers, and TU identifiers also on both
            // 104 servers, unless it is already there. Presence is tested against hash sets built
            // once at the start.
            if (Iec101Svr.ServerIec101List.Count == 0)
                return;

            var Server0 = Iec101Svr.ServerIec101List[0];
            var Server1 = Iec101Svr.ServerIec101List.Count > 1 ? Iec101Svr.ServerIec101List[1] : null;

            var Server0_104 = Iec104Svr.ServerIec104List[0];
            var Server1_104 = Iec104Svr.ServerIec104List.Count > 1 ? Iec104Svr.ServerIec104List[1] : null;

            

            // The sets for the second servers are null when those servers are missing.
            // CheckCardDataElementInServer never reads them in that case.
            var hashSetTS1 = Server0.TSGroup.Select(e => e.UniqueSignalIdentifier).ToHashSet();
            var hashSetTI1 = Server0.TIGroup.Select(e => e.UniqueSignalIdentifier).ToHashSet();
            var hashSetTU1 = Server0.TUGroup.Select(e => e.UniqueSignalIdentifier).ToHashSet();
            var hashSetTUSrv104 = Server0_104.TUGroup.Select(e => e.UniqueSignalIdentifier).ToHashSet();

            var hashSetTS2 = Server1?.TSGroup.Select(e => e.UniqueSignalIdentifier).ToHashSet();
            var hashSetTI2 = Server1?.TIGroup.Select(e => e.UniqueSignalIdentifier).ToHashSet();
            var hashSetTU2 = Server1?.TUGroup.Select(e => e.UniqueSignalIdentifier).ToHashSet();
            var hashSetTUSrv104_2 = Server1_104?.TUGroup.Select(e => e.UniqueSignalIdentifier).ToHashSet();


            // Local helpers bind the server pair: Check targets the two 101 servers and Check104
            // the two 104 servers.
            void Check(IEnumerable<uint> ids, byte type, HashSet<uint> srvSet, HashSet<uint> srvSet1)
            {
                foreach (var id in ids)
                    CheckCardDataElementInServer(srvSet, srvSet1, id, type, Server0, Server1);
            }
            void Check104(IEnumerable<uint> ids, byte type, HashSet<uint> srvSet, HashSet<uint> srvSet1)
            {
                foreach (var id in ids)
                    CheckCardDataElementInServer(srvSet, srvSet1, id, type, Server0_104, Server1_104);
            }

            // Client type numbers map onto server groups: 1→TS (1), 2 and 4→TI (2), and 3 and
            // 5–8→TU (3). TU identifiers go into the 101 and the 104 TU lists alike. Example: an
            // id from GetHashSetByType(4) becomes a type-2 entry in the TI group.
            Check(Iec101Cli.GetHashSetByType(1), 1, hashSetTS1, hashSetTS2);
            Check(Iec101Cli.GetHashSetByType(2), 2, hashSetTI1, hashSetTI2);
            Check(Iec101Cli.GetHashSetByType(3), 3, hashSetTU1, hashSetTU2);
            Check(Iec101Cli.GetHashSetByType(4), 2, hashSetTI1, hashSetTI2);
            Check(Iec101Cli.GetHashSetByType(5), 3, hashSetTU1, hashSetTU2);
            Check(Iec101Cli.GetHashSetByType(6), 3, hashSetTU1, hashSetTU2);
            Check(Iec101Cli.GetHashSetByType(7), 3, hashSetTU1, hashSetTU2);
            Check(Iec101Cli.GetHashSetByType(8), 3, hashSetTU1, hashSetTU2);
            // 104
            Check104(Iec101Cli.GetHashSetByType(3), 3, hashSetTUSrv104, hashSetTUSrv104_2);
            Check104(Iec101Cli.GetHashSetByType(5), 3, hashSetTUSrv104, hashSetTUSrv104_2);
            Check104(Iec101Cli.GetHashSetByType(6), 3, hashSetTUSrv104, hashSetTUSrv104_2);
            Check104(Iec101Cli.GetHashSetByType(7), 3, hashSetTUSrv104, hashSetTUSrv104_2);
            Check104(Iec101Cli.GetHashSetByType(8), 3, hashSetTUSrv104, hashSetTUSrv104_2);

            // The Modbus client uses the same type mapping, again adding TU identifiers to both
            // the 101 and the 104 lists.
            Check(ModbusCli.GetHashSetByType(1), 1, hashSetTS1, hashSetTS2);
            Check(ModbusCli.GetHashSetByType(2), 2, hashSetTI1, hashSetTI2);
            Check(ModbusCli.GetHashSetByType(4), 2, hashSetTI1, hashSetTI2);
            Check(ModbusCli.GetHashSetByType(3), 3, hashSetTU1, hashSetTU2);
            Check(ModbusCli.GetHashSetByType(5), 3, hashSetTU1, hashSetTU2);
            Check(ModbusCli.GetHashSetByType(6), 3, hashSetTU1, hashSetTU2);
            Check(ModbusCli.GetHashSetByType(7), 3, hashSetTU1, hashSetTU2);
            Check(ModbusCli.GetHashSetByType(8), 3, hashSetTU1, hashSetTU2);
            // 104
            Check104(ModbusCli.GetHashSetByType(3), 3, hashSetTUSrv104, hashSetTUSrv104_2);
            Check104(ModbusCli.GetHashSetByType(5), 3, hashSetTUSrv104, hashSetTUSrv104_2);
            Check104(ModbusCli.GetHashSetByType(6), 3, hashSetTUSrv104, hashSetTUSrv104_2);
            Check104(ModbusCli.GetHashSetByType(7), 3, hashSetTUSrv104, hashSetTUSrv104_2);
            Check104(ModbusCli.GetHashSetByType(8), 3, hashSetTUSrv104, hashSetTUSrv104_2);

            // Extra-module identifiers are added only when ExtModule is 1: digital inputs and
            // outputs as TS, analog ones as TI.
            if (DevInfo.ExtModule == 1)
            {
                Check(DInpExt1.HashId, 1, hashSetTS1, hashSetTS2);
                Check(DOutExt1.HashId, 1, hashSetTS1, hashSetTS2);
                Check(AInpExt1.HashId, 2, hashSetTI1, hashSetTI2);
                Check(AOutExt1.HashId, 2, hashSetTI1, hashSetTI2);
            }

            

            // Flexible-logic analog outputs go to TI and discrete outputs to TS. Telecontrol
            // inputs go to TU on both the 101 and the 104 servers.
            foreach (var item in FLByteCode.AnalogOutputSignalProps)
                CheckCardDataElementInServer(hashSetTI1, hashSetTI2, item.Id, 2, Server0, Server1);

            foreach (var item in FLByteCode.DiscreteOutputSignalProps)
                CheckCardDataElementInServer(hashSetTS1, hashSetTS2, item.Id, 1, Server0, Server1);

            foreach (var item in FLByteCode.TeleControlInputSignalProps)
            {
                CheckCardDataElementInServer(hashSetTU1, hashSetTU2, item.Id, 3, Server0, Server1);
                Check104(new uint[] { item.Id }, 3, hashSetTUSrv104, hashSetTUSrv104_2);
            }
        }

        /// <summary>
        /// Refreshes bindings by raising a change with a null name, then naming the selection and
        /// group-id properties one by one.
        /// </summary>
        public void UpdateData()
        {
            NotifyPropertyChanged(null);
            NotifyPropertyChanged("SelectedIECDevice");
            NotifyPropertyChanged("SelectedGroupServer1");
            NotifyPropertyChanged("SelectedGroupServer2");
            NotifyPropertyChanged("GroupIndefierS1");
            NotifyPropertyChanged("GroupIndefierS2");
        }

        /// <summary>
        /// Устанавливает доступность активации ТУ для сервера. При попытке включения с запрещённой привязкой возвращает причину.
        /// </summary>
        private static string SetTuDualServerEnabled(MemoryMaps60870TuDualServer tu, bool server1, bool enabled)
        {
            // When enabling with a block reason present, the reason is returned and the flag is
            // left unchanged. Otherwise the chosen server's flag is set and null is returned.
            if (enabled && tu.ActivationBlockedReason != null)
                return tu.ActivationBlockedReason;
            if (server1)
                tu.IsEnabledS1 = enabled;
            else
                tu.IsEnabledS2 = enabled;
            return null;
        }

        /// <summary>
        /// TU rows (type 3) are validated against MemoryMaps60870Input.SupportedTuListType, other
        /// rows against their own server-1 group list.
        /// </summary>
        private static BindingList<TypeAndValue> GetValidationListS1(MemoryMaps60870Input input)
        {
            if (input.CardDataElementServ1.ElementTypeIdentifier == 3)
                return MemoryMaps60870Input.SupportedTuListType;

            return input.GroupsComboS1;
        }

        /// <summary>
        /// Same choice for server 2, keyed on the server-2 element's type and using the row's
        /// server-2 group list.
        /// </summary>
        private static BindingList<TypeAndValue> GetValidationListS2(MemoryMaps60870Input input)
        {
            if (input.CardDataElementServ2.ElementTypeIdentifier == 3)
                return MemoryMaps60870Input.SupportedTuListType;

            return input.GroupsComboS2;
        }
    }
}
