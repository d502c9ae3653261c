/*
 * Main window that owns the navigation frame and switches it between the start page, the
 * device-search page and the three device-family views. Each GoTo method builds a fresh view,
 * stops any search page it created earlier, then navigates. ReturnToMain also clears all device
 * models and goes back to the one start page kept for the window's lifetime. On load the window
 * may show an ad banner, depending on two values under a current-user registry key.
 */
using ELRITOR.Model.ElritorDIN_Models;
using ELRITOR.Model.HibiscusModels;
using ELRITOR.View.ElritorDIN_Views;
using Microsoft.Win32;
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace ELRITOR
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        ELRITOR.View.HibiscusViews.HibiscusView hibiscusView;
        ELRITOR.View.AdditionalViews.AdditionalModuleView additionalModuleView;
        View.ElritorDIN_Views.ElritorDIN_View elritorDIN_View;
        DeviceSearch deviceSearch;
        AdBanner adBanner;
        /// <summary>
        /// A single instance is reused, so ReturnToMain can restore its GoToOnlineBtn.
        /// </summary>
        public  MainPage mainPage = new MainPage();
        MainWindowsModelView modelView = new MainWindowsModelView();
       

        public MainWindow()
        {
            InitializeComponent();

            adBanner = new AdBanner();
            DataContext = modelView;
            pFrame.Navigate(mainPage);

            var versionAttr = (AssemblyInformationalVersionAttribute)Assembly.GetExecutingAssembly()
                .GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false).FirstOrDefault();

            if (versionAttr != null)
                modelView.Version = versionAttr.InformationalVersion;
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
        }

        public void GoToHibiscusPage()
        {
            hibiscusView = new View.HibiscusViews.HibiscusView();
            // deviceSearch holds the last search page created, even when another page is showing,
            // so its search is stopped whenever the window leaves for a device view.
            if (deviceSearch != null)
            {
                deviceSearch.StopSearch_Click(null, null);
            }
            pFrame.Navigate(hibiscusView);
        }

        public void GoToAdditionalModulePage()
        {
            additionalModuleView = new View.AdditionalViews.AdditionalModuleView();
            if (deviceSearch != null)
            {
                deviceSearch.StopSearch_Click(null, null);
            }
            pFrame.Navigate(additionalModuleView);
        }

        public void GoToElritorDINPage()
        {
            elritorDIN_View = new View.ElritorDIN_Views.ElritorDIN_View();
            if (deviceSearch != null)
            {
                deviceSearch.StopSearch_Click(null, null);
            }
            pFrame.Navigate(elritorDIN_View);


        }

        public void GoToDeviceSearch()
        {
            // A new page is built each time, and its constructor starts the watcher.
            deviceSearch = new DeviceSearch();
            pFrame.Navigate(deviceSearch);
        }

        /// <summary>
        /// Drops the models of all three families, so none left from before is taken for the active one.
        /// </summary>
        public static void ResetDeviceModels()
        {
            ELRITOR.Model.AdditionalModels.DeviceModel.ResetDeviceModel();
            ELRITOR.Model.ElritorDIN_Models.DeviceModel.ResetDeviceModel();
            ELRITOR.Model.HibiscusModels.DeviceModel.ResetDeviceModel();
        }

        public void ReturnToMain()
        {
            // Models are cleared before navigating, so the start page is shown with no active
            // device.
            ResetDeviceModels();
            pFrame.Navigate(mainPage);
            if (deviceSearch != null)
            {
                deviceSearch.StopSearch_Click(null, null);
            }
            mainPage.GoToOnlineBtn.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Returns the value of keyName under HKCU\PRIRONOR\ELRITOR as text, or an empty string if
        /// the key or the value is absent.
        /// </summary>
        public string GetDebugKeyString(string keyName)
        {
            const string RegPath = @"PRIRONOR\ELRITOR";
            using (var key = Registry.CurrentUser.OpenSubKey(RegPath))
            {
                if (key != null)
                {
                    var value = key.GetValue(keyName);
                    if (value != null)
                        return value.ToString();
                }
            }
            return "";
        }

        /// <summary>
        /// True only when the value under the same key exists and equals 1; the value is read as an
        /// int.
        /// </summary>
        public bool GetDebugKey(string keyName)
        {
            const string RegPath = @"PRIRONOR\ELRITOR";
            using (var key = Registry.CurrentUser.OpenSubKey(RegPath))
            {
                if (key != null)
                {
                    var value = key.GetValue(keyName);
                    if (value != null)
                        return (int)value == 1;
                }
            }
            return false;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if(App.UseTestTheme)
                return;
            bool NeverShow = GetDebugKey("AdBannerNeverShow");
            DateTime lastDate;
            // An absent or unparsable date becomes DateTime.MinValue, so the six-month test below
            // passes.
            var lastDateOffer = DateTime.TryParse(GetDebugKeyString("LastBannerDate"), out lastDate)?lastDate.Date:DateTime.MinValue;
            // The banner shows unless AdBannerNeverShow is 1 and the last date is under six months
            // old; for example, with the flag set and a last date three months back, it stays
            // hidden.
            if (!NeverShow || lastDateOffer.AddMonths(6) <= DateTime.Now)
            {
                adBanner.Owner = this;
                adBanner.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                adBanner.ShowDialog();
            }
            
        }

        private void Frame_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Key.System is reported while Alt is held or F10 is pressed; swallowing it keeps such
            // keys, for instance Alt+Left, from reaching the frame's navigation.
            if (e.Key == Key.System)
            {
                e.Handled = true;
                return;
            }
        }
    }
}
