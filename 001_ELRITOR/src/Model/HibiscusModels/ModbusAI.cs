/*
 * Adapts a device analog input to the Modbus mapping list. The CardDataElement may be null, and
 * GetName then omits the element-type prefix. Unlike the TI/TS wrappers, the constructor does not
 * set ElementTypeIdentifier, so the element keeps whatever type the caller gave it.
 */
using System;
using Configuration.Sections;
using DeviceConfiguration.Sections;
using Helpers;

namespace ELRITOR.Model.HibiscusModels
{
    public class ModbusAI : ModbusInputs
    {
        #region Поля

        private AInput aInput;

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

        public ModbusAI(CardDataElement cardDataElement, AInput aInput)
        {
            CardDataElement = cardDataElement;
            this.aInput = aInput;
            // A null property name is the INotifyPropertyChanged convention for "every property
            // changed", so bindings reread all values.
            NotifyPropertyChanged(null);
        }

        #endregion

        #region Методы

        public override string GetName()
        {
            // Example: Number 3 and Name "Pump" give "3 - AI Pump".
            if(CardDataElement == null)
                return aInput.Number.ToString() + " - AI " + aInput.Name;
            CardDataElementEnum tdElement = (CardDataElementEnum)CardDataElement.ElementTypeIdentifier;
            return tdElement.GetDescription() + ":" + aInput.Number.ToString() + " - AI " + aInput.Name;
        }

        #endregion
    }
}
