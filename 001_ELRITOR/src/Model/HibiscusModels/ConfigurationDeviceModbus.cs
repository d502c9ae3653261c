/*
 * Modbus device entry, wrapping one `DeviceClient` and projecting its card data and device
 * settings as bindable lists, counters and labels. The port, port name and protocol text are
 * looked up again on every read from the shared model's serial lines by the client identifier. The
 * log-download settings tie a device type index (0–3) to a fixed row of log names, which relabels
 * the stored permission entries and, on an explicit type change, switches hidden ones off. Command
 * handlers delete or clear card elements, export the card data as XAML and renumber signal
 * identifiers against those used by every other device.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Configuration.Sections;
using DeviceConfiguration.Sections;
using ELRITOR.Command;
using Helpers;
using Microsoft.Win32;
using System.IO;
using System.Xml;
using System.Windows.Markup;

namespace ELRITOR.Model.HibiscusModels
{
    public class ConfigurationDeviceModbus : ConfigurationDeviceMain
    {
        /// <summary>
        /// Текущие сигналы телесигнализации устройства
        /// </summary>
        public ObservableCollection<ICardDataElement> SelectedConfigTSList
        {
            get
            {
                // A new collection is built on every read, so adding to or removing from it leaves
                // `DeviceClient.CardData` unchanged. TS2 elements are listed together with TS
                // elements.
                return new ObservableCollection<ICardDataElement>(DeviceClient.CardData.ElementCardDataList.Where(r => r is TSElement || r is TS2Element).Cast<ICardDataElement>());
            }
        }

        /// <summary>
        /// Текущие сигналы телеизмерений устройства
        /// </summary>
        public ObservableCollection<TIElement> SelectedConfigTIList
        {
            get
            {
                // The exact type comparison excludes any subclass of `TIElement`, unlike the `is`
                // test used for the TS list; the TU list below matches the same way.
                return new ObservableCollection<TIElement>(DeviceClient.CardData.ElementCardDataList.Where(r => r.GetType() == typeof(TIElement)).Cast<TIElement>());
            }
        }

        /// <summary>
        /// Текущие сигналы телеуправляния устройства
        /// </summary>
        public ObservableCollection<TUElement> SelectedConfigTUList
        {
            get
            {
                return new ObservableCollection<TUElement>(DeviceClient.CardData.ElementCardDataList.Where(r => r.GetType() == typeof(TUElement)).Cast<TUElement>());
            }
        }

        /// <summary>
        /// Протоколы
        /// </summary>
        public List<TypeAndValue> ListFilterProtocols
        {
            get
            {
                List<TypeAndValue> l = new List<TypeAndValue>();

                // Only lines whose protocol text is exactly "Modbus-RTU (master)" are offered,
                // each valued by its `InstanceNumber`, the same number that `IndentificatorClient`
                // is matched against.
                foreach (SerialLinesConfig item in model.SerialLines.SerialLineConfigs)
                    if (item.ProtocolString == "Modbus-RTU (master)")
                        l.Add(new TypeAndValue
                        {
                            DisplayName = item.Name,
                            Value = item.InstanceNumber
                        });
                return l;
            }
        }

        /// <summary>
        /// Количество сигналов телесигнализации
        /// </summary>
        public int CountElementsTS
        {
            get
            {
                // TS elements add their `CountTS`, and each TS2 element counts as one signal; e.g.
                // TS elements with `CountTS` 8 and 4 plus three TS2 elements give 15.
                return SelectedConfigTSList.OfType<TSElement>().Sum(r => r.CountTS)
                    + SelectedConfigTSList.OfType<TS2Element>().Count();
            }
        }

        /// <summary>
        /// Количество сигналов телеизмерений
        /// </summary>
        public int CountElementsTI
        {
            get
            {
                // Each read rebuilds the list and sums `CountTI` over it; the TU count below is
                // one per element.
                return SelectedConfigTIList.Sum(r => r.CountTI);
            }
        }

        /// <summary>
        /// Количество сигналов телеуправления
        /// </summary>
        public int CountElementsTU
        {
            get
            {
                return SelectedConfigTUList.Count();
            }
        }

        /// <summary>
        /// Обновление количества TS TI TU когда TS TU удалился
        /// </summary>
        public override void UpdateActualSignalCount()
        {
            // Only the three counters are re-announced; the lists themselves are not.
            NotifyPropertyChanged("CountElementsTS");
            NotifyPropertyChanged("CountElementsTI");
            NotifyPropertyChanged("CountElementsTU");
        }


        /// <summary>
        /// Имя карты памяти Modbus
        /// </summary>
        public string NameCardData
        {
            get
            {
                // Used as the default file name for export, e.g. "Карта памяти <device> <object> -
                // Modbus-RTU (5)", where `Protocol` supplies the middle part and the device
                // address goes in brackets.
                return $"Карта памяти {DeviceClient.SettingsDevice.DeviceName} {DeviceClient.SettingsDevice.ObjectName} - {Protocol} ({DeviceClient.SettingsDevice.DeviceAddress})";
            }
        }

        /// <summary>
        /// Идентификатор Modbus клиента ClientModbus
        /// </summary>
        private byte indentificatorClient;
        public byte IndentificatorClient
        {
            get { return indentificatorClient; }
            set
            {
                // The shared model is told before the field changes, so it receives the previous
                // identifier and then the new one.
                model.ModbusCli.ChangeClientDevice(DeviceClient, indentificatorClient, value);
                indentificatorClient = value;

                // The port, name, protocol and port-number properties all derive from the
                // identifier through `serialLinesConfig`, so all of them are re-announced.
                NotifyPropertyChanged("IndentificatorClient");
                NotifyPropertyChanged("PortName");
                NotifyPropertyChanged("serialLinesConfig");
                NotifyPropertyChanged("Port");
                NotifyPropertyChanged("PortNum");
                NotifyPropertyChanged("Protocol");
                
            }
        }

        /// <summary>
        /// Имя порта
        /// </summary>
        public string PortName
        {
            get
            {
                // Null when no serial line has this instance number; Protocol and this getter
                // both check for that.
                return serialLinesConfig?.Name;
            }
        }

        /// Доступ к SerialLineConfigs по номеру экземпляра IndentificatorClient
        private SerialLinesConfig serialLinesConfig
        {
            get
            {
                // Re-queried on every access, so a serial line added or renumbered in the model is
                // seen at once; it returns the first match only.
                return model.SerialLines.SerialLineConfigs
                    .FirstOrDefault(r => r.InstanceNumber == IndentificatorClient);
            }
        }

        /// <summary>
        /// Номер порта
        /// </summary>
        public string Port
        {
            get
            {
                return serialLinesConfig?.Name;
            }
        }

        /// <summary>
        /// Объект защиты
        /// </summary>
        public override string ObjectName
        {
            get
            {
                return DeviceClient.SettingsDevice.ObjectName;
            }
        }

        /// <summary>
        /// Наименование устройства с ЕСУ ТС
        /// </summary>
        public override string DeviceName
        {
            get
            {
                return DeviceClient.SettingsDevice.DeviceName;
            }

        }

        /// <summary>
        /// Адрес устройства
        /// </summary>
        public override ushort DeviceAddress
        {
            get
            {
                return DeviceClient.SettingsDevice.DeviceAddress;
            }
        }

        public override byte PortNum
        {
            get
            {
                // When a line matches, its instance number equals the identifier by the query's
                // condition, and without a match the identifier is returned directly.
                return serialLinesConfig?.InstanceNumber ?? IndentificatorClient;
            }
        }

        /// <summary>
        /// Протокол
        /// </summary>
        public string Protocol
        {
            get
            {
                // Codes 0–6 map to fixed texts, e.g. 3 gives "IEC-101", and any other code also
                // gives "Нет". "-" means that no serial line has this identifier.
                if (serialLinesConfig != null)
                {
                    switch (serialLinesConfig.ApplicationProtocolCode)
                    {
                        case 0: return "Нет";
                        case 1: return "Modbus-RTU";
                        case 2: return "Modbus-RTU (slave)";
                        case 3: return "IEC-101";
                        case 4: return "IEC-101 (slave)";
                        case 5: return "IEC-103 (master)";
                        case 6: return "Канал в TCP";
                        default: return "Нет";
                    }
                }
                else
                    return "-";
            }
            set
            {
            }
        }

        /// <summary>
        /// Тип устройства
        /// </summary>
        public string DeviceID
        {
            get
            {
                // The stored numeric `DeviceID` is cast to `DeviceIds` and shown as that member's
                // description text.
                return ((DeviceIds)DeviceClient.SettingsDevice.DeviceID).GetDescription();
            }
            set
            {
                // The reverse mapping turns the chosen description back into the enum and stores
                // its number, and `DeviceOrdinal` is re-announced because it reads the same field.
                DeviceClient.SettingsDevice.DeviceID = (ushort)EnumHelper.GetEnumValueFromDescription<DeviceIds>(value);
                NotifyPropertyChanged("DeviceID");
                NotifyPropertyChanged("DeviceOrdinal");
            }

        }

        public ushort DeviceOrdinal => DeviceClient.SettingsDevice.DeviceID;
        /// <summary>
        /// Lets callers refresh bindings to the raw number after changing `DeviceID` on the
        /// settings object directly.
        /// </summary>
        public void NotifyDeviceOrdinalChanged() => NotifyPropertyChanged(nameof(DeviceOrdinal));
        /// <summary>
        /// Получение списка DeviceID по порядковому номеру
        /// </summary>
        public ushort DeviceIdShort
        {
            get
            {
                // Round-trips the stored number through its description and back to a number.
                return (ushort)EnumHelper.GetEnumValueFromDescription<DeviceIds>(DeviceID);
            }
        }

        /// <summary>
        /// Тип устройства для выгрузки журналов (отображаемое имя).
        /// </summary>
        public string DeviceTypeForLogsName
        {
            get
            {
                // `LogDeviceTypeIndex` never returns a value outside 0–3, so this index always
                // falls inside the four-entry `LogDeviceTypeList`.
                int i = LogDeviceTypeIndex;
                return LogDeviceTypeList[i];
            }
            set
            {
                // An unknown name gives -1 from `IndexOf` and falls back to type 0; assigning
                // through `LogDeviceTypeIndex` also relabels and trims the log list.
                int idx = Array.IndexOf(LogDeviceTypeList, value);
                LogDeviceTypeIndex = idx < 0 ? 0 : idx;
            }
        }

        /// <summary>
        /// Сопоставление DeviceID устройства с индексом типа из списка журналов; иначе 0.
        /// </summary>
        public static ushort MapToLogDeviceType(ushort deviceId)
        {
            // Two device IDs map to log type 1 and one each to types 2 and 3; all others give 0,
            // the same range of 0–3 that `LogDeviceTypeIndex` accepts.
            switch (deviceId)
            {
                case 33096:
                case 33099:
                    return 1;
                case 33088:
                    return 2;
                case 33089:
                    return 3;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// One row per entry of `LogDeviceTypeList`, in the same order, holding 8, 5, 4 and 4 logs.
        /// Row i gives the name and hint for permission entry i, so entry order matters.
        /// </summary>
        private static readonly (string Name, string Hint)[][] LogsByDeviceType =
        {
            new[]
            {
                ("Системный журнал", "System"),
                ("Перегрев", "Overheating"),
                ("GOOSE", "GOOSE"),
                ("Уставки", "Settings"),
                ("Съем сигнализации", "Signalisation quit"),
                ("События", "Event"),
                ("ОМП", "Fault location"),
                ("Аварийные отключения", "Emergency trip")
            },
            new[]
            {
                ("Системный журнал", "System"),
                ("GOOSE", "GOOSE"),
                ("Уставки", "Settings"),
                ("Съем сигнализации", "Signalisation quit"),
                ("Аварийные отключения", "Emergency trip")
            },
            new[]
            {
                ("Системный журнал", "System"),
                ("GOOSE", "GOOSE"),
                ("Уставки", "Settings"),
                ("Аварийные отключения", "Emergency trip")
            },
            new[]
            {
                ("Системный журнал", "System"),
                ("GOOSE", "GOOSE"),
                ("Уставки", "Settings"),
                ("Аварийные отключения", "Emergency trip")
            }
        };

        public int LogDeviceTypeIndex
        {
            get
            {
                // A stored value above 3 reads as 0, so the rows of `LogsByDeviceType` are always
                // indexed in range.
                var v = DeviceClient.SettingsDevice.DeviceTypeForLogs;
                if (v > 3)
                    return 0;
                return v;
            }
            set
            {
                // Clamped rather than rejected, e.g. 7 becomes 3 and -2 becomes 0.
                if (value < 0)
                    value = 0;
                if (value > 3)
                    value = 3;
                DeviceClient.SettingsDevice.DeviceTypeForLogs = (ushort)value;
                // Passing true switches off the entries that the new type hides. Changing from
                // type 0 to type 2, for example, clears `Allowed` on entries 4–7.
                ApplyLogNamesForDeviceType(true);
                NotifyPropertyChanged(nameof(LogDeviceTypeIndex));
                NotifyPropertyChanged(nameof(DeviceTypeForLogsName));
                NotifyPropertyChanged(nameof(VisibleLogDownloadPermissions));
                NotifyPropertyChanged(nameof(LogsHeader));
            }
        }

        public IEnumerable<LogDownloadPermissionItem> VisibleLogDownloadPermissions
        {
            get
            {
                // Reading this property relabels the entries as a side effect, but it never
                // changes `Allowed`.
                ApplyLogNamesForDeviceType();
                var rules = LogsByDeviceType[LogDeviceTypeIndex];
                // `Take` returns at most the row length, e.g. 5 entries for type 1, or fewer if
                // the stored list is shorter.
                return DeviceClient.SettingsDevice.LogDownloadPermissions.Take(rules.Length);
            }
        }

        public string LogsHeader
        {
            get
            {
                // With type 2 showing 4 entries: 0 allowed gives "Журналы", 4 gives "Журналы: все"
                // and 2 gives "Журналы: 2".
                var shown = VisibleLogDownloadPermissions.ToList();
                int n = shown.Count(x => x.IsAllowed);
                if (n == 0)
                    return "Журналы";
                if (n == shown.Count)
                    return "Журналы: все";
                return $"Журналы: {n}";
            }
        }

        private void WireLogPermissionNotifications()
        {
            DeviceClient.SettingsDevice.EnsureLogPermissions();
            foreach (var item in DeviceClient.SettingsDevice.LogDownloadPermissions)
                item.Changed = () => NotifyPropertyChanged(nameof(LogsHeader));
            // Labels are applied without trimming so that permissions loaded with the device are
            // kept as stored.
            ApplyLogNamesForDeviceType(trimHidden: false);
        }

        private void ApplyLogNamesForDeviceType(bool trimHidden = false)
        {
            DeviceClient.SettingsDevice.EnsureLogPermissions();
            var rules = LogsByDeviceType[LogDeviceTypeIndex];
            var list = DeviceClient.SettingsDevice.LogDownloadPermissions;
            // The whole stored list is walked, not just the visible part, so entries beyond the
            // row are blanked.
            for (int i = 0; i < list.Count; i++)
            {
                if (i < rules.Length)
                {
                    list[i].Name = rules[i].Name;
                    list[i].Hint = rules[i].Hint;
                }
                else
                {
                    list[i].Name = "";
                    list[i].Hint = "";
                    // Only an explicit type change (`trimHidden` true) clears hidden permissions;
                    // refreshes during construction and reads keep them.
                    if (trimHidden)
                        list[i].Allowed = 0;
                }
            }
        }

        /// <summary>
        /// Типы данных
        /// </summary>
        public List<TypeAndValue> TypeDataList
        {
            get
            {
                // `Value` is the stored data-type code and not the list position: outside debug
                // mode the list holds 0, 1, 2, 3 and 6, so "32 Bit Float" sits at position 4.
                var l = new List<TypeAndValue>
                {
                    new TypeAndValue
                    {
                        DisplayName = "16 Bit Unsigned",
                        Value = 0
                    },
                    new TypeAndValue
                    {
                        DisplayName = "16 Bit Signed",
                        Value = 1
                    },
                    new TypeAndValue
                    {
                        DisplayName = "32 Bit Unsigned",
                        Value = 2
                    },
                    new TypeAndValue
                    {
                        DisplayName = "32 Bit Signed",
                        Value = 3
                    }
                };

                // The 64-bit codes 4, 5 and 7 are offered only when the shared model is in debug
                // mode.
                if (model.IsDebug)
                {
                    l.Add(new TypeAndValue
                    {
                        DisplayName = "64 Bit Unsigned",
                        Value = 4
                    });
                    l.Add(new TypeAndValue
                    {
                        DisplayName = "64 Bit Signed",
                        Value = 5
                    });
                }

                l.Add(new TypeAndValue
                {
                    DisplayName = "32 Bit Float",
                    Value = 6
                });

                if (model.IsDebug)
                {
                    l.Add(new TypeAndValue
                    {
                        DisplayName = "64 Bit Double",
                        Value = 7
                    });
                }

                return l;
            }
        }

        /// <summary>
        /// Модбас клиент
        /// </summary>
        public DeviceClient DeviceClient { get; set; }

        /// <summary>
        /// Типы ком для тс
        /// </summary>
        public string[] CommandTSList { get; } = { "01 - Read Coil Status", "02 - Read Input Status", "03 - Read Holding Registers", "04 - Read Input Registers" };

        /// <summary>
        /// Типы ком для тс
        /// </summary>
        public string[] CommandTS2List { get; } = { "01 - Read Coil Status", "02 - Read Input Status", "03 - Read Holding Registers", "04 - Read Input Registers" };

        /// <summary>
        /// Типы ком для ти
        /// </summary>
        public string[] CommandTIList { get; } = { "03 - Read Holding Registers", "04 - Read Input Registers" };

        /// <summary>
        /// Типы ком для ту
        /// </summary>
        public string[] CommandTUList { get; } = { "05 - Force Single Coil", "06 - Preset Single Register" };

        /// <summary>
        /// Список для порядка байтов
        /// </summary>
        public string[] ByteOrderList { get; } = { "Big-endian", "Little-endian", "Big-endian byte-swap", "Little-endian byte-swap" };

        #region Забор журналов
        /// <summary>
        /// The positions 0–3 of these names are the values stored in `DeviceTypeForLogs` and index
        /// `LogsByDeviceType`.
        /// </summary>
        public string[] LogDeviceTypeList { get; } = { "Алтей-01", "Алтей-БЗП", "Алтей-УЗТ", "Алтей-ОЗТ" };

        #endregion
        #region ОСЦИЛЛОГРАФИЧЕСКИЕ ЗАПИСИ

        //расширение
        public List<TypeAndValue> OscExtensionList { get; } = new List<TypeAndValue>
        {
            new TypeAndValue { DisplayName = "нет", Value = 0 },
            new TypeAndValue { DisplayName = "cff", Value = 1 },
            new TypeAndValue { DisplayName = "cfg", Value = 2 }
        };

        #endregion

        #region КОМАНДА УДАЛЕНИЯ ТЕЛЕИЗМЕРЕНИЯ

        public ICommand DeleteTSCommand { get; set; }

        public void OnDeleteTSCommand(object p)
        {
            // `as` yields null for a null or wrongly typed parameter, and then the handler does
            // nothing; the other three delete handlers follow the same pattern.
            var data = p as TSElement;
            if (data != null)
            {
                SelectedConfigTSList.Remove(data);
                // Removing the element from the card data is what deletes it from the device.
                DeviceClient.CardData.ElementCardDataList.Remove(data);
                // A null name is the `INotifyPropertyChanged` convention for all properties, so
                // the lists and counters are read again.
                NotifyPropertyChanged(null);
                model.UpdateCountActualSignalsCount();
            }
        }

        public ICommand DeleteTS2Command { get; set; }

        public void OnDeleteTS2Command(object p)
        {
            var data = p as TS2Element;
            if (data != null)
            {
                SelectedConfigTSList.Remove(data);
                DeviceClient.CardData.ElementCardDataList.Remove(data);
                NotifyPropertyChanged(null);
                model.UpdateCountActualSignalsCount();
            }
        }

        public ICommand DeleteTICommand { get; set; }

        public void OnDeleteTICommand(object p)
        {
            var data = p as TIElement;
            if (data != null)
            {
                SelectedConfigTIList.Remove(data);
                DeviceClient.CardData.ElementCardDataList.Remove(data);
                NotifyPropertyChanged(null);
                model.UpdateCountActualSignalsCount();
            }
        }

        public ICommand DeleteTUCommand { get; set; }

        public void OnDeleteTUCommand(object p)
        {
            var data = p as TUElement;
            if (data != null)
            {
                SelectedConfigTUList.Remove(data);
                DeviceClient.CardData.ElementCardDataList.Remove(data);
                NotifyPropertyChanged(null);
                model.UpdateCountActualSignalsCount();
            }
        }

        #endregion

        #region Команды ПКМ для карты памяти

        public void OnClearCardDataCommandExecuted(object p)
        {
            // Removes every element of all kinds from the device's card data at once.
            DeviceClient.CardData.ElementCardDataList.Clear();

            // `UpdateData` re-announces every property and calls the model's recount, after which
            // the recount is called once more.
            UpdateData();

            model.UpdateCountActualSignalsCount();
        }

        public void OnExportCardDataCommandExecuted(object p)
        {
            // The dialog proposes `NameCardData` as the file name, with .xaml as the default
            // extension.
            var dialog = new SaveFileDialog
            {
                Filter = "XAML files (*.xaml)|*.xaml|All files (*.*)|*.*",
                DefaultExt = "xaml",
                FileName = NameCardData
            };

            // `ShowDialog` returns a nullable bool, so `== true` writes only on confirmation; a
            // cancelled or closed dialog writes nothing.
            if (dialog.ShowDialog() == true)
            {
                string xaml = SerializeToXaml(DeviceClient.CardData);
                // `WriteAllText` replaces the content of an existing file.
                File.WriteAllText(dialog.FileName, xaml);
            }
        }

        public string SerializeToXaml(object obj)
        {
            using (var stringWriter = new StringWriter())
            {
                // Four-space indentation, with every attribute on its own line.
                var settings = new XmlWriterSettings
                {
                    Indent = true,
                    IndentChars = "    ",
                    NewLineOnAttributes = true
                };

                // Disposing the `XmlWriter` at the end of this block flushes it into
                // `stringWriter`, which is why `ToString` is called only after the block ends.
                using (var xmlWriter = XmlWriter.Create(stringWriter, settings))
                {
                    XamlWriter.Save(obj, xmlWriter);
                }

                return stringWriter.ToString();
            }
        }

        #endregion

        #region Конструктор

        /// <summary>
        /// Конструктор
        /// </summary>
        public ConfigurationDeviceModbus()
        {
            // The parameterless path starts with a fresh `DeviceClient` and leaves the client
            // identifier at 0.
            DeviceClient = new DeviceClient();

            DeleteTSCommand = new LambdaCommand(OnDeleteTSCommand);
            DeleteTS2Command = new LambdaCommand(OnDeleteTS2Command);
            DeleteTICommand = new LambdaCommand(OnDeleteTICommand);
            DeleteTUCommand = new LambdaCommand(OnDeleteTUCommand);
            ClearCardDataCommand = new LambdaCommand(OnClearCardDataCommandExecuted);
            ExportCardDataCommand = new LambdaCommand(OnExportCardDataCommandExecuted);

            // Replaces the base's empty collection with the descriptions of all `DeviceIds`
            // members in enum order.
            DeviceDescriptions = new ObservableCollection<string>(
                Enum.GetValues(typeof(DeviceIds)).Cast<DeviceIds>().Select(e => e.GetDescription())
            );
            NotifyPropertyChanged("DeviceDescriptions");

            // It runs last because it reads `DeviceClient.SettingsDevice`, which must already be
            // set.
            WireLogPermissionNotifications();
        }

        public ConfigurationDeviceModbus(DeviceClient deviceClient, byte indentificator)
        {
            DeviceClient = deviceClient;
            // The field is set directly instead of through `IndentificatorClient`, so building the
            // wrapper does not call `ChangeClientDevice` on the model.
            indentificatorClient = indentificator;

            DeleteTSCommand = new LambdaCommand(OnDeleteTSCommand);
            DeleteTS2Command = new LambdaCommand(OnDeleteTS2Command);
            DeleteTICommand = new LambdaCommand(OnDeleteTICommand);
            DeleteTUCommand = new LambdaCommand(OnDeleteTUCommand);
            ClearCardDataCommand = new LambdaCommand(OnClearCardDataCommandExecuted);
            ExportCardDataCommand = new LambdaCommand(OnExportCardDataCommandExecuted);

            DeviceDescriptions = new ObservableCollection<string>(
                Enum.GetValues(typeof(DeviceIds)).Cast<DeviceIds>().Select(e => e.GetDescription())
            );
            NotifyPropertyChanged("DeviceDescriptions");

            WireLogPermissionNotifications();
        }

        #endregion


        /// <summary>
        /// Re-announces the lists and counters and then asks the shared model to recount, without a
        /// full refresh of every property.
        /// </summary>
        public void UpdateListAndCounters()
        {
            NotifyPropertyChanged("SelectedConfigTSList");
            NotifyPropertyChanged("SelectedConfigTIList");
            NotifyPropertyChanged("SelectedConfigTUList");

            NotifyPropertyChanged("CountElementsTS");
            NotifyPropertyChanged("CountElementsTI");
            NotifyPropertyChanged("CountElementsTU");


            model.UpdateCountActualSignalsCount();
        }



        /// <summary>
        /// Обновление всего
        /// </summary>
        public override void UpdateData()
        {
            NotifyPropertyChanged(null);
            model.UpdateCountActualSignalsCount();

        }

        /// <summary>
        /// Renumbers this device's signal identifiers. It first resets the model's identifier
        /// bookkeeping through `InvalidateUsedIdentifiers` and by clearing `_nextFreeForType`, then
        /// collects the identifiers of every other device, excluding only this `DeviceClient`. Each
        /// identifier that is non-zero and not yet taken is kept and reserved. Any other identifier
        /// gets a new value from `GetFreeUniqueIdentifier` for its element's identifier type, and
        /// that value is added to the set. For example, if another device uses 5 and this device's
        /// TS items hold 5, 7, 7 and 0, the first 7 is kept and 5, the second 7 and 0 are replaced.
        /// </summary>
        public override void UpdateSignalIdentifiers()
        {
            model.InvalidateUsedIdentifiers();
            model._nextFreeForType.Clear();
            HashSet<uint> taken = CollectSignalIdsExcept(DeviceClient, null);

            foreach (ICardDataElement cardDataElement in DeviceClient.CardData.ElementCardDataList)
            {
                if (cardDataElement is TSElement tsElement)
                {
                    foreach (TeleElementSignal tsItem in tsElement.TeleElements)
                    {
                        if (!KeepSignalId(tsItem.SignalIdentifier, taken))
                        {
                            tsItem.SignalIdentifier = model.GetFreeUniqueIdentifier(tsElement.IdentifierTypeElement, 1u);
                            taken.Add(tsItem.SignalIdentifier);
                        }
                    }

                }
                if (cardDataElement is TIElement tiElement)
                {
                    foreach (TeleElementI tiItem in tiElement.TeleElements)
                    {
                        if (!KeepSignalId(tiItem.SignalIdentifier, taken))
                        {
                            tiItem.SignalIdentifier = model.GetFreeUniqueIdentifier(tiElement.IdentifierTypeElement, 1u);
                            taken.Add(tiItem.SignalIdentifier);
                        }
                    }
                }

                if (cardDataElement is TUElement tuElement)
                {
                    // A kept TU identifier ends this element's turn through `continue`, skipping
                    // the TS2 check below.
                    if (KeepSignalId(tuElement.SignalIdentifiers, taken))
                        continue;
                    tuElement.SignalIdentifiers = model.GetFreeUniqueIdentifier(tuElement.GetSignalIdentifierType(), 1u);
                    taken.Add(tuElement.SignalIdentifiers);
                }

                // The TS2 branch reserves and replaces identifiers just as the TU branch does, but
                // through a combined condition.
                if (cardDataElement is TS2Element ts2Element
                    && !KeepSignalId(ts2Element.SignalIdentifiers, taken))
                {
                    ts2Element.SignalIdentifiers = model.GetFreeUniqueIdentifier(ts2Element.IdentifierTypeElement, 1u);
                    taken.Add(ts2Element.SignalIdentifiers);
                }
            }
        }
    }
}
