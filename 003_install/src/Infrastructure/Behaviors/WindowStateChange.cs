/*
 * Toggles the hosting window between normal and maximized on a button click, hooking the handler
 * on attach and unhooking it on detach.
 */
using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Controls;

namespace install.Infrastructure.Behaviors
{
    internal class WindowStateChange : Behavior<Button>
    {
        protected override void OnAttached()
        {
            AssociatedObject.Click += OnButtonClick;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.Click -= OnButtonClick;
        }

        private void OnButtonClick(object Sender, RoutedEventArgs E)
        {
            if (!(AssociatedObject.FindVisualRoot() is Window window)) return;

            // A minimized window matches neither case and is left as it is.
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
