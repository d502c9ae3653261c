/*
 * Holds one on/off signal with a short and a long label for binding. Each setter stores the value
 * and then calls NotifyPropertyChanged with the property's name, without comparing the new value
 * to the old one.
 */
namespace ELRITOR.Model.AdditionalModels
{
    public class DiscreteInputOutput : Notifier
    {
        private bool isOn;
        public bool IsOn
        {
            get { return isOn; }
            set
            {
                isOn = value;
                NotifyPropertyChanged("IsOn");
            }
        }
        private string shortName;
        public string ShortName
        {
            get { return shortName; }
            set { shortName = value; NotifyPropertyChanged("ShortName"); }
        }
        private string longName;
        public string LongName
        {
            get { return longName; }
            set { longName = value; NotifyPropertyChanged("LongName"); }
        }
        public DiscreteInputOutput(bool isOn, string shortName,int index, string longName)
        {
            IsOn = isOn;
            // The index is appended as text, so shortName "DI" with index 3 gives "DI3".
            ShortName = shortName + index;
            LongName = longName;
        }
        
    }
}
