/*
 * Wraps a 101 telemetry element as a Modbus TI entry backed by a CardDataElement. The constructor
 * tags the card element as TIData and writes the requested data type, GetName builds the list
 * label, and GetIDs copies the element's signal identifier into the card element.
 */
using System;
using Configuration.Sections;
using Helpers;


namespace ELRITOR.Model.HibiscusModels
{
    public class Modbus101TI : ModbusInputs
    {
        #region Поля

        /// <summary>
        /// The telemetry element this entry describes; it supplies the address, the name and the
        /// signal identifier.
        /// </summary>
        private TeleElement101 TIElement { get; set; }

        #endregion

        #region Свойства

        public string[] CommandList { get; } = { "03", "04" };

        public string[] TypeDataList { get; } =
        {
            "16 Bit Unsigned",
            "16 Bit Signed",
            "32 Bit Unsigned",
            "32 Bit Signed",
            "64 Bit Unsigned",
            "64 Bit Signed",
            "32 Bit Float",
            "64 Bit Double"
        };

        public string[] ByteOrderList { get; } =
        {
            "Big-endian",
            "Little-endian",
            "Big-endian byte-swap",
            "Little-endian byte-swap",
        };

        #endregion

        #region Конструктор

        public Modbus101TI(TeleElement101 tIElement, CardDataElement cardDataElement, byte codeDataType)
        {
            TIElement = tIElement;
            CardDataElement = cardDataElement;

            // Tagging must come before the TypeData write, because the base setter handles TUData
            // rows differently and can drop the value.
            CardDataElement.ElementTypeIdentifier = (byte)CardDataElementEnum.TIData;
            // Stored in bits 2–4 of DataEncodingTypeCode; a code below 2 also resets the byte
            // order to big-endian.
            TypeData = codeDataType;
        }

        #endregion

        #region Методы

        public override string GetName()
        {
            CardDataElementEnum tdElement = (CardDataElementEnum)CardDataElement.ElementTypeIdentifier;
            return $"{tdElement.GetDescription()}:{TIElement.Address} - {TIElement.IdentifiersName}";
        }

        public override object SourceElement => TIElement;

        public override void GetIDs()
        {
            CardDataElement.UniqueSignalIdentifier = TIElement.SignalIdentifier;
        }
        #endregion

    }
}
