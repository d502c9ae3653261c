using System.Collections.Generic;
using System.Linq;

namespace ELRITOR.Model
{
    /// <summary>
    /// Properties do not notify when set; bindings refresh only through UpdateData, which also
    /// covers the computed properties below.
    /// </summary>
    public class DiagnosticsElritorDIN : Notifier
    {
        /// <summary>
        /// Computed from the two flags below and has no setter, so it shows a new value only when
        /// UpdateData raises its change event.
        /// </summary>
        public bool FreeMemoryError { get { return FreeStackError || FreeHeapError; } } // Ошибка свободной памяти

        public bool FreeStackError { get; set; }
        public bool FreeHeapError { get; set; }
        public bool BpDidoError { get; set; } //Ошибка БП DIDO
        public bool EspNoRequests { get; set; } // Запросов нет
        public bool Reserved1 { get; set; } // Reserved
        public bool T113ConfigError { get; set; } // Ошибка конфигурации T113
        public bool EthPhyError { get; set; } // Ошибка связи Eth Phy
        public bool NorFlashError { get; set; } // Ошибка Nor Flash
        public bool Reserved2 { get; set; } // Reserved
        public bool DspIntOverflow { get; set; } // DSP - int OverFlow
        public bool Reserved4 { get; set; } // Reserved
        public bool Reserved5 { get; set; } // Reserved
        public bool Reserved6 { get; set; } // Reserved
        public bool NoPps { get; set; } // Отсутствие сигнала PPS
        public bool CodeInternalError { get; set; } // Внутренняя ошибка кода
        public bool FlBindingError { get; set; } // Ошибка биндинга
        public bool FlInitError { get; set; } // Ошибка инициализации FL
        public bool ConfigError { get; set; } // Общая ошибка конфигурации
        public bool HalError { get; set; } // Ошибка HAL
        public bool FlRuntimeError { get; set; } // Ошибка рантайма FL
        public bool CpuOverload { get; set; } // Перегрузка ядра
        public bool ConfigBootSafeMode { get; set; } // Безопасный режим
        public bool HwConfigError { get; set; } // Ошибка аппаратной конфигурации
        public bool BpAiao1Error { get; set; } // Ошибка платы AIAO 1
        public bool BpAiao2Error { get; set; } // Ошибка платы AIAO 2
        /// <summary>
        /// Stored alongside the decoded flags; nothing here keeps it in step with them.
        /// </summary>
        public uint RawFlags { get; set; } // Сырые флаги (32 бита)
        // Маски битов конкретных плат DIDO
        public ushort DidoErrorBaseMask { get; set; }
        public ushort DidoErrorCabinetMask { get; set; }

        // Есть ли детализация по конкретным платам DIDO
        public bool HasDidoErrorIndexes
        {
            // Index details are shown only when the DIDO flag is set and at least one mask has a
            // bit; a set flag with both masks zero gives no list.
            get { return this.BpDidoError && (this.DidoErrorBaseMask != 0 || this.DidoErrorCabinetMask != 0); }
        }

        // Готовый текст с перечислением сбойных плат
        public string DidoErrorIndexesText
        {
            get
            {
                if (!this.HasDidoErrorIndexes)
                    return string.Empty;

                // Returns an empty string rather than null when there is nothing to list, so a
                // bound text stays blank.
                return "Индексы модулей с ошибкой связи: " + this.FormatDidoErrorIndexes();
            }
        }

        // Формирование строки индексов из масок
        private string FormatDidoErrorIndexes()
        {
            var indexes = new System.Collections.Generic.List<int>(32);
            // Base mask bits 0..15 become indexes 1..16, and cabinet bits become 17..32, so the
            // two ranges never overlap; e.g. base 0x0005 and cabinet 0x0002 give "1, 3, 18".
            AppendSetBitIndexes(indexes, this.DidoErrorBaseMask, 1);   // нумерация с 1
            AppendSetBitIndexes(indexes, this.DidoErrorCabinetMask, 17);
            return string.Join(", ", indexes);
        }

        // Добавление индексов установленных битов в список
        private static void AppendSetBitIndexes(System.Collections.Generic.List<int> indexes, ushort mask, int startIndex)
        {
            // Only the 16 bits of a ushort are checked, and indexes come out in ascending order.
            for (int i = 0; i < 16; i++)
            {
                if ((mask & (1 << i)) != 0) indexes.Add(startIndex + i);
            }
        }
        public void UpdateData()
        {
            NotifyPropertyChanged(null);  // Уведомляет о всех изменениях
        }

    }

}
