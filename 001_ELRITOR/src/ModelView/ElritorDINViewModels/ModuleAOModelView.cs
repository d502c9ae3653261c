/*
 * Keeps the device model's analog output list in step with the fitted base and analog modules, and
 * shows it grouped by module. Each output's SelfId holds a type byte in bits 0–7 (8 for outputs),
 * a module byte YY in bits 8–15 and a global slot index in the upper 16 bits. Every rebuild step
 * picks a module's outputs by these fields. A rebuild drops outputs of removed modules, adds or
 * trims outputs to match each module's AO count, renumbers them, reassigns slot indexes in module
 * order and re-sorts the list; the view path then regroups them into ModuleAO entries. Model
 * events start rebuilds, and a parse also refreshes a filterable list of driving signals built
 * from analog inputs and FL outputs.
 */
using ELRITOR.Model;
using ELRITOR.Model.ElritorDIN_Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using Configuration.Sections;

namespace ELRITOR.ModelView.ElritorDINViewModels
{
    public class ModuleAOModelView : Notifier
    {
        #region Поля
        /// <summary>
        /// Shared model instance; every section property below reads through it on each access, so
        /// it always sees the model's current sections.
        /// </summary>
        private DeviceModel model = DeviceModel.GetInstans();
        private string searchText;
        private readonly ObservableCollection<SignalsCombo> controlList = new ObservableCollection<SignalsCombo>();
        /// <summary>
        /// Driving-signal Ids already assigned to some output; FilterSignals keeps these visible
        /// whatever the search text. It is rebuilt only by RefreshUsedSignalIds.
        /// </summary>
        private HashSet<uint> usedSignalIds = new HashSet<uint>();
        #endregion
        #region Свойства
        private FLByteCode FLByteCode => model.FLByteCode;
        private DeviceConfiguration.Sections.AInpExt AInpExt => model.AInpExt;
        private DeviceConfiguration.Sections.AOutExt AOutExt => model.AOutExt;
        private ModuleDIN ModuleDIN => model.ModuleDIN;

        /// <summary>
        /// This is the model's own collection, so every add, remove and reorder here changes the
        /// configuration itself.
        /// </summary>
        public ObservableCollection<DeviceConfiguration.Sections.AOutput> AOList => AOutExt.AOutputs;

        public ObservableCollection<SignalsCombo> ControlList => controlList;

        /// <summary>
        /// Default view of ControlList. Controls bound to ControlList through the default view see
        /// the FilterSignals filter.
        /// </summary>
        public ICollectionView ControlListView { get; }

        public string SearchText
        {
            get => searchText;
            set
            {
                if (searchText == value) return;
                searchText = value;
                NotifyPropertyChanged(nameof(SearchText));
                ControlListView.Refresh(); // 👈 фильтрация видимого списка
            }
        }
        private ObservableCollection<ModuleAO> moduleAOList = new ObservableCollection<ModuleAO>();
        public ObservableCollection<ModuleAO> ModuleAOList
        {
            get => moduleAOList;
            set
            {
                moduleAOList = value;
                NotifyPropertyChanged();
            }
        }


        #endregion
        #region Методы
        public ModuleAOModelView()
        {
            // The view must exist before ReBuildAO or UpdateControlList run, because both end in
            // steps that use it or the filter state.
            ControlListView = CollectionViewSource.GetDefaultView(ControlList);
            ControlListView.Filter = FilterSignals;


            model.ParseConfigComplete += Model_ParseConfigComplete;
            model.PrepareToExportConfig += Model_PrepareToExportConfig;
            model.NeedRebuildSetting += Model_NeedRebuildSetting;

            // Only the outputs are rebuilt here; ControlList stays empty until UpdateData runs
            // after a parse.
            ReBuildAO();
        }

        private void Model_NeedRebuildSetting()
        {
            ReBuildAO();
        }

        // getting analog input module name
        private string GetModuleNameByYY(byte yy)
        {
            // Base
            if (ModuleDIN.BaseModule != null && ElritorDinModuleInfo.GetIOInfo(ModuleDIN.BaseModule.Type).AI > 0 && GetModuleYY(ModuleDIN.BaseModule) == yy)
            {
                // Only modules with analog inputs count. The base module is checked first and the
                // first match wins. An empty result makes AddAInputs use the bare channel name.
                return $"{ModuleDIN.BaseModule.Name} {ElritorDinModuleInfo.GetDescription(ModuleDIN.BaseModule.Type)}";
            }
            // AI 
            foreach (var module in ModuleDIN.AnalogModules)
            {
                if (ElritorDinModuleInfo.GetIOInfo(module.Type).AI > 0 && GetModuleYY(module) == yy)
                {
                    return $"{module.Name} {ElritorDinModuleInfo.GetDescription(module.Type)}";
                }
            }
            return string.Empty;
        }

        public void AddAInputs(ObservableCollection<SignalsCombo> controlListTemp)
        {
            foreach (DeviceConfiguration.Sections.AInput AInput in AInpExt.AInputs)
            {
                // Input Ids carry the module byte in bits 8–15 as well, so this picks the module
                // that owns the channel for the name prefix.
                byte yy = GetYY(AInput.Id);
                var moduleNameAI = GetModuleNameByYY(yy);
                controlListTemp.Add(new SignalsCombo()
                {
                    Id = AInput.Id,
                    NameCombo = string.IsNullOrEmpty(moduleNameAI) ? model.FormatAnalogChannelName(AInput) : $"{moduleNameAI} {model.FormatAnalogChannelName(AInput)}"
                });
            }

        }

        public void AddFLAOutputs(ObservableCollection<SignalsCombo> controlListTemp)
        {
            // FL output entries are added with their own Id and display name, without a module
            // prefix.
            foreach (AnalogOutputSignalProperties AnalogOutputSignalPropertie in FLByteCode.AnalogOutputSignalProps)
            {
                controlListTemp.Add(new SignalsCombo()
                {
                    Id = AnalogOutputSignalPropertie.Id,
                    NameCombo = AnalogOutputSignalPropertie.NameCombo
                });
            }

        }


        /// <summary>
        /// The flag is not used; export runs the same steps as the view rebuild but does not
        /// regroup modules.
        /// </summary>
        private void Model_PrepareToExportConfig(bool obj)
        {
            ReBuildAOForExport();
        }

        private void Model_ParseConfigComplete()
        {
            UpdateData();
        }

        private bool FilterSignals(object obj)
        {   
             
            
            // A non-SignalsCombo item is always hidden.
            if (obj is not SignalsCombo s)
                return false;

            // Id 0 is the placeholder entry from UpdateControlList, so clearing an assignment is
            // always possible.
            if (s.Id == 0) //Не назначен показываем всегда
                return true;

            // Показываем, если Id используется каким-либо выходом
            if (usedSignalIds.Contains(s.Id))
                return true;

            // Пустой поиск — показываем всё
            if (string.IsNullOrWhiteSpace(SearchText))
                return true;

            // A null NameCombo yields null, and null >= 0 is false, so such entries are hidden
            // while a search is active.
            return s.NameCombo?.IndexOf(
                       SearchText,
                       StringComparison.InvariantCultureIgnoreCase) >= 0;
        }

        public void UpdateControlList()
        {
            controlList.Clear();

            // The placeholder always comes first, followed by analog inputs and then FL outputs,
            // in the order the two Add methods fill it.
            controlList.Add(new SignalsCombo()
            {
                Id = 0,
                NameCombo = "Не назначен"
            });

            AddAInputs(controlList);
            AddFLAOutputs(controlList);

            ControlListView.Refresh();
        }

        private void RefreshUsedSignalIds()
        {
            // Collects the driving signal Id of every output; duplicates collapse, and an
            // unassigned output contributes 0.
            usedSignalIds = AOList
                .Select(a => a.Id)
                .ToHashSet();
        }

        public void UpdateData()
        {
            // The rebuild runs first so usedSignalIds matches the outputs before UpdateControlList
            // refreshes the filter.
            ReBuildAO();
            UpdateControlList();
            NotifyPropertyChanged(null);
        }



        // перестраиваем модель данных выходов
        public void ReBuildAO()
        {
            ReBuildAOForView();
        }

        /// <summary>
        /// The order matters: orphans go before counts are checked; numbers are set by SelfId
        /// before NormalizeAOIdsByModuleOrder reassigns slots by number; sorting relies on the new
        /// slot indexes; and grouping reads the final numbers.
        /// </summary>
        private void ReBuildAOForView()
        {
            CheckIDInModelFromConfig();
            CheckIDInConfigFromModel();
            FixNumbersInModules();
            NormalizeAOIdsByModuleOrder();
            SortBySlotIndex();
            RefreshUsedSignalIds();
            BuildModuleList();

        }

        /// <summary>
        /// Same sequence as ReBuildAOForView without BuildModuleList, so the list handed to export
        /// is numbered, indexed and sorted.
        /// </summary>
        private void ReBuildAOForExport()
        {
            CheckIDInModelFromConfig();
            CheckIDInConfigFromModel();
            FixNumbersInModules();
            NormalizeAOIdsByModuleOrder();
            SortBySlotIndex();
            RefreshUsedSignalIds();


        }

        /// <summary>
        /// Gives all outputs one running slot index across modules, base module first, then analog
        /// modules in their list order, each module's outputs taken by Number.
        /// </summary>
        private void NormalizeAOIdsByModuleOrder()
        {
            byte yy;
            ushort globalIndex = 0;

            var modules = new List<ElritorDINModule>();
            if (ModuleDIN.BaseModule != null)
                modules.Add(ModuleDIN.BaseModule);

            modules.AddRange(ModuleDIN.AnalogModules);

            foreach (var module in modules)
            {
                if (ElritorDinModuleInfo.GetIOInfo(module.Type).AO <= 0)
                    continue;

                yy = GetModuleYY(module);

                // все AO выбранного модуля в порядке UI
                var aos = AOList
                    .Where(a => GetZZ(a.SelfId) == 8 && GetYY(a.SelfId) == yy)
                    .OrderBy(a => a.Number)
                    .ThenBy(a => a.SelfId)
                    .ToList();

                foreach (var ao in aos)
                {
                    // Example: base module (YY 5) with two outputs gets slots 0 and 1; the next
                    // module, UID 1 (YY 16), starts at slot 2, giving SelfId (2<<16)|(16<<8)|8 =
                    // 0x00021008.
                    ao.SelfId = ((uint)globalIndex << 16) | ((uint)yy << 8) | 8;
                    globalIndex++;
                }
            }
        }


        /// <summary>
        /// Orders by the slot index in the upper 16 bits, which after normalizing follows module
        /// order and then output number.
        /// </summary>
        private void SortBySlotIndex()
        {
            var sorted = AOList
                .OrderBy(a => (a.SelfId >> 16) & 0xFFFF)
                .ToList();

            // The collection is refilled in place rather than replaced, so bindings and ModuleAO
            // groups keep the same collection instance.
            AOList.Clear();
            foreach (var ao in sorted)
                AOList.Add(ao);
        }

        /// <summary>
        /// ZZ is the low byte (output type, 8 for analog outputs); YY is the second byte (module).
        /// </summary>
        private byte GetZZ(uint id) => (byte)(id & 0xFF);
        private byte GetYY(uint id) => (byte)((id >> 8) & 0xFF);

        private byte GetModuleNumber(ElritorDINModule module) => module.UID;

        private byte GetModuleYY(ElritorDINModule module)
        {
            var num = GetModuleNumber(module);
            // UID 0 is the base module and maps to 5; any other UID maps to UID + 15, so UID 1
            // gives 16 and UID 3 gives 18.
            return num == 0
                ? (byte)5
                : (byte)(num - 1 + 16);
        }

        // удаляем из модели выходы которых нет в конфигураторе
        public void CheckIDInModelFromConfig()
        {
            // 1️⃣ Все YY модулей, у которых есть AO
            var validYY = new HashSet<byte>();

            // Null modules and modules without analog outputs add nothing, so their YY becomes
            // invalid.
            void AddIfHasAO(ElritorDINModule m)
            {
                if (m == null)
                    return;

                var ioInfo = ElritorDinModuleInfo.GetIOInfo(m.Type);
                if (ioInfo.AO > 0)
                {
                    validYY.Add(GetModuleYY(m));
                }
            }

            AddIfHasAO(ModuleDIN.BaseModule);
            foreach (var module in ModuleDIN.AnalogModules)
                AddIfHasAO(module);

            // 2️⃣ Удаляем AO, если его YY больше не существует
            for (int i = AOList.Count - 1; i >= 0; i--)
            {
                // The loop runs from the end, so RemoveAt never shifts an item that is still to be
                // visited. Entries whose type byte is not 8 are left alone.
                var ao = AOList[i];

                // AO всегда имеет ZZ = 8
                if (GetZZ(ao.SelfId) != 8)
                    continue;

                var yy = GetYY(ao.SelfId);

                // если модуль из этого YY больше не существует → удаляем
                if (!validYY.Contains(yy))
                {
                    AOList.RemoveAt(i);
                }
            }
        }

        // добавляем в модель выходы есть в конфигураторе но нет в модели
        public void CheckIDInConfigFromModel()
        {
            CheckModule(ModuleDIN.BaseModule);

            foreach (var module in ModuleDIN.AnalogModules)
            {
                CheckModule(module);
            }
        }

        // Метод проверяет есть ли уставки в модели и добавляет если их нет
        public void CheckModule(ElritorDINModule module)
        {
            // A module without analog outputs is skipped, so any outputs it still owns stay until
            // CheckIDInModelFromConfig removes them.
            if (module == null)
                return;

            var ioInfo = ElritorDinModuleInfo.GetIOInfo(module.Type);
            if (ioInfo.AO <= 0)
                return;

            // AO всегда имеют ZZ = 8, а YY = номер модуля - 1 + 16 (для базового модуля 5)
            byte yy = GetModuleYY(module);

            var existingOutputs = AOList
                .Where(a =>
                    GetZZ(a.SelfId) == 8 &&
                    GetYY(a.SelfId) == yy)
                .ToList();

            int targetCount = ioInfo.AO;
            int actualCount = existingOutputs.Count;

            // ❌ Удаляем лишние
            if (actualCount > targetCount)
            {
                // The highest-numbered outputs are removed first (ties broken by the larger
                // SelfId), so outputs 1..AO keep their settings. Example: 4 present, AO = 2, so
                // outputs 4 and 3 go.
                var excess = existingOutputs
                    .OrderByDescending(a => a.Number)
                    .ThenByDescending(a => a.SelfId)
                    .Take(actualCount - targetCount)
                    .ToList();

                foreach (var output in excess)
                {
                    AOList.Remove(output);
                }

                actualCount = targetCount;
            }

            // ✅ Добавляем недостающие
            int toAdd = targetCount - actualCount;
            if (toAdd <= 0)
                return;

            for (int i = 0; i < toAdd; i++)
            {
                // The new Id comes from the model for type 8 and the module's UID. Its slot bits
                // are rewritten later by NormalizeAOIdsByModuleOrder.
                uint newId = model.GetFreeID(8, GetModuleNumber(module));

                // Numbering continues after the survivors: with 1 existing and AO = 3, the new
                // outputs are named "Выход - 2" and "Выход - 3".
                var newOutput = new DeviceConfiguration.Sections.AOutput()
                {
                    SelfId = newId,
                    IsUsed = 1,
                    Name = $"Выход - {actualCount + i + 1}"
                };

                AOList.Add(newOutput);
            }
        }


        public void FixNumbersInModules()
        {
            var modules = new List<ElritorDINModule>();
            if (ModuleDIN.BaseModule != null)
                modules.Add(ModuleDIN.BaseModule);

            modules.AddRange(ModuleDIN.AnalogModules);

            foreach (var module in modules)
            {
                var ioInfo = ElritorDinModuleInfo.GetIOInfo(module.Type);
                if (ioInfo.AO <= 0)
                    continue;

                // AO этого модуля
                var byte_YY = GetModuleYY(module);
                // Ordering by the whole SelfId compares the slot index first, so numbers follow
                // the slot order from the last normalize. New outputs get numbers according to
                // their model-given Ids.
                var outputs = AOList
                    .Where(a =>
                        GetZZ(a.SelfId) == 8 &&
                        GetYY(a.SelfId) == byte_YY)
                    .OrderBy(a => a.SelfId) // 👈 КЛЮЧЕВО
                    .ToList();

                // задаём Number по порядку SelfId
                ushort number = 1;
                foreach (var output in outputs)
                {
                    output.Number = number;
                    number++;
                }
                
            }
            // Update is called on every output, including ones outside any current module.
            foreach (var item in AOList)
            {
                item.Update();
            }
        }


        public void BuildModuleList()
        {
            // The grouping is rebuilt from scratch on each view rebuild. Modules are visited base
            // first, then in AnalogModules order.
            ModuleAOList.Clear();

            var modules = new List<ElritorDINModule>();

            if (ModuleDIN.BaseModule != null)
                modules.Add(ModuleDIN.BaseModule);

            modules.AddRange(ModuleDIN.AnalogModules);

            foreach (var module in modules)
            {
                var ioInfo = ElritorDinModuleInfo.GetIOInfo(module.Type);
                if (ioInfo.AO <= 0)
                    continue;

                var byte_YY = GetModuleYY(module);


                var outputs = AOList
                    .Where(a =>
                        GetZZ(a.SelfId) == 8 &&
                        GetYY(a.SelfId) == byte_YY)
                    .OrderBy(a => a.Number)
                    .ToList();

                // A module whose outputs are all missing gets no group.
                if (outputs.Count == 0)
                    continue;


                // The module named "BASE" shows only its type description; any other shows "Name
                // Description".
                string moduleName = (module.Name == "BASE" ? string.Empty : module.Name + " ") + ElritorDinModuleInfo.GetDescription(module.Type);


                var moduleView = new ModuleAO()
                {
                    NameModule = moduleName
                };

                // The group holds the same AOutput objects as AOList, so edits made through a
                // group change the model's outputs.
                foreach (var aout in outputs)
                    moduleView.ChildAOutputs.Add(aout);



                ModuleAOList.Add(moduleView);
            }
        }


        #endregion


    }

    /// <summary>
    /// One display group: a module caption, a bindable flag, and the analog outputs of that module
    /// in Number order.
    /// </summary>
    public class ModuleAO : Notifier
    {
        #region Поля
        string nameModule;
        bool isNotExpanded;
        #endregion
        #region Свойства

        public string NameModule
        {
            get => nameModule;
            set
            {
                nameModule = value;
                NotifyPropertyChanged();
            }
        }

        public bool IsNotExpanded
        {
            get => isNotExpanded;
            set
            {
                isNotExpanded = value;
                NotifyPropertyChanged();
            }
        }

        public ObservableCollection<DeviceConfiguration.Sections.AOutput> ChildAOutputs { get; set; } =
            new ObservableCollection<DeviceConfiguration.Sections.AOutput>();
        #endregion
    }

    /// <summary>
    /// Analog output record with limits, driving signal Id and a live value. Only Name and
    /// ValueAOut raise change notifications.
    /// </summary>
    public class TestAOutputs : Notifier
    {
        #region Свойства

        public ushort Number { get; set; }

        public uint SelfId { get; set; }

        public uint Id { get; set; }

        public byte InvalidSignalAction { get; set; }

        public float ControlSignalLowerLimit { get; set; }

        public float ControlSignalUpperLimit { get; set; }

        public float OutputCurrentLowerLimit { get; set; }

        public float OutputCurrentUpperLimit { get; set; }

        private string name = "";

        public string Name
        {
            get => name;
            set
            {
                name = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Example: Number 2 and Name "Pump" give "AO2. Pump"; a Name of "-" gives "-" alone.
        /// </summary>
        public string NameCombo => Name != "-" ? $"AO{Number}. {Name}" : "-";

        private float valueAOut;
        public float ValueAOut
        {
            // The stored value keeps full precision; reading rounds to 3 decimals, so 1.23456
            // reads as 1.235.
            get => (float)Math.Round(valueAOut, 3);
            set
            {
                valueAOut = value;
                NotifyPropertyChanged();
            }
        }

        public byte IsUsed { get; set; } = 1;

        #endregion
    }

    /// <summary>
    /// Entry of the driving-signal list: a signal Id and its display text. Both setters notify on
    /// every set, even when the value does not change.
    /// </summary>
    public class SignalsCombo : Notifier
    {
        #region Методы
        public SignalsCombo() { }
        private string nameCombo;
        private uint id;
        #endregion
        #region Свойства
        public string NameCombo
        {
            get => nameCombo;
            set
            {
                nameCombo = value;
                NotifyPropertyChanged();
            }
        }
        public uint Id
        {
            get => id;
            set
            {
                id = value;
                NotifyPropertyChanged();
            }
        }
        #endregion
    }
}
