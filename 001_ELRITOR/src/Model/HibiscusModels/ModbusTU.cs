/*
 * Wraps a TUElement as a Modbus TU entry. The constructor and GetIDs rebuild the card element's
 * encoding from the element's server encoding with the user override disabled, so the data type
 * always follows the server. Unlike the 101 variant, the command code already in the
 * CardDataElement is kept, and it decides whether a register encoding or zero is written. GetIDs
 * then refreshes the dependent TU bindings.
 */
using Helpers;
using Configuration.Sections;


namespace ELRITOR.Model.HibiscusModels
{
    public class ModbusTU : ModbusInputs
    {
        #region Поля

        private TUElement TUElement { get; set; }

        #endregion

        #region Конструктор

        public ModbusTU(TUElement tUElement, CardDataElement cardDataElement)
        {
            TUElement = tUElement;
            CardDataElement = cardDataElement;

            CardDataElement.ElementTypeIdentifier = (byte)CardDataElementEnum.TUData;
            // Runs after the TUData tag; if a coil command is already stored in the card element,
            // the encoding becomes 0.
            ApplyTuClientDataEncoding(
                CardDataElement,
                tUElement.IsRegisterCommand ? tUElement.GetServerDataEncodingTypeCode() : (byte)0,
                allowUserOverrideType: false);
        }

        #endregion

        #region Свойства

        public string[] CommandList => TuCommandList;

        #endregion

        #region Методы

        public override string GetName()
        {
            CardDataElementEnum tdElement = (CardDataElementEnum)CardDataElement.ElementTypeIdentifier;
            // Shows the start address in both decimal and hex, e.g. 26 (0x1A).
            return $"{tdElement.GetDescription()}:{TUElement.StartAddress} (0x{TUElement.StartAddress:X2}) - {TUElement.IdentifiersNames}";
        }

        public override void GetIDs()
        {
            CardDataElement.UniqueSignalIdentifier = TUElement.SignalIdentifiers;
            ApplyTuClientDataEncoding(
                CardDataElement,
                TUElement.IsRegisterCommand ? TUElement.GetServerDataEncodingTypeCode() : (byte)0,
                allowUserOverrideType: false);
            NotifyPropertyChanged("IsTuDataFieldsVisible");
            NotifyPropertyChanged("ModbusCommandStr");
            NotifyPropertyChanged("TuCommandList");
        }

        #endregion

    }
}
