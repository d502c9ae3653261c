/*
 * Algebraic block that subtracts its second input from its first.
 */
using System.Collections.Generic;

namespace Tumbleweed.ViewModels
{
    /// <summary>
    /// Функциональный элемент "Вычитание"
    /// </summary>
    internal sealed class DiagramSubtractionViewModel : DiagramAlgebraicElementViewModel
    {
        public DiagramSubtractionViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
        }

        /// <summary>
        /// Input 0 less input 1.
        /// </summary>
        protected override double DoOperation(IList<double> operands)
        {
            // Operand order follows the inputs, so 7 and 2 give 5, while 2 and 7 give -5.
            return operands[0] - operands[1];
        }
    }
}
