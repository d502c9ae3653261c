/*
 * Wraps a TS2Element, whose label shows two addresses, and tags its CardDataElement as TIData so
 * the base class sizes it by TypeData like a TI row. GetName uses a fixed "ТС2: " prefix instead
 * of the enum description, and GetIDs copies SignalIdentifiers into the card element.
 * SourceElement keeps the base value of null.
 */
using System;
using Configuration.Sections;

namespace ELRITOR.Model.HibiscusModels
{
    public class ModbusTS2 : ModbusInputs
    {
        #region Поля

        private TS2Element TS2Element { get; set; }

        #endregion

        #region Конструктор

        public ModbusTS2(TS2Element tS2Element, CardDataElement cardDataElement)
        {
            TS2Element = tS2Element;
            CardDataElement = cardDataElement;

            // TIData makes RegisterCount follow TypeData; for example, TypeData 2 gives 2
            // registers and TypeData 7 gives 4.
            CardDataElement.ElementTypeIdentifier = (byte)CardDataElementEnum.TIData;
        }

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

        #region Методы

        public override string GetName()
        {
            // Example: Address0 5 and Address1 6 give "ТС2: 5 : 6 - " followed by the names.
            return "ТС2: " + TS2Element.Address0 + " : " + TS2Element.Address1 + " - " + TS2Element.IdentifiersNames;
        }

        public override void GetIDs()
        {
            CardDataElement.UniqueSignalIdentifier = TS2Element.SignalIdentifiers;
        }

        #endregion
    }
}
