/*
 * Resizes a selected graphical element from the edge or corner given by the thumb's own
 * VerticalAlignment and HorizontalAlignment. Start and completion are forwarded to the diagram
 * view model as they are for a move, while each delta edits the element's Top, Left, Width and
 * Height directly. Only elements with an empty ParentId are resized, and shrinking stops at
 * MinWidth and MinHeight.
 */
using System;
using Tumbleweed.ViewModels;
using System.Windows.Controls.Primitives;
using System.Windows;

namespace Tumbleweed.Controls {
    /// <summary>
    /// Работа с размером.
    /// </summary>
    internal class ResizeThumb : Thumb {
        /// <summary>
        /// Инициализация компонента.
        /// </summary>
        public ResizeThumb() {
            DragStarted += ResizeThumb_DragStarted;
            DragDelta += ResizeThumb_DragDelta;
            DragCompleted += ResizeThumb_DragCompleted;
        }

        /// <summary>
        /// При начале перетаскивания размера.
        /// </summary>
        /// <param name="sender">Вызывающий.</param>
        /// <param name="e">Событие.</param>
        private void ResizeThumb_DragStarted(object sender, DragStartedEventArgs e) {
            if(DataContext is DiagramEntityViewModel item && item.IsSelected) {
                item.Diagram.ItemDragStarted(item);
                e.Handled = true;
            }
        }
        /// <summary>
        /// Во время перетаскивания.
        /// </summary>
        /// <param name="sender">Вызывающий.</param>
        /// <param name="e">Событие.</param>
        private void ResizeThumb_DragDelta(object sender, DragDeltaEventArgs e) {
            // Start and completion accept any entity, but only graphical elements are resized
            // here.
            if(DataContext is DiagramGraphicalElementViewModel item && item.IsSelected) {
                double minX = double.MaxValue, minY = double.MaxValue,
                    minWidth = double.MaxValue, minHeight = double.MaxValue, changed;
                var left = item.Left;
                var top = item.Top;
                // An unset Left or Top counts as 0. Otherwise the minimum with MaxValue is just
                // the position itself, which is how far the top or left edge can still move up or
                // left.
                minX = double.IsNaN(left) ? 0 : Math.Min(left, minX);
                minY = double.IsNaN(top) ? 0 : Math.Min(top, minY);

                // How far each dimension can still shrink before it reaches its minimum.
                minHeight = Math.Min(minHeight, item.Height - item.MinHeight);
                minWidth = Math.Min(minWidth, item.Width - item.MinWidth);

                if(item.ParentId == Guid.Empty) {
                    switch(VerticalAlignment) {
                        case VerticalAlignment.Top:
                            top = item.Top;
                            // A drag of the top edge is clamped so Top cannot go below 0 and
                            // Height cannot go below MinHeight; the scale arithmetic amounts to
                            // Top += changed and Height -= changed. With Top 30, Height 100,
                            // MinHeight 20 and a drag of -50, changed is -30, which gives Top 0
                            // and Height 130.
                            changed = Math.Min(Math.Max(-minY, e.VerticalChange), minHeight);
                            var scaleTop = (item.Height - changed) / item.Height;
                            var offsetY = item.Height * (scaleTop - 1.0);
                            item.Top -= offsetY;
                            item.Height *= scaleTop;
                            break;
                        case VerticalAlignment.Bottom:
                            // The bottom edge needs only the shrink limit. A drag of +40 gives
                            // changed -40 and Height 140, while Top stays where it was.
                            changed = Math.Min(-e.VerticalChange, minHeight);
                            var scaleBottom = (item.Height - changed) / item.Height;
                            item.Height *= scaleBottom;
                            break;
                    }
                    switch(HorizontalAlignment) {
                        case HorizontalAlignment.Left:
                            left = item.Left;
                            // The left and right edges follow the same rules, using Left, Width
                            // and MinWidth.
                            changed = Math.Min(Math.Max(-minX, e.HorizontalChange), minWidth);
                            var scaleLeft = (item.Width - changed) / item.Width;
                            var offsetX = item.Width * (scaleLeft - 1.0);
                            item.Left -= offsetX;
                            item.Width *= scaleLeft;
                            break;
                        case HorizontalAlignment.Right:
                            changed = Math.Min(-e.HorizontalChange, minWidth);
                            var scaleRight = (item.Width - changed) / item.Width;
                            item.Width *= scaleRight;
                            break;
                    }
                }
                // The delta is marked handled even for elements with a parent, which are left
                // unchanged.
                e.Handled = true;
            }
        }
        /// <summary>
        /// При окончании перетаскивания размера.
        /// </summary>
        /// <param name="sender">Вызывающий.</param>
        /// <param name="e">Событие.</param>
        private void ResizeThumb_DragCompleted(object sender, DragCompletedEventArgs e) {
            if(DataContext is DiagramEntityViewModel item && item.IsSelected) {
                item.Diagram.ItemDragCompleted(item);
                e.Handled = true;
            }
        }
    }
}
