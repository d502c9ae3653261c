/*
 * Pairs an empty ModuleAOModel with ModuleAO, one analog output row. The row picks a control
 * signal from a fixed list and carries two ranges, one for the control signal and one for the
 * output signal, with defaults of 0 to 1000 and -20 to 20. The setters store and then notify.
 */
namespace ELRITOR.Model.AdditionalModels.SettingsModels
{
    public class ModuleAOModel
    {
        public ModuleAOModel() { }
    }

    public class ModuleAO : Notifier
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
        /// These are the fixed choices offered for ControlSignal. Each ModuleAO gets its own array,
        /// and the getter returns that same instance rather than a copy.
        /// </summary>
        private string[] controlSignalList = new string[]
        {
            "AI1. птурб осн",
            "AI2. птурб рез",
            "FL1. Скорость турб 1",
            "FL2. Скорость турб 2",
        };

        public string[] ControlSignalList
        {
            get { return controlSignalList; }
        }

        /// <summary>
        /// Holds whatever string the constructor or the view assigns; it is not checked against
        /// ControlSignalList.
        /// </summary>
        private string controlSignal;
        public string ControlSignal
        {
            get { return controlSignal; }
            set { controlSignal = value; NotifyPropertyChanged("ControlSignal"); }
        }

        /// <summary>
        /// The four range properties are independent ints. Their setters accept any value, and
        /// nothing here compares a minimum with its maximum.
        /// </summary>
        private int minRangeConrolSignal = 0;
        public int MinRangeConrolSignal
        {
            get { return minRangeConrolSignal; }
            set {
                minRangeConrolSignal = value;
                NotifyPropertyChanged("MinRangeConrolSignal");
            }
        }

        private int maxRangeConrolSignal = 1000;
        public int MaxRangeConrolSignal
        {
            get { return maxRangeConrolSignal; }
            set {
                maxRangeConrolSignal = value;
                NotifyPropertyChanged("MaxRangeConrolSignal");
            }
        }

        private int minRangeOutputSignal = -20;
        public int MinRangeOutputSignal
        {
            get { return minRangeOutputSignal; }
            set {
                minRangeOutputSignal = value;
                NotifyPropertyChanged("MinRangeOutputSignal");
            }
        }

        private int maxRangeOutputSignal = 20;
        public int MaxRangeOutputSignal
        {
            get { return maxRangeOutputSignal; }
            set {
                maxRangeOutputSignal = value;
                NotifyPropertyChanged("MaxRangeOutputSignal");
            }
        }

        private double _value;
        public double Value
        {
            get { return _value; }
            set { _value = value; NotifyPropertyChanged("Value"); }
        }

        /// <summary>
        /// The ranges are not parameters, so a new row always starts with the field defaults until
        /// they are set afterwards.
        /// </summary>
        public ModuleAO(string input, string name, string controlSignal, double value) {
            Input = input;
            Name = name;
            ControlSignal = controlSignal;
            Value = value;
        }
    }
}
