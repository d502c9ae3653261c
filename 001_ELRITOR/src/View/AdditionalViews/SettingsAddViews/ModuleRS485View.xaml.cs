/*
 * Code-behind for a settings page bound to a ModuleRS485ModelView created in its constructor. Its
 * text boxes accept only keystrokes that start with a digit. Each field has its own handler, which
 * passes the sending box to Constants.CheckForRangeInt with that field's minimum and maximum
 * constants.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ELRITOR.ModelView.AdditionalModelViews.SettingsModelViews;
using ELRITOR.Helpers;

namespace ELRITOR.View.AdditionalViews.SettingsAddViews
{
    /// <summary>
    /// Логика взаимодействия для ModuleRS485View.xaml
    /// </summary>
    public partial class ModuleRS485View : Page
    {
        ModuleRS485ModelView modelView;

        public ModuleRS485View()
        {
            InitializeComponent();

            modelView = new ModuleRS485ModelView();

            this.DataContext = modelView;
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only the first character of the composed text is tested, so e.Text must hold at
            // least one character. A non-digit first character marks the input handled and
            // discards it.
            e.Handled = !char.IsDigit(e.Text, 0);

        }

        /// <summary>
        /// These handlers differ only in their limit constants. The sender supplies the box to
        /// check, so giving each field its own handler keeps each box paired with its own limits.
        /// </summary>
        private void AddressModbusTextChanged(object sender, RoutedEventArgs e)
        {
            Constants.CheckForRangeInt(sender, Constants.ModbusAddressMin, Constants.ModbusAddressMax);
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
