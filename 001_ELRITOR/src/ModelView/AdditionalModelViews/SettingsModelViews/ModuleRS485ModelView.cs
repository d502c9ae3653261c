using DeviceConfiguration.Sections;
using ELRITOR.Model;
using ELRITOR.Model.AdditionalModels;
using ELRITOR.Model.AdditionalModels.SettingsModels;

namespace ELRITOR.ModelView.AdditionalModelViews.SettingsModelViews
{
    /// <summary>
    /// Класс отображения RS485
    /// </summary>
    public class ModuleRS485ModelView : Notifier
    {
        private DeviceModel model { get { return DeviceModel.GetInstans(); } }
        #region Свойства
        /// <summary>
        /// Конфигурация SerialLines
        /// </summary>
        public SerialLinesExt SerialLines0 { get => model.SerialLines0; }
        /// <summary>
        /// Конфигурация ServerIec101
        /// </summary>
        public Configuration.Sections.SettingsServerIec101 SettingsServerIec101 { get => model.Iec101Svr0.ServerIec101List[0].SettingsServerIec101; }
        /// <summary>
        /// Конфигурация ServerIec104
        /// </summary>
        public Configuration.Sections.SettingsServerIec104 SettingsServerIec104 { get => model.Iec104Svr0.ServerIec104List[0].SettingsServerIec104; }
        /// <summary>
        /// Конфигурация интерфейса RS485
        /// </summary>
        private RS485Module rs485ModuleSettings;
        /// <summary>
        /// свойство интерфейса RS485
        /// </summary>
        public RS485Module Rs485ModuleSettings
        {
            get => rs485ModuleSettings;
            set
            {
                rs485ModuleSettings = value;
                NotifyPropertyChanged(nameof(Rs485ModuleSettings));
            }
        }
        private SettingsIECModel settingsIEC;
        public SettingsIECModel SettingsIEC
        {
            get => settingsIEC;
            set
            {
                settingsIEC = value;
                NotifyPropertyChanged(nameof(SettingsIEC));
            }
        }
        /// <summary>
        /// The order is none, odd, even, so the position of an item in this array is what a binding
        /// by index relies on.
        /// </summary>
        public string[] ParityList { get; } = { "нет", "нечёт", "чёт" };
        public byte[] ListLongAdressCanal { get; } = { 1, 2 };
        public byte[] ListCommonAdressASDU { get; } = { 1, 2};
        public byte[] ListLongCOT { get; } = { 1, 2 };
        /// <summary>
        /// The information object address length can be 2 or 3 bytes, while the other IEC length
        /// options offer 1 or 2.
        /// </summary>
        public byte[] ListLongIOA { get; } = { 2, 3 };
        #endregion
        /// <summary>
        /// Конструктор
        /// </summary>
        public ModuleRS485ModelView()
        {
            Rs485ModuleSettings = new RS485Module();
            SettingsIEC = new SettingsIECModel();
            // The export handler has an empty body, so subscribing only ties this view model to
            // the model's lifetime.
            model.PrepareToExportConfig += Model_PrepareToExportConfig;
            model.ParseConfigComplete += Model_ParseConfigComplete;
        }

        private void Model_PrepareToExportConfig()
        {
        }
        private void Model_ParseConfigComplete()
        {
            // Refreshes all bindings, so SettingsServerIec101 and SettingsServerIec104 re-index
            // the newly loaded server lists.
            NotifyPropertyChanged(null);
        }
    }
}
