/*
 * One digital input row: input label, name, response time, return time and on state. Each setter
 * stores the value and calls NotifyPropertyChanged with its own property name.
 */
namespace ELRITOR.Model.HibiscusModels
{
    public class ModuleDI : Notifier
    {
        public string Input
        {
            get
            {
                return input;
            }
            set
            {
                input = value;
                NotifyPropertyChanged("Input");
            }
        }

        string input;
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
                NotifyPropertyChanged("Name");
            }
        }
        string name;
        /// <summary>
        /// Times are doubles in whatever unit the caller supplies. No range check is made, so zero
        /// or negative values are stored as given.
        /// </summary>
        public double TimeToResponse
        {
            get
            {
                return timeToResponse;
            }
            set
            {
                timeToResponse = value;
                NotifyPropertyChanged("TimeToResponse");
            }
        }
        double timeToResponse;

        public double TimeToReturn
        {
            get
            {
                return timeToReturn;
            }
            set
            {
                timeToReturn = value;
                NotifyPropertyChanged("TimeToReturn");
            }
        }
        double timeToReturn;
        /// <summary>
        /// Current on state of the input; any write raises IsOn, even when the value is unchanged.
        /// </summary>
        public bool IsOn
        {
            get
            {
                return isOn;
            }
            set
            {
                isOn = value;
                NotifyPropertyChanged("IsOn");
            }
        }
        bool isOn;
        /// <summary>
        /// Assigns through the setters, so building a row raises five notifications, in the order
        /// Input, Name, TimeToResponse, TimeToReturn, IsOn.
        /// </summary>
        public ModuleDI(string input, string name, double timeToResponse, double timeToReturn, bool isOn)
        {
            Input = input;
            Name = name;
            TimeToResponse = timeToResponse;
            TimeToReturn = timeToReturn;
            IsOn = isOn;
        }
    }
}
