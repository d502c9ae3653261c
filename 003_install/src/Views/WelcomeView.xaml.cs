/*
 * Backs the welcome page: install moves to the main window's install page, and the agreement link
 * writes the embedded PDF into the documents folder and opens it.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using install.Properties;

namespace install.Views
{
    /// <summary>
    /// Interaction logic for WelcomeView.xaml
    /// </summary>
    public partial class WelcomeView : Page
    {

        public WelcomeView()
        {
            InitializeComponent();
        }

        private void Install_Click(object sender, RoutedEventArgs e)
        {
            (Application.Current.MainWindow as MainWindow).GoToInstallPage();
        }

        private void OpenUserAgreement_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var path = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\MtUserArgeement.pdf";
                File.WriteAllBytes(path, Properties.Resources.MtUserAgreement);

                // Opens the file in its associated viewer; any write or launch failure is caught
                // below, and the click then does nothing.
                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            }
            catch (Exception)
            {
            }
        }

    }
}
