/*
 * Settings page that builds one instance of each settings sub-page in its constructor and shows
 * them in pFrame. ChangePage maps a display name to a sub-page. It records the category in
 * LastSelectedSettings: DI, DO, AI and AO get their own values, and every other name maps to
 * OtherSettings. The sub-page fields are public, so outside code can navigate the frame to them
 * directly.
 */
using ELRITOR.ModelView;
using ELRITOR.View.ElritorDIN_Views;
using ELRITOR.View.ElritorDIN_Views.SettingsViews;
using System.Windows;
using System.Windows.Controls;

namespace ELRITOR.View.ElritorDIN_Views.SettingsViews
{
    /// <summary>
    /// Логика взаимодействия для SettingsView.xaml
    /// </summary>
    public partial class SettingsView : Page
    {
        public ModuleDIView moduleDIView;
        public ModuleDOView moduleDOView;
        public ModuleAIView moduleAIView;
        public ModuleAOView moduleAOView;
        public SettingsModbusView settingsModbusView;
        public Settings61850View settings61850View;
        public Settings60870View settings60870View;
        public RS485View rS485View;
        public SettingsEthernetView settingsEthernetView;

        /// <summary>
        /// Plain auto-property. The constructor's switch reads it and, in its default branch,
        /// writes the DI caption.
        /// </summary>
        public string SelectedPage { get; set; }

        /// <summary>
        /// Starts at DIPage, matching the DI page the constructor shows by default.
        /// </summary>
        public Model.ElritorDIN_Models.CurrentPage LastSelectedSettings = Model.ElritorDIN_Models.CurrentPage.DIPage;

        public SettingsView()
        {
            InitializeComponent();

            moduleDIView = new ModuleDIView();
            moduleDOView = new ModuleDOView();
            moduleAIView = new ModuleAIView();
            moduleAOView = new ModuleAOView();
            settingsModbusView = new SettingsModbusView();
            settings61850View = new Settings61850View();
            settings60870View = new Settings60870View();
            rS485View = new RS485View();
            settingsEthernetView = new SettingsEthernetView();

            // SelectedPage is still null at this point, because nothing can set it before the
            // constructor body runs. The default branch therefore runs and shows the DI page.
            switch (SelectedPage)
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
                case "Modbus":
                    pFrame.Navigate(settingsModbusView);
                    break;
                case "Сервер 61850":
                    pFrame.Navigate(settings61850View);
                    break;
                case "IEC - 101/104":
                    pFrame.Navigate(settings60870View);
                    break;
                case "RS-485":
                    pFrame.Navigate(rS485View);
                    break;
                case "Ethernet":
                    pFrame.Navigate(settingsEthernetView);
                    break;
                default:
                    SelectedPage = "DI - дискретные входы";
                    pFrame.Navigate(moduleDIView);
                    break;
            }
        }

        /// <summary>
        /// Navigates to the sub-page whose display name matches exactly and records that page's
        /// category.
        /// </summary>
        public void ChangePage(string name)
        {
            switch (name)
            {
                case "DI - дискретные входы":
                    LastSelectedSettings = Model.ElritorDIN_Models.CurrentPage.DIPage;
                    pFrame.Navigate(moduleDIView);
                    break;
                case "DO - дискретные выходы":
                    LastSelectedSettings = Model.ElritorDIN_Models.CurrentPage.DOPage;
                    pFrame.Navigate(moduleDOView);
                    break;
                case "AI - аналоговые входы":
                    LastSelectedSettings = Model.ElritorDIN_Models.CurrentPage.AIPage;
                    pFrame.Navigate(moduleAIView);
                    break;
                case "AO - аналоговые выходы":
                    LastSelectedSettings = Model.ElritorDIN_Models.CurrentPage.AOPage;
                    pFrame.Navigate(moduleAOView);
                    break;
                case "Modbus":
                    LastSelectedSettings = Model.ElritorDIN_Models.CurrentPage.OtherSettings;
                    pFrame.Navigate(settingsModbusView);
                    break;
                case "Сервер 61850":
                    LastSelectedSettings = Model.ElritorDIN_Models.CurrentPage.OtherSettings;
                    pFrame.Navigate(settings61850View);
                    break;
                case "IEC - 101/104":
                    LastSelectedSettings = Model.ElritorDIN_Models.CurrentPage.OtherSettings;
                    pFrame.Navigate(settings60870View);
                    break;
                case "RS-485":
                    LastSelectedSettings = Model.ElritorDIN_Models.CurrentPage.OtherSettings;
                    pFrame.Navigate(rS485View);
                    break;
                case "Ethernet":
                    LastSelectedSettings = Model.ElritorDIN_Models.CurrentPage.OtherSettings;
                    pFrame.Navigate(settingsEthernetView);
                    break;
                // An unknown name sets the category to OtherSettings but leaves the frame on its
                // current page.
                default:
                    LastSelectedSettings = Model.ElritorDIN_Models.CurrentPage.OtherSettings;
                    break;
            }
        }
    }
}
