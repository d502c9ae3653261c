/*
 * Shows the discrete-input settings page, bound to a ModuleDIModelView that the workspace page
 * rebuilds with ReBuildDI. It also filters typed input and range-checks the timing boxes.
 */
using ELRITOR.ModelView.ElritorDINViewModels.SettingsViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ELRITOR.Helpers;

namespace ELRITOR.View.ElritorDIN_Views.SettingsViews
{
    /// <summary>
    /// Логика взаимодействия для ModuleDIView.xaml
    /// </summary>
    public partial class ModuleDIView : Page
    {
        public ModuleDIModelView modelView;

        public ModuleDIView()
        {
            InitializeComponent();
            modelView = new ModuleDIModelView();

            this.DataContext = modelView;
        }

        /// <summary>
        /// Only the first character of each typed chunk is tested, and the chunk is rejected unless
        /// that character is a digit.
        /// </summary>
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The filter time is a whole number of milliseconds, so only digits are typed.
            e.Handled = !char.IsDigit(e.Text, 0);
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// The response-time and return-time boxes are each checked against their own Min and Max
        /// constants when they lose focus.
        /// </summary>
        private void Tresp_LostFocus(object sender, RoutedEventArgs e)
        {
            Constants.CheckForRangeDouble(sender, Constants.TrespMin, Constants.TrespMax);
        }

        private void Treturn_LostFocus(object sender, RoutedEventArgs e)
        {
            Constants.CheckForRangeDouble(sender, Constants.TreturnMin, Constants.TreturnMax);
        }

        private void Treturn_LostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {

        }
    }
}
