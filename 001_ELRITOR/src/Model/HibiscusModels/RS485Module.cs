/*
 * Holds the RS-485 serial and protocol settings, each with a default set by its field initializer:
 * 115200 baud, the first parity entry, 8 data bits, Modbus address 247, several timeouts, and
 * flags that start true. Each setting is a property whose setter stores the value and then
 * notifies with the property name. Where a selector needs choices, a read-only array sits next to
 * the property. Nothing ties a value to its array, so out-of-list values are stored as given.
 * There is no constructor, so every new instance starts from these defaults.
 */
namespace ELRITOR.Model.HibiscusModels
{
    public class RS485Module : Notifier
    {
        public int SpeedBOD
        {
            get
            {
                return speedBOD;
            }
            set
            {
                speedBOD = value;
                NotifyPropertyChanged("SpeedBOD");
            }
        }
        int speedBOD = 115200;

        /// <summary>
        /// Baud rate choices; the default 115200 is the last entry.
        /// </summary>
        public int[] SpeedBODList { get; } = new int[]
        {
            9600,
            14400,
            19200,
            38400,
            57600,
            115200
        };

        public string Parity
        {
            get
            {
                return parity;
            }
            set
            {
                parity = value;
                NotifyPropertyChanged("Parity");
            }
        }
        /// <summary>
        /// Parity is kept as display text, and its default equals the first entry of ParityList
        /// exactly.
        /// </summary>
        string parity = "нет";

        public string[] ParityList { get; } = new string[]
        {
            "нет",
            "нечёт",
            "чёт",
        };

       
        public int StopBit
        {
            get
            {
                return stopBit;
            }
            set
            {
                stopBit = value;
                NotifyPropertyChanged("StopBit");
            }
        }

        /// <summary>
        /// Stop bit choices include 0. The backing field stopBit has no initializer, so the default
        /// is 0, the first entry.
        /// </summary>
        public int[] StopBitList { get; } = new int[]
        {
            0,
            1,
            2
        };

        int stopBit;

       
        public string BitData
        {
            get
            {
                return bitData;
            }
            set
            {
                bitData = value;
                NotifyPropertyChanged("BitData");
            }
        }

        public string[] BitDataList { get; } = new string[]
        {
            "7",
            "8",
        };

        /// <summary>
        /// Data bits are kept as a string. The default "8" must match the BitDataList entry
        /// textually for a list selection to line up.
        /// </summary>
        string bitData = "8";


       
        public int AddressModbus
        {
            get
            {
                return addressModbus;
            }
            set
            {
                addressModbus = value;
                NotifyPropertyChanged("AddressModbus");
            }
        }
        /// <summary>
        /// Default Modbus address 247; the setter accepts any int without a range check.
        /// </summary>
        int addressModbus = 247;

        /// <summary>
        /// The backing field is named isTeleControlOnModbus, but the notification uses the public
        /// name IsTeleControlByModbus, which is what bindings must use.
        /// </summary>
        public bool IsTeleControlByModbus
        {
            get
            {
                return isTeleControlOnModbus;
            }
            set
            {
                isTeleControlOnModbus = value;
                NotifyPropertyChanged("IsTeleControlByModbus");
            }
        }


        bool isTeleControlOnModbus = true;

        public bool IsSyncTimeByModbus
        {
            get
            {
                return isSyncTimeByModbus;
            }
            set
            {
                isSyncTimeByModbus = value;
                NotifyPropertyChanged("IsSyncTimeByModbus");
            }
        }
        bool isSyncTimeByModbus = true;


        
        /// <summary>
        /// Timeout defaults are 50 for confirm, 1000 for retransfer, 100 for connection and 300 for
        /// the sync period. The class does not state their units.
        /// </summary>
        public int TimeOutConfirm
        {
            get
            {
                return timeOutConfirm;
            }
            set
            {
                timeOutConfirm = value;
                NotifyPropertyChanged("TimeOutConfirm");
            }
        }
        int timeOutConfirm = 50;

        
        public int TimeOutReTransfer
        {
            get
            {
                return timeOutReTransfer;
            }
            set
            {
                timeOutReTransfer = value;
                NotifyPropertyChanged("TimeOutReTransfer");
            }
        }
        int timeOutReTransfer = 1000;
       
        public int TimeOutConnection
        {
            get
            {
                return timeOutConnection;
            }
            set
            {
                timeOutConnection = value;
                NotifyPropertyChanged("TimeOutConnection");
            }
        }
        int timeOutConnection = 100;

        public int TimeToSync
        {
            get
            {
                return timeToSync;
            }
            set
            {
                timeToSync = value;
                NotifyPropertyChanged("TimeToSync");
            }
        }
        int timeToSync = 300;

        /// <summary>
        /// The time zone, one-byte confirmation and buffer-clear-on-reconnect flags all default to
        /// true.
        /// </summary>
        public bool IsTimeZoneOn
        {
            get
            {
                return isTimeZoneOn;
            }
            set
            {
                isTimeZoneOn = value;
                NotifyPropertyChanged("IsTimeZoneOn");
            }
        }
        bool isTimeZoneOn = true;

        public bool IsFlagOneByteConfirm
        {
            get
            {
                return isFlagOneByteConfirm;
            }
            set
            {
                isFlagOneByteConfirm = value;
                NotifyPropertyChanged("IsFlagOneByteConfirm");
            }
        }
        bool isFlagOneByteConfirm = true;

        public bool IsClearBuffRecon
        {
            get
            {
                return isClearBuffRecon;
            }
            set
            {
                isClearBuffRecon = value;
                NotifyPropertyChanged("IsClearBuffRecon");
            }
        }
        bool isClearBuffRecon = true;
    }
}
