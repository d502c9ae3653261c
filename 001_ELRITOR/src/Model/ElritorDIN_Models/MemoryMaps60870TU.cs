/*
 * Ties a telecontrol element to a main card data element and to a card data element for the first
 * 104 server, and keeps the two in step. The overridden activity, address and group setters write
 * to the base first and then to the 104 element. The constructor picks a group from the element's
 * command type. GetIDs copies the element's signal identifier into every attached card element.
 */
namespace ELRITOR.Model.ElritorDIN_Models
{
    using Configuration.Sections;
    using global::Helpers;
    using ELRITOR.Model.HibiscusModels;


    /// <summary>
    /// Телетелеуправление
    /// </summary>
    public class MemoryMaps60870TU : MemoryMaps60870Input
    {
        private ElementTUData TeleElementU;
        /// <summary>
        /// The main element's type identifier is cast to CardDataElementEnum, and its description
        /// becomes the prefix, followed by ":", the telecontrol address, " - " and the name.
        /// </summary>
        public override string GetName() { return ((CardDataElementEnum)CardDataElement.ElementTypeIdentifier).GetDescription() + ":" + TeleElementU.Address.ToString() + " - " + TeleElementU.Name; }

        /// <summary>
        /// Доступ к КЭ через IEC 60870-5-104 сервер 1
        /// </summary>
        public CardDataElementIec CardDataElementServ1_104 { get; set; }
        /// <summary>
        /// Nothing in this class assigns this second 104 element. Only GetIDs reads it, and it
        /// skips the element when it is null.
        /// </summary>
        public CardDataElementIec CardDataElementServ2_104 { get; set; }

        /// <summary>
        /// Reads 0 when no 104 element is attached. In that case the setter drops the value but
        /// still raises the change notification.
        /// </summary>
        public uint AddressServer1_104
        {
            get { return CardDataElementServ1_104==null? 0 : CardDataElementServ1_104.ElementAddress; }
            set
            {
                if(CardDataElementServ1_104!=null)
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
                // Only an ActivityIndicator of exactly 1 counts as enabled. A missing element
                // gives null == 1, which is false.
                return CardDataElementServ1_104?.ActivityIndicator == 1;
            }
            set
            {
                if(CardDataElementServ1_104 != null)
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
                // The base flag is set first, then the 104 flag, so a single assignment changes
                // activity for both servers.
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
                // The address is mirrored into the 104 element, so both addresses are equal after
                // a set through this property.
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
                base.GroupServer = value;
                
                // Only the 104 element's group changes here. This setter raises no change
                // notification of its own.
                if (CardDataElementServ1_104 != null)
                    CardDataElementServ1_104.GroupIdentifier = value;

            }
        }

        public override void GetIDs()
        {
            CardDataElement.UniqueSignalIdentifier = TeleElementU.SignalId;

            // There is no null check here, so GetIDs requires CardDataElementServ1_104 to be set.
            CardDataElementServ1_104.UniqueSignalIdentifier = TeleElementU.SignalId;

            if(CardDataElementServ2_104!=null )
                CardDataElementServ2_104.UniqueSignalIdentifier = TeleElementU.SignalId;
            }

        public MemoryMaps60870TU(CardDataElementIec cardDataElementServ1, ElementTUData teleElementU, CardDataElementIec cardDataElementServ1_104)
        {
            CardDataElement = cardDataElementServ1;
            CardDataElementServ1_104 = cardDataElementServ1_104;
            TeleElementU = teleElementU;
            // Command type 0 puts both elements in group 253. Otherwise a double-bit element gets
            // 254, and any other element keeps its existing group. Either branch dereferences the
            // 104 element.
            if (teleElementU.AsduCommandType == 0)
            {
                CardDataElement.GroupIdentifier = 253;
                CardDataElementServ1_104.GroupIdentifier = 253;
                CardDataElementServ1_104.GroupIdentifier = 253;

            }
            else if (teleElementU.IsDoubleBitTU)
            {
                CardDataElement.GroupIdentifier = 254;
                CardDataElementServ1_104.GroupIdentifier = 254;
                CardDataElementServ1_104.GroupIdentifier = 254;
 
            }
            ActivateS1Command = new Command.LambdaCommand(OnActivateS1CommandExecuted);
            DeactivateS1Command = new Command.LambdaCommand(OnDeactivateS1CommandExecuted);
            NotifyPropertyChanged(null);

        }
    }
}
