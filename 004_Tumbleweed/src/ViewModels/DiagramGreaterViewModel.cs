/*
 * Comparison block whose output is true only when the left operand is strictly larger than the
 * right one.
 */
namespace Tumbleweed.ViewModels
{
    /// <summary>
    /// Функциональный элемент "Больше"
    /// </summary>
    internal sealed class DiagramGreaterViewModel : DiagramComparisonElementViewModel
    {
        public DiagramGreaterViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
        }

        protected override bool DoOperation(double leftOperand, double rightOperand)
        {
            // Strict comparison: 3 and 3 give false, 4 and 3 give true.
            return leftOperand > rightOperand;
        }
    }
}
