/*
 * Page that drives a device search. It creates its model view and starts the watcher at
 * construction, then forwards the animation's stop button, page unload and home button to the
 * model view, clearing the search animation on each search action.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using ELRITOR.ModelView;

namespace ELRITOR
{
    /// <summary>
    /// Interaction logic for DeviceSearch.xaml
    /// </summary>
    public partial class DeviceSearch : Page
    {
        private ModelView.DeviceSearchModelView modelView;
        public System.Windows.Threading.DispatcherTimer timer;
        int countTicks;

        public DeviceSearch()
        {
            InitializeComponent();
            modelView = new DeviceSearchModelView();
            DataContext = modelView;
            modelView.StartWatcher();
            SearchAnim.StopSearch.Click += StopSearch_Click;
            // Unloading the page, for example when the frame navigates away, runs the model view's
            // unload command.
            Unloaded += (sender, e) => modelView.UnloadPageCommand.Execute(null);
        }

        /// <summary>
        /// Public so that MainWindow can stop a running search with null arguments when it
        /// navigates elsewhere.
        /// </summary>
        public void StopSearch_Click(object sender, RoutedEventArgs e)
        {
            SearchAnim.Clear();
            modelView.StopSearchDevices();
        }

        private void HomeButton_Click(object sender, RoutedEventArgs e)
        {
            ((MainWindow)Application.Current.MainWindow).ReturnToMain();
            // ReturnToMain has already stopped the search on the window's search page; the watcher
            // is stopped separately here.
            modelView.StopWatcher();
        }

        private void StartSearchBtnClick(object sender, RoutedEventArgs e)
        {
            modelView.IsSettingsExpanded = false;
            SearchAnim.Clear();
        }

        private void ReSearchDevices_BttnClick(object sender, RoutedEventArgs e)
        {
            SearchAnim.Clear();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            string path = "https://vendor.example";
            if (App.UseTestTheme)
            {
                path = "https://partner.example/";
            }
            // Shell execution is needed to open an address in the default browser; which address
            // is opened depends on UseTestTheme.
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            e.Handled = true;
        }
    }
}
