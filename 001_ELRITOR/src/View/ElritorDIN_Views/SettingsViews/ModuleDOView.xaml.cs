/*
 * Shows the discrete-output settings page, bound to a ModuleDOModelView that is exposed as
 * modelView so the workspace page can call ReBuildDO before showing it.
 */
using ELRITOR.ModelView.ElritorDINViewModels;
using System.Windows;
using System.Windows.Controls;

namespace ELRITOR.View.ElritorDIN_Views.SettingsViews
{
    /// <summary>
    /// Логика взаимодействия для ModuleDOView.xaml
    /// </summary>
    public partial class ModuleDOView : Page
    {
        public ModuleDOModelView modelView;

        public ModuleDOView()
        {
            InitializeComponent();
            modelView = new ModuleDOModelView();

            this.DataContext = modelView;
        }


        private void Page_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
