namespace Tumbleweed.ViewModels
{
    /// <summary>
    /// Функциональный элемент "Формирователь импульса с запуском по фронту"
    /// </summary>
    internal sealed class DiagramRisingEdgePulseShaperViewModel : DiagramPulseShaperViewModel
    {
        public DiagramRisingEdgePulseShaperViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
        }

        /// <summary>
        /// The pulse starts on a rising edge of the trigger.
        /// </summary>
        protected override bool IsTriggered(bool previousSignal, bool signal)
        {
            return !previousSignal && signal;
        }
    }
}
