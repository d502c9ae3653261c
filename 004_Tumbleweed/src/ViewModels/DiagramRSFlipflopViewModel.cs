namespace Tumbleweed.ViewModels
{
    /// <summary>
    /// Функциональный элемент "RS-триггер". The state byte follows the two arguments.
    /// </summary>
    internal sealed class DiagramRSFlipflopViewModel : DiagramFlipflopViewModel
    {
        public DiagramRSFlipflopViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
        }

        protected override int OffsetOfState => 12;
    }
}
