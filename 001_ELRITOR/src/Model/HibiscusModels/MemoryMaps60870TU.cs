/*
 * A TU mapping model keeps one command's IEC 101 and IEC 104 memory-map entries for two servers in
 * step. The constructor sets the group identifier from the element's AsduCommandType, aligns each
 * 101/104 pair and then wires the commands. The ASDU type is read-only, and its combo list is
 * narrowed to the single matching type.
 */
using Configuration.Sections;
using ELRITOR;
using ELRITOR.Command;
using Helpers;
using System.ComponentModel;
using System.Linq;

namespace ELRITOR.Model.HibiscusModels
{
    /// <summary>
    /// Данные маппинга элемента телесигнализации для IEC101 и IEC104 с переключением между серверами
    /// </summary>
    public class MemoryMaps60870TU : MemoryMaps60870TuDualServer
    {
        private ElementTUData TeleElementU;

        /// <summary>
        /// Returning false makes IsEnabledTuDataSetS1 and IsEnabledTuDataSetS2 false whatever the
        /// activity, since both are CanEditTuAsduType &amp;&amp; IsEnabledSn.
        /// </summary>
        public override bool CanEditTuAsduType => false;

        public override BindingList<TypeAndValue> ListTypeTU
        {
            get
            {
                // A new one-item list is built on each read: AsduCommandType 3 maps to 49, giving
                // just "49:C_SE_NB"; an unknown type falls back to 45.
                byte mappedType = MemoryMaps60870Input.GetGroupIdentifierByAsduCommandType(TeleElementU.AsduCommandType);
                var onlyMatching = TuListType.Where(t => t.Value == mappedType).ToList();
                return new BindingList<TypeAndValue>(onlyMatching);
            }
        }

        /// <summary>
        /// Получить название для отображения
        /// </summary>
        public override string GetName()
        {
            CardDataElementEnum cardDataElement = (CardDataElementEnum)CardDataElementServ1.ElementTypeIdentifier;
            return cardDataElement.GetDescription() + ":" + TeleElementU.Address + " - " + TeleElementU.Name;
        }

        /// <summary>
        /// Выполнение логики по назначению меткам и текущим полям адресов
        /// </summary>
        public override void GetIDs()
        {
            // All four entries receive the same SignalId; CardDataElementServ1 and
            // CardDataElementServ1_104 are written without null checks, so both must be set, while
            // null second-server entries are skipped.
            CardDataElementServ1.UniqueSignalIdentifier = TeleElementU.SignalId;
            if (CardDataElementServ2 != null)
            {
                CardDataElementServ2.UniqueSignalIdentifier = TeleElementU.SignalId;
            }

            // IEC104 отдельные элементы
            CardDataElementServ1_104.UniqueSignalIdentifier = TeleElementU.SignalId;
            if (CardDataElementServ2_104 != null)
            {
                CardDataElementServ2_104.UniqueSignalIdentifier = TeleElementU.SignalId;
            }
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        public MemoryMaps60870TU(CardDataElementIec cardDataElementServ1, CardDataElementIec cardDataElementServ2, 
            ElementTUData teleElementU, CardDataElementIec cardDataElementServ1_104, CardDataElementIec cardDataElementServ2_104)
        {
            CardDataElementServ1 = cardDataElementServ1;
            CardDataElementServ2 = cardDataElementServ2;
            CardDataElementServ1_104 = cardDataElementServ1_104;
            CardDataElementServ2_104 = cardDataElementServ2_104;
            TeleElementU = teleElementU;

            // Order matters: all four entries are assigned first, because InitTuGroupIdentifiers
            // writes every non-null one and UnifyTuProtocolState then copies activity and address
            // from the active side of each 101/104 pair.
            InitTuGroupIdentifiers(MemoryMaps60870Input.GetGroupIdentifierByAsduCommandType(teleElementU.AsduCommandType));
            UnifyTuProtocolState();

            InitTuDualCommands();

            NotifyPropertyChanged(null);
        }
    }
}
