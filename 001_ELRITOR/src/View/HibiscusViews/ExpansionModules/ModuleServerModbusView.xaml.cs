/*
 * Code-behind for a WPF page that only builds a ModuleServerModbusModelView and sets it as
 * DataContext, so the XAML bindings resolve against that instance; it defines no event handlers.
 */
using ELRITOR.Helpers;
using ELRITOR.ModelView.ElritorViewModels;
using System.Windows;
using System.Windows.Controls;

namespace ELRITOR.View.HibiscusViews.ExpansionModules
{
    /// <summary>
    /// Логика взаимодействия для ModuleServerModbusView.xaml
    /// </summary>
    public partial class ModuleServerModbusView : Page
    {
        private ModuleServerModbusModelView modelView;
        public ModuleServerModbusView()
        {
            InitializeComponent();
            modelView = new ModuleServerModbusModelView();
            DataContext = modelView;
        }
    }
}
