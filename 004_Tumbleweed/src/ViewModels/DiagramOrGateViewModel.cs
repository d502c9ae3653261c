namespace Tumbleweed.ViewModels
{
    /// <summary>
    /// Функциональный элемент "ИЛИ"
    /// </summary>
    internal sealed class DiagramOrGateViewModel : DiagramLogicGateViewModel
    {
        public DiagramOrGateViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
        }

        /// <summary>
        /// True when at least one input is true.
        /// </summary>
        protected override bool DoOperation(int numberOfInputs, int numberOfTrueInputs)
        {
            return numberOfTrueInputs > 0;
        }
    }
}
