/*
 * Wraps one module for the analog-input view: its display name, the list of its inputs, and
 * settings that read and write through to the module object or a settings set-point. The view
 * model creates it with a module, fills ChildAInputs and, for 4AI4AO modules, attaches a
 * set-point. The input-type properties all depend on that set-point.
 */
namespace ELRITOR.ModelView.ElritorDINViewModels
{
    using Configuration.Sections;
    using DeviceConfiguration.Sections;
    using System;
    using System.Collections.ObjectModel;
    using ELRITOR.Model;
    using ELRITOR.Model.ElritorDIN_Models;

    public class ModuleAI : Notifier
	{
        private string nameModule;
        /// <summary>
        /// The module object is the one held by the device model, so dead-zone edits change the
        /// module's stored value directly.
        /// </summary>
        private ElritorDINModule moduleDIN;
        private SetPoint inputTypeSetPoint;
        private bool isNotExpanded;

        public string NameModule
        {
            get => nameModule;
            set
            {
                nameModule = value;
                NotifyPropertyChanged("NameModule");
            }
        }

        /// <summary>
        /// Устанавливает set-пойнт для поля "Тип входа" (только для 4AI4AO).
        /// </summary>
        public void SetInputTypeSetPoint(SetPoint setPoint)
        {
            this.inputTypeSetPoint = setPoint;
            // All three input-type properties derive from this field, so each one is announced
            // again when it changes.
            NotifyPropertyChanged("IsInputTypeVisible");
            NotifyPropertyChanged("InputTypeValue");
            NotifyPropertyChanged("InputTypeGroupName");
        }

        /// <summary>
        /// Видимость поля "Тип входа": только для 4AI4AO (MODULE_AI4_AO4_4_20 и MODULE_AI4_AO4_TRIM).
        /// </summary>
        public bool IsInputTypeVisible => Is4Ai4AoModule && inputTypeSetPoint != null;

        public bool Is4Ai4AoModule => moduleDIN.Type == ModuleType.Analog_4AI4AO || moduleDIN.Type == ModuleType.Analog_4AI4AO_KIS;

        /// <summary>
        /// Группа для RadioButton "4-20" / "Триммер": уникальная для каждого 4AI4AO.
        /// </summary>
        public string InputTypeGroupName => inputTypeSetPoint != null ? $"InputType_{inputTypeSetPoint.Id}" : string.Empty;

        /// <summary>
        /// Значение типа входа: 0 = Триммер, 1 = 4-20 мА. Отображение и запись — через SetPoint.
        /// </summary>
        public int InputTypeValue
        {
            // This reads 0 when no set-point is attached.
            get => inputTypeSetPoint?.Value ?? 0;
            set
            {
                // Writes with no set-point, or with an unchanged value, are dropped, so no
                // notification is raised.
                if (inputTypeSetPoint == null || inputTypeSetPoint.Value == value)
                    return;
                inputTypeSetPoint.Value = value;
                NotifyPropertyChanged("InputTypeValue");
            }
        }

        /// <summary>
        /// Зона нечувствительности в процентах (0..100).
        /// </summary>
        public float DeadZonePercent
        {
            // The value is stored in tenths of a percent, so 125 reads as 12.5.
            get => moduleDIN.DeadRangePercent / 10f;
            set
            {
                // Multiplying and then casting to ushort truncates: 12.34 is stored as 123 and
                // reads back as 12.3.
                moduleDIN.DeadRangePercent = (ushort)(value * 10f);
                NotifyPropertyChanged("DeadZonePercent");
            }
        }

        public bool IsNotExpanded
        {
            get => isNotExpanded;
            set
            {
                isNotExpanded = value;
                NotifyPropertyChanged("IsNotExpanded");
            }
        }
        public ObservableCollection<AInput> ChildAInputs { get; set; } = new ObservableCollection<AInput>(); 

        public ModuleAI(ElritorDINModule moduleDIN)
        {
            this.moduleDIN = moduleDIN;
        }

        /// <summary>
        /// Обозначение единицы измерения для текущего модуля: В для DC‑вольт, иначе мА.
        /// </summary>
        public string Unit
        {
            get
            {
                if (this.moduleDIN.Type == ModuleType.Analog_8U)
                    return "В";
                else
                   return "мА";
            }
        }

        /// <summary>
        /// Префикс входа аналогового в зависимости от типа модуля
        /// </summary>
        public string InputPrefix
        {
            get
            {
                return DeviceModel.AnalogInputPrefix(moduleDIN.Type);
            }
        }

    }
}
