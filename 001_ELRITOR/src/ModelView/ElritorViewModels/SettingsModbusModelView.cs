/*
 * Drives the Modbus-server settings screen: it builds a list of Modbus server devices from the
 * model's server card tables and client configurations, filters that list for display, and lets
 * the user check, enable, disable and re-address the signals shown. The server card tables
 * (TSList, TIList, TUList) are first pruned of cards no client still needs and then filled with
 * cards for client, extension-module and flexible-logic signals. After that,
 * UpdateListModbusServer builds ModbusServers and RefreshFilteredServers derives
 * FilteredModbusServers from it. The model's parse-complete, export-prepare, pairing and
 * id-stamping events trigger these rebuilds. The filter properties feed one shared PropertyChanged
 * handler that re-runs the filter, and before export the register addresses can be checked for
 * conflicts.
 */
using Configuration;
using Configuration.Sections;
using DeviceConfiguration.Sections;
using ELRITOR.Command;
using ELRITOR.Dialogs;
using ELRITOR.Helpers;
using ELRITOR.Model.BaseModels;
using ELRITOR.Model.HibiscusModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows.Input;

namespace ELRITOR.ModelView.ElritorViewModels
{
    public class SettingsModbusModelView : Model.Notifier
    {
        // ── Ordinal helper (bits 16-31) ──
        private static uint GetTuOrdinal(uint id) => id >> 16;

        //==================================== основные свойства=====================
        public DeviceModel model { get => DeviceModel.GetInstans(); }
        /// <summary>
        /// Every access to these shortcuts goes through model, which calls DeviceModel.GetInstans()
        /// each time. They therefore read whatever sections the model holds at that moment, not
        /// references captured at construction.
        /// </summary>
        public DevInfo DevInfo { get => model.DevInfo; }
        public ModbusSvr ModbusSvr { get => model.ModbusSvr; }
        public ModbusCli ModbusCli { get => model.ModbusCli; }
        public Iec101Cli Iec101Cli { get => model.Iec101Cli; }
        public DInpExt DInpExt1 { get => model.DInpExt1; }
        public DOutExt DOutExt1 { get => model.DOutExt1; }
        public AInpExt AInpExt1 { get => model.AInpExt1; }
        public AOutExt AOutExt1 { get => model.AOutExt1; }
        public FLByteCode FLByteCode { get => model.FLByteCode; }
        //=======================================================================

        //Выбранное устройство (Элемент комбо - список устройств)
        int selectedModbusDevice = -1;
        /// <summary>
        /// Index into ModbusServers of the device chosen in the combo, or -1 for the "Все" entry.
        /// The handler set up in the constructor re-runs RefreshFilteredServers whenever this
        /// changes. Any value outside -1..Count-1 makes the filtered list empty.
        /// </summary>
        public int SelectedModbusDevice
        {
            get
            {
                return selectedModbusDevice;
            }
            set
            {
                selectedModbusDevice = value;
                NotifyPropertyChanged();
            }
        }

        byte typeSignal;
        /// <summary>
        /// Signal-kind filter for RefreshFilteredServers. 0 keeps every input, while 1, 2 and 3
        /// keep only inputs whose low id byte is in the set listed there for that value.
        /// </summary>
        public byte TypeSignal
        {
            get
            {
                return typeSignal;
            }
            set
            {
                typeSignal = value;
                NotifyPropertyChanged();
            }
        }


        byte typeFunctionCode;
        /// <summary>
        /// Function-code filter: 0 turns it off, and any other value keeps only inputs whose
        /// ModbusCommand equals it.
        /// </summary>
        public byte TypeFunctionCode
        {
            get
            {
                return typeFunctionCode;
            }
            set
            {
                typeFunctionCode = value;
                NotifyPropertyChanged();
            }
        }
        //Тип данных (выбор в комбо, Все, Целое(0), и т.д.)
        byte typeData = 10;
        /// <summary>
        /// Data-type filter. 10 is the "Все" value from ListTypeData and turns the filter off; any
        /// other value must equal an input's TypeData. A value other than 10 also hides every input
        /// whose low id byte is 0x11.
        /// </summary>
        public byte TypeData
        {
            get
            {
                return typeData;
            }
            set
            {
                typeData = value;
                NotifyPropertyChanged();
            }
        }
        //Последовательность байт (выбор в комбо, Все, Big_endian(0), и т.д.)
        byte typeByteOrder = 10;
        /// <summary>
        /// Byte-order filter with the same convention as TypeData. 10, the "Все" entry of
        /// ListByteOrder, turns it off. Any other value must equal an input's ByteOrder and also
        /// hides inputs whose low id byte is 0x11.
        /// </summary>
        public byte TypeByteOrder
        {
            get
            {
                return typeByteOrder;
            }
            set
            {
                typeByteOrder = value;
                NotifyPropertyChanged();
            }
        }
        // Диапазон адресов 
        string range = "0-65535";
        /// <summary>
        /// Address filter text in "min-max" form. The setter notifies first and parses afterwards,
        /// so the filter handler reacts to MinValue and MaxValue, not to Range itself.
        /// </summary>
        public string Range
        {
            get => range;
            set
            {
                range = value;
                NotifyPropertyChanged();
                ParseRange();
            }
        }
        // Мин. адрес
        uint minValue;
        /// <summary>
        /// Inclusive lower bound of the address filter, written only by ParseRange.
        /// </summary>
        public uint MinValue
        {
            get => minValue;
            private set
            {
                minValue = value;
                NotifyPropertyChanged();
            }
        }
        // Макс. адрес
        uint maxValue = 65535;
        /// <summary>
        /// Inclusive upper bound; it starts at 65535 so the default "0-65535" range lets every
        /// address through.
        /// </summary>
        public uint MaxValue
        {
            get => maxValue;
            private set
            {
                maxValue = value;
                NotifyPropertyChanged();
            }
        }
        // Методы для парсинга и валидации диапазона
        private void ParseRange()
        {
            // Empty text, or text that does not split into exactly two parts on '-', leaves both
            // bounds as they were. Otherwise "10-20" gives 10 and 20. Text such as "20-10", "5-"
            // or "0-70000" takes the reset branch: it zeroes both bounds and then assigns Range,
            // whose setter runs ParseRange again and ends with 0 and 65535.
            if (string.IsNullOrEmpty(Range))
                return;

            var parts = Range.Split('-');
            if (parts.Length != 2)
                return;

            if (uint.TryParse(parts[0].Trim(), out uint min) &&
                uint.TryParse(parts[1].Trim(), out uint max) &&
                IsValidRange(min, max))
            {
                MinValue = min;
                MaxValue = max;
            }
            else
            {
                // Некорректный диапазон, сброс на значения по умолчанию
                MinValue = 0;
                MaxValue = 0;
                Range = "0-65535";
            }
        }

        /// <summary>
        /// Accepts a pair only when both ends lie within 0..65535 and min does not exceed max.
        /// Equal ends such as "7-7" select a single address.
        /// </summary>
        private bool IsValidRange(uint min, uint max)
        {
            return min >= 0 && min <= 65535 && max >= 0 && max <= 65535 && min <= max;
        }

        // команда - Сбросить фильтры
        public ICommand ClearFiltresCommand { get; set; }
        /// <summary>
        /// Kept in a field so OnClearFiltresCommandExecuted can detach and re-attach the exact same
        /// delegate.
        /// </summary>
        private System.ComponentModel.PropertyChangedEventHandler _propertyChangedHandler;
        /// <summary>
        /// Resets all filters to their defaults. The handler is detached first so the six property
        /// sets and the nested ParseRange do not each rebuild the filtered list. After it is
        /// re-attached, a single explicit RefreshFilteredServers applies the combined result.
        /// </summary>
        public void OnClearFiltresCommandExecuted(object p)
        {
            PropertyChanged -= _propertyChangedHandler;

            SelectedModbusDevice = -1;
            Range = "0-65535";
            TypeSignal = 0;
            TypeFunctionCode = 0;
            TypeData = 10;
            TypeByteOrder = 10;
            ParseRange();

            PropertyChanged += _propertyChangedHandler;
            RefreshFilteredServers();
        }
        // команда - Очистить выбор устройства
        public ICommand ClearSelectedDeviceCommand { get; set; }
        /// <summary>
        /// Resets only the device choice; the property change itself makes the filter handler
        /// rebuild the list with every server.
        /// </summary>
        public void OnClearSelectedDeviceCommandExecuted(object p)
        {
            SelectedModbusDevice = -1;
        }

        /// <summary>
        /// Built anew on every read. The first entry, "Все", carries -1, matching
        /// SelectedModbusDevice's "all" value. Each following entry carries its server's index in
        /// ModbusServers, so the combo value serves directly as that index. UpdateListModbusServer
        /// announces this property after rebuilding the servers.
        /// </summary>
        public ObservableCollection<TypeAndValueWithNoPicked> ModbusServersCombo
        {
            get
            {
                var list = new ObservableCollection<TypeAndValueWithNoPicked>
    {
        new TypeAndValueWithNoPicked { DisplayName= "Все",                           Value = -1 }
    };

                for (int i = 0; i < ModbusServers.Count; i++)
                {
                    list.Add(new TypeAndValueWithNoPicked
                    {
                        DisplayName = ModbusServers[i].NameDevice,
                        Value = i
                    });
                }

                return list;
            }
        }
        // Список отфильтрованных серверов 
        public ObservableCollection<ModbusServer> FilteredModbusServers { get; } = new ObservableCollection<ModbusServer>();
        /// <summary>
        /// Rebuilds FilteredModbusServers from ModbusServers. Each input of each server in scope is
        /// tested against every filter in turn, and a new ModbusServer is built from the server and
        /// its surviving inputs.
        /// </summary>
        private void RefreshFilteredServers()
        {
            FilteredModbusServers.Clear();

            // Если выбрано "Все" или выбранный сервер находится в базовой коллекции
            IEnumerable<ModbusServer> serversToProcess;
            // -1 takes every server, a valid index takes just that one, and any other value takes
            // none. A stale index therefore leaves the list empty instead of throwing.
            if (SelectedModbusDevice == -1)
            {
                serversToProcess = ModbusServers;
            }
            else if (SelectedModbusDevice >= 0 && SelectedModbusDevice < ModbusServers.Count)
            {
                serversToProcess = new[] { ModbusServers[SelectedModbusDevice] };
            }
            else
            {
                serversToProcess = Enumerable.Empty<ModbusServer>();
            }

            foreach (var server in serversToProcess)
            {
                var filteredInputs = new List<ModbusInputs>();
                foreach (var input in server.ModbusInputs)
                {
                    // Inclusive address window from the Range filter; with the default 0..65535
                    // nothing is dropped here.
                    if (input.Address < MinValue || input.Address > MaxValue)
                        continue;

                    // A zero function-code filter skips this test entirely, so inputs with any
                    // ModbusCommand pass.
                    if (TypeFunctionCode != 0 && input.ModbusCommand != TypeFunctionCode)
                        continue;

                    if (TypeData != 10 && input.TypeData != TypeData)
                        continue;

                    if (TypeByteOrder != 10 && input.ByteOrder != TypeByteOrder)
                        continue;

                    // Only the lowest byte of the id drives the signal-kind tests below; for id
                    // 0x00050113 it is 0x13.
                    byte baseId = (byte)(input.Id & 0xFF);
                    // Inputs with low byte 0x11 are hidden as soon as either the data-type or the
                    // byte-order filter is set.
                    if (baseId == 0x11 && (TypeByteOrder != 10 || TypeData != 10))
                        continue;

                    // TypeSignal 1 keeps low bytes 0x11 and 0x14, 2 keeps 0x12, and 3 keeps 0x13
                    // and 0x15 to 0x18. An input with low byte 0x13 therefore survives only when
                    // TypeSignal is 0 or 3.
                    if (TypeSignal == 1 && baseId != 0x11 && baseId != 0x14)
                        continue;

                    if (TypeSignal == 2 && baseId != 0x12)
                        continue;

                    if (TypeSignal == 3 && baseId != 0x13 && baseId != 0x15
                        && baseId != 0x16 && baseId != 0x17 && baseId != 0x18)
                        continue;

                    filteredInputs.Add(input);
                }

                // Servers with no matching input are left out of the view instead of appearing
                // empty.
                if (filteredInputs.Count > 0)
                {
                    // A new server object is built on every refresh from the original server and
                    // the surviving inputs.
                    var filteredServer = new ModbusServer(server, filteredInputs);
                    // Servers shown for a single selected device get IsNotExpanded true. Under
                    // "Все" they get false, subject to the count rule below.
                    filteredServer.IsNotExpanded = (SelectedModbusDevice != -1);
                    FilteredModbusServers.Add(filteredServer);
                }
            }

            // When fewer than three servers survive, every one gets IsNotExpanded true, overriding
            // the value set above. With two servers under "Все", both end up true.
            if (FilteredModbusServers.Count < 3)
            {
                foreach (var filteredServer in FilteredModbusServers)
                {
                    filteredServer.IsNotExpanded = true;
                }
            }
        }

        // Выбранны по типам
        bool isCheckedTS;
        /// <summary>
        /// Setting any of the three type flags re-applies all three to the inputs currently shown,
        /// before the notification goes out.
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
        bool isCheckedTI;
        public bool IsCheckedTI
        {
            get { return isCheckedTI; }
            set
            {
                isCheckedTI = value;
                CheckSignals();
                NotifyPropertyChanged();
            }
        }
        bool isCheckedTU;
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
        //Проставить выбранны по типам
        public void CheckSignals()
        {
            // Covers only FilteredModbusServers. Inputs without a CardDataElement, or whose
            // element type is not 1, 2 or 3, keep their IsChecked value.
            foreach (var server in FilteredModbusServers)
            {
                foreach (var input in server.ModbusInputs)
                {
                    if (input.CardDataElement != null)
                    {
                        switch (input.CardDataElement.ElementTypeIdentifier)
                        {
                            case 1: input.IsChecked = IsCheckedTS; break;
                            case 2: input.IsChecked = IsCheckedTI; break;
                            case 3: input.IsChecked = IsCheckedTU; break;
                        }
                    }
                }
            }
        }

        public ICommand SetAllSettingsForPickedSignalsCommand { get; }
        /// <summary>
        /// Re-runs address assignment with the current StartAddress. Because StartAddress is a
        /// ushort, the boxed value passes the type test in OnStartAddressChangeCommandExecute.
        /// </summary>
        public void OnSetAllSettingsForPickedSignalsCommandExecuted(object p)
        {
            OnStartAddressChangeCommandExecute(StartAddress);
        }
        /// <summary>
        /// Full server list built by UpdateListModbusServer; the filtered view, address assignment
        /// and conflict validation all read from it.
        /// </summary>
        private ObservableCollection<ModbusServer> modbusServers = new ObservableCollection<ModbusServer>();
        public ObservableCollection<ModbusServer> ModbusServers
        {
            get
            {
                return modbusServers;
            }
            set
            {
                modbusServers = value;
                NotifyPropertyChanged();
            }
        }
        public ICommand CheckAllInGroupCommand { get; }
        /// <summary>
        /// Marks only the servers currently shown in FilteredModbusServers, whereas
        /// OnUnCheckAllInGroupCommandExecute clears every server in ModbusServers.
        /// </summary>
        public void OnCheckAllInGroupCommandExecute(object p)
        {
            foreach (var server in FilteredModbusServers)
            {
                server.IsChecked = true;
            }
        }
        public ICommand ExpandAllInGroupCommand { get; }
        /// <summary>
        /// Acts only when the parameter is a bool: true sets IsNotExpanded false on each shown
        /// server, false sets it true, and any other parameter does nothing.
        /// </summary>
        public void OnExpandAllInGroupCommandExecute(object p)
        {
            if (p is bool isExp)
            {
                foreach (var server in FilteredModbusServers)
                {
                    server.IsNotExpanded = !isExp;
                }
            }
        }
        public ICommand SelectionChangedCommand { get; }
        /// <summary>
        /// The parameter is a zero-based selection index; a parameter that is not an int is
        /// ignored.
        /// </summary>
        public void OnSelectionChangedCommandExecute(object p)
        {
            if (p is int i)
            {
                // Shifted by one to line up with ElementTypeIdentifier: index 0 targets type 1,
                // index 1 targets type 2, and index 2 targets type 3.
                i++;
                foreach (var server in FilteredModbusServers)
                {
                    foreach (var input in server.ModbusInputs)
                    {
                        if (input.CardDataElement != null)
                        {
                            var shouldCheck = i == input.CardDataElement.ElementTypeIdentifier;

                            // Inputs with 0x114 in the low 16 bits of their id are handled apart
                            // from their element type: they are checked when type 1 is selected
                            // and unchecked when type 2 is selected. For any other selection they
                            // follow the ordinary type comparison.
                            if (i == 2 && ((input.Id & UInt16.MaxValue) == 0x114))
                                input.IsChecked = false;
                            else if (i == 1 && ((input.Id & UInt16.MaxValue) == 0x114))
                                input.IsChecked = true;
                            else input.IsChecked = shouldCheck;
                        }
                    }
                }
            }
        }
        //шестнадцатиричные числа
        bool isHexNumbers = false;
        /// <summary>
        /// Display flag that is only stored and announced here; nothing in this class reads it.
        /// </summary>
        public bool IsHexNumbers
        {
            get
            {
                return isHexNumbers;
            }
            set
            {
                isHexNumbers = value;
                NotifyPropertyChanged();
            }
        }
        //Начальный адрес
        private ushort _startAddress;
        /// <summary>
        /// Starting register for OnStartAddressChangeCommandExecute. An equal value is not
        /// re-announced, and each change also announces ToolTip_StartAddress so bound views re-read
        /// the computed tooltip.
        /// </summary>
        public ushort StartAddress
        {
            get => _startAddress;
            set
            {
                if (_startAddress != value)
                {
                    _startAddress = value;
                    NotifyPropertyChanged(nameof(StartAddress));
                    NotifyPropertyChanged(nameof(ToolTip_StartAddress));
                }
            }
        }
        public string ToolTip_StartAddress
        {
            get
            {
                // Lists the same reserved ranges that OnStartAddressChangeCommandExecute enforces.
                // Offline mode and card data versions other than 0 use one upper block; version 0
                // uses three blocks.
                if (model.IsOffline)
                {
                    return "Начните с '0x' чтобы задать адрес в HEX\nЗарезервированные диапазоны: 0xFDE0-0xFFFF";
                }
                else
                {
                    var mod = model?.VersionCardData;
                    return mod == 0
                        ? "Начните с '0x' чтобы задать адрес в HEX\nЗарезервированные диапазоны: 0x1-0x2, 0x100-0x1FF, 0xFF00-0xFFFF"
                        : "Начните с '0x' чтобы задать адрес в HEX\nЗарезервированные диапазоны: 0xFDE0-0xFFFF";
                }
            }
        }
        public ICommand StartAddressChangeCommand { get; }
        /// <summary>
        /// Assigns consecutive addresses from a start value to every checked and enabled input of
        /// every server in ModbusServers, in list order, not only to the shown inputs. A first pass
        /// computes each new address and checks it against the reserved ranges for the current
        /// mode. Only if all fit does a second pass write them; otherwise no address changes and an
        /// error dialog appears. Example: start 100 with inputs of 2, 1 and 4 registers gives 100,
        /// 102 and 103.
        /// </summary>
        public void OnStartAddressChangeCommandExecute(object p)
        {
            // A parameter that is not a boxed ushort, such as an int or a string, makes the
            // command do nothing.
            if (p is ushort startAddress)
            {
                //Задание присвоения адресов
                bool validateSuccess = true;

                //Задание счетчика
                int count = 0;

                //Полученное значение помещаем просто начальным значением, т.е. счетчиком присвоений
                ushort tempCount = startAddress;

                // Filled according to the mode and used only in the error message.
                string reservedRangesInfo = "";
                // New addresses in traversal order. The write pass pairs them with inputs by
                // running the same loops with the same checked-and-enabled test.
                List<ushort> validAddresses = new List<ushort>();
                // Offline mode enforces the same single reserved block as a card of any version
                // other than 0.
                if (model.IsOffline)
                {
                    reservedRangesInfo = "0xFDE0-0xFFFF";
                    foreach (var server in ModbusServers)
                    {
                        foreach (var input in server.ModbusInputs)
                        {
                            if (input.IsChecked && input.IsEnabled)
                            {
                                // Computed in uint so that running past the top of the 16-bit
                                // space is detected instead of wrapping. Start 65530 with 10
                                // registers already used gives 65540, which fails the check below.
                                uint begin = tempCount + (uint)count;
                                if (begin > 65535)
                                {
                                    validateSuccess = false;
                                    break;
                                }
                                ushort start = (ushort)begin;
                                // Rejects the input if any of its registers, from start to start +
                                // RegisterCount - 1, falls inside 0xFDE0..0xFFFF.
                                if (DoesOverlapWithReserved(start, (uint)input.RegisterCount, 0xFDE0, 0xFFFF))
                                {
                                    validateSuccess = false;
                                    break;
                                }
                                validAddresses.Add(start);
                                count += input.RegisterCount;
                            }
                        }
                        // The inner break only leaves the input loop; this one leaves the server
                        // loop as well.
                        if (!validateSuccess) break;
                    }
                }
                else
                {
                    // Card data version 0 has three separate reserved ranges and is checked
                    // register by register. Every other version has one block, which
                    // DoesOverlapWithReserved tests as an interval.
                    bool isVersion0 = model?.VersionCardData == 0;
                    reservedRangesInfo = isVersion0
                        ? "0x1-0x2, 0x100-0x1FF, 0xFF00-0xFFFF"
                        : "0xFDE0-0xFFFF";

                    if (isVersion0)
                    {
                        // Используем существующий метод по одному адресу
                        foreach (var server in ModbusServers)
                        {
                            foreach (var input in server.ModbusInputs)
                            {
                                if (input.IsChecked && input.IsEnabled)
                                {
                                    uint begin = tempCount + (uint)count;
                                    if (begin > 65535)
                                    {
                                        validateSuccess = false;
                                        break;
                                    }
                                    // The start fits in 16 bits here because begin was just
                                    // checked against 65535.
                                    ushort throughAddress = (ushort)begin;
                                    // Every register of the input is tested against the three
                                    // version 0 reserved ranges by CheckAvalibleAddress.
                                    if (!IsSpanAvalible(begin, input.RegisterCount))
                                    {
                                        validateSuccess = false;
                                        break;
                                    }
                                    // The next input starts right after this one's registers, so
                                    // inputs are packed without gaps.
                                    validAddresses.Add(throughAddress);
                                    count += input.RegisterCount;
                                }
                            }
                            if (!validateSuccess) break;
                        }
                    }
                    else
                    {
                        foreach (var server in ModbusServers)
                        {
                            foreach (var input in server.ModbusInputs)
                            {
                                if (input.IsChecked && input.IsEnabled)
                                {
                                    uint begin = tempCount + (uint)count;
                                    if (begin > 65535)
                                    {
                                        validateSuccess = false;
                                        break;
                                    }
                                    ushort start = (ushort)begin;
                                    if (DoesOverlapWithReserved(start, (uint)input.RegisterCount, 0xFDE0, 0xFFFF))
                                    {
                                        validateSuccess = false;
                                        break;
                                    }
                                    validAddresses.Add(start);
                                    count += input.RegisterCount;
                                }
                            }
                            if (!validateSuccess) break;
                        }
                    }
                }

                // Second pass, with the same loops and the same test, so validAddresses[index]
                // belongs to the index-th input met here. Changing the condition in only one pass
                // would misalign addresses or run past the end of the list.
                if (validateSuccess)
                {
                    int index = 0;
                    foreach (var server in ModbusServers)
                    {
                        foreach (var input in server.ModbusInputs)
                        {
                            if (input.IsChecked && input.IsEnabled)
                            {
                                input.Address = validAddresses[index++];
                            }
                        }
                    }
                }
                else
                {
                    // Nothing has been changed when this dialog shows, because addresses are
                    // written only in the success branch.
                    ErrorModalDialog.ShowErrorMessage($"Один или несколько адресов попадают в зарезервированный диапазон!\n" +
                        $"Зарезервированные диапазоны: {reservedRangesInfo}\n" +
                        $"Ошибка изменения адресов");
                }
            }
        }

        /// <summary>
        /// Returns false for addresses in 0x1..0x2, 0x100..0x1FF or 0xFF00..0xFFFF. Address 0, and
        /// for example 0x3..0xFF, are allowed.
        /// </summary>
        public bool CheckAvalibleAddress(ushort value)
        {
            return !((value >= 1 && value <= 2) ||   // 0x1-0x2
                   (value >= 0x100 && value <= 0x1FF) || // 0x100-0x1FF
                   (value >= 0xFF00 && value <= 0xFFFF));  // 0xFF00-0xFFFF
        }

        /// <summary>
        /// Checks every register of a span one by one with CheckAvalibleAddress; a count of zero or
        /// less still checks the first register. Example: begin 0xFE with 4 registers covers
        /// 0xFE..0x101 and fails at 0x100.
        /// </summary>
        private bool IsSpanAvalible(uint begin, int count)
        {
            for (uint a = begin; a < begin + (uint)Math.Max(count, 1); a++)
                if (a > 65535 || !CheckAvalibleAddress((ushort)a))
                    return false;
            return true;
        }

        /// <summary>
        /// Interval overlap test between the span start..start+count-1 and the reserved block. A
        /// span ending past 65535 also counts as overlapping. Example: start 0xFDD0 with 0x20
        /// registers ends at 0xFDEF, which is at or above 0xFDE0, so it overlaps.
        /// </summary>
        private static bool DoesOverlapWithReserved(ushort start, uint count, ushort reservedStart, ushort reservedEnd)
        {
            // Worked in uint because start is widened before adding: 0xFFF0 + 0x20 - 1 = 0x1000F,
            // which the next test catches.
            uint end = start + count - 1;
            if (end > 65535)
                return true;
            return end >= reservedStart && start <= reservedEnd;
        }
        public ICommand UnCheckAllInGroupCommand { get; }
        /// <summary>
        /// Clears every server in ModbusServers regardless of the current filter.
        /// </summary>
        public void OnUnCheckAllInGroupCommandExecute(object p)
        {
            foreach (var server in ModbusServers)
            {
                server.IsChecked = false;
            }
        }
        public ICommand SelectCheckCommand { get; }
        public void OnSelectCheckCommandExecute(object p)
        {
            
        }
        //Активировать выбранные элементы
        public ICommand ActivateSelectCommand { get; }
        /// <summary>
        /// Enables each checked input of the shown servers unless it carries an
        /// ActivationBlockedReason. Blocked inputs stay as they are and are reported on the bottom
        /// line.
        /// </summary>
        public void OnActivateSelectCommandExecute(object p)
        {
            // Only the first reason is kept; later blocked inputs only raise the count, even if
            // their reasons differ.
            string firstBlockReason = null;
            int blockedCount = 0;
            foreach (var server in FilteredModbusServers)
            {
                foreach (var input in server.ModbusInputs)
                {
                    if (input.IsChecked)
                    {
                        if (input.ActivationBlockedReason != null)
                        {
                            if (firstBlockReason == null)
                                firstBlockReason = input.ActivationBlockedReason;
                            blockedCount++;
                        }
                        else
                        {
                            input.IsEnabled = true;
                        }
                    }
                }
            }
            // A single blocked input shows its reason alone. With three blocked inputs, the text
            // is the first reason followed by a note that 2 more signals were not activated.
            if (blockedCount == 1)
            {
                model.SendMessageToBottomLine(firstBlockReason, false, ColorBottomLine.Warning);
            }
            else if (blockedCount > 1)
            {
                model.SendMessageToBottomLine(
                    $"{firstBlockReason} (и ещё {blockedCount - 1} сигнал(ов) не активированы по той же причине)",
                    false, ColorBottomLine.Warning);
            }
        }
        //Деактивировать выбранные элементы
        public ICommand DisableSelectCommand { get; }
        /// <summary>
        /// Disables the checked inputs of the shown servers with no blocking test, unlike
        /// activation.
        /// </summary>
        public void OnDisableSelectCommandExecute(object p)
        {
            foreach (var server in FilteredModbusServers)
            {
                foreach (var input in server.ModbusInputs)
                {
                    if (input.IsChecked)
                    {
                        input.IsEnabled = false;
                    }
                }
            }
        }
        //Список значений Типов Данных для комбо
        public ObservableCollection<TypeAndValue> ListTypeData { get; } = new ObservableCollection<TypeAndValue>()
        {
            new TypeAndValue { DisplayName= "Все", Value = 10 },   
            new TypeAndValue { DisplayName= "16 Bit Unsigned", Value = 0 },
            new TypeAndValue { DisplayName= "16 Bit Signed", Value = 1 },
            new TypeAndValue { DisplayName= "32 Bit Unsigned", Value = 2 },
            new TypeAndValue { DisplayName= "32 Bit Signed", Value = 3 },
            new TypeAndValue { DisplayName= "64 Bit Unsigned", Value = 4 },
            new TypeAndValue { DisplayName= "64 Bit Signed", Value = 5 },
            new TypeAndValue { DisplayName= "32 Bit Float", Value = 6 },
            new TypeAndValue { DisplayName= "64 Bit Double", Value = 7 }
        };
        //Список значений Последовательность Байт для комбо
        public ObservableCollection<TypeAndValue> ListByteOrder { get; } = new ObservableCollection<TypeAndValue>()
        {
            new TypeAndValue { DisplayName= "Все",   Value = 10 },
            new TypeAndValue { DisplayName= "Big-endian", Value = 0 },
            new TypeAndValue { DisplayName= "Little-endian", Value = 1 },
            new TypeAndValue { DisplayName= "Big-endian byte-swap", Value = 2 },
            new TypeAndValue { DisplayName= "Little-endian byte-swap", Value = 3 }
        };
        //=================================== Конструктор =========================================
        public SettingsModbusModelView()
        {
            // команда - выделить всё
            CheckAllInGroupCommand = new LambdaCommand(OnCheckAllInGroupCommandExecute);   
            // команда - снять всё
            UnCheckAllInGroupCommand = new LambdaCommand(OnUnCheckAllInGroupCommandExecute);   
            // команда - выделить выбранные
            SelectCheckCommand = new LambdaCommand(OnSelectCheckCommandExecute);   
            // команда - активировать выбранные 
            ActivateSelectCommand = new LambdaCommand(OnActivateSelectCommandExecute);   
            // команда - деактивировать выбранные
            DisableSelectCommand = new LambdaCommand(OnDisableSelectCommandExecute);   
            // выбранные элементы
            SelectionChangedCommand = new LambdaCommand(OnSelectionChangedCommandExecute);   
            // присвоение адресов
            StartAddressChangeCommand = new LambdaCommand(OnStartAddressChangeCommandExecute);
            // команда - свернуть всё/развернуть всё
            ExpandAllInGroupCommand = new LambdaCommand(OnExpandAllInGroupCommandExecute);  
            // Команда сброса фильтров
            ClearFiltresCommand = new LambdaCommand(OnClearFiltresCommandExecuted);
            // Команда очистки выбора устройства
            ClearSelectedDeviceCommand = new LambdaCommand(OnClearSelectedDeviceCommandExecuted);
            // Устанавливает настройки для выбранных 
            SetAllSettingsForPickedSignalsCommand = new LambdaCommand(OnSetAllSettingsForPickedSignalsCommandExecuted);
            // Подписка на обновление view при открытии нового файла конфигурации
            model.ParseConfigComplete += Model_ParseConfigComplete;
            // Подписка на обновление view перед экспортом конфигурации
            model.PrepareToExportConfig += Model_PrepareToExportConfig;
            // Подписка на сопоставление сигналов Modbus-клиента и сервера
            model.NeedToPrepareServerPairings += UpdateListModbusServer;
            // Подписка на перепроставление индексов
            model.NeedToStampServerIds += RebuildIds;

            // Перефильтрация списка выведенных на экран настроек Modbus-сервера
            // при изменении любого фильтра
            _propertyChangedHandler = (s, e) =>
            {
                // The filtered list is rebuilt when the device choice, any of the four type
                // filters or either address bound changes. Range is absent because ParseRange
                // turns it into MinValue and MaxValue changes.
                if (new[] { nameof(SelectedModbusDevice), nameof(TypeSignal),
            nameof(TypeFunctionCode), nameof(TypeData), nameof(TypeByteOrder),
            nameof(MinValue), nameof(MaxValue) }.Contains(e.PropertyName))
                {
                    RefreshFilteredServers();
                }
            };
            // Attached before the initial refresh, so every later filter change is seen.
            PropertyChanged += _propertyChangedHandler;

            // Brings MinValue and MaxValue in line with the default Range text before the first
            // filtering.
            ParseRange();
            // ModbusServers is still empty at this point, so the filtered list starts empty until
            // UpdateListModbusServer fills the servers.
            RefreshFilteredServers();
        }

        /// <summary>
        /// При обновлении view перед экспортом конфигурации выполняется 
        /// смена всех флагов на незажатые(выделения сигналов), 
        /// инвалидация кэша(глобального списка сигналов)
        /// и обновление всех списков устройств
        /// </summary>
        private void Model_PrepareToExportConfig(bool isNeedValidate)
        {
            // Clearing the three type flags also runs CheckSignals, so the checked state of shown
            // inputs with element types 1, 2 and 3 is cleared before the lists are rebuilt.
            IsCheckedTS = false;
            IsCheckedTI = false;
            IsCheckedTU = false;
            // The client caches are dropped before the card tables are reconciled against the
            // clients' signal sets.
            ModbusCli.InvalidateCache();
            Iec101Cli.InvalidateCache();
            // Order matters here. Client TU ordinals are made distinct first, then stale server
            // cards are removed, then missing cards are added. Only after that are the servers,
            // their ids and the bound views rebuilt from the reconciled tables.
            model.EnsureDistinctTuOrdinals();
            CheckCardElementFromSrvInCli();
            CheckCardElementsFromCliInSrv();

            UpdateListModbusServer();
            RebuildIds();
            UpdateData();
            // Conflict validation runs only when the caller asks for it, after the rebuild above.
            if (isNeedValidate)
                ValidateServers();
        }

        /// <summary>
        /// Проверяет, нет ли двух сигналов по одному адресу 
        /// в серверах Modbus.
        /// </summary>
        public void ValidateServers()
        {
            // Keyed by signal id, so a signal listed under several servers is counted once, from
            // its first occurrence in ModbusServers order.
            var signalOwners = new Dictionary<uint, (ushort Address, int RegisterLength, string description, byte ModbusCommand, byte ElementType)>();

            // Сначала собираем все сигналы и их адреса
            foreach (var server in ModbusServers)
            {
                foreach (var input in server.ModbusInputs)
                {
                    // Disabled inputs and inputs at address 0 are left out of the conflict check.
                    if (input.IsEnabled && input.Address != 0)
                    {
                        if (!signalOwners.ContainsKey(input.Id))
                        {
                            ushort addr = input.Address;
                            string desc = $"{server.NameDevice} {input.Name} — Modbus: {addr} (0x{addr:X4}), {input.RegisterCount} рег.";
                            // Inputs without a CardDataElement get element type 0, which never
                            // matches the TU special cases below.
                            signalOwners[input.Id] = (addr, input.RegisterCount, desc, input.ModbusCommand, input.CardDataElement?.ElementTypeIdentifier ?? 0);
                        }
                    }
                }
            }

            // Maps each register number to the ids of all signals that cover it.
            var addressToSignals = new Dictionary<ushort, List<uint>>();

            foreach (var kvp in signalOwners)
            {
                uint signalId = kvp.Key;
                ushort baseAddr = kvp.Value.Address;
                int count = kvp.Value.RegisterLength;
                byte elemType = kvp.Value.ElementType;
                // A TU signal written with function 6 or 16 occupies only its base register here.
                // A TU at 200 with 2 registers therefore claims register 200 only.
                if (elemType == (byte)DataTypeEnm.TU
                    && (kvp.Value.ModbusCommand == 6
                        || kvp.Value.ModbusCommand == 16))
                {
                    // Для записываемых регистров ТУ конфликтует только базовый адрес.
                    count = 1;
                }

                for (int i = 0; i < count; i++)
                {
                    // Registers beyond 65535 are dropped instead of wrapping back to 0.
                    uint sumAddr = (uint)(baseAddr + i);
                    if (sumAddr <= 65535)
                    {
                        ushort currentAddr = (ushort)sumAddr;
                        if (!addressToSignals.TryGetValue(currentAddr, out List<uint> owners))
                        {
                            owners = new List<uint>();
                            addressToSignals[currentAddr] = owners;
                        }
                        // Keeps a signal from being listed twice under the same register.
                        if (!owners.Contains(signalId))
                            owners.Add(signalId);
                    }
                }
            }

            var sb = new StringBuilder("Конфликты адресов:\n");
            bool hasAnyErrors = false;

            // Sorted by register, so the report lists conflicts in ascending address order.
            // Example: signal A at 10 with 2 registers and signal B at 11 share register 11, which
            // is reported with both descriptions.
            foreach (var kvp in addressToSignals.OrderBy(x => x.Key))
            {
                // A register with one owner is fine; two owners pass only if
                // IsAllowedTuRegisterPairOverlap accepts them.
                if (kvp.Value.Count > 1 && !IsAllowedTuRegisterPairOverlap(kvp.Value, signalOwners))
                {
                    hasAnyErrors = true;

                    sb.AppendLine($"Регистр {kvp.Key} (0x{kvp.Key:X4}):");
                    foreach (uint sigId in kvp.Value)
                    {
                        sb.AppendLine(signalOwners[sigId].description);
                    }
                    sb.AppendLine();
                }
            }

            if (hasAnyErrors)
            {
                string fc = $"Обнаружены ошибки сервера Modbus:\n\n{sb}";
                // The model is told about the failure before the dialog shows the collected
                // report.
                model.SetErrorByPrepareToExport();
                ErrorModalDialog.ShowExtendedErrorMessage(fc);
            }
        }

        /// <summary>
        /// Допустимое перекрытие: два сигнала ТУ, один из которых записывается
        /// функцией 6, а другой — функцией 16.
        /// </summary>
        private static bool IsAllowedTuRegisterPairOverlap(
            List<uint> occupants,
            Dictionary<uint, (ushort Address, int RegisterLength, string description, byte ModbusCommand, byte ElementType)> signalsById)
        {
            // Three or more owners are never allowed, even if all of them are TU.
            if (occupants.Count != 2)
                return false;

            var a = signalsById[occupants[0]];
            var b = signalsById[occupants[1]];
            // Both owners must be TU; a TU sharing a register with a TI always counts as a
            // conflict.
            if (a.ElementType != (byte)DataTypeEnm.TU || b.ElementType != (byte)DataTypeEnm.TU)
                return false;

            // Order does not matter: one owner must use function 6 and the other function 16. Two
            // owners with the same function are a conflict.
            return (a.ModbusCommand == 6
                    && b.ModbusCommand == 16)
                || (a.ModbusCommand == 16
                    && b.ModbusCommand == 6);
        }

        /// <summary>
        /// Обновление view после открытия нового файла конфигурации
        /// </summary>
        private void Model_ParseConfigComplete()
        {
            // Same reconciliation sequence as before export, but without cache invalidation, id
            // rebuilding and validation.
            IsCheckedTS = false;
            IsCheckedTI = false;
            IsCheckedTU = false;
            model.EnsureDistinctTuOrdinals();
            CheckCardElementFromSrvInCli();
            CheckCardElementsFromCliInSrv();
            UpdateListModbusServer();
            UpdateData();
        }

        /// <summary>
        /// Notifies with a null name to refresh all bindings, then names SelectedModbusDevice
        /// explicitly. Only the named notification matches the filter handler's list, so it is the
        /// one that re-runs RefreshFilteredServers.
        /// </summary>
        public void UpdateData()
        {
            NotifyPropertyChanged(null);
            NotifyPropertyChanged(nameof(SelectedModbusDevice));
        }
        /// <summary>
        /// Перепроставление индексов в строках слов в сервере Modbus
        /// </summary>
        public void RebuildIds()
        {
            // Recomputes each input's ids through GetIDs, but only for RTU and IEC 101 servers
            // whose name is not one of the two special device names.
            foreach (var serverModbus in ModbusServers)
            {
                if (serverModbus is ModbusServerRTU rTU 
                    && rTU.NameDevice != "Дополнительный модуль" 
                    && rTU.NameDevice != "Гибкая логика")
                {
                    foreach(var serverElement in serverModbus.ModbusInputs)
                    {
                        serverElement.GetIDs();
                    }
                }
                if (serverModbus is ModbusServer101 serverModbus101
                    && serverModbus101.NameDevice != "Дополнительный модуль"
                    && serverModbus101.NameDevice != "Гибкая логика")
                {
                    foreach (var serverElement in serverModbus.ModbusInputs)
                    {
                        serverElement.GetIDs();
                    }
                }
            }
        }
        /// <summary>
        /// Удаление дублирующихся записей из коллекции Modbus-сервера.
        /// Для каждой группы записей с одинаковым UniqueSignalIdentifier
        /// оставляется запись с ActivityIndicator = 1 (активная).
        /// Дубликаты удаляются из коллекции.
        /// </summary>
        private void CleanDuplicates(ObservableCollection<CardDataElement> collection)
        {
            // GroupBy buffers the groups and ToList materialises them, so removing items from
            // collection in the loop below does not disturb the enumeration.
            var duplicateGroups = collection
                .GroupBy(item => item.UniqueSignalIdentifier)
                .Where(group => group.Count() > 1)
                .ToList();

            if (duplicateGroups.Count == 0)
                return;

            foreach (var group in duplicateGroups)
            {
                // Keeps the first active card of a group, or the first card if none is active.
                // Example: three cards with the same id and activity 0, 1, 0 keep the second.
                var survivor = group.FirstOrDefault(item => item.ActivityIndicator == 1)
                            ?? group.First();

                foreach (var item in group)
                {
                    if (!ReferenceEquals(item, survivor))
                    {
                        model.Logger.Warn(
                            $"CleanDuplicates: найдена дублирующаяся запись Modbus-сервера " +
                            $"UniqueSignalIdentifier=0x{item.UniqueSignalIdentifier:X8} " +
                            $"(адрес={item.ModbusStartAddress}, активна={item.ActivityIndicator == 1}). " +
                            $"Удалена как дубликат, сохранена запись с адресом={survivor.ModbusStartAddress} " +
                            $"(активна={survivor.ActivityIndicator == 1}).");
                        // This removal matters for UpdateListModbusServer, whose ToDictionary
                        // calls throw on a repeated UniqueSignalIdentifier.
                        collection.Remove(item);
                    }
                }
            }
        }

        /// <summary>
        /// Создание списка устройств Modbus-сервера
        /// </summary>
        public void UpdateListModbusServer()
        {
            // Запомнить выбранное устройство по ключу (или запомнить,
            // что ничего не было выбрано)
            var previousSelectedKey = (SelectedModbusDevice >= 0 && SelectedModbusDevice < ModbusServers.Count)
                ? ModbusServers[SelectedModbusDevice].DeviceKey
                : null;

            // Done before Clear, because the old servers are no longer reachable from here
            // afterwards.
            foreach (var server in ModbusServers)
                server.UnSubscribeChangeChilds();

            // The order of the additions below fixes the combo indices. Flexible logic comes first
            // if any of its signal lists is non-empty, then the extension module when ExtModule is
            // 1. Next comes one RTU server per Modbus client device, then one server per IEC 101
            // client device.
            ModbusServers.Clear();

            //создание модбаз серверов из таблиц сигналов Client :: Modbus RTU
            //==============================================================================
            //добавление устройства с сигналами гибкой логики
            if (FLByteCode.AnalogOutputSignalProps.Count > 0 ||
                FLByteCode.DiscreteOutputSignalProps.Count > 0 ||
                FLByteCode.TeleControlInputSignalProps.Count > 0)
            {
                ModbusServers.Add(new ModbusServer("Гибкая логика"));
            }
            if (DevInfo.ExtModule == 1)
            {
                ModbusServers.Add(new ModbusServer("Дополнительный модуль"));
            }

            // Duplicates are removed first because the ToDictionary calls just below need unique
            // UniqueSignalIdentifier keys.
            CleanDuplicates(model.ModbusSvr.CardData.TIList);
            CleanDuplicates(model.ModbusSvr.CardData.TSList);
            CleanDuplicates(model.ModbusSvr.CardData.TUList);

            // Lookups by signal id; every RTU server receives the same three dictionaries.
            var dTI = model.ModbusSvr.CardData.TIList.ToDictionary(r => r.UniqueSignalIdentifier);
            var dTS = model.ModbusSvr.CardData.TSList.ToDictionary(r => r.UniqueSignalIdentifier);
            var dTU = model.ModbusSvr.CardData.TUList.ToDictionary(r => r.UniqueSignalIdentifier);

            //Добавление устройств Modbus RTU по адресам Slave
            foreach (var client in model.ModbusCli.ClientModbusList)
            {
                foreach (var device in client.DeviceClientList)
                {
                    ModbusServers.Add(new ModbusServerRTU(device, dTS, dTI, dTU));
                }
            }
            //=============================================================================================
            //добавление устройств IEC 60870-5-101 Slave 
            foreach (var client in Iec101Cli.ClientIec101s)
            {
                foreach (var device in client.DeviceClients)
                {
                    ModbusServers.Add(new ModbusServer101(device));
                }
            }

            //=========================================================================
            // Передвыбрать устройство в комбо по ключу — SelectedModbusDevice становится
            // тем же, что и до пересоздания ModbusServers.
            if (previousSelectedKey != null)
            {
                // The remembered DeviceKey is searched for in the rebuilt list. If the device is
                // gone, FindIndex gives -1, which selects "Все".
                var newIndex = ModbusServers
                    .ToList()
                    .FindIndex(s => Equals(s.DeviceKey, previousSelectedKey));
                // The field is written directly and announced afterwards, so the selection moves
                // to the new index with a single notification, which also triggers a filter
                // refresh through the handler.
                selectedModbusDevice = newIndex;
                NotifyPropertyChanged(nameof(SelectedModbusDevice));
            }
            // The combo items are rebuilt on every read, so announcing the property is what makes
            // the view pick up the new device list.
            NotifyPropertyChanged(nameof(ModbusServersCombo));

            // Also runs when no device was selected before, so the filtered list always follows
            // the rebuilt servers.
            RefreshFilteredServers();
        }
        /// <summary>
        /// Собирает HashSet всех TU ID, запрошенных Modbus-клиентом
        /// (типы 3, 5, 6, 7, 8).
        /// </summary>
        private HashSet<uint> CollectModbusClientTuIds()
        {
            // Union of the Modbus client's id sets for types 3, 5, 6, 7 and 8; the same five types
            // are gathered for the IEC 101 client elsewhere in this class.
            var hash = new HashSet<uint>(ModbusCli.GetHashSetByType(3));
            hash.UnionWith(ModbusCli.GetHashSetByType(5));
            hash.UnionWith(ModbusCli.GetHashSetByType(6));
            hash.UnionWith(ModbusCli.GetHashSetByType(7));
            hash.UnionWith(ModbusCli.GetHashSetByType(8));
            return hash;
        }
        /// <summary>
        /// Ищет TU-карточку сервера, соответствующую TU-сигналу клиента:
        /// сначала по точному совпадению, затем по порядковому номеру
        /// (биты 16–31). При нескольких совпадениях по порядковому номеру
        /// отдаётся карточка, не занятая другим TU-сигналом клиента,
        /// иначе первая найденная.
        /// </summary>
        private CardDataElement FindMatchingServerTuCard(uint clientTuId, HashSet<uint> clientTuIds)
        {
            // Точный матч — предпочтительный путь
            var exact = ModbusSvr.CardData.TUList
                .FirstOrDefault(r => r.UniqueSignalIdentifier == clientTuId);
            // An exact id match wins outright, even if the card is also claimed by a client.
            if (exact != null) return exact;

            // Тот же порядковый номер, сигналы гибкой логики не учитываются
            uint clientOrdinal = GetTuOrdinal(clientTuId);
            // Fallback match on bits 16-31 only. Client id 0x00050113 has ordinal 0x0005 and
            // matches any server TU card outside flexible logic with 0x0005 in its upper half.
            var candidates = ModbusSvr.CardData.TUList
                .Where(r => GetTuOrdinal(r.UniqueSignalIdentifier) == clientOrdinal
                            && !ModbusInputs.IsFlexibleLogicTcId(r.UniqueSignalIdentifier))
                .ToList();
            if (candidates.Count == 0) return null;

            // Предпочитаем кандидата, который НЕ занят другим TU-сигналом клиента
            var free = candidates.FirstOrDefault(
                c => !clientTuIds.Contains(c.UniqueSignalIdentifier));
            // Among several same-ordinal cards, one whose id no client TU uses is taken first. A
            // card already bound to another client signal is thus not repurposed while a free one
            // exists.
            if (free != null) return free;

            // When every candidate is claimed, the first one in TUList order is returned anyway.
            return candidates[0];
        }

        /// <summary>
        /// Дедупликация карточек ТУ сервера: для каждого порядкового номера
        /// XX (бит 16–31) может быть только одна карточка ТУ.
        /// Если TU ordinal совпадает у ≥2 карточек — оставляется карточка,
        /// на которую ссылается запрос клиентского устройства, а остальные
        /// дубликаты удаляются из TUList и логируются.
        /// </summary>
        private void DedupTuCardsByOrdinal(HashSet<uint> hashCliTU)
        {
            // TU, используемые клиентом IEC 101
            var hashCli101TU = new HashSet<uint>(Iec101Cli.GetHashSetByType(3));
            // Union of the IEC 101 client's TU types 3, 5, 6, 7 and 8, mirroring
            // CollectModbusClientTuIds.
            hashCli101TU.UnionWith(Iec101Cli.GetHashSetByType(5));
            hashCli101TU.UnionWith(Iec101Cli.GetHashSetByType(6));
            hashCli101TU.UnionWith(Iec101Cli.GetHashSetByType(7));
            hashCli101TU.UnionWith(Iec101Cli.GetHashSetByType(8));

            // Flexible-logic TU cards are excluded, so only ordinary TU cards are limited to one
            // per ordinal.
            var groups = ModbusSvr.CardData.TUList
                .Where(c => !ModbusInputs.IsFlexibleLogicTcId(c.UniqueSignalIdentifier))
                .GroupBy(c => GetTuOrdinal(c.UniqueSignalIdentifier))
                .Where(g => g.Count() > 1)
                .ToList();

            if (groups.Count == 0) return;

            foreach (var group in groups)
            {
                // Предпочтительный survivor — тот, на который ссылается
                // Modbus-клиент или 101-клиент; иначе — первый активный
                var survivor = group.FirstOrDefault(c =>
                    hashCliTU.Contains(c.UniqueSignalIdentifier) ||
                    hashCli101TU.Contains(c.UniqueSignalIdentifier));

                // Survivor order: a card referenced by either client, else the first active card,
                // else the first card of the group.
                if (survivor == null)
                    survivor = group.FirstOrDefault(c => c.ActivityIndicator == 1)
                            ?? group.First();

                foreach (var duplicate in group)
                {
                    if (!ReferenceEquals(duplicate, survivor))
                    {
                        model.Logger.Warn(
                            $"DedupTuCardsByOrdinal: найдена дублирующаяся карточка ТУ сервера Modbus " +
                            $"с одинаковым порядковым номером (XX=0x{GetTuOrdinal(duplicate.UniqueSignalIdentifier):X4}) " +
                            $"UniqueSignalIdentifier=0x{duplicate.UniqueSignalIdentifier:X8} (адрес={duplicate.ModbusStartAddress}). " +
                            $"Удалена как дубликат, сохранена запись UniqueSignalIdentifier=0x{survivor.UniqueSignalIdentifier:X8} " +
                            $"(адрес={survivor.ModbusStartAddress}).");
                        // TUList can be modified here because the groups were already materialised
                        // by ToList above.
                        ModbusSvr.CardData.TUList.Remove(duplicate);
                    }
                }
            }
        }

        /// <summary>
        /// Removes server cards that no client, extension module or flexible-logic program still
        /// needs. Each of the TS, TI and TU sections loops over a copy of its list, so cards can be
        /// removed from the live list meanwhile. The low 16 bits of a card's id decide which client
        /// and which signal type is consulted.
        /// </summary>
        public void CheckCardElementFromSrvInCli()
        {
            //проверка наличия элементов таблицы сервера в соответствующих таблицах Modbus-Cli
            #region ТС
            if (ModbusSvr.CardData.TSList.Count > 0)
            {
                ObservableCollection<CardDataElement> bufCard = new ObservableCollection<CardDataElement>();
                bufCard.AddRange(ModbusSvr.CardData.TSList);
                foreach (var item in bufCard)
                {
                    // A low half of 0x111 is checked against the Modbus client for type 1, and
                    // 0x211 against the IEC 101 client. Any other low half leaves the card in
                    // place.
                    if ((item.UniqueSignalIdentifier & 0xFFFF) == 0x00000111 &&
                        !ModbusCli.CheckIdentifierInConfigFromMBServ(1, item.UniqueSignalIdentifier))
                    {
                        ModbusSvr.CardData.TSList.Remove(item);
                    }
                    if ((item.UniqueSignalIdentifier & 0xFFFF) == 0x00000211 &&
                        !Iec101Cli.CheckIdentifierInConfigFrom101Serv(1, item.UniqueSignalIdentifier))
                    {
                        ModbusSvr.CardData.TSList.Remove(item);
                    }
                }
            }
            #endregion
            #region ТИ
            if (ModbusSvr.CardData.TIList.Count > 0)
            {
                ObservableCollection<CardDataElement> bufCard = new ObservableCollection<CardDataElement>();
                bufCard.AddRange(ModbusSvr.CardData.TIList);
                foreach (var item in bufCard)
                {
                    // Same pattern for TI: 0x112 and 0x114 ask the Modbus client about types 2 and
                    // 4, while 0x212 and 0x214 ask the IEC 101 client.
                    if ((item.UniqueSignalIdentifier & 0xFFFF) == 0x00000112 &&
                        !ModbusCli.CheckIdentifierInConfigFromMBServ(2, item.UniqueSignalIdentifier))
                    {
                        ModbusSvr.CardData.TIList.Remove(item);
                    }
                    if ((item.UniqueSignalIdentifier & 0xFFFF) == 0x00000114 &&
                        !ModbusCli.CheckIdentifierInConfigFromMBServ(4, item.UniqueSignalIdentifier))
                    {
                        ModbusSvr.CardData.TIList.Remove(item);
                    }
                    if ((item.UniqueSignalIdentifier & 0xFFFF) == 0x00000212 &&
                        !Iec101Cli.CheckIdentifierInConfigFrom101Serv(2, item.UniqueSignalIdentifier))
                    {
                        ModbusSvr.CardData.TIList.Remove(item);
                    }
                    if ((item.UniqueSignalIdentifier & 0xFFFF) == 0x00000214 &&
                        !Iec101Cli.CheckIdentifierInConfigFrom101Serv(4, item.UniqueSignalIdentifier))
                    {
                        ModbusSvr.CardData.TIList.Remove(item);
                    }
                }
            }
            #endregion
            #region ТУ
            if (ModbusSvr.CardData.TUList.Count > 0)
            {
                // Gathered once for all TU cards, not once per card.
                var hashCliTU = CollectModbusClientTuIds();

                ObservableCollection<CardDataElement> bufCard = new ObservableCollection<CardDataElement>();
                bufCard.AddRange(ModbusSvr.CardData.TUList);
                foreach (var item in bufCard)
                {
                    uint signalOrdinal;

                    uint idTU = item.UniqueSignalIdentifier;
                    // Flexible-logic TU cards are skipped here; the FLC region checks them against
                    // TeleControlInputSignalProps instead.
                    if (ModbusInputs.IsFlexibleLogicTcId(idTU))
                        continue; // сигналы гибкой логики здесь не проверяются

                    // ordinal = XX (биты 16–31)
                    signalOrdinal = GetTuOrdinal(idTU);

                    // A card is also kept when any client TU shares its ordinal without an exact
                    // id match, so FindMatchingServerTuCard can later adapt it.
                    bool foundMB = hashCliTU.Any(id => GetTuOrdinal(id) == signalOrdinal);
                    // True when any of the IEC 101 client's TU types 3, 5, 6, 7 or 8 holds an id
                    // with this ordinal.
                    bool found101 = Iec101Cli.GetHashSetByType(3).Any(id => GetTuOrdinal(id) == signalOrdinal)
                                 || Iec101Cli.GetHashSetByType(5).Any(id => GetTuOrdinal(id) == signalOrdinal)
                                 || Iec101Cli.GetHashSetByType(6).Any(id => GetTuOrdinal(id) == signalOrdinal)
                                 || Iec101Cli.GetHashSetByType(7).Any(id => GetTuOrdinal(id) == signalOrdinal)
                                 || Iec101Cli.GetHashSetByType(8).Any(id => GetTuOrdinal(id) == signalOrdinal);

                    // The low 16 bits choose which client and which TU type the card is checked
                    // against.
                    ushort t = (ushort)(idTU & 0xFFFF);

                    // ТУ Modbus-клиента, тип 3
                    if (t == 0x0113 &&
                        !ModbusCli.CheckIdentifierInConfigFromMBServ(3, idTU) && !foundMB)
                    {
                        ModbusSvr.CardData.TUList.Remove(item);
                    }

                    // ТУ Modbus-клиента, типы 5-8
                    if (t == 0x0115 ||
                        t == 0x0116 ||
                        t == 0x0117 ||
                        t == 0x0118)
                    {
                        // Maps the low half to the client type: 0x0115 to 5, 0x0116 to 6, 0x0117
                        // to 7, and 0x0118 to the default 8.
                        int m = 8;
                        if (t == 0x0115) m = 5;
                        else if (t == 0x0116) m = 6;
                        else if (t == 0x0117) m = 7;

                        if (!ModbusCli.CheckIdentifierInConfigFromMBServ(m,
                            idTU) && !foundMB)
                        {
                            ModbusSvr.CardData.TUList.Remove(item);
                        }
                    }

                    // ТУ клиента IEC 101, тип 3
                    if (t == 0x0213 &&
                        !Iec101Cli.CheckIdentifierInConfigFrom101Serv(3, idTU) && !found101)
                    {
                        ModbusSvr.CardData.TUList.Remove(item);
                    }

                    // ТУ клиента IEC 101, типы 5-8
                    if (t == 0x0215 ||
                        t == 0x0216 ||
                        t == 0x0217 ||
                        t == 0x0218)
                    {
                        // Same mapping for the IEC 101 suffixes 0x0215 to 0x0218.
                        int m = 8;
                        if (t == 0x0215) m = 5;
                        else if (t == 0x0216) m = 6;
                        else if (t == 0x0217) m = 7;

                        if (!Iec101Cli.CheckIdentifierInConfigFrom101Serv(m, idTU) && !found101)
                        {
                            ModbusSvr.CardData.TUList.Remove(item);
                        }
                    }
                }
                // Runs after the removals, so only surviving cards compete for the single card
                // allowed per ordinal.
                DedupTuCardsByOrdinal(hashCliTU);
            }
            #endregion
            #region Доп. модуль
            // With the extension module off, cards carrying the ids of its inputs and outputs are
            // removed: discrete ones from TSList, analog ones from TIList.
            if (DevInfo.ExtModule == 0)
            {
                // Удаление из гридов данных, которые относятся к дополнительному модулю
                foreach (var dInput in DInpExt1.DInputs)
                {
                    var item = ModbusSvr.CardData.TSList.FirstOrDefault(r => r.UniqueSignalIdentifier == dInput.Id);
                    if (item != null)
                        ModbusSvr.CardData.TSList.Remove(item);
                }
                foreach (var dOutput in DOutExt1.DOutputs)
                {
                    var item = ModbusSvr.CardData.TSList.FirstOrDefault(r => r.UniqueSignalIdentifier == dOutput.SelfId);
                    if (item != null)
                        ModbusSvr.CardData.TSList.Remove(item);
                }
                foreach (var aInput in AInpExt1.AInputs)
                {
                    var item = ModbusSvr.CardData.TIList.FirstOrDefault(r => r.UniqueSignalIdentifier == aInput.Id);
                    if (item != null)
                        ModbusSvr.CardData.TIList.Remove(item);
                }
                foreach (var aOutput in AOutExt1.AOutputs)
                {
                    var item = ModbusSvr.CardData.TIList.FirstOrDefault(r => r.UniqueSignalIdentifier == aOutput.SelfId);
                    if (item != null)
                        ModbusSvr.CardData.TIList.Remove(item);
                }
            }
            #endregion
            #region FLC
            // Flexible-logic TI cards, with low half 0x8001, are removed when no analog output
            // property has the same id. TS cards with low half 0x8000 are checked against the
            // discrete outputs in the same way below.
            if (FLByteCode.AnalogOutputSignalProps != null)
            {
                ObservableCollection<CardDataElement> bufCard = new ObservableCollection<CardDataElement>();
                bufCard.AddRange(ModbusSvr.CardData.TIList);
                foreach (var item in bufCard)
                {
                    if ((item.UniqueSignalIdentifier & 0xFFFF) == 0x8001)
                    {
                        if (FLByteCode.AnalogOutputSignalProps.FirstOrDefault(r => r.Id == item.UniqueSignalIdentifier) == null)
                            ModbusSvr.CardData.TIList.Remove(item);
                    }
                }

            }
            if (FLByteCode.DiscreteOutputSignalProps != null)
            {
                ObservableCollection<CardDataElement> bufCard = new ObservableCollection<CardDataElement>();
                bufCard.AddRange(ModbusSvr.CardData.TSList);
                foreach (var item in bufCard)
                {
                    if ((item.UniqueSignalIdentifier & 0xFFFF) == 0x8000)
                    {
                        if (FLByteCode.DiscreteOutputSignalProps.FirstOrDefault(r => r.Id == item.UniqueSignalIdentifier) == null)
                            ModbusSvr.CardData.TSList.Remove(item);
                    }
                }

            }

            if (FLByteCode.TeleControlInputSignalProps != null)
            {
                ObservableCollection<CardDataElement> bufCard = new ObservableCollection<CardDataElement>();
                bufCard.AddRange(ModbusSvr.CardData.TUList);
                foreach (var item in bufCard)
                {
                    // TU cards recognised by IsFlexibleLogicTcId survive only if a tele-control
                    // input property with the same id exists.
                    if (ModbusInputs.IsFlexibleLogicTcId(item.UniqueSignalIdentifier))
                    {
                        if (FLByteCode.TeleControlInputSignalProps.FirstOrDefault(r =>
                            r.Id == item.UniqueSignalIdentifier) == null)
                            ModbusSvr.CardData.TUList.Remove(item);
                    }
                }
            }

            #endregion
        }


        /// <summary>
        /// Adds a card to the server tables for every client, extension-module and flexible-logic
        /// signal that lacks one, taking command and encoding from the client element. The TS and
        /// TI id sets are snapshots taken before any addition, while the TU set is kept up to date
        /// as cards are created or adapted.
        /// </summary>
        public void CheckCardElementsFromCliInSrv()
        {
            // Таблица ТС Modbus-Сервера для обеспечения необходимой связи с Modbus-Клиентом
            HashSet<uint> hashSrvTS = ModbusSvr.CardData.GetHashSetByType(1);

            //Фактические ID из раздела Ввод Входы->Входные сигналы кликов
            foreach (var item in ModbusCli.GetHashSetByType(1))
            {
                if (!hashSrvTS.Contains(item))
                {
                    // Only ids whose client card is a TSElement are added.
                    if (ModbusCli.GetCardDataByID(item) is TSElement t && t != null)
                    {
                        // Команды клиента с кодом больше 2 на сервере сводятся к чтению.
                        byte clientServerCmd = t.ModbusCommand > 2 ? (byte)1 : t.ModbusCommand;
                        // Example: client command 3 becomes server command 1, while 1 and 2 are
                        // kept as they are.
                        ModbusSvr.CardData.TSList.Add(new CardDataElement()
                        {
                            ElementTypeIdentifier = (byte)DataTypeEnm.TS,
                            UniqueSignalIdentifier = item,
                            ModbusCommandCode = clientServerCmd,
                        });
                    }
                }
            }

            //ТИ-таблица сервера необходима для связи Modbus-Клиента со своими внутренними ТИ
            HashSet<uint> hashSrvTI = ModbusSvr.CardData.GetHashSetByType(2);

            //Фактические ID из раздела Ввод Входы->Входные сигналы кликов
            foreach (var item in ModbusCli.GetHashSetByType(2))
            {
                if (!hashSrvTI.Contains(item))
                {
                    if (ModbusCli.GetCardDataByID(item) is TIElement t2 && t2 != null)
                    {
                        // The encoding byte packs the client's data type above its encoding code:
                        // CodeDataType 6 with EncodingCode 1 gives 6 << 2 | 1 = 25.
                        ModbusSvr.CardData.TIList.Add(new CardDataElement()
                        {
                            ElementTypeIdentifier = (byte)DataTypeEnm.TI,
                            UniqueSignalIdentifier = item,
                            ModbusCommandCode = t2.ModbusCommand,
                            DataEncodingTypeCode = (byte)(t2.CodeDataType << 2 | t2.EncodingCode)
                        });
                    }
                }
            }
            //ТИ-таблица сервера необходима для связи Modbus-клиента с его сигналами типа 4
            foreach (var item in ModbusCli.GetHashSetByType(4))
            {
                // Client type 4 ids whose card is a TS2Element get a TI card read from holding
                // registers, with encoding 0.
                if (!hashSrvTI.Contains(item) && ModbusCli.GetCardDataByID(item) is TS2Element)
                {
                    ModbusSvr.CardData.TIList.Add(new CardDataElement()
                    {
                        ElementTypeIdentifier = (byte)DataTypeEnm.TI,
                        UniqueSignalIdentifier = item,
                        ModbusCommandCode = (byte)ModbusReadWriteCommand.ReadHoldingRegisters,
                        DataEncodingTypeCode = (byte)(0 << 2 | 0)
                    });
                }
            }
            //Таблица ТУ-сервера необходима для связи Modbus-клиента со своими внутренними ТУ
            HashSet<uint> hashSrvTU = new HashSet<uint>(
                ModbusSvr.CardData.TUList.Select(c => c.UniqueSignalIdentifier));

            // A client TU id missing from the server table either takes over a same-ordinal card
            // found by FindMatchingServerTuCard or gets a new card.
            var hashCliTU = CollectModbusClientTuIds();

            foreach (var idTU in hashCliTU)
            {
                if (hashSrvTU.Contains(idTU))
                    continue;

                // TU не найден в таблице сервера — нужно создать или адаптировать карточку.
                if (ModbusCli.GetCardDataByID(idTU) is TUElement tu && tu != null)
                {
                    var existingFuzzy = FindMatchingServerTuCard(idTU, hashCliTU);

                    if (existingFuzzy != null)
                    {
                        // Адаптация нечёткой карточки
                        existingFuzzy.ElementTypeIdentifier = (byte)DataTypeEnm.TU;
                        // The adapted card takes the client id, so later lookups find it as an
                        // exact match. Adding idTU to hashSrvTU keeps the later loops from
                        // handling it a second time.
                        existingFuzzy.UniqueSignalIdentifier = idTU;
                        // Command and encoding come from the client TU; the encoding is 0 unless
                        // the client uses a register command.
                        existingFuzzy.ModbusCommandCode = tu.GetModbusServerCommandCode();
                        ModbusInputs.ApplyTuClientDataEncoding(
                            existingFuzzy, tu.IsRegisterCommand
                                ? tu.GetServerDataEncodingTypeCode()
                                : (byte)0,
                            allowUserOverrideType: false);
                        hashSrvTU.Add(idTU);
                    }
                    else
                    {
                        // A new card is built from the same command and encoding rules as an
                        // adapted one.
                        var newRecord = new CardDataElement()
                        {
                            ElementTypeIdentifier = (byte)DataTypeEnm.TU,
                            UniqueSignalIdentifier = idTU,
                            ModbusCommandCode = tu.GetModbusServerCommandCode()
                        };
                        ModbusInputs.ApplyTuClientDataEncoding(
                            newRecord, tu.IsRegisterCommand
                                ? tu.GetServerDataEncodingTypeCode()
                                : (byte)0,
                            allowUserOverrideType: false);
                        ModbusSvr.CardData.TUList.Add(newRecord);
                        hashSrvTU.Add(idTU);
                    }
                }
            }
            // Связь Iec 101-Клиента со своими внутренними сигналами в Modbus-Сервере
            //Таблица ТС-сервера необходима для связи Iec 101-клиента со своими внутренними ТС
            foreach (var item in Iec101Cli.GetHashSetByType(1))
            {
                if (!hashSrvTS.Contains(item))
                {
                    if (Iec101Cli.GetCardDataByID(item) is ElementTSData t && t != null)
                    {
                        // IEC 101 TS signals get server command 1, since there is no client
                        // command to take over.
                        byte protocolDefaultServerCmd = 1;
                        ModbusSvr.CardData.TSList.Add(new CardDataElement()
                        {
                            ElementTypeIdentifier = (byte)DataTypeEnm.TS,
                            UniqueSignalIdentifier = item,
                            ModbusCommandCode = protocolDefaultServerCmd
                        });
                    }
                }
            }
            //Таблица ТИ-сервера необходима для 101-Клиента с его сигналами типа 4
            foreach (var item in Iec101Cli.GetHashSetByType(4))
            {
                // IEC 101 type 4 ids get the same fixed TI card as Modbus client type 4 ids, but
                // only when their card is an ElementTSData.
                if (!hashSrvTI.Contains(item) && Iec101Cli.GetCardDataByID(item) is ElementTSData)
                {
                    ModbusSvr.CardData.TIList.Add(new CardDataElement()
                    {
                        ElementTypeIdentifier = (byte)DataTypeEnm.TI,
                        UniqueSignalIdentifier = item,
                        ModbusCommandCode = (byte)ModbusReadWriteCommand.ReadHoldingRegisters,
                        DataEncodingTypeCode = (byte)(0 << 2 | 0)
                    });
                }
            }
            //Таблица ТИ-сервера необходима для связи Iec101-клиента со своими внутренними ТИ
            foreach (var item in Iec101Cli.GetHashSetByType(2))
            {
                if (!hashSrvTI.Contains(item))
                {
                    if (Iec101Cli.GetCardDataByID(item) is ElementTIData t && t != null)
                    {
                        byte serverDataType;
                        // The ASDU type selects the server data type: 3 gives 2, 4 gives 6, 6
                        // gives 3, and anything else gives 0. The value is shifted into the upper
                        // bits with encoding 0, so type 4 yields 6 << 2 = 24.
                        switch (t.TypeASDU)
                        {
                            case 3:
                                serverDataType = 2;
                                break;
                            case 4:
                                serverDataType = 6;
                                break;
                            case 6:
                                serverDataType = 3;
                                break;
                            default:
                                serverDataType = 0;
                                break;
                        }
                        ModbusSvr.CardData.TIList.Add(new CardDataElement()
                        {
                            ElementTypeIdentifier = (byte)DataTypeEnm.TI,
                            UniqueSignalIdentifier = item,
                            ModbusCommandCode = (byte)ModbusReadWriteCommand.ReadHoldingRegisters,
                            DataEncodingTypeCode = (byte)(serverDataType << 2 | 0)
                        });
                    }
                }
            }

            // IEC 101 TU ids of types 3, 5, 6, 7 and 8 are handled like the Modbus client TU ids
            // above; ids already placed by that pass are skipped through hashSrvTU.
            var hashCli101TU = new HashSet<uint>(Iec101Cli.GetHashSetByType(3));
            hashCli101TU.UnionWith(Iec101Cli.GetHashSetByType(5));
            hashCli101TU.UnionWith(Iec101Cli.GetHashSetByType(6));
            hashCli101TU.UnionWith(Iec101Cli.GetHashSetByType(7));
            hashCli101TU.UnionWith(Iec101Cli.GetHashSetByType(8));

            //Таблица ТУ-сервера необходима для связи Iec101-клиента со своими внутренними ТУ
            foreach (var idTU in hashCli101TU)
            {
                if (hashSrvTU.Contains(idTU))
                    continue;

                if (Iec101Cli.GetCardDataByID(idTU) is ElementTUData tu && tu != null)
                {
                    // Here candidates are judged free against the IEC 101 TU set, not the Modbus
                    // client set.
                    var existingFuzzy = FindMatchingServerTuCard(idTU, hashCli101TU);

                    if (existingFuzzy != null)
                    {
                        existingFuzzy.ElementTypeIdentifier = (byte)DataTypeEnm.TU;
                        existingFuzzy.UniqueSignalIdentifier = idTU;
                        existingFuzzy.ModbusCommandCode = tu.GetModbusServerCommandCode();
                        ModbusInputs.ApplyTuClientDataEncoding(
                            existingFuzzy, tu.IsRegisterCommand
                                ? tu.GetServerDataEncodingTypeCode()
                                : (byte)0,
                            allowUserOverrideType: false);
                        hashSrvTU.Add(idTU);
                    }
                    else
                    {
                        var newRecord = new CardDataElement()
                        {
                            ElementTypeIdentifier = (byte)DataTypeEnm.TU,
                            UniqueSignalIdentifier = idTU,
                            ModbusCommandCode = tu.GetModbusServerCommandCode()
                        };
                        ModbusInputs.ApplyTuClientDataEncoding(
                            newRecord, tu.IsRegisterCommand
                                ? tu.GetServerDataEncodingTypeCode()
                                : (byte)0,
                            allowUserOverrideType: false);
                        ModbusSvr.CardData.TUList.Add(newRecord);
                    }
                }
            }

            //Если выбрана функция "Дополнительный модуль"
            //необходимо добавить в базу данных сигналов, доступных  Modbus-серверу, сигналы из таблиц
            //DInpExt1,DOutExt1,AInpExt1,AOutExt1
            if (DevInfo.ExtModule == 1)
            {
                // With the extension module on, each of its input and output ids missing from the
                // snapshots gets a default TS or TI card.
                HashSet<uint> dInp = DInpExt1.HashId;
                HashSet<uint> dOut = DOutExt1.HashId;
                HashSet<uint> aInp = AInpExt1.HashId;
                HashSet<uint> aOut = AOutExt1.HashId;

                foreach (var item in dInp)
                {
                    if (!hashSrvTS.Contains(item))
                        ModbusSvr.CardData.TSList.Add(new CardDataElement(item, (byte)DataTypeEnm.TS));
                }
                foreach (var item in dOut)
                {
                    if (!hashSrvTS.Contains(item))
                        ModbusSvr.CardData.TSList.Add(new CardDataElement(item, (byte)DataTypeEnm.TS));
                }

                foreach (var item in aInp)
                {
                    if (!hashSrvTI.Contains(item))
                        ModbusSvr.CardData.TIList.Add(new CardDataElement(item, (byte)DataTypeEnm.TI));
                }
                foreach (var item in aOut)
                {
                    if (!hashSrvTI.Contains(item))
                        ModbusSvr.CardData.TIList.Add(new CardDataElement(item, (byte)DataTypeEnm.TI));
                }
            }

            //Если есть сигналы гибкой логики для ТИ,
            //необходимо добавить их в ModbusSvr.CardData.TIList
            if (FLByteCode.AnalogOutputSignalProps.Count > 0)
            {
                foreach (var analogOutputSignalProperties in FLByteCode.AnalogOutputSignalProps)
                {
                    // Checked against the live list, so a flexible-logic signal listed twice still
                    // yields only one card.
                    if (ModbusSvr.CardData.TIList.FirstOrDefault(r =>
                        r.UniqueSignalIdentifier == analogOutputSignalProperties.Id) == null)
                    {
                        ModbusSvr.CardData.TIList.Add(new CardDataElement(analogOutputSignalProperties.Id,
                            (byte)DataTypeEnm.TI) { ModbusCommandCode = (byte)ModbusReadWriteCommand.ReadHoldingRegisters });
                    }
                }
            }
            //Если есть сигналы гибкой логики для ТС
            if (FLByteCode.DiscreteOutputSignalProps.Count > 0)
            {
                // Flexible-logic TS cards are read with ReadCoils, while the analog ones above use
                // ReadHoldingRegisters.
                foreach (var discreteOutputSignalProperties in FLByteCode.DiscreteOutputSignalProps)
                {
                    if (ModbusSvr.CardData.TSList.FirstOrDefault(r =>
                        r.UniqueSignalIdentifier == discreteOutputSignalProperties.Id) == null)
                    {
                        ModbusSvr.CardData.TSList.Add(
                            new CardDataElement(discreteOutputSignalProperties.Id, (byte)DataTypeEnm.TS)
                            { ModbusCommandCode = (byte)ModbusReadWriteCommand.ReadCoils });
                    }
                }
            }
            //Если есть сигналы гибкой логики для ТУ
            if (FLByteCode.TeleControlInputSignalProps.Count > 0)
            {
                foreach (var teleControlSignal in FLByteCode.TeleControlInputSignalProps)
                {
                    if (ModbusSvr.CardData.TUList.FirstOrDefault(r =>
                        r.UniqueSignalIdentifier == teleControlSignal.Id) == null)
                    {
                        // Command and encoding for a flexible-logic TU card are derived from its
                        // id by the ModbusInputs helpers.
                        ModbusSvr.CardData.TUList.Add(new CardDataElement(teleControlSignal.Id, (byte)DataTypeEnm.TU)
                        {
                            ModbusCommandCode = ModbusInputs.GetTuServerCommandCode(teleControlSignal.Id),
                            DataEncodingTypeCode = ModbusInputs.GetTuServerDataEncodingTypeCode(teleControlSignal.Id)
                        });
                    }
                }
            }
        }
    }
}
