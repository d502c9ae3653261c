namespace Tumbleweed.ViewModels
{
    /// <summary>
    /// Функциональный элемент "Задержка срабатывания"
    /// </summary>
    internal sealed class DiagramActivationDelayViewModel : DiagramDelayViewModel
    {
        public DiagramActivationDelayViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
        }

        /// <summary>
        /// The output rises once the signal has been on for the delay and falls with the signal.
        /// </summary>
        protected override bool DoOperation(bool signal, bool output, int delayMs, int cycleDurationMs, ref int counterMs)
        {
            if (!signal)
            {
                counterMs = 0;
                return false;
            }

            if (counterMs < delayMs)
            {
                counterMs += cycleDurationMs;
            }

            return counterMs >= delayMs;
        }
    }
}
