/*
 * Shows the analog-output settings page, bound to a ModuleAOModelView on which the workspace page
 * calls ReBuildAO.
 */
using ELRITOR.ModelView.ElritorDINViewModels;
using ELRITOR.Helpers;
using System.Windows.Controls;

namespace ELRITOR.View.ElritorDIN_Views.SettingsViews
{
    /// <summary>
    /// Логика взаимодействия для ModuleAOView.xaml
    /// </summary>
    public partial class ModuleAOView : Page
    {
        public ModuleAOModelView modelView;

        public ModuleAOView()
        {
            InitializeComponent();
            modelView = new ModuleAOModelView();

            this.DataContext = modelView;
        }

        /// <summary>
        /// Runs on each Loaded event, so the data is refreshed every time the page is put back into
        /// a frame.
        /// </summary>
        private void Page_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            modelView.UpdateData();
        }
    }
}
