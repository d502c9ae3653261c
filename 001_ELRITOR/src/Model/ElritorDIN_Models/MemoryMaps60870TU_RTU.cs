/*
 * Ties a TU element to a main card data element and to a card data element for the first 104
 * server. The activity, address and group setters write to the base and then mirror the value into
 * the 104 element. The constructor always places both elements in group 253. GetIDs copies the
 * element's signal identifiers into each attached card element.
 */
namespace ELRITOR.Model.ElritorDIN_Models
{
    using Configuration.Sections;
    using global::Helpers;
    using ELRITOR.Model.HibiscusModels;


    /// <summary>
    /// Телетелеуправление
    /// </summary>
    public class MemoryMaps60870TU_RTU : MemoryMaps60870Input
    {
        private TUElement TeleElementU;
        /// <summary>
        /// The label is the description of the main element's type, then ":", the element's
        /// StartAddress, " - " and its IdentifiersNames.
        /// </summary>
        public override string GetName() { return ((CardDataElementEnum)CardDataElement.ElementTypeIdentifier).GetDescription() + ":" + TeleElementU.StartAddress.ToString() + " - " + TeleElementU.IdentifiersNames; }

        /// <summary>
        /// Доступ к КЭ через IEC 60870-5-104 сервер 1
        /// </summary>
        public CardDataElementIec CardDataElementServ1_104 { get; set; }
        /// <summary>
        /// This class never assigns the second 104 element. GetIDs reads it only when it is
        /// non-null.
        /// </summary>
        public CardDataElementIec CardDataElementServ2_104 { get; set; }

        public uint AddressServer1_104
        {
            // A missing 104 element reads as address 0. Setting a value then changes nothing, but
            // the notification is still raised.
            get { return CardDataElementServ1_104 == null ? 0 : CardDataElementServ1_104.ElementAddress; }
            set
            {
                if (CardDataElementServ1_104 != null)
                    CardDataElementServ1_104.ElementAddress = value;
                NotifyPropertyChanged(nameof(AddressServer1_104));
            }
        }

        /// <summary>
        /// Признак активности для сервера S1_104
        /// </summary>
        public bool IsEnabledS1_104
        {
            get
            {
                // The flag is true only when the indicator equals 1. An absent element compares
                // null with 1 and yields false.
                return CardDataElementServ1_104?.ActivityIndicator == 1;
            }
            set
            {
                if (CardDataElementServ1_104 != null)
                    CardDataElementServ1_104.ActivityIndicator = (byte)(value ? 1 : 0);
                NotifyPropertyChanged(nameof(IsEnabledS1_104));
            }
        }

        /// <summary>
        /// Признак активности для сервера S1
        /// </summary>
        public override bool IsEnabledS1
        {
            get => base.IsEnabledS1;
            set
            {
                // The base flag is updated before the 104 flag, so both servers share one activity
                // state after the assignment.
                base.IsEnabledS1 = value;
                IsEnabledS1_104 = value;
            }
        }

        /// <summary>
        /// Адрес пользовательского процесса сервера 61850
        /// </summary>
        public override uint AddressServer
        {
            get => base.AddressServer;
            set
            {
                // Writes the same value to the base address and to the 104 element's address.
                base.AddressServer = value;
                AddressServer1_104 = value;
            }
        }

        /// <summary>
        /// Номер группы клонированного КЭ сервера 61850
        /// </summary>
        public override byte GroupServer
        {
            get => base.GroupServer;
            set
            {
                // Copies the group into the 104 element when one exists, and raises no extra
                // notification for it.
                base.GroupServer = value;

                if (CardDataElementServ1_104 != null)
                    CardDataElementServ1_104.GroupIdentifier = value;

            }
        }

        public override void GetIDs()
        {
            CardDataElement.UniqueSignalIdentifier = TeleElementU.SignalIdentifiers;

            // This line needs a non-null CardDataElementServ1_104, because it has no null guard.
            CardDataElementServ1_104.UniqueSignalIdentifier = TeleElementU.SignalIdentifiers;

            if (CardDataElementServ2_104 != null)
                CardDataElementServ2_104.UniqueSignalIdentifier = TeleElementU.SignalIdentifiers;
        }

        public MemoryMaps60870TU_RTU(CardDataElementIec cardDataElementServ1, TUElement teleElementU, CardDataElementIec cardDataElementServ1_104)
        {
            CardDataElement = cardDataElementServ1;
            CardDataElementServ1_104 = cardDataElementServ1_104;
            TeleElementU = teleElementU;

            // Unlike the command-type-dependent choice in the telecontrol class, group 253 is
            // applied here without condition, so cardDataElementServ1_104 must not be null.
            CardDataElement.GroupIdentifier = 253;
            CardDataElementServ1_104.GroupIdentifier = 253;
            if (CardDataElementServ2_104 != null)
                CardDataElementServ2_104.GroupIdentifier = 253;

            ActivateS1Command = new Command.LambdaCommand(OnActivateS1CommandExecuted);
            DeactivateS1Command = new Command.LambdaCommand(OnDeactivateS1CommandExecuted);
            NotifyPropertyChanged(null);

        }
    }
}
