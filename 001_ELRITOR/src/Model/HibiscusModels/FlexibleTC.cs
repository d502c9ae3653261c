/*
 * Builds the display name of a flexible telecontrol input, using the inherited TuCommandList as
 * its command options. When a card element is given, the constructor stamps it as a flexible
 * telecontrol element before any name is built. GetName then uses the signal's ListOrder and Name,
 * with the element type description in front when an element exists.
 */
using Configuration.Sections;
using Helpers;

namespace ELRITOR.Model.HibiscusModels
{
    public class FlexibleTC : ModbusInputs
    {

        public string[] CommandList
        {
            get { return TuCommandList; }
        }


        private TeleControlInputSignalProperties teleControlSignal;

        public FlexibleTC(CardDataElement cardDataElement, TeleControlInputSignalProperties teleControlSignal)
        {
            CardDataElement = cardDataElement;
            this.teleControlSignal = teleControlSignal;
            if (CardDataElement != null)
            {
                // This overwrites whatever type the caller set on the element. As a result,
                // GetName's prefix always shows the description of FlexibleTeleControlInputs.
                CardDataElement.ElementTypeIdentifier = (byte)CardDataElementEnum.FlexibleTeleControlInputs;
            }
            NotifyPropertyChanged(null);
        }

        public override string GetName()
        {
            if (this.CardDataElement == null)
            {
                return this.teleControlSignal.ListOrder + " - FLTC " + this.teleControlSignal.Name;
            }
            else
            {
                return ((CardDataElementEnum)this.CardDataElement.ElementTypeIdentifier).GetDescription() + ":" + this.teleControlSignal.ListOrder + " - FLTC " + this.teleControlSignal.Name;
            }
        }
    }
}
