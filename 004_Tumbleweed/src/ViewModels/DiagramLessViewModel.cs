/*
 * Comparison block that is true only when the left operand is strictly below the right one.
 */
namespace Tumbleweed.ViewModels
{
    /// <summary>
    /// Функциональный элемент "Меньше"
    /// </summary>
    internal sealed class DiagramLessViewModel : DiagramComparisonElementViewModel
    {
        public DiagramLessViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
        }

        protected override bool DoOperation(double leftOperand, double rightOperand)
        {
            // Equal values give false, so 3 and 3 yield false.
            return leftOperand < rightOperand;
        }
    }
}
