/*
 * Models a block of telesignals read from consecutive Modbus addresses, together with its list of
 * individual entries. Each entry's address is derived as Address plus its index times CountBytes,
 * the step that the chosen data type gives. Changing Address or SelectedTypeData recalculates all
 * entries. Count grows or shrinks the list at its end, up to 125 registers (entries times
 * CountBytes). ListTeleSignal holds one entry's address and its input label.
 */
using ELRITOR.Dialogs;
using System.Collections.ObjectModel;

namespace ELRITOR.Model.HibiscusModels
{
    public class TeleSignal : Notifier
    {
        /// <summary>
        /// The option arrays are static and shared by every TeleSignal.
        /// </summary>
        private static readonly string[] typeDataList = { "16 бит беззнаковый", "16 бит знаковый", "32 бит беззнаковый", "32 бит знаковый", "Float", "Double" };
        private static readonly string[] commandList = { "01 - Read Coil Status", "02 - Read Input Status", "03 - Read Holding Registers", "04 - Read Input Registers" };
        private static readonly string[] bytesList = new string[] { "-", "1-2", "2-1", "1-2-3-4", "2-1-4-3", "4-3-2-1", "3-4-1-2" };

        private string selectedTypeData = "16 бит беззнаковый";
        private ObservableCollection<ListTeleSignal> listTeleSignals;
        private int address;
        private string selectedCommand;
        private string selectedByte;

        public static string[] TypeDataList => typeDataList;
        public static string[] CommandList => commandList;
        public static string[] BytesList => bytesList;

        public string SelectedTypeData
        {
            get { return selectedTypeData; }
            set
            {
                selectedTypeData = value;
                UpdateAddresses();
                NotifyPropertyChanged("SelectedTypeData");
            }
        }

        public string SelectedCommand
        {
            get { return selectedCommand; }
            set
            {
                selectedCommand = value;
                NotifyPropertyChanged("SelectedCommand");
            }
        }

        public string SelectedByte
        {
            get { return selectedByte; }
            set
            {
                selectedByte = value;
                NotifyPropertyChanged("SelectedByte");
            }
        }

        public ObservableCollection<ListTeleSignal> ListTeleSignals
        {
            get { return listTeleSignals; }
            set
            {
                listTeleSignals = value;
                NotifyPropertyChanged("ListTeleSignals");
            }
        }


        public TeleSignal(int address)
        {
            // This runs before ListTeleSignals exists, so UpdateAddresses returns early. The list
            // below is built with steps of 1, which matches the default 16-bit type.
            SetAddress(address);
            ListTeleSignals = new ObservableCollection<ListTeleSignal> { new ListTeleSignal(address, "Вход " + address), new ListTeleSignal(address + 1, "Вход " + (address + 1)), new ListTeleSignal(address + 2, "Вход " + (address + 2)), };
        }

        public int Address
        {
            get { return address; }
            set
            {
                address = value;
                UpdateAddresses();
                NotifyPropertyChanged("Address");
            }
        }

        private void UpdateAddresses()
        {
            if (ListTeleSignals == null) return;

            for (int i = 0; i < ListTeleSignals.Count; i++)
            {
                // With Address 100 and Float selected (step 2), the entries get 100, 102 and 104.
                // Any address typed into an entry by hand is overwritten here.
                ListTeleSignals[i].Adress = Address + i * CountBytes;
            }
        }


        private void SetAddress(int address)
        {
            this.address = address;
            UpdateAddresses();
            NotifyPropertyChanged("Address");
        }

        /// <summary>
        /// A 16-bit type steps by 1 and Double by 4. Every other type, meaning the 32-bit types and
        /// Float, steps by 2. The comparison is on exact text, so a value outside TypeDataList also
        /// steps by 2.
        /// </summary>
        public int CountBytes
        {
            get
            {
                if (SelectedTypeData == "16 бит беззнаковый" || SelectedTypeData == "16 бит знаковый")
                {
                    return 1;
                }
                else if (SelectedTypeData == "Double")
                {
                    return 4;
                }
                else
                {
                    return 2;
                }
            }
        }

        public int Count
        {
            get { return listTeleSignals.Count; }
            set
            {
                // A count whose registers (count times CountBytes) exceed 125 shows an error and
                // leaves the list unchanged. Counts within 125 registers are applied.
                if (value * CountBytes > 125)
                {
                    ErrorModalDialog.ShowErrorMessage("Максимальное количество регистров - 125");
                    return;
                }

                AdjustSignalCount(value);
            }
        }

        /// <summary>
        /// Changes happen only at the tail, so the addresses and labels of the entries kept stay as
        /// they were.
        /// </summary>
        private void AdjustSignalCount(int count)
        {
            while (ListTeleSignals.Count < count)
            {
                AddSignal();
            }

            while (ListTeleSignals.Count > count && ListTeleSignals.Count > 0)
            {
                RemoveSignal();
            }
        }

        private void AddSignal()
        {
            // Continues from the last entry's current address, or starts at Address when the list
            // is empty. For example, with the last entry at 104 and Float selected, the new entry
            // gets 106.
            int newAddress = ListTeleSignals.Count != 0 ? ListTeleSignals[ListTeleSignals.Count - 1].Adress + CountBytes : Address;
            ListTeleSignals.Add(new ListTeleSignal(newAddress, ""));
        }

        private void RemoveSignal()
        {
            ListTeleSignals.RemoveAt(ListTeleSignals.Count - 1);
        }
    }


    public class ListTeleSignal : Notifier
    {
        private int adress;
        private string entry;

        public int Adress
        {
            get { return adress; }
            set
            {
                adress = value;
                NotifyPropertyChanged("Adress");
            }
        }

        public string Entry
        {
            get { return entry; }
            set
            {
                entry = value;
                NotifyPropertyChanged("Entry");
            }
        }

        /// <summary>
        /// The address goes through the setter, so a notification is raised.
        /// </summary>
        public ListTeleSignal(int andress, string entry)
        {
            Adress = andress;
            Entry = entry;
        }

        /// <summary>
        /// Leaves Adress at 0 and Entry null.
        /// </summary>
        public ListTeleSignal()
        {

        }
    }

}
