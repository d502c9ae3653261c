/*
 * One digital output row: input label, name, a control signal chosen from a fixed list, and an on
 * state. Every setter stores the value and then notifies with its own property name.
 */
namespace ELRITOR.Model.HibiscusModels
{
    public class ModuleDO : Notifier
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
        /// Fixed options shown for ControlSignal, with a dash as the first entry. The setter does
        /// not restrict values to this list.
        /// </summary>
        public string[] ControlSignalList { get; } = new string[] {
            "-",
            "DI1. FПО",
            "DI2. FПВ",
            "FL1. Включить",
            "FL2. Отключить",
            "FL3. Приключить"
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
        /// Writing IsOn always raises the notification, whether or not the value changed.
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
        /// Assigns through the setters, so construction notifies for each of the four properties in
        /// order.
        /// </summary>
        public ModuleDO(string input, string name, string controlSignal, bool isOn)
        {
            Input = input;
            Name = name;
            ControlSignal = controlSignal;
            IsOn = isOn;
        }
    }
}
