namespace Tumbleweed.ViewModels
{
    /// <summary>
    /// Функциональный элемент "RS-триггер с памятью". A 32-bit word lies between the two
    /// arguments and the state byte.
    /// </summary>
    internal sealed class DiagramRSMFlipflopViewModel : DiagramFlipflopViewModel
    {
        public DiagramRSMFlipflopViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
        }

        protected override int OffsetOfState => 12 + sizeof(uint);
    }
}
