/*
 * Holds the editable memory card of one device on a serial line: its identity (port, address,
 * object, device, protocol) and its lists of telesignals, measurements and telecontrol operations.
 * It also keeps a pair of lists for moving scanned values into the configuration. The constructor
 * fills each list with starter entries and chooses the IEC-101 or the Modbus operation list from
 * the protocol text. The three commands then move scan results into ConfigOfScanWindowList or
 * append new entries. After every add through AddTeleInConfigCommand, the shared DeviceModel is
 * asked to recount its signals.
 */
using ELRITOR.Command;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace ELRITOR.Model.HibiscusModels
{
    public class ConfigurationRSDevice : Notifier
    {
        /// <summary>
        /// Fetched through GetInstans on each use.
        /// </summary>
        private DeviceModel model => DeviceModel.GetInstans();
        private bool isChecked;
        public bool IsCheckedConfig
        {
            get { return isChecked; }
            set
            {
                isChecked = value;
                NotifyPropertyChanged("IsCheckedConfig");
            }
        }

        private string port;
        public string Port
        {
            get { return port; }
            set
            {
                port = value;
                NotifyPropertyChanged("Port");
            }
        }

        private int adress;
        public int Adress
        {
            get { return adress; }
            set
            {
                adress = value;
                NotifyPropertyChanged("Adress");
            }
        }

        private string objectConf;
        public string ObjectConf
        {
            get { return objectConf; }
            set
            {
                objectConf = value;
                NotifyPropertyChanged("ObjectConf");
            }
        }

        private string device;
        public string Device
        {
            get { return device; }
            set
            {
                device = value;
                NotifyPropertyChanged("Device");
            }
        }

        private string protocol;
        public string Protocol
        {
            get { return protocol; }
            set
            {
                protocol = value;
                NotifyPropertyChanged("Protocol");
            }
        }

        public string NameCardData
        {
            // Computed on every read. For Device "D", ObjectConf "O", Protocol "IEC-101" and
            // Adress 3, it gives "Карта памяти D O - IEC-101 (3)".
            get { return $"Карта памяти {Device} {ObjectConf} - {Protocol} ({Adress})"; }
        }


        private ObservableCollection<TeleSignal> teleSignals;
        public ObservableCollection<TeleSignal> TeleSignals
        {
            get { return teleSignals; }
            set
            {
                teleSignals = value;
                NotifyPropertyChanged("TeleSignals");
            }
        }

        private ObservableCollection<TeleMeasure> teleMeasureList;
        public ObservableCollection<TeleMeasure> TeleMeasureList
        {
            get { return teleMeasureList; }
            set
            {
                teleMeasureList = value;
                NotifyPropertyChanged("TeleMeasureList");
            }
        }
        private ObservableCollection<TeleOperation> teleOperationList;
        public ObservableCollection<TeleOperation> TeleOperationList
        {
            get { return teleOperationList; }
            set
            {
                teleOperationList = value;
                NotifyPropertyChanged("TeleOperationList");
            }
        }

        private ObservableCollection<TeleOperationModbus> teleOperationModbusList;

        public ObservableCollection<TeleOperationModbus> TeleOperationModbusList
        {
            get { return teleOperationModbusList; }
            set
            {
                teleOperationModbusList = value;
                NotifyPropertyChanged("TeleOperationModbusList");
            }
        }
        private ObservableCollection<ResultOfScanWindow> resultOfScanWindowList;
        public ObservableCollection<ResultOfScanWindow> ResultOfScanWindowList
        {
            get { return resultOfScanWindowList; }
            set
            {
                resultOfScanWindowList = value;
                NotifyPropertyChanged("ResultOfScanWindowList");
            }
        }

        private ObservableCollection<ResultOfScanWindow> configOfScanWindowList;
        public ObservableCollection<ResultOfScanWindow> ConfigOfScanWindowList
        {
            get { return configOfScanWindowList; }
            set
            {
                configOfScanWindowList = value;
                NotifyPropertyChanged("ConfigOfScanWindowList");
            }
        }
        public ICommand OnAddSelectedInConfigCommand { get; }
        private void OnAddSelectedInConfigCommandExecuted(object p)
        {
            // Checked results are added to the config list while the source list is only read, not
            // modified, during the loop.
            foreach(var result in ResultOfScanWindowList)
            {
                if (result.IsCheckedResult)
                {
                    // Every moved result gets the fixed ValueName "Ia".
                    result.ValueName = "Ia";
                    ConfigOfScanWindowList.Add(result);
                }
            }
            // The unchecked items are rebuilt into a new collection rather than removed in place,
            // so nothing mutates the list that was just enumerated. Views bound to the old
            // collection switch over through the property notification.
            ResultOfScanWindowList = new ObservableCollection<ResultOfScanWindow>(ResultOfScanWindowList.Where(r => r.IsCheckedResult == false));

        }
        public ICommand OnAddAllInConfigCommand { get; }
        /// <summary>
        /// Moves every result, checked or not, and then empties the source in place. The same
        /// collection instance is kept.
        /// </summary>
        private void OnAddAllInConfigCommandExecuted(object p)
        {
            foreach (var result in ResultOfScanWindowList)
            {
                result.ValueName = "Ia";
                ConfigOfScanWindowList.Add(result);
            }
            ResultOfScanWindowList.Clear();
        }
        public ICommand AddTeleInConfigCommand { get; }
        private void OnAddTeleInConfigCommandExecuted(object p)
        {
            // The command parameter is a string code. A non-numeric string parses to 0 and falls
            // to default, where nothing is added. A parameter that is not a string is ignored
            // completely.
            if(p is string item)
            {
                int.TryParse(item, out int itemNum);
                switch (itemNum)
                {
                    case 1:
                        // New entries start at address 0. Entries made by the constructor start at
                        // 1 for signals and 12 for measurements.
                        TeleSignals.Add(new TeleSignal(0));
                        break;
                    case 2:
                        TeleMeasureList.Add(new TeleMeasure(0));
                        break;
                    case 3:
                        // The constructor creates exactly one of the two operation lists, so this
                        // picks the list that matches the device's protocol.
                        if(TeleOperationList != null)
                        {
                            TeleOperationList.Add(new TeleOperation(0,"Откл Q", "45:C_SC_N", "Короткий импульс"));
                        }
                        else if(TeleOperationModbusList != null)
                        {
                            TeleOperationModbusList.Add(new TeleOperationModbus(10, "Вкл Q", "05 - Force Single Coil", "0.1", "1", "0"));
                        }
                        break;
                    case 4:
                        break;
                    default:
                        break;
                }
                // Runs for every string parameter, including codes 4, 0 and others that added
                // nothing.
                model.UpdateCountActualSignalsCount();
            }
        }

        public ConfigurationRSDevice(string port, int adress, string objectConf, string device, string protocol)
        {
            Port = port;
            Adress = adress;
            ObjectConf = objectConf;
            Device = device;
            Protocol = protocol;
            TeleSignals = new ObservableCollection<TeleSignal>() { new TeleSignal(1) };
            TeleMeasureList = new ObservableCollection<TeleMeasure>() { new TeleMeasure(12) };
            
            // Only the exact text "IEC-101" selects the IEC-101 operation list. Any other protocol
            // text gets the Modbus list, and the other list stays null.
            if (protocol == "IEC-101")
            {
                TeleOperationList = new ObservableCollection<TeleOperation>()
                {
                    new TeleOperation(10, "Вкл Q","45:C_SC_N", "Не определена"),
                    new TeleOperation(11, "Откл Q","45:C_SC_N", "Короткий импульс"),
                };
            }
            else
            {
                TeleOperationModbusList = new ObservableCollection<TeleOperationModbus>()
                {
                    new TeleOperationModbus(10, "Вкл Q", "05 - Force Single Coil", "0.1", "1", "0"),
                    new TeleOperationModbus(11, "Откл Q", "05 - Force Single Coil", "0.1", "00 03", "00 00"),
                };
            }
            
            // Starter scan results with fixed addresses and values. The last two entries are
            // identical.
            ResultOfScanWindowList = new ObservableCollection<ResultOfScanWindow>() 
            { 
                new ResultOfScanWindow(1, 0, ""),
                new ResultOfScanWindow(2, 0, ""),
                new ResultOfScanWindow(3, 1, ""),
                new ResultOfScanWindow(4, 0, ""),
                new ResultOfScanWindow(12, 4.56f, ""),
                new ResultOfScanWindow(14, 4.44f, ""),
                new ResultOfScanWindow(14, 4.44f, ""),
            };
            ConfigOfScanWindowList = new ObservableCollection<ResultOfScanWindow>();
            // The commands are created last, after every list they touch already exists.
            OnAddSelectedInConfigCommand = new LambdaCommand(OnAddSelectedInConfigCommandExecuted);
            OnAddAllInConfigCommand = new LambdaCommand(OnAddAllInConfigCommandExecuted);
            AddTeleInConfigCommand = new LambdaCommand(OnAddTeleInConfigCommandExecuted);
        }
    }

}
