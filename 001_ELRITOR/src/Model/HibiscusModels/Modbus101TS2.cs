/*
 * Wraps a 101 telemetry element for a TS2 entry but tags its CardDataElement as TIData, so the
 * base class treats it like a TI row: RegisterCount follows TypeData, and the data type and byte
 * order lists apply. GetName uses a fixed "ТС2: " prefix instead of the enum description, and
 * GetIDs copies the signal identifier into the card element.
 */
using System;
using Configuration.Sections;

namespace ELRITOR.Model.HibiscusModels
{
    public class Modbus101TS2 : ModbusInputs
    {
        #region Поля

        private TeleElement101 TS2Element { get; set; }

        #endregion

        #region Конструктор

        public Modbus101TS2(TeleElement101 tS2Element, CardDataElement cardDataElement)
        {
            TS2Element = tS2Element;
            CardDataElement = cardDataElement;

            // With TIData, the base RegisterCount is derived from TypeData instead of returning 1.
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
            return $"ТС2: {TS2Element.Address} - {TS2Element.IdentifiersName}";
        }

        /// <summary>
        /// Exposes the wrapped element so callers can reach the source object; the base property
        /// returns null.
        /// </summary>
        public override object SourceElement => TS2Element;

        public override void GetIDs()
        {
            CardDataElement.UniqueSignalIdentifier = TS2Element.SignalIdentifier;
        }

        #endregion
    }
}
