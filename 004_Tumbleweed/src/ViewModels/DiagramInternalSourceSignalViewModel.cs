using Tumbleweed.FunctionalElements;
using Tumbleweed.Helpers;

namespace Tumbleweed.ViewModels
{
    /// <summary>
    /// Internal input: repeats the Boolean signal of an internal output, which may lie on another
    /// sheet. It has no function of its own in the device and no bytecode record, so the readers
    /// return the offset unchanged.
    /// </summary>
    internal sealed class DiagramInternalSourceSignalViewModel : DiagramSourceSignalViewModel
    {
        public DiagramInternalSourceSignalViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
        }

        public override FunctionalElement.DataType GetConnectorDataType(ConnectorViewModel.ConnectorType type, int index)
        {
            return FunctionalElement.DataType.Boolean;
        }

        public override int SetOutputStates(byte[] bytes, int offset)
        {
            return offset;
        }

        public override int Execute(Bytecode bytecode, int offset, int cycleDurationMs)
        {
            return offset;
        }

        public override string GetOutputValue(Bytecode bytecode, int offset, int outputIndex)
        {
            return "false";
        }
    }
}
