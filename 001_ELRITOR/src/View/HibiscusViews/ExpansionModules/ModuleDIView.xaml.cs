using ELRITOR.Helpers;
using ELRITOR.ModelView.ElritorViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ELRITOR.View.HibiscusViews.ExpansionModules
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
            DataContext = modelView;
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only float characters without a dash are let through, so the time values cannot be
            // typed as negative.
            e.Handled = !InputValidation.IsValidateFloatWithoutDash(e.Text);
        }
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
      
        }

        /// <summary>
        /// Checked as the box is about to lose focus, against the Tresp range in milliseconds.
        /// </summary>
        private void Tresp_LostFocus(object sender, RoutedEventArgs e)
        {
            Constants.CheckForRangeInt(sender, Constants.TrespMSMin, Constants.TrespMSMax);
        }
    }
}
