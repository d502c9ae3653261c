/*
 * Builds the settings container. It creates the view model and eagerly creates all nine module
 * settings pages. It then shows the one named by the view model's SelectedPage. The selection is
 * read once, in the constructor. Later changes to SelectedPage do not navigate here. The page
 * fields are public, so other code can reach the same instances.
 */
using ELRITOR.ModelView.AdditionalModelViews;
using ELRITOR.View.AdditionalViews.SettingsAddViews;
using ELRITOR.View.AdditionalViews.SettingsViews;
using System.Windows.Controls;

namespace ELRITOR.View.AdditionalViews
{
    public partial class SettingsView : Page
    {
        public SettingsModelView modelView;
        public ModuleDIView moduleDIView;
        public ModuleDOView moduleDOView;
        public ModuleAIView moduleAIView;
        public ModuleAOView moduleAOView;
        public ModuleRS485View moduleRS485View;
        public ModuleServerModbusView moduleServerModbus;
        public ModuleServer60870View moduleServer60870;
        public ModuleServer61850View moduleServer61850View;
        public ModuleEthernetView moduleEthernetView;

        public SettingsView()
        {
            InitializeComponent();
            modelView = new SettingsModelView();
            DataContext = modelView;

            // Every page is built up front, even though only one is shown, and each constructs its
            // own view model.
            moduleDIView = new ModuleDIView();
            moduleDOView = new ModuleDOView();
            moduleAIView = new ModuleAIView();
            moduleAOView = new ModuleAOView();
            moduleRS485View = new ModuleRS485View();
            moduleServerModbus = new ModuleServerModbusView();
            moduleServer60870 = new ModuleServer60870View();
            moduleServer61850View = new ModuleServer61850View();
            moduleEthernetView = new ModuleEthernetView();

            // Matching is by exact display string; these texts are the captions of the settings
            // menu in AdditionalModuleView.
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
                    pFrame.Navigate(moduleServerModbus);
                    break;
                case "Сервер 60870-101/104":
                    pFrame.Navigate(moduleServer60870);
                    break;
                case "Сервер 61850":
                    pFrame.Navigate(moduleServer61850View);
                    break;
                case "Ethernet":
                    pFrame.Navigate(moduleEthernetView);
                    break;
                default:
                    // An empty, null or unknown caption falls back to DI, and SelectedPage is
                    // rewritten so the view model and the frame agree.
                    modelView.SelectedPage = "DI - дискретные входы";
                    pFrame.Navigate(moduleDIView);
                    break;
            }
        }
    }
}
