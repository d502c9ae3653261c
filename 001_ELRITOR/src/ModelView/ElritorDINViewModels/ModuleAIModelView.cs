/*
 * Keeps the model's analog-input list in step with the installed base and expansion modules, and
 * groups the inputs per module for display. An input Id packs a running index in bits 16–31, a
 * module code (YY) in bits 8–15 and a kind code in bits 0–7. Kind 7 marks an analog input, and
 * only kind-7 entries are changed. Every rebuild runs one fixed chain: drop inputs of absent
 * modules, trim or top up each module to its AI count, number inputs per module, repack the
 * running index in module order while retargeting outputs, sort, then regroup. The list is the
 * model's own collection, so every step edits it in place.
 */
namespace ELRITOR.ModelView.ElritorDINViewModels
{
    using Configuration.Sections;
    using DeviceConfiguration.Sections;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using ELRITOR.Model;
    using ELRITOR.Model.ElritorDIN_Models;
 

    public class ModuleAIModelView : Notifier
	{
		/// <summary>
		/// Each access calls DeviceModel.GetInstans(), and all the section properties below read
		/// through it instead of keeping a reference.
		/// </summary>
		private DeviceModel model => DeviceModel.GetInstans();

        public Configuration.Sections.ModuleDIN ModuleDIN => model.ModuleDIN;
        public DeviceConfiguration.Sections.AInpExt AInpExt => model.AInpExt;
        public DeviceConfiguration.Sections.DOutExt DOutExt => model.DOutExt;
        public DeviceConfiguration.Sections.AOutExt AOutExt => model.AOutExt;

        /// <summary>
        /// This is the same collection instance as the model's input section, so edits made here
        /// change the configuration itself.
        /// </summary>
        public ObservableCollection<AInput> AIList => AInpExt.AInputs;
        public ObservableCollection<ModuleAI> ModuleAIList
        {
            get => moduleAIList; set
            {
                moduleAIList = value;
                NotifyPropertyChanged("ModuleAIList");
            }
        }
        private ObservableCollection<ModuleAI> moduleAIList = new ObservableCollection<ModuleAI>();


		public ModuleAIModelView()
		{

            // All three model events lead to the same rebuild, and one rebuild runs at once so the
            // groups exist before any event fires.
            model.ParseConfigComplete += Model_ParseConfigComplete;
            model.PrepareToExportConfig += Model_PrepareToExportConfig;
            model.NeedRebuildSetting += Model_NeedRebuildSetting;
            ReBuildAI();
        }

        private void Model_NeedRebuildSetting()
        {
            ReBuildAI();
        }
        private void Model_PrepareToExportConfig(bool obj)
        {
            //Если была переделанная настройка выгрузки данных то надо перезаполнить данные 
            //внутри входов
            ReBuildAI();
        }
        private void Model_ParseConfigComplete()
        {
            ReBuildAI();
        }

     
        public void ReBuildAI()
        {
            // The order matters. The two checks settle which inputs exist before any numbering.
            // FixNumbersInModules sets Number from the current Id order, and
            // NormalizeAIIdsByModuleOrder then assigns Ids from that Number, so swapping them
            // would renumber by stale Numbers. BuildModuleList reads the finished list, so it runs
            // last.
            CheckIDInModelFromConfig();
            CheckIDInConfigFromModel();
            FixNumbersInModules();
            NormalizeAIIdsByModuleOrder();
            SortBySlotIndex();
            BuildModuleList();

        }

        /// <summary>
        /// Перенумеровывает индексы аналоговых входов SSSSZZYY: SSSS — порядковый номер входа (0-based)
        /// по порядку модулей (главный → расширители по Location), ZZ и YY не меняются.
        /// Ссылки в DOut/AOut (ASignal) обновляются на новые индексы.
        /// </summary>
        private void NormalizeAIIdsByModuleOrder()
        {
            Dictionary<uint, uint> oldToNew = new Dictionary<uint, uint>();
            // The running index is shared by all modules: the base module's inputs take 0..n-1 and
            // each expansion module continues from there.
            ushort previousAnalogUsed =  0;



            // The base module comes first, then AnalogModules in list order, and this order
            // decides each module's index range.
            List<ElritorDINModule> orderedModules = new List<ElritorDINModule>();
            if (ModuleDIN.BaseModule != null)
                orderedModules.Add(ModuleDIN.BaseModule);
            orderedModules.AddRange(ModuleDIN.AnalogModules);

            foreach (ElritorDINModule module in orderedModules)
            {
                ModuleIOInfo mod = ElritorDinModuleInfo.GetIOInfo(module.Type);


                if (mod.AI <= 0)
                    continue;

                byte yy = GetModuleYY(module);

                // Ties on Number fall back to the old Id, so the order is deterministic.
                var forNumber = AIList.Where(a => GetZZ(a.Id) == 7 && GetYY(a.Id) == yy)
                    .OrderBy(a => a.Number)
                    .ThenBy(a => a.Id)
                    .ToList();
 


                foreach (AInput a in forNumber)
                {
                    uint oldId = a.Id;

                    // Example: the third input overall (index 2) on the module with YY 16 gives
                    // (2<<16)|(16<<8)|7 = 135175.
                    uint newId = ((uint)previousAnalogUsed << 16) | ((uint)yy << 8) | 7u;

                    // Only changed Ids are recorded, and the map is keyed by old Id, so each
                    // output needs one lookup.
                    if (oldId != newId)
                { 
                        a.Id = newId;
                        oldToNew[oldId] = newId;
                    }
                    previousAnalogUsed++;
                }
            }

            // Nothing moved, so the outputs need no rewrite.
            if (oldToNew.Count == 0)
                 return;

            // An output whose Id equals an old input Id takes that input's new Id, and outputs
            // that match no renumbered input keep theirs.
            foreach (DOutput o in DOutExt.DOutputs)
            {
                if (oldToNew.TryGetValue(o.Id, out uint newId))
               {
                    o.Id = newId;
                }
            }
            foreach (AOutput o in AOutExt.AOutputs)
            {
                if (oldToNew.TryGetValue(o.Id, out uint newId))
                {
                    o.Id = newId;
                }
            }
        }

        /// <summary>
        /// Сортировка входов по индексу с учетом номера устройства расширения
        /// </summary>
        private void SortBySlotIndex()
        {
            // Сортируем по индексу (Id), чтобы входы шли от главного модуля к расширителям
            var sortedInputs = AIList
                .OrderBy(a => ((a.Id >> 16) & 0xFFFFu))
                .ToList();
            
            // Clearing and refilling, instead of assigning a new collection, keeps views bound to
            // AIList attached. OrderBy is stable, so inputs with equal indexes keep their earlier
            // relative order.
            AIList.Clear();
            foreach (AInput input in sortedInputs)
            {
                AIList.Add(input);
            }
        }

        /// <summary>
        /// The low byte is the kind code, which is 7 for analog inputs.
        /// </summary>
        private byte  GetZZ(uint id) => (byte)(id & 0xFF);
        /// <summary>
        /// The second byte is the module code produced by GetModuleYY.
        /// </summary>
        private byte  GetYY(uint id) => (byte)((id >> 8) & 0xFF);

        private byte GetModuleNumber(ElritorDINModule module)
        {
            return module.UID;
        }

        /// <summary>
        /// Получить номер модуля для аналоговых входов (YY).
        /// Главный модуль: YY=5, расширители: YY=16 и далее.
        /// </summary>
        private byte GetModuleYY(ElritorDINModule module)
        {
            byte uid = GetModuleNumber(module);
            // Example: UID 0 gives 5, UID 1 gives 16 and UID 3 gives 18.
            return uid == 0 ? (byte)5 : (byte)(uid - 1 + 16);
        }


        /// <summary>
        /// Проверяем входы на соответствие конфигурации модулей что бы исключить ошибки при добавлении 
        /// новых входов (например при добавлении нового модуля с входами, старые входы новых модулей
        /// могут быть с неправильными параметрами)
        /// </summary>
        public void CheckIDInModelFromConfig()
        {
            // Собираем YY модулей с аналоговыми входами
            var validYY = new HashSet<byte>();
            
            // Modules without analog inputs add no YY, so their leftover inputs are removed below,
            // and a null base module is skipped.
            void AddIfHasAI(ElritorDINModule m)
            {
            if (m == null)
                return;
                ModuleIOInfo mod = ElritorDinModuleInfo.GetIOInfo(m.Type);
                if (mod.AI > 0)
                {
                    validYY.Add(GetModuleYY(m));
                }
            }

            AddIfHasAI(ModuleDIN.BaseModule);
            foreach (ElritorDINModule m in ModuleDIN.AnalogModules)
            {
                AddIfHasAI(m);
            }

            // Удаляем входы с YY, которого нет среди модулей с AI
            for (int i = AIList.Count - 1; i >= 0; i--)
            {
                // Walking backward stops RemoveAt from shifting entries that have not been visited
                // yet.
                AInput input = AIList[i];
                // Entries of other kinds are left untouched.
                if (GetZZ(input.Id) != 7)
                    continue;

                byte instanceId = GetYY(input.Id);
                if (!validYY.Contains(instanceId))
                {
                    AIList.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Проверяет что бы аналоговых входов на модуле было столько сколько есть фактически.
        ///Нужно для того если в старом проекте было много входов а в новом модуле их меньше чем в старом, то
        ///на последний модуль добавятся новые входы из общего списка полученного от модели.
        /// </summary>
        public void CheckIDInConfigFromModel()
        {
            // The base module is checked first, and CheckModule itself returns on null.
            CheckModule(ModuleDIN.BaseModule);

            foreach (ElritorDINModule exportModule in ModuleDIN.AnalogModules)
            {
                CheckModule(exportModule);
            }
        }
		public void CheckModule(ElritorDINModule module)
		{
			if (module == null)
				return;

            ModuleIOInfo iOInfo = ElritorDinModuleInfo.GetIOInfo(module.Type);

            if (iOInfo.AI <= 0)
				return;

            byte instanceId = GetModuleYY(module);

            var analogsByModule = AIList.Where(a => GetZZ(a.Id) == 7 && GetYY(a.Id) == instanceId).ToList();
            int maximum = iOInfo.AI;
			int modeAnalogInputsCount = analogsByModule.Count;

			if (modeAnalogInputsCount > maximum)
			{
                // Surplus inputs go from the highest Number down, with ties broken by the highest
                // Id, so the lowest-numbered inputs survive. Example: six inputs on a four-AI
                // module lose the two with the largest Number.
                foreach (AInput input in  analogsByModule.OrderByDescending(a => a.Number).ThenByDescending(a => a.Id).Take(modeAnalogInputsCount - maximum).ToList())
                    AIList.Remove(input);
				modeAnalogInputsCount = maximum;
			}
			
			// After trimming, delta is never negative, and it is positive only when the module has
			// fewer inputs than its AI count.
			int delta = maximum - modeAnalogInputsCount;
			if (delta <= 0)
				return;

			for (int i = 0; i < delta; i++)
			{
                // Each new input gets a fresh Id from the model for kind 7, and its name continues
                // the existing count: two existing inputs on a four-AI module yield Вход - 3 and
                // Вход - 4.
                uint id = model.GetFreeID(7, GetModuleNumber(module));
                var input = new AInput
                {
                    Id = id,
                    IsUsed = 1,
                    Name = string.Format("Вход - {0}", analogsByModule.Count + i + 1)
                };
                
                AIList.Add(input);
            }
        }

        /// <summary>
        /// Проверяет установлены ли правильные номера у аналоговых входов
        /// </summary>
        public void FixNumbersInModules()
        {
            List<ElritorDINModule> allModules = new List<ElritorDINModule>();
            if (ModuleDIN.BaseModule != null)
                allModules.Add(ModuleDIN.BaseModule);
            allModules.AddRange(ModuleDIN.AnalogModules);

            // Внутри каждого модуля присваиваем Number по порядку индекса входа, начиная с 1
            foreach (ElritorDINModule module in allModules)
            {
                ModuleIOInfo mod = ElritorDinModuleInfo.GetIOInfo(module.Type);
                if (mod.AI <= 0)
                    continue;

                byte instanceId = GetModuleYY(module);
                // Sorting by the current Id keeps each input's relative place within its module,
                // and newly added inputs fall wherever their Id sorts.
                List<AInput> inputs = AIList
                    .Where(a => GetZZ(a.Id) == 7 && GetYY(a.Id) == instanceId)
                    .OrderBy(a => a.Id)
                    .ToList();

                // Numbers restart at 1 for every module.
                ushort currentNumber = 1;
                foreach (AInput input in inputs)
                {
                    input.Number = currentNumber;
                    currentNumber++;
                }
            }

            // Обновляем индексы в моделях
            foreach (AInput input in AIList)
            {
                // This runs for every input in the list, including any not numbered above.
                input.Update();
            }
        }
 

		public void BuildModuleList()
		{
			// The existing collection is cleared in place, so the ModuleAIList setter and its
			// notification are not used here.
			this.ModuleAIList.Clear();
            var moduleList = new List<ElritorDINModule>();
			if (ModuleDIN.BaseModule != null)
				moduleList.Add(ModuleDIN.BaseModule);
            moduleList.AddRange(ModuleDIN.AnalogModules);

            foreach (ElritorDINModule module in moduleList)
			{
                ModuleIOInfo mod = ElritorDinModuleInfo.GetIOInfo(module.Type);
                if (mod.AI > 0)
				{
                    byte instanceId = GetModuleYY(module);
                    List<AInput> inputs = AIList
                        .Where(a => GetZZ(a.Id) == 7 && GetYY(a.Id) == instanceId)
                        .OrderBy(a => a.Number)
                        .ToList();

                    // A module with an AI count but no matching inputs gets no group.
                    if (inputs.Count > 0)
                    {
                        var moduleAI = new ModuleAI(module)
                        {
                            NameModule = module.Name + " " + ElritorDinModuleInfo.GetDescription(module.Type)
                        };

                        if (Is4Ai4AoModuleType(module.Type))
                        {
                            // Для 4AI4AO тип входа берется из set-пойнтов 1 и 2 по порядковому номеру модуля.
                            if (module.Order == 1 || module.Order == 2)
                            {
                                // Order 1 or 2 picks the set-point with the same Id. If none
                                // exists, null is passed and the input-type field stays hidden.
                                var setPoint = model.Settings.SetPoints.FirstOrDefault(p => p.Id == module.Order);
                                moduleAI.SetInputTypeSetPoint(setPoint);
                            }
                        }

                        foreach (var input in inputs)
                        {
                            moduleAI.ChildAInputs.Add(input);
                        }

                        ModuleAIList.Add(moduleAI);
                    }
                }
            }
        }

        /// <summary>
        /// This is the same type test that ModuleAI.Is4Ai4AoModule applies to its module.
        /// </summary>
        private static bool Is4Ai4AoModuleType(ModuleType type)
        {
            return type == ModuleType.Analog_4AI4AO || type == ModuleType.Analog_4AI4AO_KIS;
        }

  

    }

}
