/*
 * Wraps one configured analog output as an IEC 60870 memory-map entry. The constructor binds a
 * card data element to the output and creates the S1 activate and deactivate commands.
 */
namespace ELRITOR.Model.ElritorDIN_Models
{
    using Configuration.Sections;
    using Helpers;


    /// <summary>
    /// Аналоговый выход
    /// </summary>
    public class MemoryMaps60870AO : MemoryMaps60870Input
    {
        private DeviceConfiguration.Sections.AOutput aOutput;
        /// <summary>
        /// The label is "AO" plus the output Number, then the name; for example, Number 2 with Name
        /// "Valve" gives "AO2 - Valve".
        /// </summary>
        public override string GetName() { return $"AO{aOutput.Number} - " + aOutput.Name; }
        public MemoryMaps60870AO(CardDataElementIec cardDataElementServ1, DeviceConfiguration.Sections.AOutput aOutput)
        {
            CardDataElement = cardDataElementServ1;
            this.aOutput = aOutput;
            ActivateS1Command = new Command.LambdaCommand(OnActivateS1CommandExecuted);
            DeactivateS1Command = new Command.LambdaCommand(OnDeactivateS1CommandExecuted);
            NotifyPropertyChanged(null);

        }
    }
}
