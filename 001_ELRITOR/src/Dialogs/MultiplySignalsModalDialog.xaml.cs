/*
 * Code-behind for a modal dialog that edits a start address and a copy count through
 * MultiplySignalsViewModel, with a static helper that shows it and returns the edited values.
 */
using System.Windows;

namespace ELRITOR.Dialogs
{
    /// <summary>
    /// Логика взаимодействия для MultiplySignalsModalDialog.xaml
    /// </summary>
    public partial class MultiplySignalsModalDialog : Window
    {
        public MultiplySignalsViewModel viewModel { get; private set; }

        public MultiplySignalsModalDialog(uint startAddress, uint count)
        {
            InitializeComponent();
            viewModel = new (startAddress, count);
            DataContext = viewModel;
        }

        /// <summary>
        /// The caller's values are only overwritten when the dialog is confirmed; on cancel or
        /// window close they stay as passed in.
        /// </summary>
        public static bool ShowMultiplySignalsDialog(ref uint startAddress, ref uint count)
        {
            MultiplySignalsModalDialog dialog = new(startAddress, count)
            {
                Owner = Application.Current.MainWindow,
            };
            // A null result, as from closing the window another way, counts as false.
            bool result = dialog.ShowDialog().GetValueOrDefault();

            if (result)
            {
                startAddress = dialog.viewModel.AddressAdjust;
                count = dialog.viewModel.CountDuplicate;
            }

            return result;
        }

        private void CloseBttnClick(object sender, RoutedEventArgs e)
        {
            // In WPF, setting DialogResult also closes the window and ends ShowDialog.
            DialogResult = false;
        }

        private void MultiplySignals_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
