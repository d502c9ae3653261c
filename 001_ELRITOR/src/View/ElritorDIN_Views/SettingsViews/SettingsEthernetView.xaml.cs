/*
 * Code-behind for an Ethernet settings page that creates its own SettingsEthernetModelView as the
 * data context. Typed input is limited to digits. Each field's handler passes the sender to
 * Constants.CheckForRangeInt with that field's own Min/Max pair from Constants.
 */
using ELRITOR.Helpers;
using ELRITOR.ModelView.ElritorDINViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ELRITOR.View.ElritorDIN_Views.SettingsViews
{
    /// <summary>
    /// Interaction logic for SettingsEthernetView.xaml
    /// </summary>
    public partial class SettingsEthernetView : Page
    {
        SettingsEthernetModelView modelView;
        public SettingsEthernetView()
        {
            InitializeComponent();
            modelView = new SettingsEthernetModelView();
            DataContext = modelView;
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only the first character of each typed chunk is tested.
            e.Handled = !char.IsDigit(e.Text, 0);
        }

        private void PortTextChanged(object sender, RoutedEventArgs e)
        {
            // The handlers differ only in their bound pair. Adding a field means adding a Min/Max
            // pair to Constants and another handler of this form.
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
    }
}
