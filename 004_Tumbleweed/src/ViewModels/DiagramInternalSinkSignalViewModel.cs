using Tumbleweed.FunctionalElements;
using Tumbleweed.Helpers;

namespace Tumbleweed.ViewModels
{
    /// <summary>
    /// Internal output: hands its Boolean input to the internal inputs linked to it. It has no
    /// function of its own in the device and no bytecode record, so the readers return the offset
    /// unchanged.
    /// </summary>
    internal sealed class DiagramInternalSinkSignalViewModel : DiagramSinkSignalViewModel
    {
        public DiagramInternalSinkSignalViewModel(DiagramViewModel parentDiagram)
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
    }
}
