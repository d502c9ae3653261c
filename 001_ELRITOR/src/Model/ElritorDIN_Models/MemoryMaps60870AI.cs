/*
 * Wraps one configured analog input as an IEC 60870 memory-map entry. The constructor binds a card
 * data element to the input and creates the S1 activate and deactivate commands.
 */
namespace ELRITOR.Model.ElritorDIN_Models
{
    using Configuration.Sections;
    using Helpers;


    /// <summary>
    /// Аналоговый вход
    /// </summary>
    public class MemoryMaps60870AI : MemoryMaps60870Input
    {
        private DeviceConfiguration.Sections.AInput aInput;

        /// <summary>
        /// Unlike the other channel kinds, this label prefix comes from the shared DeviceModel
        /// instance, which formats the input's Id and Number; aInput must be non-null here.
        /// </summary>
        public override string GetName() { return DeviceModel.GetInstans().FormatAnalogChannel(aInput.Id, aInput.Number) + " - " + aInput.Name; }
        public MemoryMaps60870AI(CardDataElementIec cardDataElementServ1, DeviceConfiguration.Sections.AInput aInput)
        {
            CardDataElement = cardDataElementServ1;
            this.aInput = aInput;
            ActivateS1Command = new Command.LambdaCommand(OnActivateS1CommandExecuted);
            DeactivateS1Command = new Command.LambdaCommand(OnDeactivateS1CommandExecuted);
            NotifyPropertyChanged(null);
        }
    }
}
