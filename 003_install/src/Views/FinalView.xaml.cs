/*
 * Last wizard page: shows the device icon and, when the finish button is clicked, optionally
 * starts the installed program and then shuts the installer down. The constructor reads the shared
 * DeviceModel and picks the icon image and its margins for the fixed device type. The click
 * handler builds the executable path from the same InstallPath and ApplicationName that the
 * install used.
 */
using install.Models;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace install.Views
{
    /// <summary>
    /// Логика взаимодействия для FinalView.xaml
    /// </summary>
    public partial class FinalView : Page
    {
        /// <summary>
        /// The shared model. By this page the install has already extended its InstallPath with the
        /// device folder.
        /// </summary>
        private readonly DeviceModel deviceModel;
        public FinalView()
        {
            InitializeComponent();
            
            deviceModel = DeviceModel.GetInstans();

            // Each case loads a relative resource image and gives it a hand-set margin to place it
            // in the layout. A device type with no case leaves the image empty.
            switch (deviceModel.DeviceType)
            {
                case Models.DeviceType.Melissa:
                    ImageIcon.Source = new BitmapImage(new Uri("/Resources/Images/MelissaIconFinal.png", UriKind.Relative));
                    ImageIcon.Margin = new Thickness(191, 107, 0, 168);
                    break;

                case Models.DeviceType.Kiwi:
                    ImageIcon.Source = new BitmapImage(new Uri("/Resources/Images/KiwiIconFinal.png", UriKind.Relative));
                    ImageIcon.Margin = new Thickness(175, 108, 0, 169);
                    break;

                case Models.DeviceType.Repey:
                    ImageIcon.Source = new BitmapImage(new Uri("/Resources/Images/RepeyIconFinal.png", UriKind.Relative));
                    ImageIcon.Margin = new Thickness(191, 112, 0, 172);
                    break;

                case Models.DeviceType.Kaktus:
                    ImageIcon.Source = new BitmapImage(new Uri("/Resources/Images/KaktusIconFinal.png", UriKind.Relative));
                    ImageIcon.Margin = new Thickness(177, 120, 0, 181);
                    break;

                case Models.DeviceType.Iris:
                    ImageIcon.Source = new BitmapImage(new Uri("/Resources/Images/IrisIconFinal.png", UriKind.Relative));
                    ImageIcon.Margin = new Thickness(191, 125, 0, 185);
                    break;

                case Models.DeviceType.Elritor:
                    ImageIcon.Source = new BitmapImage(new Uri("/Resources/Images/ElritorIconFinal.png", UriKind.Relative));
                    ImageIcon.Margin = new Thickness(198, 115, 0, 202);
                    break;

                case Models.DeviceType.KiwiViewer:
                    ImageIcon.Source = new BitmapImage(new Uri("/Resources/Images/KiwiViewerIconFinal.png", UriKind.Relative));
                    ImageIcon.Margin = new Thickness(200, 107, 0, 198);
                    break;

                case Models.DeviceType.KiwiMonitor:
                    ImageIcon.Source = new BitmapImage(new Uri("/Resources/Images/KiwiMonitorIconFinal.png", UriKind.Relative));
                    ImageIcon.Margin = new Thickness(203, 111, 0, 192);
                    break;

                case Models.DeviceType.Kiwi61850:
                    ImageIcon.Source = new BitmapImage(new Uri("/Resources/Images/kiwi61850IconFinal.png", UriKind.Relative));
                    ImageIcon.Margin = new Thickness(175, 108, 0, 169);
                    break;
            }
        }
        private async void Finalise_Click(object sender, RoutedEventArgs e)
        {
            // Disabled at once so repeated clicks during the delay cannot start the program twice.
            FinaliseBtn.IsEnabled = false;
            string appPath = Path.Combine(deviceModel.InstallPath, deviceModel.ApplicationName) + ".exe";
            try
            {
                // The program starts only when the box is checked. A returned process earns a
                // one-second pause before shutdown; a null result skips the pause.
                if (RunApp.IsChecked == true && Process.Start(appPath) != null)
                    await Task.Delay(1000);
                
                // Reached only when nothing threw. A missing executable makes Process.Start throw,
                // the message is shown in a message box, and the app then shuts down from the
                // catch block.
                Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ошибка: " + ex.Message);
                Application.Current.Shutdown();
            }
        }
    }
}
