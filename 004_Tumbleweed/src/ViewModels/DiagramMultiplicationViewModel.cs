using System.Collections.Generic;
using System.Linq;

namespace Tumbleweed.ViewModels
{
    /// <summary>
    /// Функциональный элемент "Умножение"
    /// </summary>
    internal sealed class DiagramMultiplicationViewModel : DiagramAlgebraicElementViewModel
    {
        public DiagramMultiplicationViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
            // The same bounds as NumberOfInputsValidationRule.
            this.MaxNumberOfInputs = 9;
        }

        protected override bool HasVariableNumberOfInputs => true;

        /// <summary>
        /// Product of all inputs.
        /// </summary>
        protected override double DoOperation(IList<double> operands)
        {
            return operands.Aggregate(1.0, (product, operand) => product * operand);
        }
    }
}
