/*
 * Presents a TU server signal as a Modbus row whose command choices are the inherited
 * TuCommandList. Its constructor marks the card data element as TU and rewrites the element's data
 * encoding from the server code chosen by the signal id, so the element changes as soon as the row
 * is built.
 */
using ELRITOR.Model.ElritorDIN_Models;
using Configuration.Sections;
using DeviceConfiguration.Sections;
using ELRITOR.Model.HibiscusModels;

namespace ELRITOR.Model.ElritorDIN_Models
{
    public class ModbusTU: ModbusInputs
    {
        public override string GetName()
        {

            // The constructor has already set this identifier to TU, so the description is that of
            // the TU value.
            CardDataElementEnum element = (CardDataElementEnum)CardDataElement.ElementTypeIdentifier;

            return $"{(global::Helpers.EnumExtensions.GetDescription(element))}:{TUInput.Number} - ";
        }
        public TInput TUInput { get; set; }
        /// <summary>
        /// Because the constructor makes every element TU, this list is always one of the pairs
        /// 05/15 or 06/16, never empty.
        /// </summary>
        public string[] CommandList { get => TuCommandList; }



        /// <param name="cardDataElement">ТУ-настройки сигнала</param>
        /// <param name="tUInput">Экземпляр сигнала на вкладке &quot;ТУ&quot;</param>
        public ModbusTU(CardDataElement cardDataElement, TInput tUInput)
        {
            CardDataElement = cardDataElement;
            // The element is the one held in the card data, so marking it TU changes it there, and
            // every TU rule in ModbusInputs applies from then on.
            CardDataElement.ElementTypeIdentifier = (byte)CardDataElementEnum.TU;
            // The encoding is chosen from the low byte of the id and applied against the element's
            // stored command and encoding; a command other than 0x06 or 0x10 zeroes it.
            ModbusInputs.ApplyTuClientDataEncoding(CardDataElement, ModbusInputs.GetTuServerDataEncodingTypeCode(cardDataElement.UniqueSignalIdentifier));
            TUInput = tUInput;
            NotifyPropertyChanged(null);
        }
    }
}
