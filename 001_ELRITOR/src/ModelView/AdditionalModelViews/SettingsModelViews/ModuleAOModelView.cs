/*
 * Backs the analog-output settings page by exposing the model's output, input and flexible-logic
 * sections. It also builds ControlList, the pool of sources an output can take: the analog inputs
 * of AInpExt0 followed by the analog output signals of FLByteCode0. ControlList stays empty until
 * UpdateControlList runs, which happens through UpdateData when the model raises
 * ParseConfigComplete. ModuleAOList holds four fixed sample rows.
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
    /// Класс отображения ModuleAO
    /// </summary>
    public class ModuleAOModelView :Notifier
    {
        private DeviceModel model { get { return DeviceModel.GetInstans(); } }
        #region Свойства
        /// <summary>
        /// Конфигурация модуля AO
        /// </summary>
        public AOutExt AOutExt0 { get => model.AOutExt0; }
        /// <summary>
        /// Конфигурация модуля AI
        /// </summary>
        public AInpExt AInpExt0 { get => model.AInpExt0; }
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
            // Clearing first makes repeated calls replace the contents rather than append. For
            // example, three analog inputs and two logic signals give five entries, with the three
            // inputs first.
            controlList.Clear();
            List<object> listSig = new List<object>(AInpExt0.AInputs);
            listSig.AddRange(FLByteCode0.AnalogOutputSignalProps);
            foreach (var item in listSig)
            {
                // Items are added one by one into the existing instance, so bindings keep the same
                // collection and follow its Add notifications.
                controlList.Add(item);
            }
            NotifyPropertyChanged(nameof(ControlList));
        }
        /// <summary>
        /// Обновление данных
        /// </summary>
        public void UpdateData()
        {
            // The list is rebuilt before the all-properties notification so bindings read the new
            // sources, and only then does AOutExt0 refresh its outputs.
            UpdateControlList();
            NotifyPropertyChanged(null);
            AOutExt0.UpdateAOutputs();
        }
        private ObservableCollection<ModuleAO> moduleAOList;
        public ObservableCollection<ModuleAO> ModuleAOList
        {
            get => moduleAOList;
            set { moduleAOList = value; NotifyPropertyChanged(nameof(ModuleAOList)); }
        }
        #endregion
        #region Конструктор
        public ModuleAOModelView()
        {
            ModuleAOList = new ObservableCollection<ModuleAO>()
            {
                new ModuleAO("AO1", "птурб осн","AI1. птурб осн",7.125),
                new ModuleAO("AO2", "птурб рез","AI2. птурб рез",7.125),
                new ModuleAO("AO3", "Скорость турб 1","FL1. Скорость турб 1",7.125),
                new ModuleAO("AO4", "Скорость турб 2","FL2. Скорость турб 2",7.125)
            };


            model.ParseConfigComplete += Model_ParseConfigComplete;
        }

        private void Model_ParseConfigComplete()
        {
            UpdateData();
        }
        #endregion
    }
}
