/*
 * Lets any element act as a title bar: a single left press on it starts dragging the window that
 * hosts it.
 */
using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Input;

namespace install.Infrastructure.Behaviors
{

    internal class WindowTitleBarBehavior : Behavior<UIElement>
    {
        /// <summary>
        /// Resolved on attach from the element itself or from its logical parents, and cleared on
        /// detach. Dragging looks the window up again through the visual root.
        /// </summary>
        private Window _Window;
        protected override void OnAttached()
        {
            _Window = this.AssociatedObject as Window ?? AssociatedObject.FindLogicalParent<Window>();
            AssociatedObject.MouseLeftButtonDown += OnMouseDown;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.MouseLeftButtonDown -= OnMouseDown;
            _Window = null;
        }
        private void OnMouseDown(object Sender, MouseButtonEventArgs E)
        {
            // Only single presses drag. The second press of a double click has a ClickCount of 2
            // and is ignored.
            if (E.ClickCount == 1)
                DragMove();
        }

        private void DragMove()
        {
            if (!(AssociatedObject.FindVisualRoot() is Window window)) return;
            // Window.DragMove must run while the left button is down. That holds here because it
            // is called from the press handler.
            window.DragMove();
        }

        private void Maximize()
        {
            if (!(AssociatedObject.FindVisualRoot() is Window window)) return;

            switch (window.WindowState)
            {
                case WindowState.Normal:
                    window.WindowState = WindowState.Maximized;
                    break;

                case WindowState.Maximized:
                    window.WindowState = WindowState.Normal;
                    break;
            }
        }
    }
}
