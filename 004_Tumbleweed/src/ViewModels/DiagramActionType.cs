/*
 * Kind of an undoable diagram action (DiagramActionUnit).
 */
namespace Tumbleweed.ViewModels
{
    internal enum DiagramActionType
    {
        Add,
        Remove,
        Change,
        Move
    }
}
