/*
 * Wraps one discrete output signal properties record as an IEC 60870 memory-map entry. The
 * constructor stores the card data element and the record, then creates the S1 commands.
 */
namespace ELRITOR.Model.ElritorDIN_Models
{
    using Configuration.Sections;
    using Helpers;





    /// <summary>
    /// Дискретный сигнал по программируемой логике на выход
    /// </summary>
    public class MemoryMaps60870FLDO : MemoryMaps60870Input
    {
        private DiscreteOutputSignalProperties discreteOutputSignalProperties;
        /// <summary>
        /// The label uses OutputOrder as its number; for example, OutputOrder 4 with Name "Trip"
        /// gives "FLDO4 - Trip".
        /// </summary>
        public override string GetName() { return $"FLDO{discreteOutputSignalProperties.OutputOrder} - " + discreteOutputSignalProperties.Name; }

        public MemoryMaps60870FLDO(CardDataElementIec cardDataElementServ1, DiscreteOutputSignalProperties discreteOutputSignalProperties)
        {
            CardDataElement = cardDataElementServ1;
            this.discreteOutputSignalProperties = discreteOutputSignalProperties;
            ActivateS1Command = new Command.LambdaCommand(OnActivateS1CommandExecuted);
            DeactivateS1Command = new Command.LambdaCommand(OnDeactivateS1CommandExecuted);
            // The null notification comes only after the element and the record are both stored,
            // so GetName can already resolve.
            NotifyPropertyChanged(null);
        }

    }
}
