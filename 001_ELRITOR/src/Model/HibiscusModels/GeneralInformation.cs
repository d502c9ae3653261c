/*
 * Holds a device's general settings as observable state for binding. Each choosable setting pairs
 * a fixed option array, exposed read-only, with a current string that defaults to one of its
 * entries. The serial number and manufacture date are standalone values with defaults. Every
 * setter stores the value and then calls the inherited NotifyPropertyChanged.
 */
namespace ELRITOR.Model.HibiscusModels
{
    public class GeneralInformation : Notifier
    {
        #region Поля

        /// <summary>
        /// The option arrays are returned by reference, not copied, so a caller holding one can
        /// change its entries.
        /// </summary>
        private string[] voltageList = new string[]
        {
            "220"
        };

        private string voltage = "220";

        private string[] countRS485List = new string[]
        {
            "1RS",
            "2RS",
            "3RS",
            "4RS",
            "5RS",
            "6RS"
        };

        /// <summary>
        /// The default is the last of the six options.
        /// </summary>
        private string countRS485 = "6RS";

        private string[] countAndTypeEthList = new string[]
        {
            "2TX"
        };

        private string countAndTypeEth = "2TX";

        private int serialNumber = 244;

        /// <summary>
        /// The date is kept as text and never parsed, so any string is stored unchanged.
        /// </summary>
        private string dateOfManufacture = "26.06.2023";

        private string[] additionalModuleList = new string[]
        {
            "Отсутствует",
            "Присутствует"
        };

        private string additionalModule = "Отсутствует";
        #endregion

        #region Свойства

        public string[] VoltageList => voltageList;

        public string Voltage
        {
            get => voltage;
            set
            {
                // Setters don't check the value against its list or for null, and they notify even
                // when it is unchanged.
                voltage = value;
                NotifyPropertyChanged();
            }
        }

        public string[] CountRS485List => countRS485List;

        public string CountRS485
        {
            get => countRS485;
            set
            {
                countRS485 = value;
                NotifyPropertyChanged();
            }
        }

        public string[] CountAndTypeEthList => countAndTypeEthList;

        public string CountAndTypeEth
        {
            get => countAndTypeEth;
            set
            {
                countAndTypeEth = value;
                NotifyPropertyChanged();
            }
        }

        public int SerialNumber
        {
            get => serialNumber;
            set
            {
                serialNumber = value;
                NotifyPropertyChanged();
            }
        }

        public string DateOfManufacture
        {
            get => dateOfManufacture;
            set
            {
                dateOfManufacture = value;
                NotifyPropertyChanged();
            }
        }

        public string[] AdditionalModuleList => additionalModuleList;

        public string AdditionalModule
        {
            get => additionalModule;
            set
            {
                additionalModule = value;
                NotifyPropertyChanged();
            }
        }
        #endregion
    }
}
