/*
 * Binds an analog-output settings page to its own view model and refreshes that model's data each
 * time the page loads.
 */
using ELRITOR.ModelView.AdditionalModelViews.SettingsModelViews;
using System.Windows;
using System.Windows.Controls;

namespace ELRITOR.View.AdditionalViews.SettingsAddViews
{
    public partial class ModuleAOView : Page
    {
        ModuleAOModelView modelView;

        public ModuleAOView()
        {
            InitializeComponent();
            modelView = new ModuleAOModelView();
            DataContext = modelView;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded fires each time the page enters the visual tree, such as on every navigation
            // back, so data is reloaded each time.
            modelView.UpdateData();
        }
    }
}
