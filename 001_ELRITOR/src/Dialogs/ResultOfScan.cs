/*
 * Runs a dialog that asks the device, through the shared DeviceModel, to search for signals, polls
 * the results on a background task and lets the user move found signals into the device's card
 * data. ResultOfScan creates ResultOfScanModelView, gives it the ConfigurationDevice101 and binds
 * it. Starting a search clears ResultOfScansSignalsList and launches GetSignalsFromDevice, which
 * keeps polling while IsSearching stays true and adds rows on the UI thread. Each row is matched
 * by address against Elements, a list rebuilt from the device's TS, TI and TU lists, so rows
 * already configured are flagged. The check, filter and add commands treat those flagged rows
 * differently, and Device must be set before any command runs.
 */
using Configuration.Sections;
using DeviceConfiguration.Utils;
using ELRITOR.Command;
using ELRITOR.Helpers;
using ELRITOR.Model.HibiscusModels;
using ModbusLib;
using ModbusLib.Utility;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace ELRITOR.Dialogs
{
    /// <summary>
    /// One already configured signal listed for comparison; its auto-properties raise no
    /// notifications, so UpdateData is the way to refresh bindings.
    /// </summary>
    public class ElementFromDevice : Notifier
    {
        public string Name { get; set; }
        public uint Id { get; set; }
        public uint Address { get; set; }
        public float Value { get; set; }
        public void UpdateData()
        {
            // A null property name tells WPF bindings that every property of the object changed.
            NotifyPropertyChanged(null);
        }
    }
    /// <summary>
    /// One signal reported by the device scan, with check state and visibility for the results
    /// grid.
    /// </summary>
    public class ResultScanElement : Notifier
    {
        private bool isChecked;
        public bool IsChecked
        {
            get
            {
                return isChecked;
            }
            set
            {
                isChecked = value;
                NotifyPropertyChanged(nameof(IsChecked));
            }
        }
        public uint Address { get; set; }
        private double _value;
        public double Value 
        {
            get
            {
                // Only the displayed value is rounded to three places; for example a stored
                // 1.23456 reads as 1.235.
                return Math.Round(_value, 3);
            }
            set
            {
                _value = value;
                NotifyPropertyChanged(nameof(Value));
            }
        }
        public byte TypeElement { get; set; }
        /// <summary>
        /// Labels the code stored in TypeElement; any other code, including 0 and 5, shows a dash.
        /// </summary>
        public string TypeElementStr
        {
            get
            {
                return TypeElement switch
                {
                    1 => "M_SP",
                    2 => "M_DP",
                    3 => "M_BO",
                    4 => "M_ME",
                    6 => "M_IT",
                    _ => "-",
                };
            }
        }
        /// <summary>
        /// Set when the address already exists in the device's card data; such rows are skipped by
        /// CheckAll and by both add commands, and are collapsed by the show-new filter.
        /// </summary>
        public bool IsInCardDataDevice;
        /// <summary>
        /// The default enum value is Visible, so new rows start shown.
        /// </summary>
        private Visibility isVisible;
        public Visibility IsVisible
        {
            get
            {
                return isVisible;
            }
            set
            {
                isVisible = value;
                NotifyPropertyChanged(nameof(IsVisible));
            }
        }

        public void UpdateData()
        {
            NotifyPropertyChanged(null);
        }
    }
    /// <summary>
    /// Логика взаимодействия для ResultOfScan.xaml
    /// </summary>
    public partial class ResultOfScan : Window
    {
        /// <summary>
        /// Public so that ShowDialogScan can stop the search after the window closes.
        /// </summary>
        public ResultOfScanModelView ResultOfScanModelView = new ResultOfScanModelView();

        public ResultOfScan(ConfigurationDevice101 config)
        {
            InitializeComponent();
            ResultOfScanModelView.Device = config;
            DataContext = ResultOfScanModelView;
        }
        /// <summary>
        /// Returns "Cancel" when the dialog ends with a false or null result and a single space
        /// when it ends with true.
        /// </summary>
        public static string ShowDialogScan(ConfigurationDevice101 config)
        {
            bool? result = false;

            ResultOfScan resultOfScan = new ResultOfScan(config)
            {
                Owner = Application.Current.MainWindow,
            };
            result = resultOfScan.ShowDialog();
            // If the search flag is still true, this sends the stop request to the device;
            // otherwise the setter does nothing.
            resultOfScan.ResultOfScanModelView.IsSearching = false;
            result ??= false;
            if (result == false) { return "Cancel"; }
            else if (result == true) { return " "; }
            return "";
        }
  
        /// <summary>
        /// Closing without setting DialogResult makes ShowDialog return false, so this button
        /// yields "Cancel".
        /// </summary>
        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }

    public class ResultOfScanModelView : Notifier
    {
        public ObservableCollection<ResultScanElement> ResultOfScansSignalsList { get; set; } = [];
        /// <summary>
        /// Each access fetches the shared model instance rather than keeping a copy.
        /// </summary>
        private DeviceModel model => DeviceModel.GetInstans();

        /// <summary>
        /// Reused list instance that UpdateListCardDataDevice clears and refills on each read of
        /// Elements.
        /// </summary>
        private ObservableCollection<ElementFromDevice> _elements = [];
        /// <summary>
        /// The polling task writes this field directly so that ending the loop does not go through
        /// the setter and send another start or stop request.
        /// </summary>
        private bool isSearching;
        /// <summary>
        /// Passed to the device with both the start and the stop request; the default is 20.
        /// </summary>
        private byte timeSearch = 20;
        public byte TimeSearch
        {
            get
            {
                return timeSearch;
            }
            set
            {
                timeSearch = value;
                NotifyPropertyChanged(nameof(TimeSearch));
            }
        }
        /// <summary>
        /// Raises no notification of its own, so bindings see a change only when they re-read it.
        /// </summary>
        public bool IsOnline
        {
            get
            {
                return !model.IsOffline;
            }
        }
        /// <summary>
        /// Start and stop share one can-execute test, so both are disabled while the model is
        /// offline.
        /// </summary>
        public ResultOfScanModelView()
        {
            StartSearchSignalsFromDeviceCommand = new LambdaCommand(
                OnStartSearchSignalsFromDeviceCommandExecuted,
                CanStartSearchSignalsFromDeviceCommandExecute
                );
            StopSearchSignalsFromDeviceCommand = new LambdaCommand(
                OnStopSearchSignalsFromDeviceCommandExecuted,
                CanStartSearchSignalsFromDeviceCommandExecute
                );
            CheckAllCommand = new LambdaCommand(OnCheckAllCommandExecuted);
            UnCheckAllCommand = new LambdaCommand(OnUnCheckAllCommandExecuted);
            ShowAllResultsSearchCommand = new LambdaCommand(OnShowAllResultsSearchExecuted);
            ShowNewResultsSearchCommand = new LambdaCommand(OnShowNewResultsSearchExecuted);
            AddAllElementsInDeviceCardDataCommand = new LambdaCommand(OnAddAllElementsInDeviceCardDataCommandExecuted);
            AddSelectedElementsInDeviceCardDataCommand = new LambdaCommand(
                OnAddSelectedElementsInDeviceCardDataCommandExecuted,
                CanAddSelectedElementsInDeviceCardDataCommandExecute
                );

        }

        /// <summary>
        /// Setting the flag is what sends requests to the device: true starts a search, false stops
        /// it, and setting the current value again is ignored so no duplicate request goes out.
        /// </summary>
        public bool IsSearching
        {
            get
            {
                return isSearching;
            }
            set
            {
                if (isSearching == value)
                {
                    return;
                }
                isSearching = value;
                if (isSearching)
                {
                    OnStartSearchSignalsFromDeviceCommandExecuted(null);
                }
                else
                {
                    OnStopSearchSignalsFromDeviceCommandExecuted(null);
                }
                NotifyPropertyChanged(nameof(IsSearching));
            }
        }

        public ICommand StartSearchSignalsFromDeviceCommand { get; set; }
        private bool CanStartSearchSignalsFromDeviceCommandExecute(object p) => !model.IsOffline;
        /// <summary>
        /// On success, the earlier results are dropped and polling begins; on failure only a log
        /// entry is written and no polling task starts.
        /// </summary>
        private void OnStartSearchSignalsFromDeviceCommandExecuted(object p)
        {
            // The same call starts and stops the search; only its last argument differs, 1 here
            // and 0 in the stop handler.
            var res = model.MMHibiscus.StartSearchSignalsOnDevice(Device.PortNum, Device.DeviceClient.DeviceSettings101.DeviceAddress, Device.DeviceClient.DeviceSettings101.ASDUAddress, TimeSearch, 1);
            if (res == MB_ErrorCodes.NO_ERROR)
            {
                ResultOfScansSignalsList.Clear();
                GetSignalsFromDevice();
            }
            else
            {
                model.Logger.Error("Ошибка при задании параметров поиска сигналов - " + MB_ErrorCodesExtensions.ToString(res));
            }
            NotifyPropertyChanged(nameof(IsSearching));
        }
        public ICommand StopSearchSignalsFromDeviceCommand { get; set; }
        /// <summary>
        /// The result of the stop call is not checked; an already running polling loop ends once
        /// the device reports that it has stopped or the flag turns false.
        /// </summary>
        private void OnStopSearchSignalsFromDeviceCommandExecuted(object p)
        {
             model.MMHibiscus.StartSearchSignalsOnDevice(Device.PortNum, Device.DeviceClient.DeviceSettings101.DeviceAddress, Device.DeviceClient.DeviceSettings101.ASDUAddress, TimeSearch, 0);
            NotifyPropertyChanged(nameof(IsSearching));
        }
        /// <summary>
        /// Polls the device once a second on a thread-pool task until the flag clears or a request
        /// fails. Each reply carries the device's own searching state, which is copied into the
        /// flag, so the device itself can end the loop.
        /// </summary>
        public void GetSignalsFromDevice()
        {
            Task.Factory.StartNew(() =>
            {
                do
                {
                    try
                    {
                        Thread.Sleep(1000);
                        model.Logger.Trace($"Запрос поиска сигналов");
                        // A non-success code ends polling at once and clears the flag without
                        // sending a stop request.
                        var res = model.MMHibiscus.GetSignals101FromSearchedPorts(Device.PortNum, out byte[] Data);
                        if (res != MB_ErrorCodes.NO_ERROR)
                        {
                            isSearching = false;
                            model.Logger.Trace("Ошибка поиска сигналов - " + MB_ErrorCodesExtensions.ToString(res));
                            break;
                        }
                        if (Data != null)
                        {
                            int i = 0;
                            // Reply layout: byte 0 is 1 while the device is still searching, byte
                            // 1 is the record count, then each record is 9 bytes: a big-endian
                            // uint address, a big-endian float value and one ASDU type byte. With
                            // count 2, records start at offsets 2 and 11 and the reply is 20 bytes
                            // long.
                            isSearching = Data[i] == 1;
                            i++;
                            byte count = Data[i];
                            i++;
                            for (int n = 0; n < count; n++)
                            {
                                ResultScanElement element = new();
                                element.Address = ModbusConvert.ToUInt32(Data, i, SwapFormat.BigEndian); i+= 4;
                                element.Value = ModbusConvert.ToSingle(Data, i, SwapFormat.BigEndian); i += 4;
                                byte type = Data[i];
                                // The raw type byte is mapped into the codes that TypeElementStr
                                // labels; a result of 0 means the signal is not supported.
                                element.TypeElement = Constants.GetTypeFromASDU(Data[i]);
                                i++;
                                // The offset has already moved past the type byte, so skipping
                                // here keeps later records aligned.
                                if (element.TypeElement == 0)
                                {
                                    model.Logger.Trace($"Найден сигнал c неподдерживаемым типом ASDU - Адрес: {element.Address} Значение: {element.Value} Тип: {type} : Сигнал не добавлен");
                                    continue;
                                }
                                model.Logger.Trace($"Найден сигнал - Адрес: {element.Address} Значение: {element.Value} Тип: {element.TypeElement} ");

                                // The results collection is bound to the UI, so checks and
                                // additions run on the dispatcher thread.
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    // Reading Elements rebuilds the configured list on each found
                                    // signal, so the flag reflects the card data as it is at that
                                    // moment.
                                    if (Elements.FirstOrDefault(r => r.Address == element.Address) != null)
                                    {
                                        element.IsInCardDataDevice = true;
                                    }
                                    // The first row stored for an address stays; later reports for
                                    // that address, even with a new value, are dropped.
                                    if (ResultOfScansSignalsList.FirstOrDefault(r => r.Address == element.Address) == null)
                                    {
                                        ResultOfScansSignalsList.Add(element);
                                    }
                                });
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception, such as a reply shorter than its count promises, is logged
                        // and polling goes on with the next request.
                        model.Logger.Trace($"Ошибка при поиске сигналов устройства. Переменная поиска: {IsSearching}. \nОшибка: {ex}");
                    }
                } while (IsSearching);
                // The loop wrote the field directly, so the UI is told here that the flag may have
                // changed.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    NotifyPropertyChanged(nameof(IsSearching));
                });
            });
        }

        public ICommand CheckAllCommand { get; set; }
        /// <summary>
        /// Checks every row not already in card data and leaves the check state of flagged rows as
        /// it is.
        /// </summary>
        public void OnCheckAllCommandExecuted(object p)
        {
            if (ResultOfScansSignalsList.Count > 0)
            {
                foreach (ResultScanElement item in ResultOfScansSignalsList)
                {
                    if (!item.IsInCardDataDevice)
                    {
                        item.IsChecked = true;
                    }
                }
            }
        }
        public ICommand UnCheckAllCommand { get; set; }
        /// <summary>
        /// Clears the check on every row, flagged or not.
        /// </summary>
        public void OnUnCheckAllCommandExecuted(object p)
        {           
            if (ResultOfScansSignalsList.Count > 0)
            {
                foreach (ResultScanElement item in ResultOfScansSignalsList)
                {
                    item.IsChecked = false;
                }
            }
        }
        public ICommand ShowAllResultsSearchCommand { get; }
        /// <summary>
        /// Undoes the show-new filter by making every row visible again.
        /// </summary>
        private void OnShowAllResultsSearchExecuted(object p)
        {
            if (ResultOfScansSignalsList.Count > 0)
            {
                foreach (ResultScanElement item in ResultOfScansSignalsList)
                {
                    item.IsVisible  = Visibility.Visible;
                }
            }
        }
        public ICommand ShowNewResultsSearchCommand { get; }
        /// <summary>
        /// Hides only rows already in card data; rows hidden earlier stay hidden until ShowAll
        /// runs.
        /// </summary>
        private void OnShowNewResultsSearchExecuted(object p)
        {
            if (ResultOfScansSignalsList.Count > 0)
            {
                foreach (ResultScanElement item in ResultOfScansSignalsList)
                {
                    if (item.IsInCardDataDevice)
                    {
                        item.IsVisible = Visibility.Collapsed;
                    }
                }
            }
        }

        public ICommand AddAllElementsInDeviceCardDataCommand { get; }
        /// <summary>
        /// Moves every unflagged, supported row into card data, appending it to an existing group
        /// or starting a new one, and removes it from the results.
        /// </summary>
        private void OnAddAllElementsInDeviceCardDataCommandExecuted(object p)
        {
            if (ResultOfScansSignalsList.Count > 0)
            {
                // Sorting by type and then by address puts signals of one type in ascending order
                // before they are matched to groups.
                var ListSort = ResultOfScansSignalsList.OrderBy(input => input.TypeElement).ThenBy(input => input.Address).ToList();

                // The grid is refilled in sorted order; the loop below walks the separate sorted
                // copy, so removing rows from the bound list does not disturb it.
                ResultOfScansSignalsList.Clear();
                ResultOfScansSignalsList.AddRange(ListSort);
                foreach (var item in ListSort)
                {
                    if (item.IsInCardDataDevice || item.TypeElement == 0)
                    {
                        continue;
                    }

                    switch (item.TypeElement)
                    {
                        case 1:
                        case 2:

                            bool hasConfig = false;
                            foreach (var config in Device.SelectedConfigTSList)
                            {
                                // A signal extends a group only when its address follows the
                                // group's last element and the types match; for example, with a
                                // found address of 11 and a last element at 10 of the same type,
                                // it is appended. Last() needs each listed group to hold at least
                                // one element.
                                if (item.Address - 1 == config.TeleElements.Last().Address && item.TypeElement == config.TypeASDU)
                                {
                                    config.TeleElements.Add(new TeleElement101() { SignalIdentifier = model.GetFreeUniqueIdentifier(1, 2) });
                                    config.AddressCount++;

                                    ResultOfScansSignalsList.Remove(item);
                                    hasConfig = true;
                                    break;
                                }
                            }
                            // An appended signal needs no new group, so the loop moves to the next
                            // row.
                            if (hasConfig)
                            {
                                continue;
                            }

                            // No group matched, so a new one starts at this signal's address with
                            // its type and one element.
                            var newElementTs = new ElementTSData() { AddressCount = 1, StartAddress = item.Address, TypeASDU = item.TypeElement };
                            newElementTs.TeleElements.Add(new TeleElement101() { SignalIdentifier = model.GetFreeUniqueIdentifier(1, 2) });
                            newElementTs.AddressCount++;

                            ResultOfScansSignalsList.Remove(item);
                            // The new group goes into the device's card data list, not into the
                            // list scanned above.
                            Device.DeviceClient.CardDataElements.Add(newElementTs);

                            break;
                        case 3:
                        case 4:
                        case 6:

                            bool hasConfigTi = false;
                            foreach (var config in Device.SelectedConfigTIList)
                            {
                                if (item.Address - 1 == config.TeleElements.Last().Address && item.TypeElement == config.TypeASDU)
                                {
                                    config.TeleElements.Add(new TeleElement101() { SignalIdentifier = model.GetFreeUniqueIdentifier(2, 2) });
                                    config.AddressCount++;

                                    ResultOfScansSignalsList.Remove(item);
                                    hasConfigTi = true;
                                    break;
                                }
                            }
                            if (!hasConfigTi)
                            {
                                // Same as the TS branch, but TI groups store their start in
                                // FirstAddress and take identifiers from
                                // GetFreeUniqueIdentifier(2, 2).
                                var newElementTi = new ElementTIData() { AddressCount = 1, FirstAddress = item.Address, TypeASDU = item.TypeElement };
                                newElementTi.TeleElements.Add(new TeleElement101() { SignalIdentifier = model.GetFreeUniqueIdentifier(2, 2) });
                                newElementTi.AddressCount++;

                                ResultOfScansSignalsList.Remove(item);
                                Device.DeviceClient.CardDataElements.Add(newElementTi);
                            }                          
                            break;
                    }
                }
                // Elements is re-read by bindings, which rebuilds it from the updated card data.
                NotifyPropertyChanged(nameof(Elements));
                NotifyPropertyChanged(nameof(ResultOfScansSignalsList));
                Device.UpdateData();
            }
        }
        public ICommand AddSelectedElementsInDeviceCardDataCommand { get; }
        /// <summary>
        /// Enabled only while at least one row is checked.
        /// </summary>
        public bool CanAddSelectedElementsInDeviceCardDataCommandExecute(object p) => ResultOfScansSignalsList.Where(r=>r.IsChecked).Count()>0;
        /// <summary>
        /// Same steps as adding all rows, but rows that are not checked are skipped as well.
        /// </summary>
        private void OnAddSelectedElementsInDeviceCardDataCommandExecuted(object p)
        {
            if (ResultOfScansSignalsList.Count > 0)
            {
                var ListSort = ResultOfScansSignalsList.OrderBy(input => input.TypeElement).ThenBy(input => input.Address).ToList();

                ResultOfScansSignalsList.Clear();
                ResultOfScansSignalsList.AddRange(ListSort);

                foreach (var item in ListSort)
                {
                    if (item.IsInCardDataDevice ||
                        item.TypeElement == 0 ||
                        !item.IsChecked)
                    {
                        continue;
                    }

                    switch (item.TypeElement)
                    {
                        case 1:
                        case 2:

                            bool hasConfig = false;
                            foreach (var config in Device.SelectedConfigTSList)
                            {
                                if (item.Address - 1 == config.TeleElements.Last().Address && item.TypeElement == config.TypeASDU)
                                {
                                    config.TeleElements.Add(new TeleElement101() { SignalIdentifier = model.GetFreeUniqueIdentifier(1, 2) });
                                    config.AddressCount++;

                                    ResultOfScansSignalsList.Remove(item);
                                    hasConfig = true;
                                    break;
                                }
                            }
                            if (hasConfig)
                            {
                                continue;
                            }

                            var newElementTs = new ElementTSData() { AddressCount = 1, StartAddress = item.Address, TypeASDU = item.TypeElement };
                            newElementTs.TeleElements.Add(new TeleElement101() { SignalIdentifier = model.GetFreeUniqueIdentifier(1, 2) });
                            newElementTs.AddressCount++;

                            ResultOfScansSignalsList.Remove(item);
                            Device.DeviceClient.CardDataElements.Add(newElementTs);

                            break;
                        case 3:
                        case 4:
                        case 6:

                            bool hasConfigTi = false;
                            foreach (var config in Device.SelectedConfigTIList)
                            {
                                if (item.Address - 1 == config.TeleElements.Last().Address && item.TypeElement == config.TypeASDU)
                                {
                                    config.TeleElements.Add(new TeleElement101() { SignalIdentifier = model.GetFreeUniqueIdentifier(2, 2) });
                                    config.AddressCount++;

                                    ResultOfScansSignalsList.Remove(item);
                                    hasConfigTi = true;
                                    break;
                                }
                            }
                            if (!hasConfigTi)
                            {
                                var newElementTi = new ElementTIData() { AddressCount = 1, FirstAddress = item.Address, TypeASDU = item.TypeElement };
                                newElementTi.TeleElements.Add(new TeleElement101() { SignalIdentifier = model.GetFreeUniqueIdentifier(2, 2) });
                                newElementTi.AddressCount++;

                                ResultOfScansSignalsList.Remove(item);
                                Device.DeviceClient.CardDataElements.Add(newElementTi);
                            }
                            break;
                    }
                }
                NotifyPropertyChanged(nameof(ResultOfScansSignalsList));
                NotifyPropertyChanged(nameof(Elements));
                Device.UpdateData();
            }
        }

        /// <summary>
        /// Every read rebuilds the list from Device, so the getter throws if Device is not set.
        /// </summary>
        public ObservableCollection<ElementFromDevice> Elements
        {
            get
            {
                UpdateListCardDataDevice();
                return _elements;
            }
        }

        /// <summary>
        /// TS and TI groups add one entry per element in each group, while TU entries add one each;
        /// names are prefixed with the group kind.
        /// </summary>
        public void UpdateListCardDataDevice()
        {
            _elements.Clear();
            foreach(var tsdata in Device.SelectedConfigTSList)
            {
                foreach(var teleElement in tsdata.TeleElements)
                {
                    ElementFromDevice element = new ElementFromDevice();
                    element.Address = teleElement.Address;
                    element.Id = teleElement.SignalIdentifier;
                    element.Name = "ТС -  " + teleElement.IdentifiersName;
                    _elements.Add(element);
                }
            }
            foreach(var tidata in Device.SelectedConfigTIList)
            {
                foreach(var teleElement in tidata.TeleElements)
                {
                    ElementFromDevice element = new ElementFromDevice();
                    element.Address = teleElement.Address;
                    element.Id = teleElement.SignalIdentifier;
                    element.Name = "ТИ -  " + teleElement.IdentifiersName;
                    _elements.Add(element);
                }
            }
            foreach (var tudata in Device.SelectedConfigTUList)
            {
                ElementFromDevice element = new ElementFromDevice();
                element.Address = tudata.Address;
                element.Id = tudata.SignalId;
                element.Name = "ТУ - " + tudata.Name;
                _elements.Add(element);
            }
        }

        /// <summary>
        /// Set by the ResultOfScan constructor; every command and Elements read it.
        /// </summary>
        public ConfigurationDevice101 Device
        {
            get;
            set;
        }
    }
}
