/*
 * Stores a device's fault state as twenty boolean flags, each paired with a ushort counter
 * declared in the same order below. All values are plain auto-properties that raise nothing when
 * set, so a caller writes the whole set and then calls UpdateData once to announce it.
 */
namespace ELRITOR.Model
{
    public class DiagnosticsHibiscus : Notifier
    {
        //--------------------------Флаги------------------------ 
        public bool MasterCrystalOscillatorFault{ get; set; } //ошибка кварцевого резонатора
        /// <summary>
        /// Flags and counters pair by position, e.g. EmmcWriteProtection goes with
        /// EmmcWriteProtectionErrorCount.
        /// </summary>
        public bool EmmcWriteProtection { get; set; } //ошибка защиты от записи eMMC
        public bool NandMmcChipFault { get; set; } //ошибка чипа eMMC
        public bool RealTimeClockFault { get; set; } // ошибка модуля RTC
        public bool ConfigFileVersionFault { get; set; } //Несоответствие версии файла конфигурации
        public bool CalibrationParamsNotSet {  get; set; } //Параметры не установлены
        public bool QuartzResonatorAuxFault { get; set; } // Ошибка кварцевого резонатора
        public bool IncorrectDateTime { get; set; } // Неустановлены дата и время
        public bool VersionSettingsIncorrect { get; set; } // неверная версия файла установок
        public bool NonVolatileMemoryFault { get; set; } // Ошибка энергонезависимой памяти
        public bool ConfigFileFault { get; set; } // ошибка файла конфигурации
        public bool InputLineErrorSignal { get; set; } //Сигнал ошибки с входной линии
        /// <summary>
        /// The master–aux link error is kept as two flags, one per side, each with its own counter
        /// further down.
        /// </summary>
        public bool MasterAuxCommErrorMaster { get; set; }
        public bool MasterAuxCommErrorAux { get; set; }
        public bool SdramFault { get; set; } // Ошибка микросхемы оперативной памяти
        public bool HardwareConfigFault { get; set; } // Ошибка аппаратной конфигурации
        public bool T113CommFault { get; set; }
        public bool ConfigDifferent { get; set; }
        public bool FaultExtModule { get; set; }
        public bool FailureExtModule { get; set; }
        //--------------------Кол-во ошибок-----------------------
        public ushort MasterCrystalOscillatorErrorCount { get; set; }
        /// <summary>
        /// Each counter is a ushort, so it spans 0 to 65535; nothing here checks it against its
        /// flag.
        /// </summary>
        public ushort EmmcWriteProtectionErrorCount { get; set; }
        public ushort NandMmcChipErrorCount { get; set; }
        public ushort RealTimeClockErrorCount { get; set; }
        public ushort ConfigFileVersionMismatchCount { get; set; }
        public ushort CalibrationParamsNotSetCount { get; set; }
        public ushort QuartzResonatorAuxFaultCount { get; set; }
        public ushort IncorrectDateTimeErrorCount { get; set; }
        public ushort VersionSettingsIncorrectCount { get; set; }
        public ushort NonVolatileMemoryFaultCount { get; set; }
        public ushort ConfigFileFaultCount { get; set; }
        public ushort InputLineErrorCount { get; set; }
        /// <summary>
        /// These two side counters follow the order of MasterAuxCommErrorMaster and
        /// MasterAuxCommErrorAux above.
        /// </summary>
        public ushort MasterAuxCommErrorMasterSideCount { get; set; }
        public ushort MasterAuxCommErrorAuxSideCount { get; set; }
        /// <summary>
        /// Counter names do not always echo their flag: SdramFault pairs by position with
        /// SdramChipErrorCount.
        /// </summary>
        public ushort SdramChipErrorCount { get; set; }
        public ushort HardwareConfigErrorCount { get; set; }
        public ushort T113CommFaultCount { get; set; }
        public ushort ConfigDifferentCount { get; set; }
        public ushort FaultExtModuleCount { get; set; }
        public ushort FailureExtModuleCount { get; set; }
        /// <summary>
        /// Call after a batch of writes, since the auto-properties raise nothing on their own.
        /// </summary>
        public void UpdateData()
        {
            // One null name is passed instead of naming each of the forty properties.
            NotifyPropertyChanged(null);
        }
    }
}
