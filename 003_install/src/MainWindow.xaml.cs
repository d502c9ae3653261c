/*
 * The wizard window: shows the welcome page first; the pages move on through GoToInstallPage,
 * which also starts the install in the background, and GoToFinalPage. Every page and the title
 * bar read the one shared DeviceModel.
 */
using System.Threading.Tasks;
using System.Windows;
using install.Models;
using install.Views;

namespace install
{
    public partial class MainWindow : Window
    {
        private readonly DeviceModel deviceModel = DeviceModel.GetInstans();

        public MainWindow()
        {
            InitializeComponent();
            DataContext = deviceModel;
            PageFrame.Navigate(new WelcomeView { DataContext = deviceModel });
        }

        public void GoToInstallPage()
        {
            PageFrame.Navigate(new InstallView { DataContext = deviceModel });
            // The action waits for its steps, so it runs off the UI thread.
            Task.Run(deviceModel.InstallProgrammAction);
        }

        public void GoToFinalPage()
        {
            PageFrame.Navigate(new FinalView());
        }
    }
}
