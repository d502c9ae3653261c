/*
 * Code-behind for a settings page that only creates a ModuleServerModbusModelView in its
 * constructor and sets it as the DataContext, with no event handlers of its own.
 */
using System.Windows;
using System.Windows.Controls;
using ELRITOR.ModelView.AdditionalModelViews.SettingsModelViews;

namespace ELRITOR.View.AdditionalViews.SettingsAddViews
{
    /// <summary>
    /// Логика взаимодействия для ModuleServerModbusView.xaml
    /// </summary>
    public partial class ModuleServerModbusView : Page
    {
        ModuleServerModbusModelView modelView;

        public ModuleServerModbusView()
        {
            InitializeComponent();

            modelView = new ModuleServerModbusModelView();

            this.DataContext = modelView;
        }
    }
}
