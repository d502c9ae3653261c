/*
 * Keeps the shared model's digital-input list in step with the installed modules. Each input Id
 * packs three fields: a type byte in bits 0–7 (1 marks a module input), a module code in bits
 * 8–15, and a running number in bits 16–31. ReBuildDI runs on construction, on a rebuild request
 * and before export. It drops inputs of absent modules, trims or fills each module to its input
 * count, numbers inputs 1..n by Id, rewrites Ids in module order, sorts the list and regroups it
 * into ModulesList. Each step relies on the state the step before it leaves.
 */
using Configuration.Sections;
using DeviceConfiguration.Sections;
using ELRITOR.Model;
using ELRITOR.Model.ElritorDIN_Models;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ELRITOR.ModelView.ElritorDINViewModels.SettingsViewModels
{
    public class ModuleDIModelView : Notifier
    {
        /// <summary>
        /// All properties read the singleton model on every access, so they always reflect its
        /// current sections.
        /// </summary>
        public DeviceModel model => DeviceModel.GetInstans();

        public DInpExt DInpExt => model.DInpExt;
        public DOutExt DOutExt => model.DOutExt;
        public AOutExt AOutExt => model.AOutExt;
        public Configuration.Sections.ModuleDIN ModuleDIN => model.ModuleDIN;

        /// <summary>
        /// Points at the model's own collection. Every add, remove and Id rewrite below changes the
        /// shared configuration directly.
        /// </summary>
        public ObservableCollection<DInput> DIList => DInpExt.DInputs;

        /// <summary>
        /// Grouped view rebuilt by BuildModuleList. It holds the same DInput instances as DIList,
        /// not copies.
        /// </summary>
        public ObservableCollection<ModuleDI> ModulesList { get; set; } = new ObservableCollection<ModuleDI>();

        public ModuleDIModelView()
        {
            // Подписка на события
            model.ParseConfigComplete += Model_ParseConfigComplete;
            model.PrepareToExportConfig += Model_PrepareToExportConfig;
            model.NeedRebuildSetting += Model_NeedRebuildSetting;

            ReBuildDI();
        }

        private void Model_NeedRebuildSetting()
        {
            ReBuildDI();
        }

        /// <summary>
        /// The order matters. Numbering must follow the trim and fill so Number runs 1..n per
        /// module, and Id normalisation orders by those Numbers. Sorting and grouping need the
        /// final Ids.
        /// </summary>
        public void ReBuildDI()
        {
            CheckIDInModelFromConfig();
            CheckIDInConfigFromModel();
            FixNumbersInModules();
            NormalizeDIIdsByModuleOrder();
            SortBySlotIndex();
            BuildModuleList();
        }

        /// <summary>
        /// Assigns Ids from one counter that runs across modules, base module first, keeping each
        /// module's Number order. Example: a base module with 2 inputs gets 0x00000501 and
        /// 0x00010501. The next module with UID 1 continues at 0x00021001. Only changed Ids enter
        /// the old-to-new map.
        /// </summary>
        private void NormalizeDIIdsByModuleOrder()
        {
            Dictionary<uint, uint> oldToNewId = new Dictionary<uint, uint>();
            ushort globalNumber = 0;
            
            List<ElritorDINModule> orderedModules = new List<ElritorDINModule>();
            if (ModuleDIN.BaseModule != null)
                orderedModules.Add(ModuleDIN.BaseModule);
            orderedModules.AddRange(ModuleDIN.DiscreteModules);

            foreach (ElritorDINModule module in orderedModules)
            {
                var moduleInfo = ElritorDinModuleInfo.GetIOInfo(module.Type);
                if (moduleInfo.DI <= 0)
                    continue;

                byte yy = GetModuleYY(module);
                var diInModule = DIList
                    .Where(d => GetZZ(d.Id) == 1 && GetYY(d.Id) == yy)
                    .OrderBy(d => d.Number)
                    .ThenBy(d => d.Id)
                    .ToList();

                foreach (DInput di in diInModule)
                {
                    uint oldId = di.Id;
                    // Number goes to bits 16–31, module code to bits 8–15, and type 1 to the low
                    // byte.
                    uint newId = (uint)(globalNumber << 16) | ((uint)yy << 8) | 1u;
                    
                    if (oldId != newId)
                    {
                        di.Id = newId;
                        oldToNewId[oldId] = newId;
                    }

                    globalNumber++;
                }
            }

            // Обновляем ID в DO и AO
            if (oldToNewId.Count > 0)
            {
                // Обновляем ID для всех DO
                ObservableCollection<DOutput> allDO = DOutExt.DOutputs;
                // Outputs whose Id equals a rewritten input Id are given the new Id, so they keep
                // pointing at the same input.
                foreach (DOutput doItem in allDO)
                {
                    if (oldToNewId.TryGetValue(doItem.Id, out uint newDoId))
                        doItem.Id = newDoId;
                }

                // Обновляем ID для всех AO
                ObservableCollection<AOutput> allAO = AOutExt.AOutputs;
                foreach (AOutput aoItem in allAO)
                {
                    if (oldToNewId.TryGetValue(aoItem.Id, out uint newAoId))
                        aoItem.Id = newAoId;
                }
            }
        }

        /// <summary>
        /// Rebuilds the list in place rather than replacing it, so bindings to the shared
        /// collection keep working. OrderBy is stable, so equal keys keep their current order.
        /// </summary>
        private void SortBySlotIndex()
        {
            List<DInput> sortedList = DIList.OrderBy(d => (d.Id >> 16) & 0xFFFF).ToList();
            DIList.Clear();
            foreach (DInput di in sortedList)
                DIList.Add(di);
        }

        private byte GetZZ(uint id) => (byte)(id & 0xFF);
        private byte GetYY(uint id) => (byte)((id >> 8) & 0xFF);


        private byte GetModuleNumber(ElritorDINModule module) => module.UID;
        /// <summary>
        /// The base module (UID 0) maps to 0x05, and UID n maps to 0x10 + n − 1. For example, UID 3
        /// gives 0x12.
        /// </summary>
        private byte GetModuleYY(ElritorDINModule module)
        {
            byte uid = GetModuleNumber(module);
            return uid == 0 ? (byte)0x05 : (byte)((uid - 1) + 0x10);
        }
        public void CheckIDInConfigFromModel()
        {
            CheckModule(ModuleDIN.BaseModule);
            foreach (ElritorDINModule module in ModuleDIN.DiscreteModules)
                CheckModule(module);
        }

        /// <summary>
        /// Brings one module to exactly its catalogue input count. Excess inputs are removed from
        /// the highest Number down. Missing ones are appended with an Id from model.GetFreeID and
        /// named after the count already present, so a module holding 2 of 4 gets "Вход - 3" and
        /// "Вход - 4".
        /// </summary>
        public void CheckModule(ElritorDINModule module)
        {
            if (module == null)
                return;

            ModuleIOInfo moduleInfo = ElritorDinModuleInfo.GetIOInfo(module.Type);
            if (moduleInfo.DI <= 0)
                return;
            
            byte yy = GetModuleYY(module);
            List<DInput> diInModule = DIList
                .Where(d => GetZZ(d.Id) == 1 && GetYY(d.Id) == yy)
                .ToList();

            int targetCount = moduleInfo.DI;
            int currentCount =  diInModule.Count;
             
            if (currentCount > targetCount)
            {
                List<DInput> toRemove = diInModule
                    .OrderByDescending(d => d.Number)
                    .ThenByDescending(d => d.Id)
                    .Take(currentCount - targetCount)
                    .ToList();
                foreach (DInput di in toRemove)
                    DIList.Remove(di);
                currentCount = targetCount;
            }
            int needToAdd = targetCount - currentCount;
            if (needToAdd <= 0)
                return;
            for (int i = 0; i < needToAdd; i++)
            {
                // Генерируем свободный ID
                uint newId = model.GetFreeID(1, GetModuleNumber(module));
                
                DInput newDi = new DInput
                {
                    Id = newId,
                    IsUsed = 1,
                    Name = $"Вход - {currentCount + i + 1}"
                };
                DIList.Add(newDi);
            }
        }
        /// <summary>
        /// Removes module inputs whose module code belongs to no installed module that has inputs.
        /// Entries with another type byte are left alone.
        /// </summary>
        public void CheckIDInModelFromConfig()
        {
            HashSet<byte> validYY = new HashSet<byte>();
            void AddIfHasDI(ElritorDINModule m)
            {
                if (m == null)
                    return;
                ModuleIOInfo info = ElritorDinModuleInfo.GetIOInfo(m.Type);
                if (info.DI > 0)
                    validYY.Add(GetModuleYY(m));
            }

            AddIfHasDI(ModuleDIN.BaseModule);
            foreach (ElritorDINModule dm in ModuleDIN.DiscreteModules)
                AddIfHasDI(dm);
            // The loop runs backwards so RemoveAt does not shift items that have not been checked
            // yet.
            for (int i = DIList.Count - 1; i >= 0; i--)
            {
                DInput di = DIList[i];
                if (GetZZ(di.Id) != 1)
                    continue;

                byte yy = GetYY(di.Id);
                if (!validYY.Contains(yy))
                    DIList.RemoveAt(i);
            }
        }
        /// <summary>
        /// Numbers each module's inputs 1..n in ascending Id order, then calls UpdateDInp on every
        /// input, including those of other types.
        /// </summary>
        public void FixNumbersInModules()
        {
            List<ElritorDINModule> modules = new List<ElritorDINModule>();
            if (ModuleDIN.BaseModule != null)
                modules.Add(ModuleDIN.BaseModule);
            modules.AddRange(ModuleDIN.DiscreteModules);

            foreach (ElritorDINModule module in modules)
            {
           
                if (ElritorDinModuleInfo.GetIOInfo(module.Type).DI <= 0)
                    continue;

                byte yy = GetModuleYY(module);
                List<DInput> diInModule = DIList
                    .Where(d => GetZZ(d.Id) == 1 && GetYY(d.Id) == yy)
                    .OrderBy(d => d.Id)
                    .ToList();

                ushort number = 1;
                foreach (DInput di in diInModule)
                {
                    di.Number = number;
                    number++;
                }
            }

            foreach (DInput di in DIList)
                di.UpdateDInp();
        }

        /// <summary>
        /// Modules without inputs, or whose inputs are all missing from DIList, get no group.
        /// </summary>
        public void BuildModuleList()
        {
            ModulesList.Clear();

            List<ElritorDINModule> modules = new List<ElritorDINModule>();
            if (ModuleDIN.BaseModule != null)
                modules.Add(ModuleDIN.BaseModule);
            modules.AddRange(ModuleDIN.DiscreteModules);

            foreach (ElritorDINModule module in modules)
            {
                if (ElritorDinModuleInfo.GetIOInfo(module.Type).DI <= 0)
                    continue;

                byte yy = GetModuleYY(module);
                List<DInput> diInModule = DIList
                    .Where(d => GetZZ(d.Id) == 1 && GetYY(d.Id) == yy)
                    .OrderBy(d => d.Number)
                    .ToList();

                if (diInModule.Count == 0)
                    continue;

                ModuleDI moduleItem = new ModuleDI
                {
                    NameModule = module.Name + " " + ElritorDinModuleInfo.GetDescription(module.Type),
                };

                foreach (DInput di in diInModule)
                    moduleItem.ChildDInputs.Add(di);

                ModulesList.Add(moduleItem);
            }
        }



        private void Model_PrepareToExportConfig(bool obj)
        {
            ReBuildDI();
        }

        private void Model_ParseConfigComplete()
        {
            // A null property name asks bindings to refresh every property after a new
            // configuration is parsed.
            NotifyPropertyChanged(null);
        }




    }

    public class ModuleDI : Notifier
    {
        private string nameModule;
        private bool isNotExpanded;

        public string NameModule { get => nameModule; set { nameModule = value; NotifyPropertyChanged(nameof(NameModule)); } }
        public ObservableCollection<DInput> ChildDInputs { get; set; } = new ObservableCollection<DInput>();
        public bool IsNotExpanded { get => isNotExpanded; set { isNotExpanded = value; NotifyPropertyChanged(nameof(IsNotExpanded)); } }
    }

    public class TestDInputs : Notifier
    {
        public ushort Number { get; set; }
        public uint Id { get; set; }

        private string name = "";
        private bool state = false;

        public byte IsUsed { get; set; } = 0x01;

        /// <summary>
        /// Shows Number offset by 16 in hex, so Number 3 gives "0x13".
        /// </summary>
        public string AddressNum => string.Format("0x{0:X}", Number + 16);
        public string Name { get => name; set { name = value; NotifyPropertyChanged(nameof(Name)); } }
        public string NameCombo => string.Format("DI{0}. {1}", Number, Name);
        public bool State { get => state; set { state = value; NotifyPropertyChanged(nameof(State)); } }
        public ushort Tresp { get; set; }
        public ushort Treturn { get; set; }
        public byte ActionCode { get; set; }
        /// <summary>
        /// Both second-based properties convert milliseconds. The setter truncates, so 1.2345 s is
        /// stored as 1234 ms.
        /// </summary>
        public double TrespSeconds { get { return Tresp / 1000.0; } set { Tresp = (ushort)(value * 1000); NotifyPropertyChanged(nameof(TrespSeconds)); } }
        public double TreturnSeconds { get { return Treturn / 1000.0; } set { Treturn = (ushort)(value * 1000); NotifyPropertyChanged(nameof(TreturnSeconds)); } }
    }

}
