/*
 * Makes an image act as a window's system icon: a double click closes the window, and a single
 * click opens the window's system menu.
 */
using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using install.Infrastructure.Extensions;

namespace install.Infrastructure.Behaviors
{
    internal class WindowSystemIconBehavior : Behavior<Image>
    {
        protected override void OnAttached()
        {
            AssociatedObject.MouseLeftButtonDown += OnMouseDown;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.MouseLeftButtonDown -= OnMouseDown;
        }

        private void OnMouseDown(object Sender, MouseButtonEventArgs E)
        {
            if (!(AssociatedObject.FindVisualRoot() is Window window))
                return;

            // Marked handled so the press stops bubbling to parent elements.
            E.Handled = true;

            if (E.ClickCount > 1) { window.Close(); return; }

            // Uses the SendMessage extension to send WM_SYSCOMMAND with SC_KEYMENU and a space as
            // the character, which opens the system menu as Alt+Space does.
            window.SendMessage(WM.SYSCOMMAND, SC.KEYMENU, (System.IntPtr)' ');
        }
    }
}
