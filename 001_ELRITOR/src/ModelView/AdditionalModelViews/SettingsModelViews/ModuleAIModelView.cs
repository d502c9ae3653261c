/*
 * Backs the analog-input settings page. AInpExt0 passes through the input section of the shared
 * device model, and ModuleAIList holds six fixed sample rows built in the constructor. When the
 * model raises ParseConfigComplete, the handler first tells bindings that every property changed
 * and then calls AInpExt0.UpdateAOutputs().
 */
using ELRITOR.Model;
using ELRITOR.Model.AdditionalModels;
using ELRITOR.Model.AdditionalModels.SettingsModels;
using System.Collections.ObjectModel;

namespace ELRITOR.ModelView.AdditionalModelViews.SettingsModelViews
{
    /// <summary>
    /// Класс отображения ModuleAI
    /// </summary>
    public class ModuleAIModelView:Notifier
    {
        /// <summary>
        /// Resolved through DeviceModel.GetInstans() on each access instead of being stored, so
        /// AInpExt0 reads whatever section that call returns at the moment.
        /// </summary>
        private DeviceModel model { get { return DeviceModel.GetInstans(); } }
        #region Свойства
        /// <summary>
        /// Конфигурация модуля AI
        /// </summary>
        public DeviceConfiguration.Sections.AInpExt AInpExt0 { get => model.AInpExt0; }
        /// <summary>
        /// Коллекция модулей AI
        /// </summary>
        private ObservableCollection<ModuleAI> moduleAIList;
        /// <summary>
        /// Свойство коллекции модулей AI
        /// </summary>
        public ObservableCollection<ModuleAI> ModuleAIList
        {
            get => moduleAIList;
            set
            {
                moduleAIList = value;
                NotifyPropertyChanged(nameof(ModuleAIList));
            }
        }
        #endregion
        /// <summary>
        /// Конструктор
        /// </summary>
        public ModuleAIModelView()
        {
            ModuleAIList = new ObservableCollection<ModuleAI>()
            {
                new ModuleAI("AI1", "птурб осн",1,7.215),
                new ModuleAI("AI2", "птурб рез",1,7.198),
                new ModuleAI("AI3", "птурб авар",1,7.278),
                new ModuleAI("AI4", "Вход 4",0,0),
                new ModuleAI("AI5", "положение НА осн",0.5,14.175),
                new ModuleAI("AI6", "положение НА рез",0.5,14.211)
            };

            model.ParseConfigComplete += Model_ParseConfigComplete;
        }
        private void Model_ParseConfigComplete()
        {
            // A null name marks all properties as changed, so bindings re-read AInpExt0 and
            // ModuleAIList before UpdateAOutputs runs.
            NotifyPropertyChanged(null);
            AInpExt0.UpdateAOutputs();
        }
    }
}
