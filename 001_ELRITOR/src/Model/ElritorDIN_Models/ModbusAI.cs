/*
 * Presents one analog input together with its card data element as a Modbus row. Register,
 * encoding, address and checkbox handling all come from ModbusInputs; this class adds only the
 * option lists and a label.
 */
using Configuration.Sections;
using DeviceConfiguration.Sections;

namespace ELRITOR.Model.ElritorDIN_Models
{
    public class ModbusAI: ModbusInputs
    {
        AInput aInput;

        public string[] CommandList { get; } = new string[] { "03", "04" };
        public string[] TypeDataList { get; } = new string[] { "16 Bit Unsigned", "16 Bit Signed", "32 Bit Unsigned", "32 Bit Signed", "64 Bit Unsigned", "64 Bit Signed", "32 Bit Float", "64 Bit Double" };
        public string[] ByteOrderList { get; } = new string[] { "Big-endian", "Little-endian", "Big-endian byte-swap", "Little-endian byte-swap" };

        /// <param name="cardDataElement">ТИ-настройки сигнала</param>
        /// <param name="aInput">Экземпляр сигнала на вкладке &quot;ТИ&quot;</param>
        public ModbusAI(CardDataElement cardDataElement, AInput aInput)
        {
            CardDataElement = cardDataElement;
            this.aInput = aInput;

            NotifyPropertyChanged(null);
        }

        public override string GetName()
        {
            // The channel prefix comes from the device model's FormatAnalogChannel, given the
            // input's Id and Number, and the input name follows after " - ".
            return DeviceModel.GetInstans().FormatAnalogChannel(aInput.Id, aInput.Number) + " - " + aInput.Name;
        }
    }
}
