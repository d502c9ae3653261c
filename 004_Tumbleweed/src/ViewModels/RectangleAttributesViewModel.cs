/*
 * Frame attributes: only the base class's shared graphical attributes, plus the static dialog
 * title.
 */
namespace Tumbleweed.ViewModels
{
    sealed class RectangleAttributesViewModel : GraphicalElementAttributesViewModel
    {
        public static string TypeNameForPropertiesDialogTitle { get { return "Рамка"; } }

        public RectangleAttributesViewModel(DiagramRectangleViewModel parent) : base(parent) { }
    }
}
