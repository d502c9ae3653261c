using Tumbleweed.FunctionalElements;
using Tumbleweed.Helpers;

namespace Tumbleweed.ViewModels
{
    /// <summary>
    /// Analog input signal of the device. The record after the ID byte is the int signal ID, then
    /// the Real output value.
    /// </summary>
    internal sealed class DiagramAnalogSourceSignalViewModel : DiagramSourceSignalViewModel
    {
        public DiagramAnalogSourceSignalViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
        }

        public override FunctionalElement.DataType GetConnectorDataType(ConnectorViewModel.ConnectorType type, int index)
        {
            return FunctionalElement.DataType.Real;
        }

        public override double OutputConnectorOffset => FUNCTIONAL_ELEMENT_HEIGHT;

        /// <summary>
        /// Two rows, as drawn in the toolbox; the connector sits between them.
        /// </summary>
        protected override double CalculateHeight()
        {
            return 2 * FUNCTIONAL_ELEMENT_HEIGHT;
        }

        public override int SetOutputStates(byte[] bytes, int offset)
        {
            offset += sizeof(int);

            return SetStateOfOutput(Outputs[0], bytes, offset);
        }

        /// <summary>
        /// The value comes from outside the diagram, so simulation keeps the stored one and only
        /// steps over the record.
        /// </summary>
        public override int Execute(Bytecode bytecode, int offset, int cycleDurationMs)
        {
            return offset + 1 + sizeof(int) + sizeof(float);
        }

        public override string GetOutputValue(Bytecode bytecode, int offset, int outputIndex)
        {
            offset += 1 + sizeof(int);

            return bytecode.ToFloat(ref offset).ToString(System.Threading.Thread.CurrentThread.CurrentUICulture);
        }
    }
}
