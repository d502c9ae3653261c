/*
 * Comparison block whose output is true when the left operand is at least as large as the right
 * one.
 */
namespace Tumbleweed.ViewModels
{
    /// <summary>
    /// Функциональный элемент "Больше или равно"
    /// </summary>
    internal sealed class DiagramGreaterOrEqualViewModel : DiagramComparisonElementViewModel
    {
        public DiagramGreaterOrEqualViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
        }

        protected override bool DoOperation(double leftOperand, double rightOperand)
        {
            // Equal operands count as true: 3 and 3 give true, 2 and 3 give false.
            return leftOperand >= rightOperand;
        }
    }
}
