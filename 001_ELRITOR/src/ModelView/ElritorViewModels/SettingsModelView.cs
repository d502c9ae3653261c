/*
 * Holds the selected settings page name and raises a change notification each time it is set, even
 * to the same value.
 */
using ELRITOR.Model;
using ELRITOR.Model.HibiscusModels;

namespace ELRITOR.ModelView.ElritorViewModels
{
    public class SettingsModelView :Notifier
    {
        /// <summary>
        /// Static, so every instance shares one selected page.
        /// </summary>
        private static string selectedPage;
        private SettingsModel settingsModel;
        public string SelectedPage { get => selectedPage; set { selectedPage = value; NotifyPropertyChanged("SelectedPage"); } }
        public SettingsModelView()
        {
            settingsModel = new SettingsModel();
        }
    }
}
