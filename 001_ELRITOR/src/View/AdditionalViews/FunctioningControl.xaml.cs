/*
 * Binds a functional-control page to a view model it owns and pushes values to the device whenever
 * a text box loses focus.
 */
using ELRITOR.ModelView;
using ELRITOR.ModelView.AdditionalModelViews;
using System.Windows;
using System.Windows.Controls;

namespace ELRITOR.View.AdditionalViews
{
    /// <summary>
    /// Логика взаимодействия для FunctionalControlView.xaml
    /// </summary>
    public partial class FunctionalControlView : Page
    {
        /// <summary>
        /// Created at field initialisation, so it exists before InitializeComponent runs and before
        /// DataContext is set.
        /// </summary>
        FunctionalControlViewModel viewModel = new FunctionalControlViewModel();

        public FunctionalControlView()
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Runs on every focus loss, whether or not the text changed.
            viewModel.WriteToDevice();
        }

        private void WriteInputsParamToDevice(object sender, RoutedEventArgs e)
        {
            
        }

        private void WriteOutputsParamToDevice(object sender, RoutedEventArgs e)
        {
            
        }
    }
}
