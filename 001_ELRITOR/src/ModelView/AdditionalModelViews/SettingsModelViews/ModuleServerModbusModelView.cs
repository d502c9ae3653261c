/*
 * Backs the Modbus server page. It exposes the model's discrete and analog input and output
 * sections, the flexible-logic section and the server map ModbusSvr0, and reads each one from the
 * shared device model on every access. ModuleModbusInputOutputList is a fixed sample built in the
 * constructor. It has six named groups: discrete inputs, discrete outputs, analog inputs, analog
 * outputs, and the binary and analog outputs of flexible logic, each with two InputOutput rows.
 * When the model raises ParseConfigComplete, the handler only raises an all-properties
 * notification.
 */
using DeviceConfiguration.Sections;
using ELRITOR.Model;
using ELRITOR.Model.AdditionalModels;
using ELRITOR.Model.AdditionalModels.SettingsModels;
using System.Collections.ObjectModel;

namespace ELRITOR.ModelView.AdditionalModelViews.SettingsModelViews
{
    /// <summary>
    /// Класс отображения ModuleServerModbus
    /// </summary>
    public class ModuleServerModbusModelView : Notifier
    {
        /// <summary>
        /// The getter calls DeviceModel.GetInstans() each time, so every section property below is
        /// resolved again whenever bindings re-read it after a notification.
        /// </summary>
        private DeviceModel model { get { return DeviceModel.GetInstans(); } }
        #region Свойства
        /// <summary>
        /// Конфигурация модуля DI
        /// </summary>
        public DInpExt DInpExt0 { get => model.DInpExt0; }
        /// <summary>
        /// Конфигурация модуля DO
        /// </summary>
        public DOutExt DOutExt0 { get => model.DOutExt0; }
        /// <summary>
        /// Конфигурация модуля AI
        /// </summary>
        public AInpExt AInpExt0 { get => model.AInpExt0; }
        /// <summary>
        /// Конфигурация модуля AO
        /// </summary>
        public AOutExt AOutExt0 { get => model.AOutExt0; }
        /// <summary>
        /// Конфигурация гибкой логики
        /// </summary>
        public Configuration.Sections.FLByteCode FLByteCode0 { get => model.FLByteCode0; }
        /// <summary>
        /// Карта сервера Modbus
        /// </summary>
        public Configuration.Sections.ModbusSvr ModbusSvr0 { get => model.ModbusSvr0; }
        /// <summary>
        /// Список модулей 
        /// </summary>
        private ObservableCollection<ModuleModbusInputOutput> modbusInputOutputList;
        /// <summary>
        /// Свойство списка модулей
        /// </summary>
        public ObservableCollection<ModuleModbusInputOutput> ModuleModbusInputOutputList
        {
            get => modbusInputOutputList;
            set
            {
                // Replacing the whole list raises a change for this property. Changes inside a
                // group are reported only by that group's own ObservableCollection.
                modbusInputOutputList = value;
                NotifyPropertyChanged(nameof(ModuleModbusInputOutputList));
            }
        }
        #endregion
        #region Конструктор
        /// <summary>
        /// Конструктор
        /// </summary>
        public ModuleServerModbusModelView()
        {
            // Each group pairs a heading with its own ObservableCollection, so rows can be added
            // to one group without replacing the outer list.
            ModuleModbusInputOutputList = new ObservableCollection<ModuleModbusInputOutput>()
            {
                new ModuleModbusInputOutput("Дискретные входы", new ObservableCollection<InputOutput>()
                {
                    new InputOutput("DI1","РПО",11),
                    new InputOutput("DI2","РПВ",12)
                }),
                new ModuleModbusInputOutput("Дискретные выходы", new ObservableCollection<InputOutput>()
                {
                    new InputOutput("DO1","РПО",21),
                    new InputOutput("DO2","РПВ",22)
                }),
                new ModuleModbusInputOutput("Аналоговые входы", new ObservableCollection<InputOutput>()
                {
                    new InputOutput("AI1","птурб осн",31),
                    new InputOutput("AI2","птурб рез",32)
                }),
                new ModuleModbusInputOutput("Аналоговые выходы", new ObservableCollection<InputOutput>()
                {
                    new InputOutput("AO1","птурб осн",41),
                    new InputOutput("AO2","птурб рез",42)
                }),
                new ModuleModbusInputOutput("Двоичные выходы гибкой логики", new ObservableCollection<InputOutput>()
                {
                    new InputOutput("FLDO1","Блокировка включения",101),
                    new InputOutput("FLDO2","Супер разрешение",102)
                }),
                new ModuleModbusInputOutput("Аналоговые выходы гибкой логики", new ObservableCollection<InputOutput>()
                {
                    new InputOutput("FLAO1", "Скорость турб 1", 201),
                    new InputOutput("FLAO2", "Скорость турб 2", 202)
                })
            };

            // On load only the notification is raised; the page's register map is ModbusSvr0,
            // re-read from the new configuration, while the sample list above is never rebuilt.
            model.ParseConfigComplete += Model_ParseConfigComplete;
        }

        private void Model_ParseConfigComplete()
        {
            // Because the section properties resolve through the model on each read, this one
            // notification is enough to bring all of them up to date.
            NotifyPropertyChanged(null);
        }
        #endregion
    }
}
