/*
 * Wraps one configured discrete output as an IEC 60870 memory-map entry. The constructor pairs a
 * card data element with the output and creates the S1 activate and deactivate commands.
 */
namespace ELRITOR.Model.ElritorDIN_Models
{
    using Configuration.Sections;
    using Helpers;


    /// <summary>
    /// Дискретный выход
    /// </summary>
    public class MemoryMaps60870DO : MemoryMaps60870Input
    {
        private DeviceConfiguration.Sections.DOutput dOutput;
        /// <summary>
        /// For example, Number 1 with Name "Relay" gives the label "DO1 - Relay".
        /// </summary>
        public override string GetName() { return  $"DO{dOutput.Number} - " + dOutput.Name; }
        public MemoryMaps60870DO(CardDataElementIec cardDataElementServ1, DeviceConfiguration.Sections.DOutput dOutput)
        {

            CardDataElement = cardDataElementServ1;
            this.dOutput = dOutput;
            ActivateS1Command = new Command.LambdaCommand(OnActivateS1CommandExecuted);
            DeactivateS1Command = new Command.LambdaCommand(OnDeactivateS1CommandExecuted);
            NotifyPropertyChanged(null);

        }
    }
}
