/*
 * Comparison block that is true when the two operands differ.
 */
namespace Tumbleweed.ViewModels
{
    /// <summary>
    /// Функциональный элемент "Не равно"
    /// </summary>
    internal sealed class DiagramNotEqualViewModel : DiagramComparisonElementViewModel
    {
        public DiagramNotEqualViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
        }

        protected override bool DoOperation(double leftOperand, double rightOperand)
        {
            // The comparison is exact, so 0.1 + 0.2 against 0.3 gives true, and NaN is unequal
            // even to itself.
            return leftOperand != rightOperand;
        }
    }
}
