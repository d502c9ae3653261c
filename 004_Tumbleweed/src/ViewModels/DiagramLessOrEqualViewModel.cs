/*
 * Comparison block that is true when the left operand is at most the right one.
 */
namespace Tumbleweed.ViewModels
{
    /// <summary>
    /// Функциональный элемент "Меньше или равно"
    /// </summary>
    internal sealed class DiagramLessOrEqualViewModel : DiagramComparisonElementViewModel
    {
        public DiagramLessOrEqualViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
        }

        protected override bool DoOperation(double leftOperand, double rightOperand)
        {
            // Equal values give true, so 3 and 3 yield true, while a NaN operand yields false.
            return leftOperand <= rightOperand;
        }
    }
}
