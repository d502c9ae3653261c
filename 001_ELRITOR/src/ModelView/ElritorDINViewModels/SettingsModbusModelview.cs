/*
 * Backs a settings view for the device's Modbus server. It keeps the server's CardData signal
 * tables in step with the module sections of the shared DeviceModel singleton, builds
 * ModbusServers from those modules, and lets the user filter, select, enable and readdress their
 * inputs. When the model finishes parsing a config or prepares an export, stale CardData elements
 * are pruned, missing ones are added with default addresses, ModbusServers is rebuilt and the
 * filtered view is refreshed; an export can then check the addresses for overlaps. Changes to the
 * filter properties reach one PropertyChanged handler, which rebuilds FilteredModbusServers.
 * Selection and enable commands act on the filtered list, while address reassignment walks the
 * full ModbusServers list.
 */
using DeviceConfiguration.Sections;
using ELRITOR.Command;
using ELRITOR.Dialogs;
using ELRITOR.Model.ElritorDIN_Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Input;

namespace ELRITOR.ModelView.ElritorDINViewModels
{
    /// <summary>
    /// View model for the Modbus server page; it derives from Model.Notifier and reports its
    /// property changes through NotifyPropertyChanged, and its own filter logic also listens to
    /// those notifications.
    /// </summary>
    public class SettingsModbusModelView : Model.Notifier
    {
        /// <summary>
        /// Every section property below reads through this singleton on each access, so after the
        /// model loads a new config they return the new sections without any reassignment here.
        /// </summary>
        public Model.ElritorDIN_Models.DeviceModel model => Model.ElritorDIN_Models.DeviceModel.GetInstans();

        public DeviceConfiguration.Sections.DevInfo DevInfo => model.DevInfo;
        public Configuration.Sections.ModuleDIN ModuleDIN => model.ModuleDIN;
        public Configuration.Sections.ModbusSvr ModbusSvr => model.ModbusSvr;
        public DeviceConfiguration.Sections.DInpExt DInpExt => model.DInpExt;
        public DeviceConfiguration.Sections.DOutExt DOutExt => model.DOutExt;
        public DeviceConfiguration.Sections.TInpExt TInpExt => model.TInpExt;
        public DeviceConfiguration.Sections.AInpExt AInpExt => model.AInpExt;
        public DeviceConfiguration.Sections.AOutExt AOutExt => model.AOutExt;
        public Configuration.Sections.FLByteCode FLByteCode => model.FLByteCode;

        /// <summary>
        /// The filter handler is kept in a field so that the clear-filters command can detach and
        /// reattach the same delegate instance.
        /// </summary>
        private PropertyChangedEventHandler _propertyChangedHandler;

        /// <summary>
        /// -1 means all servers; any other value is an index into ModbusServers, matching the Value
        /// of the entries in ModbusServersCombo.
        /// </summary>
        private int selectedModbusDevice = -1;
        public int SelectedModbusDevice
        {
            get => selectedModbusDevice;
            set
            {
                selectedModbusDevice = value;
                NotifyPropertyChanged(nameof(SelectedModbusDevice));
            }
        }
        /// <summary>
        /// 0 disables the signal-kind filter; 1, 2 and 3 select the kinds that
        /// RefreshFilteredServers tests against the low byte of each input Id.
        /// </summary>
        private byte typeSignal = 0;
        public byte TypeSignal
        {
            get => typeSignal;
            set
            {
                typeSignal = value;
                NotifyPropertyChanged(nameof(TypeSignal));
            }
        }
        /// <summary>
        /// 0 disables the filter; any other value must equal an input's ModbusCommand for that
        /// input to stay visible.
        /// </summary>
        private byte typeFunctionCode = 0;
        public byte TypeFunctionCode
        {
            get => typeFunctionCode;
            set
            {
                typeFunctionCode = value;
                NotifyPropertyChanged(nameof(TypeFunctionCode));
            }
        }
        /// <summary>
        /// 10 is the "Все" (all) entry of ListTypeData and disables the filter; 0 to 7 are compared
        /// with each input's TypeData.
        /// </summary>
        private byte typeData = 10;
        public byte TypeData
        {
            get => typeData;
            set
            {
                typeData = value;
                NotifyPropertyChanged(nameof(TypeData));
            }
        }
        /// <summary>
        /// 10 is the "Все" (all) entry of ListByteOrder and disables the filter; 0 to 3 are
        /// compared with each input's ByteOrder.
        /// </summary>
        private byte typeByteOrder = 10;
        public byte TypeByteOrder
        {
            get => typeByteOrder;
            set
            {
                typeByteOrder = value;
                NotifyPropertyChanged(nameof(TypeByteOrder));
            }
        }
        /// <summary>
        /// Text form of the address filter as "min-max"; MinValue and MaxValue are derived from it
        /// by ParseRange.
        /// </summary>
        private string range = "0-65535";
        public string Range
        {
            get => range;
            set
            {
                range = value;
                NotifyPropertyChanged(nameof(Range));
                // ParseRange runs after the notification, so Range may already read as the user's
                // text when it is then reset to the default.
                ParseRange();
            }
        }

        private uint minValue = 0;
        /// <summary>
        /// Lower bound of the address filter, set only by ParseRange; its change notification
        /// triggers a refresh of the filtered list.
        /// </summary>
        public uint MinValue
        {
            get => minValue;
            private set
            {
                minValue = value;
                NotifyPropertyChanged(nameof(MinValue));
            }
        }

 

        private uint maxValue = 65535;
        /// <summary>
        /// Upper bound of the address filter, set only by ParseRange; its change notification
        /// triggers a refresh of the filtered list.
        /// </summary>
        public uint MaxValue
        {
            get => maxValue;
            private set
            {
                maxValue = value;
                NotifyPropertyChanged(nameof(MaxValue));
            }
        }
        /// <summary>
        /// Splits Range on '-' and, for "100-200", sets MinValue 100 and MaxValue 200. Text with no
        /// dash or more than one dash (for example "100" or "-5-10") leaves both bounds unchanged.
        /// For "0-70000" or non-numeric parts the bounds drop to 0 and 0, then Range is reset,
        /// which re-enters this method and sets 0 and 65535, so each failed parse ends at the full
        /// range after several refreshes.
        /// </summary>
        private void ParseRange()
        {
            if (string.IsNullOrEmpty(Range)) return;

            var parts = Range.Split('-');
            if (parts.Length == 2)
            {
                uint min, max;
                if (uint.TryParse(parts[0].Trim(), out min) &&
                     uint.TryParse(parts[1].Trim(), out max) && IsValidRange(min, max))
                {
                    MinValue = min;
                    MaxValue = max;
                }
                else
                {
                    MinValue = 0;
                    MaxValue = 0;
                    Range = "0-65535";
                }
               
            }
        }
        /// <summary>
        /// Only checks that both values fit in 16 bits; min greater than max is accepted, and with
        /// such bounds RefreshFilteredServers keeps no input.
        /// </summary>
        private bool IsValidRange(uint min, uint max)
        {
            return min >= 0 && min <= 65535 && max >= 0 && max <= 65535;
        }
        //Очистить фильтры
        public ICommand ClearFiltresCommand { get; set; }
        /// <summary>
        /// The handler is detached while six filter values change so that the filtered list is
        /// rebuilt once at the end rather than after each assignment. The explicit ParseRange
        /// restores MinValue and MaxValue even when Range already held the default text.
        /// </summary>
        public void OnClearFiltresCommandExecuted(object p)
        {
            // Временно отключаем подписку
            PropertyChanged -= _propertyChangedHandler;

            SelectedModbusDevice = -1;
            Range = "0-65535";
            TypeSignal = 0;
            TypeFunctionCode = 0;
            TypeData = 10;
            TypeByteOrder = 10;
            ParseRange(); // Ручная инициализация MinValue/MaxValue

            // Возвращаем подписку
            PropertyChanged += _propertyChangedHandler;

            // Теперь один раз всё обновится
            RefreshFilteredServers();
        }
        public ICommand ClearSelectedDeviceCommand { get; set; }
        /// <summary>
        /// Returns to the "Все" entry; the setter's notification triggers a refresh showing every
        /// server.
        /// </summary>
        public void OnClearSelectedDeviceCommandExecuted(object p)
        {
            SelectedModbusDevice = -1;
        }

        /// <summary>
        /// Rebuilt on every read, so a notification for all properties (as UpdateData sends) makes
        /// a bound control pick up the current servers. Entry -1 shows all servers; each other
        /// entry's Value is the server's index in ModbusServers, which is what SelectedModbusDevice
        /// stores.
        /// </summary>
        public ObservableCollection<TypeAndValueWithNoPicked> ModbusServersCombo
        {
            get
            {
                var combo = new ObservableCollection<TypeAndValueWithNoPicked>
                {
                    new TypeAndValueWithNoPicked
                    {
                        DisplayName = "Все",
                        Value = -1
                    }
                };

                // Добавляем реальные серверы
                for (int i = 0; i < ModbusServers.Count; i++)
                {
                    combo.Add(new TypeAndValueWithNoPicked
                    {
                        DisplayName = ModbusServers[i].NameDevice,
                        Value = i
                    });
                }

                return combo;
            }
        }
        /// <summary>
        /// Value 10 is the "all" sentinel that TypeData starts at; the other values are the
        /// three-bit type codes that EncodeDefaultDataType places in bits 4–2, e.g. 6 for "32 Bit
        /// Float".
        /// </summary>
        public ObservableCollection<TypeAndValue> ListTypeData { get; } = new ObservableCollection<TypeAndValue>()
        {
            new TypeAndValue { DisplayName = "Все", Value = 10 },
            new TypeAndValue { DisplayName = "16 Bit Unsigned", Value = 0b000 },
            new TypeAndValue { DisplayName = "16 Bit Signed", Value = 0b001 },
            new TypeAndValue { DisplayName = "32 Bit Unsigned", Value = 0b010 },
            new TypeAndValue { DisplayName = "32 Bit Signed", Value = 0b011 },
            new TypeAndValue { DisplayName = "64 Bit Unsigned", Value = 0b100 },
            new TypeAndValue { DisplayName = "64 Bit Signed", Value = 0b101 },
            new TypeAndValue { DisplayName = "32 Bit Float", Value = 0b110 },
            new TypeAndValue { DisplayName = "64 Bit Double", Value = 0b111 },
        };
        /// <summary>
        /// Value 10 is the "all" sentinel; 0 to 3 are the byte-order codes compared with each
        /// input's ByteOrder.
        /// </summary>
        public ObservableCollection<TypeAndValue> ListByteOrder { get; } = new ObservableCollection<TypeAndValue>()
        {
            new TypeAndValue { DisplayName = "Все", Value = 10 },
            new TypeAndValue { DisplayName = "Big-endian", Value = 0 },
            new TypeAndValue { DisplayName = "Little-endian", Value = 1 },
            new TypeAndValue { DisplayName = "Big-endian byte-swap", Value = 2 },
            new TypeAndValue { DisplayName = "Little-endian byte-swap", Value = 3 },
        };

        /// <summary>
        /// Holds servers built by RefreshFilteredServers from the filter results; most selection
        /// and enable commands work on this list.
        /// </summary>
        public ObservableCollection<ModbusServer> FilteredModbusServers { get; } = new ObservableCollection<ModbusServer>();
        /// <summary>
        /// Full server list rebuilt by UpdateListModbusServer; its order fixes the indexes used by
        /// SelectedModbusDevice and ModbusServersCombo.
        /// </summary>
        private ObservableCollection<ModbusServer> modbusServers = new ObservableCollection<ModbusServer>();
        public ObservableCollection<ModbusServer> ModbusServers
        {
            get => modbusServers;
            set
            {
                modbusServers = value;
                NotifyPropertyChanged(nameof(ModbusServers));
            }
        }

        // Фильтрация серверов и их сигналов
        private void RefreshFilteredServers()
        {
            // The list is cleared first, so a selected index outside ModbusServers leaves the view
            // empty rather than showing stale servers.
            FilteredModbusServers.Clear();

            IEnumerable<ModbusServer> source;
            if (SelectedModbusDevice == -1)
                source = ModbusServers;
            else if (SelectedModbusDevice >= 0 && SelectedModbusDevice < ModbusServers.Count)
                source = new[] { ModbusServers[SelectedModbusDevice] };
            else
                source = Enumerable.Empty<ModbusServer>();

            // An input is kept only if it passes every active test: address within
            // MinValue..MaxValue, matching command, data type and byte order, and the signal-kind
            // rules on the low byte of its Id.
            foreach (var server in source)
            {
                var inputs = new List<ModbusInputs>();
                foreach (var input in server.ModbusInputs)
                {
                    if (input.Address < MinValue || input.Address > MaxValue)
                        continue;
                    if (TypeFunctionCode != 0 && input.ModbusCommand != TypeFunctionCode)
                        continue;
                    if (TypeData != 10 && input.TypeData != TypeData)
                        continue;
                    if (TypeByteOrder != 10 && input.ByteOrder != TypeByteOrder)
                        continue;

                    // Example: Id 0x00000312 gives kind 0x12, which is kept with TypeSignal 0 or 2
                    // and dropped with 1 or 3.
                    uint kind = input.Id & 0xFF;
                    // Inputs of kind 0x11 are hidden whenever either the data-type or the
                    // byte-order filter is active, even if the values would match.
                    if (kind == 0x11 && !(TypeByteOrder == 10 && TypeData == 10))
                        continue;
                    // TypeSignal 1 groups two kinds, 0x11 and 0x14; TypeSignal 2 and 3 each keep
                    // one kind.
                    if (TypeSignal == 1 && kind != 0x11 && kind != 0x14)
                        continue;
                    if (TypeSignal == 2 && kind != 0x12)
                        continue;
                    if (TypeSignal == 3 && kind != 0x13)
                        continue;

                    inputs.Add(input);
                }

                // Servers left with no matching inputs are not shown; a shown server is a new
                // ModbusServer built from the source server and only its kept inputs.
                if (inputs.Count > 0)
                {
                    // With a single device selected the entry is marked IsNotExpanded, and
                    // otherwise it is not.
                    FilteredModbusServers.Add(new ModbusServer(server, inputs)
                    {
                        IsNotExpanded = SelectedModbusDevice != -1
                    });
                }
            }

            // When fewer than three servers remain, all of them are set IsNotExpanded true
            // regardless of the selection rule above.
            if (FilteredModbusServers.Count < 3)
            {
                foreach (var server in FilteredModbusServers)
                {
                    server.IsNotExpanded = true;
                }
            }
        }

        //Создание команд
        public SettingsModbusModelView()
        {
            // Creates the command objects that the view binds to, each wrapping one handler method
            // of this class.
            CheckAllInGroupCommand = new LambdaCommand(OnCheckAllInGroupCommandExecute);
            UnCheckAllInGroupCommand = new LambdaCommand(OnUnCheckAllInGroupCommandExecute);
            SelectCheckCommand = new LambdaCommand(OnSelectCheckCommandExecute);
            ActivateSelectCommand = new LambdaCommand(OnActivateSelectCommandExecute);
            DisableSelectCommand = new LambdaCommand(OnDisableSelectCommandExecute);
            SelectionChangedCommand = new LambdaCommand(OnSelectionChangedCommandExecute);
            StartAddressChangeCommand = new LambdaCommand(OnStartAddressChangeCommandExecute);
            ExpandAllInGroupCommand = new LambdaCommand(OnExpandAllInGroupCommandExecute);
            ClearFiltresCommand = new LambdaCommand(OnClearFiltresCommandExecuted);
            ClearSelectedDeviceCommand = new LambdaCommand(OnClearSelectedDeviceCommandExecuted);
            SetAllSettingsForPickedSignalsCommand = new LambdaCommand(OnSetAllSettingsForPickedSignalsCommandExecuted);
            ResetAddressServerCommand = new LambdaCommand(OnResetAddressServerCommandExecuted);
            //Подписка на событие
            model.ParseConfigComplete += Model_ParseConfigComplete;
            model.PrepareToExportConfig += Model_PrepareToExportConfig;
            
      
            // Одна подписка на изменение любого из фильтров
            _propertyChangedHandler = (s, e) =>
            {
                if (new[] { nameof(SelectedModbusDevice), nameof(TypeSignal),
                            nameof(TypeFunctionCode), nameof(TypeData), nameof(TypeByteOrder),
                            nameof(MinValue), nameof(MaxValue) }.Contains(e.PropertyName))
                {
                    RefreshFilteredServers();
                }
            };

            PropertyChanged += _propertyChangedHandler; // подписываемся на событие

            // Derives the bounds from the default Range before the first filtering; at
            // construction ModbusServers is still empty, so the initial refresh yields an empty
            // filtered list.
            ParseRange();
            // Начальная фильтрация
            RefreshFilteredServers();
        }


        /// <summary>
        /// Clearing the three type check flags runs CheckSignals three times, which unchecks every
        /// TS, TI and TU input in the filtered list. CardData is then pruned before missing signals
        /// are added, servers are rebuilt, and the view is notified; address validation runs only
        /// when the caller asks for it.
        /// </summary>
        private void Model_PrepareToExportConfig(bool isNeedValidate)
        {
            IsCheckedTS = false;
            IsCheckedTI = false;
            IsCheckedTU = false;
            CheckCardElementFromSrvInModules();
            CheckCardElementsFromModulesInSrv();
            UpdateListModbusServer();
            UpdateData();
            if (isNeedValidate)
            {
                ValidateServers();
            }

        }

        // Проверка конфликтов адресов
       public void ValidateServers()
        {
            // 1. Собираем все регистры (основной + дополнительные для TU)
            var signalsById = new Dictionary<uint, (ushort address, int registerCount, string description, byte modbusCommand, byte signalType)>();

            // Step 1 keeps only enabled inputs with a non-zero address; address 0 is what
            // GetNextFreeAddress returns when a range is full. If the same Id appears in two
            // servers, only its first occurrence is recorded.
            foreach (var server in ModbusServers)
            {
                foreach (var input in server.ModbusInputs)
                {
                    if (!input.IsEnabled || input.Address == 0 || signalsById.ContainsKey(input.Id))
                        continue;

                    var addr = input.Address;
                    // Основное описание
                    string desc = $"{server.NameDevice} {input.Name} — Modbus: {addr} (0x{addr:X4}), {input.RegisterCount} рег.";

                    // An input with no CardDataElement records signal type 0, so it never matches
                    // the TU exceptions below.
                    signalsById[input.Id] = (
                        addr,
                        input.RegisterCount,
                        desc,
                        input.ModbusCommand,
                        input.CardDataElement?.ElementTypeIdentifier ?? 0
                    );
                }
            }

            // 2. Строим карту адрес → [IDs]
            var addressToSignalsMap = new Dictionary<ushort, List<uint>>();

            // Step 2 marks every register an input spans: address 100 with RegisterCount 2
            // occupies 100 and 101, so another input at 101 shares that register.
            foreach (var kvp in signalsById)
            {
                uint id = kvp.Key;
                ushort startAddr = kvp.Value.address;
                int count = kvp.Value.registerCount;

                // Пропускаем дублирование для TU с командами 0x06, 0x10
                if (kvp.Value.signalType == (byte)Model.HibiscusModels.CardDataElementEnum.TU &&
                    (kvp.Value.modbusCommand == 0x06 || kvp.Value.modbusCommand == 0x10))
                {
                    count = 1; // Только один регистр на сервере
                }

                for (int i = 0; i < count; i++)
                {
                    uint current = (uint)(startAddr + i);
                    // Registers past 65535 are dropped: start 65534 with count 4 marks only 65534
                    // and 65535.
                    if (current > 65535) continue;

                    ushort finalAddr = (ushort)current;
                    if (!addressToSignalsMap.TryGetValue(finalAddr, out var list))
                    {
                        list = new List<uint>();
                        addressToSignalsMap[finalAddr] = list;
                    }

                    // Keeps each Id once per register, so an input is never counted as conflicting
                    // with itself.
                    if (!list.Contains(id))
                        list.Add(id);
                }
            }

            // 3. Собираем сообщение об ошибках, пропуская допустимые пересечения
            var errorMsg = new StringBuilder("Конфликты адресов:\n");
            bool hasConflict = false;

            // Registers are reported in ascending address order; a register held by two or more
            // signals is a conflict unless it is the allowed TU pair.
            foreach (var kvp in addressToSignalsMap.OrderBy(x => x.Key))
            {
                var occupants = kvp.Value;
                if (occupants.Count > 1)
                {
                    if (IsAllowedTuRegisterPairOverlap(occupants, signalsById))
                        continue;

                    hasConflict = true;
                    errorMsg.AppendLine($"Регистр {kvp.Key} (0x{kvp.Key:X4}):");
                    foreach (var idd in occupants)
                    {
                        errorMsg.AppendLine(signalsById[idd].description);
                    }
                    errorMsg.AppendLine();
                }
            }

            // On any conflict the model is marked as failing export preparation before the dialog
            // lists every conflicting register with its occupants.
            if (hasConflict)
            {
                string message = $"Обнаружены ошибки сервера Modbus:\n\n{errorMsg}";

                model.SetErrorByPrepareToExport();

                ErrorModalDialog.ShowExtendedErrorMessage(message);
            }
        }

        /// <summary>
        /// Допустимое пересечение двух сигналов ТУ с командами 0x06 и 0x10.
        /// </summary>
        private static bool IsAllowedTuRegisterPairOverlap(
            List<uint> occupants,
            Dictionary<uint, (ushort address, int registerCount, string description, byte modbusCommand, byte signalType)> signalsById)
        {
            // Only an exact pair qualifies: both signals must be TU and one must use 0x06 while
            // the other uses 0x10. Three occupants, or two TU signals with the same command, are
            // reported as conflicts.
            if (occupants.Count != 2)
                return false;

            var a = signalsById[occupants[0]];
            var b = signalsById[occupants[1]];

            if (a.signalType != (byte)Model.HibiscusModels.CardDataElementEnum.TU || b.signalType != (byte)Model.HibiscusModels.CardDataElementEnum.TU)
                return false;

            return (a.modbusCommand == 0x06 && b.modbusCommand == 0x10) ||
                   (a.modbusCommand == 0x10 && b.modbusCommand == 0x06);
        }


        /// <summary>
        /// The null name notifies every property, which refreshes bindings such as
        /// ModbusServersCombo but is ignored by the filter handler; the explicit
        /// SelectedModbusDevice notification is what triggers a filter refresh.
        /// </summary>
        public void UpdateData()
        {
            NotifyPropertyChanged(null);
            NotifyPropertyChanged(nameof(SelectedModbusDevice));
        }

        public void RebuildIds()
        {
        }

        //Событие после парсинга конфига
        private void Model_ParseConfigComplete()
        {
            // Same synchronisation as export preparation, without resetting the check flags or
            // validating addresses.
            CheckCardElementFromSrvInModules();
            CheckCardElementsFromModulesInSrv();
            UpdateListModbusServer();
            UpdateData();
        }

        /// <summary>
        /// Returns bits 0–7 of the id: 0x1234 gives 0x34.
        /// </summary>
        private byte GetZZ(uint id)
        {
            return (byte)(id & 0xFF);
        }
        /// <summary>
        /// Returns bits 8–15 of the id: 0x1234 gives 0x12.
        /// </summary>
        private byte GetYY(uint id)
        {
            return (byte)((id >> 8) & 0xFF);
        }

        /// <summary>
        /// Scans upward from start while IsAddressTaken returns true. It returns 0 when the scan
        /// reaches endExclusive, so a caller can get 0 as the address.
        /// </summary>
        private ushort GetNextFreeAddress(Configuration.Sections.CardData cardData, ushort start, ushort endExclusive)
        {
            ushort uAddress = start;
            // Example: with 1001 and 1002 taken and 1003 free, a scan from 1001 returns 1003.
            while (uAddress < endExclusive && cardData.IsAddressTaken(uAddress))
            {
                uAddress++;
            }
            return uAddress < endExclusive ? uAddress : (ushort)0;
        }
        /// <summary>
        /// Removes CardData elements whose UniqueSignalIdentifier no longer belongs to any signal
        /// in the model sections. Does nothing when there is no server or no CardData.
        /// </summary>
        public void CheckCardElementFromSrvInModules()
        {
            if (ModbusSvr == null || ModbusSvr.CardData == null)
                return;

            Configuration.Sections.CardData cardData = ModbusSvr.CardData;

            // TS identifiers come from digital inputs (Id), digital outputs (SelfId) and
            // flexible-logic discrete outputs (Id). If all three sections are missing this set
            // stays empty and every TS element is removed.
            HashSet<uint> existingTSIds = new HashSet<uint>();
            if (DInpExt?.DInputs != null)
                foreach (DeviceConfiguration.Sections.DInput dot in DInpExt.DInputs)
                    existingTSIds.Add(dot.Id);

            if (DOutExt?.DOutputs != null)
                foreach (DeviceConfiguration.Sections.DOutput dOutput in DOutExt.DOutputs)
                    existingTSIds.Add(dOutput.SelfId);

            if (FLByteCode?.DiscreteOutputSignalProps != null)
                foreach (Configuration.Sections.DiscreteOutputSignalProperties disOut in FLByteCode.DiscreteOutputSignalProps)
                    existingTSIds.Add(disOut.Id);

            // TI identifiers come from analog inputs, analog outputs (SelfId) and flexible-logic
            // analog outputs.
            HashSet<uint> existingTIIds = new HashSet<uint>();
            if (AInpExt?.AInputs != null)
                foreach (DeviceConfiguration.Sections.AInput ai in AInpExt.AInputs)
                    existingTIIds.Add(ai.Id);

            if (AOutExt?.AOutputs != null)
                foreach (DeviceConfiguration.Sections.AOutput ao in AOutExt.AOutputs)
                    existingTIIds.Add(ao.SelfId);

            if (FLByteCode?.AnalogOutputSignalProps != null)
                foreach (Configuration.Sections.AnalogOutputSignalProperties anOut in FLByteCode.AnalogOutputSignalProps)
                    existingTIIds.Add(anOut.Id);

            // Iterating from the end lets RemoveAt run without shifting the elements still to be
            // visited.
            for (int ui = cardData.TSList.Count - 1; ui >= 0; ui--)
            {
                Configuration.Sections.CardDataElement cd = cardData.TSList[ui];
                if (!existingTSIds.Contains(cd.UniqueSignalIdentifier))
                    cardData.TSList.RemoveAt(ui);
            }
            for (int ui = cardData.TIList.Count - 1; ui >= 0; ui--)
            {
                Configuration.Sections.CardDataElement cd = cardData.TIList[ui];
                if (!existingTIIds.Contains(cd.UniqueSignalIdentifier))
                    cardData.TIList.RemoveAt(ui);
            }

            // TU elements are kept only for identifiers present among the TInputs.
            HashSet<uint> existingTUIds = new HashSet<uint>();
            if (TInpExt?.TInputs != null)
                foreach (DeviceConfiguration.Sections.TInput ti in TInpExt.TInputs)
                    existingTUIds.Add(ti.Id);

            for (int ui = cardData.TUList.Count - 1; ui >= 0; ui--)
            {
                Configuration.Sections.CardDataElement cd = cardData.TUList[ui];
                if (!existingTUIds.Contains(cd.UniqueSignalIdentifier))
                    cardData.TUList.RemoveAt(ui);
            }
        }

        // Заполняет CardData сигналами из модулей
        public void CheckCardElementsFromModulesInSrv()
        {
            // Adds a CardData element for each model signal that has none yet, creating a default
            // CardData first when the server has none. Each signal source gets its own address
            // window: DI 1001–1999, DO 2001–2999, flexible DO 3001–3999, AI 4001–4999, AO
            // 5001–5999, flexible AO 6001–6999, TU 1–128.
            if (ModbusSvr == null)
                return;

            if (ModbusSvr.CardData == null)
                ModbusSvr.CardData = Configuration.Sections.CardData.GetDefaultConfig(ModbusSvr.Version);

            Configuration.Sections.CardData cardData = ModbusSvr.CardData;

            // Добавляем отсутствующие сигналы из модулей
            HashSet<uint> existingTSIds = new HashSet<uint>(cardData.TSList.Select(e => e.UniqueSignalIdentifier));
            HashSet<uint> existingTIIds = new HashSet<uint>(cardData.TIList.Select(e => e.UniqueSignalIdentifier));
            HashSet<uint> existingTUIds = new HashSet<uint>(cardData.TUList.Select(e => e.UniqueSignalIdentifier));

            if (DInpExt?.DInputs != null)
                foreach (DeviceConfiguration.Sections.DInput dot in DInpExt.DInputs)
                {
                    uint uId = dot.Id;
                    if (!existingTSIds.Contains(uId))
                    {
                        Configuration.Sections.CardDataElement cardDataElement = Configuration.Sections.CardDataElement.GetDefaultConfig(1);
                        cardDataElement.UniqueSignalIdentifier = uId;
                        // When the window is full, GetNextFreeAddress returns 0, and
                        // ValidateServers skips address 0.
                        cardDataElement.ModbusStartAddress = GetNextFreeAddress(cardData, 1001, 2000);
                        cardData.TSList.Add(cardDataElement);
                        existingTSIds.Add(uId);
                    }
                }

            if (DOutExt?.DOutputs != null)
                foreach (DeviceConfiguration.Sections.DOutput dOutput in DOutExt.DOutputs)
                {
                    uint uId = dOutput.SelfId;
                    if (!existingTSIds.Contains(uId))
                    {
                        Configuration.Sections.CardDataElement cardDataElement = Configuration.Sections.CardDataElement.GetDefaultConfig(1);
                        cardDataElement.UniqueSignalIdentifier = uId;
                        cardDataElement.ModbusStartAddress = GetNextFreeAddress(cardData, 2001, 3000);
                        cardData.TSList.Add(cardDataElement);
                        existingTSIds.Add(uId);
                    }
                }

            if (FLByteCode?.DiscreteOutputSignalProps != null)
                foreach (Configuration.Sections.DiscreteOutputSignalProperties disOut in FLByteCode.DiscreteOutputSignalProps)
                {
                    uint uId = disOut.Id;
                    if (!existingTSIds.Contains(uId))
                    {
                        Configuration.Sections.CardDataElement cardDataElement = Configuration.Sections.CardDataElement.GetDefaultConfig(1);
                        cardDataElement.UniqueSignalIdentifier = uId;
                        cardDataElement.ModbusStartAddress = GetNextFreeAddress(cardData, 3001, 4000);
                        cardData.TSList.Add(cardDataElement);
                        existingTSIds.Add(uId);
                    }
                }


            if (AInpExt?.AInputs != null)
                foreach (DeviceConfiguration.Sections.AInput ai in AInpExt.AInputs)
                {
                    uint uId = ai.Id;
                    if (!existingTIIds.Contains(uId))
                    {
                        Configuration.Sections.CardDataElement cardDataElement = Configuration.Sections.CardDataElement.GetDefaultConfig(2);
                        cardDataElement.UniqueSignalIdentifier = uId;
                        cardDataElement.ModbusStartAddress = GetNextFreeAddress(cardData, 4001, 5000);
                        // By the layout EncodeDefaultDataType uses, 0b110_00 is type code 6 in
                        // bits 4–2 with zero below, the "32 Bit Float" entry of ListTypeData.
                        cardDataElement.DataEncodingTypeCode = 0b110_00;
                        cardData.TIList.Add(cardDataElement);
                        existingTIIds.Add(uId);
                    }
                }

            if (AOutExt?.AOutputs != null)
                foreach (DeviceConfiguration.Sections.AOutput ao in AOutExt.AOutputs)
                {
                    uint uId = ao.SelfId;
                    if (!existingTIIds.Contains(uId))
                    {
                        Configuration.Sections.CardDataElement cardDataElement = Configuration.Sections.CardDataElement.GetDefaultConfig(2);
                        cardDataElement.UniqueSignalIdentifier = uId;
                        cardDataElement.ModbusStartAddress = GetNextFreeAddress(cardData, 5001, 6000);
                        cardDataElement.DataEncodingTypeCode = 0b110_00;
                        cardData.TIList.Add(cardDataElement);
                        existingTIIds.Add(uId);
                    }
                }

            if (FLByteCode?.AnalogOutputSignalProps != null)
                foreach (Configuration.Sections.AnalogOutputSignalProperties anOut in FLByteCode.AnalogOutputSignalProps)
                {
                    uint uId = anOut.Id;
                    if (!existingTIIds.Contains(uId))
                    {
                        Configuration.Sections.CardDataElement cardDataElement = Configuration.Sections.CardDataElement.GetDefaultConfig(2);
                        cardDataElement.UniqueSignalIdentifier = uId;
                        cardDataElement.ModbusStartAddress = GetNextFreeAddress(cardData, 6001, 7000);
                        cardDataElement.DataEncodingTypeCode = 0b110_00;
                        cardData.TIList.Add(cardDataElement);
                        existingTIIds.Add(uId);
                    }
                }


            if (TInpExt?.TInputs != null)
                foreach (DeviceConfiguration.Sections.TInput ti in TInpExt.TInputs)
                {
                    uint uId = ti.Id;
                    if (!existingTUIds.Contains(uId))
                    {
                        // New TU elements start with ActivityIndicator 0, and their command and
                        // encoding are derived from the identifier by static helpers on
                        // ModbusInputs.
                        Configuration.Sections.CardDataElement cardDataElement = Configuration.Sections.CardDataElement.GetDefaultConfig(3);
                        cardDataElement.UniqueSignalIdentifier = uId;
                        cardDataElement.ActivityIndicator = 0;
                        cardDataElement.ModbusStartAddress = GetNextFreeAddress(cardData, 1, 129);
                        cardDataElement.ModbusCommandCode = ELRITOR.Model.ElritorDIN_Models.ModbusInputs.GetTuServerCommandCode(uId);
                        cardDataElement.DataEncodingTypeCode = ELRITOR.Model.ElritorDIN_Models.ModbusInputs.GetTuServerDataEncodingTypeCode(uId);
                        cardData.TUList.Add(cardDataElement);
                        existingTUIds.Add(uId);
                    }
                }
        }
        /// <summary>
        /// Rebuilds ModbusServers in a fixed order: a flexible-logic server only when either
        /// flexible output list is non-empty, then the base module, analog modules and discrete
        /// modules. It expects FLByteCode, both its lists and ModuleDIN to be non-null.
        /// SelectedModbusDevice is kept, so after a rebuild it refers to whichever server now sits
        /// at that index.
        /// </summary>
        public void UpdateListModbusServer()
        {
            ModbusServers.Clear();

            Configuration.Sections.ModuleDIN moduleDIN = ModuleDIN;
            if (FLByteCode.AnalogOutputSignalProps.Count > 0 || FLByteCode.DiscreteOutputSignalProps.Count > 0)
                ModbusServers.Add(new Model.ElritorDIN_Models.ModbusServer("Гибкая логика"));
            if (moduleDIN.BaseModule != null)
                ModbusServers.Add(new Model.ElritorDIN_Models.ModbusServer(moduleDIN.BaseModule));
            foreach (Configuration.Sections.ElritorDINModule am in moduleDIN.AnalogModules)
            {
                ModbusServers.Add(new Model.ElritorDIN_Models.ModbusServer(am));
            }
            foreach (Configuration.Sections.ElritorDINModule dm in moduleDIN.DiscreteModules)
            {
                ModbusServers.Add(new Model.ElritorDIN_Models.ModbusServer(dm));
            }
            RefreshFilteredServers();
        }

        // Выделить все серверы в группе
        public ICommand CheckAllInGroupCommand { get; }
        /// <summary>
        /// Sets IsChecked on the server entries in the filtered list only; servers hidden by the
        /// filters are not touched.
        /// </summary>
        public void OnCheckAllInGroupCommandExecute(object p)
        {
            foreach (var s in FilteredModbusServers)
            {
                s.IsChecked = true;
            }
        }

        public ICommand ExpandAllInGroupCommand { get; }
        public void OnExpandAllInGroupCommandExecute(object p)
        {
            // The parameter must be a boxed bool; true expands every filtered server and false
            // collapses them, and any other value does nothing.
            if (p is bool expand)
            {
                foreach (var s in FilteredModbusServers)
                {
                    s.IsNotExpanded = !expand;
                }
            }
        }

        public ICommand SelectionChangedCommand { get; }

        public void OnSelectionChangedCommandExecute(object p)
        {
            // The zero-based selection index is shifted by one to match ElementTypeIdentifier
            // values 1 (TS), 2 (TI) and 3 (TU). Inputs whose lower 16 bits equal 0x114 are checked
            // for index 0 and unchecked for index 1, whatever their type; for index 2 they follow
            // the type rule like the rest. Any input whose type does not match is unchecked.
            if (p is int i)
            {
                i = i + 1;
                foreach (var s in FilteredModbusServers)
                {
                    foreach (var data in s.ModbusInputs)
                    {
                        if (i == 2 && (data.Id & 0xFFFF) == 0x114)
                        {
                            data.IsChecked = false;
                        }
                        else if (i == 1 && (data.Id & 0xFFFF) == 0x114)
                        {
                            data.IsChecked = true;
                        }
                        else
                        {
                            data.IsChecked = data.CardDataElement.ElementTypeIdentifier == i;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Start address entered for the bulk readdress command;
        /// SetAllSettingsForPickedSignalsCommand passes it to OnStartAddressChangeCommandExecute.
        /// </summary>
        private ushort _startAddress = 0; // поле
        public ushort StartAddress
        {
            get => _startAddress;
            set
            {
                // Notifies only on a real change, and notifies the tooltip together with it.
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
                return $"Начните с '0x' чтобы задать адрес в HEX\n" +
                       $"Зарезервированные диапазоны: 0xFDE0-0xFFFF";
            }
        }
        public ICommand StartAddressChangeCommand { get; }
        /// <summary>
        /// Packs every checked and enabled input of ModbusServers into consecutive registers from
        /// the given start, in server order and then input order. Example: start 100 with counts 2,
        /// 1 and 4 gives 100, 102 and 103. All addresses are computed before any is written, so one
        /// address past 0xFFFF or inside 0xFDE0–0xFFFF leaves every address unchanged and shows an
        /// error. The parameter must be a boxed ushort, or nothing happens.
        /// </summary>
        public void OnStartAddressChangeCommandExecute(object p)
        {
            if (p is ushort addrbase)
            {
                bool changeIsSuccess = true;
                int registerOffset = 0;
                ushort newStartAddress = addrbase;

                // Список новых адресов для всех выбранных inputs
                var newAddresses = new List<ushort>();

                // Список зарезервированных адресов (можно расширить)
                string reservedRanges = "0xFDE0-0xFFFF";
                foreach (var server in ModbusServers)
                {
                    foreach (var data in server.ModbusInputs)
                    {
                        if (data.IsChecked && data.IsEnabled)
                        {
                            int count = data.RegisterCount;

                            uint nextStart = (uint)(newStartAddress + registerOffset);
                            if (nextStart > 0xFFFF)
                            {
                                changeIsSuccess = false;
                                // Break leaves only the input loop; the check after it ends the
                                // server loop too.
                                break;
                            }

                            ushort calculatedAddress = (ushort)nextStart;

                            // Проверка на попадание в зарезервированный диапазон
                            if (DoesOverlapWithReserved(calculatedAddress, (uint)count, 0xFDE0, 0xFFFF))
                            {
                                changeIsSuccess = false;
                                break;
                            }

                            newAddresses.Add(calculatedAddress);
                            registerOffset += count;
                        }
                    }

                    if (!changeIsSuccess)
                        break;
                }

                // Если всё прошло нормально — применяем изменения
                if (changeIsSuccess)
                {
                    int addrIndex = 0;
                    foreach (var server in ModbusServers)
                    {
                        foreach (var data in server.ModbusInputs)
                        {
                            if (data.IsChecked && data.IsEnabled)
                            {
                                // Second pass repeats the same server, input and filter order as
                                // the first, so each index in newAddresses lines up with the input
                                // that produced it.
                                data.Address = newAddresses[addrIndex++];
                            }
                        }
                    }
                }
                else
                {
                    ErrorModalDialog.ShowErrorMessage($"Один или несколько адресов попадают в зарезервированный диапазон!\n" +
                                                     $"Зарезервированные диапазоны: {reservedRanges}\n" +
                                                     $"Ошибка изменения адресов");
                }

                // Вспомогательный метод: проверяет, попадает ли диапазон [start, start+count-1] в [reservedStart, reservedEnd]
                bool DoesOverlapWithReserved(ushort start, uint count, ushort reservedStart, ushort reservedEnd)
                {
                    // Example: start 0xFDDE with count 4 ends at 0xFDE1, which reaches 0xFDE0 and
                    // counts as an overlap. With count 0 the end is start minus one, and at start
                    // 0 it wraps past 0xFFFF and is reported as an overlap.
                    uint end = start + count - 1;
                    if (end > 0xFFFF) return true; // не валидно

                    return end >= reservedStart && start <= reservedEnd;
                }
            }
        }
        //Убрать выделение у всех в группе
        public ICommand UnCheckAllInGroupCommand { get; }
        /// <summary>
        /// Clears IsChecked on the filtered copies currently visible, as check-all sets it.
        /// </summary>
        public void OnUnCheckAllInGroupCommandExecute(object p)
        {
            foreach (var s in FilteredModbusServers)
            {
                s.IsChecked = false;
            }
        }

        //Раздать
        public ICommand SelectCheckCommand { get; }
        public void OnSelectCheckCommandExecute(object p)
        {

        }

        //Активировать выделенные
        public ICommand ActivateSelectCommand { get; }
        /// <summary>
        /// Enables only checked inputs of the servers in the filtered list.
        /// </summary>
        public void OnActivateSelectCommandExecute(object p)
        {
            foreach (var s in FilteredModbusServers)
            {
                foreach (var data in s.ModbusInputs)
                {
                    if (data.IsChecked)
                        data.IsEnabled = true;
                }
            }
        }
        //Деактивировать выделенные
        public ICommand DisableSelectCommand { get; }
        /// <summary>
        /// Disables only checked inputs of the servers in the filtered list.
        /// </summary>
        public void OnDisableSelectCommandExecute(object p)
        {
            foreach (var s in FilteredModbusServers)
            {
                foreach (var data in s.ModbusInputs)
                {
                    if (data.IsChecked)
                        data.IsEnabled = false;
                }
            }
        }


        /// <summary>
        /// Each of the three type flags re-applies all three flags through CheckSignals, so
        /// toggling one also resets checks of the other two types to their flags' values.
        /// </summary>
        public bool IsCheckedTS
        {
            get => isCheckedTS;
            set
            {
                isCheckedTS = value;
                CheckSignals();
                NotifyPropertyChanged(nameof(IsCheckedTS));

            }
        }
        public bool IsCheckedTI
        {
            get => isCheckedTI;
            set
            {
                isCheckedTI = value;
                CheckSignals();
                NotifyPropertyChanged(nameof(IsCheckedTI));
            }
        }
        public bool IsCheckedTU
        {
            get { return isCheckedTU; }
            set
            {
                isCheckedTU = value;
                CheckSignals();
                NotifyPropertyChanged(nameof(IsCheckedTU));
            }
        }
        /// <summary>
        /// Sets IsChecked on each filtered input from the flag of its element type (1 TS, 2 TI, 3
        /// TU); inputs of any other type are left as they are. Every input must have a
        /// CardDataElement.
        /// </summary>
        public void CheckSignals()
        {
            foreach (var i in FilteredModbusServers)
            {
                foreach (var d in i.ModbusInputs)
                {
                    switch (d.CardDataElement.ElementTypeIdentifier)
                    {
                        case 1:
                            d.IsChecked = IsCheckedTS;
                            break;
                        case 2:
                            d.IsChecked = IsCheckedTI;
                            break;
                        case 3:
                            d.IsChecked = IsCheckedTU;
                            break;
                    }
                }
            }
        }

        private bool isCheckedTS = false;
        private bool isCheckedTI = false;
        private bool isCheckedTU = false;

        public ICommand SetAllSettingsForPickedSignalsCommand { get; }
        /// <summary>
        /// Applies the StartAddress property through the same all-or-nothing readdress as the
        /// address-change command.
        /// </summary>
        public void OnSetAllSettingsForPickedSignalsCommandExecuted(object p)
        {

            OnStartAddressChangeCommandExecute(StartAddress);
        }
        private const int BaseTUCount = 128;
        private const uint TuBaseSuffix = 1299U;
        public ICommand ResetAddressServerCommand { get; }
        /// <summary>
        /// Reassigns default start addresses to every input of ModbusServers, using separate
        /// counters that start at the same bases as CheckCardElementsFromModulesInSrv. Each counter
        /// advances by the input's register count, so three AI inputs of 2 registers get 4001, 4003
        /// and 4005. Counters are not bounded by the next base, so more than 1000 DI registers
        /// continue into 2001 and up. TS and TI inputs of other classes keep their addresses.
        /// </summary>
        public void OnResetAddressServerCommandExecuted(object p)
        {
            if (ModbusServers == null || ModbusServers.Count == 0)
                return;

            ushort tuAddr = 1;
            ushort dinAddr = 1001;
            ushort doutAddr =  2001;
            ushort fdoAddr = 3001;
            ushort aiAddr = 4001;
            ushort aoAddr = 5001;
            ushort fcoAddr = 6001;

            foreach (ModbusServer server in ModbusServers)
            {
                foreach (ModbusInputs input in server.ModbusInputs)
                {
                    Configuration.Sections.CardDataElement e = input.CardDataElement;

                    if (e.ElementTypeIdentifier == (byte)Model.HibiscusModels.CardDataElementEnum.TU)
                    {
                        AssignDefaultModbusAddress(e, ref tuAddr, input.RegisterCount);
                        continue;
                    }

                    if (e.ElementTypeIdentifier == (byte)Model.HibiscusModels.CardDataElementEnum.TS)
                    {
                        if (input is Model.ElritorDIN_Models.ModbusDI)
                            AssignDefaultModbusAddress(e, ref dinAddr, input.RegisterCount);
                        else if (input is Model.ElritorDIN_Models.ModbusDO)
                            AssignDefaultModbusAddress(e, ref doutAddr, input.RegisterCount);
                        else if (input is Model.ElritorDIN_Models.FlexibleDO)
                            AssignDefaultModbusAddress(e, ref fdoAddr, input.RegisterCount);
                    }
                    else if (e.ElementTypeIdentifier == (byte)Model.HibiscusModels.CardDataElementEnum.TI)
                    {
                        if (input is Model.ElritorDIN_Models.ModbusAI)
                        {
                            // AI elements are reset to type code 3 (the "32 Bit Signed" entry of
                            // ListTypeData), and both AO kinds to code 6, each with byte-order
                            // code 0.
                            e.DataEncodingTypeCode = EncodeDefaultDataType(3);
                            AssignDefaultModbusAddress(e, ref aiAddr, input.RegisterCount);
                        }
                        else if (input is Model.ElritorDIN_Models.ModbusAO)
                        {
                            e.DataEncodingTypeCode = EncodeDefaultDataType(6);
                            AssignDefaultModbusAddress(e, ref aoAddr, input.RegisterCount);
                        }
                        else if (input is Model.ElritorDIN_Models.FlexibleAO)
                        {
                            e.DataEncodingTypeCode = EncodeDefaultDataType(6);
                            AssignDefaultModbusAddress(e, ref fcoAddr, input.RegisterCount);
                        }
                    }

                }
            }
            // Notifies all bindings of the new addresses; the SelectedModbusDevice notification
            // inside also rebuilds the filtered list.
            UpdateData();
        }

        /// <summary>
        /// Keeps the low three bits of the type and shifts them into bits 4–2 with the low two bits
        /// zero: 3 gives 0b01100 (12), 6 gives 0b11000 (24).
        /// </summary>
        private static byte EncodeDefaultDataType(int typeData)
        {
            // биты 4–2; порядок байтов Big-endian (0)
            return (byte)((typeData & 0b111) << 2);
        }
        /// <summary>
        /// Writes the current counter value as the element's start address, then advances the
        /// counter by the register count, treating zero or negative counts as 1.
        /// </summary>
        private static void AssignDefaultModbusAddress(
            Configuration.Sections.CardDataElement e, ref ushort address, int registerCount)
        {
            e.ModbusStartAddress = address;
            int span = registerCount > 0 ? registerCount : 1;
            int next = address + span;
            // The counter is capped at 0xFFFF: 65534 plus 4 registers gives 65538, stored as
            // 65535, and every later element on that counter also gets 65535.
            address = next > 0xFFFF ? (ushort)0xFFFF : (ushort)next;
        }
    }


}
