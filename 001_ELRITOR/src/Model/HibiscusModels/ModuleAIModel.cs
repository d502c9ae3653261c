/*
 * Holds one analog input row for editing: its input label, name, filter time and current value.
 * Each setter stores the field and then calls NotifyPropertyChanged with its own property name.
 * ModuleAIModel declares no members.
 */
namespace ELRITOR.Model.HibiscusModels
{
    public class ModuleAIModel : Notifier
    { 
    }

    public class ModuleAI : Notifier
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
        /// Filter time is stored as given, with no unit or range enforced, so zero or negative
        /// values pass through.
        /// </summary>
        public double TFilter
        {
            get
            {
                return tFilter;
            }
            set
            {
                tFilter = value;
                NotifyPropertyChanged("TFilter");
            }
        }
        double tFilter;
        public double Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
                NotifyPropertyChanged("Value");
            }
        }
        double _value;


        /// <summary>
        /// Assigns through the properties rather than the fields, so each argument also raises its
        /// change notification, in the order Input, Name, TFilter, Value.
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
