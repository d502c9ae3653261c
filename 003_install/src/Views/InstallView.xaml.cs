/*
 * Routes the install page buttons: continue goes to the final page through the main window, retry
 * reruns the shared install action, and fast install jumps the shared progress value.
 */
using install.Models;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace install.Views
{
    /// <summary>
    /// Interaction logic for InstallView.xaml
    /// </summary>
    public partial class InstallView : Page
    {

        public InstallView()
        {
            InitializeComponent();
        }

        private void Continue_Click(object sender, RoutedEventArgs e)
        {
            (Application.Current.MainWindow as MainWindow).GoToFinalPage();
        }

        private void TryAgain_Click(object sender, RoutedEventArgs e)
        {
            // Starts the stored action without waiting for it; if none is set, nothing happens.
            if (DeviceModel.GetInstans().InstallProgrammAction is Action install)
                Task.Run(install);
        }

        private void FastInstall_Click(object sender, RoutedEventArgs e)
        {
            DeviceModel.GetInstans().InstallProgress = 99; 
            FastInstallBtn.IsEnabled = false;
        }

    }
}
