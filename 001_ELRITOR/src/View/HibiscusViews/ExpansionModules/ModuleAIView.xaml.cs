/*
 * Code-behind for a page that builds its own ModuleAIModelView as the data context, drops typed
 * text the float validator rejects, and on focus loss passes the filter box with the TFilter
 * bounds to Constants.CheckForRangeDouble.
 */
using ELRITOR.Helpers;
using ELRITOR.ModelView.ElritorViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ELRITOR.View.HibiscusViews.ExpansionModules
{
    /// <summary>
    /// Логика взаимодействия для ModuleAIView.xaml
    /// </summary>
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
            // Setting Handled to true discards the keystroke, so only text the validator accepts
            // reaches the box.
            e.Handled = !InputValidation.IsValidateFloatWithoutDash(e.Text);
        }

       

        private void TFilter_LostFocus(object sender, RoutedEventArgs e)
        {
            Constants.CheckForRangeDouble(sender, Constants.TFilterMin, Constants.TFilterMax);
        }
    }
}
