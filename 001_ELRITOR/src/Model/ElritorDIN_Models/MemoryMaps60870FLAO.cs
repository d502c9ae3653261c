/*
 * Wraps one analog output signal properties record as an IEC 60870 memory-map entry. The
 * constructor stores the card data element and the record, then creates the S1 activate and
 * deactivate commands.
 */
namespace ELRITOR.Model.ElritorDIN_Models
{
    using Configuration.Sections;
    using Helpers;




    /// <summary>
    /// Аналоговый сигнал по программируемой логике на выход
    /// </summary>
    public class MemoryMaps60870FLAO:MemoryMaps60870Input
    {
        private AnalogOutputSignalProperties analogOutputSignal;
        /// <summary>
        /// The number in the label is OutputOrder, not a channel number; for example, OutputOrder 3
        /// with Name "Sum" gives "FLAO3 - Sum".
        /// </summary>
        public override string GetName() { return $"FLAO{analogOutputSignal.OutputOrder} - " + analogOutputSignal.Name; }

        public MemoryMaps60870FLAO(CardDataElementIec cardDataElementServ1, AnalogOutputSignalProperties analogOutputSignal)
        {
            CardDataElement = cardDataElementServ1;
            this.analogOutputSignal = analogOutputSignal;
            ActivateS1Command = new Command.LambdaCommand(OnActivateS1CommandExecuted);
            DeactivateS1Command = new Command.LambdaCommand(OnDeactivateS1CommandExecuted);
            NotifyPropertyChanged(null);
        }
    }
}
