using Tumbleweed.FunctionalElements;

namespace Tumbleweed.ViewModels
{
    /// <summary>
    /// Discrete output signal of the algorithm, numbered "ДВых n" by the device view model.
    /// </summary>
    internal sealed class DiagramBinarySinkSignalViewModel : DiagramSinkSignalViewModel
    {
        public DiagramBinarySinkSignalViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
        }

        public override FunctionalElement.DataType GetConnectorDataType(ConnectorViewModel.ConnectorType type, int index)
        {
            return FunctionalElement.DataType.Boolean;
        }
    }
}
