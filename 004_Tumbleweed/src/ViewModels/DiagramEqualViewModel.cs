/*
 * Comparison block whose output is true when the left and right operands hold the same value.
 */
namespace Tumbleweed.ViewModels
{
    /// <summary>
    /// Функциональный элемент "Равно"
    /// </summary>
    internal sealed class DiagramEqualViewModel : DiagramComparisonElementViewModel
    {
        public DiagramEqualViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
        }

        protected override bool DoOperation(double leftOperand, double rightOperand)
        {
            // Exact comparison of doubles: 2 and 2 give true, 2 and 2.0001 give false.
            return leftOperand == rightOperand;
        }
    }
}
