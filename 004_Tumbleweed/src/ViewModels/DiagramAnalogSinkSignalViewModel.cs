using Tumbleweed.FunctionalElements;

namespace Tumbleweed.ViewModels
{
    /// <summary>
    /// Analog output signal of the algorithm, numbered "АВых n" by the device view model.
    /// </summary>
    internal sealed class DiagramAnalogSinkSignalViewModel : DiagramSinkSignalViewModel
    {
        public DiagramAnalogSinkSignalViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
        }

        public override FunctionalElement.DataType GetConnectorDataType(ConnectorViewModel.ConnectorType type, int index)
        {
            return FunctionalElement.DataType.Real;
        }

        public override double InputConnectorOffset => FUNCTIONAL_ELEMENT_HEIGHT;

        /// <summary>
        /// Two rows, as drawn in the toolbox; the connector sits between them.
        /// </summary>
        protected override double CalculateHeight()
        {
            return 2 * FUNCTIONAL_ELEMENT_HEIGHT;
        }
    }
}
