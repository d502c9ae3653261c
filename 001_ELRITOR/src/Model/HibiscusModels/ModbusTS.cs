/*
 * Wraps a TeleElementSignal as a Modbus TS entry. The constructor tags the CardDataElement as
 * TSData, GetName joins the enum description, address and names, and GetIDs copies the signal
 * identifier into the card element.
 */
using Helpers;
using Configuration.Sections;


namespace ELRITOR.Model.HibiscusModels
{
    public class ModbusTS : ModbusInputs
    {
        #region Поля

        private TeleElementSignal TSElement { get; set; }       

        #endregion

        #region Свойства

        public string[] CommandList { get; } = { "01", "02" };

        #endregion

        #region Конструктор

        public ModbusTS(TeleElementSignal tSElement, CardDataElement cardDataElement)
        {
            TSElement = tSElement;
            CardDataElement = cardDataElement;

            // As TSData, the base RegisterCount is 1 and TuCommandList is empty, whatever TypeData
            // holds.
            CardDataElement.ElementTypeIdentifier = (byte)CardDataElementEnum.TSData;
        }

        #endregion

        #region Методы

        public override string GetName()
        {
            CardDataElementEnum tdElement = (CardDataElementEnum)CardDataElement.ElementTypeIdentifier;
            return tdElement.GetDescription() + ":" + TSElement.Address + " - " + TSElement.IdentifiersName;
        }

        public override void GetIDs()
        {
            CardDataElement.UniqueSignalIdentifier = TSElement.SignalIdentifier;
        }

        #endregion

    }
}
