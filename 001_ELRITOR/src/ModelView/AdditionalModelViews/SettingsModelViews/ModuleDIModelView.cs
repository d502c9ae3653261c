/*
 * Backs the discrete-input settings page. DInpExt0 is the input section of the shared device
 * model, and ModuleDIList holds ten fixed sample rows built in the constructor. After the model
 * raises ParseConfigComplete, bindings are told that every property changed, and DInpExt0 then
 * refreshes its inputs.
 */
using ELRITOR.Model;
using ELRITOR.Model.AdditionalModels;
using ELRITOR.Model.AdditionalModels.SettingsModels;
using System.Collections.ObjectModel;

namespace ELRITOR.ModelView.AdditionalModelViews.SettingsModelViews
{
    /// <summary>
    /// Класс отображения ModuleDI
    /// </summary>
    public class ModuleDIModelView:Notifier
    {
        /// <summary>
        /// Public here and read through DeviceModel.GetInstans() on each access, so DInpExt0
        /// follows whatever section that call returns.
        /// </summary>
        public DeviceModel model { get { return DeviceModel.GetInstans(); } }
        #region Свойства
        /// <summary>
        /// Конфигурация модуля DI
        /// </summary>
        public DeviceConfiguration.Sections.DInpExt DInpExt0 { get => model.DInpExt0; }
        private ObservableCollection<ModuleDI> moduleDIList;
        public ObservableCollection<ModuleDI> ModuleDIList
        {
            get => moduleDIList;
            set
            {
                moduleDIList = value;
                NotifyPropertyChanged(nameof(ModuleDIList));
            }
        }
        #endregion
        /// <summary>
        /// Конструктор
        /// </summary>
        public ModuleDIModelView()
        {
            // Assigning through the property rather than the field raises the ModuleDIList
            // notification as the list is set.
            ModuleDIList = new ObservableCollection<ModuleDI>()
            {
                new ModuleDI("DI1", "РПО", 0,0, true),
                new ModuleDI("DI2", "РПВ", 0, 0, false),
                new ModuleDI("DI3", "Блокировка ВКЛ", 0.05, 0.1, true),
                new ModuleDI("DI4", "Вход 4", 0, 0, false),
                new ModuleDI("DI5", "ДУ", 1, 2, false),
                new ModuleDI("DI6", "Разгрузка", 0, 0, true),
                new ModuleDI("DI7", "Вход 7", 0, 0, false),
                new ModuleDI("DI8", "Вход 8", 0, 0, false),
                new ModuleDI("DI9", "Вход 9", 0, 0, false),
                new ModuleDI("DI10", "Вход 10", 0, 0, false)
            };

            model.ParseConfigComplete += Model_ParseConfigComplete;
        }

        private void Model_ParseConfigComplete()
        {
            // Passing null marks all properties changed. It runs before UpdateDInputs, so bindings
            // re-read DInpExt0 before its inputs are refreshed.
            NotifyPropertyChanged(null);
            DInpExt0.UpdateDInputs();
        }
    }
}
