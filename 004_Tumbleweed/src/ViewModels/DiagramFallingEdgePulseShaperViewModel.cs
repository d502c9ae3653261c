namespace Tumbleweed.ViewModels
{
    /// <summary>
    /// Функциональный элемент "Формирователь импульса с запуском по спаду"
    /// </summary>
    internal sealed class DiagramFallingEdgePulseShaperViewModel : DiagramPulseShaperViewModel
    {
        public DiagramFallingEdgePulseShaperViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
        }

        /// <summary>
        /// The pulse starts on a falling edge of the trigger.
        /// </summary>
        protected override bool IsTriggered(bool previousSignal, bool signal)
        {
            return previousSignal && !signal;
        }
    }
}
