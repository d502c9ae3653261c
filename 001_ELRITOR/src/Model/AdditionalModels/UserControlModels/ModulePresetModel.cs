/*
 * Two small bindable rows: PickedSignal pairs a name with its signal source, and Signals wraps one
 * signal name. Both store and then notify in every setter.
 */
namespace ELRITOR.Model.AdditionalModels.UserControlModels
{
    public class PickedSignal : Notifier
    {
        private string name;
        public string Name
        {
            get { return name; }
            set { name = value; NotifyPropertyChanged("Name"); }
        }
        private string signalSource;
        public string SignalSource
        {
            get { return signalSource; }
            set { signalSource = value; NotifyPropertyChanged("SignalSource"); }
        }

        /// <summary>
        /// Strings are stored as given, and null or duplicate names are accepted.
        /// </summary>
        public PickedSignal(string name, string signalSource)
        {
            Name = name;
            SignalSource = signalSource;
        }
    }

    public class Signals : Notifier
    {
        private string signalName;
        public string SignalName
        {
            get { return signalName; }
            set { signalName = value; NotifyPropertyChanged("SignalName"); }
        }
        /// <summary>
        /// The name can be changed later through SignalName, which notifies.
        /// </summary>
        public Signals(string signalName)
        {
            SignalName = signalName;
        }
    }

    
}
