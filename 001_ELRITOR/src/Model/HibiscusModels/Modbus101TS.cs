/*
 * Presents a 101 telemetry element as a Modbus TS entry. The constructor tags the CardDataElement
 * as TSData and replaces the default command list, GetName builds the label from the enum
 * description, address and name, and GetIDs copies the element's signal identifier into the card
 * element.
 */
using Helpers;
using Configuration.Sections;


namespace ELRITOR.Model.HibiscusModels
{
    public class Modbus101TS : ModbusInputs
    {
        #region Поля

        private TeleElement101 TSElement { get; set; }       

        #endregion

        #region Свойства

        public string[] CommandList { get; } = { "01", "02" };

        #endregion

        #region Конструктор

        public Modbus101TS(TeleElement101 tSElement, CardDataElement cardDataElement, string[] commandList)
        {
            TSElement = tSElement;
            CardDataElement = cardDataElement;
            CardDataElement.ElementTypeIdentifier = (byte)CardDataElementEnum.TSData;
            // A getter-only auto-property can be assigned in the constructor, so the caller's
            // array replaces the default {"01","02"}; passing null leaves CommandList null.
            CommandList = commandList;
        }

        #endregion

        #region Методы

        public override string GetName()
        {
            CardDataElementEnum tdElement = (CardDataElementEnum)CardDataElement.ElementTypeIdentifier;
            return tdElement.GetDescription() + ":" + TSElement.Address.ToString() + " - " + TSElement.IdentifiersName;
        }

        public override object SourceElement => TSElement;

        public override void GetIDs()
        {
            CardDataElement.UniqueSignalIdentifier = TSElement.SignalIdentifier;
        }

        #endregion

    }
}
