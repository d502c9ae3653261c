using System.Collections.Generic;

namespace Tumbleweed.ViewModels
{
    /// <summary>
    /// Функциональный элемент "Деление"
    /// </summary>
    internal sealed class DiagramDivisionViewModel : DiagramAlgebraicElementViewModel
    {
        public DiagramDivisionViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
        }

        /// <summary>
        /// Input 0 divided by input 1; a zero divisor gives 0. An Integer result drops the
        /// fraction.
        /// </summary>
        protected override double DoOperation(IList<double> operands)
        {
            return operands[1] != 0 ? operands[0] / operands[1] : 0;
        }
    }
}
