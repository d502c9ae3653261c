/*
 * Builds a memory map for two IEC 60870 servers. MemoryMap60870 is a named group whose IsChecked
 * is pushed down to every MemoryMap60870Input it holds. Each input wraps two CardDataElementIec
 * records, one per server. Its address, group and activity properties have no backing fields of
 * their own; they read and write fields of those records. Names come from the device model, and
 * four commands switch each server's activity indicator.
 */
using Configuration.Sections;
using ELRITOR.Command;
using Helpers;
using System.Windows.Input;

namespace ELRITOR.Model.AdditionalModels.SettingsModels
{
    public class MemoryMap60870 : Notifier
    {
        private string name;
        public string Name
        {
            get { return name; }
            set { name = value; NotifyPropertyChanged("Name"); }
        }
        /// <summary>
        /// The setter propagates the value to the inputs first and notifies the group afterwards.
        /// MemoryMap60870Inputs must be non-null before IsChecked is assigned, or the loop throws.
        /// </summary>
        private bool isChecked;
        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                isChecked = value;
                UpdateInputs();
                NotifyPropertyChanged("IsChecked");
            }
        }

        /// <summary>
        /// Obtained anew from DeviceModel.GetInstans() on every read; nothing is cached in this
        /// class.
        /// </summary>
        public DeviceModel model => DeviceModel.GetInstans();

        /// <summary>
        /// Copies the group flag onto each input, and each input's setter notifies its own row, so
        /// checking the group checks every row.
        /// </summary>
        public void UpdateInputs()
        {
            foreach (MemoryMap60870Input memoryMap60870Input in MemoryMap60870Inputs)
            {
                memoryMap60870Input.IsChecked = IsChecked;
            }
        }

        private System.Collections.ObjectModel.ObservableCollection<MemoryMap60870Input> memoryMap60870Inputs;
        public System.Collections.ObjectModel.ObservableCollection<MemoryMap60870Input> MemoryMap60870Inputs
        {
            get { return memoryMap60870Inputs; }
            set
            {
                memoryMap60870Inputs = value;
                NotifyPropertyChanged("MemoryMap60870Inputs");
            }
        }

        public MemoryMap60870(string name, System.Collections.ObjectModel.ObservableCollection<MemoryMap60870Input> memoryMap60870Inputs)
        {
            Name = name;
            MemoryMap60870Inputs = memoryMap60870Inputs;
        }
    }

    public class MemoryMap60870Input : Notifier
    {
        /// <summary>
        /// Taken from the server 1 record in the constructor and used as the lookup key for
        /// NameInput. Being a copied uint, it does not follow later changes to that record's
        /// identifier.
        /// </summary>
        public uint Id;
        private bool isChecked;

        public CardDataElementIec cardDataElementIecS1;
        public DeviceModel model => DeviceModel.GetInstans();


        /// <summary>
        /// Built from the description of the server 1 record's ElementTypeIdentifier, cast to
        /// CardDataElementEnum, then ": ", then the name that model.GetNameById returns for Id. No
        /// field backs this getter, so the view shows a new name only after UpdateName notifies.
        /// </summary>
        public string NameInput
        {
            get => ((HibiscusModels.CardDataElementEnum)cardDataElementIecS1.ElementTypeIdentifier).GetDescription() + ": " + model.GetNameById(Id);
        }

        /// <summary>
        /// Writes go into the server 1 record's ElementAddress. The server 2 address lives in the
        /// other record and is edited separately.
        /// </summary>
        public uint AddressServer1
        {
            get { return cardDataElementIecS1.ElementAddress; }
            set {
                cardDataElementIecS1.ElementAddress = value;
                NotifyPropertyChanged("AddressServer1");
            }
        }
        public uint AddressServer2
        {
            get { return cardDataElementIecS2.ElementAddress; }
            set
            {
                if (cardDataElementIecS2 == null) return;
                cardDataElementIecS2.ElementAddress = value;
                NotifyPropertyChanged("AddressServer2");
            }
        }


        /// <summary>
        /// Group identifiers are bytes, so only values from 0 to 255 can be held.
        /// </summary>
        public byte GroupServer1
        {
            get => cardDataElementIecS1.GroupIdentifier;
            set
            {
                cardDataElementIecS1.GroupIdentifier = value;
                NotifyPropertyChanged("GroupServer1");
            }
        }
        public byte GroupServer2
        {
            get => cardDataElementIecS2.GroupIdentifier;
            set
            {
                if (cardDataElementIecS2 == null) return;
                cardDataElementIecS2.GroupIdentifier = value;
                NotifyPropertyChanged("GroupServer2");
            }
        }

        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                isChecked = value;
                NotifyPropertyChanged("IsChecked");
            }
        }

        /// <summary>
        /// Null when server 2 is missing or lacks the signal; the server 2 setters and commands
        /// then change nothing.
        /// </summary>
        public CardDataElementIec cardDataElementIecS2;

        /// <summary>
        /// Reads true only when ActivityIndicator equals exactly 1; any other byte counts as
        /// inactive. The setter writes 1 or 0 without notifying; the commands below do notify.
        /// </summary>
        public bool IsActivityS1
        {
            get => cardDataElementIecS1.ActivityIndicator == 1;
            set
            {
                cardDataElementIecS1.ActivityIndicator = (byte)(value ? 1 : 0);
            }
        }

        public bool IsActivityS2
        {
            get => cardDataElementIecS2.ActivityIndicator == 1;
            set
            {
                if (cardDataElementIecS2 == null) return;
                cardDataElementIecS2.ActivityIndicator = (byte)(value ? 1 : 0);
            }
        }

        public ICommand ActivateS1Command { get; set; }
        /// <summary>
        /// Sets the server 1 indicator to 1 and notifies IsActivityS1, so a toggle bound to that
        /// property refreshes.
        /// </summary>
        public void OnActivateS1CommandExecuted(object p)
        {

            cardDataElementIecS1.ActivityIndicator = 1;
            NotifyPropertyChanged(nameof(IsActivityS1));
        }
        public ICommand ActivateS2Command { get; set; }
        public void OnActivateS2CommandExecuted(object p)
        {
            if (cardDataElementIecS2 == null) return;
            cardDataElementIecS2.ActivityIndicator = 1;
            NotifyPropertyChanged(nameof(IsActivityS2));
        }
        public ICommand DeactivateS1Command { get; set; }

        public void OnDeactivateS1CommandExecuted(object p)
        {
            cardDataElementIecS1.ActivityIndicator = 0;
            NotifyPropertyChanged(nameof(IsActivityS1));
        }
        public ICommand DeactivateS2Command { get; set; }

        public void OnDeactivateS2CommandExecuted(object p)
        {
            if (cardDataElementIecS2 == null) return;
            cardDataElementIecS2.ActivityIndicator = 0;
            NotifyPropertyChanged(nameof(IsActivityS2));
        }

        /// <summary>
        /// Both records are held for the life of the row, and Id is read from the server 1 record
        /// only. Each command wraps its handler in a LambdaCommand.
        /// </summary>
        public MemoryMap60870Input(CardDataElementIec cardDataElementIecS1, CardDataElementIec cardDataElementIecS2)
        {
            this.cardDataElementIecS1 = cardDataElementIecS1;
            this.cardDataElementIecS2 = cardDataElementIecS2;

            Id = cardDataElementIecS1.UniqueSignalIdentifier;

            ActivateS1Command = new LambdaCommand(OnActivateS1CommandExecuted);
            ActivateS2Command = new LambdaCommand(OnActivateS2CommandExecuted);
            DeactivateS1Command = new LambdaCommand(OnDeactivateS1CommandExecuted);
            DeactivateS2Command = new LambdaCommand(OnDeactivateS2CommandExecuted);
        }

        public MemoryMap60870Input(string name, uint address1, uint address2, string group1, string group2)
        {
        }

        /// <summary>
        /// Call this after the device model's names change, so that NameInput is read again.
        /// </summary>
        public void UpdateName()
        {
            NotifyPropertyChanged(nameof(NameInput));
        }
    }
}
