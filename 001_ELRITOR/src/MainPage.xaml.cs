/*
 * Start page with offline entries for each device family and one online entry. Each offline
 * handler first clears the models of all families through MainWindow.ResetDeviceModels, so no
 * earlier model lingers, then asks the main window to navigate. The additional-module and DIN
 * handlers also call that family's GetInstans before navigating.
 */
using ELRITOR.Model;
using ELRITOR.Model.AdditionalModels;
using ELRITOR.Model.ElritorDIN_Models;
using System.Windows;
using System.Windows.Controls;
using ELRITOR.Model.HibiscusModels;

namespace ELRITOR
{
    /// <summary>
    /// Interaction logic for MainPage.xaml
    /// </summary>
    public partial class MainPage : Page
    {
        DeviceSearch deviceSearch;
        public MainPage()
        {
            InitializeComponent();

            OfflineElritorDINBtn.Click += OfflineElritorDIN_Click;

            // The model view starts its update check in its constructor, so building the page is
            // enough to trigger it.
            MainPageModelView modelView = new MainPageModelView();
            DataContext = modelView;
               
        }

        private void ButtonOffLine_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ResetDeviceModels();
            ((MainWindow)Application.Current.MainWindow).GoToHibiscusPage();
        }

        private void GoToSearch_BttnClick(object sender, RoutedEventArgs e)
        {
            // Hidden here; MainWindow.ReturnToMain makes it visible again.
            GoToOnlineBtn.Visibility = Visibility.Collapsed;
        }

        private void GoToStartSearch_BtnClick(object sender, RoutedEventArgs e)
        {
            ((MainWindow)Application.Current.MainWindow).GoToDeviceSearch();
        }

        private void OfflineAdditionalModule_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ResetDeviceModels();
            ELRITOR.Model.AdditionalModels.DeviceModel.GetInstans();
            ((MainWindow)Application.Current.MainWindow).GoToAdditionalModulePage();
        }

        private void OfflineElritorDIN_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ResetDeviceModels();
            ELRITOR.Model.ElritorDIN_Models.DeviceModel.GetInstans();
            ((MainWindow)Application.Current.MainWindow).GoToElritorDINPage();
        }
    }
}
