/*
 * Binds an analog-input settings page to its own view model. It filters typed characters through a
 * float validator and range-checks the filter field when it loses focus.
 */
using ELRITOR.Helpers;
using ELRITOR.ModelView.AdditionalModelViews.SettingsModelViews;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ELRITOR.View.AdditionalViews.SettingsAddViews
{
    public partial class ModuleAIView : Page
    {
        ModuleAIModelView modelView;

        public ModuleAIView()
        {
            InitializeComponent();
            modelView = new ModuleAIModelView();
            DataContext = modelView;
        }
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Input is cancelled when the typed text fails the float check without a dash, so a
            // minus sign cannot be entered.
            e.Handled = !InputValidation.IsValidateFloatWithoutDash(e.Text);
        }
        private void TFilter_LostFocus(object sender, RoutedEventArgs e)
        {
            // The box and the TFilterMin/TFilterMax bounds are passed to the shared range check.
            Constants.CheckForRangeDouble(sender, Constants.TFilterMin, Constants.TFilterMax);

        }
    }
}
