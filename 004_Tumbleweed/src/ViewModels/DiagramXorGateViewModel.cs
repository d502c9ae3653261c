namespace Tumbleweed.ViewModels
{
    /// <summary>
    /// Функциональный элемент "Исключающее ИЛИ"
    /// </summary>
    internal sealed class DiagramXorGateViewModel : DiagramLogicGateViewModel
    {
        public DiagramXorGateViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
        }

        /// <summary>
        /// True when exactly one input is true.
        /// </summary>
        protected override bool DoOperation(int numberOfInputs, int numberOfTrueInputs)
        {
            return numberOfTrueInputs == 1;
        }
    }
}
