/*
 * Wraps a flexible-logic discrete output and its card data element as a Modbus row. All settings
 * editing is inherited from ModbusInputs, and this class adds a label built from the output's
 * order and name.
 */
using Configuration.Sections;

namespace ELRITOR.Model.ElritorDIN_Models
{
    public class FlexibleDO : ModbusInputs
    {
        DiscreteOutputSignalProperties dFLOutput;

        public string[] CommandList { get; } = new string[] { "01", "02" };

        public override string GetName()
        {
            return $"FLDO{dFLOutput.OutputOrder} - " + dFLOutput.Name;
        }

        public FlexibleDO(CardDataElement cardDataElement, DiscreteOutputSignalProperties dFLOutput)
        {
            CardDataElement = cardDataElement;
            this.dFLOutput = dFLOutput;

            // A null property name follows the INotifyPropertyChanged convention for all
            // properties, so bindings reread everything once both fields are set.
            NotifyPropertyChanged(null);
        }
    }
}
