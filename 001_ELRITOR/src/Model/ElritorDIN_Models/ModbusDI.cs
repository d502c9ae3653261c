/*
 * Presents one discrete input and its card data element as a Modbus row. It inherits all settings
 * editing from ModbusInputs and offers commands 01 and 02.
 */
using Configuration.Sections;
using DeviceConfiguration.Sections;

namespace ELRITOR.Model.ElritorDIN_Models
{
    public class ModbusDI: ModbusInputs
    {
        DInput dInput;

        public string[] CommandList { get; } = new string[] { "01", "02" };

        public override string GetName()
        {
            // Input 3 named Door shows as "DI3 - Door".
            return $"DI{dInput.Number} - " + dInput.Name;
        }

        /// <param name="cardDataElement">ТС-настройки сигнала</param>
        /// <param name="dInput">Экземпляр сигнала на вкладке &quot;ТС&quot;</param>
        public ModbusDI(CardDataElement cardDataElement, DInput dInput)
        {
            CardDataElement = cardDataElement;
            this.dInput = dInput;

            NotifyPropertyChanged(null);
        }
    }
}
