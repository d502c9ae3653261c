using Tumbleweed.FunctionalElements;

namespace Tumbleweed.ViewModels
{
    /// <summary>
    /// Base for the logic functions (AND, OR, XOR, NOT): every connector is Boolean.
    /// </summary>
    internal abstract class DiagramLogicElementViewModel : DiagramFunctionalElementViewModel
    {
        public DiagramLogicElementViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
            Width = 50.0;
            NumberOfOutputs = 1;
        }

        public override FunctionalElement.DataType GetConnectorDataType(ConnectorViewModel.ConnectorType type, int index)
        {
            return FunctionalElement.DataType.Boolean;
        }
    }
}
