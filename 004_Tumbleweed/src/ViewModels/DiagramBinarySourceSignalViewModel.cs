using Tumbleweed.FunctionalElements;
using Tumbleweed.Helpers;

namespace Tumbleweed.ViewModels
{
    /// <summary>
    /// Discrete input signal of the device. The record after the ID byte is the int signal ID,
    /// then the Boolean output state.
    /// </summary>
    internal sealed class DiagramBinarySourceSignalViewModel : DiagramSourceSignalViewModel
    {
        public DiagramBinarySourceSignalViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
        }

        public override FunctionalElement.DataType GetConnectorDataType(ConnectorViewModel.ConnectorType type, int index)
        {
            return FunctionalElement.DataType.Boolean;
        }

        public override int SetOutputStates(byte[] bytes, int offset)
        {
            offset += sizeof(int);

            return SetStateOfOutput(Outputs[0], bytes, offset);
        }

        /// <summary>
        /// The state comes from outside the diagram, so simulation keeps the stored one and only
        /// steps over the record.
        /// </summary>
        public override int Execute(Bytecode bytecode, int offset, int cycleDurationMs)
        {
            return offset + 1 + sizeof(int) + 1;
        }

        public override string GetOutputValue(Bytecode bytecode, int offset, int outputIndex)
        {
            offset += 1 + sizeof(int);

            return bytecode.ToBoolean(ref offset).ToString();
        }
    }
}
