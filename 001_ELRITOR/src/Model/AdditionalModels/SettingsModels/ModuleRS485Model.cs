/*
 * Holds the serial-line and Modbus settings for one RS-485 port, each with a default value. The
 * line settings also expose an array of allowed choices, read-only, for pickers. Setters store and
 * then notify. No setter checks a value against its list or range, so any int or string can be
 * held. ModuleRS485Model is empty.
 */
namespace ELRITOR.Model.AdditionalModels.SettingsModels
{
    public class RS485Module : Notifier
    {
        /// <summary>
        /// The default of 115200 is the last entry of SpeedBODList, so a picker starts on it.
        /// </summary>
        private int speedBOD = 115200;
        public int SpeedBOD {
            get { return speedBOD; }
            set { speedBOD = value; NotifyPropertyChanged("SpeedBOD"); }
        }
        /// <summary>
        /// Bit rates in ascending order; the getter returns this same array instance.
        /// </summary>
        private int[] speedBODList = new int[]{ 9600, 14400, 19200, 38400, 57600, 115200 };
        public int[] SpeedBODList
        {
            get { return speedBODList; }
        }
        /// <summary>
        /// Parity is kept as display text rather than an enum, so consumers must match these exact
        /// strings. The default is the first entry of ParityList.
        /// </summary>
        private string parity = "нет";
        public string Parity {
            get { return parity; }
            set { parity = value; NotifyPropertyChanged("Parity"); }
        }
        private string[] parityList = new string[] { "нет", "нечёт", "чёт" };
        public string[] ParityList
        {
            get { return parityList; }
        }
        /// <summary>
        /// Has no initializer, so it starts at 0, which is the first entry of StopBitList.
        /// </summary>
        private int stopBit;
        public int StopBit {
            get { return stopBit; }
            set { stopBit = value; NotifyPropertyChanged("StopBit"); }
        }
        private int[] stopBitList = new int[] { 0, 1, 2 };
        public int[] StopBitList
        {
            get { return stopBitList; }
        }
        /// <summary>
        /// The number of data bits is stored as text, "8" by default, which matches the second
        /// entry of BitDataList.
        /// </summary>
        private string bitData = "8";
        public string BitData {
            get { return bitData; }
            set { bitData = value; NotifyPropertyChanged("BitData"); }
        }
        private string[] bitDataList = new string[] { "7", "8" };
        public string[] BitDataList
        {
            get { return bitDataList; }
        }




        /// <summary>
        /// 247 is at the top of the 1 to 247 slave address range that Modbus defines; no list
        /// limits the value here.
        /// </summary>
        private int addressModbus = 247;
        public int AddressModbus
        {
            get { return addressModbus; }
            set {
                addressModbus = value;
                NotifyPropertyChanged("AddressModbus");
            }
        }
        private bool isTeleControlOnModbus = true;
        public bool IsTeleControlByModbus
        {
            get { return isTeleControlOnModbus; }
            set
            {
                isTeleControlOnModbus = value;
                NotifyPropertyChanged("IsTeleControlByModbus");
            }
        }
        private bool isSyncTimeByModbus = true;
        public bool IsSyncTimeByModbus
        {
            get { return isSyncTimeByModbus; }
            set 
            {
                isSyncTimeByModbus = value;
                NotifyPropertyChanged("IsSyncTimeByModbus");
            }
        }

        /// <summary>
        /// The timeout and sync values are plain ints with defaults of 50, 1000, 100 and 300. This
        /// class applies no unit and no bound to them.
        /// </summary>
        private int timeOutConfirm = 50;
        public int TimeOutConfirm
        {
            get { return timeOutConfirm; }
            set {
                timeOutConfirm = value;
                NotifyPropertyChanged("TimeOutConfirm");
            }
        }
        private int timeOutReTransfer = 1000;
        public int TimeOutReTransfer
        {
            get { return timeOutReTransfer; }
            set {
                timeOutReTransfer = value;
                NotifyPropertyChanged("TimeOutReTransfer");
            }
        }
        private int timeOutConnection = 100;
        public int TimeOutConnection
        {
            get { return timeOutConnection; }
            set {
                timeOutConnection = value;
                NotifyPropertyChanged("TimeOutConnection");
            }
        }
        private int timeToSync = 300;
        public int TimeToSync
        {
            get { return timeToSync; }
            set {
                timeToSync = value;
                NotifyPropertyChanged("TimeToSync");
            }
        }
        /// <summary>
        /// Like the two Modbus flags above, the remaining flags default to true, so a new instance
        /// has every option on.
        /// </summary>
        private bool isTimeZoneOn = true;
        public bool IsTimeZoneOn
        {
            get { return isTimeZoneOn; }
            set {
                isTimeZoneOn = value;
                NotifyPropertyChanged("IsTimeZoneOn");
            }
        }
        private bool isFlagOneByteConfirm = true;
        public bool IsFlagOneByteConfirm
        {
            get { return isFlagOneByteConfirm; }
            set {
                isFlagOneByteConfirm = value;
                NotifyPropertyChanged("IsFlagOneByteConfirm");
            }
        }
        private bool isClearBuffRecon = true;
        public bool IsClearBuffRecon
        {
            get { return isClearBuffRecon; }
            set 
            {
                isClearBuffRecon = value;
                NotifyPropertyChanged("IsClearBuffRecon");
            }
        }
    }

    public class ModuleRS485Model
    {
        public ModuleRS485Model()
        {

        }
    }
}
