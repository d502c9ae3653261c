/*
 * Backs the discrete-output settings page and follows the analog-output view with discrete types.
 * It exposes the model's output, input and flexible-logic sections and builds ControlList from the
 * discrete inputs of DInpExt0 followed by the discrete output signals of FLByteCode0. The list is
 * empty until UpdateControlList runs, which happens through UpdateData when the model raises
 * ParseConfigComplete. ModuleDOList holds nine fixed sample rows.
 */
using Configuration.Sections;
using DeviceConfiguration.Sections;
using ELRITOR.Model;
using ELRITOR.Model.AdditionalModels;
using ELRITOR.Model.AdditionalModels.SettingsModels;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ELRITOR.ModelView.AdditionalModelViews.SettingsModelViews
{
    /// <summary>
    /// Класс отображения ModuleDO
    /// </summary>
    public class ModuleDOModelView : Notifier
    {
        public DeviceModel model { get { return DeviceModel.GetInstans(); } }
        #region Свойства
        /// <summary>
        /// Конфигурация модуля DO
        /// </summary>
        public DOutExt DOutExt0 { get => model.DOutExt0; }
        /// <summary>
        /// Конфигурация модуля DI
        /// </summary>
        public DInpExt DInpExt0 { get => model.DInpExt0; }
        /// <summary>
        /// Конфигурация гибкой логики
        /// </summary>
        public FLByteCode FLByteCode0 { get => model.FLByteCode0; }
        /// <summary>
        /// Список шаблонов
        /// </summary>
        private ObservableCollection<object> controlList = new ObservableCollection<object>();

        /// <summary>
        /// Список шаблонов объекто управления
        /// </summary>
        public ObservableCollection<object> ControlList { get => controlList; }
        /// <summary>
        /// Обновить список объектов управления
        /// </summary>
        public void UpdateControlList()
        {
            // The same collection instance is kept and only its contents change, so bindings
            // follow the Clear and Add notifications without needing a new collection.
            controlList.Clear();
            // Inputs come first and logic signals after them. With four discrete inputs and three
            // logic signals, entries 0 to 3 are inputs and entries 4 to 6 are signals.
            List<object> listSig = new List<object>(DInpExt0.DInputs);
            listSig.AddRange(FLByteCode0.DiscreteOutputSignalProps);
            foreach (var item in listSig)
            {
                controlList.Add(item);
            }
            NotifyPropertyChanged(nameof(ControlList));
        }
        /// <summary>
        /// Обновление данных
        /// </summary>
        public void UpdateData()
        {
            // The order matters: sources are rebuilt first, then every binding is refreshed, then
            // DOutExt0 updates its outputs.
            UpdateControlList();
            NotifyPropertyChanged(null);
            DOutExt0.UpdateDOutputs();
        }
        /// <summary>
        /// Список конфигураций
        /// </summary>
        private ObservableCollection<ModuleDO> moduleDOList;

        public ObservableCollection<ModuleDO> ModuleDOList
        {
            get => moduleDOList;
            set 
            {
                moduleDOList = value;
                NotifyPropertyChanged(nameof(ModuleDOList));
            }
        }
        #endregion
        /// <summary>
        /// Конструктор
        /// </summary>
        public ModuleDOModelView()
        {
            ModuleDOList = new ObservableCollection<ModuleDO>()
            {
                new ModuleDO("DO1", "РПО","DI1. FПО",true),
                new ModuleDO("DO2", "РПВ","DI2. FПВ",false),
                new ModuleDO("DO3", "Включить","FL1. Включить",true),
                new ModuleDO("DO4", "Выход 4","-",false),
                new ModuleDO("DO5", "Отключить","FL2. Отключить",false),
                new ModuleDO("DO6", "Переключить","FL3. Переключить",true),
                new ModuleDO("DO7", "Выход 7","-",false),
                new ModuleDO("DO8", "Выход 8","-",false),
                new ModuleDO("DO9", "Выход 9" ,"-",false)
            };

            model.ParseConfigComplete += Model_ParseConfigComplete;
        }

        private void Model_ParseConfigComplete()
        {
            // UpdateData raises the same all-properties notification again after rebuilding
            // ControlList, so bindings are refreshed both before and after the rebuild.
            NotifyPropertyChanged(null);
            UpdateData();
        }
    } 
}
