namespace Tumbleweed.ViewModels
{
    /// <summary>
    /// Base for signal blocks, the points where a diagram meets the device's inputs and outputs or
    /// another sheet. Each has one connector; the block is as wide as a constant.
    /// </summary>
    internal abstract class DiagramSignalViewModel : DiagramFunctionalElementViewModel
    {
        public DiagramSignalViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
            Width = 125.0;
        }
    }
}
