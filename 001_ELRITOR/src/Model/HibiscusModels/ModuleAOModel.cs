/*
 * Describes one analog output row: an input label, a name, a control signal picked from a fixed
 * list, integer bounds for the control and output signals, and a value. Every setter stores the
 * value and then calls NotifyPropertyChanged with its own property name. ModuleAOModel is a plain
 * class with no members and no Notifier base.
 */
namespace ELRITOR.Model.HibiscusModels
{
    public class ModuleAOModel
    { 
    }

    public class ModuleAO : Notifier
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
        /// Fixed choices offered for ControlSignal. The setter does not check that a value comes
        /// from this list, so any string, including null, is stored.
        /// </summary>
        public string[] ControlSignalList { get; } = new string[] {
            "AI1. птурб осн",
            "AI2. птурб рез",
            "FL1. Скорость турб 1",
            "FL2. Скорость турб 2"
        };

        public string ControlSignal
        {
            get
            {
                return controlSignal;
            }
            set
            {
                controlSignal = value;
                NotifyPropertyChanged("ControlSignal");
            }
        }
        string controlSignal;

        /// <summary>
        /// Range choices kept as text. The four integer bounds below are separate values, and their
        /// setters do not derive anything from this list.
        /// </summary>
        public string[] RangeList { get; } = new string[] {
            "4..20",
            "20..100"
        };

        /// <summary>
        /// Control-signal bounds default to 0 and 1000 through their field initializers. The
        /// setters accept any int, including a minimum above the maximum.
        /// </summary>
        public int MinRangeConrolSignal
        {
            get
            {
                return minRangeConrolSignal;
            }
            set
            {
                minRangeConrolSignal = value;
                NotifyPropertyChanged("MinRangeConrolSignal");
            }
        }

        public int MaxRangeConrolSignal
        {
            get
            {
                return maxRangeConrolSignal;
            }
            set
            {
                maxRangeConrolSignal = value;
                NotifyPropertyChanged("MaxRangeConrolSignal");
            }
        }


        /// <summary>
        /// Output bounds default to -20 and 20. Like the control bounds, they are not checked
        /// against each other.
        /// </summary>
        public int MinRangeOutputSignal
        {
            get
            {
                return minRangeOutputSignal;
            }
            set
            {
                minRangeOutputSignal = value;
                NotifyPropertyChanged("MinRangeOutputSignal");
            }
        }

        public int MaxRangeOutputSignal
        {
            get
            {
                return maxRangeOutputSignal;
            }
            set
            {
                maxRangeOutputSignal = value;
                NotifyPropertyChanged("MaxRangeOutputSignal");
            }
        }

        /// <summary>
        /// This field has no initializer and so relies on the int default of 0.
        /// </summary>
        int minRangeConrolSignal;
        int maxRangeConrolSignal = 1000;

        int minRangeOutputSignal = -20;
        int maxRangeOutputSignal = 20;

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
        /// Assigns only the input, name, control signal and value, each through its notifying
        /// setter. The four bounds keep their field defaults, so a new row always starts at 0..1000
        /// for the control signal and -20..20 for the output.
        /// </summary>
        public ModuleAO(string input, string name, string controlSignal, string range, double value)
        {
            Input = input;
            Name = name;
            ControlSignal = controlSignal;
            Value = value;
        }
    }
}
