/*
 * Holds one LAN channel's editable connection settings: the chosen interface and protocol, port,
 * address, keep-alive with its period, and three more flags. Each setter stores the value and then
 * passes the property's name to NotifyPropertyChanged, and the constructor assigns through these
 * same setters. Two arrays supply the fixed choices for the interface and protocol selectors.
 */
namespace ELRITOR.Model.AdditionalModels.SettingsModels
{
    public class AskLan : Notifier
    {       
        /// <summary>
        /// These arrays are the choice lists, while NameInterfaces and Protocol hold the picked
        /// entry. No setter checks that the picked string is one of these entries.
        /// </summary>
        private string[] nameInterfacesList = new string[] { "LAN1", "LAN2", "LAN3", "LAN4" };
        private string[] protocolList = new string[] { "Modbus-TCP", "IEC-104", "IEC-61850", "Прозрачный канал" };
        private string nameInterfaces;
        private string protocol;
        private int port;
        private string ip;
        private bool isKeepAlive;
        private int period;
        private bool isSettingUSPD = false;
        private bool isTeleControl;
        private bool isSync;

        /// <summary>
        /// Notification names are string literals, so renaming a property without its string leaves
        /// the two out of step.
        /// </summary>
        public string NameInterfaces
        {
            get => nameInterfaces;
            set
            {
                nameInterfaces = value;
                NotifyPropertyChanged("NameInterfaces");
            }
        }
        /// <summary>
        /// Получить список канала LAN1..4
        /// </summary>
        public string[] NameInterfacesList { get => nameInterfacesList; set
            {
                nameInterfacesList = value;
                NotifyPropertyChanged("NameInterfacesList");
            } 
}
     
        public string Protocol
        {
            get => protocol;
            set
            { 
                protocol = value;
                NotifyPropertyChanged("Protocol");
            }
        }
        /// <summary>
        /// Получить протоколы
        /// </summary>
        public string[] ProtocolList { 
        get => protocolList;
         set {
                protocolList = value;
                NotifyPropertyChanged("ProtocolList");
            }
        }

        /// <summary>
        /// The port is stored as given, with no range check, so zero, negative values or values
        /// above 65535 pass through.
        /// </summary>
        public int Port
        {
            get => port;
            set
            { 
                port = value;
                NotifyPropertyChanged("Port"); 
            }
        }

        /// <summary>
        /// The address is kept as raw text: nothing here parses or validates it, and null is
        /// accepted.
        /// </summary>
        public string Ip
        {
            get => ip;
            set
            {
                ip = value;
                NotifyPropertyChanged("Ip");
            }
        }

        public bool IsKeepAlive
        {
            get => isKeepAlive;
            set
            {
                
                    isKeepAlive = value;
                NotifyPropertyChanged("IsKeepAlive");
                
            }
        }

        /// <summary>
        /// The period is independent of IsKeepAlive. Setting a period does not turn keep-alive on,
        /// and no unit or range is enforced here.
        /// </summary>
        public int Period
        {
            get => period;
            set { 
                period = value;
                NotifyPropertyChanged("Period");
            }
        }

        /// <summary>
        /// The false initialiser never survives, because the constructor assigns every property
        /// from its arguments.
        /// </summary>
        public bool IsSettingUSPD
        {
            get => isSettingUSPD;
            set
            { 
                isSettingUSPD = value;
                NotifyPropertyChanged("IsSettingUSPD");
            }
        }

        public bool IsTeleControl
        {
            get => isTeleControl;
            set
            { 
                isTeleControl = value;
                NotifyPropertyChanged("IsTeleControl");
            }
        }

        public bool IsSync
        {
            get => isSync;
            set
            { 
                isSync = value;
                NotifyPropertyChanged("IsSync");
            }
        }
        /// <summary>
        /// Assigns through the setters rather than the fields, so all nine assignments raise a
        /// notification while the object is still being built, before outside code holds a
        /// reference.
        /// </summary>
        public AskLan(string nameInterfaces, string protocol, int port, string ip, bool isKeepAlive, int period, bool isSettingUSPD, bool isTeleControl, bool isSync)
        {
            this.NameInterfaces = nameInterfaces;
            this.Protocol = protocol;
            this.Port = port;
            this.Ip = ip;
            this.IsKeepAlive = isKeepAlive;
            this.Period = period;
            this.IsSettingUSPD = isSettingUSPD;
            this.IsTeleControl = isTeleControl;
            this.IsSync = isSync;
            
        }
    }
}
