namespace Tumbleweed.ViewModels
{
    /// <summary>
    /// Функциональный элемент "И"
    /// </summary>
    internal sealed class DiagramAndGateViewModel : DiagramLogicGateViewModel
    {
        public DiagramAndGateViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
        }

        /// <summary>
        /// True when all inputs are true.
        /// </summary>
        protected override bool DoOperation(int numberOfInputs, int numberOfTrueInputs)
        {
            return numberOfTrueInputs == numberOfInputs;
        }
    }
}
