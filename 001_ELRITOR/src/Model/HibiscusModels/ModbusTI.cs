/*
 * Wraps a TeleElementI as a Modbus TI entry. The constructor tags the CardDataElement as TIData
 * and writes the initial data type, GetName builds a label showing the address in both decimal and
 * hex, and GetIDs copies the signal identifier into the card element. SourceElement is not
 * overridden, so it stays null.
 */
using System;
using Configuration.Sections;
using Helpers;


namespace ELRITOR.Model.HibiscusModels
{
    public class ModbusTI : ModbusInputs
    {
        #region Поля

        private TeleElementI TIElement { get; set; }    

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

        public ModbusTI(TeleElementI tIElement, CardDataElement cardDataElement, byte codeDataType)
        {
            TIElement = tIElement;
            CardDataElement = cardDataElement;

            // Must come before the TypeData write, because the base setter handles TUData rows
            // differently and could drop the value.
            CardDataElement.ElementTypeIdentifier = (byte)CardDataElementEnum.TIData;
            TypeData = codeDataType;
        }

        #endregion

        #region Методы

        public override string GetName()
        {
            CardDataElementEnum tdElement = (CardDataElementEnum)CardDataElement.ElementTypeIdentifier;
            // X2 pads to at least two hex digits; example: address 26 appears as "26 (0x1A)".
            return $"{tdElement.GetDescription()}:{TIElement.Address} (0x{TIElement.Address:X2}) - {TIElement.IdentifiersName}";
        }

        public override void GetIDs()
        {
            CardDataElement.UniqueSignalIdentifier = TIElement.SignalIdentifier;
        }

        #endregion
    }
}
