/*
 * Models the Modbus server mapping for the view. ModuleModbusInputOutput is a named group that
 * holds an observable collection of InputOutput rows, and each row pairs an option, a name and a
 * Modbus address. ModuleServerModbusModel is empty.
 */
namespace ELRITOR.Model.AdditionalModels.SettingsModels
{
    public class ModuleModbusInputOutput : Notifier
    {
        private string nameGroup;
        public string NameGroup
        {
            get { return nameGroup; }
            set { nameGroup = value; NotifyPropertyChanged("NameGroup"); }
        }
        private System.Collections.ObjectModel.ObservableCollection<InputOutput> inputOutputList;
        /// <summary>
        /// Setting a new collection raises a notification for this property. Items added to or
        /// removed from the collection are reported by ObservableCollection itself.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<InputOutput> InputOutputList
        {
            get { return inputOutputList; }
            set { inputOutputList = value; NotifyPropertyChanged("InputOutputList"); }

        }
        /// <summary>
        /// The list is assigned before the name, and a null list is accepted and stored.
        /// </summary>
        public ModuleModbusInputOutput(string nameGroup, System.Collections.ObjectModel.ObservableCollection<InputOutput> inputOutputList) {
            InputOutputList = inputOutputList;
            NameGroup = nameGroup;
        }
    }
    public class InputOutput : Notifier
    {
        private string option;
        public string Option
        {
            get { return option; }
            set { option = value; NotifyPropertyChanged("Option"); }
        }
        private string name;
        public string Name
        {
            get { return name; }
            set { name = value; NotifyPropertyChanged("Name"); }
        }
        /// <summary>
        /// Any int is kept, including negative values and duplicates of another row's address;
        /// uniqueness is not checked.
        /// </summary>
        private int addressModbus;
        public int AddressModbus
        {
            get { return addressModbus; }
            set { addressModbus = value; NotifyPropertyChanged("AddressModbus"); }
        }
        public InputOutput(string option, string name, int addressModbus)
        {
            Option = option;
            Name = name;
            AddressModbus = addressModbus;
        }
    }
    public class ModuleServerModbusModel
    {
        public ModuleServerModbusModel()
        {

        }
    }
}
