/*
 * A WPF view model for the RS-485 settings page: it flattens the Modbus and IEC-101 client
 * collections held by DeviceModel into one device list, filters and sorts that list and the
 * port-scan results through collection views, and edits each device's signal card data. Signals
 * can be added, resized, multiplied, copied, pasted, imported from XML or XAML, and formats can be
 * applied in bulk. A port scan is started on the device and then polled on a background task, and
 * found devices can be added to the matching client. Add paths check the global device and signal
 * counters against Helpers.Constants before changing anything, and most mutations end with
 * RebuildModbusDeviceIDs or deviceModel.UpdateCountActualSignalsCount so ordinals and counters
 * follow the new state. Protocol changes on a line move or drop its attached devices, and before
 * export the IEC-101 client settings are copied from the serial-line configs and the device set is
 * checked for duplicate names, addresses and signal identifiers.
 */
using DeviceConfiguration.Sections;
using ELRITOR.Command;
using ELRITOR.Dialogs;
using ELRITOR.Helpers;
using ELRITOR.Infrastructure.MemoryMaps.Func0x41.UserTypes;
using ELRITOR.Model;
using ELRITOR.Model.BaseModels;
using ELRITOR.Model.HibiscusModels;
using Helpers;
using ModbusLib.Utility;
using NLog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Xml;
using System.Xml.Serialization;
using Configuration.Sections;
using ModbusLib;
using System.Windows.Data;
using System.ComponentModel;

namespace ELRITOR.ModelView
{
    /// <summary>
    /// View model behind the RS-485 page. It keeps no device data of its own beyond the wrappers in
    /// deviceClientsList; the real client and device objects live in the DeviceModel reached
    /// through the deviceModel property.
    /// </summary>
    public class SettingsRs485ModelView : Notifier
    {
        #region Creating data base
        /// <summary>
        /// Backing store for RS485Settings; filled only by InitOfflineSettings with fixed demo
        /// rows.
        /// </summary>
        private ObservableCollection<ListDataRS485> rs485Settings;
        private ObservableCollection<SettingsIEC101> settingsIEC101;
        private ObservableCollection<ResultsOfScan> scanConfiguration;
        /// <summary>
        /// Backing store for ConfigurationList; filled only by InitOfflineSettings with fixed demo
        /// rows.
        /// </summary>
        private ObservableCollection<ConfigurationRSDevice> configurationList;
        /// <summary>
        /// The wrapper the card-data editor works on. Many commands dereference it without a null
        /// check, and DeviceClientsList reassigns it on every read of its getter.
        /// </summary>
        private ConfigurationDeviceMain selectedConfig;
        /// <summary>
        /// Bound to the scan toggle. GetListFromSearchedPorts keeps polling only while it is true,
        /// and sets it back to false on the UI thread when polling ends.
        /// </summary>
        private bool isSearchOnPortsStart;
        /// <summary>
        /// Created in the constructor.
        /// </summary>
        public SettingsRs485Model settingsRs485Model;

        /// <summary>
        /// Raised with 0 when the device-count limit blocks an add, and with 1, 2 or 3 when the TS,
        /// TI or TU signal limit blocks an add or resize, so the view can flash the matching
        /// counter.
        /// </summary>
        public event Action<int> FlashProggress;
        /// <summary>
        /// Raised with the TextBox whose count entry OnChangeCountElementsCommandExecuted had to
        /// replace or clamp, so the view can flash that box.
        /// </summary>
        public event Action<TextBox> FlashTextBox;

        /// <summary>
        /// Returns whatever DeviceModel.GetInstans() yields on each access. The serial lines, both
        /// client collections, the signal counters and the logger used throughout this class are
        /// all read through it.
        /// </summary>
        public DeviceModel deviceModel
        {
            get
            {

                return DeviceModel.GetInstans();
            }
        }
        public SerialLines SerialLines => deviceModel.SerialLines;
        public ModbusCli ModbusCli => deviceModel.ModbusCli;
        public Iec101Cli Iec101Cli => deviceModel.Iec101Cli;
        /// <summary>
        /// The one collection instance that DeviceView wraps. The DeviceClientsList getter clears
        /// and refills this same object instead of replacing it, so the view keeps its source. The
        /// add, duplicate and apply-format paths append to or read this field directly, without
        /// rebuilding it.
        /// </summary>
        private ObservableCollection<ConfigurationDeviceMain> deviceClientsList = new ObservableCollection<ConfigurationDeviceMain>();
        public ObservableCollection<ConfigurationDeviceMain> DeviceClientsList
        {
            // Rebuilds the wrappers on every read, so any read of DeviceClientsList (including
            // from ObjectsDevice, CheckDeviceInConfiguration, ValidateDevice and the paste
            // commands) discards the old wrapper objects and may change SelectedConfig.
            get
            {
                // The selection is captured before Clear because the old wrapper is about to be
                // replaced; it is matched again below by its underlying device client.
                ConfigurationDeviceMain previousConfig = SelectedConfig;
                deviceClientsList.Clear();
                foreach (var clientModbus in ModbusCli.ClientModbusList)
                {
                    
                    // A Modbus client is paired with the serial line whose InstanceNumber equals
                    // its ClientIdentifier. Clients with no such line contribute no entries at
                    // all.
                    SerialLinesConfig serInstance = deviceModel.SerialLines.SerialLineConfigs.FirstOrDefault(r => r.InstanceNumber == clientModbus.CommonSettingsClient.ClientIdentifier);
                    if (serInstance != null)
                    {
                        // Codes 0 and 2 are "Нет" and "Modbus-RTU (slave)" in ListProtocols.
                        // Devices still attached to such a line are listed but with IsEnabled
                        // false, so OnGetDataCardDataCommandExecuted will not select them.
                        if (serInstance.ApplicationProtocolCode == 0 || serInstance.ApplicationProtocolCode == 2)
                        {
                            foreach (var deviceClients in clientModbus.DeviceClientList)
                            {
                                ConfigurationDeviceModbus configDevice = new ConfigurationDeviceModbus(deviceClients, clientModbus.CommonSettingsClient.ClientIdentifier);
                                configDevice.IsEnabled = false;
                                deviceClientsList.Add(configDevice);
                            }
                        }
                        else
                        {
                            foreach (var deviceClients in clientModbus.DeviceClientList)
                            {
                                deviceClientsList.Add(new ConfigurationDeviceModbus(deviceClients, clientModbus.CommonSettingsClient.ClientIdentifier));
                            }
                        }
                        
                    }                    
                }
                // Same pass for IEC-101 clients, paired with their serial line by ClientNumber.
                foreach (var client101 in Iec101Cli.ClientIec101s)
                {

                    SerialLinesConfig serInstance = deviceModel.SerialLines.SerialLineConfigs.FirstOrDefault(r => r.InstanceNumber == client101.CommonSettingsClient101.ClientNumber);
                    if (serInstance != null)
                    {
                        // Codes 0, 4 and 6 are "Нет", "IEC-101 (slave) №1" and "Канал в TCP" per
                        // ConvertProtocol; devices on such a line are listed disabled.
                        if (serInstance.ApplicationProtocolCode == 0 || serInstance.ApplicationProtocolCode == 4 || serInstance.ApplicationProtocolCode == 6)
                        {
                            foreach (var deviceClients in client101.DeviceClients)
                            {
                                ConfigurationDevice101 configDevice = new ConfigurationDevice101(deviceClients, client101.CommonSettingsClient101.ClientNumber);
                                configDevice.IsEnabled = false;
                                deviceClientsList.Add(configDevice);
                            }
                        }
                        else
                        {
                            foreach (var deviceClients in client101.DeviceClients)
                            {
                                deviceClientsList.Add(new ConfigurationDevice101(deviceClients, client101.CommonSettingsClient101.ClientNumber));
                            }
                        }

                    }
                }
                // Example: if the old selection wrapped device client X and X is still attached,
                // the new wrapper for X is selected; if X was removed, the first entry is
                // selected, or null when the list is empty.
                SelectedConfig = deviceClientsList.FirstOrDefault(d => IsSameDevice(d, previousConfig)) ?? deviceClientsList.FirstOrDefault();
                return deviceClientsList;
            }
        }

        /// <summary>
        /// Two wrappers count as the same device when both are the same protocol kind and their
        /// DeviceClient properties compare equal with ==. Mixed kinds or a null other always return
        /// false.
        /// </summary>
        private static bool IsSameDevice(ConfigurationDeviceMain device, ConfigurationDeviceMain other)
        {
            if (device is ConfigurationDeviceModbus modbus && other is ConfigurationDeviceModbus otherModbus)
                return modbus.DeviceClient == otherModbus.DeviceClient;
            if (device is ConfigurationDevice101 iec && other is ConfigurationDevice101 otherIec)
                return iec.DeviceClient == otherIec.DeviceClient;
            return false;
        }

        /// <summary>
        /// A new list is built on every read. The values are the ApplicationProtocolCode numbers
        /// that ConvertProtocol returns for the same display texts; code 5, which ConvertProtocol
        /// also knows, is not offered.
        /// </summary>
        public List<TypeAndValue> ListProtocols
        {
            get
            {
                List<TypeAndValue> list = new List<TypeAndValue>
                {
                    new TypeAndValue() { DisplayName = "Нет", Value = 0 },
                    new TypeAndValue() { DisplayName = "Modbus-RTU (master)", Value = 1 },
                    new TypeAndValue() { DisplayName = "Modbus-RTU (slave)", Value = 2 },
                    new TypeAndValue() { DisplayName = "IEC-101 (master)", Value = 3 },
                    new TypeAndValue() { DisplayName = "IEC-101 (slave) №1", Value = 4 },
                    new TypeAndValue() { DisplayName = "IEC-101 (slave) №2", Value = 7 }
                };
                // The "Канал в TCP" choice (code 6) is offered only while deviceModel.IsDebug is
                // true.
                if (deviceModel.IsDebug)
                {
                    list.Add(new TypeAndValue() { DisplayName = "Канал в TCP", Value = 6 });
                }
                return list;
            }
        }

        public List<PollingChannel> ListPollingChannels
        {
            get
            {
                // Only Ethernet polling channels whose ApplicationProtocolCode is 4 are listed; a
                // fresh list is built on each read.
                return deviceModel.Ethernet.PollChannel.Where(r => r.ApplicationProtocolCode == 4)
                    .ToList();
            }
        }

        /// <summary>
        /// Hides a base member with the same name; it only asks bindings to re-read
        /// ListPollingChannels.
        /// </summary>
        public new void UpdateListPollingChannels()
        {
            NotifyPropertyChanged("ListPollingChannels");
        }

        public ObservableCollection<ListDataRS485> RS485Settings
        {
            get { return rs485Settings; }
            set
            {
                rs485Settings = value;
                NotifyPropertyChanged("RS485Settings");
            }
        }

        public ObservableCollection<SettingsIEC101> SettingsIEC101
        {
            get { return settingsIEC101; }
            set { settingsIEC101 = value; NotifyPropertyChanged("SettingsIEC101"); }
        }

        public ObservableCollection<PortsAndRangeOfAdress> PortsAndRangeOfAdress
        {
            get { return portsAndRangeOfAdress; }
            set
            {
                portsAndRangeOfAdress = value;
                NotifyPropertyChanged("PortsAndRangeOfAdress");
            }
        }
        public ObservableCollection<ResultsOfScan> ResultsOfScans
        {
            get { return resultsOfScans; }
            set { resultsOfScans = value; NotifyPropertyChanged("ResultsOfScans"); }
        }
        /// <summary>
        /// Default view over ResultsOfScans, created in the constructor. Its filter reads
        /// ShowNewOnly, PortNum, and the minValue/maxValue and minValueASDU/maxValueASDU bounds.
        /// </summary>
        private ICollectionView resultsView;
        public ICollectionView ResultsView
        {
            get { return resultsView; }
            private set { resultsView = value; NotifyPropertyChanged("ResultsView"); }
        }

        /// <summary>
        /// When true, scan results already present in the configuration are hidden by the
        /// ResultsView filter.
        /// </summary>
        private bool showNewOnly;

        // Public property for ShowNewOnly
        public bool ShowNewOnly
        {
            get => showNewOnly;
            set
            {
                // Returning on an unchanged value avoids a needless Refresh of the scan-results
                // view.
                if (showNewOnly == value)
                    return;
                showNewOnly = value;
                NotifyPropertyChanged("ShowNewOnly");
                // Refresh re-runs the view filter with the new flag; ResultsView is set in the
                // constructor before ShowAllResultsSearchCommand and ShowNewResultsSearchCommand
                // can call this setter.
                ResultsView.Refresh();
            }
        }
        /// <summary>
        /// The first entry "Все" has Value 0, which the PortNum filter treats as "all ports". The
        /// rest are the serial lines configured as Modbus or IEC-101 master, keyed by
        /// InstanceNumber.
        /// </summary>
        public List<TypeAndValue> ListFilterProtocols
        {
            get
            {
                List<TypeAndValue> list = new List<TypeAndValue>();
                list.Add(new TypeAndValue() { DisplayName = "Все", Value = 0 });
                foreach (var item in SerialLines.SerialLineConfigs)
                {
                    // Matched by the display text in ProtocolString, not by
                    // ApplicationProtocolCode.
                    if (item.ProtocolString == "Modbus-RTU (master)" || item.ProtocolString == "IEC-101 (master)")
                    {
                        list.Add(new TypeAndValue() { DisplayName = item.Name, Value = item.InstanceNumber });
                    }
                }
                return list;
            }
        }
        /// <summary>
        /// Built from DeviceClientsList, so reading it rebuilds the device list as a side effect.
        /// "Все" comes first, then each distinct object name in device order; names already present
        /// are not added twice.
        /// </summary>
        public ObservableCollection<string> ObjectsDevice
        {
            get
            {
                ObservableCollection<string> list = new ObservableCollection<string>();
                list.Add("Все");
                foreach (var item in DeviceClientsList)
                {
                    if (item is ConfigurationDeviceModbus configMudbus)
                    {
                        if (!list.Contains(configMudbus.DeviceClient.SettingsDevice.ObjectName))
                        {
                            list.Add(configMudbus.DeviceClient.SettingsDevice.ObjectName);
                        }
                    }
                    else if(item is ConfigurationDevice101 config101 && 
                        !list.Contains(config101.DeviceClient.DeviceSettings101.ObjectName))
                    {
                        list.Add(config101.DeviceClient.DeviceSettings101.ObjectName);
                    }
                }
                return list;
            }
        }
        /// <summary>
        /// The default "Все" equals the first ObjectsDevice entry and disables the object test in
        /// FilterDevice.
        /// </summary>
        private string selectedObject = "Все";
        public string SelectedObject
        {
            get
            {

                return selectedObject;
            }
            set
            {
                selectedObject = value;
                NotifyPropertyChanged("SelectedObject");
                // Re-runs FilterDevice. DeviceView is assigned only at the end of the constructor,
                // so this setter relies on being called after construction.
                DeviceView.Refresh();
            }
        }

        /// <summary>
        /// An empty or whitespace value disables the device-name test in FilterDevice.
        /// </summary>
        private string typeNameDevice = "";
        public string TypeNameDevice
        {
            get
            {
                return typeNameDevice;
            }
            set
            {
                typeNameDevice = value;
                NotifyPropertyChanged("TypeNameDevice");
                DeviceView.Refresh();
            }
        }

        /// <summary>
        /// 0 means no port filter in FilterDevice; any other value must equal the device's PortNum.
        /// </summary>
        private byte portNumDevice;
        public byte PortNumDevice
        {
            get { return portNumDevice; }
            set
            {
                portNumDevice = value;
                NotifyPropertyChanged("PortNumDevice");
                DeviceView.Refresh();
            }
        }

        /// <summary>
        /// Holds a ProtocolFilterList value, not an ApplicationProtocolCode: 1 keeps only Modbus
        /// devices, 2 only IEC-101 devices, 0 keeps both.
        /// </summary>
        private byte nameSelectedProtocol;
        public byte SelectedProtocol
        {
            get { return nameSelectedProtocol; }
            set
            {
                nameSelectedProtocol = value;
                NotifyPropertyChanged("SelectedProtocol");
                DeviceView.Refresh();
            }
        }
        /// <summary>
        /// Choices for SelectedProtocol; the values 0, 1 and 2 are the codes FilterDevice tests.
        /// </summary>
        public List<TypeAndValue> ProtocolFilterList { get; set; } = new List<TypeAndValue>
        {
            new TypeAndValue { DisplayName = "Все", Value = 0 },
            new TypeAndValue { DisplayName = "Modbus-RTU", Value = 1 },
            new TypeAndValue { DisplayName = "IEC-101", Value = 2 },

        };
        /// <summary>
        /// Text form of the device-address filter. The setter stores it, notifies, parses it into
        /// MinValueDevice and MaxValueDevice through ParseRangeDevice and only then refreshes
        /// DeviceView, so the filter sees the new bounds.
        /// </summary>
        private string rangeDeviceAddress = "1-65535";
        public string RangeDeviceAddress
        {
            get { return rangeDeviceAddress; }
            set
            {
                rangeDeviceAddress = value;
                NotifyPropertyChanged("RangeDeviceAddress");
                ParseRangeDevice();
                DeviceView.Refresh();
            }
        }
        /// <summary>
        /// Text form of the ASDU-address filter for IEC-101 devices; parsed by the same
        /// ParseRangeDevice call into minValueDeviceASDU and maxValueDeviceASDU.
        /// </summary>
        private string rangeDeviceAddressASDU = "1-65535";
        public string RangeDeviceAddressASDU
        {
            get { return rangeDeviceAddressASDU; }
            set
            {
                rangeDeviceAddressASDU = value;
                NotifyPropertyChanged("RangeDeviceAddressASDU");
                ParseRangeDevice();
                DeviceView.Refresh();
            }
        }
        /// <summary>
        /// Bounds used by FilterDevice. They start at 1 and 65535, matching the default texts, and
        /// change only through ParseRangeDevice.
        /// </summary>
        private ushort minValueDeviceASDU = 1;
        private ushort maxValueDeviceASDU = 65535;
        private ushort minValueDevice = 1;
        private ushort maxValueDevice = 65535;
        public ushort MinValueDevice
        {
            get { return minValueDevice; }
            private set
            {
                minValueDevice = value;
                NotifyPropertyChanged("MinValueDevice");
            }
        }

        public ushort MaxValueDevice
        {
            get { return maxValueDevice; }
            private set
            {
                maxValueDevice = value;
                NotifyPropertyChanged("MaxValueDevice");
            }
        }
        /// <summary>
        /// Both range texts are parsed on every call, whichever one changed. A text is accepted
        /// only when it splits on '-' into exactly two parts that each parse as ushort after
        /// trimming and pass IsValidRange. Example: "10 - 20" gives bounds 10 and 20. A text
        /// without exactly one dash, such as "15", or an empty text leaves the previous bounds
        /// untouched.
        /// </summary>
        private void ParseRangeDevice()
        {
            if (!string.IsNullOrEmpty(RangeDeviceAddress))
            {
                string[] parts = RangeDeviceAddress.Split('-');
                if (parts.Length == 2)
                {
                    if (ushort.TryParse(parts[0].Trim(), out ushort min) &&
                        ushort.TryParse(parts[1].Trim(), out ushort max) &&
                        IsValidRange(min, max))
                    {
                        MinValueDevice = min;
                        MaxValueDevice = max;
                    }
                    else
                    {
                        // Example: "20-10" parses but fails IsValidRange (min > max), so the
                        // bounds drop to 0 here and the text is reset below.
                        MinValueDevice = 0;
                        MaxValueDevice = 0;
                        // Assigning through the property re-enters the setter, which parses the
                        // default text and leaves the bounds at 1 and 65535; the zeroes set just
                        // above last only until that nested call.
                        RangeDeviceAddress = "1-65535";
                    }
                }
            }
            if (!string.IsNullOrEmpty(RangeDeviceAddressASDU))
            {
                string[] parts = RangeDeviceAddressASDU.Split('-');
                if (parts.Length == 2)
                {
                    if (ushort.TryParse(parts[0].Trim(), out ushort min) &&
                        ushort.TryParse(parts[1].Trim(), out ushort max) &&
                        IsValidRange(min, max))
                    {
                        minValueDeviceASDU = min;
                        maxValueDeviceASDU = max;
                    }
                    else
                    {
                        minValueDeviceASDU = 0;
                        maxValueDeviceASDU = 0;
                        RangeDeviceAddressASDU = "1-65535";
                    }
                }
            }
        }

        /// <summary>
        /// Default view of deviceClientsList, filtered by FilterDevice; assigned once at the end of
        /// the constructor.
        /// </summary>
        public ICollectionView DeviceView { get; }

        /// <summary>
        /// Every test must pass for a device to stay visible. Example: with SelectedProtocol 1 and
        /// RangeDeviceAddress "1-247", an IEC-101 device is hidden by the first test and a Modbus
        /// device at address 248 by the address test.
        /// </summary>
        private bool FilterDevice(object o)
        {
            var item = (ConfigurationDeviceMain)o;
            if (SelectedProtocol == 1 && item is not ConfigurationDeviceModbus)
                return false;

            if (SelectedProtocol == 2 && item is not ConfigurationDevice101)
                return false;

            if (SelectedObject != "Все" && item.ObjectName != SelectedObject)
                return false;

            if (PortNumDevice != 0 && item.PortNum != PortNumDevice)
                return false;
            // Case-insensitive substring match on DeviceName, so "lut" matches "Lutik-1".
            if (!string.IsNullOrWhiteSpace(TypeNameDevice) &&
            item.DeviceName.IndexOf(TypeNameDevice, StringComparison.OrdinalIgnoreCase) < 0)
                return false;

            // The device-address bounds apply to both protocols; the ASDU bounds below apply only
            // to IEC-101 devices.
            if (item.DeviceAddress < MinValueDevice || item.DeviceAddress > MaxValueDevice)
                return false;
            if(item is ConfigurationDevice101 config101)
            {
                if (config101.DeviceClient.DeviceSettings101.ASDUAddress < minValueDeviceASDU ||
                    config101.DeviceClient.DeviceSettings101.ASDUAddress > maxValueDeviceASDU)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Port filter for scan results; 0 shows every port. OnScanPortsCommandExecuted resets it
        /// to 0 at each scan start.
        /// </summary>
        private byte portNum;
        public byte PortNum
        {
            get { return portNum; }
            set
            {
                portNum = value;
                NotifyPropertyChanged("PortNum");
                ResultsView.Refresh();
            }
        }
        /// <summary>
        /// Address-filter text for scan results. Until the setter first runs, minValue and maxValue
        /// keep their initial 1 and 65535 rather than the bounds of this default text.
        /// </summary>
        private string range = "1-247";
        public string Range
        {
            get { return range; }
            set
            {
                range = value;
                NotifyPropertyChanged("Range");
                // Parse before Refresh so the ResultsView filter reads the new minValue and
                // maxValue.
                ParseRange();
                ResultsView.Refresh();
            }
        }

        /// <summary>
        /// Address bounds read by the ResultsView filter, OnApplyProtocolAndRangeFilterExecuted and
        /// FilterPredicate.
        /// </summary>
        private ushort minValue = 1;
        private ushort maxValue = 65535;
        private string rangeASDU = "1-65535";
        public string RangeASDU
        {
            get { return rangeASDU; }
            set
            {
                rangeASDU = value;
                NotifyPropertyChanged("RangeASDU");
                ParseRange();
                ResultsView.Refresh();
            }
        }

        /// <summary>
        /// ASDU bounds read by the ResultsView filter, only for results on lines with
        /// ApplicationProtocolCode above 2.
        /// </summary>
        private ushort minValueASDU = 1;
        private ushort maxValueASDU = 65535;
        /// <summary>
        /// Same parsing rules as ParseRangeDevice, applied to Range and RangeASDU: exactly two
        /// dash-separated ushort parts passing IsValidRange are accepted, other two-part texts
        /// reset to "1-65535" through the setter, and texts without one dash leave the bounds
        /// unchanged.
        /// </summary>
        private void ParseRange()
        {
            if (!string.IsNullOrEmpty(Range))
            {
                string[] parts = Range.Split('-');
                if (parts.Length == 2)
                {
                    if (ushort.TryParse(parts[0].Trim(), out ushort min) &&
                        ushort.TryParse(parts[1].Trim(), out ushort max) &&
                        IsValidRange(min, max))
                    {
                        minValue = min;
                        maxValue = max;
                    }
                    else
                    {
                        minValue = 0;
                        maxValue = 0;
                        // Re-enters the Range setter, whose nested ParseRange then sets minValue
                        // and maxValue to 1 and 65535.
                        Range = "1-65535";
                    }

                }
            }
            if (!string.IsNullOrEmpty(RangeASDU))
            {
                string[] parts = RangeASDU.Split('-');
                if (parts.Length == 2)
                {
                    if (ushort.TryParse(parts[0].Trim(), out ushort min) &&
                        ushort.TryParse(parts[1].Trim(), out ushort max) &&
                        IsValidRange(min, max))
                    {
                        minValueASDU = min;
                        maxValueASDU = max;
                    }
                    else
                    {
                        minValueASDU = 0;
                        maxValueASDU = 0;
                        RangeASDU = "1-65535";
                    }

                }
            }
        }

        /// <summary>
        /// The parameters are int, so the ushort values are widened; with ushort inputs only the
        /// lower bound of 1 and the min &lt;= max order can fail. Example: "0-5" fails on min,
        /// "9-3" fails on order, "3-3" passes.
        /// </summary>
        private bool IsValidRange(int min, int max)
        {
            return min >= 1 && min <= 65535 &&
                   max >= 1 && max <= 65535 && min <= max;
        }

        public ICommand FilterByIncrementCommand { get; }
        public ICommand FilterByDecrementCommand { get; }

        /// <summary>
        /// Clearing first matters because the constructor already added a PortNum sort; without it
        /// descriptions would accumulate. Sorts by PortNum, then by Adress, ascending.
        /// </summary>
        private void OnFilterByIncrementExecuted(object a)
        {
            ResultsView.SortDescriptions.Clear();
            ResultsView.SortDescriptions.Add(new SortDescription("PortNum", ListSortDirection.Ascending));
            ResultsView.SortDescriptions.Add(new SortDescription("Adress", ListSortDirection.Ascending));
            ResultsView.Refresh();
        }

        /// <summary>
        /// Same as the ascending sort but with both keys descending.
        /// </summary>
        private void OnFilterByDecrementExecuted(object a)
        {
            ResultsView.SortDescriptions.Clear();
            ResultsView.SortDescriptions.Add(new SortDescription("PortNum", ListSortDirection.Descending));
            ResultsView.SortDescriptions.Add(new SortDescription("Adress", ListSortDirection.Descending));
            ResultsView.Refresh();
        }

        public ICommand ApplyProtocolAndRangeFilterCommand { get; }

        /// <summary>
        /// Sets each result's IsVisible directly instead of using the ResultsView filter. Only the
        /// port and the address bounds are tested; the ASDU bounds and ShowNewOnly are not
        /// considered here.
        /// </summary>
        private void OnApplyProtocolAndRangeFilterExecuted(object a)
        {
            foreach (var item in ResultsOfScans)
            {
                bool portMatch = (PortNum == 0) || (item.PortNum == PortNum);
                bool addressInRange = item.Adress >= minValue && item.Adress <= maxValue;

                item.IsVisible = portMatch && addressInRange ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        public ICommand ShowAllResultsSearchCommand { get; }
        public ICommand ShowNewResultsSearchCommand { get; }
        public ObservableCollection<ResultsOfScan> ScanConfiguration
        {
            get
            {
                return scanConfiguration;
            }
            set
            {
                scanConfiguration = value;
                NotifyPropertyChanged("ScanConfiguration");
            }
        }
        public ObservableCollection<ConfigurationRSDevice> ConfigurationList
        {
            get { return configurationList; }
            set { configurationList = value; NotifyPropertyChanged("ConfigurationList"); }
        }
        /// <summary>
        /// The setter notifies on every assignment, even when the value is unchanged.
        /// </summary>
        public ConfigurationDeviceMain SelectedConfig
        {
            get { return selectedConfig; }
            set { selectedConfig = value; NotifyPropertyChanged("SelectedConfig"); }
        }

        /// <summary>
        /// Protocol 1 asks DeviceModel for a free identifier in the Modbus space and 2 in the
        /// IEC-101 space; the same second argument is used by every Modbus and IEC-101 element
        /// created in this class. Any other protocol shows an error dialog and returns 0.
        /// </summary>
        public uint GetUniIndentifier(int type, int protocol)
        {
            uint newIndetifier = 0;
            if (protocol == 1)
            {
                return deviceModel.GetFreeUniqueIdentifier(type, 1);
            }
            else if (protocol == 2)
            {
                return deviceModel.GetFreeUniqueIdentifier(type, 2);
            }
            else
            {
                ErrorModalDialog.ShowErrorMessage("Неизвестный протокол");
            }

            return newIndetifier;
        }

        public ICommand AddTeleInConfigCommand { get; }

        /// <summary>
        /// p is a string code from the view: 1 adds a TS element, 2 a TI element, 3 and 5 two kinds
        /// of TU element, 4 a TS2 element. Each case first checks that one more signal stays within
        /// its global limit; on failure it flashes the counter, reports in the bottom line and
        /// returns without adding or refreshing.
        /// </summary>
        void OnAddTeleInConfigCommandExecuted(object p)
        {
            if (SelectedConfig is ConfigurationDeviceModbus)
            {
                if (p is string s)
                {
                    // A string that does not parse leaves number at 0, which matches no case, so
                    // nothing is added but the counters below are still refreshed.
                    int.TryParse(s, out int number);
                    switch (number)
                    {
                        case 1:
                            if (deviceModel.ActualCountSignalsTS + 1 > Helpers.Constants.MaxTS_SignalsCount)
                            {
                                FlashProggress?.Invoke(1);
                                deviceModel.SendMessageToBottomLine(string.Format("Достигнуто максимальное кол-во телесигнализаций - {0}", Helpers.Constants.MaxTS_SignalsCount), false, ColorBottomLine.Error);
                                return;
                            }
                            (SelectedConfig as ConfigurationDeviceModbus).DeviceClient.CardData.ElementCardDataList.Add(new TSElement(deviceModel.GetFreeUniqueIdentifier(1, 1), ""));
                            break;
                        case 2:
                            if (deviceModel.ActualCountSignalsTI + 1 > Helpers.Constants.MaxTI_SignalsCount)
                            {
                                FlashProggress?.Invoke(2);
                                deviceModel.SendMessageToBottomLine(string.Format("Достигнуто максимальное кол-во телеизмерений - {0}", Helpers.Constants.MaxTI_SignalsCount), false, ColorBottomLine.Error);
                                return;
                            }
                            (SelectedConfig as ConfigurationDeviceModbus).DeviceClient.CardData.ElementCardDataList.Add(new TIElement(deviceModel.GetFreeUniqueIdentifier(2, 1), ""));
                            break;
                        case 3:
                            if (deviceModel.ActualCountSignalsTU + 1 > Helpers.Constants.MaxTU_SignalsCount)
                            {
                                FlashProggress?.Invoke(3);
                                deviceModel.SendMessageToBottomLine(string.Format("Достигнуто максимальное кол-во телеуправлений - {0}", Helpers.Constants.MaxTU_SignalsCount), false, ColorBottomLine.Error);
                                return;
                            }
                            (SelectedConfig as ConfigurationDeviceModbus).DeviceClient.CardData.ElementCardDataList.Add(new TUElement(deviceModel.GetFreeUniqueIdentifier(3, 1)) { IdentifierTypeElement = 3, ModbusCommand = 5, IdentifiersNames = $"TUElement{(SelectedConfig as ConfigurationDeviceModbus).DeviceClient.CardData.ElementCardDataList.Count(item => item is TUElement tu && tu.IdentifierTypeElement == 3) + 1}" });
                            break;
                        case 5:
                            if (deviceModel.ActualCountSignalsTU + 1 > Helpers.Constants.MaxTU_SignalsCount)
                            {
                                FlashProggress?.Invoke(3);
                                deviceModel.SendMessageToBottomLine(string.Format("Достигнуто максимальное кол-во телеуправлений - {0}", Helpers.Constants.MaxTU_SignalsCount), false, ColorBottomLine.Error);
                                return;
                            }
                            (SelectedConfig as ConfigurationDeviceModbus).DeviceClient.CardData.ElementCardDataList.Add(new TUElement(deviceModel.GetFreeUniqueIdentifier(5, 1)) { IdentifierTypeElement = 5, ModbusCommand = 6, IdentifiersNames = $"TU2Element{(SelectedConfig as ConfigurationDeviceModbus).DeviceClient.CardData.ElementCardDataList.Count(item => item is TUElement tu && tu.IdentifierTypeElement == 5) + 1}" });
                            break;
                        case 4:
                            if (deviceModel.ActualCountSignalsTS + 1 > Helpers.Constants.MaxTS_SignalsCount)
                            {
                                FlashProggress?.Invoke(1);
                                deviceModel.SendMessageToBottomLine(string.Format("Достигнуто максимальное кол-во телесигнализаций - {0}", Helpers.Constants.MaxTS_SignalsCount), false, ColorBottomLine.Error);
                                return;
                            }
                            (SelectedConfig as ConfigurationDeviceModbus).DeviceClient.CardData.ElementCardDataList.Add(new TS2Element(deviceModel.GetFreeUniqueIdentifier(4, 1)) { IdentifiersNames = $"TS2Element{(SelectedConfig as ConfigurationDeviceModbus).DeviceClient.CardData.ElementCardDataList.Count(item => item is TS2Element) + 1}" });
                            break;
                    }
                    (SelectedConfig as ConfigurationDeviceModbus).UpdateListAndCounters();
                    deviceModel.UpdateCountActualSignalsCount();
                }
            }
            else if (SelectedConfig is ConfigurationDevice101)
            {
                if (p is string s)
                {
                    int.TryParse(s, out int number);
                    switch (number)
                    {
                        case 1:
                            if (deviceModel.ActualCountSignalsTS + 1 > Helpers.Constants.MaxTS_SignalsCount)
                            {
                                FlashProggress?.Invoke(1);
                                deviceModel.SendMessageToBottomLine(string.Format("Достигнуто максимальное кол-во телесигнализаций - {0}", Helpers.Constants.MaxTS_SignalsCount), false, ColorBottomLine.Error);
                                return;
                            }
                            (SelectedConfig as ConfigurationDevice101).DeviceClient.CardDataElements.Add(new ElementTSData(deviceModel.GetFreeUniqueIdentifier(1, 2)) { TypeASDU = 1 });
                            break;
                        case 2:
                            if (deviceModel.ActualCountSignalsTI + 1 > Helpers.Constants.MaxTI_SignalsCount)
                            {
                                FlashProggress?.Invoke(2);
                                deviceModel.SendMessageToBottomLine(string.Format("Достигнуто максимальное кол-во телеизмерений - {0}", Helpers.Constants.MaxTI_SignalsCount), false, ColorBottomLine.Error);
                                return;
                            }
                            (SelectedConfig as ConfigurationDevice101).DeviceClient.CardDataElements.Add(new ElementTIData(deviceModel.GetFreeUniqueIdentifier(2, 2)));
                            break;
                        case 3:
                            if (deviceModel.ActualCountSignalsTU + 1 > Helpers.Constants.MaxTU_SignalsCount)
                            {
                                FlashProggress?.Invoke(3);
                                deviceModel.SendMessageToBottomLine(string.Format("Достигнуто максимальное кол-во телеуправлений - {0}", Helpers.Constants.MaxTU_SignalsCount), false, ColorBottomLine.Error);
                                return;
                            }
                            (SelectedConfig as ConfigurationDevice101).DeviceClient.CardDataElements.Add(new ElementTUData(deviceModel.GetFreeUniqueIdentifier(3, 2)) { AsduCommandType = 0, Name = $"TUElement{((SelectedConfig as ConfigurationDevice101).DeviceClient.CardDataElements).Count(item => item is ElementTUData i && i.AsduCommandType == 0) + 1}" });
                            break;
                        case 4:
                            if (deviceModel.ActualCountSignalsTS + 1 > Helpers.Constants.MaxTS_SignalsCount)
                            {
                                FlashProggress?.Invoke(1);
                                deviceModel.SendMessageToBottomLine(string.Format("Достигнуто максимальное кол-во телесигнализаций - {0}", Helpers.Constants.MaxTS_SignalsCount), false, ColorBottomLine.Error);
                                return;
                            }
                            (SelectedConfig as ConfigurationDevice101).DeviceClient.CardDataElements.Add(new ElementTSData(deviceModel.GetFreeUniqueIdentifier(4, 2)) { TypeASDU = 2 });
                            break;
                        case 5:
                            if (deviceModel.ActualCountSignalsTU + 1 > Helpers.Constants.MaxTU_SignalsCount)
                            {
                                FlashProggress?.Invoke(3);
                                deviceModel.SendMessageToBottomLine(string.Format("Достигнуто максимальное кол-во телеуправлений - {0}", Helpers.Constants.MaxTU_SignalsCount), false, ColorBottomLine.Error);
                                return;
                            }
                            (SelectedConfig as ConfigurationDevice101).DeviceClient.CardDataElements.Add(new ElementTUData(deviceModel.GetFreeUniqueIdentifier(5, 2)) { AsduCommandType = 1, Name = $"TU2Element{((SelectedConfig as ConfigurationDevice101).DeviceClient.CardDataElements).Count(item => item is ElementTUData i && i.IsDoubleBitTU) + 1}" });
                            break;
                    }

                    (SelectedConfig as ConfigurationDevice101).UpdateListAndCounters();
                    deviceModel.UpdateCountActualSignalsCount();
                }
            }
        }
        public ICommand ChangeCountElementsCommand { get; }

        public bool CanChangeCountElementsExecute(object p)
        {
            return true;
        }
        /// <summary>
        /// The bound TextBox's Name selects the rule. "CountTS" takes 1 to 2000, "CountTS101" and
        /// "CountTI101" take 1 to 10000, and any other name is parsed as a byte, with "CountTI"
        /// further capped by the element's CodeDataType. Each branch then checks the global limit
        /// with the element's current count subtracted, resizes through AdjustSignalCount and
        /// renumbers addresses.
        /// </summary>
        public void OnChangeCountElementsCommandExecuted(object p)
        {
            if (p is TextBox textBox)
            {
                // An empty box is filled with "1" and then parsed like any other entry below, so
                // clearing a count yields one signal.
                if (string.IsNullOrEmpty(textBox.Text))
                {
                    FlashTextBox?.Invoke(textBox);
                    textBox.Text = "1";
                }

                if(textBox.Name == "CountTS")
                {
                    // Anything that is not a ushort, e.g. "abc" or "70000", is replaced by the
                    // maximum 2000.
                    if (!ushort.TryParse(textBox.Text, out ushort value))
                    {
                        FlashTextBox?.Invoke(textBox);
                        textBox.Text = "2000";
                        value = 2000;
                    }
                    if (value == 0)
                    {
                        value = 1;
                        FlashTextBox?.Invoke(textBox);
                    }
                    if (value > 2000)
                    {
                        value = 2000;
                        FlashTextBox?.Invoke(textBox);
                    }
                    // DataContext is the element the row is bound to; when it is not a TSElement
                    // only the counters are refreshed.
                    if (textBox.DataContext is TSElement ts)
                    {
                        // The element's current count is subtracted because it is being replaced.
                        // Example: ActualCountSignalsTS 1990, CountTS 10 and a new value 30 test
                        // 2010 against MaxTS_SignalsCount.
                        if (deviceModel.ActualCountSignalsTS - ts.CountTS + value > Helpers.Constants.MaxTS_SignalsCount)
                        {
                            FlashProggress?.Invoke(1);
                            deviceModel.SendMessageToBottomLine(string.Format("Достигнуто максимальное кол-во телесигнализаций - {0}", Helpers.Constants.MaxTS_SignalsCount), false, ColorBottomLine.Error);
                            return;
                        }
                        // Resize before UpdateAddresses so the addresses are recomputed over the
                        // new element list.
                        AdjustSignalCount(value, ts);
                        ts.UpdateAddresses();
                    }

                    SelectedConfig.UpdateActualSignalCount();
                    deviceModel.UpdateCountActualSignalsCount();
                    return;
                }
                // IEC-101 TS element: same steps with the limit 10000, using AddressCount as the
                // current count.
                if (textBox.Name == "CountTS101")
                {
                    if (!ushort.TryParse(textBox.Text, out ushort value))
                    {
                        FlashTextBox?.Invoke(textBox);
                        textBox.Text = "10000";
                        value = 10000;
                    }
                    if (value == 0)
                    {
                        value = 1;
                        FlashTextBox?.Invoke(textBox);
                    }
                    if (value > 10000)
                    {
                        value = 10000;
                        FlashTextBox?.Invoke(textBox);
                    }
                    if (textBox.DataContext is ElementTSData ts)
                    {
                        // Subtracts the element's AddressCount the same way as the Modbus TS
                        // branch.
                        if (deviceModel.ActualCountSignalsTS - ts.AddressCount + value > Helpers.Constants.MaxTS_SignalsCount)
                        {
                            FlashProggress?.Invoke(1);
                            deviceModel.SendMessageToBottomLine(string.Format("Достигнуто максимальное кол-во телесигнализаций - {0}", Helpers.Constants.MaxTS_SignalsCount), false, ColorBottomLine.Error);
                            return;
                        }
                        AdjustSignalCount(value, ts);
                        ts.UpdateAddresses();
                    }

                    SelectedConfig.UpdateActualSignalCount();
                    deviceModel.UpdateCountActualSignalsCount();
                    return;
                }
                // IEC-101 TI element: same steps, checked against the TI limit.
                if (textBox.Name == "CountTI101")
                {
                    if (!ushort.TryParse(textBox.Text, out ushort value))
                    {
                        FlashTextBox?.Invoke(textBox);
                        textBox.Text = "10000";
                        value = 10000;
                    }
                    if (value == 0)
                    {
                        value = 1;
                        FlashTextBox?.Invoke(textBox);
                    }
                    if (value > 10000)
                    {
                        value = 10000;
                        FlashTextBox?.Invoke(textBox);
                    }
                    if (textBox.DataContext is ElementTIData ts)
                    {
                        if (deviceModel.ActualCountSignalsTI - ts.AddressCount + value > Helpers.Constants.MaxTI_SignalsCount)
                        {
                            FlashProggress?.Invoke(2);
                            deviceModel.SendMessageToBottomLine(string.Format("Достигнуто максимальное кол-во телеизмерений - {0}", Helpers.Constants.MaxTI_SignalsCount), false, ColorBottomLine.Error);
                            return;
                        }
                        AdjustSignalCount(value, ts);
                        ts.UpdateAddresses();
                    }

                    SelectedConfig.UpdateActualSignalCount();
                    deviceModel.UpdateCountActualSignalsCount();
                    return;
                }
                // Remaining names are parsed as byte, so "300" or "abc" becomes 255 and is then
                // clamped below.
                if (!byte.TryParse(textBox.Text, out byte res))
                {
                    FlashTextBox?.Invoke(textBox);
                    textBox.Text = "255";
                    res = 255;
                }
                // Zero is raised to 1 so an element never ends up with no signals.
                if (res == 0)
                {
                    res = 1;
                    FlashTextBox?.Invoke(textBox);
                }
                if (textBox.Name == "CountTI")
                {
                    if (textBox.DataContext is TIElement ti)
                    {
                        // Caps by CodeDataType: 0 and 1 allow up to 125, 2, 3 and 6 up to 62, 4, 5
                        // and 7 up to 31. Other type codes keep the byte value unchanged. Example:
                        // CodeDataType 4 with entry 40 becomes 31 and the box flashes.
                        switch (ti.CodeDataType)
                        {
                            case 0:
                            case 1:
                                if (res > 125)
                                {
                                    FlashTextBox?.Invoke(textBox);
                                    res = 125;
                                }
                                break;
                            case 2:
                            case 3:
                            case 6:
                                if (res > 62)
                                {
                                    FlashTextBox?.Invoke(textBox);
                                    res = 62;
                                }
                                break;
                            case 4:
                            case 5:
                            case 7:
                                if (res > 31)
                                {
                                    FlashTextBox?.Invoke(textBox);
                                    res = 31;
                                }
                                break;
                        }
                        // Same subtract-then-add test as above, against the TI limit.
                        if (deviceModel.ActualCountSignalsTI - ti.CountTI + res > Helpers.Constants.MaxTI_SignalsCount)
                        {
                            FlashProggress?.Invoke(2);
                            deviceModel.SendMessageToBottomLine(string.Format("Достигнуто максимальное кол-во телеизмерений - {0}", Helpers.Constants.MaxTI_SignalsCount), false, ColorBottomLine.Error);
                            return;
                        }
                        AdjustSignalCount(res, ti);
                        ti.UpdateAddresses();
                    }
                }
            }
            // Reached for names handled by the byte branch, including a "CountTI" box whose
            // DataContext is not a TIElement.
            SelectedConfig.UpdateActualSignalCount();
            deviceModel.UpdateCountActualSignalsCount();
        }
        /// <summary>
        /// Grows by appending elements with fresh identifiers and shrinks by removing from the end,
        /// so the leading signals keep their identifiers. Example: 3 elements and count 5 append
        /// two; count 1 removes the last two.
        /// </summary>
        private void AdjustSignalCount(int count, ICardDataElement Element)
        {
            if (Element is TSElement ts)
            {
                while (ts.TeleElements.Count < count)
                {
                    ts.TeleElements.Add(new TeleElementSignal(deviceModel.GetFreeUniqueIdentifier(1, 1), ""));
                }
                while (ts.TeleElements.Count > count)
                {
                    ts.TeleElements.RemoveAt(ts.TeleElements.Count - 1);
                }
            }
            if (Element is TIElement ti)
            {
                while (ti.TeleElements.Count < count)
                {
                    ti.TeleElements.Add(new TeleElementI(deviceModel.GetFreeUniqueIdentifier(2, 1), ""));
                }
                while (ti.TeleElements.Count > count)
                {
                    ti.TeleElements.RemoveAt(ti.TeleElements.Count - 1);
                }
            }
            if (Element is ElementTSData tsd)
            {
                while (tsd.TeleElements.Count < count)
                {
                    // The TS identifier type follows TypeASDU: 1 draws type 1, 2 draws type 4,
                    // both in the IEC-101 space.
                    if(tsd.TypeASDU == 1)
                        tsd.TeleElements.Add(new TeleElement101(deviceModel.GetFreeUniqueIdentifier(1, 2), ""));
                    else if(tsd.TypeASDU == 2)
                        tsd.TeleElements.Add(new TeleElement101(deviceModel.GetFreeUniqueIdentifier(4, 2), ""));
                }
                while (tsd.TeleElements.Count > count)
                {
                    tsd.TeleElements.RemoveAt(tsd.TeleElements.Count - 1);
                }
            }
            if (Element is ElementTIData tid)
            {
                while (tid.TeleElements.Count < count)
                {
                    tid.TeleElements.Add(new TeleElement101(deviceModel.GetFreeUniqueIdentifier(2, 2), ""));
                }
                while (tid.TeleElements.Count > count)
                {
                    tid.TeleElements.RemoveAt(tid.TeleElements.Count - 1);
                }
            }
        }
        /// <summary>
        /// Flashes the counter for type 1 (TS), 2 (TI) or 3 (TU) and writes the matching limit
        /// message; any other value does nothing.
        /// </summary>
        public void FlashProggresSignals(int type)
        {
            switch (type)
            {
                case 1:
                    FlashProggress?.Invoke(1);
                    deviceModel.SendMessageToBottomLine(string.Format("Достигнуто максимальное кол-во телесигнализаций - {0}", Helpers.Constants.MaxTS_SignalsCount), false, ColorBottomLine.Error);
                    break;
                case 2:
                    FlashProggress?.Invoke(2);
                    deviceModel.SendMessageToBottomLine(string.Format("Достигнуто максимальное кол-во телеизмерений - {0}", Helpers.Constants.MaxTI_SignalsCount), false, ColorBottomLine.Error);
                    break;
                case 3:
                    FlashProggress?.Invoke(3);
                    deviceModel.SendMessageToBottomLine(string.Format("Достигнуто максимальное кол-во телеуправлений - {0}", Helpers.Constants.MaxTU_SignalsCount), false, ColorBottomLine.Error);
                    break;
            }
        }
        public ICardDataElement CopiedSignal { get; set; }

        public ICommand MultiplySignalsCommand { get; set; }
        public ICommand CopySignalsCommand { get; set; }
        public ICommand PasteSignalsCommand { get; set; }

        public ICommand ApplyFormatForAllSignalsSelectedDeviceCommand { get; set; }
        public ICommand ApplyFormatForAllSignalsDeviceOnPortCommand { get; set; }
        public ICommand ApplyFormatForAllSignalsDeviceAllCommand { get; set; }

        /// <summary>
        /// For each element kind it asks MultiplySignalsModalDialog for a step and a copy count,
        /// then appends copies whose start address is the original's plus step times the copy
        /// number. The step is prefilled with the element's signal count (with the start address
        /// for TU elements), so by default copies sit back to back.
        /// </summary>
        public void OnMultiplySignalsCommandExecuted(object signal)
        {
            if (signal == null) return;

            if (signal is TSElement ts)
            {
                uint startAddress = ts.CountTS;
                uint countList = 1;
                // Both values come back through ref; copies are made only when the dialog returns
                // true.
                bool err = MultiplySignalsModalDialog.ShowMultiplySignalsDialog(ref startAddress, ref countList);
                if (err)
                {
                    // Example: start 100, CountTS 8, step 8 and 3 copies give copies starting at
                    // 108, 116 and 124.
                    for (uint i = 1; i <= countList; i++)
                    {
                        TSElement newSig = (TSElement)ts.CopyElement();
                        // The ushort cast keeps the low 16 bits: 65530 + 8 becomes 2.
                        newSig.StartAddress = (ushort)(ts.StartAddress + startAddress * i);
                        // Stops at the first copy that would pass the TS limit; copies already
                        // added stay, and the device is refreshed before returning.
                        if (newSig.CountTS + deviceModel.ActualCountSignalsTS > Helpers.Constants.MaxTS_SignalsCount)
                        {
                            SelectedConfig.UpdateData();
                            SelectedConfig.UpdateSignalIdentifiers();
                            FlashProggresSignals(ts.IdentifierTypeElement);
                            return;
                        }
                        (SelectedConfig as ConfigurationDeviceModbus).DeviceClient.CardData.ElementCardDataList.Add(newSig);
                    }
                }
            }

            if (signal is TIElement ti)
            {
                uint startAddress = ti.CountTI;
                uint countList = 1;
                
                bool err = MultiplySignalsModalDialog.ShowMultiplySignalsDialog(ref startAddress, ref countList);
                if (err)
                {
                    for (uint i = 1; i <= countList; i++)
                    {
                        TIElement newSig = (TIElement)ti.CopyElement();
                        newSig.StartAddress = (ushort)(ti.StartAddress + startAddress * i);
                        if (newSig.CountTI + deviceModel.ActualCountSignalsTI > Helpers.Constants.MaxTI_SignalsCount)
                        {
                            SelectedConfig.UpdateData();
                            SelectedConfig.UpdateSignalIdentifiers();
                            FlashProggresSignals(ti.IdentifierTypeElement);
                            return;
                        }
                        (SelectedConfig as ConfigurationDeviceModbus).DeviceClient.CardData.ElementCardDataList.Add(newSig);
                    }
                }
            }
            if (signal is TUElement tu)
            {
                uint startAddress = tu.StartAddress;
                uint countList = 1;
                
                bool err = MultiplySignalsModalDialog.ShowMultiplySignalsDialog(ref startAddress, ref countList);
                if (err)
                {
                    for (uint i = 1; i <= countList; i++)
                    {
                        TUElement newSig = (TUElement)tu.CopyElement();
                        newSig.StartAddress = (ushort)(tu.StartAddress + startAddress * i);
                        // A TU copy is a single signal, so it gets a newly allocated identifier of
                        // its own type before being added.
                        newSig.SignalIdentifiers = deviceModel.GetFreeUniqueIdentifier(newSig.GetSignalIdentifierType(), 1);
                        if (deviceModel.ActualCountSignalsTU + 1 > Helpers.Constants.MaxTU_SignalsCount)
                        {
                            SelectedConfig.UpdateData();
                            SelectedConfig.UpdateSignalIdentifiers();
                            FlashProggresSignals(3);
                            return;
                        }

                        (SelectedConfig as ConfigurationDeviceModbus).DeviceClient.CardData.ElementCardDataList.Add(newSig);
                    }
                }
            }
            if (signal is ElementTSData tsd)
            {
                uint startAddress = tsd.AddressCount;
                uint countList = 1;

                bool err = MultiplySignalsModalDialog.ShowMultiplySignalsDialog(ref startAddress, ref countList);
                if (err)
                {
                    for (uint i = 1; i <= countList; i++)
                    {
                        ElementTSData newSig = (ElementTSData)tsd.CopyElement();
                        // Cast to ushort first so the address wraps at 65536 like the Modbus
                        // copies, then widened back to the uint property.
                        newSig.StartAddress = (uint)(ushort)(tsd.StartAddress + startAddress * i);
                        newSig.TypeASDU = tsd.TypeASDU;
                        if (newSig.AddressCount + deviceModel.ActualCountSignalsTS > Helpers.Constants.MaxTS_SignalsCount)
                        {
                            SelectedConfig.UpdateData();
                            SelectedConfig.UpdateSignalIdentifiers();
                            FlashProggresSignals(1);
                            return;
                        }
                        (SelectedConfig as ConfigurationDevice101).DeviceClient.CardDataElements.Add(newSig);
                    }
                }
            }
            if (signal is ElementTIData tid)
            {
                uint startAddress = tid.AddressCount;
                uint countList = 1;

                bool err = MultiplySignalsModalDialog.ShowMultiplySignalsDialog(ref startAddress, ref countList);
                if (err)
                {
                    for (uint i = 1; i <= countList; i++)
                    {
                        ElementTIData newSig = (ElementTIData)tid.CopyElement();
                        // TI copies shift FirstAddress instead of StartAddress; otherwise the same
                        // as the TS branch.
                        newSig.FirstAddress = (uint)(ushort)(tid.FirstAddress + startAddress * i);
                        if (newSig.AddressCount + deviceModel.ActualCountSignalsTI > Helpers.Constants.MaxTI_SignalsCount)
                        {
                            SelectedConfig.UpdateData();
                            SelectedConfig.UpdateSignalIdentifiers();
                            FlashProggresSignals(2);
                            return;
                        }
                        (SelectedConfig as ConfigurationDevice101).DeviceClient.CardDataElements.Add(newSig);
                    }
                }
            }
            if (signal is ElementTUData tud)
            {
                uint startAddress = tud.Address;
                uint countList = 1;

                bool err = MultiplySignalsModalDialog.ShowMultiplySignalsDialog(ref startAddress, ref countList);
                if (err)
                {
                    for (uint i = 1; i <= countList; i++)
                    {
                        ElementTUData newSig = (ElementTUData)tud.CopyElement();
                        newSig.Address = (uint)(ushort)(tud.Address + startAddress * i);
                        // Like Modbus TU copies, each IEC-101 TU copy receives a fresh identifier
                        // of its own type.
                        newSig.SignalId = deviceModel.GetFreeUniqueIdentifier(newSig.GetSignalIdentifierType(), 2);
                        if (deviceModel.ActualCountSignalsTU + 1 > Helpers.Constants.MaxTU_SignalsCount)
                        {
                            SelectedConfig.UpdateData();
                            SelectedConfig.UpdateSignalIdentifiers();
                            FlashProggresSignals(3);
                            return;
                        }

                        (SelectedConfig as ConfigurationDevice101).DeviceClient.CardDataElements.Add(newSig);
                    }
                }
            }
            // Runs after every completed multiply, including when no branch matched.
            SelectedConfig.UpdateSignalIdentifiers();
            SelectedConfig.UpdateData();
        }
        public void OnCopySignalsCommandExecuted(object signal)
        {
            if (signal == null) return;
            if (signal is ICardDataElement d)
            {
                // Stores the result of CopyElement, not the element itself, in CopiedSignal.
                CopiedSignal = d.CopyElement();
            }
        }
        public bool CanPasteSignalsCommandExecute(object signal)
        {            
            if (CopiedSignal == null || signal == null)
                return false;
            // Paste is allowed only for the exact same runtime type, compared with GetType.
            return CopiedSignal.GetType() == signal.GetType();
        }
        /// <summary>
        /// Copies only format fields (commands, bit numbers, data type, encoding, durations and
        /// values, TypeASDU, pulse code) from CopiedSignal; addresses, counts and identifiers of
        /// the target are kept. Each branch requires both objects to be of its type, and the device
        /// is refreshed at the end.
        /// </summary>
        public void OnPasteSignalsCommandExecuted(object signal)
        {
            if (signal is TSElement tss)
            {
                if (CopiedSignal is TSElement ts)
                {
                    tss.ModbusCommand = ts.ModbusCommand;
                    tss.NumberBit = ts.NumberBit;
                    tss.UpdateAddresses();
                }
            }
            if (signal is TS2Element ts2s)
            {
                if (CopiedSignal is TS2Element ts2)
                {
                    ts2s.ModbusCommand0 = ts2.ModbusCommand0;
                    ts2s.ModbusCommand1 = ts2.ModbusCommand1;
                    ts2s.NumBit0 = ts2.NumBit0;
                    ts2s.NumBit1 = ts2.NumBit1;
                    ts2s.UpdateData();
                }
            }
            if (signal is TIElement tis)
            {
                if (CopiedSignal is TIElement ti)
                {
                    tis.ModbusCommand = ti.ModbusCommand;
                    tis.CodeDataType = ti.CodeDataType;
                    tis.EncodingCode = ti.EncodingCode;
                    tis.UpdateAddresses();
                }
            }
            if (signal is TUElement tus)
            {
                if (CopiedSignal is TUElement tu)
                {
                    tus.ModbusCommand = tu.ModbusCommand;
                    tus.Duration = tu.Duration;
                    tus.ON_Value = tu.ON_Value;
                    tus.OFF_Value = tu.OFF_Value;
                    tus.UpdateData();
                }
            }
            if (signal is ElementTSData tsds)
            {
                if (CopiedSignal is ElementTSData tsd)
                {
                    tsds.TypeASDU = tsd.TypeASDU;
                    tsds.UpdateAddresses();
                }
            }
            if (signal is ElementTIData tids)
            {
                if (CopiedSignal is ElementTIData tid)
                {
                    tids.TypeASDU = tid.TypeASDU;
                    tids.UpdateAddresses();
                }
            }
            if (signal is ElementTUData tuds)
            {
                if (CopiedSignal is ElementTUData tud)
                {
                    tuds.PulseDurationCode = tud.PulseDurationCode;
                    tuds.UpdateData();
                }
            }
            SelectedConfig.UpdateData();
        }

        public void OnApplyFormatForAllSignalsSelectedDeviceCommandExecuted(object signal)
        {
            // Nothing happens without a source element and a selected device.
            if (signal == null || SelectedConfig == null)
                return;

            ApplyFormat(signal, new ConfigurationDeviceMain[] { SelectedConfig });
        }
        /// <summary>
        /// OfType filters the device's card-data list by element type; wrappers of any other kind
        /// yield an empty sequence.
        /// </summary>
        private IEnumerable<TElement> GetElementsOfType<TElement>(ConfigurationDeviceMain device)
        {
            if (device is ConfigurationDeviceModbus modbus)
                return modbus.DeviceClient.CardData.ElementCardDataList.OfType<TElement>();

            if (device is ConfigurationDevice101 iec)
                return iec.DeviceClient.CardDataElements.OfType<TElement>();

            return Enumerable.Empty<TElement>();
        }
        /// <summary>
        /// For each device, the switch picks the first case matching the source's runtime type and
        /// copies that type's format fields into every element of the same type on the device.
        /// UpdateData runs per device even when nothing matched.
        /// </summary>
        private void ApplyFormat<T>(T source, IEnumerable<ConfigurationDeviceMain> devices)
        {
            foreach (var device in devices)
            {
                switch (source)
                {
                    case TSElement ts:
                        foreach (var item in GetElementsOfType<TSElement>(device))
                        {
                            item.ModbusCommand = ts.ModbusCommand;
                            item.NumberBit = ts.NumberBit;
                            item.UpdateAddresses();
                        }
                        break;

                    case TS2Element ts2:
                        foreach (var item in GetElementsOfType<TS2Element>(device))
                        {
                            item.ModbusCommand0 = ts2.ModbusCommand0;
                            item.NumBit0 = ts2.NumBit0;
                            item.ModbusCommand1 = ts2.ModbusCommand1;
                            item.NumBit1 = ts2.NumBit1;
                            item.UpdateData();
                        }
                        break;

                    case TIElement ti:
                        foreach (var item in GetElementsOfType<TIElement>(device))
                        {
                            item.ModbusCommand = ti.ModbusCommand;
                            item.CodeDataType = ti.CodeDataType;
                            item.EncodingCode = ti.EncodingCode;
                            item.UpdateAddresses();
                        }
                        break;

                    case TUElement tu:
                        foreach (var item in GetElementsOfType<TUElement>(device))
                        {
                            item.ModbusCommand = tu.ModbusCommand;
                            item.Duration = tu.Duration;
                            item.ON_Value = tu.ON_Value;
                            item.OFF_Value = tu.OFF_Value;
                            item.UpdateData();
                        }
                        break;

                    case ElementTSData tsd:
                        foreach (var item in GetElementsOfType<ElementTSData>(device))
                        {
                            item.TypeASDU = tsd.TypeASDU;
                            item.UpdateAddresses();
                        }
                        break;

                    case ElementTIData tid:
                        foreach (var item in GetElementsOfType<ElementTIData>(device))
                        {
                            item.TypeASDU = tid.TypeASDU;
                            item.UpdateAddresses();
                        }
                        break;

                    case ElementTUData tud:
                        foreach (var item in GetElementsOfType<ElementTUData>(device))
                        {
                            // IEC-101 TU elements are updated only when their AsduCommandType
                            // equals the source's, so the two TU kinds keep separate pulse
                            // settings.
                            if (item.AsduCommandType == tud.AsduCommandType)
                            {
                                item.PulseDurationCode = tud.PulseDurationCode;
                                item.UpdateData();
                            }
                        }
                        break;
                }

                device.UpdateData();
            }
        }
        public void OnApplyFormatForAllSignalsDeviceOnPortCommandExecuted(object signal)
        {
            if (signal == null || SelectedConfig == null)
                return;

            var currentPort = SelectedConfig.PortNum;
            // Reads the cached deviceClientsList without rebuilding it, and includes the selected
            // device itself.
            var devicesOnPort = deviceClientsList.Where(d => d.PortNum == currentPort).ToList();

            ApplyFormat(signal, devicesOnPort);
        }

        public void OnApplyFormatForAllSignalsDeviceAllCommandExecuted(object signal)
        {
            if (signal == null)
                return;

            ApplyFormat(signal, deviceClientsList);
        }
        /// <summary>
        /// Reads DeviceClientsList, so each call rebuilds the wrappers. A Modbus device matches on
        /// port and device address; an IEC-101 device must also match the ASDU address.
        /// </summary>
        public bool CheckDeviceInConfiguration(byte port, ushort address, ushort adressASDU)
        {
            foreach (var item in DeviceClientsList)
            {
                if (item is ConfigurationDeviceModbus configMudbus)
                {
                    if (configMudbus.DeviceClient.SettingsDevice.DeviceAddress == address && configMudbus.PortNum == port)
                    {
                        return true;
                    }
                }
                else if (item is ConfigurationDevice101 config101)
                {
                    if (config101.DeviceClient.DeviceSettings101.DeviceAddress == address &&
                        config101.DeviceClient.DeviceSettings101.ASDUAddress == adressASDU &&
                        config101.PortNum == port)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Rebuilds Modbus device IDs and notifies Modbus devices that their ordinals changed.
        /// </summary>
        private void RebuildModbusDeviceIDs()
        {
            // Client IDs are rebuilt first so the wrappers' ordinal notifications and the recount
            // below see the new numbering.
            ModbusCli.RebuildDeviceIDs();
            foreach (ConfigurationDeviceMain item in deviceClientsList)
            {
                if (item is ConfigurationDeviceModbus modbus)
                    modbus.NotifyDeviceOrdinalChanged();
            }

            deviceModel.UpdateCountActualSignalsCount();
        }
        /// <summary>
        /// Example: with ActualCountDevices already at MaxDevicesCount, adding 1 fails,
        /// FlashProggress gets 0 and a bottom-line error is shown.
        /// </summary>
        private bool TryEnsureCanAddDevices(int countToAdd = 1)
        {
            if (deviceModel.ActualCountDevices + countToAdd > Helpers.Constants.MaxDevicesCount)
            {
                FlashProggress?.Invoke(0);
                deviceModel.SendMessageToBottomLine(string.Format("Нельзя добавить: суммарное кол-во устройств превысит {0}", Helpers.Constants.MaxDevicesCount), false, ColorBottomLine.Error);
                return false;
            }
            return true;
        }
        public ICommand AddAllInConfigCommand { get; }
        /// <summary>
        /// Walks ResultsView, so only results passing the current filter are added, in view order.
        /// Results already configured are skipped, and the loop stops at the first device-limit
        /// failure.
        /// </summary>
        void OnAddAllInConfigCommandCommandExecuted(object p)
        {
            foreach (ResultsOfScan item in ResultsView)
            {
                if(!CheckDeviceInConfiguration(item.PortNum, item.Adress, item.AdressASDU))
                {
                    if (!TryEnsureCanAddDevices())
                        break;

                    SerialLinesConfig serInstance = deviceModel.SerialLines.SerialLineConfigs.FirstOrDefault(r => r.InstanceNumber == item.PortNum);
                    if (serInstance != null)
                    {
                        // Codes above 2 go to the IEC-101 client of the same port; codes 1 and 2
                        // go to the Modbus client; code 0 or a missing line adds nothing.
                        if (serInstance.ApplicationProtocolCode > 2)
                        {
                            //IEC-101
                            ClientIec101? client = deviceModel.Iec101Cli.ClientIec101s.FirstOrDefault(r => r.CommonSettingsClient101.ClientNumber == item.PortNum);
                            if (client != null)
                            {
                                DeviceClient101 newDevice = new DeviceClient101();
                                // The device name comes from the description of the DeviceIds
                                // value equal to the scanned device ID.
                                newDevice.DeviceSettings101.DeviceName = ((DeviceIds)item.DeviceID).GetDescription();
                                newDevice.DeviceSettings101.DeviceAddress = item.Adress;
                                newDevice.DeviceSettings101.ASDUAddress = item.AdressASDU;
                                newDevice.DeviceSettings101.DeviceId = (item.DeviceID);
                                client.DeviceClients.Add(newDevice);
                                deviceClientsList.Add(new ConfigurationDevice101(newDevice, client.CommonSettingsClient101.ClientNumber));
                                // The scan row is marked as configured and unticked so ShowNewOnly
                                // hides it and a second add skips it.
                                item.IsInConfiguration = true;
                                item.IsChecked = false;
                            }
                        }
                        else if (serInstance.ApplicationProtocolCode > 0)
                        {
                            //MODBUS
                            ClientModbus? client = deviceModel.ModbusCli.ClientModbusList.FirstOrDefault(r => r.CommonSettingsClient.ClientIdentifier == item.PortNum);
                            if (client != null)
                            {
                                DeviceClient newDevice = new DeviceClient();
                                newDevice.SettingsDevice.DeviceName = ((DeviceIds)item.DeviceID).GetDescription();
                                // Modbus addresses are stored as a byte: a scanned address 300
                                // becomes 44.
                                newDevice.SettingsDevice.DeviceAddress = (byte)item.Adress;
                                newDevice.SettingsDevice.DeviceTypeForLogs =
                                    ConfigurationDeviceModbus.MapToLogDeviceType(item.DeviceID);
                                client.DeviceClientList.Add(newDevice);
                                deviceClientsList.Add(new ConfigurationDeviceModbus(newDevice, client.CommonSettingsClient.ClientIdentifier));
                                item.IsInConfiguration = true;
                                item.IsChecked = false;
                            }
                        }
                    }
                }
            }
            RebuildModbusDeviceIDs();
        }
        public ICommand AddSelectedInConfigCommand { get; }
        /// <summary>
        /// Same as OnAddAllInConfigCommandCommandExecuted, but only for rows ticked with IsChecked
        /// among those the filter shows.
        /// </summary>
        void OnAddSelectedInConfigCommandExecuted(object p)
        {
            foreach (ResultsOfScan item in ResultsView)
            {
                if (item.IsChecked == true && !CheckDeviceInConfiguration(item.PortNum, item.Adress, item.AdressASDU))
                {
                    if (!TryEnsureCanAddDevices())
                        break;

                    SerialLinesConfig serInstance = deviceModel.SerialLines.SerialLineConfigs.FirstOrDefault(r => r.InstanceNumber == item.PortNum);
                    if (serInstance != null)
                    {
                        if (serInstance.ApplicationProtocolCode > 2)
                        {
                            //IEC-101
                            ClientIec101? client = deviceModel.Iec101Cli.ClientIec101s.FirstOrDefault(r => r.CommonSettingsClient101.ClientNumber == item.PortNum);
                            if (client != null)
                            {
                                DeviceClient101 newDevice = new DeviceClient101();
                                newDevice.DeviceSettings101.DeviceName = ((DeviceIds)item.DeviceID).GetDescription();
                                newDevice.DeviceSettings101.DeviceAddress = item.Adress;
                                newDevice.DeviceSettings101.ASDUAddress = item.AdressASDU;
                                newDevice.DeviceSettings101.DeviceId = (item.DeviceID);
                                client.DeviceClients.Add(newDevice);
                                deviceClientsList.Add(new ConfigurationDevice101(newDevice, client.CommonSettingsClient101.ClientNumber));
                                item.IsInConfiguration = true;
                                item.IsChecked = false;
                            }
                        }
                        else if (serInstance.ApplicationProtocolCode > 0)
                        {
                            //MODBUS
                            ClientModbus? client = deviceModel.ModbusCli.ClientModbusList.FirstOrDefault(r => r.CommonSettingsClient.ClientIdentifier == item.PortNum);
                            if (client != null)
                            {
                                DeviceClient newDevice = new DeviceClient();
                                newDevice.SettingsDevice.DeviceName = ((DeviceIds)item.DeviceID).GetDescription();
                                newDevice.SettingsDevice.DeviceAddress = (byte)item.Adress;
                                newDevice.SettingsDevice.DeviceTypeForLogs =
                                    ConfigurationDeviceModbus.MapToLogDeviceType(item.DeviceID);
                                client.DeviceClientList.Add(newDevice);
                                deviceClientsList.Add(new ConfigurationDeviceModbus(newDevice, client.CommonSettingsClient.ClientIdentifier));
                                item.IsInConfiguration = true;
                                item.IsChecked = false;
                            }
                        }
                    }
                }
            }
            RebuildModbusDeviceIDs();
            NotifyPropertyChanged("ResultsOfScans");
        }
        public bool IsSearchOnPortsStart
        {
            get { return isSearchOnPortsStart; }
            set
            {
                isSearchOnPortsStart = value;
                NotifyPropertyChanged("IsSearchOnPortsStart");
            }
        }
        public ICommand ScanPortsCommand { get; }

        /// <summary>
        /// Scanning is offered only while the device is not offline.
        /// </summary>
        public bool CanExecuteScanPortsCommand(object p)
        {
            return !deviceModel.IsOffline;
        }
        /// <summary>
        /// Runs with the value the bound toggle already holds: true starts the search and begins
        /// polling results, false only tells the device to stop.
        /// </summary>
        private void OnScanPortsCommandExecuted(object p)
        {
            // Resetting the port filter also refreshes ResultsView through the PortNum setter.
            PortNum = 0;
            NotifyPropertyChanged("ListFilterProtocols");
            if (IsSearchOnPortsStart)
            {
                deviceModel.MMHibiscus.StartStopSearchOnPorts(PortsAndRangeOfAdress, IsSearchOnPortsStart);
                GetListFromSearchedPorts();
            }
            else
            {
                deviceModel.MMHibiscus.StartStopSearchOnPorts(PortsAndRangeOfAdress, IsSearchOnPortsStart);
            }
        }
        /// <summary>
        /// Polls on a background task: each round waits one second, asks the device for scan
        /// results and parses them. The reply holds a port count, then per port the interface
        /// number, a progress byte and a device count, then six bytes per device. Example: [1, 3,
        /// 0, 1, 0, 5, 0, 1, 16, 0] is one port, interface 3, finished, one device at address 5,
        /// ASDU 1, ID 16.
        /// </summary>
        public void GetListFromSearchedPorts()
        {
            // Stays true after a round with no data, so polling continues until a reply arrives in
            // which no port reports progress 1.
            bool isNeedToResearch = true;
            Task.Factory.StartNew(() =>
            {
                do
                {
                    try
                    {
                        Thread.Sleep(1000);
                        deviceModel.Logger.Trace("Запрос поиска");
                        byte[] data;
                        deviceModel.MMHibiscus.GetDevicesFromSearchedPorts(PortsAndRangeOfAdress, out data);
                        if (data != null)
                        {
                            isNeedToResearch = false;
                            int offset = 0;
                            // An empty array throws here; the catch below logs it and the loop
                            // tries again.
                            byte countOfPorts = data[0];
                            offset += 1;
                            for (byte iPorts = 0; iPorts < countOfPorts; iPorts++)
                            {
                                // Only the interface byte is guarded; a reply cut short after it
                                // throws on the next read and is handled by the same catch.
                                if (data.Length > offset)
                                {
                                    byte numInteface = data[offset];
                                    offset += 1;
                                    byte progress = data[offset];
                                    // A progress byte of 1 on any port keeps the loop polling.
                                    if (progress == 1)
                                    {
                                        isNeedToResearch = true;
                                    }
                                    offset += 1;
                                    byte numOfDevices = data[offset];
                                    offset += 1;
                                    deviceModel.Logger.Trace($"Номер интерфейса: {numInteface} Прогресс: {progress} Кол-во устройств: {numOfDevices} Переменная поиска: {isNeedToResearch}");
                                    if (numOfDevices > 0)
                                    {
                                        for (byte i = 0; i < numOfDevices; i++)
                                        {
                                            // Address and ASDU address are read big-endian, the
                                            // device ID little-endian; each device takes six
                                            // bytes.
                                            ushort addressDevice = ModbusConvert.ToUInt16(data, offset, SwapFormat.BigEndian);
                                            ushort addressDeviceASDU = ModbusConvert.ToUInt16(data, offset + 2, SwapFormat.BigEndian);
                                            offset += 4;
                                            ushort deviceId = ModbusConvert.ToUInt16(data, offset, SwapFormat.LittleEndian);
                                            offset += 2;
                                            // ResultsOfScans is bound to the UI, so rows are added
                                            // synchronously on the dispatcher thread.
                                            Application.Current.Dispatcher.Invoke(() =>
                                            {
                                                ResultsOfScan newDevice = new ResultsOfScan(numInteface, addressDevice, addressDeviceASDU, deviceId);
                                                // A row with the same address, ASDU address and port
                                                // is not added again, so repeated rounds do not
                                                // duplicate results.
                                                if (ResultsOfScans.FirstOrDefault(r => r.Adress == addressDevice &&
                                                    r.AdressASDU == addressDeviceASDU &&
                                                    r.PortNum == numInteface) == null)
                                                {
                                                    if (CheckDeviceInConfiguration(numInteface, addressDevice, addressDeviceASDU))
                                                    {
                                                        newDevice.IsInConfiguration = true;
                                                    }
                                                    ResultsOfScans.Add(newDevice);
                                                    deviceModel.Logger.Trace($"Найдено устройство - Номер интерфейса: {numInteface} Адрес: {addressDevice} DeviceID: {deviceId}");
                                                }
                                            });
                                        }
                                    }
                                    deviceModel.Logger.Trace($"Колличество интерфейсов {countOfPorts} Номер интерфейса {iPorts} Кол-во байт: {data.Length} Оффсет: {offset} Переменная поиска: {isNeedToResearch}");
                                }
                            }
                        }
                        deviceModel.Logger.Trace($"Переменная поиска: {isNeedToResearch}");
                    }
                    catch (Exception ex)
                    {
                        deviceModel.Logger.Trace($"Ошибка при поиске. Переменная поиска: {isNeedToResearch}. \nОшибка: {ex}");
                    }
                }
                while (isNeedToResearch && IsSearchOnPortsStart && !deviceModel.IsOffline);
                // Always clears the toggle on the UI thread once polling ends, whatever the
                // reason.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    IsSearchOnPortsStart = false;
                });
            });
        }
        public ICommand LostFocusCommand { get; }
        /// <summary>
        /// p is the interface number. Timing settings are copied from its serial-line config into
        /// the Modbus client with the same identifier, and the general poll period into the IEC-101
        /// client with the same number.
        /// </summary>
        void OnLostFocusCommandExecuted(object p)
        {
            if (p is byte)
            {
                byte interfaceNum = (byte)p;
                var serialInstance = SerialLines.SerialLineConfigs.FirstOrDefault(r => r.InstanceNumber == interfaceNum);
                var clientModbus = ModbusCli.ClientModbusList.FirstOrDefault(r => r.CommonSettingsClient.ClientIdentifier == interfaceNum);
                var client101 = Iec101Cli.ClientIec101s.FirstOrDefault(r => r.CommonSettingsClient101.ClientNumber == interfaceNum);
                if (clientModbus != null)
                {
                    clientModbus.CommonSettingsClient.TransitionDelay = serialInstance.TransitionDelay;
                    clientModbus.CommonSettingsClient.ResponseTimeout = serialInstance.ResponseTimeout;
                    clientModbus.CommonSettingsClient.NextDeviceDelay = serialInstance.NextDeviceDelay;
                }
                if (client101 != null)
                {
                    client101.CommonSettingsClient101.PollingPeriod = serialInstance.GeneralPollPeriodicity;
                }
            }
        }
        /// <summary>
        /// Converts both display texts to codes and applies the per-code count limits from the
        /// serial-line configs. Then any device already attached is moved or dropped after asking
        /// the user, the old clients for this line are removed, and a new client for the new
        /// protocol is added.
        /// </summary>
        public bool TryChangeProtocol(string oldValue, string newValue, byte clientNumber)
        {
            int oldProtocol = ConvertProtocol(oldValue);
            int newProtocol = ConvertProtocol(newValue);
            if(newProtocol == 6)
            {
                // Rejected when more than one serial-line config already reports code 6; codes 4
                // and 7 below use the same test, and code 2 tolerates up to two.
                if(deviceModel.SerialLines.SerialLineConfigs.Count(r => r.ApplicationProtocolCode == 6) > 1)
                {
                    ErrorModalDialog.ShowErrorMessage($"Канал в TCP уже назначен");
                    return false;
                }
            }
            if (newProtocol == 4)
            {
                if (deviceModel.SerialLines.SerialLineConfigs.Count(r => r.ApplicationProtocolCode == 4) > 1)
                {
                    ErrorModalDialog.ShowErrorMessage($"IEC-101 сервер №1 уже назначен");
                    return false;
                }
            }
            if (newProtocol == 7)
            {
                if (deviceModel.SerialLines.SerialLineConfigs.Count(r => r.ApplicationProtocolCode == 7) > 1)
                {
                    ErrorModalDialog.ShowErrorMessage($"IEC-101 сервер №2 уже назначен");
                    return false;
                }
            }
            if(newProtocol == 2)
            {
                if (deviceModel.SerialLines.SerialLineConfigs.Count(r => r.ApplicationProtocolCode == 2) > 2)
                {
                    ErrorModalDialog.ShowErrorMessage($"Максимальное количество Modbus-серверов — 2");
                    return false;
                }
            }
            var clientModbus = deviceModel.ModbusCli.ClientModbusList.FirstOrDefault(c => c.CommonSettingsClient.ClientIdentifier == clientNumber);
            var clientIec101 = deviceModel.Iec101Cli.ClientIec101s.FirstOrDefault(c => c.CommonSettingsClient101.ClientNumber == clientNumber);


            // Matches only an existing IEC-101 client that has devices. When another IEC-101
            // client exists the user may move the devices to it; otherwise the only choices are
            // dropping them or cancelling.
            if (clientIec101 is { DeviceClients.Count: > 0 })
            {
                var isAnyOtherIEC = deviceModel.Iec101Cli.ClientIec101s.FirstOrDefault(c => c.CommonSettingsClient101.ClientNumber != clientNumber) != null;
                if (isAnyOtherIEC)
                {
                    var resp = ErrorModalDialog.ShowYesNoMessageWithTransferDeviceOnPort(
                        "На данном интерфейсе есть устройства.\nВыберите действие с устройствами:",
                        GetTransferDevicesOnPort(true),
                        "Удалить все привязанные",
                        "Переключить на другой порт"
                    );
                    // When resp.Item1 is false the devices are appended to the client whose number
                    // is resp.Item2; otherwise they are dropped with the old client below.
                    if (!resp.Item1)
                    {
                        deviceModel.Iec101Cli.ClientIec101s.FirstOrDefault(c => c.CommonSettingsClient101.ClientNumber == resp.Item2)
                            .DeviceClients.AddRange(clientIec101.DeviceClients);
                    }
                }
                else
                {
                    // With no other IEC-101 client, a false answer cancels the whole change before
                    // anything is removed.
                    if (!ErrorModalDialog.ShowYesNoMessage("На данном интерфейсе есть устройства.\nВыберите действие с устройствами:",
                        "Удалить все привязанные", "Отменить выбор протокола"))
                    {
                        return false;
                    }
                }
            }


            // Same move-or-drop choice for an existing Modbus client that has devices.
            if (clientModbus is { DeviceClientList.Count: > 0 })
            {
                var isAnyOtherIEC = deviceModel.ModbusCli.ClientModbusList.FirstOrDefault(c => c.CommonSettingsClient.ClientIdentifier != clientNumber) != null;
                if (isAnyOtherIEC)
                {
                    var resp = ErrorModalDialog.ShowYesNoMessageWithTransferDeviceOnPort(
                        "На данном интерфейсе есть устройства.\nВыберите действие с устройствами:",
                        GetTransferDevicesOnPort(false),
                        "Удалить все привязанные",
                        "Переключить на другой порт"
                    );
                    if (!resp.Item1)
                    {
                        deviceModel.ModbusCli.ClientModbusList.FirstOrDefault(c => c.CommonSettingsClient.ClientIdentifier == resp.Item2)
                            .DeviceClientList.AddRange(clientModbus.DeviceClientList);
                    }
                }
                else
                {
                    if (!ErrorModalDialog.ShowYesNoMessage("На данном интерфейсе есть устройства.\nВыберите действие с устройствами:",
                        "Удалить все привязанные", "Отменить выбор протокола"))
                    {
                        return false;
                    }
                }
            }
            // Both old clients for this line are removed even when they had no devices.
            if (clientModbus != null)
                deviceModel.ModbusCli.ClientModbusList.Remove(clientModbus);
            if (clientIec101 != null)
                deviceModel.Iec101Cli.ClientIec101s.Remove(clientIec101);


            // A "Modbus…" choice creates a Modbus client unless the line's current
            // ApplicationProtocolCode is 2; every other choice creates an IEC-101 client unless
            // that code is 4.
            if (newValue.StartsWith("Modbus"))
            {
                if (deviceModel.SerialLines.SerialLineConfigs.FirstOrDefault(r => r.InstanceNumber == clientNumber).ApplicationProtocolCode != 2)
                {
                    var client = new ClientModbus();
                    client.CommonSettingsClient.ClientIdentifier = clientNumber;
                    deviceModel.ModbusCli.ClientModbusList.Add(client);
                }
            }
            else
            {
                if (deviceModel.SerialLines.SerialLineConfigs.FirstOrDefault(r => r.InstanceNumber == clientNumber).ApplicationProtocolCode != 4)
                {
                    var client = new ClientIec101();
                    client.CommonSettingsClient101.ClientNumber = clientNumber;
                    deviceModel.Iec101Cli.ClientIec101s.Add(client);
                }
            }
            // Device IDs are rebuilt because devices may have moved between clients.
            RebuildModbusDeviceIDs();

            return true;

            // Lists the serial lines whose ProtocolString is the master protocol of the given
            // kind, as move targets for the dialog.
            ObservableCollection<TypeAndValue> GetTransferDevicesOnPort(bool isIec = false)
            {
                ObservableCollection<TypeAndValue> list = new ObservableCollection<TypeAndValue>();
                string protocolName = isIec ? "IEC-101 (master)" : "Modbus-RTU (master)";
                foreach (var item in SerialLines.SerialLineConfigs)
                {
                    if (item.ProtocolString == protocolName)
                    {
                        list.Add(new TypeAndValue() { DisplayName = item.Name, Value = item.InstanceNumber });
                    }
                }
                return list;
            }
        }
        /// <summary>
        /// Maps a display text to its ApplicationProtocolCode; unknown text maps to 0, the same
        /// code as "Нет".
        /// </summary>
        public int ConvertProtocol(string protocol)
        {
            switch (protocol)
            {
                case "Нет":
                    return 0;
                case "Modbus-RTU (master)":
                    return 1;
                case "Modbus-RTU (slave)":
                    return 2;
                case "IEC-101 (master)":
                    return 3;
                case "IEC-101 (slave) №1":
                    return 4;
                case "IEC-101 (slave) №2":
                    return 7;
                case "IEC 60870-5-103-2005 (master)":
                    return 5;
                case "Канал в TCP":
                    return 6;
                default:
                    return 0;
            }
        }
        public ICommand ImportCardDataCommand { get; set; }
        public ICommand ImportCardDataFromBaseFileCommand { get; set; }
        /// <summary>
        /// Deserializes a ProjectCardData from the chosen XML file into _projectXaml and extracts
        /// its card data for the selected device. The current signals are saved and the list
        /// cleared; if CheckIsCanPasteCardData accepts the import its clone replaces the list,
        /// otherwise the saved signals are put back in their old order.
        /// </summary>
        private void OnImportCardDataFromBaseFileExecuted(object p)
        {
            Microsoft.Win32.OpenFileDialog openFile = new Microsoft.Win32.OpenFileDialog();
            openFile.Filter = "XML (*.xml)|*.xml";
            var path = @"C:\Program Files (x86)\Norvalen\KIWI\KIWISource\base";
            // The fixed folder is used as the dialog's start only when it exists.
            if (Directory.Exists(path))
                openFile.InitialDirectory = path;
            if (openFile.ShowDialog() == true)
            {
                FileConfiguration file = new FileConfiguration(openFile.FileName, DialogResultCode.ChooseFromPC);
                byte[] data = File.ReadAllBytes(file.path);
                try
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(ProjectCardData));
                    using (XmlReader reader = XmlReader.Create(new MemoryStream(data)))
                    {
                        // If the file cannot be deserialized as ProjectCardData, _projectXaml
                        // keeps its previous value. Any exception in this block is only traced to
                        // the log.
                        if (serializer.CanDeserialize(reader))
                        {
                            _projectXaml = (ProjectCardData)serializer.Deserialize(reader);
                        }
                    }


                    if (SelectedConfig is ConfigurationDeviceModbus configurationDevice)
                    {
                        CardDataDevice cardDataDevice = new CardDataDevice();
                        _projectXaml.Device.BasicFunctionalSoftware.GetCardDataFromXml(cardDataDevice);
                        var previousSignals = configurationDevice.DeviceClient.CardData.ElementCardDataList.ToList();
                        configurationDevice.DeviceClient.CardData.ElementCardDataList.Clear();
                        if (CheckIsCanPasteCardData(cardDataDevice.ElementCardDataList))
                            configurationDevice.DeviceClient.CardData.ElementCardDataList = cardDataDevice.CloneCardData();
                        else
                            previousSignals.ForEach(configurationDevice.DeviceClient.CardData.ElementCardDataList.Add);
                        configurationDevice.UpdateData();
                    }
                    if (SelectedConfig is ConfigurationDevice101 configurationDevice101)
                    {
                        DeviceClient101 deviceClient101 = new DeviceClient101();
                        _projectXaml.Device.BasicFunctionalSoftware.GetCardDataFromXml101(deviceClient101);
                        var previousSignals = configurationDevice101.DeviceClient.CardDataElements.ToList();
                        configurationDevice101.DeviceClient.CardDataElements.Clear();
                        if (CheckIsCanPasteCardData(deviceClient101.CardDataElements))
                            configurationDevice101.DeviceClient.CardDataElements = deviceClient101.CloneCardData();
                        else
                            previousSignals.ForEach(configurationDevice101.DeviceClient.CardDataElements.Add);
                        configurationDevice101.UpdateData();
                    }
                }
                catch (Exception ex)
                {
                    deviceModel.Logger.Trace(ex.ToString());
                }
            }
        }
        /// <summary>
        /// Last project loaded by OnImportCardDataFromBaseFileExecuted.
        /// </summary>
        public ProjectCardData _projectXaml;
        /// <summary>
        /// Loads a XAML card-data file for the selected device. The text is first checked by
        /// IsCardDataXamlSupported and only then passed to XamlReader.Load; the result replaces the
        /// device's signals under the same save-check-restore pattern as the XML import. Any
        /// failure shows the same bottom-line message.
        /// </summary>
        public void OnImportCardDataCommandExecuted(object p)
        {
            var openFileDialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "XAML Files (*.xaml)|*.xaml",
                DefaultExt = ".xaml",
                Title = "Выберите файл CardData для импорта"
            };

            if (openFileDialog.ShowDialog() == true)
            {
                try
                {
                    string xamlCardData = File.ReadAllText(openFileDialog.FileName);
                    if (!IsCardDataXamlSupported(xamlCardData))
                    {
                        deviceModel.SendMessageToBottomLine("Неизвестный или неисправный файл", false, ColorBottomLine.Error);
                        return;
                    }
                    if (SelectedConfig is ConfigurationDeviceModbus configDeviceMobus)
                    {
                        using (var stringReader = new StringReader(xamlCardData))
                        using (var xmlReader = XmlReader.Create(stringReader))
                        {
                            // Десериализуем текст в объект CardDataList
                            var importedCardData = (CardDataDevice)XamlReader.Load(xmlReader);
                            var previousSignals = configDeviceMobus.DeviceClient.CardData.ElementCardDataList.ToList();
                            configDeviceMobus.DeviceClient.CardData.ElementCardDataList.Clear();
                            if (CheckIsCanPasteCardData(importedCardData.ElementCardDataList))
                                configDeviceMobus.DeviceClient.CardData.ElementCardDataList = importedCardData.CloneCardData();
                            else
                                previousSignals.ForEach(configDeviceMobus.DeviceClient.CardData.ElementCardDataList.Add);
                            configDeviceMobus.UpdateData();
                        }
                    }
                    if (SelectedConfig is ConfigurationDevice101 configDevice101)
                    {
                        using (var stringReader = new StringReader(xamlCardData))
                        using (var xmlReader = XmlReader.Create(stringReader))
                        {
                            // Десериализуем текст в объект CardDataList
                            var importedCardData = (DeviceClient101)XamlReader.Load(xmlReader);
                            var previousSignals = configDevice101.DeviceClient.CardDataElements.ToList();
                            configDevice101.DeviceClient.CardDataElements.Clear();
                            if (CheckIsCanPasteCardData(importedCardData.CardDataElements))
                                configDevice101.DeviceClient.CardDataElements = importedCardData.CloneCardData();
                            else
                                previousSignals.ForEach(configDevice101.DeviceClient.CardDataElements.Add);
                            configDevice101.UpdateData();
                        }
                        configDevice101.UpdateData();
                    }


                    // Identifiers and global counters are refreshed after either kind of import.
                    SelectedConfig.UpdateSignalIdentifiers();
                    deviceModel.UpdateCountActualSignalsCount();
                }
                catch (Exception)
                {
                    deviceModel.SendMessageToBottomLine("Неизвестный или неисправный файл", false, ColorBottomLine.Error);
                }
            }
        }

        /// <summary>
        /// Walks the XAML node stream without creating objects. The text is refused when any
        /// object's type fails IsSupportedCardDataType, or when any object uses the x:FactoryMethod
        /// or x:Arguments directive.
        /// </summary>
        private static bool IsCardDataXamlSupported(string xaml)
        {
            var schemaContext = XamlReader.GetWpfSchemaContext();
            using (var stringReader = new StringReader(xaml))
            using (var xmlReader = XmlReader.Create(stringReader))
            using (var xamlReader = new System.Xaml.XamlXmlReader(xmlReader, schemaContext))
            {
                while (xamlReader.Read())
                {
                    if (xamlReader.NodeType == System.Xaml.XamlNodeType.StartObject && !IsSupportedCardDataType(xamlReader.Type))
                        return false;
                    if (xamlReader.NodeType == System.Xaml.XamlNodeType.StartMember &&
                        (xamlReader.Member == System.Xaml.XamlLanguage.FactoryMethod || xamlReader.Member == System.Xaml.XamlLanguage.Arguments))
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Generic type arguments are checked recursively, and a type that cannot be resolved is
        /// refused. Types from assemblies without a public key token, or from the core library, are
        /// accepted. From other strong-named assemblies only MarkupExtension subclasses in the
        /// System.Xaml assembly pass; a control from PresentationFramework, for example, is
        /// refused.
        /// </summary>
        private static bool IsSupportedCardDataType(System.Xaml.XamlType xamlType)
        {
            Type type = xamlType?.UnderlyingType;
            if (type == null)
                return false;
            if (xamlType.TypeArguments != null && xamlType.TypeArguments.Any(t => !IsSupportedCardDataType(t)))
                return false;
            var assembly = type.Assembly;
            byte[] publicKeyToken = assembly.GetName().GetPublicKeyToken();
            if (publicKeyToken == null || publicKeyToken.Length == 0 || assembly == typeof(object).Assembly)
                return true;
            return assembly == typeof(System.Xaml.XamlLanguage).Assembly && typeof(MarkupExtension).IsAssignableFrom(type);
        }

        /// <summary>
        /// Holds the wrapper itself, so a later paste copies the source device's card data as it is
        /// at paste time.
        /// </summary>
        private ConfigurationDeviceMain CopyCardDataDevice { get; set; }
        public ICommand CopyCardDataSelectedDeviceCommand { get; }
        void OnCopyCardDataSelectedDeviceCommandExecuted(object p)
        {
            // Stores the selected wrapper only when it is a Modbus or an IEC-101 device.
            if (SelectedConfig is ConfigurationDeviceModbus)
                CopyCardDataDevice = SelectedConfig;
            if (SelectedConfig is ConfigurationDevice101)
                CopyCardDataDevice = SelectedConfig;
            deviceModel.UpdateCountActualSignalsCount();
        }
        public ICommand PasteCardDataSelectedDeviceCommand { get; }

        /// <summary>
        /// Paste to the selected device needs a stored source of the same protocol kind as the
        /// selection.
        /// </summary>
        public bool CanPasteCardDataSelectedDeviceCommand(object p)
        {
            if (CopyCardDataDevice == null)
                return false;
            if ((SelectedConfig is ConfigurationDeviceModbus) != (CopyCardDataDevice is ConfigurationDeviceModbus) ||
             (SelectedConfig is ConfigurationDevice101) != (CopyCardDataDevice is ConfigurationDevice101))
                return false;
            return true;
        }

        /// <summary>
        /// Totals the signals a card-data list would add: TS is the sum of CountTS, one per
        /// TS2Element and the sum of AddressCount of IEC-101 TS elements; TI likewise; TU is one
        /// per TU element. Each total is added to the current global count and tested against its
        /// limit, TS first. Example: five TSElements of 8 plus two TS2Elements give 42 TS.
        /// </summary>
        private bool CheckIsCanPasteCardData(ObservableCollection<ICardDataElement> cardDataElements)
        {
            int ts = cardDataElements.OfType<TSElement>().Sum(ts => ts.CountTS);
            int ti = cardDataElements.OfType<TIElement>().Sum(ts => ts.CountTI);
            int tu = cardDataElements.OfType<TUElement>().Count();
            ts += cardDataElements.OfType<TS2Element>().Count();
            ts += cardDataElements.OfType<ElementTSData>().Sum(ts => ts.AddressCount);
            ti += cardDataElements.OfType<ElementTIData>().Sum(ts => ts.AddressCount);
            tu += cardDataElements.OfType<ElementTUData>().Count();
            if (deviceModel.ActualCountSignalsTS + ts > Helpers.Constants.MaxTS_SignalsCount)
            {
                FlashProggress?.Invoke(1);
                deviceModel.SendMessageToBottomLine(string.Format("Нельзя вставить КП: суммарное кол-во телесигнализаций превысит {0}", Helpers.Constants.MaxTS_SignalsCount), false, ColorBottomLine.Error);
                return false;
            }
            if (deviceModel.ActualCountSignalsTI + ti > Helpers.Constants.MaxTI_SignalsCount)
            {
                FlashProggress?.Invoke(2);
                deviceModel.SendMessageToBottomLine(string.Format("Нельзя вставить КП: суммарное кол-во телеизмерений превысит {0}", Helpers.Constants.MaxTI_SignalsCount), false, ColorBottomLine.Error);
                return false;
            }
            if (deviceModel.ActualCountSignalsTU + tu > Helpers.Constants.MaxTU_SignalsCount)
            {
                FlashProggress?.Invoke(3);
                deviceModel.SendMessageToBottomLine(string.Format("Нельзя вставить КП: суммарное кол-во телеуправлений превысит {0}", Helpers.Constants.MaxTU_SignalsCount), false, ColorBottomLine.Error);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Replaces the selected device's signals with clones from the stored source device after
        /// checking the limits. For Modbus the polling and file settings are copied as well.
        /// </summary>
        void OnPasteCardDataSelectedDeviceCommandExecuted(object p)
        {
            if (SelectedConfig is ConfigurationDeviceModbus modbus)
            {
                if (CopyCardDataDevice is ConfigurationDeviceModbus deviceModbus)
                {
                    CardDataDevice tempCardData = new CardDataDevice();
                    tempCardData.ElementCardDataList = deviceModbus.DeviceClient.CardData.CloneCardData();
                    var cardDataList = tempCardData.CloneCardData();
                    // The limit test runs before Clear, so a refused paste leaves the target
                    // unchanged.
                    if (!CheckIsCanPasteCardData(tempCardData.ElementCardDataList)) return;

                    modbus.DeviceClient.CardData.ElementCardDataList.Clear();
                    foreach (var item in cardDataList)
                    {
                        modbus.DeviceClient.CardData.ElementCardDataList.Add(item);
                    }
                    modbus.DeviceClient.SettingsDevice.CopyPollingAndFileSettingsFrom(deviceModbus.DeviceClient.SettingsDevice);
                    modbus.UpdateData();
                    modbus.UpdateSignalIdentifiers();
                }
            }
            if (SelectedConfig is ConfigurationDevice101 device101)
            {
                if (CopyCardDataDevice is ConfigurationDevice101 deviceClient101)
                {
                    var cardDataList = deviceClient101.DeviceClient.CloneCardData();
                    if (!CheckIsCanPasteCardData(cardDataList)) return;

                    device101.DeviceClient.CardDataElements.Clear();
                    foreach (var item in cardDataList)
                    {
                        device101.DeviceClient.CardDataElements.Add(item);
                    }
                    device101.UpdateData();
                    device101.UpdateSignalIdentifiers();
                }
            }
            deviceModel.UpdateCountActualSignalsCount();
        }
        public ICommand PasteCardDataOnPortDeviceCommand { get; }
        /// <summary>
        /// Pastes the selected device's signals onto every device of the same protocol whose Port
        /// text equals its own, including the selected device. The limit is checked per device; the
        /// first refusal returns and keeps the pastes already done.
        /// </summary>
        void OnPasteCardDataOnPortDeviceCommandExecuted(object p)
        {
            if (SelectedConfig is ConfigurationDeviceModbus modbus)
            {
                CardDataDevice tempCardData = new CardDataDevice();
                tempCardData.ElementCardDataList = modbus.DeviceClient.CardData.CloneCardData();
                foreach (var item in DeviceClientsList)
                {
                    if (item is ConfigurationDeviceModbus modbus1)
                    {
                        if (modbus1.Port == modbus.Port)
                        {
                            if (!CheckIsCanPasteCardData(tempCardData.ElementCardDataList)) return;
                            // A fresh clone per target, so devices do not share element objects.
                            var cardDataList = tempCardData.CloneCardData();

                            modbus1.DeviceClient.CardData.ElementCardDataList.Clear();
                            foreach (var cardData in cardDataList)
                            {
                                modbus1.DeviceClient.CardData.ElementCardDataList.Add(cardData);
                            }
                            modbus1.DeviceClient.SettingsDevice.CopyPollingAndFileSettingsFrom(modbus.DeviceClient.SettingsDevice);
                            modbus1.UpdateData();
                            modbus1.UpdateSignalIdentifiers();
                        }
                    }
                }
            }
            if (SelectedConfig is ConfigurationDevice101 device101)
            {
                CardDataDevice tempCardData = new CardDataDevice();
                tempCardData.ElementCardDataList = device101.DeviceClient.CloneCardData();
                foreach (var item in DeviceClientsList)
                {
                    if (item is ConfigurationDevice101 device102)
                    {
                        if (device102.Port == device101.Port)
                        {
                            if (!CheckIsCanPasteCardData(tempCardData.ElementCardDataList)) return;
                            var cardDataList = tempCardData.CloneCardData();

                            device102.DeviceClient.CardDataElements.Clear();
                            foreach (var cardData in cardDataList)
                            {
                                device102.DeviceClient.CardDataElements.Add(cardData);
                            }
                            device102.UpdateData();
                            device102.UpdateSignalIdentifiers();
                        }
                    }
                }
            }
            deviceModel.UpdateCountActualSignalsCount();
        }
        public ICommand PasteCardDataOnAllDevicesCommand { get; }
        /// <summary>
        /// Same as the port paste, but for every device of the selected device's protocol on any
        /// port.
        /// </summary>
        void OnPasteCardDataOnAllDevicesCommandExecuted(object p)
        {
            if (SelectedConfig is ConfigurationDeviceModbus modbus)
            {
                CardDataDevice tempCardData = new CardDataDevice();
                tempCardData.ElementCardDataList = modbus.DeviceClient.CardData.CloneCardData();
                foreach (var item in DeviceClientsList)
                {
                    if (item is ConfigurationDeviceModbus modbus1)
                    {
                        if (!CheckIsCanPasteCardData(tempCardData.ElementCardDataList)) return;
                        var cardDataList = tempCardData.CloneCardData();

                        modbus1.DeviceClient.CardData.ElementCardDataList.Clear();
                        foreach (var cardData in cardDataList)
                        {
                            modbus1.DeviceClient.CardData.ElementCardDataList.Add(cardData);
                        }
                        modbus1.DeviceClient.SettingsDevice.CopyPollingAndFileSettingsFrom(modbus.DeviceClient.SettingsDevice);
                        modbus1.UpdateData();
                        modbus1.UpdateSignalIdentifiers();
                    }
                }
            }
            if (SelectedConfig is ConfigurationDevice101 device101)
            {
                CardDataDevice tempCardData = new CardDataDevice();
                tempCardData.ElementCardDataList = device101.DeviceClient.CloneCardData();
                foreach (var item in DeviceClientsList)
                {
                    if (item is ConfigurationDevice101 device102)
                    {
                        if (!CheckIsCanPasteCardData(tempCardData.ElementCardDataList)) return;
                        var cardDataList = tempCardData.CloneCardData();

                        device102.DeviceClient.CardDataElements.Clear();
                        foreach (var cardData in cardDataList)
                        {
                            device102.DeviceClient.CardDataElements.Add(cardData);
                        }
                        device102.UpdateData();
                        device102.UpdateSignalIdentifiers();
                    }
                }
            }
            deviceModel.UpdateCountActualSignalsCount();
        }
        public ICommand DuplicateDeviceCommand { get; }
        /// <summary>
        /// Adds a copy of the selected device to the same client at the lowest free address from 1
        /// to 247, with the same name, object name and a clone of its card data. The copy is added
        /// only when the device limit and the three signal limits all hold. Example: with addresses
        /// 1, 2 and 4 in use, the copy gets address 3.
        /// </summary>
        void OnDuplicateDeviceCommandExecuted(object p)
        {
            if(SelectedConfig is ConfigurationDeviceModbus device)
            {
                if (!TryEnsureCanAddDevices())
                    return;
                ClientModbus client = deviceModel.ModbusCli.ClientModbusList.FirstOrDefault(r => r.CommonSettingsClient.ClientIdentifier == device.IndentificatorClient);
                if(client != null)
                {
                    var existingAddresses = client.DeviceClientList.Select(d => d.SettingsDevice.DeviceAddress).ToHashSet();
                    // With 248 or more distinct addresses in use the duplicate is refused before
                    // the search.
                    if (existingAddresses.Count >= 248)
                    {
                        deviceModel.SendMessageToBottomLine("Нет доступных адресов для нового устройства.", false, ColorBottomLine.Error);
                        return;
                    }

                    byte newDeviceAddress = 0;
                    for (byte address = 1; address <= 247; address++)
                    {
                        if (!existingAddresses.Contains(address))
                        {
                            newDeviceAddress = address;
                            break;
                        }
                    }
                    // 0 means every address from 1 to 247 is taken.
                    if (newDeviceAddress == 0)
                    {
                        deviceModel.SendMessageToBottomLine("Нет доступных адресов для нового устройства.", false, ColorBottomLine.Error);
                        return;
                    }
                    DeviceClient newDevice = new DeviceClient();
                    newDevice.SettingsDevice.DeviceName = device.DeviceClient.SettingsDevice.DeviceName;
                    newDevice.SettingsDevice.DeviceAddress = newDeviceAddress;
                    newDevice.SettingsDevice.ObjectName = device.DeviceClient.SettingsDevice.ObjectName;
                    newDevice.CardData.ElementCardDataList = device.DeviceClient.CardData.CloneCardData();

                    int countTS = newDevice.CardData.ElementCardDataList.OfType<TSElement>().Sum(ts => ts.CountTS);
                    int countTI = newDevice.CardData.ElementCardDataList.OfType<TIElement>().Sum(ts => ts.CountTI);
                    int countTU = newDevice.CardData.ElementCardDataList.OfType<TUElement>().Count();
                    countTS += newDevice.CardData.ElementCardDataList.OfType<TS2Element>().Count();

                    if (deviceModel.ActualCountSignalsTS + countTS > Helpers.Constants.MaxTS_SignalsCount)
                    {
                        FlashProggress?.Invoke(1);
                        deviceModel.SendMessageToBottomLine(string.Format("Нельзя дублировать: суммарное кол-во телесигнализаций превысит {0}", Helpers.Constants.MaxTS_SignalsCount), false, ColorBottomLine.Error);
                        return;
                    }
                    if (deviceModel.ActualCountSignalsTI + countTI > Helpers.Constants.MaxTI_SignalsCount)
                    {
                        FlashProggress?.Invoke(2);
                        deviceModel.SendMessageToBottomLine(string.Format("Нельзя дублировать: суммарное кол-во телеизмерений превысит {0}", Helpers.Constants.MaxTI_SignalsCount), false, ColorBottomLine.Error);
                        return;
                    }
                    if (deviceModel.ActualCountSignalsTU + countTU > Helpers.Constants.MaxTU_SignalsCount)
                    {
                        FlashProggress?.Invoke(3);
                        deviceModel.SendMessageToBottomLine(string.Format("Нельзя дублировать: суммарное кол-во телеуправлений превысит {0}", Helpers.Constants.MaxTU_SignalsCount), false, ColorBottomLine.Error);
                        return;
                    }
                    // Polling and file settings are copied only after all limit checks have
                    // passed.
                    newDevice.SettingsDevice.CopyPollingAndFileSettingsFrom(device.DeviceClient.SettingsDevice);
                    client.DeviceClientList.Add(newDevice);
                    var newConfig = new ConfigurationDeviceModbus(newDevice, client.CommonSettingsClient.ClientIdentifier);
                    // New identifiers are assigned so the copy's signals do not reuse the
                    // source's.
                    newConfig.UpdateSignalIdentifiers();
                    deviceClientsList.Add(newConfig);
                }
            }
            // IEC-101 branch: the same address search, also copying the device ID; the ASDU
            // address stays at the new DeviceClient101's own value.
            if (SelectedConfig is ConfigurationDevice101 device101)
            {
                if (!TryEnsureCanAddDevices())
                    return;
                ClientIec101 client = deviceModel.Iec101Cli.ClientIec101s.FirstOrDefault(r => r.CommonSettingsClient101.ClientNumber == device101.IndentificatorClient);
                if (client != null)
                {
                    var existingAddresses = client.DeviceClients
                    .Select(d => d.DeviceSettings101.DeviceAddress)
                    .ToHashSet();
                    if (existingAddresses.Count >= 248)
                    {
                        deviceModel.SendMessageToBottomLine("Нет доступных адресов для нового устройства.", false, ColorBottomLine.Error);
                        return;
                    }

                    byte newDeviceAddress = 0;
                    for (byte address = 1; address <= 247; address++)
                    {
                        if (!existingAddresses.Contains(address))
                        {
                            newDeviceAddress = address;
                            break;
                        }
                    }
                    DeviceClient101 newDevice = new DeviceClient101();
                    newDevice.DeviceSettings101.DeviceName = device101.DeviceClient.DeviceSettings101.DeviceName;
                    newDevice.DeviceSettings101.DeviceAddress = newDeviceAddress;
                    newDevice.DeviceSettings101.ObjectName = device101.DeviceClient.DeviceSettings101.ObjectName;
                    newDevice.DeviceSettings101.DeviceId = device101.DeviceClient.DeviceSettings101.DeviceId;
                    newDevice.CardDataElements = device101.DeviceClient.CloneCardData();

                    int countTS = newDevice.CardDataElements.OfType<ElementTSData>().Sum(ts => ts.AddressCount);
                    int countTI = newDevice.CardDataElements.OfType<ElementTIData>().Sum(ts => ts.AddressCount);
                    int countTU = newDevice.CardDataElements.OfType<ElementTUData>().Count();

                    if (deviceModel.ActualCountSignalsTS + countTS > Helpers.Constants.MaxTS_SignalsCount)
                    {
                        FlashProggress?.Invoke(1);
                        deviceModel.SendMessageToBottomLine(string.Format("Нельзя дублировать: суммарное кол-во телесигнализаций превысит {0}", Helpers.Constants.MaxTS_SignalsCount), false, ColorBottomLine.Error);
                        return;
                    }
                    if (deviceModel.ActualCountSignalsTI + countTI > Helpers.Constants.MaxTI_SignalsCount)
                    {
                        FlashProggress?.Invoke(2);
                        deviceModel.SendMessageToBottomLine(string.Format("Нельзя дублировать: суммарное кол-во телеизмерений превысит {0}", Helpers.Constants.MaxTI_SignalsCount), false, ColorBottomLine.Error);
                        return;
                    }
                    if (deviceModel.ActualCountSignalsTU + countTU > Helpers.Constants.MaxTU_SignalsCount)
                    {
                        FlashProggress?.Invoke(3);
                        deviceModel.SendMessageToBottomLine(string.Format("Нельзя дублировать: суммарное кол-во телеуправлений превысит {0}", Helpers.Constants.MaxTU_SignalsCount), false, ColorBottomLine.Error);
                        return;
                    }
                    client.DeviceClients.Add(newDevice);
                    var newConfig = new ConfigurationDevice101(newDevice, client.CommonSettingsClient101.ClientNumber);
                    newConfig.UpdateSignalIdentifiers();
                    deviceClientsList.Add(newConfig);
                }

            }
            RebuildModbusDeviceIDs();
        }
        public ICommand DeleteObjectsInConfigCommand { get; }
        /// <summary>
        /// Iterates a snapshot because the loop removes entries. Each ticked device is removed from
        /// its client's device list and from the device list; afterwards the selection is cleared,
        /// IDs are rebuilt and the view refreshed.
        /// </summary>
        void OnDeleteObjectsInConfinCommandExecuted(object p)
        {
            ObservableCollection<ConfigurationDeviceMain> tempList = new ObservableCollection<ConfigurationDeviceMain>();
            tempList.AddRange(deviceClientsList);
            foreach (var item in tempList)
            {
                if (item.IsChecked)
                {
                    if (item is ConfigurationDevice101 config101)
                    {
                        deviceModel.Iec101Cli.ClientIec101s.FirstOrDefault(r => r.CommonSettingsClient101.ClientNumber == config101.IndentificatorClient).DeviceClients.Remove(config101.DeviceClient);
                        DeviceClientsList.Remove(config101);
                    }
                    if (item is ConfigurationDeviceModbus configModbus)
                    {
                        deviceModel.ModbusCli.ClientModbusList.FirstOrDefault(r => r.CommonSettingsClient.ClientIdentifier == configModbus.IndentificatorClient).DeviceClientList.Remove(configModbus.DeviceClient);
                        DeviceClientsList.Remove(configModbus);
                    }
                }
            }
            SelectedConfig = null;
            RebuildModbusDeviceIDs();
            NotifyPropertyChanged("SelectedConfig");
            DeviceView.Refresh();
        }
        public ICommand AddNewObjectsInConfigCommand { get; }
        /// <summary>
        /// Checks the device limit before showing the dialog. Code 3 on the chosen line adds an
        /// IEC-101 device, code 1 a Modbus device, and codes 2 and 4 are refused with an error
        /// dialog. The first device is selected afterwards, whether or not one was added.
        /// </summary>
        void OnAddNewObjectsInConfigCommandExecuted(object p)
        {
            if (!TryEnsureCanAddDevices())
                return;
            var DeviceModelNew = AddNewDeviceModalDilog.ShowAddNewDevice();
            if (DeviceModelNew != null)
            {
                if (DeviceModelNew.serialLinesConfig.ApplicationProtocolCode == 3)
                {
                    ClientIec101 client = deviceModel.Iec101Cli.ClientIec101s.FirstOrDefault(r => r.CommonSettingsClient101.ClientNumber == DeviceModelNew.IndentificatorClient);
                    if (client != null)
                    {
                        DeviceClient101 newDevice = new DeviceClient101();
                        newDevice.DeviceSettings101.DeviceName = DeviceModelNew.DeviceName;
                        newDevice.DeviceSettings101.DeviceAddress = DeviceModelNew.DeviceAddress;
                        newDevice.DeviceSettings101.ASDUAddress = DeviceModelNew.DeviceAddressASDU;
                        newDevice.DeviceSettings101.ObjectName = DeviceModelNew.ObjectName;
                        client.DeviceClients.Add(newDevice);
                        deviceClientsList.Add(new ConfigurationDevice101(newDevice, client.CommonSettingsClient101.ClientNumber));
                    }
                }
                else if (DeviceModelNew.serialLinesConfig.ApplicationProtocolCode == 1)
                {
                    ClientModbus client = deviceModel.ModbusCli.ClientModbusList.FirstOrDefault(r => r.CommonSettingsClient.ClientIdentifier == DeviceModelNew.IndentificatorClient);
                    if (client != null)
                    {
                        DeviceClient newDevice = new DeviceClient();
                        newDevice.SettingsDevice.DeviceName = DeviceModelNew.DeviceName;
                        // Modbus addresses are narrowed to a byte, as in the scan add.
                        newDevice.SettingsDevice.DeviceAddress = (byte)DeviceModelNew.DeviceAddress;
                        newDevice.SettingsDevice.ObjectName = DeviceModelNew.ObjectName;
                        newDevice.SettingsDevice.DeviceTypeForLogs =
                            ConfigurationDeviceModbus.MapToLogDeviceType(DeviceModelNew.DeviceIdShort);
                        client.DeviceClientList.Add(newDevice);
                        deviceClientsList.Add(new ConfigurationDeviceModbus(newDevice, client.CommonSettingsClient.ClientIdentifier));
                    }
                }
                else if (DeviceModelNew.serialLinesConfig.ApplicationProtocolCode == 2 || DeviceModelNew.serialLinesConfig.ApplicationProtocolCode == 4)
                {
                    ErrorModalDialog.ShowErrorMessage("Нельзя добавлять устройства на порт назначенный как сервер");
                }
            }

            SelectedConfig = deviceClientsList.FirstOrDefault();
            RebuildModbusDeviceIDs();
            DeviceView.Refresh();

        }
        /// <summary>
        /// True only when the line exists and its code is not 0, 2, 4 or 6.
        /// </summary>
        bool CheckIsNotServer(byte identificator)
        {
            SerialLinesConfig serInstance = deviceModel.SerialLines.SerialLineConfigs.FirstOrDefault(r => r.InstanceNumber == identificator);
            if (serInstance != null)
            {
                if (serInstance.ApplicationProtocolCode != 0 && serInstance.ApplicationProtocolCode != 2 && serInstance.ApplicationProtocolCode != 4 && serInstance.ApplicationProtocolCode != 6)
                {
                    return true;
                }
            }
            return false;
        }
        public ICommand CheckObjectsInConfigCommand { get; }
        void OnCheckObjectsInConfigCommandExecuted(object p)
        {

            // Iterates DeviceView, so only devices passing the current filter are ticked.
            foreach (var item in DeviceView)
            {
                ((ConfigurationDeviceMain)item).IsChecked = true;
            }
        }
        public ICommand UnCheckObjectsInConfigCommand { get; }
        void OnUnCheckObjectsInConfigCommandExecuted(object p)
        {
            foreach (var item in DeviceView)
            {
                ((ConfigurationDeviceMain)item).IsChecked = false;
            }
        }
        public ICommand CheckObjectsInResultsOfScanCommand { get; }
        void OnCheckObjectsInResultsOfScanCommandExecuted(object p)
        {

            // Ticks only the scan results the current ResultsView filter shows.
            foreach (var item in ResultsView)
            {
                ((ResultsOfScan)item).IsChecked = true;
            }
        }
        public ICommand UnCheckObjectsInResultsOfScanCommand { get; }
        void OnUnCheckObjectsInResultsOfScanCommandExecuted(object p)
        {
            foreach (var item in ResultsView)
            {
                ((ResultsOfScan)item).IsChecked = false;
            }
        }

        public ICommand GetDataCardDataCommand { get; }

        /// <summary>
        /// Toggles the tick of the clicked device and selects it when it is enabled; disabled
        /// devices can be ticked but not opened.
        /// </summary>
        void OnGetDataCardDataCommandExecuted(object p)
        {
            var data = p as ConfigurationDeviceModbus;
            if (data != null)
            {
                data.IsChecked = !data.IsChecked;
                if (data.IsEnabled == true)
                {
                    SelectedConfig = data;
                }
            }
            var data101 = p as ConfigurationDevice101;
            if (data101 != null)
            {
                data101.IsChecked = !data101.IsChecked;
                if (data101.IsEnabled == true)
                {
                    SelectedConfig = data101;
                }
            }
        }

        public ICommand AddAllResultOfScanCommand { get; }
        void OnAddAllResultOfScanCommandExecuted(object p)
        {
        }

        /// <summary>
        /// Fixed choice lists bound to the serial-line and IEC-101 settings combo boxes.
        /// </summary>
        private string[] listModes = { "Off", "Slave", "Master" };
        private uint[] listSpeed = { 9600, 14400, 19200, 28800, 38400, 57600, 115200 };
        private string[] listParity = { "НЕТ", "НЕЧЕТ", "ЧЕТ" };
        private byte[] listStopBit = { 1, 2 };
        private byte[] listBitData = { 7, 8 };
        byte[] listLongAdressCanal = { 1, 2 };
        byte[] listCommonAdressASDU = { 1, 2 };
        byte[] listLongCOT = { 1, 2 };
        byte[] listLongIOA = { 2, 3 };
        public string[] ListModes
        {
            get { return listModes; }
        }
        public uint[] ListSpeed
        {
            get { return listSpeed; }
        }
        public string[] ListParity
        {
            get { return listParity; }
        }
        public byte[] ListStopBit
        {
            get { return listStopBit; }
        }
        public byte[] ListBitData
        {
            get { return listBitData; }
        }
        public byte[] ListLongAdressCanal
        {
            get { return listLongAdressCanal; }
        }
        public byte[] ListCommonAdressASDU
        {
            get { return listCommonAdressASDU; }
        }
        public byte[] ListLongCOT
        {
            get { return listLongCOT; }
        }
        public byte[] ListLongIOA
        {
            get { return listLongIOA; }
        }
        private ObservableCollection<PortsAndRangeOfAdress> portsAndRangeOfAdress =
               new ObservableCollection<PortsAndRangeOfAdress>();
        private ObservableCollection<ResultsOfScan> resultsOfScans = new ObservableCollection<ResultsOfScan>();
        /// <summary>
        /// Order matters here. Events are subscribed first, the demo lists filled, and the commands
        /// created; DeviceModel_ParseConfigComplete then runs once directly, and the two collection
        /// views are created last. Setters that refresh DeviceView, such as SelectedObject, must
        /// not run before its assignment at the end.
        /// </summary>
        public SettingsRs485ModelView()
        {
            settingsRs485Model = new SettingsRs485Model();
            deviceModel.NeedToReBuildIds += ReBuildIds;
            deviceModel.PrepareToExportConfig += DeviceModel_PrepareToExportConfig;
            InitOfflineSettings();
            // Reading DeviceClientsList here builds the wrappers for the configuration DeviceModel
            // already holds.
            SelectedConfig = DeviceClientsList.FirstOrDefault();
            deviceModel.ParseConfigComplete += DeviceModel_ParseConfigComplete;
            ImportCardDataFromBaseFileCommand = new LambdaCommand(OnImportCardDataFromBaseFileExecuted, p => true);
            ImportCardDataCommand = new LambdaCommand(OnImportCardDataCommandExecuted, p => true);
            AddAllInConfigCommand = new LambdaCommand(OnAddAllInConfigCommandCommandExecuted, p => true);
            AddSelectedInConfigCommand = new LambdaCommand(OnAddSelectedInConfigCommandExecuted, p => true);
            CopyCardDataSelectedDeviceCommand = new LambdaCommand(OnCopyCardDataSelectedDeviceCommandExecuted, p => true);
            PasteCardDataSelectedDeviceCommand = new LambdaCommand(OnPasteCardDataSelectedDeviceCommandExecuted, CanPasteCardDataSelectedDeviceCommand);
            PasteCardDataOnPortDeviceCommand = new LambdaCommand(OnPasteCardDataOnPortDeviceCommandExecuted, p => true);
            PasteCardDataOnAllDevicesCommand = new LambdaCommand(OnPasteCardDataOnAllDevicesCommandExecuted, p => true);
            ApplyProtocolAndRangeFilterCommand = new LambdaCommand(OnApplyProtocolAndRangeFilterExecuted, p => true);
            DeleteObjectsInConfigCommand = new LambdaCommand(OnDeleteObjectsInConfinCommandExecuted, p => true);
            ScanPortsCommand = new LambdaCommand(OnScanPortsCommandExecuted, CanExecuteScanPortsCommand);
            CheckObjectsInConfigCommand = new LambdaCommand(OnCheckObjectsInConfigCommandExecuted, p => true);
            UnCheckObjectsInConfigCommand = new LambdaCommand(OnUnCheckObjectsInConfigCommandExecuted, p => true);
            CheckObjectsInResultsOfScanCommand = new LambdaCommand(OnCheckObjectsInResultsOfScanCommandExecuted, p => true);
            UnCheckObjectsInResultsOfScanCommand = new LambdaCommand(OnUnCheckObjectsInResultsOfScanCommandExecuted, p => true);
            AddNewObjectsInConfigCommand = new LambdaCommand(OnAddNewObjectsInConfigCommandExecuted, p => true);
            GetDataCardDataCommand = new LambdaCommand(OnGetDataCardDataCommandExecuted, p => true);
            LostFocusCommand = new LambdaCommand(OnLostFocusCommandExecuted, p => true);
            ChangeCountElementsCommand = new LambdaCommand(OnChangeCountElementsCommandExecuted, CanChangeCountElementsExecute);
            AddTeleInConfigCommand = new LambdaCommand(OnAddTeleInConfigCommandExecuted, p => true);
            DuplicateDeviceCommand = new LambdaCommand(OnDuplicateDeviceCommandExecuted, p => true);
            MultiplySignalsCommand = new LambdaCommand(OnMultiplySignalsCommandExecuted, p => true);
            CopySignalsCommand = new LambdaCommand(OnCopySignalsCommandExecuted, p => true);
            PasteSignalsCommand = new LambdaCommand(OnPasteSignalsCommandExecuted, CanPasteSignalsCommandExecute);
            ApplyFormatForAllSignalsSelectedDeviceCommand = new LambdaCommand(OnApplyFormatForAllSignalsSelectedDeviceCommandExecuted, p => true);
            ApplyFormatForAllSignalsDeviceOnPortCommand = new LambdaCommand(OnApplyFormatForAllSignalsDeviceOnPortCommandExecuted, p => true);
            ApplyFormatForAllSignalsDeviceAllCommand = new LambdaCommand(OnApplyFormatForAllSignalsDeviceAllCommandExecuted, p => true);
            // Runs the handler once without waiting for the event, filling PortsAndRangeOfAdress
            // and the selection from the current configuration.
            DeviceModel_ParseConfigComplete();

            FilterByIncrementCommand = new LambdaCommand(OnFilterByIncrementExecuted, p => true);
            FilterByDecrementCommand = new LambdaCommand(OnFilterByDecrementExecuted, p => true);
            // Default view of ResultsOfScans, sorted by port until a sort command replaces the
            // descriptions.
            ResultsView = CollectionViewSource.GetDefaultView(ResultsOfScans);
            ResultsView.SortDescriptions.Add(
             new SortDescription(nameof(ResultsOfScan.PortNum), ListSortDirection.Ascending));
            ResultsView.Filter = o =>
            {
                var item = (ResultsOfScan)o;

                if (ShowNewOnly && item.IsInConfiguration)
                    return false;

                if (PortNum != 0 && item.PortNum != PortNum)
                    return false;

                if (item.Adress < minValue || item.Adress > maxValue)
                    return false;

                // The ASDU bounds apply only on lines with a code above 2. For a port with no
                // serial line the null-conditional yields null, null > 2 is false, and the ASDU
                // test is skipped.
                if (SerialLines.SerialLineConfigs.FirstOrDefault(r => r.InstanceNumber == item.PortNum)?.ApplicationProtocolCode > 2 &&
                    (item.AdressASDU < minValueASDU || item.AdressASDU > maxValueASDU))
                    return false;

                return true;
            };
            // Both commands only flip ShowNewOnly, whose setter refreshes the view.
            ShowAllResultsSearchCommand = new LambdaCommand(_ => ShowNewOnly = false);
            ShowNewResultsSearchCommand = new LambdaCommand(_ => ShowNewOnly = true);


            // GetDefaultView receives the deviceClientsList instance returned by the getter, the
            // same object later refills reuse.
            DeviceView = CollectionViewSource.GetDefaultView(DeviceClientsList);
            DeviceView.Filter = FilterDevice;
        }
        /// <summary>
        /// The same port and address test as OnApplyProtocolAndRangeFilterExecuted, returned as a
        /// bool.
        /// </summary>
        private bool FilterPredicate(ResultsOfScan item)
        {
            bool portMatch = (PortNum == 0) || (item.PortNum == PortNum);

            bool addressInRange = item.Adress >= minValue && item.Adress <= maxValue;

            return portMatch && addressInRange;
        }

        /// <summary>
        /// Handler for NeedToReBuildIds: clears DeviceModel's next-free-identifier table first, so
        /// the reassignment starts from an empty table. Then every device renumbers its signals,
        /// and the cached client data and used-identifier sets are invalidated.
        /// </summary>
        private void ReBuildIds()
        {
            deviceModel._nextFreeForType.Clear();
            foreach (var item in deviceClientsList)
            {
                item.UpdateSignalIdentifiers();
            }
            deviceModel.ModbusCli.InvalidateCache();
            deviceModel.Iec101Cli.InvalidateCache();
            deviceModel.InvalidateUsedIdentifiers();
        }
        /// <summary>
        /// Before export, each IEC-101 client takes the link settings of its serial line: address
        /// lengths, COT and IOA lengths and poll period. Clients without a line keep their values.
        /// Validation runs only when requested.
        /// </summary>
        private void DeviceModel_PrepareToExportConfig(bool isNeedValidate)
        {
            foreach (var client101 in Iec101Cli.ClientIec101s)
            {
                SerialLinesConfig serInstance = SerialLines.SerialLineConfigs.FirstOrDefault(r => r.InstanceNumber == client101.CommonSettingsClient101.ClientNumber);
                if (serInstance != null)
                {
                    client101.CommonSettingsClient101.ChannelAddressLength = serInstance.ChannelAddressLength;
                    client101.CommonSettingsClient101.CommonAddressLength = serInstance.ASDUAddressLength;
                    client101.CommonSettingsClient101.PollingPeriod = serInstance.GeneralPollPeriodicity;
                    client101.CommonSettingsClient101.COTLength = serInstance.COTLength;
                    client101.CommonSettingsClient101.IOALength = serInstance.IOALength;
                }
            }
            if (isNeedValidate)
                ValidateDevice();
        }

        /// <summary>
        /// Собирает ID сигнала из Modbus элемента конфигурации в переданный словарь
        /// </summary>
        private static void CollectModbusSignalIds(ICardDataElement element, string deviceName,
            Dictionary<uint, List<string>> signalIdMap)
        {
            // TS and TI elements contribute one entry per contained signal; TU and TS2 elements
            // contribute one entry for the element.
            switch (element)
            {
                case TSElement ts:
                    foreach (TeleElementSignal tele in ts.TeleElements)
                        AddSignalIdEntry(signalIdMap, tele.SignalIdentifier, deviceName + " ТС:" + tele.IdentifiersName);
                    break;
                case TIElement ti:
                    foreach (TeleElementI tele in ti.TeleElements)
                        AddSignalIdEntry(signalIdMap, tele.SignalIdentifier, deviceName + " ТИ:" + tele.IdentifiersName);
                    break;
                case TUElement tu:
                    AddSignalIdEntry(signalIdMap, tu.SignalIdentifiers, deviceName + " ТУ:" + tu.IdentifiersNames);
                    break;
                case TS2Element ts2:
                    AddSignalIdEntry(signalIdMap, ts2.SignalIdentifiers, deviceName + " ТС2:" + ts2.IdentifiersNames);
                    break;
            }
        }

        /// <summary>
        /// Собирает ID сигнала из IEC-101 элемента конфигурации в переданный словарь
        /// </summary>
        private static void CollectIec101SignalIds(ICardDataElement element, string deviceName,
            Dictionary<uint, List<string>> signalIdMap)
        {
            // Same collection for IEC-101 elements: per signal for TS and TI data, one entry per
            // TU element.
            switch (element)
            {
                case ElementTSData ts:
                    foreach (TeleElement101 tele in ts.TeleElements)
                        AddSignalIdEntry(signalIdMap, tele.SignalIdentifier, deviceName + " ТС:" + tele.IdentifiersName);
                    break;
                case ElementTIData ti:
                    foreach (TeleElement101 tele in ti.TeleElements)
                        AddSignalIdEntry(signalIdMap, tele.SignalIdentifier, deviceName + " ТИ:" + tele.IdentifiersName);
                    break;
                case ElementTUData tu:
                    AddSignalIdEntry(signalIdMap, tu.SignalId, deviceName + " ТУ:" + tu.Name);
                    break;
            }
        }

        private static void AddSignalIdEntry(Dictionary<uint, List<string>> signalIdMap,
            uint signalId, string description)
        {
            // Identifier 0 is skipped, so elements with identifier 0 never count as duplicates.
            if (signalId == 0) return;
            if (!signalIdMap.TryGetValue(signalId, out List<string>? entry))
            {
                entry = new List<string>();
                signalIdMap[signalId] = entry;
            }
            entry.Add(description);
        }

        /// <summary>
        /// Проверяет устройства на дубликаты имён и адресов.
        /// </summary>
        public void ValidateDevice()
        {
            // Names and addresses are collected into maps whose keys must be unique and whose
            // values list every device using the key. Any key with two or more devices becomes an
            // error block in the report. Example: two Modbus devices at address 5 on the same port
            // produce one block listing both.
            bool hasError = false;
            var sb = new StringBuilder();

            // --- Имена ---
            var namesMap = new Dictionary<string, List<string>>();

            // --- Modbus адреса: порт → адрес → [имена] ---
            var modbusAddrsMap = new Dictionary<string, Dictionary<int, List<string>>>();

            // --- IEC-101 адреса: порт → (адрес, ASDU) → [имена] ---
            var iec101AddrsMap = new Dictionary<string, Dictionary<(int, int), List<string>>>();

            // DeviceClientsList rebuilds the wrappers here, and disabled devices are validated
            // too.
            foreach (var cfg in DeviceClientsList)
            {
                string portName = "";
                int addr = 0;
                int asduAddr = 0;
                string deviceName = "";
                string deviceNameWithInfo = "";

                if (cfg is ConfigurationDeviceModbus modbus)
                {
                    portName = modbus.Port;
                    addr = modbus.DeviceClient.SettingsDevice.DeviceAddress;
                    deviceName = modbus.DeviceClient.SettingsDevice.DeviceName;
                    deviceNameWithInfo = $"Modbus: {deviceName} (адрес {addr}, порт {portName})";

                    // Modbus uniqueness is per port and address; IEC-101 below is per port and the
                    // pair of address and ASDU address.
                    if (!modbusAddrsMap.ContainsKey(portName))
                        modbusAddrsMap[portName] = new Dictionary<int, List<string>>();
                    if (!modbusAddrsMap[portName].ContainsKey(addr))
                        modbusAddrsMap[portName][addr] = new List<string>();
                    modbusAddrsMap[portName][addr].Add(deviceNameWithInfo);
                }
                else if (cfg is ConfigurationDevice101 iec101)
                {
                    portName = iec101.Port;
                    addr = iec101.DeviceClient.DeviceSettings101.DeviceAddress;
                    asduAddr = iec101.DeviceClient.DeviceSettings101.ASDUAddress;
                    deviceName = iec101.DeviceClient.DeviceSettings101.DeviceName;
                    deviceNameWithInfo = $"IEC101: {deviceName} (адрес {addr}, ASDU {asduAddr}, порт {portName})";

                    if (!iec101AddrsMap.ContainsKey(portName))
                        iec101AddrsMap[portName] = new Dictionary<(int, int), List<string>>();
                    var key = (addr, asduAddr);
                    if (!iec101AddrsMap[portName].ContainsKey(key))
                        iec101AddrsMap[portName][key] = new List<string>();
                    iec101AddrsMap[portName][key].Add(deviceNameWithInfo);
                }
                else continue;

                // Имена — разные типы устройств должны быть уникальны
                if (!namesMap.ContainsKey(deviceName))
                    namesMap[deviceName] = new List<string>();
                // Names are collected across both protocols, so a Modbus and an IEC-101 device may
                // not share a name.
                namesMap[deviceName].Add(deviceNameWithInfo);
            }

            // --- Сообщения об ошибках ---
            foreach (var kv in namesMap)
            {
                if (kv.Value.Count > 1)
                {
                    hasError = true;
                    sb.AppendLine($"Повторяющееся имя \"{kv.Key}\" (имена должны быть уникальны среди всех устройств):");
                    foreach (var d in kv.Value)
                        sb.AppendLine($"  {d}");
                    sb.AppendLine();
                }
            }

            foreach (var kv in modbusAddrsMap)
            {
                foreach (var addrKv in kv.Value)
                {
                    if (addrKv.Value.Count > 1)
                    {
                        hasError = true;
                        sb.AppendLine($"Порт \"{kv.Key}\" — повторяющийся адрес {addrKv.Key}:");
                        foreach (var d in addrKv.Value)
                            sb.AppendLine($"  {d}");
                        sb.AppendLine();
                    }
                }
            }

            foreach (var kv in iec101AddrsMap)
            {
                foreach (var addrKv in kv.Value)
                {
                    if (addrKv.Value.Count > 1)
                    {
                        hasError = true;
                        sb.AppendLine($"Порт \"{kv.Key}\" — адрес {addrKv.Key.Item1}, ASDU {addrKv.Key.Item2} повторяется:");
                        foreach (var d in addrKv.Value)
                            sb.AppendLine($"  {d}");
                        sb.AppendLine();
                    }
                }
            }

            // --- Проверка уникальности ID сигналов по всем устройствам ---
            var signalIdMap = new Dictionary<uint, List<string>>();

            // Signal identifiers are gathered across every device of both protocols into one map.
            foreach (var cfg in DeviceClientsList)
            {
                if (cfg is ConfigurationDeviceModbus modbusCfg)
                {
                    string deviceName = modbusCfg.DeviceClient.SettingsDevice.DeviceName;
                    foreach (var item in modbusCfg.DeviceClient.CardData.ElementCardDataList)
                    {
                        CollectModbusSignalIds(item, deviceName, signalIdMap);
                    }
                }
                else if (cfg is ConfigurationDevice101 iec101Cfg)
                {
                    string deviceName = iec101Cfg.DeviceClient.DeviceSettings101.DeviceName;
                    foreach (var item in iec101Cfg.DeviceClient.CardDataElements)
                    {
                        CollectIec101SignalIds(item, deviceName, signalIdMap);
                    }
                }
            }

            foreach (var kv in signalIdMap)
            {
                if (kv.Value.Count > 1)
                {
                    // Repeated identifiers are only logged as warnings and do not set hasError. X8
                    // prints eight hex digits, e.g. 42 becomes 0000002A.
                    deviceModel.Logger.Warn($"Повторяющийся идентификатор сигнала {kv.Key:X8}:");
                    foreach (var d in kv.Value)
                        deviceModel.Logger.Warn($"  {d}");
                }
            }

            if (hasError)
            {
                var errorMsg = $"Обнаружены ошибки в конфигурации устройств:\n\n{sb}";
                // The error is recorded in DeviceModel before the dialog opens.
                deviceModel.SetErrorByPrepareToExport();
                ErrorModalDialog.ShowExtendedErrorMessage(errorMsg);
            }
        }
        /// <summary>
        /// Handler for ParseConfigComplete: recreates one port row per serial line, selects the
        /// first device, rebuilds IDs, then raises PropertyChanged with a null name, which WPF
        /// treats as every property having changed.
        /// </summary>
        private void DeviceModel_ParseConfigComplete()
        {
            PortsAndRangeOfAdress.Clear();
            foreach (SerialLinesConfig item in deviceModel.SerialLines.SerialLineConfigs)
            {
                PortsAndRangeOfAdress newPortsAndRange = new PortsAndRangeOfAdress(item.InstanceNumber, item);
                PortsAndRangeOfAdress.Add(newPortsAndRange);
            }
            SelectedConfig = DeviceClientsList.FirstOrDefault();
            RebuildModbusDeviceIDs();
            NotifyPropertyChanged(null);
        }
        /// <summary>
        /// Refreshes every port row and asks bindings to re-read DeviceClientsList, whose getter
        /// rebuilds the wrappers, and SelectedConfig.
        /// </summary>
        public void UpdateDataPortsAndRange()
        {
            foreach (var item in PortsAndRangeOfAdress)
            {
                item.UpdateData();
            }
            NotifyPropertyChanged("DeviceClientsList");
            NotifyPropertyChanged("SelectedConfig");
        }
        /// <summary>
        /// Makes bindings re-read the object-name list, the port filter choices and the device port
        /// filter.
        /// </summary>
        public void UpdateListObjectsDevice()
        {
            NotifyPropertyChanged("ObjectsDevice");
            NotifyPropertyChanged("ListFilterProtocols");
            NotifyPropertyChanged("PortNumDevice");
        }
        #endregion

        #region Создание демо

        /// <summary>
        /// Fills RS485Settings, SettingsIEC101 and ConfigurationList with fixed demo rows,
        /// replacing any previous contents through the notifying setters.
        /// </summary>
        public void InitOfflineSettings()
        {
            RS485Settings = new ObservableCollection<ListDataRS485>()
            {
                new ListDataRS485("RS-485-1", "Master", "Modbus-RTU", "57600", "НЕТ", "1", "8", "0", "1000","0", "300","1001"),
                new ListDataRS485("RS-485-2", "Master", "IEC-101", "57600", "ЧЕТ", "2", "8", "0", "1000", "0", "300","1001"),
                new ListDataRS485("RS-485-3", "Master", "Modbus-RTU", "57600", "НЕТ", "1", "7", "0", "1000", "0", "300","1001"),
                new ListDataRS485("RS-485-4", "Master", "Modbus-RTU", "57600", "НЕТ", "2", "8", "0", "1000", "0", "300","1001"),
                new ListDataRS485("RS-485-5", "Master", "Modbus-RTU", "57600", "НЕТ", "2", "8", "0", "1000", "0", "300","1001"),
                new ListDataRS485("RS-485-6", "Master", "Modbus-RTU", "57600", "НЕТ", "1", "8", "0", "1000", "0", "300","1001"),
    };
            SettingsIEC101 = new ObservableCollection<SettingsIEC101>()
            {
                new SettingsIEC101("Off", "Не выбрано", "Не выбрано", "Не выбрано", "", "", ""),
                new SettingsIEC101("1", "1", "1", "2", "", "", "100"),
                new SettingsIEC101("1", "1", "1", "2", "3","№1", "300"),
                new SettingsIEC101("1", "1", "1", "2", "2", "", "700"),
                new SettingsIEC101("1", "1", "1", "2", "2", "", "300"),
                new SettingsIEC101("1", "1", "1", "2", "2", "№3", "400"),
            };
            ConfigurationList = new ObservableCollection<ConfigurationRSDevice>()
            {
                new ConfigurationRSDevice("RS-485-1(RTU)", 1, "BB-6kB T1", "Лютик", "Modbus-RTU"),
                new ConfigurationRSDevice("RS-485-2(RTU)", 2, "СВ-6кВ", "Лютик", "Modbus-RTU"),
                new ConfigurationRSDevice("RS-485-3(RTU)", 3, "ОЛ-6кВ яч. 9", "Алтей-БЗП", "Modbus-RTU"),
                new ConfigurationRSDevice("RS-485-4(RTU)", 4, "BB-6kB T1", "Лютик","Modbus-RTU"),
                new ConfigurationRSDevice("RS-485-5(RTU)", 5, "BB-6kB T1", "Лютик","Modbus-RTU"),
                new ConfigurationRSDevice("RS-485-6(RTU)", 6, "BB-6kB T1", "Лютик", "Modbus-RTU"),
                new ConfigurationRSDevice("RS-485-7(RTU)", 7, "BB-6kB T1", "Лютик", "Modbus-RTU"),
                new ConfigurationRSDevice("RS-485-8(IEC)", 8, "BB-6kB T1", "Лютик", "IEC-101"),
                new ConfigurationRSDevice("RS-485-9(RTU)", 9, "BB-6kB T1", "Лютик", "Modbus-RTU"),
            };
            // TimeOffset is 3 * 60 * 60 = 10800 seconds.
            var fileHistory = new EventMessageElement()
            {
                TimeOffset = 3 * 60 * 60,
                Timestamp = 1730283256566250
            };
            var date = fileHistory.DateTimestr;
        }
        #endregion

        public void AddNewDeviceToConfig()
        {
        }
    }
}
