/*
 * Presents one analog output with its card data element as a Modbus row. It inherits register,
 * encoding and address handling from ModbusInputs and offers the same command, type and byte-order
 * option lists as the analog input row.
 */
using Configuration.Sections;
using DeviceConfiguration.Sections;

namespace ELRITOR.Model.ElritorDIN_Models
{
    public class ModbusAO: ModbusInputs
    {
        public override string GetName()
        {
            // Label is "AO", the output number, " - " and the output name; output 2 named Pump
            // shows as "AO2 - Pump".
            return $"AO{aOutput.Number} - " + aOutput.Name;
        }

        AOutput aOutput;

        public string[] CommandList { get; } = new string[] { "03", "04" };
        public string[] TypeDataList { get; } = new string[] { "16 Bit Unsigned", "16 Bit Signed", "32 Bit Unsigned", "32 Bit Signed", "64 Bit Unsigned", "64 Bit Signed", "32 Bit Float", "64 Bit Double" };
        public string[] ByteOrderList { get; } = new string[] { "Big-endian", "Little-endian", "Big-endian byte-swap", "Little-endian byte-swap" };

        /// <param name="cardDataElement">ТИ-настройки сигнала</param>
        ///  <param name="aOutput">Экземпляр сигнала на вкладке &quot;ТИ&quot;</param>
        public ModbusAO(CardDataElement cardDataElement, AOutput aOutput)
        {
            CardDataElement = cardDataElement;
            this.aOutput = aOutput;
            // Notification comes last so that GetName, used by Name, can already read aOutput.
            NotifyPropertyChanged(null);
        }
    }
}
