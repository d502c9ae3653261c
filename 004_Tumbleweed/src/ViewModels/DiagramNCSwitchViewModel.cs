namespace Tumbleweed.ViewModels
{
    /// <summary>
    /// Функциональный элемент "Нормально замкнутый включатель"
    /// </summary>
    internal sealed class DiagramNCSwitchViewModel : DiagramSwitchViewModel
    {
        public DiagramNCSwitchViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
        }

        /// <summary>
        /// The contact opens while the control is on.
        /// </summary>
        protected override bool IsClosed(bool control)
        {
            return !control;
        }
    }
}
