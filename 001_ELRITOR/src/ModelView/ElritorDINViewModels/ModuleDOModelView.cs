/*
 * Keeps the discrete-output list of the shared device model consistent with the installed modules
 * and shows it grouped per module. Each output SelfId packs a type byte (2 for DO) in the low
 * byte, the module slot code in the next byte and a running index in the upper 16 bits. A rebuild
 * runs on construction, after a parse and on a rebuild request. It drops outputs of absent
 * modules, pads or trims each module to its DO count, renumbers them, reassigns ids in module
 * order and sorts the list. The view path also refreshes the signal choices and the grouped list,
 * while the export path skips both.
 */
using DeviceConfiguration.Sections;
using ELRITOR.Command;
using ELRITOR.Helpers;
using ELRITOR.Model;
using ELRITOR.Model.ElritorDIN_Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;

using Configuration.Sections;

namespace ELRITOR.ModelView.ElritorDINViewModels
{
    public class ModuleDOModelView : Notifier
    {
        /// <summary>
        /// Cleared and refilled by BuildModuleList, with one entry per module that has at least one
        /// output.
        /// </summary>
        public ObservableCollection<ModuleDO> ModuleList { get; set; } = new ObservableCollection<ModuleDO>();

        private readonly ObservableCollection<SignalsCombo> controlList = new ObservableCollection<SignalsCombo>();
        /// <summary>
        /// Holds the ids of signals assigned to outputs (DOutput.Id, not SelfId). Those signals
        /// stay visible in the filtered list whatever the search text is.
        /// </summary>
        private HashSet<uint> usedSignalIds = new HashSet<uint>();

        /// <summary>
        /// Every rebuild reads and edits this shared singleton model, so other views bound to the
        /// same model see the changes.
        /// </summary>
        public DeviceModel model => DeviceModel.GetInstans();
        public DOutExt DOutExt => model.DOutExt;
        public ModuleDIN ModuleDIN => model.ModuleDIN;
        public TInpExt TInpExt => model.TInpExt;
        public DInpExt DInpExt => model.DInpExt;
        public FLByteCode FLByteCode => model.FLByteCode;
        public ObservableCollection<SignalsCombo> ControlList => controlList;
        /// <summary>
        /// The default view of ControlList, taken once in the constructor. The filter and the
        /// refreshes therefore act on the view the UI binds to.
        /// </summary>
        public ICollectionView ControlListView { get; }

        private string searchText;

        public string SearchText
        {
            get => searchText;
            set
            {
                if (searchText == value) return;
                searchText = value;

                NotifyPropertyChanged(nameof(SearchText));
                ControlListView.Refresh(); // <- пересчёт фильтра
            }
        }


        /// <summary>
        /// Keeps the placeholder and any assigned signal whatever the search text. Other items must
        /// contain SearchText anywhere in NameCombo, ignoring case. When NameCombo is null the
        /// comparison yields null, which is not &gt;= 0, so the item is hidden.
        /// </summary>
        private bool FilterSignals(object obj)
        {
            if (!(obj is SignalsCombo s))
                return false;

            // служебный элемент "Не назначен" — всегда показываем
            if (s.Id == 0)
                return true;

            // сигнал уже используется — показываем
            if (usedSignalIds.Contains(s.Id))
                return true;

            // фильтрация по тексту
            if (string.IsNullOrWhiteSpace(SearchText))
                return true;

            return s.NameCombo?
                .IndexOf(SearchText, StringComparison.InvariantCultureIgnoreCase) >= 0;
        }

        /// <summary>
        /// The view and its filter are set up before ReBuildDO because the rebuild calls
        /// ControlListView.Refresh.
        /// </summary>
        public ModuleDOModelView()
        {
            ControlListView = CollectionViewSource.GetDefaultView(ControlList);
            ControlListView.Filter = FilterSignals;

            model.ParseConfigComplete += Model_ParseConfigComplete;
            model.PrepareToExportConfig += Model_PrepareToExportConfig;
            model.NeedRebuildSetting += Model_NeedRebuildSetting;

            ReBuildDO();
        }

        private void Model_NeedRebuildSetting()
        {
            ReBuildDO();
        }

        /// <summary>
        /// Rebuilds the choices in a fixed order: placeholder, discrete inputs, FL outputs, TU
        /// inputs. Refresh reapplies the filter to the new items.
        /// </summary>
        public void UpdateControlList()
        {
            controlList.Clear();
            // добавляем заглушку
            controlList.Add(new SignalsCombo { Id = 0, NameCombo = "Не назначен" });

            AddDInputs(controlList);
            AddFLDOutputs(controlList);
            AddTUInputs(controlList);

            ControlListView.Refresh();
        }
        /// <summary>
        /// Must run before UpdateControlList so the filter sees the current assignments. When
        /// several outputs share one signal, the set holds that id once.
        /// </summary>
        private void RefreshUsedSignalIds()
        {
            usedSignalIds = DOList
                .Select(d => d.Id)
                .ToHashSet();
        }

        /// <summary>
        /// Finds the module whose slot code matches byte 1 of a signal id, checking the base module
        /// before the discrete modules.
        /// </summary>
        private string GetModuleNameByYY(byte yy)
        {
            if (ModuleDIN.BaseModule != null && GetModuleYY(ModuleDIN.BaseModule) == yy)
            {
                var m = ModuleDIN.BaseModule;
                return $"{m.Name} {ElritorDinModuleInfo.GetDescription(m.Type)}";
            }
            foreach (var module in ModuleDIN.DiscreteModules)
            {
                if (GetModuleYY(module) == yy)
                    return $"{module.Name} {ElritorDinModuleInfo.GetDescription(module.Type)}";
            }
            // если не найден — возвращаем пустую строку
            return string.Empty;
        }

        public void AddDInputs(ObservableCollection<SignalsCombo> signalsComboTemp)
        {
            foreach (var di in DInpExt.DInputs)
            {
                // The slot code in the input id selects the module name used as prefix. With no
                // match, the input's own name is kept unchanged.
                byte yy = GetYY(di.Id);
                string moduleName = GetModuleNameByYY(yy);
                signalsComboTemp.Add(new SignalsCombo
                {
                    Id = di.Id,
                    NameCombo = string.IsNullOrEmpty(moduleName) ? di.NameCombo : $"{moduleName} {di.NameCombo}"
                });
            }
        }
        public void AddTUInputs(ObservableCollection<SignalsCombo> signalsComboTemp)
        {
            foreach (var u in TInpExt.TInputs)
            {
                // Unlike discrete inputs, the module prefix is applied even when it is empty,
                // which leaves a leading space.
                byte yy = GetYY(u.Id);
                string moduleName = GetModuleNameByYY(yy);
                signalsComboTemp.Add(new SignalsCombo
                {
                    Id = u.Id,
                    NameCombo = $"{moduleName} TU{u.Number}. - {u.Name}"
                });
            }
        }
        public void AddFLDOutputs(ObservableCollection<SignalsCombo> signalsComboTemp)
        {
            // FL outputs keep their own names and get no module prefix.
            foreach (var fld in FLByteCode.DiscreteOutputSignalProps)
            {
                signalsComboTemp.Add(new SignalsCombo
                {
                    Id = fld.Id,
                    NameCombo = fld.NameCombo
                });
            }
        }

        /// <summary>
        /// The bool argument is ignored, and export needs only the model data, not the UI lists.
        /// </summary>
        private void Model_PrepareToExportConfig(bool obj)
        {
            ReBuildDOForExport();
        }

        private void Model_ParseConfigComplete()
        {
            ReBuildDO();
        }

        /// <summary>
        /// Returns the model's own list, so every removal, addition and sort below edits the model
        /// directly.
        /// </summary>
        public ObservableCollection<DOutput> DOList
        {
            get { return DOutExt.DOutputs; }
        }
        public void ReBuildDO()
        {
            ReBuildDOForView();
        }
        /// <summary>
        /// The order matters. Orphans go before counts are fixed, Numbers are fixed before ids are
        /// reassigned (ids follow Number order), and the list is sorted by the new index before the
        /// groups are built.
        /// </summary>
        private void ReBuildDOForView()
        {
            CheckIDInModelFromConfig();
            CheckIDInConfigFromModel();

            FixNumbersInModules();
            NormalizeDOIdsByModuleOrder();

            SortBySlotIndex();

            RefreshUsedSignalIds();
            UpdateControlList();
            BuildModuleList();
        }

        private void ReBuildDOForExport()
        {
            CheckIDInModelFromConfig();
            CheckIDInConfigFromModel();

            FixNumbersInModules();
            NormalizeDOIdsByModuleOrder();

            SortBySlotIndex();

            RefreshUsedSignalIds();
        }

        /// <summary>
        /// Gives DOs consecutive indices across modules in layout order, base module first.
        /// Example: a base with 2 DOs (UID 0, slot 5) followed by a UID 1 module (slot 16) with 2
        /// DOs gives 0x00000502, 0x00010502, 0x00021002 and 0x00031002.
        /// </summary>
        private void NormalizeDOIdsByModuleOrder()
        {
            ushort idx = 0;

            var startModules = new List<ElritorDINModule>();

            if (ModuleDIN.BaseModule != null)
                startModules.Add(ModuleDIN.BaseModule);

            startModules.AddRange(ModuleDIN.DiscreteModules);
            foreach (var module in startModules)
            {
                if (ElritorDinModuleInfo.GetIOInfo(module.Type).DO > 0)
                {
                    byte moduleYY = GetModuleYY(module);

                    var moduleOutputs = DOList
                        .Where(d => GetZZ(d.SelfId) == 2 && GetYY(d.SelfId) == moduleYY)
                        .OrderBy(d => d.Number)
                        .ThenBy(d => d.SelfId) // если Number одинаковый или 0
                        .ToList();

                    foreach (var o in moduleOutputs)
                    {
                        o.SelfId =
                            ((uint)idx << 16) |
                            ((uint)moduleYY << 8) |
                            0x02; // DO

                        idx++;
                    }
                }
            }
        }
        /// <summary>
        /// Orders by the upper 16 bits only, the index written by NormalizeDOIdsByModuleOrder.
        /// </summary>
        private void SortBySlotIndex()
        {
            var sorted = DOList.OrderBy(d => d.SelfId >> 16 & 0xFFFF).ToList();
            for (int i = 0; i < sorted.Count; i++)
                DOList.Move(DOList.IndexOf(sorted[i]), i);
        }
        /// <summary>
        /// ZZ is the low byte (2 marks a DO) and YY is the second byte, the module slot code.
        /// </summary>
        private byte GetZZ(uint id) => (byte)(id & 0xFF);
        private byte GetYY(uint id) => (byte)((id >> 8) & 0xFF);

        private byte GetModuleNumber(ElritorDINModule module)
        {
            return module.UID;
        }
        /// <summary>
        /// UID 0 maps to slot code 5, and UID n maps to n + 15: UID 1 gives 16 and UID 16 gives 31.
        /// Larger UIDs give codes above 31.
        /// </summary>
        private byte GetModuleYY(ElritorDINModule module)
        {
            byte val = GetModuleNumber(module);
            if (val == 0)
                return 5;

            return (byte)((val - 1) + 16);   // 16..31
        }

        /// <summary>
        /// Removes every DO whose slot code belongs to no module with outputs, while entries of
        /// other types stay. The loop walks backwards so that RemoveAt does not shift items that
        /// are still to be checked.
        /// </summary>
        public void CheckIDInModelFromConfig()
        {
            HashSet<byte> validYY = new HashSet<byte>();

            void AddIfHasDO(ElritorDINModule m)
            {
                if (m == null) return;

                var info = ElritorDinModuleInfo.GetIOInfo(m.Type);
                if (info.DO > 0)
                    validYY.Add(GetModuleYY(m));
            }

            

            AddIfHasDO(ModuleDIN.BaseModule);
            foreach(var m in ModuleDIN.DiscreteModules)
                AddIfHasDO(m);

            for (int i = DOList.Count - 1; i >= 0; i--)
            {
                var d = DOList[i];

                if (GetZZ(d.SelfId) != 2)
                    continue;

                byte yy = GetYY(d.SelfId);

                if (!validYY.Contains(yy))
                {
                    DOList.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Checks the base module first, then the discrete modules; CheckModule skips a null base.
        /// </summary>
        public void CheckIDInConfigFromModel()
        {
            CheckModule(ModuleDIN.BaseModule);

            foreach (var module in ModuleDIN.DiscreteModules)
            {
                CheckModule(module);
            }
        }
        /// <summary>
        /// Makes a module's DO count equal the DO count from ElritorDinModuleInfo. Example: with 6
        /// required and 8 present, the two with the highest Number are removed; with 6 required and
        /// 4 present, two are added.
        /// </summary>
        public void CheckModule(ElritorDINModule module)
        {
            if (module == null) return;
            var info = ElritorDinModuleInfo.GetIOInfo(module.Type);
            if (info.DO <= 0)
                return;

            byte moduleYY = GetModuleYY(module);

            // 1. сколько выходов есть сейчас в конфиге
            var existing = DOList
                .Where(d => GetZZ(d.SelfId) == 2 &&
                            GetYY(d.SelfId) == moduleYY)
                .ToList();

            int required = info.DO;
            int count = existing.Count;

            // 2. если выходов больше, чем должно быть — удаляем лишние
            if (count > required)
            {
                // удаляем с конца
                var toRemove = existing
                    .OrderByDescending(d => d.Number)
                    .ThenByDescending(d => d.SelfId)
                    .Take(count - required)
                    .ToList();

                foreach (var d in toRemove)
                    DOList.Remove(d);

                // после удаления количество фиксировано
                count = required;
            }

            // 3. теперь добавляем недостающие выходы
            int toAdd = required - count;
            if (toAdd <= 0)
                return;

            for (int i = 0; i < toAdd; i++)
            {
                // Each new id is requested from the model with type 2 and the module UID.
                // NormalizeDOIdsByModuleOrder later replaces its index part.
                uint id = model.GetFreeID(2, GetModuleNumber(module)); // DO

                // Number is not set here, and FixNumbersInModules assigns it next. The name counts
                // only the outputs added in this call, so it starts at 1 each time.
                var newDO = new DOutput
                {
                    SelfId = id,
                    IsUsed = 1,
                    Name = $"Выход - {i + 1}"
                };

                DOList.Add(newDO);
            }
        }

        /// <summary>
        /// Renumbers each module's DOs 1..n in their current Number order, keeping list order on
        /// ties: numbers 2, 5, 5 become 1, 2, 3. Unnumbered DOs (Number 0) go after the
        /// numbered ones. Afterwards Update runs on every entry in DOList,
        /// including entries that are not DOs.
        /// </summary>
        public void FixNumbersInModules()
        {
            var list = new List<ElritorDINModule>();

            if (ModuleDIN.BaseModule != null)
                list.Add(ModuleDIN.BaseModule);

            list.AddRange(ModuleDIN.DiscreteModules);
            foreach (var module in list)
            {
                if (ElritorDinModuleInfo.GetIOInfo(module.Type).DO <= 0)
                    continue;

                byte moduleYY = GetModuleYY(module);

                // фильтруем только выходы этого модуля
                var outputs = DOList
                    .Where(d => GetZZ(d.SelfId) == 2 &&
                                GetYY(d.SelfId) == moduleYY)
                    .OrderBy(d => d.Number == 0)
                    .ThenBy(d => d.Number)   // сортировка для перенумерации
                    .ToList();

                ushort u = 1;

                foreach (var d in outputs)
                {
                    d.Number = u;
                    u++;
                }
            }

            // генерация имён
            foreach (var d in DOList)
                d.Update();
        }
        /// <summary>
        /// Groups the DOs per module in layout order. Modules without DOs, or without matching
        /// entries, get no group. Each group holds the model's own DOutput objects, so edits made
        /// in the UI change the model.
        /// </summary>
        public void BuildModuleList()
        {
            ModuleList.Clear();

            var list = new List<ElritorDINModule>();

            if (ModuleDIN.BaseModule != null)
                list.Add(ModuleDIN.BaseModule);

            list.AddRange(ModuleDIN.DiscreteModules);
            foreach (var module in list)
            {
                if (ElritorDinModuleInfo.GetIOInfo(module.Type).DO <= 0)
                    continue;

                byte moduleYY = GetModuleYY(module);

                var moduleOutputs = DOList
                    .Where(d => GetZZ(d.SelfId) == 2 &&
                                GetYY(d.SelfId) == moduleYY)
                    .OrderBy(d => d.Number)
                    .ToList();

                if (moduleOutputs.Count == 0)
                    continue;

                ModuleDO mdo = new ModuleDO
                {
                    NameModule = $"{module.Name} {ElritorDinModuleInfo.GetDescription(module.Type)}",
                };
                foreach (var o in moduleOutputs)
                {
                    mdo.ChildDOutputs.Add(o);
                }
                ModuleList.Add(mdo);
            }
        }
    }
    /// <summary>
    /// One display group: a module caption and that module's outputs.
    /// </summary>
    public class ModuleDO : Notifier
    {
        public ObservableCollection<DOutput> ChildDOutputs { get; set; } = new ObservableCollection<DOutput>();

        private string nameModule;

        public string NameModule
        {
            get { return nameModule; }
            set
            {
                nameModule = value;
                NotifyPropertyChanged("NameModule");
            }
        }

        private bool isNotExpanded;
        public bool IsNotExpanded
        {
            get { return isNotExpanded; }
            set
            {
                isNotExpanded = value;
                NotifyPropertyChanged("IsNotExpanded");
            }
        }
    }

    public class TestDOutputs : Notifier
    {
        public uint Number { get; set; }
        public uint SelfId { get; set; }
        public uint Id { get; set; }
        public byte DefaultValue { get; set; }
        public byte InvalidSignalAction { get; set; }

        public byte IsUsed { get; set; } = 1;

        private string name = "";

        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                NotifyPropertyChanged("Name");
            }
        }

        public bool State
        {
            get { return state; }
            set
            {
                state = value;
                NotifyPropertyChanged("State");
            }
        }
        private bool state;

    }
}
