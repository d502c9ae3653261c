/*
 * Pairs an empty ModuleDIModel with ModuleDI, one discrete input row that holds a label, a name,
 * two timing values and an on state. Each setter stores its value and then notifies.
 */
namespace ELRITOR.Model.AdditionalModels.SettingsModels
{
    public class ModuleDIModel : Notifier
    {
        public ModuleDIModel()
        {

        }
    }

    public class ModuleDI : Notifier
    {
        private string input;
        public string Input
        {
            get { return input; }
            set { input = value; NotifyPropertyChanged("Input"); }
        }

        private string name;
        public string Name
        {
            get { return name; }
            set { name = value; NotifyPropertyChanged("Name"); }
        }

        /// <summary>
        /// Stored as given; the class applies no unit, no range and no relation between this value
        /// and TimeToReturn.
        /// </summary>
        private double timeToResponse;
        public double TimeToResponse
        {
            get { return timeToResponse; }
            set { timeToResponse = value; NotifyPropertyChanged("TimeToResponse"); }
        }

        private double timeToReturn;
        public double TimeToReturn
        {
            get { return timeToReturn; }
            set { timeToReturn = value; NotifyPropertyChanged("TimeToReturn"); }
        }

        private bool isOn;
        public bool IsOn
        {
            get { return isOn; }
            set { isOn = value; NotifyPropertyChanged("IsOn"); }
        }

        /// <summary>
        /// Every argument passes through its setter in parameter order. Null names and negative
        /// times are kept unchanged.
        /// </summary>
        public ModuleDI(string input,  string name, double timeToResponse, double timeToReturn, bool isOn)
        {
            Input = input;
            Name = name;
            TimeToResponse = timeToResponse;
            TimeToReturn = timeToReturn;
            IsOn = isOn;
        }
    }
}
