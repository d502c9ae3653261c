/*
 * Hosts a page whose frame pFrame swaps between sub-pages picked by radio buttons. Each sub-page
 * is created on its first selection and then reused, so its state survives switching. The
 * constructor binds AdditionalModuleModelView as data context, shows the device page and
 * subscribes to the model's StateFkikChanged event, which can force the functional control page or
 * the main device page. The second-level settings buttons are resolved by ExpanderRadio_Checked
 * into a child page of SettingsView, so the settings page must already have been created by
 * RadioSettingsChecked. The home button raises ShouldStopUpdate on the model view's model before
 * returning to the main window.
 */
using ELRITOR.Dialogs;
using ELRITOR.ModelView.AdditionalModelViews;
using ELRITOR.Model.AdditionalModels;
using System.Windows.Controls;
using System.Windows;


namespace ELRITOR.View.AdditionalViews
{
    public partial class AdditionalModuleView : Page
    {
        private AdditionalModuleModelView modelView;
        private DeviceView deviceView;
        private SettingsView settingsView;
        private ModuleMonitoringView moduleMonitoringView;
        private ModuleFlexibleLogicView flexibleLogicView;
        private JournalView journalView;
        private FunctionalControlView functionalControlView;

        /// <summary>
        /// Every access calls DeviceModel.GetInstans(). The event handler in the constructor is
        /// attached to whatever instance that call returned at construction time.
        /// </summary>
        private DeviceModel model => DeviceModel.GetInstans();

        public AdditionalModuleView()
        {
            InitializeComponent();
            modelView = new AdditionalModuleModelView();
            DataContext = modelView;
            deviceView = new DeviceView();
            // The device page is shown before any radio button is handled. deviceView is already
            // set here, so RadioDeviceChecked reuses this same instance.
            pFrame.Navigate(deviceView);
            model.StateFkikChanged += Model_StateFkikChanged;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            modelView.LoadPageCommand.Execute(null);
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            modelView.UnloadPageCommand.Execute(null);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            AuthorizationPage.ShowDialogAuthorization(model);
        }

        private void AdditionalModule_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void RadioSettingsChecked(object sender, RoutedEventArgs e)
        {
            // WPF can raise Checked while InitializeComponent is still applying XAML values,
            // before pFrame is assigned, so the handler returns early in that case.
            if (pFrame == null)
                return;

            // The page is created lazily and kept in the field. Later selections navigate back to
            // the same object instead of building a new one.
            if (settingsView == null)
                settingsView = new SettingsView();

            pFrame.Navigate(settingsView);
            // Checking and enabling ToggleExp opens the settings sub-list. Settings_Unchecked
            // reverses both properties when the settings button is cleared.
            ToggleExp.IsChecked = true;
            ToggleExp.IsEnabled = true;
        }

        private void RadioDeviceChecked(object sender, RoutedEventArgs e)
        {
            if (pFrame == null)
                return;

            if (deviceView == null)
                deviceView = new DeviceView();

            pFrame.Navigate(deviceView);
        }

        private void RadioFliexbileLogicChecked(object sender, RoutedEventArgs e)
        {
            if (pFrame == null)
                return;

            if (flexibleLogicView == null)
                flexibleLogicView = new ModuleFlexibleLogicView();

            pFrame.Navigate(flexibleLogicView);
        }


        private void ChangeSettingsExp(object sender, RoutedEventArgs e)
        {

        }

        private void ExpanderRadio_Checked(object sender, RoutedEventArgs e)
        {
            // The cast assumes that only RadioButton controls are wired to this handler.
            RadioButton radioButton = (RadioButton)sender;

            if (radioButton.Content is string content)
            {
                // Pages are chosen by the exact button caption. A caption not listed leaves the
                // frame unchanged, but SelectedSettingsPage is still updated below. settingsView
                // must be non-null here, which holds once RadioSettingsChecked has run.
                switch (content)
                {
                    case "DI - дискретные входы":
                        settingsView.pFrame.Navigate(settingsView.moduleDIView);
                        break;
                    case "DO - дискретные выходы":
                        settingsView.pFrame.Navigate(settingsView.moduleDOView);
                        break;
                    case "AI - аналоговые входы":
                        settingsView.pFrame.Navigate(settingsView.moduleAIView);
                        break;
                    case "AO - аналоговые выходы":
                        settingsView.pFrame.Navigate(settingsView.moduleAOView);
                        break;
                    case "RS-485":
                        settingsView.pFrame.Navigate(settingsView.moduleRS485View);
                        break;
                    case "Сервер Modbus":
                        settingsView.pFrame.Navigate(settingsView.moduleServerModbus);
                        break;
                    case "Сервер 60870-101/104":
                        settingsView.pFrame.Navigate(settingsView.moduleServer60870);
                        break;
                    case "Сервер 61850":
                        settingsView.pFrame.Navigate(settingsView.moduleServer61850View);
                        break;
                    case "Ethernet":
                        settingsView.pFrame.Navigate(settingsView.moduleEthernetView);
                        break;
                }
            }

            // The sub-list collapses after a choice. The caption is then copied into both model
            // views so the outer page and SettingsView agree on the selected page.
            ToggleExp.IsChecked = false;
            modelView.SelectedSettingsPage = radioButton.Content.ToString();
            settingsView.modelView.SelectedPage = modelView.SelectedSettingsPage;
        }

        private void HomeButton_Click(object sender, RoutedEventArgs e)
        {
            // The stop flag is raised before the main window replaces this page.
            modelView.model.ShouldStopUpdate = true;
            ((Application.Current.MainWindow as MainWindow)).ReturnToMain();
        }

        private void Settings_Unchecked(object sender, RoutedEventArgs e)
        {
            ToggleExp.IsChecked = false;
            ToggleExp.IsEnabled = false;
        }

        private void RadioMonitoringChecked(object sender, RoutedEventArgs e)
        {
            if (pFrame == null)
                return;

            if (moduleMonitoringView == null)
                moduleMonitoringView = new ModuleMonitoringView();

            pFrame.Navigate(moduleMonitoringView);
        }

        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            ToggleExp.IsChecked = true;
            ToggleExp.IsEnabled = true;
        }

        private void FKIK_Click(object sender, RoutedEventArgs e)
        {
        }

        private void RadioJournalChecked(object sender, RoutedEventArgs e)
        {
            if (pFrame == null)
                return;

            if (journalView == null)
                journalView = new JournalView();

            pFrame.Navigate(journalView);
        }

        private void FKIK_Checked(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// The event may arrive off the UI thread, so Dispatcher.Invoke runs the body synchronously
        /// on the UI thread. When the state is true, FkikBtn is checked and the functional control
        /// page is shown, being created on first use. When the state is false, the main device
        /// radio button is checked.
        /// </summary>
        private void Model_StateFkikChanged(bool IsFkikEnabled)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (IsFkikEnabled)
                {
                    FkikBtn.IsChecked = true;

                    // This return leaves only the dispatched lambda, after FkikBtn has already
                    // been checked.
                    if (pFrame == null)
                        return;

                    if (functionalControlView == null)
                        functionalControlView = new FunctionalControlView();

                    pFrame.Navigate(functionalControlView);

                }
                else
                    MainDevicePage.IsChecked = true;
            });
        }
    }
}
