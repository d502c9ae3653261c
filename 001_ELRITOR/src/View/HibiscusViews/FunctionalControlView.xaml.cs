/*
 * Functional control page that sends edits straight to the device. Each handler calls one write
 * method on the ELRITORFunctionalControlViewModel, which is created at field initialisation and set
 * as DataContext in the constructor. Writes are triggered by focus loss, combo selection and
 * buttons, and Enter moves focus to the textSerial box.
 */
using System.Windows.Controls;
using ELRITOR.ModelView.ElritorViewModels;
using System.Windows.Input;
using ELRITOR.Helpers;

namespace ELRITOR.View.HibiscusViews
{
    /// <summary>
    /// Логика взаимодействия для FunctionalControlView.xaml
    /// </summary>
    public partial class FunctionalControlView : Page
    {
        public ELRITORFunctionalControlViewModel viewModel = new ELRITORFunctionalControlViewModel();

        public FunctionalControlView()
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        /// <summary>
        /// Обработчик события при изменении состояния CheckBox
        /// </summary>
        private void TextBox_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // Writes the discrete output values as a whole rather than only the edited item.
            viewModel.WriteDiscretOutputsValuesToDevice();
        }

        /// <summary>
        /// Обработчик события при изменении индекса выбранного элемента
        /// </summary>

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The setting is found from the combo box's DataContext, which is the item it was
            // templated for. Only FСandCModelCombo items are written, one setting at a time.
            if (sender is ComboBox combo)
                if (combo.DataContext is FСandCModelCombo comboItem)
                    viewModel.WriteSettingsFkikOnce(comboItem);
        }

        /// <summary>
        /// Обработчик события при потере фокуса TextBox
        /// </summary>
        private void TextBox_LostFocus_1(object sender, System.Windows.RoutedEventArgs e)
        {
            // The same single-setting write for text items. Boxes bound to other item types write
            // nothing.
            if (sender is TextBox textBox)
                if (textBox.DataContext is FCandCModelText textItem)
                    viewModel.WriteSettingsFkikOnce(textItem);

        }

        /// <summary>
        /// Записывает аналоговые параметры в устройство
        /// </summary>
        private void WriteOutputsParamToDevice(object sender, System.Windows.RoutedEventArgs e)
        {
            // The outputs handler and the inputs handler below both write the same full set of
            // analog parameters.
            viewModel.WriteAnalogParametersToDevice();
        }

        /// <summary>
        /// Записывает аналоговые параметры в устройство
        /// </summary>
        private void WriteInputsParamToDevice(object sender, System.Windows.RoutedEventArgs e)
        {
            viewModel.WriteAnalogParametersToDevice();
        }

        /// <summary>
        /// Обработчик события при потере фокуса TextBox
        /// </summary>
        private void WriteOutputsParamValuesToDevice(object sender, System.Windows.RoutedEventArgs e)
        {
            // Writes the current analog output values, which are handled separately from the
            // analog parameters written above.
            viewModel.WriteAnalogOutputsValuesToDevice();
        }

        /// <summary>
        /// При нажатии Enter переводит фокус на textSerial
        /// </summary>
        private void TextBox_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Moving focus away raises LostFocus on the box being edited, so pressing Enter runs
            // any LostFocus write attached to that box.
            if (Key.Return == e.Key)
                textSerial.Focus();
        }
    }
}
