using System.Collections.Generic;
using Tumbleweed.FunctionalElements;

namespace Tumbleweed.ViewModels
{
    /// <summary>
    /// Функциональный элемент "Выбор": the Boolean input 0 picks input 1 when on and input 2 when
    /// off. The record holds the arguments in the order 0, 2, 1, then the output slot.
    /// </summary>
    internal sealed class DiagramSelectorViewModel : DiagramAlgebraicElementViewModel
    {
        public const int SelectionInputIndex = 0;

        public DiagramSelectorViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
            Width = 100.0;

            NumberOfInputs = 3;

            this.MinNumberOfInputs = 3;
            this.MaxNumberOfInputs = 3;
        }

        public override FunctionalElement.DataType GetConnectorDataType(ConnectorViewModel.ConnectorType type, int index)
        {
            if (type == ConnectorViewModel.ConnectorType.Input && index == SelectionInputIndex)
            {
                return FunctionalElement.DataType.Boolean;
            }

            return base.GetConnectorDataType(type, index);
        }

        /// <summary>
        /// Operands come in record order: selection, input 2, input 1.
        /// </summary>
        protected override double DoOperation(IList<double> operands)
        {
            return operands[0] != 0 ? operands[2] : operands[1];
        }
    }
}
