/*
 * View model that holds an expansion module model created in its constructor, and a selected page
 * name that raises PropertyChanged when set.
 */
using System;
using ELRITOR.Model;
using ELRITOR.Model.HibiscusModels;

namespace ELRITOR.ModelView.ElritorViewModels
{
    public class ExpansionModuleModelView : Notifier
    {
        public ExpansionModuleModelView()
        {
            model = new ExpansionModuleModel();
        }

        public ExpansionModuleModel model;

        /// <summary>
        /// Static, so every instance reads and writes one shared selected page value.
        /// </summary>
        private static String selectedPage;
        public String SelectedPage
        {
            get => selectedPage;
            set { selectedPage = value; NotifyPropertyChanged(nameof(SelectedPage)); }
        }
    }
}
