/*
 * Drives the device workspace page. Radio-button handlers swap the content of the pFrame frame
 * between views: the device view is created up front, and the settings, flexible-logic,
 * oscillograph and journal views are created on first use and then reused. Each switch also
 * records the active section in the shared DeviceModel's CurrentPage. Inside settings, a sub-page
 * radio button's caption picks which sub-view model to refresh before SettingsView.ChangePage
 * shows it, and that caption is stored as SelectedSettingsPage. When the model's TypeConnBaseValue
 * changes, the stored caption is checked against IsSettingsTabVisible, and the selection falls
 * back to SettingsDiRadio if that page is no longer allowed.
 */
using ELRITOR.Dialogs;
using ELRITOR.ModelView.ElritorDINViewModels;
using ELRITOR.Model.ElritorDIN_Models;
using ELRITOR.View.ElritorDIN_Views.SettingsViews;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Navigation;

namespace ELRITOR.View.ElritorDIN_Views
{
    /// <summary>
    /// Логика взаимодействия для ElritorDIN_View.xaml
    /// </summary>
    public partial class ElritorDIN_View : Page
    {
        /// <summary>
        /// Views are kept here after creation, so later switches reuse the same instances and their
        /// state. Only deviceView is built in the constructor; the others stay null until a handler
        /// first needs them.
        /// </summary>
        private DeviceView deviceView;
        private SettingsViews.SettingsView settingsView;
        private ElritorDIN_ViewModel modelView;
        private OscillographView oscillographView;
        private FlexibleLogicView flexibleLogicView;
        private JournalView journalView;
        /// <summary>
        /// Instance returned by GetInstans. IsSettingsTabVisible reads the same call, and this
        /// object's PropertyChanged drives the settings-tab check.
        /// </summary>
        DeviceModel model = DeviceModel.GetInstans();

        public ElritorDIN_View()
        {
            InitializeComponent();
            modelView = new ElritorDIN_ViewModel();
            deviceView = new DeviceView();

            DataContext = modelView;
            // The device view is shown first, and it is the only view the handlers use without a
            // null check.
            pFrame.Navigate(deviceView);
            model.PropertyChanged += Model_TypeConnBaseChanged;
        }

        /// <summary>
        /// Load and unload are forwarded to the view model's commands, which take no parameter.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            modelView.LoadPageCommand.Execute(null);
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            modelView.UnloadPageCommand.Execute(null);
        }

        private void Model_TypeConnBaseChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Other property changes on the shared model are ignored; only TypeConnBaseValue
            // affects which settings pages may be shown.
            if (e.PropertyName != nameof(DeviceModel.TypeConnBaseValue)) return;

            EnsureVisibleSettingsTabSelected();
        }

        private void EnsureVisibleSettingsTabSelected()
        {
            // Does nothing until the settings view exists and the Settings button is checked; a
            // null IsChecked counts as unchecked.
            if (settingsView is null || Settings is null || !Settings.IsChecked.GetValueOrDefault()) return;

            var visiblePage = modelView.SelectedSettingsPage;
            if (IsSettingsTabVisible(visiblePage)) return;

            // Setting IsChecked to true raises no Checked event if it was already true, so the
            // handler is also called directly to make the fallback page load in every case.
            SettingsDiRadio.IsChecked = true;
            ExpanderRadio_Checked(SettingsDiRadio, new RoutedEventArgs());
        }

        /// <summary>
        /// Example: with TypeConnBaseValue 2, 'IEC - 101/104', 'RS-485' and 'Ethernet' are visible
        /// but 'Сервер 61850' is not; with 0, none of these four is visible. Any other caption,
        /// including null, falls to the discard arm and counts as visible.
        /// </summary>
        private static bool IsSettingsTabVisible(string page)
        {
            var tcb = DeviceModel.GetInstans().TypeConnBaseValue;
            return page switch
            {
                "IEC - 101/104" or "RS-485" => tcb != 0,
                "Ethernet" => tcb >= 2,
                "Сервер 61850" => tcb == 3,
                _ => true,
            };
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }

        private void AdditionalModule_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void RadioSettingsChecked(object sender, RoutedEventArgs e)
        {
            // A Checked handler can run while InitializeComponent is still connecting named
            // elements, so pFrame may not be set yet.
            if (pFrame is null) return;

            if (settingsView is null)
            {
                settingsView = new SettingsViews.SettingsView();
            }

            // Re-enforce visibility after the settings view is (lazily) created/shown —
            // the user may have both toggled TypeConnBaseValue and re-clicked the tab
            // before the view existed, which would skip the PropertyChanged handler.
            EnsureVisibleSettingsTabSelected();

            // Restores the sub-page last chosen inside settings as CurrentPage, rather than one
            // fixed settings value.
            model.CurrentPage = settingsView.LastSelectedSettings;
            pFrame.Navigate(settingsView);
            // ToggleExp is enabled and opened on entering settings; Settings_Unchecked closes and
            // disables it again.
            ToggleExp.IsEnabled = true;
            ToggleExp.IsChecked = true;
        }

        private void RadioDeviceChecked(object sender, RoutedEventArgs e)
        {
            if (pFrame is null) return;
            // When the device view's tab at index 1 is selected,
            // OnCheckForAccessCommandExecuted(1) is run again before the view is shown.
            if (deviceView.tabControl.SelectedIndex == 1)
            {
                deviceView.DeviceModelView.OnCheckForAccessCommandExecuted(1);
            }
            model.CurrentPage = CurrentPage.Device;
            pFrame.Navigate(deviceView);
        }

        private void RadioFliexbileLogicChecked(object sender, RoutedEventArgs e)
        {
            if (pFrame is null) return;
            // settingsView is made to exist here too, as in the oscillograph handler, even though
            // this section shows a different view.
            if (settingsView is null)
            {
                settingsView = new SettingsView();
            }
            // The first visit builds the view; later visits keep the instance and call
            // InitFlexibleLogic on its view model instead.
            if (flexibleLogicView == null)
            {
                flexibleLogicView = new FlexibleLogicView();
            }
            else
            {
                flexibleLogicView.modelView.InitFlexibleLogic();
            }

            model.CurrentPage = CurrentPage.FlexibleLogic;
            pFrame.Navigate(flexibleLogicView);

        }
        private void FlexibleLogicLogOut(object sender, RoutedEventArgs e)
        {
            // There is nothing to check if the flexible-logic view was never opened.
            if (flexibleLogicView is not null)
            {
                flexibleLogicView.CheckIsFliexbleProjectChanged();
            }
        }

        private void ChangeSettingsExp(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Dispatches on the clicked radio button's Content text, so the cases must match the
        /// captions exactly; an unmatched caption such as 'RS-485' falls to default. Every path
        /// uses settingsView, so it must already exist. DI, DO, AI and AO get their own CurrentPage
        /// values, and the rest get OtherSettings. Example: 'Modbus' runs the four Modbus checks
        /// and updates, then sets OtherSettings.
        /// </summary>
        private void ExpanderRadio_Checked(object sender, RoutedEventArgs e)
        {
            var item = (RadioButton)sender;
            switch (item.Content as string)
            {
                case "Ethernet":
                    model.CurrentPage = CurrentPage.OtherSettings;
                    break;
                case "DI - дискретные входы":
                    settingsView.moduleDIView.modelView.ReBuildDI();
                    model.CurrentPage = CurrentPage.DIPage;
                    break;
                case "DO - дискретные выходы":
                    settingsView.moduleDOView.modelView.ReBuildDO();
                    model.CurrentPage = CurrentPage.DOPage;
                    break;
                case "AI - аналоговые входы":
                    settingsView.moduleAIView.modelView.ReBuildAI();
                    model.CurrentPage = CurrentPage.AIPage;
                    break;
                case "AO - аналоговые выходы":
                    settingsView.moduleAOView.modelView.ReBuildAO();
                    model.CurrentPage = CurrentPage.AOPage;
                    break;
                case "Modbus":
                    settingsView.settingsModbusView.modelView.CheckCardElementFromSrvInModules();
                    settingsView.settingsModbusView.modelView.CheckCardElementsFromModulesInSrv();
                    settingsView.settingsModbusView.modelView.UpdateListModbusServer();
                    settingsView.settingsModbusView.modelView.UpdateData();
                    model.CurrentPage = CurrentPage.OtherSettings;
                    break;
                case "Сервер 61850":
                    model.UpdateLists();
                    settingsView.settings61850View.modelView.CheckExistSignalsInTree();
                    model.CurrentPage = CurrentPage.OtherSettings;
                    break;
                case "IEC - 101/104":
                    settingsView.settings60870View.modelView.CheckCardElementFromSrvInCli();
                    settingsView.settings60870View.modelView.CheckCardElementsFromCliInSrv();
                    settingsView.settings60870View.modelView.UpdateList104Server();
                    model.CurrentPage = CurrentPage.OtherSettings;
                    break;

                default:
                    model.CurrentPage = CurrentPage.OtherSettings;
                    break;
            }

            // After the case-specific refresh, the page is switched, the expander is closed, and
            // the caption is stored in both the view model and settingsView;
            // EnsureVisibleSettingsTabSelected later reads this stored caption.
            settingsView.ChangePage(item.Content.ToString());
            ToggleExp.IsChecked = false;
            modelView.SelectedSettingsPage = item.Content.ToString();
            settingsView.SelectedPage = modelView.SelectedSettingsPage;
        }

        private void HomeButton_Click(object sender, RoutedEventArgs e)
        {
            // Only a 'Да' answer leaves the page. The update flags are set on the view model's
            // model before the main window's ReturnToMain is called.
            if (ErrorModalDialog.ShowYesNoMessage("Вы действительно хотите вернуться на главную страницу?", "Да", "Нет"))
            {
                modelView.model.ShouldStopUpdate = true;
                modelView.model.IsShouldStopForTime = false;
                model.CurrentPage = CurrentPage.OtherSettings;
                (Application.Current.MainWindow as MainWindow).ReturnToMain();
            }

        }

        private void RadioOscillographChecked(object sender, RoutedEventArgs e)
        {
            if (pFrame is null) return;
            // The view is created once, but its signal list is refreshed with the state-preserving
            // call on every visit.
            if (oscillographView == null)
            {
                oscillographView = new OscillographView();
            }
            if (settingsView == null)
            {
                settingsView = new SettingsView();
            }
            oscillographView.viewModel.RefreshSignalModelOscsPreserveState();
            model.CurrentPage = CurrentPage.Oscillograph;
            pFrame.Navigate(oscillographView);

        }

        private void RadioMonitoringUnChecked(object sender, RoutedEventArgs e)
        {

        }

        private void ExpansionModuleChecked(object sender, RoutedEventArgs e)
        {
            if (pFrame is null) return;
        }

        private void ExpanderModule_Checked(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Leaving settings closes and disables ToggleExp; Settings_Click re-enables and opens it.
        /// </summary>
        private void Settings_Unchecked(object sender, RoutedEventArgs e)
        {
            ToggleExp.IsChecked = false;
            ToggleExp.IsEnabled = false;
        }

        private void Module_Unchecked(object sender, RoutedEventArgs e)
        {
        }

        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            ToggleExp.IsChecked = true;
            ToggleExp.IsEnabled = true;
        }

        private void Module_Click(object sender, RoutedEventArgs e)
        {
        }

        private void RadioJournalChecked(object sender, RoutedEventArgs e)
        {
            if (pFrame is null) return;
            if (journalView == null)
            {
                journalView = new JournalView();

            }
            // The log is loaded only until the view model reports the first download; later visits
            // show what is already loaded.
            if (journalView.viewModel.isFirstLogsDownloaded == false)
            {
                journalView.viewModel.LoadLog();
            }
            model.CurrentPage = CurrentPage.Journal;
            pFrame.Navigate(journalView);
        }

        private void GoToFkikBtn_Click(object sender, RoutedEventArgs e)
        {
        }

        private void Model_StateFkikChanged(bool IsFkikEnabled)
        {
        }

        //Кнопка перехода по ссылке
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // UseShellExecute set to true lets the operating system open the absolute URI with its
            // default handler. Marking the event handled stops the hyperlink from navigating the
            // page's own navigator.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }

    }
}
