/*
 * Builds the display name of a flexible analog output and offers fixed option lists for the
 * command code, the data type and the byte order. GetName joins the signal's output order and
 * name, and puts the card element's type description in front when a card element is attached.
 */
using Configuration.Sections;
using Helpers;

namespace ELRITOR.Model.HibiscusModels
{
    public class FlexibleAO : ModbusInputs
    {
        public string[] CommandList { get; } = { "03", "04" };
        /// <summary>
        /// The data type and byte order lists are fixed display text only. Nothing in this class
        /// stores a selection from them.
        /// </summary>
        public string[] TypeDataList { get; } = { "16 Bit Unsigned", "16 Bit Signed", "32 Bit Unsigned", "32 Bit Signed", "64 Bit Unsigned", "64 Bit Signed", "32 Bit Float", "64 Bit Double" };
        public string[] ByteOrderList { get; } = { "Big-endian", "Little-endian", "Big-endian byte-swap", "Little-endian byte-swap" };
        private AnalogOutputSignalProperties aFLOutput;

        public FlexibleAO(CardDataElement cardDataElement, AnalogOutputSignalProperties aFLOutput)
        {
            CardDataElement = cardDataElement;
            this.aFLOutput = aFLOutput;
            NotifyPropertyChanged(null);
        }

        public override string GetName()
        {
            if (this.CardDataElement == null)
            {
                return this.aFLOutput.OutputOrder + " - FLAO " + this.aFLOutput.Name;
            }
            else
            {
                // With a card element attached, the enum description of its ElementTypeIdentifier
                // comes first, followed by a colon and then the same text as the plain branch.
                return ((CardDataElementEnum)this.CardDataElement.ElementTypeIdentifier).GetDescription() + ":" + this.aFLOutput.OutputOrder + " - FLAO " + this.aFLOutput.Name;
            }
        }
    }
}
