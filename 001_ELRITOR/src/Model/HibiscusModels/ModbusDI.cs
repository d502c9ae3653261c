/*
 * Adapts a device digital input to the Modbus mapping list. The constructor keeps the caller's
 * CardDataElement as it is and refreshes all bindings, and GetName drops the element-type prefix
 * when no CardDataElement is attached.
 */
using Configuration.Sections;
using DeviceConfiguration.Sections;
using Helpers;

namespace ELRITOR.Model.HibiscusModels
{
    public class ModbusDI : ModbusInputs
    {
        #region Поля

        private DInput dInput;

        #endregion

        #region Свойства

        public string[] CommandList { get; } = { "01", "02" };

        #endregion

        #region Конструктор

        public ModbusDI(CardDataElement cardDataElement, DInput dInput)
        {
            CardDataElement = cardDataElement;
            this.dInput = dInput;
            // A null name stands for all properties in the INotifyPropertyChanged convention, so
            // every binding is reread.
            NotifyPropertyChanged(null);
        }

        #endregion

        #region Методы

        public override string GetName()
        {
            if(CardDataElement == null)
                return dInput.Number.ToString() + " - DI " + dInput.Name;
            CardDataElementEnum tdElement = (CardDataElementEnum)CardDataElement.ElementTypeIdentifier;
            return tdElement.GetDescription() + ":" + dInput.Number.ToString() + " - DI " + dInput.Name;
        }

        #endregion
    }
}
