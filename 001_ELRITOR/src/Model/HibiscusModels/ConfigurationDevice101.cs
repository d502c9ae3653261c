/*
 * Wraps one IEC 60870-5-101 device, held in DeviceClient, as a bindable model for the UI. Its data
 * card is shown as three lists (TS, TI, TU) with counts, each rebuilt from
 * DeviceClient.CardDataElements on every read. Because the lists are rebuilt on each read, every
 * edit is followed by property-change notifications and a call to
 * model.UpdateCountActualSignalsCount so bindings and totals read the data again. The port name,
 * port number and protocol are looked up by matching IndentificatorClient against the instance
 * numbers of model.SerialLines. Two interrogation settings are edited as bit fields:
 * GeneralInterrogationGroup (COT 20) and CounterInterrogatiobGroup (COT 37), where bit 0 means
 * "full" and the higher bits select groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Microsoft.Win32;
using Configuration.Sections;
using ELRITOR.Command;
using System.Windows.Markup;
using System.Xml;
using System.IO;
using Helpers;
using ELRITOR.Dialogs;
using DeviceConfiguration;
using DeviceConfiguration.Sections;
using System.Collections.ObjectModel;

namespace ELRITOR.Model.HibiscusModels
{
    /// <summary>
    /// МЭК 60870-5-101
    /// </summary>
    public class ConfigurationDevice101 : ConfigurationDeviceMain
    {
        /// <summary>
        /// Number of the serial line instance the device sits on, matched against
        /// SerialLinesConfig.InstanceNumber. The deserializing constructor writes it directly; the
        /// public setter also moves the device in model.Iec101Cli.
        /// </summary>
        private byte indentificatorClient;

        /// <summary>
        /// 131071 is 2^17 − 1, bits 0 to 16 of GeneralInterrogationGroup: the full-mode bit 0 plus
        /// the sixteen group bits 1..16 that SetCot20Mode resets together.
        /// </summary>
        private const uint GeneralLowerBitsMask = 131071u;

        /// <summary>
        /// 31 is 2^5 − 1, bits 0 to 4, the same low range of CounterInterrogatiobGroup that
        /// SetCot37Mode clears with the 0xE0 mask.
        /// </summary>
        private const int CounterLowerBitsMask = 31;

        public ICommand OnReadDataCardCommand { get; }

        private void OnReadDataCardCommandExecuted(object p)
        {
            // The flag stays raised only while the scan dialog is open and is lowered again right
            // after it returns.
            model.IsShouldStopForTime = true;
            ResultOfScan.ShowDialogScan(this);
            model.IsShouldStopForTime = false;
            UpdateListAndCounters();//после загрузки ИЭУ настройки устройств 101 могли измениться
        }

        /// <summary>
        /// Matches on the exact runtime type, so a subclass of ElementTSData would not appear here.
        /// Each read returns a new collection, so a binding refreshes only when a change
        /// notification names this property.
        /// </summary>
        public ObservableCollection<ElementTSData> SelectedConfigTSList => new ObservableCollection<ElementTSData>(DeviceClient.CardDataElements.Where(r => r.GetType() == typeof(ElementTSData)).Cast<ElementTSData>());

        public ObservableCollection<ElementTIData> SelectedConfigTIList => new ObservableCollection<ElementTIData>(DeviceClient.CardDataElements.Where(r => r.GetType() == typeof(ElementTIData)).Cast<ElementTIData>());

        public ObservableCollection<ElementTUData> SelectedConfigTUList => new ObservableCollection<ElementTUData>(DeviceClient.CardDataElements.Where(r => r.GetType() == typeof(ElementTUData)).Cast<ElementTUData>());

        /// <summary>
        /// TS and TI totals add up AddressCount over their elements, while the TU total counts
        /// elements. An empty card gives 0 for all three; for example, two TS elements with
        /// AddressCount 8 and 3 give 11.
        /// </summary>
        public int CountElementsTS => SelectedConfigTSList.Sum(r => r.AddressCount);
        public int CountElementsTI => SelectedConfigTIList.Sum(r => r.AddressCount);
        public int CountElementsTU => SelectedConfigTUList.Count();

        /// <summary>
        /// Raises notifications for the three counts only; the lists themselves are refreshed by
        /// UpdateListAndCounters.
        /// </summary>
        public override void UpdateActualSignalCount()
        {
            NotifyPropertyChanged(nameof(CountElementsTS));
            NotifyPropertyChanged(nameof(CountElementsTI));
            NotifyPropertyChanged(nameof(CountElementsTU));
        }

        /// <summary>
        /// Built from the device name, object name, protocol text and device address; also used as
        /// the default file name on export.
        /// </summary>
        public string NameCardData => $"Карта памяти {DeviceClient.DeviceSettings101.DeviceName} {DeviceClient.DeviceSettings101.ObjectName} - {Protocol} ({DeviceClient.DeviceSettings101.DeviceAddress})";

        public string DeviceID
        {
            // The stored ushort is cast to DeviceIds and shown by its description. The setter maps
            // a description back to the enum value and stores it as ushort.
            get => ((DeviceIds)DeviceClient.DeviceSettings101.DeviceId).GetDescription();
            set
            {
                DeviceClient.DeviceSettings101.DeviceId = (ushort)EnumHelper.GetEnumValueFromDescription<DeviceIds>(value);
                NotifyPropertyChanged(nameof(DeviceID));
            }
        }

        /// <summary>
        /// Round-trips through the description text, so it yields the enum value whose description
        /// DeviceID currently returns.
        /// </summary>
        public ushort DeviceIdShort => (ushort)EnumHelper.GetEnumValueFromDescription<DeviceIds>(DeviceID);

        public byte IndentificatorClient
        {
            get => indentificatorClient; 
            set
            {
                // ChangeClientDevice is given the old number (still in the field) and the new one.
                // That is why the field is assigned only after this call.
                model.Iec101Cli.ChangeClientDevice(DeviceClient, indentificatorClient, value);
                indentificatorClient = value;
                NotifyPropertyChanged(nameof(IndentificatorClient));
                // Port name, line config and protocol all depend on the identifier through
                // serialLinesConfig, so they are re-announced together.
                NotifyPropertyChanged(nameof(PortName));
                NotifyPropertyChanged(nameof(serialLinesConfig));
                NotifyPropertyChanged(nameof(Port));
                NotifyPropertyChanged(nameof(PortNum));
                NotifyPropertyChanged(nameof(Protocol));
            }
        }

        /// <summary>
        /// Builds a new list on every read, holding only lines whose ProtocolString is exactly
        /// "IEC-101 (master)", with their name and instance number. It is empty when no line
        /// matches.
        /// </summary>
        public List<TypeAndValue> ListFilterProtocols
        {
            get
            {
                var typeValueList = new List<TypeAndValue>();
                foreach (var serialLineConfig in model.SerialLines.SerialLineConfigs)
                {
                    if (serialLineConfig.ProtocolString == "IEC-101 (master)")
                        typeValueList.Add(new TypeAndValue { DisplayName = serialLineConfig.Name, Value = serialLineConfig.InstanceNumber });
                }
                return typeValueList;
            }
        }

        public string PortName
        {
            get
            {
                // If no line has the current instance number, the lookup gives null and so does
                // the name.
                return serialLinesConfig?.Name;
            }
        }

        /// <summary>
        /// Falls back to the stored identifier when no serial line has that instance number, so the
        /// value is never null.
        /// </summary>
        public override byte PortNum =>
            serialLinesConfig?.InstanceNumber ?? IndentificatorClient;

        public override string ObjectName => DeviceClient.DeviceSettings101.ObjectName;

        public override string DeviceName => DeviceClient.DeviceSettings101.DeviceName;

        public override ushort DeviceAddress => DeviceClient.DeviceSettings101.DeviceAddress;

        // Получаем объект по свойству
        private SerialLinesConfig serialLinesConfig => model.SerialLines.SerialLineConfigs.FirstOrDefault(r => r.InstanceNumber == IndentificatorClient);

        public string Port => serialLinesConfig?.Name;

        /// <summary>
        /// Maps ApplicationProtocolCode to display text; for example, code 4 gives "IEC-101
        /// (slave)". Codes outside 0 to 6 give "Нет", and a missing line gives "-".
        /// </summary>
        public string Protocol
        {
            get
            {
                if (serialLinesConfig != null)
                {
                    switch (serialLinesConfig.ApplicationProtocolCode)
                    {
                        case 0:
                            return "Нет";
                        case 1:
                            return "Modbus-RTU";
                        case 2:
                            return "Modbus-RTU (slave)";
                        case 3:
                            return "IEC-101";
                        case 4:
                            return "IEC-101 (slave)";
                        case 5:
                            return "IEC-103 (master)";
                        case 6:
                            return "Канал в TCP";
                        default:
                            return "Нет";
                    }
                }
                else
                    return "-";
            }
            set { }
        }

        public DeviceClient101 DeviceClient { get; set; }
        public ICommand DeleteTSCommand { get; set; }
        /// <summary>
        /// Ignores any parameter that is null or not an ElementTSData. The element is removed from
        /// DeviceClient.CardDataElements, the source the list is rebuilt from on the next read.
        /// </summary>
        public void OnDeleteTSCommand(object p)
        {
            var itemToDelete = p as ElementTSData;
            if (itemToDelete != null)
            {
                // Удаляем элемент из списка
                SelectedConfigTSList.Remove(itemToDelete);
                DeviceClient.CardDataElements.Remove(itemToDelete);

                // A null property name, under INotifyPropertyChanged, tells bindings that every
                // property changed, so the lists and counts are read again.
                NotifyPropertyChanged(null);
                model.UpdateCountActualSignalsCount();
            }
        }
        public ICommand DeleteTICommand { get; set; }
        /// <summary>
        /// Same flow as the TS delete, for ElementTIData parameters.
        /// </summary>
        public void OnDeleteTICommand(object p)
        {
            var itemToDelete = p as ElementTIData;
            if (itemToDelete != null)
            {
                // Удаляем элемент из списка
                SelectedConfigTIList.Remove(itemToDelete);
                DeviceClient.CardDataElements.Remove(itemToDelete);

                NotifyPropertyChanged(null);
                model.UpdateCountActualSignalsCount();
            }
        }
        public ICommand DeleteTUCommand { get; set; }
        /// <summary>
        /// Same flow as the TS delete, for ElementTUData parameters; this also lowers
        /// CountElementsTU by one.
        /// </summary>
        public void OnDeleteTUCommand(object p)
        {
            var itemToDelete = p as ElementTUData;
            if (itemToDelete != null)
            {
                // Удаляем элемент из списка
                SelectedConfigTUList.Remove(itemToDelete);
                DeviceClient.CardDataElements.Remove(itemToDelete);

                NotifyPropertyChanged(null);
                model.UpdateCountActualSignalsCount();
            }
        }

        /// <summary>
        /// Removes every TS, TI and TU element of this device at once. UpdateData then refreshes
        /// all bindings and the model totals.
        /// </summary>
        public void OnClearCardDataCommandExecuted(object p)
        {
            DeviceClient.CardDataElements.Clear();

            UpdateData();
            model.UpdateCountActualSignalsCount();
        }

        /// <summary>
        /// Only an accepted dialog (ShowDialog returning true) writes a file; cancel or close does
        /// nothing. The whole DeviceClient is written, not only its card elements, and any existing
        /// file at the chosen path is overwritten.
        /// </summary>
        public void OnExportCardDataCommandExecuted(object p)
        {
            SaveFileDialog dialog = new SaveFileDialog
            {
                Filter = "XAML files (*.xaml)|*.xaml|All files (*.*)|*.*",
                DefaultExt = "xaml",
                FileName = NameCardData
            };

            if (dialog.ShowDialog() == true)
            {
                string xaml = SerializeToXaml(DeviceClient);
                File.WriteAllText(dialog.FileName, xaml);
            }
        }

        /// <summary>
        /// Writes the object as XAML, indented with four spaces, with each attribute on its own
        /// line.
        /// </summary>
        public string SerializeToXaml(object obj)
        {
            using (StringWriter textWriter = new StringWriter())
            {
                var settings = new XmlWriterSettings
                {
                    Indent = true,
                    IndentChars = "    ",
                    NewLineOnAttributes = true
                };
                // The inner using disposes the XmlWriter before the StringWriter is read, which
                // flushes its buffered output; reading earlier could return incomplete text.
                using (var xmlWriter = XmlWriter.Create(textWriter, settings))
                {
                    XamlWriter.Save(obj, xmlWriter);
                }
                return textWriter.ToString();
            }
        }

        /// <summary>
        /// Each entry is an IEC 60870-5 type identifier number followed by its command mnemonic,
        /// offered as choices for a TU element.
        /// </summary>
        public string[] CommandTUList { get; } = { "45:C_SC_NA", "46:C_DC_NA", "49:C_SE_NB", "50:C_SE_NC", "51:C_BO_NA" };

        /// <summary>
        /// Fixed display choices for the TU pulse duration and operation mode.
        /// </summary>
        public string[] DurationTUList { get; } = { "По умолчанию", "Короткий импульс", "Длинный импульс", "Не ограничена" };

        public string[] OperationTUList { get; } = { "Выбрать+Выполнить", "Выбрать", "Выполнить", "Отмена выбора" };

        /// <summary>
        /// Создание устройства со стороны проекта (не классом, являющегося десериализированной xml-моделью)
        /// </summary>
        public ConfigurationDevice101()
        {
            DeviceClient = new DeviceClient101();

            DeleteTSCommand = new LambdaCommand(OnDeleteTSCommand);
            DeleteTICommand = new LambdaCommand(OnDeleteTICommand);
            DeleteTUCommand = new LambdaCommand(OnDeleteTUCommand);

            ClearCardDataCommand = new LambdaCommand(OnClearCardDataCommandExecuted);
            ExportCardDataCommand = new LambdaCommand(OnExportCardDataCommandExecuted);
            OnReadDataCardCommand = new LambdaCommand(OnReadDataCardCommandExecuted);

            // The COT 20/37 mode commands are created here as in the deserializing constructor.
            SetCot20ModeCommand = new LambdaCommand(p => SetCot20Mode(Convert.ToBoolean(p)));
            SetCot37ModeCommand = new LambdaCommand(p => SetCot37Mode(Convert.ToBoolean(p)));

            // Lists every DeviceIds description in enum declaration order, as choices for
            // DeviceID.
            DeviceDescriptions = new ObservableCollection<string>(
                Enum.GetValues(typeof(DeviceIds))
                .Cast<DeviceIds>()
                .Select(e => e.GetDescription())
            );

            NotifyPropertyChanged(nameof(DeviceDescriptions));
        }

        /// <summary>
        /// Создание модели устройства при дезериализации модели ИЭУ 
        /// </summary>
        /// <param name="deviceClient">Параметры устройства</param>
        /// <param name="indentificator">Назначенные номера порта, на котором висит устройство</param>
        public ConfigurationDevice101(DeviceClient101 deviceClient, byte indentificator)
        {
            DeviceClient = deviceClient;

            indentificatorClient = indentificator;

            DeleteTSCommand = new LambdaCommand(OnDeleteTSCommand);
            DeleteTICommand = new LambdaCommand(OnDeleteTICommand);
            DeleteTUCommand = new LambdaCommand(OnDeleteTUCommand);

            ClearCardDataCommand = new LambdaCommand(OnClearCardDataCommandExecuted);
            ExportCardDataCommand = new LambdaCommand(OnExportCardDataCommandExecuted);
            OnReadDataCardCommand = new LambdaCommand(OnReadDataCardCommandExecuted);

            // The parameter is turned into a bool with Convert.ToBoolean, so a bound
            // "True"/"False" string or a boolean both work.
            SetCot20ModeCommand = new LambdaCommand(p => SetCot20Mode(Convert.ToBoolean(p)));
            SetCot37ModeCommand = new LambdaCommand(p => SetCot37Mode(Convert.ToBoolean(p)));

            DeviceDescriptions = new ObservableCollection<string>(
                Enum.GetValues(typeof(DeviceIds))
                .Cast<DeviceIds>()
                .Select(e => e.GetDescription())
            );

            NotifyPropertyChanged(nameof(DeviceDescriptions));
        }

        public ICommand SetCot20ModeCommand { get; }

        public ICommand SetCot37ModeCommand { get; }

        /// <summary>
        /// Unlike UpdateData, this names only the lists and counts before the model recounts.
        /// </summary>
        public void UpdateListAndCounters()
        {
            NotifyPropertyChanged(nameof(SelectedConfigTSList));
            NotifyPropertyChanged(nameof(SelectedConfigTIList));
            NotifyPropertyChanged(nameof(SelectedConfigTUList));
            NotifyPropertyChanged(nameof(CountElementsTS));
            NotifyPropertyChanged(nameof(CountElementsTI));
            NotifyPropertyChanged(nameof(CountElementsTU));

            model.UpdateCountActualSignalsCount();
        }

        public override void UpdateData()
        {
            NotifyPropertyChanged(null);
            model.UpdateCountActualSignalsCount();
        }

        /// <summary>
        /// Gives every signal of this device an identifier, keeping ones that pass KeepSignalId
        /// against the used set and replacing the rest. The model's used-identifier cache and its
        /// per-type next-free table are reset first, so new identifiers are drawn from a fresh
        /// state.
        /// </summary>
        public override void UpdateSignalIdentifiers()
        {
            model.InvalidateUsedIdentifiers();
            model._nextFreeForType.Clear();

            // The starting set comes from CollectSignalIdsExcept with null and this device's
            // client. It grows as identifiers are assigned below.
            var used = CollectSignalIdsExcept(null, DeviceClient);

            foreach (var element in DeviceClient.CardDataElements)
            {
                if (element is ElementTSData ts)
                {
                    // The type is chosen before the ASDU filter: ASDU 2 uses type 4, otherwise the
                    // element's own ElementType. For example, TypeASDU 1 with ElementType 3
                    // requests identifiers of type 3.
                    int type = ts.TypeASDU == 2 ? 4 : ts.ElementType;

                    // TS elements whose TypeASDU is neither 1 nor 2 keep their identifiers
                    // untouched.
                    if (ts.TypeASDU != 1 && ts.TypeASDU != 2) continue;

                    foreach (var item in ts.TeleElements)
                    {
                        if (!KeepSignalId(item.SignalIdentifier, used))
                        {
                            item.SignalIdentifier = model.GetFreeUniqueIdentifier(type, 2);
                            // Adding the new identifier to the set makes later checks in the same
                            // pass see it, so two items are not given the same one.
                            used.Add(item.SignalIdentifier);
                        }
                    }
                }

                if (element is ElementTIData ti)
                {
                    foreach (var item in ti.TeleElements)
                    {
                        if (!KeepSignalId(item.SignalIdentifier, used))
                        {
                            // Each TI item is typed by its element's ElementType, with the same
                            // second argument 2 as for TS.
                            item.SignalIdentifier = model.GetFreeUniqueIdentifier(ti.ElementType, 2);
                            used.Add(item.SignalIdentifier);
                        }
                    }
                }

                if (element is ElementTUData tu)
                {
                    // A TU element carries one SignalId, typed by GetSignalIdentifierType, and not
                    // a list of items.
                    if (!KeepSignalId(tu.SignalId, used))
                    {
                        tu.SignalId = model.GetFreeUniqueIdentifier(tu.GetSignalIdentifierType(), 2);
                        used.Add(tu.SignalId);
                    }
                }
            }
        }

        /// <summary>
        /// 0xFFFFFFFE tests bits 1 to 31, every bit except the full-mode bit 0. For example, a
        /// value of 1 gives false and a value of 5 gives true.
        /// </summary>
        private bool AnyCot20GroupSelected()
        {
            return (DeviceClient.DeviceSettings101.GeneralInterrogationGroup & 0xFFFFFFFE) != 0;
        }

        /// <summary>
        /// Resets bits 0 to 16 and then sets bit 0 if the new mode is on, so choosing a mode drops
        /// all sixteen group selections. For example, 0x6 (groups 1 and 2) with true becomes 0x1.
        /// Bits above 16 are left as they were.
        /// </summary>
        private void SetCot20Mode(bool value)
        {
            DeviceClient.DeviceSettings101.GeneralInterrogationGroup = DeviceClient.DeviceSettings101.GeneralInterrogationGroup & ~GeneralLowerBitsMask;

            if (value)
                DeviceClient.DeviceSettings101.GeneralInterrogationGroup = DeviceClient.DeviceSettings101.GeneralInterrogationGroup | (1u << 0);


            NotifyPropertyChanged(nameof(ModeCot20));
            NotifyPropertyChanged(nameof(IsCot20Full));
            NotifyPropertyChanged(nameof(IsCot20Disabled));
            NotifyPropertyChanged(nameof(Cot20Header));

            // Every group checkbox may have changed, so all sixteen Cot20GroupN names are raised
            // by string.
            for (int i = 1; i <= 16; i++)
            {
                NotifyPropertyChanged($"Cot20Group{i}");
            }
        }

        /// <summary>
        /// Masking with 0xE0 keeps bits 5 to 7 and clears bits 0 to 4 (mode plus groups 1 to 4),
        /// then bit 0 is set for true. For example, 0x16 with false gives 0x00, and 0xF6 with true
        /// gives 0xE1. The kept bits 5 to 7 still count in AnyCot37GroupSelected.
        /// </summary>
        private void SetCot37Mode(bool value)
        {
            DeviceClient.DeviceSettings101.CounterInterrogatiobGroup = (byte)((DeviceClient.DeviceSettings101.CounterInterrogatiobGroup & 0xE0) | (value ? (uint)1 : 0));

            NotifyPropertyChanged(nameof(ModeCot37));
            NotifyPropertyChanged(nameof(IsCot37Full));
            NotifyPropertyChanged(nameof(IsCot37Disabled));
            NotifyPropertyChanged(nameof(Cot37Header));

            for (int i = 1; i <= 4; i++)
            {
                NotifyPropertyChanged($"Cot37Group{i}");
            }
        }

        /// <summary>
        /// Bit 0 of GeneralInterrogationGroup. The setter changes only that bit, leaves the group
        /// bits alone and returns early if nothing changes.
        /// </summary>
        public bool ModeCot20
        {
            get => (DeviceClient.DeviceSettings101.GeneralInterrogationGroup & (1u << 0)) != 0;
            set
            {
                bool oldValue = (DeviceClient.DeviceSettings101.GeneralInterrogationGroup & (1u << 0)) != 0;
                if (value == oldValue) return;

                if (value)
                    DeviceClient.DeviceSettings101.GeneralInterrogationGroup = DeviceClient.DeviceSettings101.GeneralInterrogationGroup | (1u << 0);
                else DeviceClient.DeviceSettings101.GeneralInterrogationGroup = DeviceClient.DeviceSettings101.GeneralInterrogationGroup & ~(1u << 0);

                NotifyPropertyChanged(nameof(ModeCot20));
                NotifyPropertyChanged(nameof(IsCot20Full));
                NotifyPropertyChanged(nameof(IsCot20Disabled));
                NotifyPropertyChanged(nameof(Cot20Header));
            }
        }

        /// <summary>
        /// Full and disabled apply only when no group bit is set. With any group selected, both are
        /// false and the header reads "Группы" whatever bit 0 holds.
        /// </summary>
        public bool IsCot20Full => ModeCot20 && !AnyCot20GroupSelected();
        public bool IsCot20Disabled => !ModeCot20 && !AnyCot20GroupSelected();

        public string Cot20Header
        {
            get
            {
                if (AnyCot20GroupSelected())
                    return "Группы";
                return ModeCot20 ? "Полный" : "Отключен";
            }
        }

        /// <summary>
        /// A group change can clear bit 0 and change the header, so the mode and its derived
        /// properties are raised together with the group itself.
        /// </summary>
        private void NotifyCot20GroupChanged(int index)
        {
            NotifyPropertyChanged($"Cot20Group{index}");
            NotifyPropertyChanged(nameof(Cot20Header));
            NotifyPropertyChanged(nameof(IsCot20Full));
            NotifyPropertyChanged(nameof(IsCot20Disabled));
            NotifyPropertyChanged(nameof(ModeCot20));
        }

        /// <summary>
        /// Group N of COT 20 is bit N, for N from 1 to 16, and the other groups follow this same
        /// pattern. Turning a group on also clears the full-mode bit 0; for example, 0x1 with
        /// Cot20Group1 set becomes 0x2. Turning a group off leaves bit 0 as it is.
        /// </summary>
        public bool Cot20Group1
        {
            get => (DeviceClient.DeviceSettings101.GeneralInterrogationGroup & (1u << 1)) != 0;
            set
            {
                if (value)
                {
                    DeviceClient.DeviceSettings101.GeneralInterrogationGroup |= (1u << 1);
                    DeviceClient.DeviceSettings101.GeneralInterrogationGroup &= ~(1u << 0);
                }
                else DeviceClient.DeviceSettings101.GeneralInterrogationGroup &= ~(1u << 1);

                NotifyCot20GroupChanged(1);
            }
        }
        public bool Cot20Group2
        {
            get => (DeviceClient.DeviceSettings101.GeneralInterrogationGroup & (1u << 2)) != 0;
            set
            {
                if (value)
                {
                    DeviceClient.DeviceSettings101.GeneralInterrogationGroup |= (1u << 2);
                    DeviceClient.DeviceSettings101.GeneralInterrogationGroup &= ~(1u << 0);
                }
                else DeviceClient.DeviceSettings101.GeneralInterrogationGroup &= ~(1u << 2);

                NotifyCot20GroupChanged(2);
            }
        }
        public bool Cot20Group3
        {
            get => (DeviceClient.DeviceSettings101.GeneralInterrogationGroup & (1u << 3)) != 0;
            set
            {
                if (value)
                {
                    DeviceClient.DeviceSettings101.GeneralInterrogationGroup |= (1u << 3);
                    DeviceClient.DeviceSettings101.GeneralInterrogationGroup &= ~(1u << 0);
                }
                else DeviceClient.DeviceSettings101.GeneralInterrogationGroup &= ~(1u << 3);

                NotifyCot20GroupChanged(3);
            }
        }
        public bool Cot20Group4
        {
            get => (DeviceClient.DeviceSettings101.GeneralInterrogationGroup & (1u << 4)) != 0;
            set
            {
                if (value)
                {
                    DeviceClient.DeviceSettings101.GeneralInterrogationGroup |= (1u << 4);
                    DeviceClient.DeviceSettings101.GeneralInterrogationGroup &= ~(1u << 0);
                }
                else DeviceClient.DeviceSettings101.GeneralInterrogationGroup &= ~(1u << 4);

                NotifyCot20GroupChanged(4);
            }
        }
        public bool Cot20Group5
        {
            get => (DeviceClient.DeviceSettings101.GeneralInterrogationGroup & (1u << 5)) != 0;
            set
            {
                if (value)
                {
                    DeviceClient.DeviceSettings101.GeneralInterrogationGroup |= (1u << 5);
                    DeviceClient.DeviceSettings101.GeneralInterrogationGroup &= ~(1u << 0);
                }
                else DeviceClient.DeviceSettings101.GeneralInterrogationGroup &= ~(1u << 5);

                NotifyCot20GroupChanged(5);
            }
        }
        public bool Cot20Group6
        {
            get => (DeviceClient.DeviceSettings101.GeneralInterrogationGroup & (1u << 6)) != 0;
            set
            {
                if (value)
                {
                    DeviceClient.DeviceSettings101.GeneralInterrogationGroup |= (1u << 6);
                    DeviceClient.DeviceSettings101.GeneralInterrogationGroup &= ~(1u << 0);
                }
                else DeviceClient.DeviceSettings101.GeneralInterrogationGroup &= ~(1u << 6);

                NotifyCot20GroupChanged(6);
            }
        }
        public bool Cot20Group7
        {
            get => (DeviceClient.DeviceSettings101.GeneralInterrogationGroup & (1u << 7)) != 0;
            set
            {
                if (value)
                {
                    DeviceClient.DeviceSettings101.GeneralInterrogationGroup |= (1u << 7);
                    DeviceClient.DeviceSettings101.GeneralInterrogationGroup &= ~(1u << 0);
                }
                else DeviceClient.DeviceSettings101.GeneralInterrogationGroup &= ~(1u << 7);

                NotifyCot20GroupChanged(7);
            }
        }
        public bool Cot20Group8
        {
            get => (DeviceClient.DeviceSettings101.GeneralInterrogationGroup & (1u << 8)) != 0;
            set
            {
                if (value)
                {
                    DeviceClient.DeviceSettings101.GeneralInterrogationGroup |= (1u << 8);
                    DeviceClient.DeviceSettings101.GeneralInterrogationGroup &= ~(1u << 0);
                }
                else DeviceClient.DeviceSettings101.GeneralInterrogationGroup &= ~(1u << 8);

                NotifyCot20GroupChanged(8);
            }
        }
        public bool Cot20Group9
        {
            get => (DeviceClient.DeviceSettings101.GeneralInterrogationGroup & (1u << 9)) != 0;
            set
            {
                if (value)
                {
                    DeviceClient.DeviceSettings101.GeneralInterrogationGroup |= (1u << 9);
                    DeviceClient.DeviceSettings101.GeneralInterrogationGroup &= ~(1u << 0);
                }
                else DeviceClient.DeviceSettings101.GeneralInterrogationGroup &= ~(1u << 9);

                NotifyCot20GroupChanged(9);
            }
        }
        public bool Cot20Group10
        {
            get => (DeviceClient.DeviceSettings101.GeneralInterrogationGroup & (1u << 10)) != 0;
            set
            {
                if (value)
                {
                    DeviceClient.DeviceSettings101.GeneralInterrogationGroup |= (1u << 10);
                    DeviceClient.DeviceSettings101.GeneralInterrogationGroup &= ~(1u << 0);
                }
                else DeviceClient.DeviceSettings101.GeneralInterrogationGroup &= ~(1u << 10);

                NotifyCot20GroupChanged(10);
            }
        }
        public bool Cot20Group11
        {
            get => (DeviceClient.DeviceSettings101.GeneralInterrogationGroup & (1u << 11)) != 0;
            set
            {
                if (value)
                {
                    DeviceClient.DeviceSettings101.GeneralInterrogationGroup |= (1u << 11);
                    DeviceClient.DeviceSettings101.GeneralInterrogationGroup &= ~(1u << 0);
                }
                else DeviceClient.DeviceSettings101.GeneralInterrogationGroup &= ~(1u << 11);

                NotifyCot20GroupChanged(11);
            }
        }
        public bool Cot20Group12
        {
            get => (DeviceClient.DeviceSettings101.GeneralInterrogationGroup & (1u << 12)) != 0;
            set
            {
                if (value)
                {
                    DeviceClient.DeviceSettings101.GeneralInterrogationGroup |= (1u << 12);
                    DeviceClient.DeviceSettings101.GeneralInterrogationGroup &= ~(1u << 0);
                }
                else DeviceClient.DeviceSettings101.GeneralInterrogationGroup &= ~(1u << 12);

                NotifyCot20GroupChanged(12);
            }
        }
        public bool Cot20Group13
        {
            get => (DeviceClient.DeviceSettings101.GeneralInterrogationGroup & (1u << 13)) != 0;
            set
            {
                if (value)
                {
                    DeviceClient.DeviceSettings101.GeneralInterrogationGroup |= (1u << 13);
                    DeviceClient.DeviceSettings101.GeneralInterrogationGroup &= ~(1u << 0);
                }
                else DeviceClient.DeviceSettings101.GeneralInterrogationGroup &= ~(1u << 13);

                NotifyCot20GroupChanged(13);
            }
        }
        public bool Cot20Group14
        {
            get => (DeviceClient.DeviceSettings101.GeneralInterrogationGroup & (1u << 14)) != 0;
            set
            {
                if (value)
                {
                    DeviceClient.DeviceSettings101.GeneralInterrogationGroup |= (1u << 14);
                    DeviceClient.DeviceSettings101.GeneralInterrogationGroup &= ~(1u << 0);
                }
                else DeviceClient.DeviceSettings101.GeneralInterrogationGroup &= ~(1u << 14);

                NotifyCot20GroupChanged(14);
            }
        }
        public bool Cot20Group15
        {
            get => (DeviceClient.DeviceSettings101.GeneralInterrogationGroup & (1u << 15)) != 0;
            set
            {
                if (value)
                {
                    DeviceClient.DeviceSettings101.GeneralInterrogationGroup |= (1u << 15);
                    DeviceClient.DeviceSettings101.GeneralInterrogationGroup &= ~(1u << 0);
                }
                else DeviceClient.DeviceSettings101.GeneralInterrogationGroup &= ~(1u << 15);

                NotifyCot20GroupChanged(15);
            }
        }
        /// <summary>
        /// The highest group, bit 16, is the top bit covered by GeneralLowerBitsMask.
        /// </summary>
        public bool Cot20Group16
        {
            get => (DeviceClient.DeviceSettings101.GeneralInterrogationGroup & (1u << 16)) != 0;
            set
            {
                if (value)
                {
                    DeviceClient.DeviceSettings101.GeneralInterrogationGroup |= (1u << 16);
                    DeviceClient.DeviceSettings101.GeneralInterrogationGroup &= ~(1u << 0);
                }
                else DeviceClient.DeviceSettings101.GeneralInterrogationGroup &= ~(1u << 16);

                NotifyCot20GroupChanged(16);
            }
        }
        /// <summary>
        /// 0xFE tests bits 1 to 7 of the byte, which is wider than the four group properties (bits
        /// 1 to 4).
        /// </summary>
        private bool AnyCot37GroupSelected()
        {
            return (DeviceClient.DeviceSettings101.CounterInterrogatiobGroup & 0xFE) != 0;
        }
        /// <summary>
        /// Bit 0 of CounterInterrogatiobGroup. The setter works on the whole byte, casting back to
        /// byte after each operation, and returns early if nothing changes.
        /// </summary>
        public bool ModeCot37
        {
            get => (DeviceClient.DeviceSettings101.CounterInterrogatiobGroup & 1) != 0;
            set
            {
                bool oldValue = (DeviceClient.DeviceSettings101.CounterInterrogatiobGroup & 1) != 0;
                if (value == oldValue) return;

                if (value)
                    DeviceClient.DeviceSettings101.CounterInterrogatiobGroup = (byte)(DeviceClient.DeviceSettings101.CounterInterrogatiobGroup | 1);
                else DeviceClient.DeviceSettings101.CounterInterrogatiobGroup = (byte)(DeviceClient.DeviceSettings101.CounterInterrogatiobGroup & ~1);

                NotifyPropertyChanged(nameof(ModeCot37));
                NotifyPropertyChanged(nameof(IsCot37Full));
                NotifyPropertyChanged(nameof(IsCot37Disabled));
                NotifyPropertyChanged(nameof(Cot37Header));
            }
        }

        /// <summary>
        /// Same rule as COT 20: full or disabled hold only while AnyCot37GroupSelected is false.
        /// </summary>
        public bool IsCot37Full => ModeCot37 && !AnyCot37GroupSelected();
        public bool IsCot37Disabled => !ModeCot37 && !AnyCot37GroupSelected();

        public string Cot37Header
        {
            get
            {
                if (AnyCot37GroupSelected())
                    return "Группы";
                return ModeCot37 ? "Полный" : "Отключен";
            }
        }
        /// <summary>
        /// Group N of COT 37 is bit N, for N from 1 to 4. Selecting one clears bit 0; for example,
        /// 0x01 becomes 0x02. Unlike COT 20, the notifications are raised inline here and not
        /// through a helper.
        /// </summary>
        public bool Cot37Group1
        {
            get => (DeviceClient.DeviceSettings101.CounterInterrogatiobGroup & (1u << 1)) != 0;
            set
            {
                if (value)
                {
                    DeviceClient.DeviceSettings101.CounterInterrogatiobGroup = (byte)(DeviceClient.DeviceSettings101.CounterInterrogatiobGroup | (1u << 1));
                    DeviceClient.DeviceSettings101.CounterInterrogatiobGroup = (byte)(DeviceClient.DeviceSettings101.CounterInterrogatiobGroup & ~(1u << 0));
                }
                else
                    DeviceClient.DeviceSettings101.CounterInterrogatiobGroup = (byte)(DeviceClient.DeviceSettings101.CounterInterrogatiobGroup & ~(1u << 1));

                NotifyPropertyChanged(nameof(Cot37Group1));
                NotifyPropertyChanged(nameof(Cot37Header));
                NotifyPropertyChanged(nameof(ModeCot37));
                NotifyPropertyChanged(nameof(IsCot37Full));
                NotifyPropertyChanged(nameof(IsCot37Disabled));
            }
        }
        public bool Cot37Group2
        {
            get => (DeviceClient.DeviceSettings101.CounterInterrogatiobGroup & (1u << 2)) != 0;
            set
            {
                if (value)
                {
                    DeviceClient.DeviceSettings101.CounterInterrogatiobGroup = (byte)(DeviceClient.DeviceSettings101.CounterInterrogatiobGroup | (1u << 2));
                    DeviceClient.DeviceSettings101.CounterInterrogatiobGroup = (byte)(DeviceClient.DeviceSettings101.CounterInterrogatiobGroup & ~(1u << 0));
                }
                else DeviceClient.DeviceSettings101.CounterInterrogatiobGroup = (byte)(DeviceClient.DeviceSettings101.CounterInterrogatiobGroup & ~(1u << 2));

                NotifyPropertyChanged(nameof(Cot37Group2));
                NotifyPropertyChanged(nameof(Cot37Header));
                NotifyPropertyChanged(nameof(ModeCot37));
                NotifyPropertyChanged(nameof(IsCot37Full));
                NotifyPropertyChanged(nameof(IsCot37Disabled));
            }
        }
        public bool Cot37Group3
        {
            get => (DeviceClient.DeviceSettings101.CounterInterrogatiobGroup & (1u << 3)) != 0;
            set
            {
                if (value)
                {
                    DeviceClient.DeviceSettings101.CounterInterrogatiobGroup = (byte)(DeviceClient.DeviceSettings101.CounterInterrogatiobGroup | (1u << 3));
                    DeviceClient.DeviceSettings101.CounterInterrogatiobGroup = (byte)(DeviceClient.DeviceSettings101.CounterInterrogatiobGroup & ~(1u << 0));
                }
                else DeviceClient.DeviceSettings101.CounterInterrogatiobGroup = (byte)(DeviceClient.DeviceSettings101.CounterInterrogatiobGroup & ~(1u << 3));

                NotifyPropertyChanged(nameof(Cot37Group3));
                NotifyPropertyChanged(nameof(Cot37Header));
                NotifyPropertyChanged(nameof(ModeCot37));
                NotifyPropertyChanged(nameof(IsCot37Full));
                NotifyPropertyChanged(nameof(IsCot37Disabled));
            }
        }
        /// <summary>
        /// The last counter group, bit 4, which is also the top bit cleared by SetCot37Mode.
        /// </summary>
        public bool Cot37Group4
        {
            get => (DeviceClient.DeviceSettings101.CounterInterrogatiobGroup & (1u << 4)) != 0;
            set
            {
                if (value)
                {
                    DeviceClient.DeviceSettings101.CounterInterrogatiobGroup = (byte)(DeviceClient.DeviceSettings101.CounterInterrogatiobGroup | (1u << 4));
                    DeviceClient.DeviceSettings101.CounterInterrogatiobGroup = (byte)(DeviceClient.DeviceSettings101.CounterInterrogatiobGroup & ~(1u << 0));
                }
                else DeviceClient.DeviceSettings101.CounterInterrogatiobGroup = (byte)(DeviceClient.DeviceSettings101.CounterInterrogatiobGroup & ~(1u << 4));

                NotifyPropertyChanged(nameof(Cot37Group4));
                NotifyPropertyChanged(nameof(Cot37Header));
                NotifyPropertyChanged(nameof(ModeCot37));
                NotifyPropertyChanged(nameof(IsCot37Full));
                NotifyPropertyChanged(nameof(IsCot37Disabled));
            }
        }
    }
}
