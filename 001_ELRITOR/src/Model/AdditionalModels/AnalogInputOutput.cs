/*
 * Holds one analog signal, a numeric value with a short and a long label, for binding. The setters
 * store and notify on every assignment, even when the new value equals the old one.
 */
namespace ELRITOR.Model.AdditionalModels
{
    public class AnalogInputOutput : Notifier
    {
        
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
        private double valueAnalog;
        public double ValueAnalog
        {
            get { return valueAnalog; }
            set
            {
                valueAnalog = value;
                NotifyPropertyChanged("ValueAnalog");
            }
        }
        /// <summary>
        /// The arguments come in a different order than in DiscreteInputOutput: the index is second
        /// and the value is third.
        /// </summary>
        public AnalogInputOutput(string shortName, int index, double valueAnalog, string longName)
        {
            // The index is concatenated as text, so "AI" with index 2 becomes "AI2".
            ShortName = shortName + index;
            LongName = longName;
            ValueAnalog = valueAnalog;
        }
    }
}
