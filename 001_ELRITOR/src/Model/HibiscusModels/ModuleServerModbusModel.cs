/*
 * Models named groups of Modbus inputs and outputs for display. ModuleModbusInputOutput holds a
 * group name and an observable collection of InputOutput rows, and each row carries an option
 * label, a name and a Modbus address. Setters store the value and notify by property name.
 * Replacing the whole collection raises InputOutputList, while adding or removing rows is
 * announced by the ObservableCollection itself. ModuleServerModbusModel has no members.
 */
using System.Collections.ObjectModel;

namespace ELRITOR.Model.HibiscusModels
{
    public class ModuleModbusInputOutput : Notifier
    {

        public string NameGroup
        {
            get
            {
                return nameGroup;
            }
            set
            {
                nameGroup = value;
                NotifyPropertyChanged("NameGroup");
            }
        }
        string nameGroup;

        /// <summary>
        /// Holds the caller's collection by reference, so rows added to it elsewhere appear here
        /// too. Null is accepted.
        /// </summary>
        public ObservableCollection<InputOutput> InputOutputList
        {
            get
            {
                return inputOutputList;
            }
            set
            {
                inputOutputList = value;
                NotifyPropertyChanged("InputOutputList");
            }
        }
        ObservableCollection<InputOutput> inputOutputList;
        /// <summary>
        /// Sets the list before the name. Both go through their setters, so each raises a
        /// notification.
        /// </summary>
        public ModuleModbusInputOutput(string nameGroup, ObservableCollection<InputOutput> inputOutputList)
        {
            InputOutputList = inputOutputList;
            NameGroup = nameGroup;
        }
    }

    public class InputOutput : Notifier
    {
        public string Option
        {
            get
            {
                return option;
            }
            set
            {
                option = value;
                NotifyPropertyChanged("Option");
            }
        }
        string option;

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

        public int AddressModbus
        {
            get
            {
                return addressModbus;
            }
            set
            {
                addressModbus = value;
                NotifyPropertyChanged("AddressModbus");
            }
        }
        int addressModbus;
        /// <summary>
        /// The address is a plain int with no range check, so zero and negative values are stored
        /// as given.
        /// </summary>
        public InputOutput(string option, string name, int addressModbus)
        {
            Option = option;
            Name = name;
            AddressModbus = addressModbus;
        }
    }

    public class ModuleServerModbusModel
    {

    }
}
