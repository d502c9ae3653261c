/*
 * Minimizes the window that hosts the attached button, hooking Click on attach and unhooking it on
 * detach. It does nothing if the button's visual root is not a Window.
 */
using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Controls;

namespace install.Infrastructure.Behaviors
{
    internal class MinimizeWindow : Behavior<Button>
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
            window.WindowState = WindowState.Minimized;
        }
    }
}
