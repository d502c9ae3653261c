/*
 * Holds one snapshot of the extension module's self-diagnostic: 26 boolean flags and 17 ushort
 * error counters. A read writes them one field at a time, and the view is told about all of them
 * together afterwards.
 */
namespace ELRITOR.Model
{
    /// <summary>
    /// Fault flags and per-fault counters of the extension module, filled by
    /// MMExtensionModule.GetInfoDeviceDiagnostic. The setters do not notify; UpdateData refreshes
    /// every binding once a whole read is done.
    /// </summary>
    public class DeviceDiagnostic : Notifier
    {
        public bool StateReserve { get; set; }
        public bool AdcMkFault { get; set; }
        public bool ExternalAdc1Fault { get; set; }
        public bool MasterCrystalOscillatorFault { get; set; }
        public bool EmmcWriteProtection { get; set; }
        public bool NandMmcChipFault { get; set; }
        public bool RealTimeClockFault { get; set; }
        public bool CalibrationParamsMismatch { get; set; }
        public bool CalibrationParamsNotSet { get; set; }
        public bool IncorrectDateTime { get; set; }
        public bool SettingsStorageChecksumError { get; set; }
        public bool SettingsStorageStructureMismatch { get; set; }
        public bool CounterStorageFault { get; set; }
        public bool FactorySettingsNotSetByUser { get; set; }
        public bool McuTemperatureSensorFault { get; set; }
        public bool UserPanelFault { get; set; }
        public bool MasterSlaveCommError { get; set; }
        public bool SdramChipFault { get; set; }
        public bool SubGModuleFault { get; set; }
        public bool HardwareConfigFault { get; set; }
        public bool CommModuleCommError { get; set; }
        public bool FunctionalControlMode { get; set; }
        public bool LedCheck { get; set; }
        public bool BlinkerCheck { get; set; }
        public bool RemoteControlButtonsCheck { get; set; }
        public bool DisplayCheck { get; set; }
        /// <summary>
        /// Each counter ranges from 0 to 65535. Counters and flags do not pair one to one: several
        /// flags have no counter, and NorChipErrorCount and EepromChipErrorCount have no flag, so a
        /// view cannot assume there is a count for every flag.
        /// </summary>
        public ushort AdcMkErrorCount { get; set; }
        public ushort ExternalAdc1ErrorCount { get; set; }
        public ushort MasterCrystalOscillatorErrorCount { get; set; }
        public ushort EmmcWriteProtectionErrorCount { get; set; }
        public ushort NandMmcChipErrorCount { get; set; }
        public ushort RealTimeClockErrorCount { get; set; }
        public ushort CalibrationParamsNotSetCount { get; set; }
        public ushort IncorrectDateTimeErrorCount { get; set; }
        public ushort SettingsStorageStructureMismatchCount { get; set; }
        public ushort CounterStorageErrorCount { get; set; }
        public ushort FactorySettingsNotSetByUserCount { get; set; }
        public ushort McuTemperatureSensorErrorCount { get; set; }
        public ushort UserPanelErrorCount { get; set; }
        public ushort NorChipErrorCount { get; set; }
        public ushort SdramChipErrorCount { get; set; }
        public ushort EepromChipErrorCount { get; set; }
        public ushort HardwareConfigErrorCount { get; set; }

        /// <summary>
        /// Passing null as the property name tells WPF bindings that every property changed, so
        /// this one call refreshes all 43 values. Calling it before a read has set its last field
        /// would leave some values from the previous read on screen.
        /// </summary>
        public void UpdateData()
        {
            NotifyPropertyChanged(null);
        }
    }
}
