/*
 * Builds the display name of a flexible discrete output and offers a fixed list of two command
 * codes. GetName joins the signal's output order and name, and puts the card element's type
 * description in front when a card element is attached.
 */
using Configuration.Sections;
using Helpers;

namespace ELRITOR.Model.HibiscusModels
{
    public class FlexibleDO : ModbusInputs
    {
        /// <summary>
        /// Each instance gets its own array with the same two codes. Nothing in this class stores
        /// which one is chosen.
        /// </summary>
        public string[] CommandList { get; } = { "01", "02" };
        private DiscreteOutputSignalProperties dFLOutput;

        public FlexibleDO(CardDataElement cardDataElement, DiscreteOutputSignalProperties dFLOutput)
        {
            CardDataElement = cardDataElement;
            this.dFLOutput = dFLOutput;
            NotifyPropertyChanged(null);
        }

        public override string GetName()
        {
            if (this.CardDataElement == null)
            {
                // With no card element, an OutputOrder of 3 and a Name of "K1" give "3 - FLDO K1".
                return this.dFLOutput.OutputOrder + " - FLDO " + this.dFLOutput.Name;
            }
            else
            {
                return ((CardDataElementEnum)this.CardDataElement.ElementTypeIdentifier).GetDescription() + ":" + this.dFLOutput.OutputOrder + " - FLDO " + this.dFLOutput.Name;
            }
        }
    }
}
