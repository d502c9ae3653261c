/*
 * Float constant block. The stored value is itself the output, so simulation only steps over the
 * record, and reading the output parses the float after the ID byte.
 */
using Tumbleweed.FunctionalElements;
using Tumbleweed.Helpers;

namespace Tumbleweed.ViewModels
{
    /// <summary>
    /// Константа типа float. The record after the ID byte is the value alone, which is also the
    /// output.
    /// </summary>
    internal sealed class DiagramRealConstantViewModel : DiagramConstantViewModel
    {
        public DiagramRealConstantViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
        }

        public override FunctionalElement.DataType GetConnectorDataType(ConnectorViewModel.ConnectorType type, int index)
        {
            return FunctionalElement.DataType.Real;
        }

        public override int SetOutputStates(byte[] bytes, int offset)
        {
            // The value is the output state, and no ID byte precedes it at this offset.
            return SetStateOfOutput(Outputs[0], bytes, offset);
        }

        public override int Execute(Bytecode bytecode, int offset, int cycleDurationMs)
        {
            // There is nothing to compute, so the method skips the ID byte and the 4-byte float.
            return offset + 1 + sizeof(float);
        }

        public override string GetOutputValue(Bytecode bytecode, int offset, int outputIndex)
        {
            offset++;

            // The value is formatted with the UI culture, so 1.5 may show as 1,5.
            return bytecode.ToFloat(ref offset).ToString(System.Threading.Thread.CurrentThread.CurrentUICulture);
        }
    }
}
