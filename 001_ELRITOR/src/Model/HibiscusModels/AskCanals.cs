/*
 * Describes network channel settings for the device. Each AskCanals entry names a channel and
 * holds one AskLan, for the interface, protocol and connection options, and one SettingsIEC104,
 * for a server name and link parameters. All properties store values as given and raise a change
 * notification on every assignment, with no range or format checks. The option lists that feed
 * selection controls are fixed arrays created per instance, but their setters allow replacing
 * them.
 */
using ELRITOR.Command;
using ELRITOR.Helpers;
using System.Windows;
using Configuration.Sections;
using DeviceConfiguration.Sections;
using System.Windows.Threading;
using Helpers;
using System.Net.Http;
using NLog;
using System.Windows.Controls;
using System.Management;
using System.Xml.Serialization;
using System.Linq.Expressions;

namespace ELRITOR.Model.HibiscusModels
{
    /// <summary>
    /// Groups one channel's name with its connection and IEC 104 settings objects. Both are held by
    /// reference, so edits made through either side are shared.
    /// </summary>
    public class AskCanals : Notifier
    {
        private string canalName;
        public string CanalName
        {
            get { return canalName; }
            set
            {
                canalName = value;
                NotifyPropertyChanged();
            }
        }

        private AskLan askLan;
        public AskLan AskLan
        {
            get { return askLan; }
            set
            {
                askLan = value;
                NotifyPropertyChanged();
            }
        }


        private SettingsIEC104 settingsIEC;
        public SettingsIEC104 SettingsIEC
        {
            get { return settingsIEC; }
            set
            {
                settingsIEC = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Argument order: connection settings first, IEC 104 settings second, channel name last.
        /// </summary>
        public AskCanals(AskLan askLan, SettingsIEC104 settingsIEC104, string canalName)
        {
            CanalName = canalName;
            this.AskLan = askLan;
            SettingsIEC = settingsIEC104;
        }
    }

    /// <summary>
    /// Connection settings of one channel. The arrays offer interface and protocol choices, while
    /// the chosen values are free strings that are not checked against them.
    /// </summary>
    public class AskLan : Notifier
    {
        /// <summary>
        /// Fixed interface choices; each instance gets its own array.
        /// </summary>
        private string[] nameInterfacesList = { "LAN1", "LAN2", "LAN3", "LAN4" };
        private string nameInterfaces;
        public string NameInterfaces
        {
            get { return nameInterfaces; }
            set
            {
                nameInterfaces = value;
                NotifyPropertyChanged();
            }
        }

        public string[] NameInterfacesList
        {
            get { return nameInterfacesList; }
            set
            {
                nameInterfacesList = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Fixed protocol choices; the last entry reads "transparent channel".
        /// </summary>
        private string[] protocolList = { "Modbus-TCP", "IEC-104", "IEC-61850", "Прозрачный канал" };
        private string protocol;
        public string Protocol
        {
            get { return protocol; }
            set
            {
                protocol = value;
                NotifyPropertyChanged();
            }
        }

        public string[] ProtocolList
        {
            get { return protocolList; }
            set
            {
                protocolList = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Port, Ip and Period are stored as given, with no format or range checks.
        /// </summary>
        private int port;
        public int Port
        {
            get { return port; }
            set
            {
                port = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Kept as a string and never parsed here.
        /// </summary>
        private string ip;
        public string Ip
        {
            get { return ip; }
            set
            {
                ip = value;
                NotifyPropertyChanged();
            }
        }


        private bool isKeepAlive;
        public bool IsKeepAlive
        {
            get { return isKeepAlive; }
            set
            {
                isKeepAlive = value;
                NotifyPropertyChanged();
            }
        }

        private int period;
        public int Period
        {
            get { return period; }
            set
            {
                period = value;
                NotifyPropertyChanged();
            }
        }

        private bool isSettingUSPD;
        public bool IsSettingUSPD
        {
            get { return isSettingUSPD; }
            set
            {
                isSettingUSPD = value;
                NotifyPropertyChanged();
            }
        }

        private bool isTeleControl;
        public bool IsTeleControl
        {
            get { return isTeleControl; }
            set
            {
                isTeleControl = value;
                NotifyPropertyChanged();
            }
        }

        private bool isSync;
        public bool IsSync
        {
            get { return isSync; }
            set
            {
                isSync = value;
                NotifyPropertyChanged();
            }
        }
        /// <summary>
        /// Arguments are assigned in order through the setters, so each one raises a notification.
        /// </summary>
        public AskLan(string nameInterfaces, string protocol, int port, string ip, bool isKeepAlive, int period, bool isSettingUSPD,
            bool isTeleControl, bool isSync)
        {
            NameInterfaces = nameInterfaces;
            Protocol = protocol;
            Port = port;
            Ip = ip;
            IsKeepAlive = isKeepAlive;
            Period = period;
            IsSettingUSPD = isSettingUSPD;
            IsTeleControl = isTeleControl;
            IsSync = isSync;
        }
    }
    
    /// <summary>
    /// IEC 104 parameters for one server slot: a server name plus five integers K, W, T1, T2 and
    /// T3, each stored as given with no range check and no check against one another.
    /// </summary>
    public class SettingsIEC104: Notifier
    {
        /// <summary>
        /// Four fixed server names; NameServer is a free string not tied to them.
        /// </summary>
        private string[] nameServerList = { "Сервер №1", "Сервер №2", "Сервер №3", "Сервер №4" };
        private string nameServer;
        public string NameServer
        {
            get { return nameServer; }
            set
            {
                nameServer = value; NotifyPropertyChanged();
            }
        }

        public string[] NameServerList
        {
            get { return nameServerList; }
            set
            {
                nameServerList = value; NotifyPropertyChanged();
            }
        }

        private int k;
        public int K
        {
            get { return k; }
            set
            {
                k = value; NotifyPropertyChanged();
            }
        }

        private int w;
        public int W
        {
            get { return w; }
            set
            {
                w = value; NotifyPropertyChanged();
            }
        }

        private int t1;
        public int T1
        {
            get { return t1; }
            set
            {
                t1 = value; NotifyPropertyChanged();
            }
        }
        private int t2;
        public int T2
        {
            get { return t2; }
            set
            {
                t2 = value; NotifyPropertyChanged();
            }
        }
        private int t3;
        public int T3
        {
            get { return t3; }
            set
            {
                t3 = value; NotifyPropertyChanged();
            }
        }
        /// <summary>
        /// Arguments map one to one onto the properties, in declared order.
        /// </summary>
        public SettingsIEC104(string nameServer, int k, int w, int t1, int t2, int t3)
        {
            NameServer = nameServer;
            K = k;
            W = w;
            T1 = t1;
            T2 = t2;
            T3 = t3;
        }
    }

}
