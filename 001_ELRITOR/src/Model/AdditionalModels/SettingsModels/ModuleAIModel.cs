/*
 * Pairs an empty ModuleAIModel with ModuleAI, one analog input row that holds an input label, a
 * name, a filter time and a current value. Every setter stores its value and then notifies.
 */
namespace ELRITOR.Model.AdditionalModels.SettingsModels
{
    public class ModuleAIModel : Notifier
    {
        public ModuleAIModel()
        {

        }
    }

    public class ModuleAI : Notifier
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

        private double tFilter;
        public double TFilter
        {
            get { return tFilter; }
            set { tFilter = value; NotifyPropertyChanged("TFilter"); }
        }
        private double _value;
        public double Value
        {
            get { return _value; }
            set { _value = value; NotifyPropertyChanged("Value"); }
        }

        /// <summary>
        /// Each assignment goes through its notifying setter in parameter order. No argument is
        /// checked, so null strings and negative values are stored as given.
        /// </summary>
        public ModuleAI(string input, string name, double tFilter, double value)
        {
            Input = input;
            Name = name;
            TFilter = tFilter;
            Value = value;
        }
    }
}
