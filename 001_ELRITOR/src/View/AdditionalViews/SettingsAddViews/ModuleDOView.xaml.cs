/*
 * Code-behind for a settings page bound to a ModuleDOModelView created in its constructor; each
 * time the page loads, it asks the model view to refresh its data.
 */
using ELRITOR.ModelView.AdditionalModelViews.SettingsModelViews;
using System.Windows;
using System.Windows.Controls;

namespace ELRITOR.View.AdditionalViews.SettingsAddViews
{
    /// <summary>
    /// Логика взаимодействия для ModuleDOView.xaml
    /// </summary>
    public partial class ModuleDOView : Page
    {
        ModuleDOModelView modelView;
        public ModuleDOView()
        {
            InitializeComponent();

            modelView = new ModuleDOModelView();

            this.DataContext = modelView;
        }


        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            modelView.UpdateData();
        }

    }
}
