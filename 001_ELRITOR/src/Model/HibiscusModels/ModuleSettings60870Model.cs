/*
 * Builds the editable IEC 60870-5-101 memory map. MemoryMap60870 is a named group of
 * MemoryMap60870Input rows, and each row wraps two CardDataElementIec records, one per server. Row
 * properties read and write the record fields directly, so edits land in the records passed in.
 * Checking a group pushes its state to every row. Each row has commands that set a server's
 * activity indicator to 1 or 0. Row names combine the element type description with a name looked
 * up by Id on the instance returned by DeviceModel.GetInstans.
 */
using ELRITOR.Properties;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ELRITOR.Model.HibiscusModels
{
    public class MemoryMap60870 : Notifier
    {
        /// <summary>
        /// Calls DeviceModel.GetInstans on every read; nothing is cached here.
        /// </summary>
        public DeviceModel model => DeviceModel.GetInstans();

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
        /// The field is set before UpdateInputs runs, so every row receives the new value, and the
        /// group's own notification follows the rows' notifications. MemoryMap60870Inputs must
        /// already be assigned, or the loop throws.
        /// </summary>
        public bool IsChecked
        {
            get
            {
                return isChecked;
            }
            set
            {
                isChecked = value;
                UpdateInputs();
                NotifyPropertyChanged("IsChecked");
            }
        }
        bool isChecked;

        /// <summary>
        /// Copies the group state onto every row, overwriting any check a row received
        /// individually.
        /// </summary>
        public void UpdateInputs()
        {
            foreach (var temp in MemoryMap60870Inputs)
            {
                temp.IsChecked = IsChecked;
            }
        }

        public ObservableCollection<MemoryMap60870Input> MemoryMap60870Inputs
        {
            get
            {
                return memoryMap60870Inputs;
            }
            set
            {
                memoryMap60870Inputs = value;
                NotifyPropertyChanged("MemoryMap60870Inputs");
            }
        }
        ObservableCollection<MemoryMap60870Input> memoryMap60870Inputs;

        /// <summary>
        /// The group starts unchecked, and the constructor leaves the rows' own check states as
        /// they were.
        /// </summary>
        public MemoryMap60870(string name, ObservableCollection<MemoryMap60870Input> memoryMap60870Inputs)
        {
            Name = name;
            MemoryMap60870Inputs = memoryMap60870Inputs;
        }
    }

    public class MemoryMap60870Input : Notifier
    {
        /// <summary>
        /// Copied from the S1 record's UniqueSignalIdentifier in the main constructor; used to look
        /// up the display name.
        /// </summary>
        public uint Id;

        public   DeviceModel model => DeviceModel.GetInstans();

        /// <summary>
        /// Combines the description of the S1 element type, cast to CardDataElementEnum, with the
        /// name DeviceModel returns for Id, separated by ": ". It is recomputed on every read, and
        /// within this class its change is announced only by UpdateName.
        /// </summary>
        public string NameInput => global::Helpers.EnumExtensions.GetDescription((CardDataElementEnum)cardDataElementIecS1.ElementTypeIdentifier) + ": " + model.GetNameById(Id);

        /// <summary>
        /// Адрес сигнала на первом сервере
        /// </summary>
        public uint AddressServer1
        {
            get
            {
                return cardDataElementIecS1.ElementAddress;
            }
            set
            {
                cardDataElementIecS1.ElementAddress = value;
                NotifyPropertyChanged("AddressServer1");
            }
        }

        /// <summary>
        /// Адрес сигнала на втором севере
        /// </summary>
        public uint AddressServer2
        {
            get
            {
                return cardDataElementIecS2.ElementAddress;
            }
            set
            {
                cardDataElementIecS2.ElementAddress = value;
                NotifyPropertyChanged("AddressServer2");
            }
        }


        /// <summary>
        /// Group identifiers are written straight into each server's record as bytes, limiting them
        /// to 0 through 255.
        /// </summary>
        public byte GroupServer1
        {
            get
            {
                return cardDataElementIecS1.GroupIdentifier;
            }
            set
            {
                cardDataElementIecS1.GroupIdentifier = value;
                NotifyPropertyChanged("GroupServer1");
            }
        }
        public byte GroupServer2
        {
            get
            {
                return cardDataElementIecS2.GroupIdentifier;
            }
            set
            {
                cardDataElementIecS2.GroupIdentifier = value;
                NotifyPropertyChanged("GroupServer2");
            }
        }

        /// <summary>
        /// Row selection lives only in this wrapper and is not written to either record.
        /// </summary>
        public bool IsChecked
        {
            get
            {
                return isChecked;
            }
            set
            {
                isChecked = value;
                NotifyPropertyChanged("IsChecked");
            }
        }
        bool isChecked = false;

        /// <summary>
        /// Reads true only when the indicator byte is exactly 1, so a byte of 2 reads false. The
        /// setter writes 1 or 0 and raises no notification, whereas the command handlers below do.
        /// </summary>
        public bool IsActivityS1
        {
            get
            {
                return cardDataElementIecS1.ActivityIndicator == 1;
            }
            set
            {
                cardDataElementIecS1.ActivityIndicator = value ? (byte)1 : (byte)0;
            }
        }
        public bool IsActivityS2
        {
            get
            {
                return cardDataElementIecS2.ActivityIndicator == 1;
            }
            set
            {
                cardDataElementIecS2.ActivityIndicator = value ? (byte)1 : (byte)0;
            }
        }

        public ICommand ActivateS1Command { get; set; }

        /// <summary>
        /// Command handlers ignore their parameter, set the indicator directly, and then notify
        /// IsActivityS1 or IsActivityS2 so bound controls re-read the state.
        /// </summary>
        public void OnActivateS1CommandExecuted(object p)
        {
            cardDataElementIecS1.ActivityIndicator = 1;
            NotifyPropertyChanged("IsActivityS1");
        }
        public ICommand ActivateS2Command { get; set; }

        public void OnActivateS2CommandExecuted(object p)
        {
            cardDataElementIecS2.ActivityIndicator = 1;
            NotifyPropertyChanged("IsActivityS2");
        }

        public ICommand DeactivateS1Command { get; set; }

        public void OnDeactivateS1CommandExecuted(object p)
        {
            cardDataElementIecS1.ActivityIndicator = 0;
            NotifyPropertyChanged("IsActivityS1");
        }
        public ICommand DeactivateS2Command { get; set; }

        public void OnDeactivateS2CommandExecuted(object p)
        {
            cardDataElementIecS2.ActivityIndicator = 0;
            NotifyPropertyChanged("IsActivityS2");
        }

        /// <summary>
        /// Public references to the per-server records. Every address, group and activity member
        /// above dereferences them.
        /// </summary>
        public Configuration.Sections.CardDataElementIec cardDataElementIecS1;
        public Configuration.Sections.CardDataElementIec cardDataElementIecS2;

        /// <summary>
        /// Both records are required: Id is read from the first one immediately, and each of the
        /// four commands wraps its handler in a LambdaCommand.
        /// </summary>
        public MemoryMap60870Input(Configuration.Sections.CardDataElementIec cardDataElementIecS1, Configuration.Sections.CardDataElementIec cardDataElementIecS2)
        {
            this.cardDataElementIecS1 = cardDataElementIecS1;
            this.cardDataElementIecS2 = cardDataElementIecS2;

            Id = cardDataElementIecS1.UniqueSignalIdentifier;

            ActivateS1Command = new Command.LambdaCommand(OnActivateS1CommandExecuted);
            ActivateS2Command = new Command.LambdaCommand(OnActivateS2CommandExecuted);

            DeactivateS1Command = new Command.LambdaCommand(OnDeactivateS1CommandExecuted);
            DeactivateS2Command = new Command.LambdaCommand(OnDeactivateS2CommandExecuted);
        }

        public MemoryMap60870Input(string name, uint address1, uint address2, string group1, string group2)
        {

        }

        /// <summary>
        /// NameInput has no setter, so this call is how bound views are told to re-read it, for
        /// example after the name behind Id changes.
        /// </summary>
        public void UpdateName()
        { 
            NotifyPropertyChanged("NameInput");
        }
    }

    public class ModuleSettings60870Model
    {

    }
}
