/*
 * Holds the selected settings page name with change notification, creates a SettingsModel, and
 * refreshes every binding whenever the device model reports a parsed configuration.
 */
using ELRITOR.Model;
using ELRITOR.Model.AdditionalModels;

namespace ELRITOR.ModelView.AdditionalModelViews
{
    public class SettingsModelView : Notifier
    {
        private DeviceModel model => DeviceModel.GetInstans();


        /// <summary>
        /// Starts as null, so no page is selected until the view sets one.
        /// </summary>
        private string selectedPage;
        public string SelectedPage
        {
            get => selectedPage;
            set
            {
                selectedPage = value;
                NotifyPropertyChanged("SelectedPage");
            }
        }

        private SettingsModel settingsModel;

        public SettingsModelView()
        {
            settingsModel = new SettingsModel();
            model.ParseConfigComplete += Model_ParseConfigComplete;
        }

        private void Model_ParseConfigComplete() { NotifyPropertyChanged(null); }
    }
}
