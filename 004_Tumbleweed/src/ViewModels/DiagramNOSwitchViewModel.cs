namespace Tumbleweed.ViewModels
{
    /// <summary>
    /// Функциональный элемент "Нормально разомкнутый включатель"
    /// </summary>
    internal sealed class DiagramNOSwitchViewModel : DiagramSwitchViewModel
    {
        public DiagramNOSwitchViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
        }

        /// <summary>
        /// The contact closes while the control is on.
        /// </summary>
        protected override bool IsClosed(bool control)
        {
            return control;
        }
    }
}
