namespace Tumbleweed.ViewModels
{
    /// <summary>
    /// Base for source signals: no inputs and one output that carries the signal into the diagram.
    /// </summary>
    internal abstract class DiagramSourceSignalViewModel : DiagramSignalViewModel
    {
        public DiagramSourceSignalViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
            NumberOfInputs = 0;
            NumberOfOutputs = 1;

            this.MaxNumberOfInputs = 0;
            this.MinNumberOfInputs = 0;
        }
    }
}
