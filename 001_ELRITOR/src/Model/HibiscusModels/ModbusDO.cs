/*
 * Adapts a device digital output to the Modbus mapping list. The constructor keeps the caller's
 * CardDataElement as it is and refreshes all bindings, and GetName drops the element-type prefix
 * when no CardDataElement is attached.
 */
using Configuration.Sections;
using DeviceConfiguration.Sections;
using Helpers;

namespace ELRITOR.Model.HibiscusModels
{
    public class ModbusDO : ModbusInputs
    {
        #region Поля

        private DOutput dOutput;

        #endregion

        #region Свойства

        public string[] CommandList { get; } = { "01", "02" };

        #endregion

        #region Конструктор

        public ModbusDO(CardDataElement cardDataElement, DOutput dOutput)
        {
            CardDataElement = cardDataElement;
            this.dOutput = dOutput;
            // A null name stands for all properties in the INotifyPropertyChanged convention, so
            // every binding is reread.
            NotifyPropertyChanged(null);
        }

        #endregion

        #region Методы

        public override string GetName()
        {
            if(CardDataElement == null)
                return dOutput.Number.ToString() + " - DO " + dOutput.Name;
            CardDataElementEnum tdElement = (CardDataElementEnum)CardDataElement.ElementTypeIdentifier;
            return tdElement.GetDescription() + ":" + dOutput.Number.ToString() + " - DO " + dOutput.Name;
        }

        #endregion
    }
}
