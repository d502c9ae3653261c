/*
 * Holds one IEC 60870 server's protocol settings for binding: an enable flag, a server name, and
 * field lengths and addresses kept as strings. Each length has a fixed choice array whose first
 * entry is a non-numeric label, followed by numeric strings. Setters store and then notify.
 */
namespace ELRITOR.Model.AdditionalModels.SettingsModels
{
    public class SettingsIECModel : Notifier
    {

        /// <summary>
        /// Enabled by default.
        /// </summary>
        private bool isIECChecked = true;
        public bool IsIECChecked
        {
            get { return isIECChecked; }
            set
            {
                isIECChecked = value;
                NotifyPropertyChanged("IsIECChecked");
            }
        }

        /// <summary>
        /// The default name is display text, and any string can replace it.
        /// </summary>
        private string nameServer101 = "сервер №1";
        public string NameServer101
        {
            get { return nameServer101; }
            set { 
                nameServer101 = value;
                NotifyPropertyChanged("NameServer101");
            }
        }

        /// <summary>
        /// Each choice array is fixed per instance and returned as the same reference. The selected
        /// value lives in a separate string field.
        /// </summary>
        private string[] listLongAdressCanal = new string[] { "Не выбрано", "1", "2"};
        public string[] ListLongAdressCanal
        {
            get { return listLongAdressCanal; }
        }

        /// <summary>
        /// Defaults to "1", which appears in the list, so a picker opens on a real entry.
        /// </summary>
        private string longAdressCanal = "1";
        public string LongAdreessCanal
        {
            get { return longAdressCanal; }
            set {
                longAdressCanal = value;
                NotifyPropertyChanged("LongAdreessCanal");
            }
        }

        private string[] listCommonAdressASDU = new string[] { "Не выбрано", "1", "2"};
        public string[] ListCommonAdressASDU
        {
            get { return listCommonAdressASDU; }
        }

        private string commonAdressASDU = "1";
        public string CommonAdreessASDU
        {
            get { return commonAdressASDU; }
            set {
                commonAdressASDU = value;
                NotifyPropertyChanged("CommonAdreessASDU");
            }
        }

        private string[] listLongCOT = new string[] { "Не выбрано", "1", "2"};
        public string[] ListLongCOT
        {
            get { return listLongCOT; }
        }

        private string longCOT = "1";
        public string LongCOT
        {
            get { return longCOT; }
            set {
                longCOT = value;
                NotifyPropertyChanged("LongCOT");
            }
        }

        /// <summary>
        /// Unlike the other three lists, the numeric choices here are "2" and "3", and the default
        /// of "2" follows them.
        /// </summary>
        private string[] listLongIOA = new string[] { "Не выбрано", "2", "3" };
        public string[] ListLongIOA
        {
            get { return listLongIOA; }
        }

        private string longIOA = "2";
        public string LongIOA
        {
            get { return longIOA; }
            set {
                longIOA = value;
                NotifyPropertyChanged("LongIOA");
            }
        }

        /// <summary>
        /// Has no choice list, so any text the view enters is stored unchanged.
        /// </summary>
        private string commonAdressInfo = "1";
        public string CommonAdressInfo
        {
            get { return commonAdressInfo; }
            set { 
                commonAdressInfo = value;
                NotifyPropertyChanged("CommonAdressInfo");
            }
        }
    }
}
