/*
 * Binds a 101 telecontrol element to a Modbus TU entry. The constructor and GetIDs both take the
 * Modbus command from the element's server side and rebuild the client data encoding through
 * ApplyTuClientDataEncoding. GetIDs then raises change notifications so the TU-specific fields
 * refresh. Both the editability of the 32-bit signed/unsigned choice and whether activation is
 * blocked depend on the wrapped element.
 */
using Helpers;
using Configuration.Sections;


namespace ELRITOR.Model.HibiscusModels
{
    public class Modbus101TU : ModbusInputs
    {
        #region Поля

        private ElementTUData TUElement { get; set; }

        #endregion

        #region Конструктор

        public Modbus101TU(ElementTUData tUElement, CardDataElement cardDataElement)
        {
            // Assigned first, because IsBoTypeChoiceEditable, which is passed a few lines below,
            // reads this element.
            TUElement = tUElement;
            CardDataElement = cardDataElement;

            CardDataElement.ElementTypeIdentifier = (byte)CardDataElementEnum.TUData;
            // The command code must be set before ApplyTuClientDataEncoding, which checks it to
            // choose between a register encoding and zero.
            CardDataElement.ModbusCommandCode = tUElement.GetModbusServerCommandCode();
            ApplyTuClientDataEncoding(
                CardDataElement,
                tUElement.IsRegisterCommand ? tUElement.GetServerDataEncodingTypeCode() : (byte)0,
                IsBoTypeChoiceEditable);
        }

        #endregion

        #region Свойства

        public string[] CommandList => TuCommandList;

        #endregion

        #region Методы

        public override string GetName()
        {
            CardDataElementEnum tdElement = (CardDataElementEnum)CardDataElement.ElementTypeIdentifier;
            return $"{tdElement.GetDescription()}:{TUElement.Address} - {TUElement.Name}";
        }

        public override object SourceElement => TUElement;

        /// <summary>
        /// True only for ASDU command type 6; the user may then pick 32-bit unsigned or signed
        /// instead of taking the server type.
        /// </summary>
        public override bool IsBoTypeChoiceEditable => TUElement.AsduCommandType == 6;

        /// <summary>
        /// A non-null reason makes the base IsEnabled setter refuse activation and show this text
        /// in the bottom line.
        /// </summary>
        public override string ActivationBlockedReason =>
            TUElement.IsDoubleBitTU
                ? $"Нельзя активировать «{TUElement.Name}» - в клиенте 101/104 для этого ТУ выбран тип ASDU C_DC_NA"
                : null;

        public override void GetIDs()
        {
            CardDataElement.UniqueSignalIdentifier = TUElement.SignalId;
            CardDataElement.ModbusCommandCode = TUElement.GetModbusServerCommandCode();
            ApplyTuClientDataEncoding(
                CardDataElement,
                TUElement.IsRegisterCommand ? TUElement.GetServerDataEncodingTypeCode() : (byte)0,
                IsBoTypeChoiceEditable);
            // These notifications refresh every binding whose value depends on the command code or
            // the encoding that was just rewritten.
            NotifyPropertyChanged("IsTuDataFieldsVisible");
            NotifyPropertyChanged("IsReadOnlyTypeDataVisible");
            NotifyPropertyChanged("ModbusCommandStr");
            NotifyPropertyChanged("TuCommandList");
            NotifyPropertyChanged("IsBoTypeChoiceEditable");
            NotifyPropertyChanged("BoTypeChoiceIndex");
        }

        #endregion
    }
}
