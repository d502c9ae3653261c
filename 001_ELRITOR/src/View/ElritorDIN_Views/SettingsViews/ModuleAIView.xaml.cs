/*
 * Shows the analog-input settings page, bound to a ModuleAIModelView that the workspace page
 * rebuilds through the public modelView field with ReBuildAI.
 */
using ELRITOR.ModelView.ElritorDINViewModels;
using ELRITOR.Helpers;
using System.Windows.Controls;
using System.Windows.Input;

namespace ELRITOR.View.ElritorDIN_Views.SettingsViews
{
    /// <summary>
    /// Логика взаимодействия для ModuleAIView.xaml
    /// </summary>
    public partial class ModuleAIView : Page
    {
        public ModuleAIModelView modelView;

        public ModuleAIView()
        {
            InitializeComponent();
            modelView = new ModuleAIModelView();

            this.DataContext = modelView;
        }
        /// <summary>
        /// Each typed chunk is dropped unless IsValidateFloatWithoutDash accepts it.
        /// </summary>
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !InputValidation.IsValidateFloatWithoutDash(e.Text);
        }

        /// <summary>
        /// When the box loses focus, its value is checked against TFilterMin and TFilterMax.
        /// </summary>
        private void TFilter_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            Constants.CheckForRangeDouble(sender, Constants.TFilterMin, Constants.TFilterMax);
        }
    }
}
