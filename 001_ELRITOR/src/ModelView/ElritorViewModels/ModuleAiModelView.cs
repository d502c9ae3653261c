using System.Collections.ObjectModel;
using System.Windows;
using ELRITOR.Model;
using ELRITOR.Model.HibiscusModels;
using DeviceConfiguration.Sections;

namespace ELRITOR.ModelView.ElritorViewModels
{
    /// <summary>
    /// View model for the module's analog input screen; it reads the shared device model and
    /// refreshes its bindings whenever a configuration has been parsed.
    /// </summary>
    public class ModuleAIModelView : Notifier
    {

        private DeviceModel model { get { return DeviceModel.GetInstans(); } }
        public AInpExt AInpExt1 { get { return model.AInpExt1; } }


        #region Module AI list

        private ObservableCollection<ModuleAI> moduleAIList;
        public ObservableCollection<ModuleAI> ModuleAIList
        {
            get { return moduleAIList; }
            set
            {
                moduleAIList = value;
                NotifyPropertyChanged("ModuleAIList");
            }
        }

        #endregion


        public ModuleAIModelView()
        {
            ModuleAIList = new ObservableCollection<ModuleAI>
            {
                new ModuleAI("AI1",  "птурб осн",  1,   7.215),
                new ModuleAI("AI2",  "птурб рез",  1,   7.198),
                new ModuleAI("AI3",  "птурб авар", 1,   7.278),
                new ModuleAI("AI4",  "Вход 4",     0,   0.000),
                new ModuleAI("AI5",  "положение НА осн",  0.5, 14.175),
                new ModuleAI("AI6",  "положение НА рез",  0.5, 14.211),
            };
            // The handler stays subscribed for the lifetime of the singleton model, so the model
            // keeps this view model alive.
            model.ParseConfigComplete += Model_ParseConfigComplete;
        }



        private void Model_ParseConfigComplete()
        {
            // A null property name tells WPF that every property changed, so all bindings re-read
            // their values.
            NotifyPropertyChanged(null);
            AInpExt1.UpdateAOutputs();
        }



    }
}
