/*
 * Code-behind for a page whose data context is a ModuleDOModelView created in the constructor;
 * each time the page's Loaded event fires, it asks that view model to refresh its data.
 */
using ELRITOR.ModelView.ElritorViewModels;
using System.Windows;
using System.Windows.Controls;

namespace ELRITOR.View.HibiscusViews.ExpansionModules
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
            DataContext = modelView;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            modelView.UpdateData();
        }
    }
}
