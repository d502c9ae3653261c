/*
 * Drives the device search page of a WPF window: it scans serial ports and a range of IPv4
 * addresses over Modbus, lists each unit whose id register holds a known value, and opens the
 * matching device page on connect. A search runs on a pool thread that starts one worker task per
 * COM port and one per IP address, then blocks until all of them end. Workers add results to
 * SearchedDevicesList through the UI dispatcher and write progress text into a shared concurrent
 * status map. All of them share the IsShouldSearchDevice flag: it is cleared when a search starts,
 * set by the stop, unload and connect paths, and polled by workers so they break out early.
 * Settings are read from the current user's registry first thing in the constructor and written
 * back when the page unloads.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using ELRITOR.Command;
using ELRITOR.Infrastructure.MemoryMaps;
using ELRITOR.Model;
using Microsoft.Win32;
using ModbusLib;
using ModbusLib.Utility;
using NLog;

namespace ELRITOR.ModelView {
    /// <summary>
    /// View model for the search page; setters call the notification methods so bound controls
    /// refresh after each change.
    /// </summary>
    public class DeviceSearchModelView : Notifier {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Client opened by the connect command and handed to the chosen device model; search
        /// workers use their own local clients instead.
        /// </summary>
        private ModbusClient ModbusClient;
        /// <summary>
        /// The running search; a connection waits for it, and a new search is offered only once it
        /// ends, so that its workers free the ports first.
        /// </summary>
        private Task searchTask = Task.CompletedTask;
        /// <summary>
        /// Serial settings (PortName, Baudrate, Parity, StopBits) read by every COM worker;
        /// restored from the registry as XAML, or created fresh when none are stored.
        /// </summary>
        public ConnectionParam ConnectionParam {
            get;
            set;
        }

        /// <summary>
        /// Ethernet range: the four octets of the first address plus MaxCntAddress, the number of
        /// consecutive addresses to probe.
        /// </summary>
        public EthParam EthParam {
            get;
            set;
        }

        /// <summary>
        /// True while no search runs or after a stop was asked; workers poll it between probes and
        /// break as soon as it turns true.
        /// </summary>
        private bool isShouldSearchDevice = true;

        /// <summary>
        /// Lower end of the user's Modbus address range; the MbMinAddr setter keeps it within
        /// 1..247 and not above mbMaxAddr.
        /// </summary>
        private byte mbMinAddr = 1;

        private byte mbMaxAddr = 10;

        public int[] BaudrateList {
            get;
        } = new int[] {
            9600, 14400, 19200, 28800, 38400, 57600, 115200
        };

        public Parity[] ParityList {
            get;
        } = new Parity[] {
            Parity.None,
            Parity.Odd,
            Parity.Even
        };

        public StopBits[] StopBitsList {
            get;
        } = new StopBits[] {
            StopBits.One,
            StopBits.Two
        };
        /// <summary>
        /// Display labels for parity, in the same order as ParityList.
        /// </summary>
        public string[] ParityListStr {
            get;
        } = new string[] {
            "НЕТ",
            "НЕЧЁТ",
            "ЧЁТ"
        };

        /// <summary>
        /// Display values for stop bits, in the same order as StopBitsList.
        /// </summary>
        public byte[] StopBitsListStr {
            get;
        } = new byte[] { 1, 2 };
        
        /// <summary>
        /// Флаг, указывающий, что нужно выполнять поиск устройств автоматически
        /// </summary>
        private bool isAutoSearch = true;

        /// <summary>
        /// Переключатель айтемов на странице соеденения
        /// </summary>
        private EventSearch eventSearchDevice;

        #region Properties

        /// <summary>
        /// Current stage of the page (searching, devices found, none found); set by the start, stop
        /// and end-of-search paths.
        /// </summary>
        public EventSearch EventSearchDevice {
            get {
                return eventSearchDevice;
            }
            set {
                eventSearchDevice = value;
                NotifyPropertyChanged("EventSearchDevice");
            }
        }

        /// <summary>
        /// Версия ПО.
        /// </summary>
        private string version;

        /// <summary>
        /// Свойство Version.
        /// </summary>
        public string Version {
            get {
                return version;
            }
            set {
                version = value;
                NotifyPropertyChanged("Version");
            }
        }

        /// <summary>
        /// Written from worker and pool threads as well as the UI thread, since the search body and
        /// the workers read and set it.
        /// </summary>
        public bool IsShouldSearchDevice {
            get {
                return isShouldSearchDevice;
            }
            set {
                isShouldSearchDevice = value;
                NotifyPropertyChangedNew("IsShouldSearchDevice");
            }
        }

        /// <summary>
        /// Флаг, указывающий, разворачивать ли доп. окно с настройками в поиске
        /// </summary>
        private bool isSettingsExpanded;

        /// <summary>
        /// Свойство IsSettingsExpanded.
        /// </summary>
        public bool IsSettingsExpanded {
            get {
                return isSettingsExpanded;
            }
            set {
                isSettingsExpanded = value;
                NotifyPropertyChanged("IsSettingsExpanded");
            }
        }

        /// <summary>
        /// Derived from the list, so the count is notified by hand wherever the list changes; a
        /// null list counts as zero.
        /// </summary>
        public int CountSearchedDevices {
            get {
                if (this.SearchedDevicesList == null) {
                    return 0;
                }
                return this.SearchedDevicesList.Count;
            }
        }

        private ObservableCollection<SearchedDevices> searchedDevicesList;

        public ObservableCollection<SearchedDevices> SearchedDevicesList {
            get {
                return searchedDevicesList;
            }
            set {
                // Replacing the list also notifies the count, because the count is read from it.
                searchedDevicesList = value;
                NotifyPropertyChanged("SearchedDevicesList");
                NotifyPropertyChanged("CountSearchedDevices");
            }
        }

        /// <summary>
        /// Out-of-range input is ignored, yet the notification still fires so a bound field shows
        /// the kept value again; e.g. with the maximum at 10, entering 15 leaves the previous
        /// minimum.
        /// </summary>
        public byte MbMinAddr
        {
            get { return mbMinAddr; }
            set { 
                if(value <= mbMaxAddr &&
                    value >= 1 &&
                    value <= (247))
                {
                    mbMinAddr = value;
                }
                NotifyPropertyChanged("MbMinAddr");
            }
        }

        /// <summary>
        /// Accepted only within 1..247 and not below MbMinAddr; the cap of 247 also keeps the byte
        /// counter in the RS-485 scan from wrapping past 255.
        /// </summary>
        public byte MbMaxAddr
        {
            get { return mbMaxAddr; }
            set {
                if (value >= mbMinAddr &&
                    value >= 1 && 
                    value <= 247) {
                    mbMaxAddr = value;
                }
                NotifyPropertyChanged("MbMaxAddr");
            }
        }

        /// <summary>
        /// Index 0 holds the all-ports placeholder and real port names follow, so the search loop
        /// starts at index 1. The whole list is replaced on port changes, and this auto-property
        /// raises no notification of its own.
        /// </summary>
        public ObservableCollection<string> ComPortList {
            get;
            set;
        }

        /// <summary>
        /// When true, the constructor starts a search at once; otherwise the settings panel opens
        /// expanded.
        /// </summary>
        public bool IsAutoSearch {
            get {
                return isAutoSearch;
            }
            set {
                isAutoSearch = value;
                NotifyPropertyChanged("IsAutoSearch");
            }
        }

        /// <summary>
        /// Поиск по USB
        /// </summary>
        private bool isUSBCheck = true;
        public bool IsUSBCheck {
            get {
                return isUSBCheck;
            }
            set {
                isUSBCheck = value;
                NotifyPropertyChanged("IsUSBCheck");
            }
        }        

        /// <summary>
        /// Поиск по RS-485
        /// </summary>
        private bool isRS485Check = true;
        public bool IsRS485Check {
            get {
                return isRS485Check;
            }
            set {
                isRS485Check = value;
                NotifyPropertyChanged("IsRS485Check");
            }
        }

        /// <summary>
        /// Поиск по ethernet
        /// </summary>
        private bool isEthernetCheck = true;
        public bool IsEthernetCheck {
            get {
                return isEthernetCheck;
            }
            set {
                isEthernetCheck = value;
                NotifyPropertyChanged("IsEthernetCheck");
            }
        }

        public byte _modbusAddressClient = 250;
        /// <summary>
        /// Reserved Modbus addresses 248..253, polled on each RS-485 port before the user range;
        /// all lie above 247, so none of them repeats an address from that range.
        /// </summary>
        private byte[] addressServer = new byte[] { 248, 249, 250, 251, 252, 253};
        /// <summary>
        /// Progress text keyed by port name or IP address; each worker sets its entry while probing
        /// and removes it when done, and AggregatedSearchStatus reads the map. It is concurrent
        /// because many worker tasks write to it at once.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> _searchStatuses = new ConcurrentDictionary<string, string>();
        #endregion Properties

        /// <summary>
        /// Watches for COM port changes and calls OnComPortChanged; StopWatcher and StartWatcher
        /// pause and resume it.
        /// </summary>
        private ELRITOR.Model.ComPortWatcher watcher;

        /// <summary>
        /// Settings are loaded first because the port handler and the search read ConnectionParam,
        /// IsAutoSearch and the transport flags.
        /// </summary>
        public DeviceSearchModelView() {
            DownloadSettingsConn();
            // The shown version is the assembly's informational version; if that attribute is
            // absent, Version stays null.
            var AssemblyVersionAttributes = (AssemblyInformationalVersionAttribute[])Assembly.GetExecutingAssembly()
   .GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false);
            var AssemblyVersionAttribute = AssemblyVersionAttributes.FirstOrDefault();
            if (AssemblyVersionAttribute != null) {
                this.Version = AssemblyVersionAttribute.InformationalVersion;
            }
            // An exception from the watcher or the port list is logged and construction goes on.
            try {
                // создание и запуск наблюдателя для СОМ-порта
                watcher = new ELRITOR.Model.ComPortWatcher(OnComPortChanged);

                // Distinct removes any repeated port names before the list is built.
                var ports = SerialPort.GetPortNames().Distinct().ToList();
                ComPortList = new ObservableCollection<string>(ports);
                // This placeholder text is also what ConnectionParam.PortName holds when RS-485
                // scanning should cover every port.
                ComPortList.Insert(0, "Поиск по всем COM-портам");

                watcher.Start();
            }
            catch (Exception ex) {
                Logger.Error(ex);
            }


            // Created before the commands so the count and the clear at search start have a list
            // to work on.
            SearchedDevicesList = new ObservableCollection<SearchedDevices>();
            
            SearchDeviceCommand = new LambdaCommand(OnSearchDeviceCommandExecuted, CanSearchDeviceCommandExecuted);
            StopedSearchDeviceCommand = new LambdaCommand(OnStopedSearchDeviceCommandExecuted, CanStopedSearchDeviceCommandExecuted);
            UnloadPageCommand = new LambdaCommand(OnUnloadPageCommandExecuted);
            // Enabled only for a found device, since the handler casts its parameter to
            // SearchedDevices.
            ConnectDeviceCommand = new LambdaCommand(OnConnectDeviceCommandExecuted, p => p is SearchedDevices);

            if (IsAutoSearch) {
                // The search runs on a pool thread, so the constructor and UI are not blocked by
                // Task.WaitAll inside it.
                searchTask = Task.Run(SearchDeviceAction);
                // Puts the page into the searching state right after the task is queued.
                StartSearchDevices();
            }
            else {
                // With auto search off, the settings panel opens so ranges can be set before
                // searching by hand.
                IsSettingsExpanded = true;
            }
        }

        /// <summary>
        /// Runs on the watcher's thread, so all work is posted to the UI dispatcher; BeginInvoke
        /// returns without waiting for it.
        /// </summary>
        private void OnComPortChanged(EventArrivedEventArgs eventArgs)
        {
            Application.Current.Dispatcher.BeginInvoke(new System.Threading.ThreadStart(() => {
                try {
                    var ports = SerialPort.GetPortNames();

                    // The list is rebuilt with the placeholder in front, and the change is
                    // announced by hand because the property does not do it.
                    ComPortList = new ObservableCollection<string>(ports);
                    ComPortList.Insert(0, "Поиск по всем COM-портам");
                    NotifyPropertyChanged("ComPortList");

                    // If the selected port vanished, the selection falls back to the first entry,
                    // the all-ports placeholder; e.g. unplugging COM5 while it is selected
                    // switches to searching all ports.
                    if (!ComPortList.Contains(ConnectionParam.PortName)) {
                        ConnectionParam.PortName = ComPortList.FirstOrDefault();
                    }
                    else {
                        NotifyPropertyChanged("PortName");
                    }

                }
                catch (Exception ex) {
                    Logger.Error("Ошибка связанная с COM - " + ex.Message);
                }
            }));
        }

        /// <summary>
        /// Действие, состоящее в том, что надо создать задание для
        /// поиска устройств
        /// </summary>
        #region SearchDeviceAction
        private Action SearchDeviceAction => CreateTaskForSearchDevice;
        #endregion SearchDeviceAction

        /// <summary>
        /// Команда, которая вызывает действие: "Найти устройства"
        /// </summary>
        #region SearchDeviceCommand
        public ICommand SearchDeviceCommand { get; }

        /// <summary>
        /// Проверяет, можно ли выполнять поиск устройств
        /// </summary>
        /// <param name="p">
        /// Данный объект не используется
        /// </param>
        private bool CanSearchDeviceCommandExecuted(object p) => (isRS485Check || isEthernetCheck || isUSBCheck) && IsShouldSearchDevice && searchTask.IsCompleted;

        /// <summary>
        /// Выполняет команду по нажатию кнопки "Найти устройства" и начинает поиск устройств
        /// </summary>
        /// <param name="p">
        /// Данный объект не используется
        /// </param>
        private void OnSearchDeviceCommandExecuted(object p) {
            // The task is stored so the connect command can await it and
            // CanSearchDeviceCommandExecuted can keep the search button off until it completes.
            searchTask = Task.Run(SearchDeviceAction);
            StartSearchDevices();

            // Cleared here as well as inside the task, so the stop command is enabled at once,
            // even before the pool thread begins.
            IsShouldSearchDevice = false;
        }
        #endregion SearchDeviceCommand

        /// <summary>
        /// Команда, которая вызывает действие: "Приостановить поиск устройств"
        /// </summary>
        #region StopedSearchDeviceCommand
        public ICommand StopedSearchDeviceCommand { get; }

        /// <summary>
        /// Проверяет, можно ли остановить поиск устройств
        /// </summary>
        /// <param name="p">
        /// Данный объект не используется
        /// </param>
        private bool CanStopedSearchDeviceCommandExecuted(object p) => !IsShouldSearchDevice;

        /// <summary>
        /// Выполняет команду по нажатию кнопки "Приостановить поиск устройств"
        /// </summary>
        /// <param name="p">
        /// Данный объект не используется
        /// </param>
        private void OnStopedSearchDeviceCommandExecuted(object p) {
            // Same outcome as StopSearchDevices: setting the flag makes each worker break at its
            // next check, and the page shows found or not found by the count at that moment.
            if (CountSearchedDevices > 0) {
                EventSearchDevice = EventSearch.SearchingDevicesFound;
                IsShouldSearchDevice = true;
            }
            else {
                EventSearchDevice = EventSearch.SearchingDevicesNotFound;
                IsShouldSearchDevice = true;
            }
        }
        #endregion StopedSearchDeviceCommand

        #region UnloadPageCommand

        public ICommand UnloadPageCommand { get; }

        private void OnUnloadPageCommandExecuted(object p) {
            // Leaving the page stops a running search and then saves the settings to the registry.
            IsShouldSearchDevice = true;
            SaveConnSettings();
        }
        #endregion UnloadPageCommand

        /// <summary>
        /// Команда "Подключиться": открывает страницу семейства найденного устройства, подключённую к нему
        /// </summary>
        #region ConnectDeviceCommand
        public ICommand ConnectDeviceCommand { get; }

        /// <summary>
        /// Async void so it can serve as a command handler. It stops the search and awaits
        /// searchTask before opening its own client on the same port.
        /// </summary>
        private async void OnConnectDeviceCommandExecuted(object p) {
            // The cast relies on the CanExecute check that the parameter is a SearchedDevices.
            var device = (SearchedDevices)p;
            StopSearchDevices();
            await searchTask;

            // The client is made as the search made it for this device.
            ModbusClient = device switch {
                USBDevice usb => new ModbusClient(0x01, usb.PortName, ConnectionParam.Baudrate, ConnectionParam.Parity, ConnectionParam.StopBits),
                RS485Device rs => new ModbusClient(rs.Address, rs.PortName, rs.Baudrate, rs.Parity, rs.StopBits),
                _ => new ModbusClient(((EthernetDevice)device).IpAddress, 502)
            };
            // Connect may block, so it runs on the pool; on failure an error dialog names the
            // device and the page stays on the search.
            if (!await Task.Run(ModbusClient.Connect)) {
                Dialogs.ErrorModalDialog.ShowErrorMessage("Не удалось подключиться к устройству: " + device.Link);
                return;
            }

            // USB and RS-485 devices both map to the RS485 connection type; only Ethernet devices
            // differ.
            TypeConnections typeConnection = device is EthernetDevice ? TypeConnections.Ethernet : TypeConnections.RS485;
            // Values that do not apply to the device kind become empty strings rather than null.
            string ip = (device as EthernetDevice)?.IpAddress ?? "";
            string comPort = (device as USBDevice)?.PortName ?? (device as RS485Device)?.PortName ?? "";
            var mainWindow = (MainWindow)Application.Current.MainWindow;
            // A family left open by an error path that went back to the search is dropped too.
            MainWindow.ResetDeviceModels();
            // Ids 0x8200 and 0x24 each pick a family model singleton that receives the open client
            // and the endpoint; any other id, such as 0x8201 from the search, goes to the
            // additional module page with the client only.
            if (device.Id == 0x8200) {
                var model = Model.HibiscusModels.DeviceModel.GetInstans();
                (model.IP, model.ComPort, model.TypeConnection) = (ip, comPort, typeConnection);
                model.ModbusClient = ModbusClient;
                mainWindow.GoToHibiscusPage();
            }
            else if (device.Id == 0x24) {
                var model = Model.ElritorDIN_Models.DeviceModel.GetInstans();
                (model.IP, model.ComPort, model.TypeConnection) = (ip, comPort, typeConnection);
                model.ModbusClient = ModbusClient;
                mainWindow.GoToElritorDINPage();
            }
            else {
                Model.AdditionalModels.DeviceModel.GetInstans().ModbusClient = ModbusClient;
                mainWindow.GoToAdditionalModulePage();
            }
        }
        #endregion ConnectDeviceCommand


        /// <summary>
        /// Body of one search, run on a pool thread: it clears the list, starts one task per COM
        /// port and per IP, blocks in Task.WaitAll until all finish, then marks the search idle.
        /// </summary>
        private void CreateTaskForSearchDevice() {
            // The list is bound to the UI, so it is cleared through the dispatcher; Invoke waits
            // for this, so workers start with an empty list.
            Application.Current.Dispatcher.Invoke(() => {
                SearchedDevicesList.Clear();
                NotifyPropertyChanged("CountSearchedDevices");
            });
            Logger.Debug("Начало поиска");

            // Cleared before any worker starts, because each worker checks the flag and would stop
            // at once if it were still true.
            IsShouldSearchDevice = false;

            List<Task> tasks = new();
            try {
                if (IsRS485Check || IsUSBCheck) {

                    // Starts at 1 to skip the placeholder; once the flag turns true, no further
                    // worker is started.
                    for (int k = 1; k < ComPortList.Count; k++) {
                        int i = k; // для ссылки на текущее значение
                        // Copied to a local so each task's lambda captures its own port name.
                        string currentPort = ComPortList[i];
                        if (IsShouldSearchDevice) {
                            break;
                        }

                        // USB probing runs on every port when enabled; RS-485 scanning only on the
                        // selected port, or on all ports when the placeholder is selected. E.g.
                        // with PortName COM3 and both boxes checked, COM3 gets USB and RS485 while
                        // COM4 gets only USB.
                        TypeSearch typeSearch = TypeSearch.none;
                        if (IsUSBCheck) {
                            typeSearch |= TypeSearch.USB;
                        }
                        if (IsRS485Check) {
                            if (ConnectionParam.PortName == "Поиск по всем COM-портам" || ConnectionParam.PortName == currentPort) {
                                typeSearch |= TypeSearch.RS485;
                            }
                        }

                        // создание и запуск задач
                        Task task = Task.Factory.StartNew(() => SerchRsDevices(ConnectionParam, currentPort, MbMinAddr, MbMaxAddr, typeSearch));
                        Logger.Debug($"Поиск {ConnectionParam},{currentPort}, {MbMaxAddr}, typeSearch = {typeSearch}");
                        tasks.Add(task);
                    }
                }

                if (IsEthernetCheck) {
                    // Clamps the count so the last octet stays at or below 255: with IpAddress_3 =
                    // 250 and MaxCntAddress = 20, deltaMax is 6 and addresses .250 through .255
                    // are probed. The clamped count is written back into EthParam.
                    var deltaMax = 256 - EthParam.IpAddress_3;
                    EthParam.MaxCntAddress = EthParam.MaxCntAddress < deltaMax ? EthParam.MaxCntAddress : deltaMax;
                    for (int k = 0; k < EthParam.MaxCntAddress; k++) {
                        int i = k; // для ссылки на текущее значение
                        string ipStrVal = EthParam.IpAddress_0.ToString() + '.' + EthParam.IpAddress_1.ToString() + '.' + EthParam.IpAddress_2.ToString() + '.' + (EthParam.IpAddress_3 + i).ToString();
                        if (IsShouldSearchDevice) {
                            break;
                        }

                        // создание и запуск задач
                        Task task = Task.Factory.StartNew(() => SerchEthDevices(ipStrVal));
                        tasks.Add(task);
                    }
                }
            }
            catch (Exception ex) {
                // An exception while starting workers is logged, and the tasks already started are
                // still awaited below.
                Logger.Warn(ex);
            }
            // Blocks this pool thread until every worker has run its finally block and
            // disconnected, so searchTask completes only after the ports and sockets are closed.
            Task.WaitAll(tasks.ToArray());

            // Marks the search idle; together with the completed task this enables the search
            // command again.
            IsShouldSearchDevice = true;

            // With no device found, the page switches to the not-found state here.
            if (SearchedDevicesList.Count == 0) {
                EventSearchDevice = EventSearch.SearchingDevicesNotFound;
            }
        }

        

        /// <summary>
        /// Останавливает наблюдение за СОМ-портом
        /// </summary>
        public void StopWatcher()
        {
            // Null-conditional because construction may have failed before the watcher was
            // created.
            watcher?.Stop();
        }

        /// <summary>
        /// Запускает наблюдение за СОМ-портом
        /// </summary>
        public void StartWatcher()
        {
            watcher?.Start();
        }

        /// <summary>
        /// Останавливает поиск устройств и вызывает событие, которое говорит, что устройства найдены
        /// </summary>
        public void StopSearchDevices() {
            // Workers poll IsShouldSearchDevice, so setting it here ends their loops; the page
            // state follows the count at this moment.
            if (CountSearchedDevices > 0) {
                EventSearchDevice = EventSearch.SearchingDevicesFound;
                IsShouldSearchDevice = true;
            }
            else {
                EventSearchDevice = EventSearch.SearchingDevicesNotFound;
                IsShouldSearchDevice = true;
            }
        }

        /// <summary>
        /// Начало поиска устройств
        /// </summary>
        public void StartSearchDevices() {
            // Called by the constructor, the search command and each serial worker as it starts.
            EventSearchDevice = EventSearch.SearchingDevices;
        }

        /// <summary>
        /// Progress text for the page: entries whose key contains COM come first, then the others,
        /// with at most eight lines joined by newlines. Workers notify this property each time they
        /// change the map.
        /// </summary>
        public string AggregatedSearchStatus {
            get {
                var lastCom = _searchStatuses
                    .Where(kv => kv.Key.Contains("COM"))
                    .Select(kv => kv.Value);
                var otherStatuses = _searchStatuses
                    .Where(kv => !kv.Key.Contains("COM"))
                    .Select(kv => kv.Value);
                var allStatuses = lastCom.Concat(otherStatuses);
                var topN = allStatuses.Take(8);
                return string.Join(Environment.NewLine, topN);
            }
        }

        /// <summary>
        /// Worker for one serial port: it opens a client with the page's serial settings, probes
        /// for a USB card at address 1 when asked, then scans the reserved addresses and the user
        /// range for RS-485 units. Every exit, including the early returns, passes through finally,
        /// which disconnects the client.
        /// </summary>
        private void SerchRsDevices(ConnectionParam ConnectionParam, string PortName, byte MinAddress, byte MaxAddress, TypeSearch typeSearch) {
            Logger.Debug($"Старт потока {PortName}, {MinAddress}, {MaxAddress} typeSearch = {typeSearch}");
            ModbusClient modbusClient = null;
            ushort id;
            TypeConnection type;
            try {
                StartSearchDevices();

                // The user-range scan in Step 2 starts from MinAddress.
                byte modbusAddrClient = MinAddress;
                modbusClient = new ModbusClient(modbusAddrClient, PortName, ConnectionParam.Baudrate, ConnectionParam.Parity, ConnectionParam.StopBits);
                // это будет клиент modbus

                if (modbusClient.Connect()) {
                    Logger.Debug(PortName + " Поиск устройств");
                    // Defaults before any read; type changes only after a successful type read.
                    int typeCode = -1;
                    id = 0;
                    type = TypeConnection.ModbusTCP;

                    MB_ErrorCodes modbusResult;
                    byte[] dataStatus;
                    ushort addrStatus;
                    byte[] dataType;
                    ushort addrIdDevice;
                    byte[] dataId;

                    // Вкладка для поиска устройсв с подключенной картой "USB-ModbusRTU"
                    #region USB
                    if ((typeSearch & TypeSearch.USB) > 0) {
                        // The USB card is addressed at Modbus address 1.
                        modbusClient.SetDeviceAddress(0x01);
                        _searchStatuses[PortName] = $"Поиск USB на порту {PortName}";
                        NotifyPropertyChanged(nameof(AggregatedSearchStatus));

                        //Проверка на то, что карта USB
                        modbusResult = modbusClient.ReadHoldingRegisters(0xFFFF, 1, out dataStatus);
                        // The card version is read from register 0xFFFF; a failed read or a reply
                        // shorter than two bytes skips the USB probe. The second byte of the reply
                        // picks one of two register maps for the later reads.
                        if (modbusResult != MB_ErrorCodes.NO_ERROR || dataStatus == null || dataStatus.Length < 2) {
                            Logger.Debug(FormattableString.Invariant($"USB:{PortName} Ошибка чтения версии карты, err={modbusResult}"));
                        }
                        else {
                            // A second byte equal to 1 selects 0xFE5A for the type and 0xFDE0 for
                            // the id; any other value selects 0x01FF and 0x0100.
                            addrStatus = dataStatus[1] == 1 ? (ushort)0xFE5A : (ushort)0x01FF;
                            modbusResult = modbusClient.ReadHoldingRegisters(addrStatus, 1, out dataType);
                            if (modbusResult == MB_ErrorCodes.NO_ERROR) {
                                typeCode = ModbusConvert.ToUInt16(dataType, 0, SwapFormat.BigEndian);
                                // The 16-bit register is decoded big-endian and cast to
                                // TypeConnection.
                                type = (TypeConnection)typeCode;

                                // The device id is read only when the reported connection type is
                                // USB.
                                if (type == TypeConnection.USB) {
                                    addrIdDevice = dataStatus[1] == 1 ? (ushort)0xFDE0 : (ushort)0x0100;
                                    modbusResult = modbusClient.ReadHoldingRegisters(addrIdDevice, 1, out dataId);
                                    id = ModbusConvert.ToUInt16(dataId, 0, SwapFormat.BigEndian);
                                    // A known id adds a USBDevice and returns, so this port is not
                                    // scanned for RS-485; any other id falls through to the RS-485
                                    // part.
                                    if (id == 0x8200) {
                                        // hibiscus
                                        MMHibiscus searchDetailStatusHibiscus = new MMHibiscus(modbusClient);
                                        searchDetailStatusHibiscus.versionCardData = dataStatus[1];
                                        modbusResult = searchDetailStatusHibiscus.GetTypeDeviсе(out var typeDevice);
                                        // With App.UseTestTheme set, a unit that is not iLink and
                                        // has no fault forcing the default type is left out.
                                        if (App.UseTestTheme && typeDevice != TypeDevice.iLink && !searchDetailStatusHibiscus.HasDiagnosticFaultForcingDefaultType()) {
                                            return;
                                        }

                                        int serialNum;
                                        string deviceName;
                                        modbusResult = searchDetailStatusHibiscus.GetSerialNum(out serialNum);
                                        modbusResult = searchDetailStatusHibiscus.GetDeviceName(out deviceName);

                                        // The list is bound to the UI, so the add goes through the
                                        // dispatcher; the Contains check keeps an equal entry from
                                        // being added twice.
                                        Application.Current.Dispatcher.Invoke(delegate {
                                            SearchedDevices searchedDevice = new USBDevice(id, serialNum, PortName, deviceName);
                                            if (!SearchedDevicesList.Contains(searchedDevice)) {
                                                SearchedDevicesList.Add(searchedDevice);
                                                NotifyPropertyChanged("CountSearchedDevices");
                                            }
                                        });

                                        Logger.Trace("Поиск по " + PortName + " завершен - Найдено USB устройство");

                                        // The status entry is dropped before returning; finally
                                        // then disconnects the port.
                                        _searchStatuses.TryRemove(PortName, out _);
                                        return;
                                    } else if (id == 0x24) {
                                        // moduleElritorDIN
                                        MMElritorDIN searchDetailStatusElritorDIN = new MMElritorDIN(modbusClient) { versionCardData = dataStatus[1] };

                                        int serialNum;
                                        string deviceName;
                                        modbusResult = searchDetailStatusElritorDIN.GetSerialNum(out serialNum);
                                        modbusResult = searchDetailStatusElritorDIN.GetDeviceName(out deviceName);

                                        Application.Current.Dispatcher.Invoke(delegate {
                                            SearchedDevices searchedDevice = new USBDevice(id, serialNum, PortName, deviceName);
                                            if (!SearchedDevicesList.Contains(searchedDevice)) {
                                                SearchedDevicesList.Add(searchedDevice);
                                                NotifyPropertyChanged("CountSearchedDevices");
                                            }
                                        });

                                        Logger.Trace("Поиск по " + PortName + " завершен - Найдено USB устройство");

                                        _searchStatuses.TryRemove(PortName, out _);
                                        return;
                                    }
                                }
                            }
                            // Reached when the USB probe found no known device; the RS-485 part
                            // may follow on the same connection.
                            _searchStatuses.TryRemove(PortName, out _);
                            NotifyPropertyChanged(nameof(AggregatedSearchStatus));
                        }
                    }
                    #endregion USB

                    // Вкладка для поиска по RS-485
                    #region RS-485
                    if ((typeSearch & TypeSearch.RS485) > 0) {
                        #region Step-1 Поиск в резервированных адресах
                        // Step 1 polls the reserved addresses 248..253 and stops early once the
                        // flag is set.
                        foreach (byte addrMb in addressServer) {
                            if (IsShouldSearchDevice) {
                                break;
                            }

                            SearchDeviceAtAddress(addrMb);
                        }
                        #endregion Step-1 Поиск в резервированных адресах

                        // сон в потоке
                        Thread.Sleep(20);

                        #region Step-2 Поиск по диапазону выбранных юзером адресов
                        // Step 2 walks MinAddress..MaxAddress; e.g. 1..10 gives ten probes, each
                        // followed by a 20 ms pause. MaxAddress is at most 247, so addrMb++ ends
                        // at 248 without wrapping.
                        for (byte addrMb = modbusAddrClient; addrMb <= MaxAddress; addrMb++) {
                            if (IsShouldSearchDevice) {
                                break;
                            }

                            SearchDeviceAtAddress(addrMb);
                            Thread.Sleep(20);
                        }
                        #endregion Step-2 Поиск по диапазону выбранных юзером адресов
                    }
                    // The status entry is removed once this port's scan ends, whether or not
                    // RS-485 ran.
                    _searchStatuses.TryRemove(PortName, out _);
                    NotifyPropertyChanged(nameof(AggregatedSearchStatus));
                    #endregion RS-485

                    Logger.Debug(PortName + " Поиск устройств завершен");
                }
                else {
                    Logger.Warn(PortName + " Не удалось подключиться к порту");
                }
            }
            catch (Exception ex) {
                Logger.Error($"{PortName} {ex}");
            }
            finally {
                // Frees the port for the next search and for the connect command, which awaits
                // searchTask for this.
                modbusClient?.Disconnect();
            }

            // Опрос устройства по одному адресу Modbus
            void SearchDeviceAtAddress(byte addrMb) {
                // The status text names the address within the user range and uses one shared
                // label for the reserved addresses.
                if (!addressServer.Contains(addrMb)) {
                    _searchStatuses[PortName] = $"{PortName} Адрес Modbus: {addrMb}";
                }
                else {
                    _searchStatuses[PortName] = $"{PortName} Поиск по зарезервированным адресам";
                }
                NotifyPropertyChanged(nameof(AggregatedSearchStatus));

                // One client is re-addressed for each probe instead of being reopened.
                modbusClient.SetDeviceAddress(addrMb);

                MB_ErrorCodes modbusResult;
                byte[] dataStatus;
                modbusResult = modbusClient.ReadHoldingRegisters(0xFFFF, 1, out dataStatus);
                // A failed or short reply means no unit answered at this address; the probe ends
                // without adding anything.
                if (modbusResult != MB_ErrorCodes.NO_ERROR || dataStatus == null || dataStatus.Length < 2) {
                    Logger.Debug(FormattableString.Invariant($"{PortName} Ошибка чтения версии карты по адресу {addrMb}, err={modbusResult}"));
                    return;
                }

                // Same register-map choice as in the USB probe, based on the card version byte.
                ushort addrIdDevice = dataStatus[1] == 1 ? (ushort)0xFDE0 : (ushort)0x0100;
                byte[] dataId;
                modbusResult = modbusClient.ReadHoldingRegisters(addrIdDevice, 1, out dataId);
                // Only a two-byte reply is decoded as a big-endian id.
                if (modbusResult == MB_ErrorCodes.NO_ERROR && dataId != null && dataId.Length == 2) {
                    Logger.Debug(FormattableString.Invariant($"{PortName} Что то нашли по адрессу {addrMb}"));

                    // id is the enclosing method's local, shared by this local function.
                    id = ModbusConvert.ToUInt16(dataId, 0, SwapFormat.BigEndian);
                    // For id 0x8200 the unit's own connection type is read; only the six listed
                    // values add it to the list, any other value leaves it out.
                    if (id == 0x8200) {
                        int serialNum;
                        string deviceName;
                        MMHibiscus searchDetailStatusHibiscus = new MMHibiscus(modbusClient);
                        searchDetailStatusHibiscus.versionCardData = dataStatus[1];
                        modbusResult = searchDetailStatusHibiscus.GetTypeDeviсе(out var typeDevice);
                        if (App.UseTestTheme && typeDevice != TypeDevice.iLink && !searchDetailStatusHibiscus.HasDiagnosticFaultForcingDefaultType()) {
                            return;
                        }
                        modbusResult = searchDetailStatusHibiscus.GetSerialNum(out serialNum);
                        modbusResult = searchDetailStatusHibiscus.GetDeviceName(out deviceName);
                        modbusResult = searchDetailStatusHibiscus.GetConnectionTypeFromDevice(out var connectionType);

                        type = (TypeConnection)connectionType;
                        switch (type) {
                            case TypeConnection.ModbusTCP:
                            case TypeConnection.RS232:
                            case TypeConnection.RS485_CPU_1:
                            case TypeConnection.RS485_CPU_2:
                            case TypeConnection.RS485_CPU_7:
                            case TypeConnection.USB: {
                                    Application.Current.Dispatcher.Invoke(delegate {
                                        // RS485Device keeps the address and serial settings so the
                                        // connect command can build the same client again.
                                        SearchedDevices searchedDevice = new RS485Device(id, serialNum, addrMb, PortName, ConnectionParam.Baudrate, ConnectionParam.Parity, ConnectionParam.StopBits, deviceName);
                                        if (!SearchedDevicesList.Contains(searchedDevice)) {
                                            SearchedDevicesList.Add(searchedDevice);
                                        }
                                        NotifyPropertyChanged("CountSearchedDevices");
                                    });
                                }
                                break;
                        }
                    } else if (id == 0x8201) {
                        if (App.UseTestTheme) {
                            return;
                        }
                        // ExtensionModule
                        MMExtensionModule searchDetailStatusExtensionModule = new MMExtensionModule(modbusClient);
                        int serialNum;
                        modbusResult = searchDetailStatusExtensionModule.GetSerialNum(out serialNum);
                        string deviceName;
                        modbusResult = searchDetailStatusExtensionModule.GetDeviceName(out deviceName);

                        Application.Current.Dispatcher.Invoke(delegate {
                            SearchedDevices searchedDevice = new RS485Device(id, serialNum, addrMb, PortName, ConnectionParam.Baudrate, ConnectionParam.Parity, ConnectionParam.StopBits, deviceName);
                            if (!SearchedDevicesList.Contains(searchedDevice)) {
                                SearchedDevicesList.Add(searchedDevice);
                            }
                            NotifyPropertyChanged("CountSearchedDevices");
                        });
                    } else if (id == 0x24) {
                        // moduleElritorDIN
                        MMElritorDIN searchDetailStatusElritorDIN = new MMElritorDIN(modbusClient) { versionCardData = dataStatus[1] };

                        int serialNum;
                        string deviceName;
                        modbusResult = searchDetailStatusElritorDIN.GetSerialNum(out serialNum);
                        modbusResult = searchDetailStatusElritorDIN.GetDeviceName(out deviceName);

                        modbusResult = searchDetailStatusElritorDIN.GetConnectionTypeFromDevice(out var connectionType);
                        // For id 0x24 the connection type read must succeed before the same
                        // six-value check applies.
                        if (modbusResult == MB_ErrorCodes.NO_ERROR) {
                            type = (TypeConnection)connectionType;
                            switch (type) {
                                case TypeConnection.ModbusTCP:
                                case TypeConnection.RS232:
                                case TypeConnection.RS485_CPU_1:
                                case TypeConnection.RS485_CPU_2:
                                case TypeConnection.RS485_CPU_7:
                                case TypeConnection.USB: {
                                        Application.Current.Dispatcher.Invoke(delegate {
                                            SearchedDevices searchedDevice = new RS485Device(id, serialNum, addrMb, PortName, ConnectionParam.Baudrate, ConnectionParam.Parity, ConnectionParam.StopBits, deviceName);
                                            if (!SearchedDevicesList.Contains(searchedDevice)) {
                                                SearchedDevicesList.Add(searchedDevice);
                                            }
                                            NotifyPropertyChanged("CountSearchedDevices");
                                        });
                                    }
                                    break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Worker for one IP address: it connects to Modbus TCP port 502, reads the card version
        /// and device id as the serial scan does, and lists a known unit as an EthernetDevice. On
        /// every exit, including early returns, finally removes its status entry and disconnects.
        /// </summary>
        private void SerchEthDevices(string IpAddress) {
            Logger.Debug("Eth - " + IpAddress);
            ModbusClient modbusClient = null;
            try {
                // Workers that start after a stop return before opening a socket.
                if (IsShouldSearchDevice) {
                    return;
                }

                // создание нового клиента Modbus для каждого порта
                modbusClient = new ModbusClient(IpAddress, 502); // 502 - стандартный TCP-порт для Modbus


                Logger.Debug(IpAddress + " Поиск устройств");
                _searchStatuses[IpAddress] = $"Ethernet {IpAddress}";
                NotifyPropertyChanged(nameof(AggregatedSearchStatus));
                if (modbusClient.Connect()) {
                    // Checked again because Connect can take a while and a stop may have come in
                    // meanwhile.
                    if (IsShouldSearchDevice) {
                        return;
                    }
                    NotifyPropertyChanged(nameof(AggregatedSearchStatus));

                    MB_ErrorCodes modbusResult;
                    byte[] dataStatus;
                    modbusResult = modbusClient.ReadHoldingRegisters(0xFFFF, 1, out dataStatus);
                    if (modbusResult != MB_ErrorCodes.NO_ERROR || dataStatus == null || dataStatus.Length < 2) {
                        Logger.Debug(FormattableString.Invariant($"{IpAddress} Ошибка чтения версии карты, err={modbusResult}"));
                        return;
                    }
                    // Same register-map choice as in the serial probes.
                    ushort addrStatus = dataStatus[1] == 1 ? (ushort)0xFDE0 : (ushort)0x0100;
                    byte[] IdDeviceData;
                    modbusResult = modbusClient.ReadHoldingRegisters(addrStatus, 1, out IdDeviceData);
                    // A successful id read is decoded big-endian; ids other than 0x8200, 0x8201
                    // and 0x24 are ignored.
                    if (modbusResult == MB_ErrorCodes.NO_ERROR) {
                        Logger.Debug(IpAddress + " Что то нашли");
                        ushort id = ModbusConvert.ToUInt16(IdDeviceData, 0, SwapFormat.BigEndian);
                        if (id == 0x8200) {
                            // hibiscus
                            int serialNum;
                            string deviceName;
                            MMHibiscus searchDetailStatus = new MMHibiscus(modbusClient);
                            searchDetailStatus.versionCardData = dataStatus[1];
                            modbusResult = searchDetailStatus.GetTypeDeviсе(out var typeDevice);
                            if (App.UseTestTheme && typeDevice != TypeDevice.iLink && !searchDetailStatus.HasDiagnosticFaultForcingDefaultType()) {
                                return;
                            }

                            modbusResult = searchDetailStatus.GetSerialNum(out serialNum);
                            modbusResult = searchDetailStatus.GetDeviceName(out deviceName);

                            Application.Current.Dispatcher.Invoke(() => {
                                SearchedDevices searchedDevice = new EthernetDevice(id, serialNum, IpAddress, deviceName);
                                if (!SearchedDevicesList.Contains(searchedDevice)) {
                                    SearchedDevicesList.Add(searchedDevice);
                                }
                                NotifyPropertyChanged("CountSearchedDevices");
                            });
                        } else if (id == 0x8201) {
                            if (App.UseTestTheme) {
                                return;
                            }
                            // ExtensionModule
                            int serialNum;
                            string deviceName;
                            MMExtensionModule searchDetailStatus = new MMExtensionModule(modbusClient);
                            modbusResult = searchDetailStatus.GetSerialNum(out serialNum);
                            modbusResult = searchDetailStatus.GetDeviceName(out deviceName);

                            Application.Current.Dispatcher.Invoke(() => {
                                SearchedDevices searchedDevice = new EthernetDevice(id, serialNum, IpAddress, deviceName);
                                if (!SearchedDevicesList.Contains(searchedDevice)) {
                                    SearchedDevicesList.Add(searchedDevice);
                                }
                                NotifyPropertyChanged("CountSearchedDevices");
                            });
                        } else if (id == 0x24) {
                            // moduleElritorDIN
                            MMElritorDIN searchDetailStatus = new MMElritorDIN(modbusClient) { versionCardData = dataStatus[1] };

                            int serialNum;
                            string deviceName;
                            modbusResult = searchDetailStatus.GetSerialNum(out serialNum);
                            modbusResult = searchDetailStatus.GetDeviceName(out deviceName);

                            Application.Current.Dispatcher.Invoke(() => {
                                SearchedDevices searchedDevice = new EthernetDevice(id, serialNum, IpAddress, deviceName);
                                if (!SearchedDevicesList.Contains(searchedDevice)) {
                                    SearchedDevicesList.Add(searchedDevice);
                                }
                                NotifyPropertyChanged("CountSearchedDevices");
                            });
                        }
                    }

                    // сон в потоке
                    Thread.Sleep(20);

                    Logger.Debug(IpAddress + " Поиск устройств завершен");
                }
                else {
                    Logger.Warn(IpAddress + " Не удалось подключиться к порту");
                }
            }
            catch (Exception ex) {
                Logger.Error($"{IpAddress} {ex}");
            }
            finally {
                _searchStatuses.TryRemove(IpAddress, out _);
                NotifyPropertyChanged(nameof(AggregatedSearchStatus));
                modbusClient?.Disconnect();
            }
        }

        /// <summary>
        /// Bit flags so one worker can do both probes; combined with |= and tested with &amp;.
        /// </summary>
        private enum TypeSearch: int {
            none = 0,
            RS485 = 0x01,
            USB = 0x02
        }

        /// <summary>
        /// Key under HKEY_CURRENT_USER; CreateSubKey opens it, or creates it if it is absent.
        /// </summary>
        private const string RegistryPath = @"MT\ELRITOR";
        // ───── Загрузка ─────
        public void DownloadSettingsConn() {
            try {                
                using var key = Registry.CurrentUser.CreateSubKey(RegistryPath);

                IsAutoSearch = ReadBool(key, nameof(IsAutoSearch), true);
                IsUSBCheck = ReadBool(key, nameof(IsUSBCheck), true);
                IsRS485Check = ReadBool(key, nameof(IsRS485Check), false);
                IsEthernetCheck = ReadBool(key, nameof(IsEthernetCheck), false);
                // Order matters: the minimum is checked against the maximum held at that moment,
                // so with the field still at 10, a stored range of 20..30 leaves the minimum at 1
                // and sets the maximum to 30.
                MbMinAddr = ReadByte(key, nameof(MbMinAddr), 1);
                MbMaxAddr = ReadByte(key, nameof(MbMaxAddr), 10);

                string xamlConn = (string)key.GetValue(nameof(ConnectionParam));
                string xamlEth = (string)key.GetValue(nameof(EthParam));
                // Both strings must be present to parse either one; if one is missing, both
                // objects are defaulted and written back at once.
                if (!string.IsNullOrEmpty(xamlConn) && !string.IsNullOrEmpty(xamlEth)) {
                    ConnectionParam = (ConnectionParam)System.Xaml.XamlServices.Parse(xamlConn);
                    EthParam = (EthParam)System.Xaml.XamlServices.Parse(xamlEth);
                }
                else {
                    ConnectionParam = new ConnectionParam();
                    EthParam = new EthParam();
                    SaveConnSettings();
                }
            }
            catch (Exception) {
                ConnectionParam = new ConnectionParam();
                EthParam = new EthParam();
                SaveConnSettings();
            }
        }

        // ───── Сохранение ─────
        public void SaveConnSettings() {
            try {
                using var key = Registry.CurrentUser.CreateSubKey(RegistryPath);


                key.SetValue(nameof(IsAutoSearch), IsAutoSearch, RegistryValueKind.DWord);
                key.SetValue(nameof(IsUSBCheck), IsUSBCheck, RegistryValueKind.DWord);
                key.SetValue(nameof(IsRS485Check), IsRS485Check, RegistryValueKind.DWord);
                key.SetValue(nameof(IsEthernetCheck), IsEthernetCheck, RegistryValueKind.DWord);
                key.SetValue(nameof(MbMinAddr), MbMinAddr, RegistryValueKind.DWord);
                key.SetValue(nameof(MbMaxAddr), MbMaxAddr, RegistryValueKind.DWord);

                string xamlConn = System.Xaml.XamlServices.Save(ConnectionParam);
                string xamlEth = System.Xaml.XamlServices.Save(EthParam);
                key.SetValue(nameof(ConnectionParam), xamlConn, RegistryValueKind.String);
                key.SetValue(nameof(EthParam), xamlEth, RegistryValueKind.String);
            }
            catch (Exception ex) {
                Logger.Error("Не удалось сохранить настройки в реестр", ex);
            }
        }

        // ───── Вспомогательные методы ─────
        private bool ReadBool(RegistryKey key, string name, bool defaultValue)
        {
            // A DWord comes back as int, and a numeric string is accepted too; anything else
            // yields the default. E.g. 0 gives false and "1" gives true.
            object v = key.GetValue(name, defaultValue ? 1 : 0);
            if (v is int i) return i != 0;
            if (v is string s && int.TryParse(s, out var res)) return res != 0;
            return defaultValue;
        }

        private byte ReadByte(RegistryKey key, string name, byte defaultValue)
        {
            // Accepts an int in 0..255 or a string that parses as a byte; e.g. a stored 300
            // returns the default. The caller's setter then applies its own 1..247 range check.
            object v = key.GetValue(name, defaultValue);
            if (v is int i && i is >= 0 and <= 255) return (byte)i;
            if (v is string s && byte.TryParse(s, out var res)) return res;
            return defaultValue;
        }

    }
}
