/*
 * Presents one discrete output and its card data element as a Modbus row. It inherits all settings
 * editing from ModbusInputs and offers commands 01 and 02.
 */
using Configuration.Sections;
using DeviceConfiguration.Sections;

namespace ELRITOR.Model.ElritorDIN_Models
{
    public class ModbusDO: ModbusInputs
    {
        DOutput dOutput;

        public string[] CommandList { get; } = new string[] { "01", "02" };

        public override string GetName()
        {
            // Output 4 named Lamp shows as "DO4 - Lamp".
            return $"DO{dOutput.Number} - " + dOutput.Name;
        }

        /// <param name="cardDataElement">ТС-настройки сигнала</param>
        /// <param name="dOutput">Экземпляр сигнала на вкладке &quot;ТС&quot;</param>
        public ModbusDO(CardDataElement cardDataElement, DOutput dOutput)
        {
            CardDataElement = cardDataElement;
            this.dOutput = dOutput;

            NotifyPropertyChanged(null);
        }
    }
}
