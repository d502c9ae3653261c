/*
 * Wraps one configured discrete input as an IEC 60870 memory-map entry. The constructor binds a
 * card data element to the input, then creates the S1 commands.
 */
namespace ELRITOR.Model.ElritorDIN_Models
{
    using Configuration.Sections;
    using Helpers;

    /// <summary>
    /// Дискретный вход
    /// </summary>
    public class MemoryMaps60870DI : MemoryMaps60870Input
    {
        private DeviceConfiguration.Sections.DInput dInput;

        /// <summary>
        /// For example, Number 5 with Name "Door" gives the label "DI5 - Door".
        /// </summary>
        public override string GetName() { return $"DI{dInput.Number} - " + dInput.Name; }
        public MemoryMaps60870DI(CardDataElementIec cardDataElementServ1, DeviceConfiguration.Sections.DInput dInput)
        {
            CardDataElement = cardDataElementServ1;
            this.dInput = dInput;
            ActivateS1Command = new Command.LambdaCommand(OnActivateS1CommandExecuted);
            DeactivateS1Command = new Command.LambdaCommand(OnDeactivateS1CommandExecuted);
            // This runs last, after the element and commands exist, and passes null instead of a
            // single property name.
            NotifyPropertyChanged(null);
        }
    }
}
