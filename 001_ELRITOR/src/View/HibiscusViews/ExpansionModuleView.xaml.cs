/*
 * Builds the expansion module page. It creates the view model and one instance of each module
 * sub-page, then navigates the inner frame to the sub-page named by the view model's SelectedPage
 * string. Any unrecognised selection falls back to the DI page, and that choice is written back so
 * that the view model and the frame agree. The sub-pages are created once here and exposed as
 * public fields.
 */
using ELRITOR.Model;
using ELRITOR.ModelView;
using ELRITOR.ModelView.ElritorViewModels;
using ELRITOR.Properties;
using System.Windows;
using System.Windows.Controls;
using ELRITOR.View.HibiscusViews.ExpansionModules;

namespace ELRITOR.View.HibiscusViews
{
    /// <summary>
    /// Логика взаимодействия для ExpansionModuleView.xaml
    /// </summary>

    public partial class ExpansionModuleView : Page
    {
        public ExpansionModuleModelView modelView;
        public ModuleDIView moduleDIView;
        public ModuleDOView moduleDOView;
        public ModuleAIView moduleAIView;
        public ModuleAOView moduleAOView;
        public ModuleRS485View moduleRS485View;
        public ModuleServerModbusView moduleServerModbusView;
        public ModuleEthernetView moduleEthernetView;
        public ExpansionModuleView()
        {
            InitializeComponent();

            modelView = new ExpansionModuleModelView();
            this.DataContext = modelView;

            moduleDIView = new ModuleDIView();
            moduleDOView = new ModuleDOView();
            moduleAIView = new ModuleAIView();
            moduleAOView = new ModuleAOView();
            moduleRS485View = new ModuleRS485View();
            moduleServerModbusView = new ModuleServerModbusView();
            moduleEthernetView = new ModuleEthernetView();
            // The match is on exact display strings, so a renamed label in the view model would
            // drop through to the default branch.
            switch (modelView.SelectedPage)
            {
                case "DI - дискретные входы":
                    pFrame.Navigate(moduleDIView);
                    break;
                case "DO - дискретные выходы":
                    pFrame.Navigate(moduleDOView);
                    break;
                case "AI - аналоговые входы":
                    pFrame.Navigate(moduleAIView);
                    break;
                case "AO - аналоговые выходы":
                    pFrame.Navigate(moduleAOView);
                    break;
                case "RS-485":
                    pFrame.Navigate(moduleRS485View);
                    break;
                case "Сервер Modbus":
                    pFrame.Navigate(moduleServerModbusView);
                    break;
                case "Ethernet":
                    pFrame.Navigate(moduleEthernetView);
                    break;
                default:
                    // Any unmatched value, including null, is replaced with the DI label before
                    // showing the DI page, keeping the selection consistent with what is
                    // displayed.
                    modelView.SelectedPage = "DI - дискретные входы";
                    pFrame.Navigate(moduleDIView);
                    break;
            }
        }
    }
}
