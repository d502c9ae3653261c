namespace Tumbleweed.ViewModels
{
    /// <summary>
    /// Функциональный элемент "Счётчик вниз": the up counter's inputs, output and record, with
    /// each rising edge of the clock taking one away.
    /// </summary>
    internal sealed class DiagramDownCounterViewModel : DiagramUpCounterViewModel
    {
        public DiagramDownCounterViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
        }

        protected override int Step => -1;
    }
}
