namespace Tumbleweed.ViewModels
{
    /// <summary>
    /// Функциональный элемент "Задержка возврата"
    /// </summary>
    internal sealed class DiagramReleaseDelayViewModel : DiagramDelayViewModel
    {
        public DiagramReleaseDelayViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
        }

        /// <summary>
        /// The output rises with the signal and falls once the signal has been off for the delay.
        /// </summary>
        protected override bool DoOperation(bool signal, bool output, int delayMs, int cycleDurationMs, ref int counterMs)
        {
            if (signal)
            {
                counterMs = 0;
                return true;
            }

            if (!output)
            {
                return false;
            }

            counterMs += cycleDurationMs;

            return counterMs < delayMs;
        }
    }
}
