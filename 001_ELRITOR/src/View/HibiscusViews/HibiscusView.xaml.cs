/*
 * Hosts the Hibiscus device workspace: a page whose frame pFrame is switched among sub-pages by
 * side radio buttons. Apart from the monitoring page, which exists from the start, each sub-page
 * is built on first use and then reused, so its state survives switching away and back. The shared
 * DeviceModel singleton links this page to device state: check and uncheck handlers set its
 * page-visibility flags, and its StateFkikChanged event switches the page to functional control.
 * Settings sub-pages are chosen through the ToggleExp expander, whose handler refreshes the target
 * view model before navigating. The file also holds the journal page, which loads more logs as it
 * scrolls, and the monitoring, settings-container and signals pages.
 */
using ELRITOR.Dialogs;
using ELRITOR.Model.HibiscusModels;
using ELRITOR.ModelView.ElritorViewModels;
using ELRITOR.View.HibiscusViews.SettingsViews;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ELRITOR.View.HibiscusViews
{
    /// <summary>
    /// Логика взаимодействия для HibiscusView.xaml
    /// </summary>
    public partial class HibiscusView : Page
    {
        /// <summary>
        /// Sub-page instances live in these fields so a page keeps its state between visits.
        /// </summary>
        private DeviceView deviceView;
        private SettingsView settingsView;
        private HibiscusModelView modelView;
        /// <summary>
        /// Created together with this page, unlike the other sub-pages, so it is ready before the
        /// monitoring radio is first checked.
        /// </summary>
        private MonitoringView monitoringView = new MonitoringView();
        private ExpansionModuleView expansionModuleView;
        private FlexibleLogicView flexibleLogicView;
        private USPDJournalView uspdJournalView;
        private FunctionalControlView functionalControlView;
        /// <summary>
        /// Shared singleton model whose flags and events tie this page to the device state.
        /// </summary>
        private DeviceModel model = DeviceModel.GetInstans();
        public HibiscusView()
        {
            InitializeComponent();
            modelView = new HibiscusModelView();
            deviceView = new DeviceView();
            DataContext = modelView;
            // The frame starts on the device page.
            pFrame.Navigate(deviceView);
            // Both the model and the device view model can ask for settings initialization, and
            // either request only makes sure SettingsView exists.
            model.StateFkikChanged += Model_StateFkikChanged;
            model.NeedInitSettings += NeedInitSettings;
            deviceView.DeviceModelView.NeedInitSettings += NeedInitSettings;
        }
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // WPF raises Loaded each time the page re-enters the visual tree, not only the first
            // time, so the load command can run more than once.
            modelView.LoadPageCommand.Execute(null);
        }
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // The unload command runs only when CanExecute allows it.
            if (modelView.UnloadPageCommand.CanExecute(null))
                modelView.UnloadPageCommand.Execute(null);
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Opens the authorization dialog against the shared model.
            AuthorizationPage.ShowDialogAuthorization(this.model);
        }
        private void AdditionalModule_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
        /// <summary>
        /// Creates SettingsView at most once and keeps it on later calls. Building it also
        /// constructs all six settings sub-views.
        /// </summary>
        public void NeedInitSettings()
        {
            if (settingsView == null)
                settingsView = new SettingsView();
        }
        private void RadioSettingsChecked(object sender, RoutedEventArgs e)
        {
            // Checked events can fire during InitializeComponent, before pFrame is assigned, so
            // these handlers return early while the frame is null.
            if (pFrame == null)
                return;
            if (settingsView == null)
                settingsView = new SettingsView();
            pFrame.Navigate(settingsView);
            // Enables and opens the expander so its settings radios can be used.
            // Settings_Unchecked closes and disables it again.
            ToggleExp.IsEnabled = true;
            ToggleExp.IsChecked = true;
        }
        private void RadioDeviceChecked(object sender, RoutedEventArgs e)
        {
            if (this.pFrame == null)
                return;
            // When the device view's tab at index 1 is selected, the access check for that tab
            // runs again before the page is shown.
            if (this.deviceView.tabControl.SelectedIndex == 1)
                deviceView.DeviceModelView.OnCheckForAccessCommandExecuted(1);
            // Reloads the sync channel list and copies device info from the settings, so the
            // device page shows values that may have been edited on the settings page.
            deviceView.DeviceModelView.SyncSettings.GetListChannelForSync();
            deviceView.DeviceModelView.CopyDevInfoFromSettings();
            // Set before navigating. RadioDeviceUnChecked clears it when another page is chosen.
            model.IsDevicePageShowing = true;
            this.pFrame.Navigate(this.deviceView);
        }
        private void RadioDeviceUnChecked(object sender, RoutedEventArgs e)
        {
            model.IsDevicePageShowing = false;
        }
        private void RadioFliexbileLogicChecked(object sender, RoutedEventArgs e)
        {
            if (pFrame == null)
                return;
            // The first visit only constructs the view. Later visits re-run InitFlexibleLogic on
            // the existing instance.
            if (flexibleLogicView == null)
                flexibleLogicView = new FlexibleLogicView();
            else
                flexibleLogicView.modelView.InitFlexibleLogic();
            pFrame.Navigate(flexibleLogicView);
        }
        private void FlexibleLogicLogOut(object sender, RoutedEventArgs e)
        {
            // Lets the flexible logic view check for unsaved project changes when the user leaves.
            // Nothing happens if that page was never opened.
            if (flexibleLogicView != null)
                flexibleLogicView.CheckIsFliexbleProjectChanged();
        }
        private void ChangeSettingsExp(object sender, RoutedEventArgs e)
        {

        }
        private void ExpanderRadio_Checked(object sender, RoutedEventArgs e)
        {
            // Chooses the sub-page by the radio's Content text, so each case label must match the
            // XAML text exactly. Text that matches no case navigates nowhere, but it is still
            // stored as the selected page below. The handler expects settingsView to have been
            // created already.
            RadioButton radio = (RadioButton)sender;
            string radioButtonText = radio.Content as string;
            switch (radioButtonText)
            {
                case "RS-485":
                    // The polling channel list is refreshed before the RS-485 page is shown.
                    settingsView.settingsRs485View.modelView.UpdateListPollingChannels();
                    settingsView.pFrame.Navigate(settingsView.settingsRs485View);
                    break;
                case "Сервер Modbus":
                    // Clears the TS/TI/TU filters and invalidates the client caches. It then makes
                    // TU ordinals distinct and cross-checks card elements both ways, server
                    // against client, before the server list and data are rebuilt from the
                    // reconciled state.
                    settingsView.settingsModbusView.modelView.IsCheckedTS = false;
                    settingsView.settingsModbusView.modelView.IsCheckedTI = false;
                    settingsView.settingsModbusView.modelView.IsCheckedTU = false;
                    settingsView.settingsModbusView.modelView.ModbusCli.InvalidateCache(); settingsView.settingsModbusView.modelView.Iec101Cli.InvalidateCache();
                    settingsView.settingsModbusView.modelView.model.EnsureDistinctTuOrdinals();
                    settingsView.settingsModbusView.modelView.CheckCardElementFromSrvInCli();
                    settingsView.settingsModbusView.modelView.CheckCardElementsFromCliInSrv();
                    settingsView.settingsModbusView.modelView.UpdateListModbusServer();
                    settingsView.settingsModbusView.modelView.UpdateData();
                    settingsView.pFrame.Navigate(settingsView.settingsModbusView);
                    break;
                case "Сервер IEC-101/104":
                    // Same reset for the IEC-101/104 view. The caches it invalidates are the
                    // clients held by the Modbus view model, and signals are copied before the
                    // server list is rebuilt.
                    settingsView.settings60870View.modelView.IsCheckedTS = false;
                    settingsView.settings60870View.modelView.IsCheckedTI = false;
                    settingsView.settings60870View.modelView.IsCheckedTU = false;
                    settingsView.settingsModbusView.modelView.ModbusCli.InvalidateCache(); settingsView.settingsModbusView.modelView.Iec101Cli.InvalidateCache();
                    settingsView.settings60870View.modelView.CheckCardElementFromSrvInCli();
                    settingsView.settings60870View.modelView.CheckCardElementsFromCliInSrv();
                    settingsView.settings60870View.modelView.CopySignals();
                    settingsView.settings60870View.modelView.UpdateListModbusServer();
                    settingsView.pFrame.Navigate(settingsView.settings60870View);
                    break;
                case "Сервер 61850":
                    settingsView.settingsModbusView.modelView.ModbusCli.InvalidateCache(); 
                    settingsView.settingsModbusView.modelView.Iec101Cli.InvalidateCache();
                    // The model lists are rebuilt before the signal tree is checked against them.
                    model.UpdateLists();
                    settingsView.settings61850View.modelView.CheckExistSignalsInTree();
                    settingsView.pFrame.Navigate(settingsView.settings61850View);
                    break;
                case "TCP/IP":
                    // The interface and mode lists are reloaded before the Ethernet page is shown.
                    settingsView.settingsEthernetView.modelView.UpdateListInterfaces();
                    settingsView.settingsEthernetView.modelView.UpdateListModes();
                    settingsView.pFrame.Navigate(settingsView.settingsEthernetView);
                    break;
                case "FTP":
                    settingsView.pFrame.Navigate(settingsView.settignsFTPView);
                    break;
            }
            // Closes the expander once a sub-page has been chosen.
            this.ToggleExp.IsChecked = false;
            // The chosen page name is stored in both view models, so they report the same current
            // page.
            this.modelView.SelectedSettingsPage = ((RadioButton)sender).Content.ToString();
            settingsView.modelView.SelectedPage = this.modelView.SelectedSettingsPage;

        }
        private void HomeButton_Click(object sender, RoutedEventArgs e)
        {
            // Choosing "Нет" returns with nothing changed.
            if (!ErrorModalDialog.ShowYesNoMessage("Вы действительно хотите вернуться на главную страницу?",
                              "Да", "Нет"))
                return;
            // Stops model updates and clears the monitoring flag before the main window switches
            // back to its start view.
            modelView.model.ShouldStopUpdate = true;
            modelView.model.IsShouldStopForTime = false;
            modelView.model.IsMonitoringShowing = false;
            ((MainWindow)Application.Current.MainWindow).ReturnToMain();
        }
        private void RadioMonitoringChecked(object sender, RoutedEventArgs e)
        {
            if (pFrame == null)
                return;
            if (monitoringView == null)
                monitoringView = new MonitoringView();
            // The model is told that monitoring is visible. RadioMonitoringUnChecked clears this
            // flag.
            model.IsMonitoringShowing = true;
            pFrame.Navigate(monitoringView);
        }

        private void RadioMonitoringUnChecked(object sender, RoutedEventArgs e)
        {
            model.IsMonitoringShowing = false;
        }

        private void ExpansionModuleChecked(object sender, RoutedEventArgs e)
        {
            if (pFrame == null)
                return;
            // Built on first use and reused afterwards.
            if (expansionModuleView == null)
                expansionModuleView = new ExpansionModuleView();
            pFrame.Navigate(expansionModuleView);
        }
        private void ExpanderModule_Checked(object sender, RoutedEventArgs e)
        {
            // Dispatches on the radio's Content text, like ExpanderRadio_Checked, and expects
            // expansionModuleView to exist already. Texts shared with the settings expander, such
            // as "RS-485", lead here to the module pages because this is a separate handler.
            RadioButton radio1 = (RadioButton)sender;
            string radioButtonText = radio1.Content as string;
            switch (radioButtonText)
            {
                case "DI - дискретные входы":
                    expansionModuleView.pFrame.Navigate(expansionModuleView.moduleDIView);
                    break;
                case "DO - дискретные выходы":
                    expansionModuleView.pFrame.Navigate(expansionModuleView.moduleDOView);
                    break;
                case "AI - аналоговые входы":
                    expansionModuleView.pFrame.Navigate(expansionModuleView.moduleAIView);
                    break;
                case "AO - аналоговые выходы":
                    expansionModuleView.pFrame.Navigate(expansionModuleView.moduleAOView);
                    break;
                case "RS-485":
                    expansionModuleView.pFrame.Navigate(expansionModuleView.moduleRS485View);
                    break;
                case "Сервер Modbus":
                    expansionModuleView.pFrame.Navigate(expansionModuleView.moduleServerModbusView);
                    break;
                case "Ethernet":
                    expansionModuleView.pFrame.Navigate(expansionModuleView.moduleEthernetView);
                    break;
            }
            // Stores the module page name in both view models, so they report the same current
            // module page.
            this.modelView.SelectedModulePage = ((RadioButton)sender).Content.ToString();
            expansionModuleView.modelView.SelectedPage = this.modelView.SelectedModulePage; 
        }

        private void Settings_Unchecked(object sender, RoutedEventArgs e)
        {
            // Closes and disables the expander when the settings radio loses its check.
            ToggleExp.IsChecked = false;
            ToggleExp.IsEnabled = false;
        }
        private void Module_Unchecked(object sender, RoutedEventArgs e)
        {

        }

        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            // Checked fires only when the state changes, so clicking an already-checked Settings
            // radio reopens the expander here.
            this.ToggleExp.IsChecked = true;
            this.ToggleExp.IsEnabled = true;
        }
        private void Module_Click(object sender, RoutedEventArgs e)
        {

        }
        private void RadioJournalChecked(object sender, RoutedEventArgs e)
        {
            if (pFrame == null)
                return;
            if (uspdJournalView == null)
            {
                uspdJournalView = new USPDJournalView();
            }
            // Logs are requested only until the first download has completed, so later visits
            // reuse the rows already loaded.
            if (!uspdJournalView.viewModel.isFirstLogsDownloaded)
                uspdJournalView.viewModel.LoadLog();
            pFrame.Navigate(uspdJournalView);
        }
        private void GoToFkikBtn_Click(object sender, RoutedEventArgs e)
        {
            // The command reads the mode from the device and does nothing when it is already on.
            if (modelView.RebootWithFunctionalControlCommand.CanExecute(null))
                modelView.RebootWithFunctionalControlCommand.Execute(null);

        }
        private void Model_StateFkikChanged(bool IsFkikEnabled)
        {
            // The event may be raised off the UI thread, so the control updates are marshalled
            // through Dispatcher.Invoke. The return inside only leaves the lambda.
            App.Current.Dispatcher.Invoke(() =>
            {
                if (IsFkikEnabled)
                {
                    // Checks the functional-control radio, then shows the functional control page,
                    // creating it on first use.
                    FkikBtn.IsChecked = true;
                    if (pFrame == null)
                        return;
                    if (functionalControlView == null)
                        functionalControlView = new FunctionalControlView();
                    pFrame.Navigate(functionalControlView);
                }
                else
                {
                    // Checking the device radio runs RadioDeviceChecked. The view model also
                    // records whether functional-control changes still need to be uploaded.
                    MainDevicePage.IsChecked = true;
                    if (functionalControlView != null)
                        modelView.NeedUploadConfigAfterEscapeFCandC = functionalControlView.viewModel.SomeChangedInFCandC;
                }
            });
        }
        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // Opens one of two addresses, chosen by App.UseTestTheme, in the default browser
            // through shell execute. Marking the event handled stops the Hyperlink's own
            // navigation.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(App.UseTestTheme ? "https://test-vendor.example/" : "https://vendor.example") { UseShellExecute = true });
            e.Handled = true;
        }
    }
    public partial class USPDJournalView : Page
    {
        public USPDJournalViewModel viewModel;

        /// <summary>
        /// Set while a batch is loading, so scroll events during the request do not start a second
        /// request.
        /// </summary>
        private bool _isLoadingMoreLogs = false;
        /// <summary>
        /// Number of journal records asked for per request.
        /// </summary>
        private const uint recordsForDownload = 10;
        public USPDJournalView()
        {
            InitializeComponent();
            viewModel = new USPDJournalViewModel();
            DataContext = viewModel;
        }



        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            ScrollViewer scrollViewer = sender as ScrollViewer;
            // Loads more only when all of these hold: the view is within 15 px of the bottom,
            // there is content to scroll (ScrollableHeight 0 means everything fits), the log is
            // not complete, the model is online and no load is running. Example: ScrollableHeight
            // 500 and VerticalOffset 490 give 10, which is below 15, so a batch loads.
            if (scrollViewer != null &&
                scrollViewer.ScrollableHeight - scrollViewer.VerticalOffset < 15 && scrollViewer.ScrollableHeight != 0 &&
                !viewModel.FullLogDownloaded && !viewModel.model.IsOffline &&
                !_isLoadingMoreLogs)
            {
                _isLoadingMoreLogs = true;
                // The continuation runs on the UI context, so the flag reset and scroll reads
                // happen on the UI thread. If the view is still near the bottom, for example
                // because the batch did not fill it, the handler calls itself to fetch the next
                // batch.
                viewModel.GetAnotherLogsAsync(recordsForDownload).ContinueWith(result =>
                {
                    _isLoadingMoreLogs = false;
                    if (scrollViewer.ScrollableHeight - scrollViewer.VerticalOffset < 15)
                    {
                        ScrollViewer_ScrollChanged(sender, e);
                    }
                }, System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree. It returns the first ScrollViewer found,
        /// including the starting object itself, or null.
        /// </summary>
        private ScrollViewer GetScrollViewer(DependencyObject depObj)
        {
            if (depObj is ScrollViewer) return (ScrollViewer)depObj;

            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                var child = System.Windows.Media.VisualTreeHelper.GetChild(depObj, i);
                var result = GetScrollViewer(child);
                if (result != null) return result;
            }
            return null;
        }
        private void DataGridMonitoring_Loaded(object sender, RoutedEventArgs e)
        {
            var scrollViewer = GetScrollViewer(DataGridMonitoring);
            if (scrollViewer != null)
            {
                // Removes the handler before adding it, so repeated Loaded events do not attach it
                // twice.
                scrollViewer.ScrollChanged -= ScrollViewer_ScrollChanged;
                scrollViewer.ScrollChanged += ScrollViewer_ScrollChanged;
            }
        }
    }
    /// <summary>
    /// Логика взаимодействия для MonitoringView.xaml
    /// </summary>
    public partial class MonitoringView : Page
    {
        /// <summary>
        /// Each MonitoringView owns its own view model.
        /// </summary>
        MonitoringModelView modelView = new MonitoringModelView();
        public MonitoringView()
        {
            InitializeComponent();
            DataContext = modelView;
        }

        private void ShowAllTggl_Checked(object sender, RoutedEventArgs e)
        {
            ToggleButton toggleButton = sender as ToggleButton;
            // Passes the toggle state, so checking "show all" expands every device; an
            // indeterminate state passes null through.
            modelView.UpdateVisibleChildMonitoring(toggleButton.IsChecked);
        }
    }
    /// <summary>
    /// Логика взаимодействия для SettingsView.xaml
    /// </summary>
    public partial class SettingsView : Page
    {
        public SettingsModelView modelView;
        public SettingsRs485View settingsRs485View;
        public SettingsModbusView settingsModbusView;
        public Settings60870View settings60870View;
        public Settings61850View settings61850View;
        public SettingsEthernetView settingsEthernetView;
        public SettignsFTPView settignsFTPView;
        public SettingsView()
        {
            InitializeComponent();
            modelView = new SettingsModelView();
            DataContext = modelView;
            settingsRs485View = new SettingsRs485View();
            settingsModbusView = new SettingsModbusView();
            settings60870View = new Settings60870View();
            settings61850View = new Settings61850View();
            settingsEthernetView = new SettingsEthernetView();
            settignsFTPView = new SettignsFTPView();

            // All six sub-views are built up front. The first page shown follows the view model's
            // SelectedPage, and an unrecognized value falls back to RS-485 and is written back to
            // the view model.
            switch (modelView.SelectedPage)
            {
                case "RS-485":
                    pFrame.Navigate(settingsRs485View);
                    break;
                case "Сервер Modbus":
                    pFrame.Navigate(settingsModbusView);
                    break;
                case "Сервер IEC-101/104":
                    pFrame.Navigate(settings60870View);
                    break;
                case "Сервер 61850":
                    pFrame.Navigate(settings61850View);
                    break;
                case "TCP/IP":
                    pFrame.Navigate(settingsEthernetView);
                    break;
                case "FTP":
                    pFrame.Navigate(settignsFTPView);
                    break;
                default:
                    modelView.SelectedPage = "RS-485";
                    pFrame.Navigate(settingsRs485View);
                    break;
            }
        }
    }
    /// <summary>
    /// Логика взаимодействия для SignalsFlexibleView.xaml
    /// </summary>
    public partial class SignalsFlexibleView : Page
    {
        public SignalsFlexibleView()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Binds the page to a supplied flexible logic view model. The parameterless constructor
        /// leaves DataContext unset.
        /// </summary>
        public SignalsFlexibleView(FlexibleLogicModelView modelView)
        {
            InitializeComponent();
            this.DataContext = modelView;
        }
    }
}
