/*
 * Models discrete outputs in two ways. ModuleDO is a row with a name, a control signal chosen from
 * a fixed list and an on state. DOutputExt wraps a DOutput from DeviceConfiguration.Sections and
 * adds a State flag that notifies. ModuleDOModel is empty.
 */
using DeviceConfiguration.Sections;
using ELRITOR;

namespace ELRITOR.Model.AdditionalModels.SettingsModels
{
    public class ModuleDOModel
    {
        public ModuleDOModel()
        {

        }
    }

    public class ModuleDO : Notifier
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
        /// The fixed choices for ControlSignal, starting with "-". The getter hands out this same
        /// array, and the setter of ControlSignal does not check values against it.
        /// </summary>
        private string[] controlSignalList = new string[]
        {
            "-",
            "DI1. FПО",
            "DI2. FПВ",
            "FL1. Включить",
            "FL2. Отключить",
            "FL3. Переключить",
        };

        public string[] ControlSignalList
        {
            get { return controlSignalList; }
        }

        private string controlSignal;
        public string ControlSignal
        {
            get { return controlSignal; }
            set { controlSignal = value; NotifyPropertyChanged("ControlSignal"); }
        }

        private bool isOn;
        public bool IsOn
        {
            get { return isOn; }
            set { isOn = value; NotifyPropertyChanged("IsOn"); }
        }

        public ModuleDO(string input, string name, string controlSignal, bool isOn)
        {
            Input = input;
            Name = name;
            ControlSignal = controlSignal;
            IsOn = isOn;
        }
    }

    public class DOutputExt : Notifier
    {
        /// <summary>
        /// This is an auto-property, so assigning it raises no change notification; only State
        /// notifies.
        /// </summary>
        public DOutput DOutput { get; set; }

        /// <summary>
        /// Starts false regardless of the wrapped output, and the constructor leaves it unchanged.
        /// </summary>
        private bool state = false;
        public bool State
        {
            get => state;
            set
            {
                state = value;
                NotifyPropertyChanged(nameof(State));
            }
        }

        public DOutputExt(DOutput dOutput)
        {
            DOutput = dOutput;
        }
    }
}
