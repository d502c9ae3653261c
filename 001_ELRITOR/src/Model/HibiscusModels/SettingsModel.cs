/*
 * Holds bindable settings for serial lines and for IEC-101 link parameters, and declares an empty
 * internal SettingsModel. Each settings class pairs static option arrays, shared by every instance
 * and offered for selection, with string properties that hold the chosen value. Every setter
 * stores the value and raises a change notification so the bound view refreshes. The constructors
 * assign through the properties rather than the fields, so the notifications also fire during
 * construction. Values are kept as display text and are never checked against the option arrays,
 * so any string is accepted.
 */
using Configuration;
using Configuration.Sections;
using Helpers;

namespace ELRITOR.Model.HibiscusModels
{
    /// <summary>
    /// Internal class with no state, used only through its empty constructor.
    /// </summary>
    class SettingsModel
    {
        public SettingsModel()
        {

        }
    }

    /// <summary>
    /// One serial line entry: its mode, protocol, framing and timing values, plus a TCP port, all
    /// stored as strings.
    /// </summary>
    public class ListDataRS485 : Notifier
    {
        private string name;

        /// <summary>
        /// The static option arrays are shared by every ListDataRS485. Changing an element in one
        /// array would change the choices offered by every line.
        /// </summary>
        private static string[] listModes = { "Off", "Slave", "Master" };
        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                NotifyPropertyChanged("Name");
            }
        }

        public string[] ListModes
        {
            get { return listModes; }
        }
        private string mode;
        public string Mode
        {
            get { return mode; }
            set
            {
                mode = value;
                NotifyPropertyChanged("Mode");
            }
        }
        private static string[] listProtocols = { "IEC-101", "Modbus-RTU" };
        public string[] ListProtocols
        {
            get { return listProtocols; }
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
        /// <summary>
        /// Baud rate choices, kept as text. Speed holds the chosen entry and is not converted to a
        /// number here.
        /// </summary>
        private static string[] listSpeed = { "9600", "14400", "19200", "28800", "38400", "57600", "115200" };
        public string[] ListSpeed
        {
            get { return listSpeed; }
        }
        private string speed;
        public string Speed
        {
            get { return speed; }
            set
            {
                speed = value;
                NotifyPropertyChanged("Speed");
            }
        }

        /// <summary>
        /// Parity choices are stored in Russian display text, and Parity keeps the chosen text
        /// unchanged.
        /// </summary>
        private static string[] listParity = { "НЕТ", "ЧЕТ", "НЕЧЕТ" };
        public string[] ListParity
        {
            get { return listParity; }
        }
        private string parity;
        public string Parity
        {
            get { return parity; }
            set
            {
                parity = value;
                NotifyPropertyChanged("Parity");
            }
        }
        private static string[] listStopBit = { "1", "2" };
        public string[] ListStopBit
        {
            get { return listStopBit; }
        }
        private string stopBit;
        public string StopBit
        {
            get { return stopBit; }
            set
            {
                stopBit = value;
                NotifyPropertyChanged("StopBit");
            }
        }
        private static string[] listBitData = { "7", "8" };
        public string[] ListBitData
        {
            get { return listBitData; }
        }
        private string bitData;
        public string BitData
        {
            get { return bitData; }
            set
            {
                bitData = value;
                NotifyPropertyChanged("BitData");
            }
        }
        /// <summary>
        /// DelayTransitionAfter, TimeOutWait, DelayTransition, Period and TCPPort have no option
        /// list. They take free text with no parsing or range check.
        /// </summary>
        private string delayTransitionAfter;
        public string DelayTransitionAfter
        {
            get { return delayTransitionAfter; }
            set
            {
                delayTransitionAfter = value;
                NotifyPropertyChanged("DelayTransitionAfter");
            }
        }
        private string timeOutWait;
        public string TimeOutWait
        {
            get { return timeOutWait; }
            set
            {
                timeOutWait = value;
                NotifyPropertyChanged("TimeOutWait");
            }
        }
        private string delayTransition;
        public string DelayTransition
        {
            get { return delayTransition; }
            set
            {
                delayTransition = value;
                NotifyPropertyChanged("DelayTransition");
            }
        }

        private string period;
        public string Period
        {
            get { return period; }
            set
            {
                period = value;
                NotifyPropertyChanged("Period");
            }
        }
        private string tcpPort;
        public string TCPPort
        {
            get { return tcpPort; }
            set
            {
                tcpPort = value;
                NotifyPropertyChanged("TCPPort");
            }
        }

        /// <summary>
        /// Every argument is stored as given, including null. The order of the parameters must
        /// match the property order below, because they are all strings and a swapped argument
        /// would still compile.
        /// </summary>
        public ListDataRS485(string name, string mode, string protocol, string speed, string parity,
            string stopBit, string bitData, string delayTransitionAfter, string timeOutWait, string delayTransition, string period, string tcpPort)
        {
            this.Name = name;
            this.Mode = mode;
            this.Protocol = protocol;
            this.Speed = speed;
            this.Parity = parity;
            this.StopBit = stopBit;
            this.BitData = bitData;
            this.DelayTransitionAfter = delayTransitionAfter;
            this.TimeOutWait = timeOutWait;
            this.DelayTransition = delayTransition;
            this.Period = period;
            this.TCPPort = tcpPort;
        }
    }

    /// <summary>
    /// IEC-101 link settings. Each length or address choice pairs an option array with a string
    /// property, and a few free-text values sit alongside them.
    /// </summary>
    public class SettingsIEC101 : Notifier
    {
        private string name;

        private static string[] listLongAdressCanal = { "Off", "1", "2" };
        /// <summary>
        /// The first entry of each option array is a non-numeric "none selected" or "Off" choice,
        /// followed by the numeric choices offered.
        /// </summary>
        private static string[] listCommonAdressASDU = { "Не выбрано", "1", "2" };
        private static string[] listLongCOT = { "Не выбрано", "1", "2" };
        private static string[] listLongIOA = { "Не выбрано", "2", "3" };
        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                NotifyPropertyChanged("Name");
            }
        }

        public string[] ListLongAdressCanal
        {
            get { return listLongAdressCanal; }
        }
        private string longAdressCanal;
        public string LongAdreessCanal
        {
            get { return longAdressCanal; }
            set
            {
                longAdressCanal = value;
                NotifyPropertyChanged("LongAdreessCanal");
            }
        }

        public string[] ListCommonAdressASDU
        {
            get { return listCommonAdressASDU; }
        }
        private string commonAdressASDU;
        public string CommonAdreessASDU
        {
            get { return commonAdressASDU; }
            set
            {
                commonAdressASDU = value;
                NotifyPropertyChanged("CommonAdreessASDU");
            }
        }

        public string[] ListLongCOT
        {
            get { return listLongCOT; }
        }
        private string longCOT;
        public string LongCOT
        {
            get { return longCOT; }
            set
            {
                longCOT = value;
                NotifyPropertyChanged("LongCOT");
            }
        }

        public string[] ListLongIOA
        {
            get { return listLongIOA; }
        }
        private string longIOA;
        public string LongIOA
        {
            get { return longIOA; }
            set
            {
                longIOA = value;
                NotifyPropertyChanged("LongIOA");
            }
        }
        private string commonAdressInfo;
        public string CommonAdressInfo
        {
            get { return commonAdressInfo; }
            set
            {
                commonAdressInfo = value;
                NotifyPropertyChanged("CommonAdressInfo");
            }
        }
        private string server101;
        public string Server101
        {
            get { return server101; }
            set
            {
                server101 = value;
                NotifyPropertyChanged("Server101");
            }
        }
        private string commonPeriodAsk;
        public string CommonPeriodAsk
        {
            get { return commonPeriodAsk; }
            set
            {
                commonPeriodAsk = value;
                NotifyPropertyChanged("CommonPeriodAsk");
            }
        }
        /// <summary>
        /// Name is not among the parameters, so a new instance keeps Name null until it is set.
        /// </summary>
        public SettingsIEC101(string longAdreessCanal, string commonAdreessASDU, string longCOT, string longIOA,
            string commonAdressInfo, string server101, string commonPeriodAsk)
        {
            this.LongAdreessCanal = longAdreessCanal;
            this.CommonAdreessASDU = commonAdreessASDU;
            this.LongCOT = longCOT;
            this.LongCOT = longCOT;
            this.LongIOA = longIOA;
            this.CommonAdressInfo = commonAdressInfo;
            this.Server101 = server101;
            this.CommonPeriodAsk = commonPeriodAsk;
        }
    }
}
