/*
 * Closes the wizard window from a button, and asks first when an install is under way. Before any
 * progress, or after completion, it closes at once. Otherwise a confirmation dialog decides: on
 * yes it starts, without waiting, the uninstaller that the setup steps may have placed in the
 * install folder, then closes the window.
 */
using Microsoft.Xaml.Behaviors;
using System.Diagnostics;
using System.IO;
using System.Security.Policy;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using install.Models;

namespace install.Infrastructure.Behaviors
{
    internal class CloseWindow : Behavior<Button>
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
            var deviceModel = DeviceModel.GetInstans();
            // A progress of 0 means the install has not started; the completed flag covers the
            // finished state.
            if (deviceModel.InstallationCompleted || deviceModel.InstallProgress == 0)
            {
                if (AssociatedObject.FindVisualRoot() is Window window)
                    window.Close();
            }
            else
            {
                if (Views.Windows.ModalDialog.ShowDialogWindow("Прервать установку?"))
                {
                    string uninstallPath = Path.Combine(deviceModel.InstallPath, "uninstall.exe");
                    // The uninstaller starts only if the setup steps already put it in the folder;
                    // otherwise the window just closes.
                    if (File.Exists(uninstallPath))
                        Process.Start(new ProcessStartInfo()
                        {
                            FileName = uninstallPath,
                            WorkingDirectory = deviceModel.InstallPath
                        });
                    if (AssociatedObject.FindVisualRoot() is Window window)
                        window.Close();
                }
            }
        }
    }
}
