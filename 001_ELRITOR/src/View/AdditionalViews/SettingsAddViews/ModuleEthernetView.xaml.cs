/*
 * Code-behind for a settings page that edits an Ethernet module's parameters and is bound to a
 * ModuleEthernetModelView that it creates itself. Typing is filtered to digits. Each numeric
 * field's text-changed handler passes its text box to Constants.CheckForRangeInt along with that
 * field's own minimum and maximum constants. Changing the mode asks the model view's
 * EthernetInterface to update its interface count.
 */
using ELRITOR.Helpers;
using ELRITOR.ModelView.AdditionalModelViews.SettingsModelViews;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ELRITOR.View.AdditionalViews.SettingsAddViews
{
    /// <summary>
    /// Логика взаимодействия для ModuleEthernetView.xaml
    /// </summary>
    public partial class ModuleEthernetView : Page
    {
        ModuleEthernetModelView modelView;
        public ModuleEthernetView()
        {
            InitializeComponent();
            modelView = new();
            // Each page instance gets its own new model view as the binding source for its XAML.
            DataContext = modelView;
        }
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only the first character of each text composition is tested; a non-digit marks the
            // event handled, which keeps it from reaching the text box.
            e.Handled = !char.IsDigit(e.Text, 0);
        }

        private void PortTextChanged(object sender, RoutedEventArgs e)
        {
            // These handlers differ only in their min/max pair, so adding a field means adding a
            // handler that passes that field's own constants.
            Constants.CheckForRangeInt(sender, Constants.PortMin, Constants.PortMax);
        }
        private void ConfirmationTimeoutTextChanged(object sender, RoutedEventArgs e)
        {
            Constants.CheckForRangeInt(sender, Constants.ConfirmationTimeoutMin, Constants.ConfirmationTimeoutMax);
        }
        private void RetransmissionTimeoutTextChanged(object sender, RoutedEventArgs e)
        {
            Constants.CheckForRangeInt(sender, Constants.RetransmissionTimeoutMin, Constants.RetransmissionTimeoutMax);
        }

        private void SessionBreakTimeoutTextChanged(object sender, RoutedEventArgs e)
        {
            Constants.CheckForRangeInt(sender, Constants.SessionBreakTimeoutMin, Constants.SessionBreakTimeoutMax);
        }

        private void ExpectedSyncTimeTextChanged(object sender, RoutedEventArgs e)
        {
            Constants.CheckForRangeInt(sender, Constants.ExpectedSyncTimeMin, Constants.ExpectedSyncTimeMax);
        }
        private void IOAGeneralAddressTextChanged(object sender, RoutedEventArgs e)
        {
            Constants.CheckForRangeInt(sender, Constants.IOAGeneralAddressMin, Constants.IOAGeneralAddressMax);
        }

        /// <summary>
        /// Keeps one LAN point per interface of the chosen mode.
        /// </summary>
        private void Mode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            modelView.EthernetInterface.UpdateCountInterfaces();
        }
    }
}
