using System.Collections.Generic;
using System.Linq;

namespace Tumbleweed.ViewModels
{
    /// <summary>
    /// Функциональный элемент "Сложение"
    /// </summary>
    internal sealed class DiagramAdditionViewModel : DiagramAlgebraicElementViewModel
    {
        public DiagramAdditionViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
            // The same bounds as NumberOfInputsValidationRule.
            this.MaxNumberOfInputs = 9;
        }

        protected override bool HasVariableNumberOfInputs => true;

        /// <summary>
        /// Sum of all inputs.
        /// </summary>
        protected override double DoOperation(IList<double> operands)
        {
            return operands.Sum();
        }
    }
}
