/*
 * Backs the RS485 settings page for the extension module. It keeps an editable RS485Module and a
 * SettingsIECModel, and exposes the model's serial-line section and the settings of the first IEC
 * 101 and IEC 104 servers. On a connected module the constructor loads baud rate, parity, stop
 * bits, data bits and Modbus address from the module. Before the model exports its configuration,
 * the same fields are turned back into an RsConfig and written to the module. Offline, neither
 * transfer happens and the page keeps the defaults of a new RS485Module.
 */
using DeviceConfiguration.Sections;
using ELRITOR.Model;
using ELRITOR.Model.AdditionalModels;
using ELRITOR.Model.AdditionalModels.SettingsModels;
using Infrastructure.MemoryMaps.Func0x41;
using ModbusLib;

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
        /// Parity is kept as display text, and both the constructor and the export handler convert
        /// between these strings and Parity values, so the spellings here and in both mappings must
        /// match exactly.
        /// </summary>
        public string[] ParityList { get; } = { "нет", "нечёт", "чёт" };
        public byte[] ListLongAdressCanal { get; } = { 1, 2 };
        public byte[] ListCommonAdressASDU { get; } = { 1, 2};
        public byte[] ListLongCOT { get; } = { 1, 2 };
        public byte[] ListLongIOA { get; } = { 2, 3 };
        #endregion
        /// <summary>
        /// Конструктор
        /// </summary>
        public ModuleRS485ModelView()
        {
            Rs485ModuleSettings = new RS485Module();
            SettingsIEC = new SettingsIECModel();
            // On a connected module the page starts from the port settings the module holds.
            if (!model.IsOffline && model.MMExtensionModule.GetRSConfig(out RsConfig rsConfig) == MB_ErrorCodes.NO_ERROR)
            {
                // These lines run only when the module is online and GetRSConfig succeeds; the &&
                // stops the query when offline, and on an error code the defaults stay.
                Rs485ModuleSettings.SpeedBOD = rsConfig.GetIntBaudrate();
                // The codes run None, Even, Odd, while the list runs "нет", "нечёт", "чёт".
                Rs485ModuleSettings.Parity = rsConfig.Parity == Parity.Odd ? "нечёт" : rsConfig.Parity == Parity.Even ? "чёт" : "нет";
                Rs485ModuleSettings.StopBit = (int)rsConfig.StopBits;
                // Any code other than Bits_7 is shown as "8".
                Rs485ModuleSettings.BitData = rsConfig.DataBits == DataBits.Bits_7 ? "7" : "8";
                Rs485ModuleSettings.AddressModbus = rsConfig.Addr;
            }
            // Exporting the configuration also sends the port settings to a connected module.
            model.PrepareToExportConfig += Model_PrepareToExportConfig;
            model.ParseConfigComplete += Model_ParseConfigComplete;
        }

        private void Model_PrepareToExportConfig()
        {
            // When offline the handler returns before building anything, so the export goes ahead
            // without port settings being sent.
            if (model.IsOffline)
                return;
            // These fields reverse the constructor's mapping: parity text other than "нечёт" or
            // "чёт" becomes None, and data-bit text other than "7" becomes Bits_8.
            RsConfig rsConfig = new RsConfig
            {
                n = 0,
                DataBits = Rs485ModuleSettings.BitData == "7" ? DataBits.Bits_7 : DataBits.Bits_8,
                StopBits = (StopBits)Rs485ModuleSettings.StopBit,
                Parity = Rs485ModuleSettings.Parity == "нечёт" ? Parity.Odd : Rs485ModuleSettings.Parity == "чёт" ? Parity.Even : Parity.None,
                Addr = (byte)Rs485ModuleSettings.AddressModbus
            };
            // The speed makes a round trip: a value read as 9600 by GetIntBaudrate goes back
            // through GetBaudrateFromInt(9600).
            rsConfig.RsBaudrate = rsConfig.GetBaudrateFromInt((uint)Rs485ModuleSettings.SpeedBOD);
            model.MMExtensionModule.Func0x41.SetRsConfig(rsConfig);
        }
        private void Model_ParseConfigComplete()
        {
            // Only a notification is raised here; Rs485ModuleSettings and SettingsIEC are not
            // reloaded from the parsed configuration.
            NotifyPropertyChanged(null);
        }
    }
}
