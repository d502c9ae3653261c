/*
 * Holds the IEC 60870-5-101 server settings: an enable flag, a server name, and the lengths of the
 * link address, common ASDU address, cause of transmission and information object address, plus a
 * common information address. Each length is stored as text chosen from a parallel array, whose
 * first entry is a not-selected placeholder; the defaults are numeric entries from those arrays.
 * Setters store the value and notify by property name without checking membership in the arrays.
 * Property names keep their spelling, and bindings must match it exactly because the notification
 * passes that same string.
 */
namespace ELRITOR.Model.HibiscusModels
{
    public class SettingsIECModel : Notifier
    {
        public bool IsIECChecked
        {
            get
            {
                return isIECChecked;
            }
            set
            {
                isIECChecked = value;
                NotifyPropertyChanged("IsIECChecked");
            }
        }
        bool isIECChecked = true;

        public string NameServer101
        {
            get
            {
                return nameServer101;
            }
            set
            {
                nameServer101 = value;
                NotifyPropertyChanged("NameServer101");
            }
        }
        string nameServer101 = "сервер №1";

        public string[] ListLongAdressCanal { get; } = new string[]
        {
            "Не выбрано",
            "1",
            "2"
        };
        public string LongAdreessCanal
        {
            get
            {
                return longAdressCanal;
            }
            set
            {
                longAdressCanal = value;
                NotifyPropertyChanged("LongAdreessCanal");
            }
        }
        string longAdressCanal = "1";

        /// <summary>
        /// Common ASDU address choices mirror the link address list, with a default of "1".
        /// </summary>
        public string[] ListCommonAdressASDU { get; } = new string[]
        {
            "Не выбрано",
            "1",
            "2"
        };

        public string CommonAdreessASDU
        {
            get
            {
                return commonAdressASDU;
            }
            set
            {
                commonAdressASDU = value;
                NotifyPropertyChanged("CommonAdreessASDU");
            }
        }
        string commonAdressASDU = "1";

        public string[] ListLongCOT { get; } = new string[]
        {
            "Не выбрано",
            "1",
            "2"
        };
        public string LongCOT
        {
            get
            {
                return longCOT;
            }
            set
            {
                longCOT = value;
                NotifyPropertyChanged("LongCOT");
            }
        }
        string longCOT = "1";

        /// <summary>
        /// IOA length choices are "2" and "3" rather than "1" and "2", and the default "2" is the
        /// first numeric entry.
        /// </summary>
        public string[] ListLongIOA { get; } = new string[]
        {
            "Не выбрано",
            "2",
            "3"
        };

        public string LongIOA
        {
            get
            {
                return longIOA;
            }
            set
            {
                longIOA = value;
                NotifyPropertyChanged("LongIOA");
            }
        }
        string longIOA = "2";

        /// <summary>
        /// Unlike the length settings, this has no array of choices: it is free text defaulting to
        /// "1".
        /// </summary>
        public string CommonAdressInfo
        {
            get
            {
                return commonAdressInfo;
            }
            set
            {
                commonAdressInfo = value;
                NotifyPropertyChanged("CommonAdressInfo");
            }
        }
        string commonAdressInfo = "1";
    }
}
