/*
 * Creates a monitoring view model and binds it as this page's DataContext, with no other logic.
 */
using ELRITOR.ModelView.AdditionalModelViews;
using System.Windows.Controls;

namespace ELRITOR.View.AdditionalViews
{
    /// <summary>
    /// Логика взаимодействия для ModuleMonitoringView.xaml
    /// </summary>
    public partial class ModuleMonitoringView : Page
    {
        ModuleMonitoringModelView modelView;
        public ModuleMonitoringView()
        {
            InitializeComponent();
            modelView = new ModuleMonitoringModelView();
            DataContext = modelView;
        }
    }
}
