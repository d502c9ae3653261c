/*
 * Turns drags of a thumb into moves of the selected diagram entities by forwarding each drag phase
 * to the entity's diagram view model. The start and completion calls bracket the moves, and
 * MoveEntity acts on the diagram rather than on this one item.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using Tumbleweed.ViewModels;

namespace Tumbleweed.Controls {
    /// <summary>
    /// Использование свойств Thumb.
    /// </summary>
    internal class DragThumb : Thumb {
        /// <summary>
        /// Привязка методов к событиям.
        /// </summary>
        public DragThumb() {
            DragStarted += DragThumb_DragStarted;
            DragDelta += DragThumb_DragDelta;
            DragCompleted += DragThumb_DragCompleted;
        }
        /// <summary>
        /// При начале перетаскивания.
        /// </summary>
        /// <param name="sender">Вызывающий.</param>
        /// <param name="e">Событие.</param>
        private void DragThumb_DragStarted(object sender, DragStartedEventArgs e) {
            // Only selected entities react, so an unselected item's drag events stay unhandled and
            // keep routing.
            if(DataContext is DiagramEntityViewModel item && item.IsSelected) {
                item.Diagram.ItemDragStarted(item);
                e.Handled = true;
            }
        }
        /// <summary>
        /// При перетаскивании.
        /// </summary>
        /// <param name="sender">Вызывающий.</param>
        /// <param name="e">Событие.</param>
        private void DragThumb_DragDelta(object sender, DragDeltaEventArgs e) {
            if(DataContext is DiagramEntityViewModel item && item.IsSelected) {
                // The third argument is true for every entity that is not a
                // DiagramGraphicalElementViewModel.
                item.Diagram.MoveEntity(e.HorizontalChange, e.VerticalChange, item is not DiagramGraphicalElementViewModel);
                e.Handled = true;
            }
        }
        /// <summary>
        /// При завершении переноса.
        /// </summary>
        /// <param name="sender">Вызывающий.</param>
        /// <param name="e">Событие.</param>
        private void DragThumb_DragCompleted(object sender, DragCompletedEventArgs e) {
            if(DataContext is DiagramEntityViewModel item && item.IsSelected) {
                // The drag offsets are reset to zero before completion. Connection crossings are
                // then recomputed for the new positions, and the thumb is scrolled into view.
                item.Diagram.OffsetPointDragX = 0;
                item.Diagram.OffsetPointDragY = 0;
                item.Diagram.ItemDragCompleted(item);
                item.Diagram.MarkIntersectionsOfConnections();
                ((DragThumb)sender).BringIntoView();
                e.Handled = true;
            }
        }
    }
}
