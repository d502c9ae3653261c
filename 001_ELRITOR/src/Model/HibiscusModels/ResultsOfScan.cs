/*
 * Represents one device found by a scan: its serial port number, slave address, ASDU address and
 * device id, together with check, visibility and in-configuration flags for the view. The port
 * name and the combined address/device label are derived on every read. Port looks up the
 * DeviceModel from GetInstans, and the label maps DeviceID through the DeviceIds enum description.
 * Setters also raise notifications for the derived properties that depend on them.
 */
using Configuration.Sections;
using DeviceConfiguration.Sections;
using Helpers;
using System.Linq;
using System.Windows;

namespace ELRITOR.Model.HibiscusModels
{
    public class ResultsOfScan : Notifier
    {
        private bool isChecked;
        private Visibility isVisible;
        private bool isInConfiguration;
        private string port;
        private byte portNum;
        private ushort adress;
        private ushort adressASDU;
        private ushort deviceID;
        /// <summary>
        /// Fetched through GetInstans each time it is read, rather than kept in a field.
        /// </summary>
        private DeviceModel model => DeviceModel.GetInstans();

        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                isChecked = value;
                NotifyPropertyChanged("IsChecked");
            }
        }

        public Visibility IsVisible
        {
            get { return isVisible; }
            set
            {
                isVisible = value;
                NotifyPropertyChanged("IsVisible");
            }
        }
        public bool IsInConfiguration
        {
            get { return isInConfiguration; }
            set
            {
                isInConfiguration = value;
                NotifyPropertyChanged("IsInConfiguration");
            }
        }

        public string Port
        {
            // Finds the serial line config whose InstanceNumber equals PortNum and returns its
            // Name.
            get { return model.SerialLines.SerialLineConfigs.FirstOrDefault(r => r.InstanceNumber == PortNum).Name; }
        }
        public byte PortNum
        {
            get { return portNum; }
            set
            {
                portNum = value;
                // Port depends on PortNum, so both names are notified.
                NotifyPropertyChanged("Port");
                NotifyPropertyChanged("PortNum");
            }
        }
        public ushort Adress
        {
            get { return adress; }
            set
            {
                adress = value;
                NotifyPropertyChanged("Adress");
                // Each setter that feeds AddressAndNameDevice notifies it as well, so a bound
                // label updates without a separate refresh.
                NotifyPropertyChanged("AddressAndNameDevice");
            }
        }
        public ushort AdressASDU
        {
            get { return adressASDU; }
            set
            {
                adressASDU = value;
                NotifyPropertyChanged("AdressASDU");
                NotifyPropertyChanged("AddressAndNameDevice");
            }
        }
        public ushort DeviceID
        {
            get { return deviceID; }
            set
            {
                deviceID = value;
                NotifyPropertyChanged("DeviceID");
                NotifyPropertyChanged("AddressAndNameDevice");
            }
        }
        public string AddressAndNameDevice
        {
            // For Adress 5, the result is "5 (…)" with the DeviceIds description of DeviceID
            // inside the parentheses. This getter reads only Adress and DeviceID, not AdressASDU.
            get { return $"{Adress} ({((DeviceIds)DeviceID).GetDescription()})"; }
        }

        public ResultsOfScan(byte portNum, ushort adress, ushort adressASDU, ushort deviceID)
        {
            // The values are assigned through the setters, so the notifications fire during
            // construction.
            this.PortNum = portNum;
            this.Adress = adress;
            this.AdressASDU = adressASDU;
            this.DeviceID = deviceID;
        }
    }
}
