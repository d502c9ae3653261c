/*
 * Code-behind for a settings page that creates a ModuleDIModelView and sets it as the DataContext.
 * Text boxes on the page screen keystrokes before they land. When a box loses focus, its value is
 * checked against a pair of minimum and maximum constants chosen for that field.
 */
using ELRITOR.Helpers;
using ELRITOR.ModelView.AdditionalModelViews.SettingsModelViews;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ELRITOR.View.AdditionalViews.SettingsAddViews
{
    /// <summary>
    /// Логика взаимодействия для ModuleDIView.xaml
    /// </summary>
    public partial class ModuleDIView : Page
    {
        ModuleDIModelView modelView;

        public ModuleDIView()
        {
            InitializeComponent();

            modelView = new ModuleDIModelView();

            this.DataContext = modelView;
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled to true drops the typed text, so only input that
            // InputValidation.IsValidateFloatWithoutDash accepts reaches the box.
            e.Handled = !InputValidation.IsValidateFloatWithoutDash(e.Text);
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Tresp_LostFocus(object sender, RoutedEventArgs e)
        {
            // The sender is the box that lost focus, so any box wired to this handler gets the
            // same Tresp limits.
            Constants.CheckForRangeDouble(sender, Constants.TrespMin, Constants.TrespMax);
        }

        private void Treturn_LostFocus(object sender, RoutedEventArgs e)
        {
            Constants.CheckForRangeDouble(sender, Constants.TreturnMin, Constants.TreturnMax);
        }

        private void Tresp_LostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            Constants.CheckForRangeDouble(sender, Constants.TrespMin, Constants.TrespMax);
        }
    }
}
