/*
 * A WPF view model for editing an IEC 61850 server configuration held by the DeviceModel
 * singleton. It deserializes the CID bytes into an SCL object and builds a
 * NodeLD/NodeLN/NodeDO/NodeData tree under LDDevices. It keeps the selected data set's FCDA list
 * in step with the tree's checkboxes. Tree edits clone nodes from a template set. On export the
 * tree drops stale FCDA, is written back into SCL and serialized as CID bytes, a CFG text is
 * generated, and everything is reloaded and optionally validated. The isTreeCheckedByDataSet flag
 * blocks data set rebuilding while the tree is being set up.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;
using ELRITOR.Command;
using ELRITOR.Model;
using ELRITOR.Model.CidParse;
using ELRITOR.Model.CidParse.Nodes;
using NLog;
using ELRITOR.Model.HibiscusModels;
using System.Windows.Media;
using DeviceConfiguration.Sections;
using ELRITOR.Dialogs;
using System.Windows.Controls;
using System.Windows.Forms;

namespace ELRITOR.ModelView.ElritorViewModels
{
    /// <summary>
    /// Derives from Notifier; bindable setters below raise NotifyPropertyChanged with their own
    /// name, and NotifyPropertyChanged(null) is used after reloads to refresh every binding at
    /// once.
    /// </summary>
    public class Settings61850ModelView : Notifier
    {
        #region Настройки сервера МЭК-61850

        #region bindings

        /// <summary>
        /// Ссылка на модель для лога
        /// </summary>
        private readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Ссылка на модель данных устройства
        /// </summary>
        public DeviceModel model => DeviceModel.GetInstans();

        /// <summary>
        /// Ссылка на конфигурацию МЭК-61850
        /// </summary>
        public Configuration.Sections.Iec61850Cid Iec61850Cid => model.Iec61850Cid;

        /// <summary>
        /// Ссылка на конфигурацию МЭК-61850
        /// </summary>
        public Configuration.Sections.Iec61850Cfg Iec61850Cfg => model.Iec61850Cfg;

        /// <summary>
        /// Список режимов работы (Beh)
        /// </summary>
        public List<TypeAndValue> BehaviourModeKind { get; } = new List<TypeAndValue>()
        {
            new TypeAndValue() {DisplayName = "on", Value = 1},
            new TypeAndValue() {DisplayName = "blocked", Value = 2},
            new TypeAndValue() {DisplayName = "test", Value = 3},
            new TypeAndValue() {DisplayName = "test/blocked", Value = 4},
            new TypeAndValue() {DisplayName = "off", Value = 5}
        };

        /// <summary>
        /// PickedSignal
        /// </summary>
        private ObservableCollection<PickedSignal> signals;

        /// <summary>
        /// NavigationGroup
        /// </summary>
        private ObservableCollection<NavigationGroup> navGroup;

        /// <summary>
        /// DataSetTab
        /// </summary>
        private ObservableCollection<DataSetTab> datasets;

        /// <summary>
        /// Signals
        /// </summary>
        private ObservableCollection<Signals> signalSources;

        /// <summary>
        /// Report
        /// </summary>
        private ObservableCollection<ReportsList> reports;

        /// <summary>
        /// GooseReport
        /// </summary>
        private ObservableCollection<GooseReportList> gooseReports;

        /// <summary>
        /// CommonSetup
        /// </summary>
        private CommonSetupServer61850 commonSetup;

        /// <summary>
        ///Iec61850State
        /// </summary>
        private Iec61850State iec61850State;
        /// <summary>
        /// Шаблон нодов с доступными для использования логическими устройствами
        /// </summary>
        private CidNodeTemplates _cidNodeTemplates = new();
        /// <summary>
        /// SCL верхний ноуд
        /// </summary>
        private SCL _SCL;
        /// <summary>
        /// Коллекция нодов с DO для отображения в таблице отборных сигналов
        /// </summary>
        public List<NodeBase> listDOData = new();
        #endregion

        #region overriden
        /// <summary>
        /// The collection properties are replaced as whole collections; the setters do not compare
        /// old and new values, so assigning the same instance still raises the change.
        /// </summary>
        public ObservableCollection<PickedSignal> Signals
        {
            get => signals;
            set
            {
                signals = value;
                NotifyPropertyChanged("Signals");
            }
        }
        public ObservableCollection<NavigationGroup> NavGroup
        {
            get => navGroup;
            set
            {
                navGroup = value;
                NotifyPropertyChanged("NavGroup");
            }
        }
        public ObservableCollection<DataSetTab> Datasets
        {
            get => datasets;
            set
            {
                datasets = value;
                NotifyPropertyChanged("Datasets");
            }
        }
        public ObservableCollection<Signals> SignalSources
        {
            get => signalSources;
            set
            {
                signalSources = value;
                NotifyPropertyChanged("SignalSources");
            }
        }
        public ObservableCollection<ReportsList> Reports
        {
            get => reports;
            set
            {
                reports = value;
                NotifyPropertyChanged("Reports");
            }
        }
        public ObservableCollection<GooseReportList> GooseReports
        {
            get => gooseReports;
            set
            {
                gooseReports = value;
                NotifyPropertyChanged("GooseReports");
            }
        }
        public CommonSetupServer61850 CommonSetup
        {
            get => commonSetup;
            set
            {
                commonSetup = value;
                NotifyPropertyChanged("CommonSetup");
            }
        }

        /// <summary>
        /// Состояния из CID файла
        /// </summary>
        public Iec61850State Iec61850State
        {
            get => iec61850State;
            set
            {
                iec61850State = value;
                NotifyPropertyChanged("Iec61850State");
                // Besides its own name, the setter raises changes for Ied and ChildNotes, so
                // bindings reading those names refresh whenever InitCidServer61850 assigns a new
                // state.
                NotifyPropertyChanged("Ied");
                NotifyPropertyChanged("ChildNotes");
            }
        }

        /// <summary>
        /// SCL верхний ноуд
        /// </summary>
        public SCL SCL
        {
            get => _SCL;
            set
            {
                // SCL is the object that DownloadCidFileCommandExecuted and
                // Model_PrepareToExportConfig serialize and that GenerateTreeFromSCL reads; it is
                // replaced on each successful InitCidServer61850.
                _SCL = value;
                NotifyPropertyChanged("SCL");
            }
        }
        /// <summary>
        /// Коллекция нодов (логических устройств МЭК-61850)
        /// </summary>
        public NodeBase LDDevices { get; set; } = new NodeBase("");
        #endregion
        #endregion
        /// <summary>
        /// Ctor
        /// </summary>
        public Settings61850ModelView()
        {
            #region Commands
           
            // Both add-LD commands share the 64-LD limit in their can-execute checks;
            // AddDataSetCommand has no can-execute check and reads SelectedLogicalDevice, which
            // Model_ParseConfigComplete sets only when at least one LD exists.
            AddNewLogicalDevice = new LambdaCommand(OnAddNewLogicalDeviceCommandExecuted, CanAddNewLogicalDeviceCommandExecuted);
            AddNewLogicalByProfileDevice = new LambdaCommand(OnAddNewLogicalByProfileDeviceCommandExecuted, CanAddNewLogicalByProfileDeviceCommandExecuted);
            AddDataSetCommand = new LambdaCommand(OnAddDataSetCommandExecuted);
            // Export requests from the model run Model_PrepareToExportConfig, which writes the
            // tree back into the model's CID and CFG bytes.
            model.PrepareToExportConfig += Model_PrepareToExportConfig;
            DownloadCidFileCommand = new LambdaCommand(DownloadCidFileCommandExecuted);
            ExpandTreeViewCommand = new LambdaCommand(OnExpandTreeViewCommandExecuted);
            #endregion
            #region Инит
            // Subscribing and then calling the handler once loads the configuration the model
            // already holds, and reloads it after each later parse.
            model.ParseConfigComplete += Model_ParseConfigComplete;
            Model_ParseConfigComplete();
            #endregion
        }

        /// <summary>
        /// Парсинг cfg файла
        /// </summary>
        private void ParseCfg()
        {
            // The CFG text is applied through a generator built over the current SCL and
            // LDDevices, so it needs the finished tree; Model_ParseConfigComplete calls it after
            // GenerateTreeFromSCL and InitNodes.
            CfgModelGenerator cfgParser = new(SCL, LDDevices);
            // With no CFG bytes the parse is skipped and the tree is left as the CID produced it.
            if (model.Iec61850Cfg.FileData != null)
            {
                // The bytes are decoded as UTF-8, the same encoding GenerateCFGFile uses when it
                // stores the generated text.
                string cfgFileAsText = System.Text.Encoding.UTF8.GetString(model.Iec61850Cfg.FileData);
                cfgParser.ParseCFG(cfgFileAsText);
            }
        }
        #region Commands

        #region Скачивание cid файла
        public ICommand DownloadCidFileCommand { get; set; }
        private  void DownloadCidFileCommandExecuted(object p)
        {
            // The tree is written back into SCL first, so the saved file reflects current edits;
            // unlike the export path, stale FCDA are not removed here and Iec61850Cid.FileData is
            // left unchanged.
            _cidNodeTemplates.RebuildDevicesAndTemplates(LDDevices, SCL);
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(SCL));
            byte[] buffer;
            using (MemoryStream memoryStream = new MemoryStream())
            {
                xmlSerializer.Serialize(memoryStream, SCL);
                buffer = memoryStream.ToArray();
            }
            // If the dialog is cancelled nothing is written, but SCL has already been rebuilt
            // above.
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "CID files (*.cid)|*.cid|All files (*.*)|*.*";
            saveFileDialog.FileName = "ExtensionCid61850.cid";
            if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // FileMode.Create overwrites an existing file of the chosen name.
                using (FileStream fs = new FileStream(saveFileDialog.FileName, FileMode.Create))
                {
                    fs.Write(buffer, 0, buffer.Length);
                }
            }
        }
        #endregion
        private void Model_ParseConfigComplete()
        {
            // Order matters: SCL and Iec61850State come from the CID bytes, the tree is built from
            // SCL, InitNodes subscribes the new nodes, and only then is the first LD selected and
            // the CFG applied to the finished tree.
            InitCidServer61850();

            GenerateTreeFromSCL();
            InitNodes();
            // With no logical devices SelectedLogicalDevice keeps its previous value.
            if (LDDevices.ChildNodes.Count > 0)
            {
                SelectedLogicalDevice = (NodeLD)LDDevices.ChildNodes[0];
            }
            ParseCfg();
            // A null property name refreshes every binding on this view model.
            NotifyPropertyChanged(null);
        }

        private void Model_PrepareToExportConfig(bool isNeedValidate)
        {
            // Stale FCDA are removed before the tree is written, so the CID does not reference LNs
            // or DOs that were deleted or excluded with IsNeedToFile.
            CheckDataSetActual();
            _cidNodeTemplates.RebuildDevicesAndTemplates(LDDevices, SCL);
            XmlSerializer serializer = new XmlSerializer(typeof(SCL));
            using (MemoryStream ms = new())
            {
                serializer.Serialize(ms, SCL);
                // The new CID bytes replace the model's copy, and InitCidServer61850 re-reads them
                // so SCL and Iec61850State match what was just serialized.
                Iec61850Cid.FileData = ms.ToArray();
                InitCidServer61850();
            }
            // The CFG is generated from the refreshed SCL and the same LDDevices tree.
            GenerateCFGFile();
            // Reloading rebuilds the tree from the exported data, so after export the tree shows
            // what was written; this runs InitCidServer61850 a second time.
            Model_ParseConfigComplete();
            // When isNeedValidate is false the export finishes without running Validate and
            // without its dialog.
            if(isNeedValidate)
            {
                Validate();
            }
        }

        /// <summary>
        /// Базовая валидация сформированной конфигурации
        /// </summary>
        public void Validate()
        {
            // Walks every LD under LDDevices, checks the data sets and report controls of its LN0,
            // and collects messages; if any are found it shows them in one dialog and raises the
            // model's export error flag.
            var errors = new List<string>();
            var warnings = new List<string>();

            // rptID must be unique across the whole IED, so one set serves every LD.
            var rptIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (NodeLD ldNode in LDDevices.ChildNodes)
            {
                // Only the first NodeLN0 child is checked; an LD without one is skipped entirely.
                var ln0 = ldNode.ChildNodes.OfType<NodeLN0>().FirstOrDefault();
                if (ln0 == null) continue;

                var dataSets = ln0.DataSet;               // ObservableCollection<DataSet>
                var reports = ln0.ReportControl;          // ObservableCollection<ReportControl>
                var gooseReports = ln0.GSEControl;        // ObservableCollection<GSEControl>

                var ldName = ldNode.Name;

                // --- A) Валидация DataSet ---
                var dsMap = new Dictionary<string, DataSet>(StringComparer.OrdinalIgnoreCase);
                foreach (var ds in dataSets)
                {
                    // Names are trimmed and compared case-insensitively, so 'DS1' and ' ds1 '
                    // count as duplicates.
                    var dsName = (ds?.Name ?? string.Empty).Trim();
                    if (string.IsNullOrEmpty(dsName))
                    {
                        errors.Add($"LDevice={ldName}/LN0 DataSet: пустое имя.");
                        continue;
                    }
                    // On a duplicate the first data set of that name stays in dsMap, and the later
                    // checks use it.
                    if (dsMap.ContainsKey(dsName))
                        errors.Add($"LDevice={ldName}/LN0 DataSet '{dsName}': дублирование имени в LN0.");
                    else
                        dsMap[dsName] = ds;
                }

                // 2) Пустые DataSet (нет FCDA)
                foreach (var kv in dsMap)
                {
                    var ds = kv.Value;
                    // A null FCDA collection counts as empty.
                    var fcdaCount = ds.FCDA?.Count ?? 0;
                    if (fcdaCount == 0)
                        errors.Add($"LDevice={ldName}/LN0 DataSet '{ds.Name}': пустой набор (нет FCDA).");
                }

                // --- B) Валидация ReportControl ---
                var repNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                foreach (var rcb in reports)
                {
                    // A null report control yields an empty name and an empty datSet, so it
                    // produces both the empty-name and the missing-datSet errors.
                    var rcbName = (rcb?.Name ?? string.Empty).Trim();
                    // 1) уникальность имени rcb в LN0
                    if (string.IsNullOrEmpty(rcbName))
                    {
                        errors.Add($"LDevice={ldName}/LN0 ReportControl: пустой @name.");
                    }
                    else if (!repNames.Add(rcbName))
                    {
                        errors.Add($"LDevice={ldName}/LN0 ReportControl '{rcbName}': дублирование @name в LN0.");
                    }

                    // 2) Obязательный @datSet и его наличие
                    var dsName = (rcb?.DatSet ?? string.Empty).Trim();
                    if (string.IsNullOrEmpty(dsName))
                    {
                        errors.Add($"LDevice={ldName}/LN0 ReportControl '{rcbName}': отсутствует @datSet.");
                    }
                    else if (!dsMap.ContainsKey(dsName))
                    {
                        // The lookup covers only data sets of the same LN0, matched
                        // case-insensitively after trimming; blank-named data sets never entered
                        // dsMap and so are never found.
                        errors.Add($"LDevice={ldName}/LN0 ReportControl '{rcbName}': не найден DataSet '{dsName}' в LN0.");
                    }

                    // 3) Уникальность @rptID внутри IED (при заполнении)
                    var rptId = (rcb?.RptID ?? string.Empty).Trim();
                    // Blank rptIDs are not checked; a filled rptID already seen in any earlier LD
                    // or report is a duplicate, because rptIds lives outside the LD loop.
                    if (!string.IsNullOrEmpty(rptId))
                    {
                        if (!rptIds.Add(rptId))
                            errors.Add($"LDevice={ldName}/LN0 ReportControl '{rcbName}': дублирование rptID '{rptId}' (уникально в IED).");
                    }

                    // 4) В отчётах допускаются только ST/MX
                    if (!string.IsNullOrEmpty(dsName) && dsMap.TryGetValue(dsName, out var linkedDs))
                    {
                        // Each FC is upper-cased, and a null FC becomes an empty string that also
                        // counts as not allowed; for FCs 'st', 'CF' and null the list is ['CF',
                        // ''], and the message ends with 'CF, '.
                        var extraFc = (linkedDs.FCDA ?? new ObservableCollection<FCDA>())
                            .Select(x => (x?.Fc ?? "").ToUpperInvariant())
                            .Where(fc => fc != "ST" && fc != "MX")
                            .Distinct()
                            .ToList();

                        if (extraFc.Count > 0)
                        {
                            errors.Add($"LDevice={ldName}/LN0 ReportControl '{rcbName}': DataSet '{dsName}' содержит нерекомендуемые FC для отчётов: {string.Join(", ", extraFc)}.");
                        }
                    }
                }
            }

            // ------- вывод результатов -------
            if (errors.Count == 0 && warnings.Count == 0)
                return;

            // Nothing is shown when no message was collected; otherwise errors are listed before
            // warnings, each with a bullet prefix.
            var sb = new System.Text.StringBuilder();
            sb.AppendLine("Обнаружены ошибки в конфигурации 61850 сервера:\n");

            if (errors.Count > 0)
            {
                sb.AppendLine("Ошибки:");
                foreach (var e in errors) sb.AppendLine("  • " + e);
                sb.AppendLine();
            }

            if (warnings.Count > 0)
            {
                sb.AppendLine("Предупреждения:");
                foreach (var w in warnings) sb.AppendLine("  • " + w);
                sb.AppendLine();
            }

            // Поднимаем флаг ошибки (глобально), если есть ERROR
            if (errors.Count > 0)
                model.SetErrorByPrepareToExport();
            // The dialog is shown after the export error flag has been raised, so the flag is set
            // even if the dialog is dismissed.
            ErrorModalDialog.ShowExtendedErrorMessage(sb.ToString());
        }
        #region AddNewLogicalDevice
        /// <summary>
        /// Задача команды
        /// </summary>
        /// <param name="p"></param>
        private void OnAddNewLogicalDeviceCommandExecuted(object p)
        {
            //Формируем ноуд логического устройства LD (ln0 + LPHD1)
            var nodeLD = new NodeLD(LDDevices.GetFreeChildName("LogicalDevice"));
            // LLN0 is looked up by name in LDTemplate and cloned, and the clone is named LLN0
            // explicitly.
            var nodeLN0 = (NodeLN0)_cidNodeTemplates.LDTemplate.ChildNodes.FirstOrDefault(r => r.Name == "LLN0");
            var cloneLLno = _cidNodeTemplates.CloneNodeLN0(nodeLN0);
            cloneLLno.Name = "LLN0";
            // Parent links are set by hand because later code walks upward through Parent, for
            // example AddDOInDataSet and GetDAInDataSet.
            cloneLLno.Parent = nodeLD;
            nodeLD.ChildNodes.Add(cloneLLno);

            var nodeLN = (NodeLN)_cidNodeTemplates.LDTemplate.ChildNodes.FirstOrDefault(r => r.Name == "LPHD1");
            var cloneLPHD = _cidNodeTemplates.CloneNodeLN(nodeLN);
            cloneLPHD.Parent = nodeLD;
            nodeLD.ChildNodes.Add(cloneLPHD);

            nodeLD.Parent = LDDevices;
            // The LD joins LDDevices only after both LNs are in place; InitNodes then subscribes
            // its DOs and data nodes to UpdateDataSet.
            LDDevices.ChildNodes.Add(nodeLD);
            InitNodes();
        }
           

        public ICommand AddNewLogicalDevice { get; }

        /// <summary>
        /// Проверка валидности данных перед добавлением нового логического устройства
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        private bool CanAddNewLogicalDeviceCommandExecuted(object p)
        {
            // The LD limit is checked against the tree, so LDs added since the last load are
            // counted.
            return LDDevices.ChildNodes.Count < 64;

        }
        #endregion

        #region AddNewLogicalByProfileDevice

        /// <summary>
        /// Задача команды
        /// </summary>
        /// <param name="p"></param>
        private void OnAddNewLogicalByProfileDeviceCommandExecuted(object p)
        {
            // Builds the LD the same way as OnAddNewLogicalDeviceCommandExecuted: a name from
            // GetFreeChildName, cloned LLN0 and LPHD1, parent links, then InitNodes.
            var nodeLD = new NodeLD(LDDevices.GetFreeChildName("LogicalDevice"));
            var nodeLN0 = (NodeLN0)_cidNodeTemplates.LDTemplate.ChildNodes.FirstOrDefault(r => r.Name == "LLN0");
            var cloneLLno = _cidNodeTemplates.CloneNodeLN0(nodeLN0);
            cloneLLno.Name = "LLN0";
            cloneLLno.Parent = nodeLD;
            nodeLD.ChildNodes.Add(cloneLLno);

            var nodeLN = (NodeLN)_cidNodeTemplates.LDTemplate.ChildNodes.FirstOrDefault(r => r.Name == "LPHD1");
            var cloneLPHD = _cidNodeTemplates.CloneNodeLN(nodeLN);
            cloneLPHD.Parent = nodeLD;
            nodeLD.ChildNodes.Add(cloneLPHD);

            nodeLD.Parent = LDDevices;
            LDDevices.ChildNodes.Add(nodeLD);
            InitNodes();
        }
        public ICommand AddNewLogicalByProfileDevice { get; }

        /// <summary>
        /// Проверка валидности данных перед добавлением нового логического устройства
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        private bool CanAddNewLogicalByProfileDeviceCommandExecuted(object p)
        {
            // Same limit as the plain add command, counted on the current tree.
            return LDDevices.ChildNodes.Count < 64;

        }
        #endregion

        #region Добавление LN
        public void AddNewLogicalNodeCommandExecuted(string NameNode, NodeLD currentNodeLD)
        {
            // Inside this method the local model is the dialog result and hides the DeviceModel
            // property; a null result means nothing is added.
            InfoLogicalNodes model = AddNewLogicalModalDialog.ShowAddNewNode(NameNode, currentNodeLD);
            if (model != null)
            {
                // The template LN is found by name with suffix 1, so NameNode 'XCBR' looks for
                // 'XCBR1'; without such a template nothing is added.
                var nodeLN = (NodeLN)_cidNodeTemplates.LDTemplate.ChildNodes.FirstOrDefault(r => r.Name == NameNode + "1");
                if (nodeLN != null)
                {
                    for (var i = 0; i < model.CountForAdd; i++)
                    {
                        var cloneNodeLN = _cidNodeTemplates.CloneNodeLN(nodeLN);
                        cloneNodeLN.Parent = currentNodeLD;
                        cloneNodeLN.prefix = model.Prefix;
                        // StartIndex is advanced on the dialog result itself, so with StartIndex 3
                        // and CountForAdd 2 the clones get instances 3 and 4.
                        cloneNodeLN.inst = model.StartIndex;
                        cloneNodeLN.lnClass = model.NameLogicalNode;
                        model.StartIndex++;
                        // The visible name joins the Prefix, LnClass and Inst properties with no
                        // separators.
                        cloneNodeLN.Name = cloneNodeLN.Prefix + cloneNodeLN.LnClass + cloneNodeLN.Inst;
                        currentNodeLD.ChildNodes.Add(cloneNodeLN);
                        NotifyPropertyChanged(null);
                    }
                    // InitNodes runs once after the loop and subscribes all new nodes together.
                    InitNodes();
                }
            }
        }
        #endregion
        #region Добавление DO

        public void AddNewDOCommandExecuted(string NameNode, NodeDO currentNodeDO)
        {
            // Whatever the dialog changed, InitNodes then resubscribes every DO and data node in
            // the tree, new ones included.
            AddNewLogicalModalDialog.ShowAddNewDONode(NameNode, currentNodeDO, _cidNodeTemplates);
            // После добавления DO — переинициализируем и восстановим состояние чекбоксов из DS
            InitNodes();
        }
        #endregion
        public void DeleteLogicalNodeCommandExecuted(NodeLN currentNodeLN)
        {
            // LLN0 and LPHD1 are recognised by name and cannot be deleted; any other LN is removed
            // from its parent's children.
            if (currentNodeLN.Name == "LLN0" || currentNodeLN.Name == "LPHD1")
            {
                return;
            }
            // No InitNodes or data set rebuild follows, so FCDA pointing at the removed LN stay
            // until CheckDataSetActual removes them on export.
            currentNodeLN.Parent.ChildNodes.Remove(currentNodeLN);

        }

        public void AddNewDOInLogicalNodeCommandExecuted(NodeLN currentNodeLN)
        {
            // LLN0 is excluded by name; for other LNs the template is the first NodeLN in
            // LDTemplate with the same LnClass, and without one the dialog is not shown.
            if (currentNodeLN.Name == "LLN0")
            {
                return;
            }
            var nameLN = currentNodeLN.LnClass;
            var NodeLNTemplate = _cidNodeTemplates.LDTemplate.ChildNodes.OfType<NodeLN>().FirstOrDefault(r => r.LnClass == nameLN);
            if (NodeLNTemplate != null)
            {
                AddNewDOModalDialog.ShowAddNewDOModalDialog(currentNodeLN, NodeLNTemplate, _cidNodeTemplates);
                // Переинициализация и синхронизация чекбоксов по DataSet
                InitNodes();
            }
        }
        public void DeleteLogicalDeviceCommandExecuted(NodeLD currentNodeLD)
        {
            // FCDA in other LDs' data sets that reference this LD stay until CheckDataSetActual
            // drops them on export.
            LDDevices.ChildNodes.Remove(currentNodeLD);
        }


        public ICommand AddDataSetCommand { set; get; }

        #region AddDataSet

        /// <summary>
        /// Задача добавления
        /// </summary>
        /// <param name="p"></param>
        public void OnAddDataSetCommandExecuted(object p)
        {
            var newDataSet = new DataSet();
            // The name is based on the count, e.g. with 2 data sets it is "DataSet3"; names
            // already taken are skipped. Assumes ChildNodes[0] of the selected LD is
            // LN0.
            int dataSetIndex = ((NodeLN0)(SelectedLogicalDevice.ChildNodes[0])).DataSet.Count + 1;
            while (((NodeLN0)(SelectedLogicalDevice.ChildNodes[0])).DataSet.Any(d => d.Name == "DataSet" + dataSetIndex))
                dataSetIndex++;
            newDataSet.Name = "DataSet" + dataSetIndex;
            ((NodeLN0)(SelectedLogicalDevice.ChildNodes[0])).DataSet.Add(newDataSet);
        }
        #endregion
        public void CloneDO(NodeDO nodeDO)
        {
            // The clone keeps the original's parent, and the cast below requires that parent to be
            // a NodeLN.
            var clone = _cidNodeTemplates.CloneNodeDO(nodeDO);
            clone.Parent = nodeDO.Parent;

            var parentLN = (NodeLN)clone.Parent;
            // A name like 'Ind12' gives base 'Ind'; all names in the LN that start with it feed
            // the free-index search, e.g. 'Ind1', 'Ind3' and 'Ind12' leave 2 as the first free
            // number, so the clone becomes 'Ind2'.
            string baseName = ExtractBaseName(nodeDO.Name);

            // Получаем список существующих имён
            var existingNames = parentLN.ChildNodes
                                        .Where(r => r.Name.StartsWith(baseName))
                                        .Select(r => r.Name)
                                        .ToList();

            // Находим первый свободный номер
            int firstAvailableIndex = FindFirstAvailableIndex(existingNames, baseName);

            clone.Name = $"{baseName}{firstAvailableIndex}";
            // After adding, the LN's children are re-sorted so the clone lands in numeric order,
            // and InitNodes subscribes it.
            parentLN.ChildNodes.Add(clone);
            SortChildNodes(parentLN);
            InitNodes();
        }
        private string ExtractBaseName(string name)
        {
            // Trailing digits are stripped: 'Ind12' gives 'Ind', 'Mod' stays 'Mod', and an
            // all-digit name gives an empty base.
            int i = name.Length - 1;
            while (i >= 0 && char.IsDigit(name[i])) i--;
            return name.Substring(0, i + 1);
        }
        private int FindFirstAvailableIndex(IEnumerable<string> existingNames, string baseName)
        {
            HashSet<int> usedIndexes = new HashSet<int>();

            foreach (var name in existingNames)
            {
                // Only the part after the base is parsed; names such as 'Ind' (empty suffix) or
                // 'IndTest' that merely share the base are ignored.
                if (int.TryParse(name.Substring(baseName.Length), out int idx))
                {
                    usedIndexes.Add(idx);
                }
            }

            // The search starts at 1, so 0 is never picked even when free.
            int candidate = 1;
            while (usedIndexes.Contains(candidate))
            {
                candidate++;
            }

            return candidate;
        }

        private void SortChildNodes(NodeLN currentNodeLN)
        {
            // The sort key is (text prefix, numeric suffix); Tuple compares the string first and
            // then the integer, so 'Ind2' sorts before 'Ind10', which a plain string sort would
            // reverse.
            var sortedList = currentNodeLN.ChildNodes
        .OrderBy(n => ParseNameWithIndex(n.Name))
        .ToList(); // создаём временный список

            // The sorted copy is taken with ToList before Clear, since the query would otherwise
            // read the emptied collection; re-adding one by one keeps the same
            // ObservableCollection instance.
            currentNodeLN.ChildNodes.Clear();
            foreach (var node in sortedList)
                currentNodeLN.ChildNodes.Add(node);
        }

        private Tuple<string, int> ParseNameWithIndex(string name)
        {
            // Scans back over trailing digits: 'Ind12' gives ('Ind', 12), 'Mod' gives ('Mod', 0).
            int i = name.Length;
            while (i > 0 && char.IsDigit(name[i - 1]))
                i--;
            string prefix = name.Substring(0, i);
            string indexPart = name.Substring(i);
            int index = 0;
            // A suffix too large for int fails TryParse and leaves index 0.
            if (!string.IsNullOrEmpty(indexPart))
                int.TryParse(indexPart, out index);
            return new Tuple<string, int>(prefix, index);
        }
        public void CheckAllNodes(NodeBase node)
        {
            // Checked DOs and checked data nodes are appended to listDOData; recursion passes only
            // through nodes that are neither, so nothing below a DO or data node is visited. The
            // list is never cleared here, so repeated calls accumulate entries.
            if (node is NodeDO nodeDO)
            {
                if (node.IsChecked == true)
                {
                    listDOData.Add(nodeDO);
                }
            }
            else if (node is NodeData nodeData)
            {
                if (node.IsChecked == true)
                {
                    listDOData.Add(nodeData);
                }
            }
            else
            {
                foreach (NodeBase childNode in node.ChildNodes)
                {
                    CheckAllNodes(childNode);
                }
            }
        }

        #endregion

        #region Проверка наличия привязанных сигналов

        /// <summary>
        /// Проверяет существование сигналов, привязанных к ноудам данных дерева
        /// </summary>
        public void CheckExistSignalsInTree()
        {
            // Walks every LD, LN, DO and nested data node and clears the signal binding of any
            // node whose identifier no longer matches a signal in the model.
            foreach (NodeBase nodeLD in LDDevices.ChildNodes)
            {
                foreach (NodeBase nodeLN in ((NodeLD)nodeLD).ChildNodes)
                {
                    foreach (NodeBase nodeDO in nodeLN.ChildNodes)
                    {
                        // Each DO child is cast to NodeData; deeper levels are handled by
                        // CheckNodeDataRecursive.
                        foreach (NodeData nodeData in ((NodeDO)nodeDO).ChildNodes)
                        {
                            CheckIsExistById(nodeData);
                            if (nodeData.ChildNodes.Count > 0)
                            {
                                CheckNodeDataRecursive(nodeData);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Рекурсивная проверка вложенных ноудов данных
        /// </summary>
        /// <param name="node"></param>
        public void CheckNodeDataRecursive(NodeData node)
        {
            foreach (NodeData childNode in node.ChildNodes)
            {
                CheckIsExistById(childNode);
                if (childNode.ChildNodes.Count > 0)
                {
                    CheckNodeDataRecursive(childNode);
                }
            }
        }

        /// <summary>
        /// Сбрасывает привязку ноуда, если сигнал с его идентификатором не найден
        /// </summary>
        /// <param name="node"></param>
        public void CheckIsExistById(NodeData node)
        {
            // Nodes without binding info or with identifier 0 are left alone; otherwise
            // CardDataInfo is set to null when the identifier is not found.
            if (node.CardDataInfo == null || node.CardDataInfo.SignalIdentifier == 0)
            {
                return;
            }
            if (!IsExternalSignalExists(node.CardDataInfo.SignalIdentifier))
            {
                node.CardDataInfo = null;
            }
        }

        /// <summary>
        /// Поиск сигнала по идентификатору во всех источниках конфигурации
        /// </summary>
        /// <param name="signalId"></param>
        /// <returns></returns>
        private bool IsExternalSignalExists(uint signalId)
        {
            // Sources are tried in order and the first hit returns true; ModbusCli and Iec101Cli
            // are queried directly, while the other sources use null-conditional access, so a
            // missing collection counts as no match.
            if (model.ModbusCli.GetCardDataByID(signalId) != null)
                return true;
            if (model.Iec101Cli.GetCardDataByID(signalId) != null)
                return true;
            if (model.FLByteCode?.DiscreteOutputSignalProps?.Any(x => x.Id == signalId) == true)
                return true;
            if (model.FLByteCode?.AnalogOutputSignalProps?.Any(x => x.Id == signalId) == true)
                return true;
            // For telecontrol inputs the identifier must also have its low 16 bits equal to 0x8002
            // to count.
            if (model.FLByteCode?.TeleControlInputSignalProps?.Any(x => x.Id == signalId
                && (x.Id & 0xFFFFu) == 0x8002u) == true)
                return true;
            if (model.DInpExt1?.DInputs?.Any(x => x.Id == signalId) == true)
                return true;
            // The DOutExt1 and AOutExt1 outputs are matched on SelfId; all other sources are
            // matched on Id.
            if (model.DOutExt1?.DOutputs?.Any(x => x.SelfId == signalId) == true)
                return true;
            if (model.AInpExt1?.AInputs?.Any(x => x.Id == signalId) == true)
                return true;
            if (model.AOutExt1?.AOutputs?.Any(x => x.SelfId == signalId) == true)
                return true;
            return false;
        }
        #endregion

        #region SelectedItem

        /// <summary>
        /// Ссылка на выбраный ноуд в TreeView
        /// </summary>
        private object selectedDataContext;
        public object SelectedDataContext
        {
            get => selectedDataContext;
            set
            {
                selectedDataContext = value;
                NotifyPropertyChanged("SelectedDataContext");
            }
        }
        /// <summary>
        /// Ссылка на выбраный ноуд в TreeView
        /// </summary>
        private NodeBase selectedNode;
        public NodeBase SelectedNode
        {
            get => selectedNode;
            set
            {
                selectedNode = value;
                // Setting the node raises no change for SelectedNode itself; FindNodeByName moves
                // the highlight and raises SelectedDataContext.
                FindNodeByName(selectedNode);
            }
        }

        /// <summary>
        /// Подсвечивает выбранный ноуд и снимает подсветку с предыдущего
        /// </summary>
        /// <param name="node"></param>
        public void FindNodeByName(NodeBase node)
        {
            // The previous selection's background is reset to black before the new node gets the
            // highlight brush; a null node only clears the old highlight.
            if (SelectedDataContext != null)
            {
                (SelectedDataContext as NodeBase).BrushBack = Brushes.Black;
            }
            SelectedDataContext = node;
            if (SelectedDataContext != null)
            {
                (SelectedDataContext as NodeBase).BrushBack = (SolidColorBrush)new BrushConverter().ConvertFromString("#22b14c");
            }
        }
        /// <summary>
        /// Выбранный набор данных
        /// </summary>
        private DataSet selectedDataSet;
        public DataSet SelectedDataSet
        {
            get => selectedDataSet;
            set
            {
                // This is the data set that RebuildDataSetFromTree rewrites on each checkbox
                // change; selecting it does not re-check the tree, which CheckTreeByDataSet does.
                selectedDataSet = value;
                NotifyPropertyChanged("SelectedDataSet");
            }
        }


        /// <summary>
        /// Выбранное логическое устройство
        /// </summary>
        private NodeLD selectedLogicalDevice;
        public NodeLD SelectedLogicalDevice
        {
            get => selectedLogicalDevice;
            set
            {
                // OnAddDataSetCommandExecuted adds new data sets to the first child of this LD,
                // cast to NodeLN0.
                selectedLogicalDevice = value;
                NotifyPropertyChanged("SelectedLogicalDevice");
            }
        }
        #endregion

        #region SelectedProfile
        public bool IsProfileActive
        {
            // The flag is stored as a byte in the CFG section, 1 for true and 0 for false; any
            // non-zero value reads as true.
            get => Iec61850Cfg.IsProfileActive != 0;
            set
            {
                Iec61850Cfg.IsProfileActive = (byte)(value ? 1 : 0);
                // The new value is applied to the tree before the change is raised.
                ProfileActiveChanged();
                NotifyPropertyChanged("IsProfileActive");
            }
        }
        public void ProfileActiveChanged()
        {
            foreach (NodeBase nodeLD in LDDevices.ChildNodes)
            {
                foreach (NodeBase nodeLN in ((NodeLD)nodeLD).ChildNodes)
                {
                    foreach (NodeDO nodeDO in nodeLN.ChildNodes)
                    {
                        // Mandatory DOs are left alone; every other DO gets IsNeedToFile equal to
                        // the flag. Turning the profile off therefore excludes them, and on export
                        // CheckDataSetActual drops FCDA that point at them.
                        if (!nodeDO.IsMandatory)
                        {
                            nodeDO.IsNeedToFile = IsProfileActive;
                        }
                    }
                }
            }

        }
        #endregion

        #region Инит60870

        /// <summary>
        /// Инит конфигурации МЭК-61850 сервера
        /// </summary>
        public void InitCidServer61850()
        {
            try
            {
                //SCL верхний нод
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(SCL));
                // A null FileData makes the MemoryStream constructor throw, which lands in the
                // catch; on failure any property not yet assigned keeps its previous value, and
                // the exception is only traced.
                using (var reader = System.Xml.XmlReader.Create(new MemoryStream(Iec61850Cid.FileData)))
                {
                    SCL = (SCL)xmlSerializer.Deserialize(reader);
                }
                // The state tree is built separately from the same bytes by SCLParser.
                Iec61850State = SCLParser.CreateTree(Iec61850Cid.FileData);
            }
            catch (Exception ex)
            {
                model.Logger.Trace(ex.ToString());
            }
        }
        #endregion
        /// <summary>
        /// Подписка на события ноудов в дереве
        /// </summary>
        public void InitNodes()
        {
            // The flag is lowered while nodes are touched and raised at the end; because the field
            // starts false, this also enables data set rebuilding after the first call.
            isTreeCheckedByDataSet = false;
            foreach (NodeBase nodeLD in LDDevices.ChildNodes)
            {
                foreach (NodeBase nodeLN in ((NodeLD)nodeLD).ChildNodes)
                {
                    foreach (NodeDO nodeDO in nodeLN.ChildNodes)
                    {
                        // Removing before adding keeps one UpdateDataSet subscription per node,
                        // however often InitNodes runs after adds, clones and reloads.
                        nodeDO.UpdateDataSet -= UpdateDataSet;
                        nodeDO.UpdateDataSet += UpdateDataSet;
                        // Every DO and data node in the tree is re-enabled.
                        nodeDO.IsEnabled = true;
                        foreach (NodeData childNode in nodeDO.ChildNodes)
                        {
                            SubNodeData(childNode);
                        }
                    }
                }
            }
            isTreeCheckedByDataSet = true;
        }
        public void CheckActualSignals()
        {
            foreach (NodeBase nodeLD in LDDevices.ChildNodes)
            {
                foreach (NodeBase nodeLN in ((NodeLD)nodeLD).ChildNodes)
                {
                    foreach (NodeBase nodeDO in nodeLN.ChildNodes)
                    {

                        foreach (NodeBase nodeData in ((NodeDO)nodeDO).ChildNodes)
                        {
                            var currentNodeData = (NodeData)nodeData;

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Подписка на события ноуда данных
        /// </summary>
        /// <param name="nodeData"></param>
        private void SubNodeData(NodeData nodeData)
        {
            // Same unsubscribe-then-subscribe step as for DOs, applied recursively through nested
            // data nodes.
            nodeData.UpdateDataSet -= UpdateDataSet;
            nodeData.UpdateDataSet += UpdateDataSet;
            nodeData.IsEnabled = true;
            if (nodeData.ChildNodes.Count > 0)
            {
                foreach (NodeData childNode in nodeData.ChildNodes)
                {
                    SubNodeData(childNode);
                }
            }
        }
        /// <summary>
        /// Генерирует CFG файл
        /// </summary>
        public void GenerateCFGFile()
        {
            try
            {
                // On failure the exception is traced and the model's export error flag is raised;
                // Iec61850Cfg.FileData keeps its previous bytes.
                model.Logger.Trace("Генерация CFG файла начата");
                CfgModelGenerator cfgModelGenerator = new(SCL, LDDevices);
                // The text is stored as UTF-8, matching how ParseCfg decodes it.
                string cfgFileText = cfgModelGenerator.GenerateCFG();
                Iec61850Cfg.FileData = System.Text.Encoding.UTF8.GetBytes(cfgFileText);
                model.Logger.Trace("Генерация CFG файла успешно завершена");
            }
            catch (Exception ex)
            {
                model.Logger.Trace(ex.ToString());
                model.SetErrorByPrepareToExport();
            }
        }

        /// <summary>
        /// Генерация ноудов иерархического дерева из шаблонной старницы
        /// </summary>
        public void GenerateTreeFromSCL()
        {

            // Both steps use the template set and need SCL from InitCidServer61850; the second
            // pass runs over the tree the first one filled.
            _cidNodeTemplates.CreateTreeNode(LDDevices, SCL);
            _cidNodeTemplates.AddNotExistingDO(LDDevices);
        }
        /// <summary>
        /// Находит соответствующий наборам данных в LNodes ноуд данных и добавляет на него галку
        /// </summary>
        /// <param name="dataSet"></param>
        public void CheckTreeByDataSet(DataSet dataSet)
        {
            // With the flag down, any UpdateDataSet raised by the checkbox changes below makes
            // RebuildDataSetFromTree return without touching the selected data set.
            isTreeCheckedByDataSet = false;
            foreach (NodeLD logicalDevice in LDDevices.ChildNodes)
            {
                // Setting true then false leaves every LD unchecked, and the final assignment is a
                // change of value whatever the LD held before; LDs and their LNs are also
                // collapsed.
                logicalDevice.IsChecked = true;
                logicalDevice.IsChecked = false;
                logicalDevice.IsExpanded = false;
                foreach (NodeBase nodeLN in logicalDevice.ChildNodes)
                    nodeLN.IsExpanded = false;
                if (dataSet == null)
                {
                    // With no data set every LD is only reset, and the flag is restored at the
                    // end.
                    continue;
                }
                foreach (var fCDA in dataSet.FCDA)
                {
                    // Only FCDA whose LdInst equals the LD name expand it; the LN is matched by
                    // comparing its name with prefix + class + normalized instance.
                    if (fCDA.LdInst == logicalDevice.Name)
                    {
                        logicalDevice.IsExpanded = true;
                        foreach (NodeBase nodeLN in logicalDevice.ChildNodes)
                        {
                            if (nodeLN.Name == BuildFcdaLnName(fCDA))
                            {
                                nodeLN.IsExpanded = true;
                                foreach (NodeBase nodeDO in nodeLN.ChildNodes)
                                {
                                    nodeDO.IsExpanded = false;
                                    // An FCDA without DAName checks the whole DO; with a DAName
                                    // the dotted path is followed down the DO's children.
                                    if (nodeDO.Name == fCDA.DoName && string.IsNullOrEmpty(fCDA.DAName))
                                    {
                                        nodeDO.IsChecked = true;
                                    }
                                    else if (nodeDO.Name == fCDA.DoName)
                                    {
                                        var namesNodes = fCDA.DAName.Split('.');
                                        var currentNodeData = new NodeData("");
                                        var temporaryParentNode = nodeDO;
                                        for (int i = 0; i < namesNodes.Length; i++)
                                        {
                                            // For 'origin.orCat' the loop finds 'origin' under the
                                            // DO and expands it, then finds 'orCat' under
                                            // 'origin'. A missing segment does not move the
                                            // parent, so the next segment is searched under the
                                            // last node found; only the last lookup decides
                                            // whether a node is checked.
                                            currentNodeData = (NodeData)temporaryParentNode.ChildNodes.FirstOrDefault(r => r.Name == namesNodes[i]);
                                            if (currentNodeData != null)
                                            {
                                                currentNodeData.IsExpanded = true;
                                                temporaryParentNode = currentNodeData;
                                            }
                                        }
                                        if (currentNodeData != null)
                                        {
                                            currentNodeData.IsChecked = true;
                                            nodeDO.IsExpanded = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            isTreeCheckedByDataSet = true;
        }
        #region ExpandTreeView
        public ICommand ExpandTreeViewCommand { set; get; }
        private void OnExpandTreeViewCommandExecuted(object p)
        {
            if (p is bool)
            {
                // The parameter is the current state and its opposite is applied, so true
                // collapses the whole tree and false expands it; non-bool parameters do nothing.
                var isExpanded = (bool)p;
                UpdateIsExpandedNodes(LDDevices, !isExpanded);
            }
        }
        public void UpdateIsExpandedNodes(NodeBase nodeBase, bool isExpanded)
        {
            // Applies the state to the node and all its descendants, the root included.
            nodeBase.IsExpanded = isExpanded;
            if (nodeBase.ChildNodes.Count > 0)
            {
                foreach (var childNode in nodeBase.ChildNodes)
                {
                    UpdateIsExpandedNodes(childNode, isExpanded);
                }
            }
        }
        #endregion
        /// <summary>
        /// Обновляет данные в DataSet при измении состояния ноуда
        /// </summary>
        /// <param name="isChecked"></param>
        /// <param name="nodeBase"></param>
        public void UpdateDataSet(bool isChecked, NodeBase nodeBase)
        {

            // Both parameters are ignored; any checkbox change rebuilds the selected data set from
            // the whole tree.
            RebuildDataSetFromTree();
            
        }
        public void CheckDataSetActual()
        {
            // Visits every data set of every LN0 and removes FCDA whose LD, LN or DO is missing
            // from the tree, or whose DO has IsNeedToFile false; each verdict is written to the
            // console.
            var logicalDevices = LDDevices.ChildNodes.OfType<NodeLD>();

            foreach (var logicalDevice in logicalDevices)
            {

                var ln0 = logicalDevice.ChildNodes.OfType<NodeLN0>().FirstOrDefault();
                if (ln0 == null)
                    continue;

                foreach (var dataSet in ln0.DataSet)
                {
                    var invalidFCDA = new List<FCDA>();

                    foreach (var fcda in dataSet.FCDA)
                    {
                        // Поиск соответствующего LDevice
                        var currentLogicalDevice = logicalDevices.FirstOrDefault(ld => ld.Name == fcda.LdInst);
                        if (currentLogicalDevice == null)
                        {
                            Console.WriteLine($"❌ Не найден LDevice '{fcda.LdInst}' для FCDA '{fcda.Name}'");
                            invalidFCDA.Add(fcda);
                            continue;
                        }

                        // Поиск LN или LLN0
                        var logicalNode = currentLogicalDevice.ChildNodes.FirstOrDefault(node =>
                        node is NodeLN ln
                        ? (ln.Prefix ?? "") == (fcda.Prefix ?? "") &&
                          ln.LnClass == fcda.LnClass &&
                          ln.Inst.ToString() == NormalizeFcdaLnInst(fcda)
                        : node is NodeLN0 &&
                          string.IsNullOrEmpty(fcda.Prefix) && fcda.LnClass == "LLN0" &&
                          string.IsNullOrEmpty(fcda.LnInst));

                        // An LN matches when prefixes (null read as empty), LnClass and instance
                        // text agree, e.g. prefix 'Q', class 'XCBR', instance 1 matches an FCDA
                        // with Prefix 'Q', LnClass 'XCBR', LnInst '1'. An FCDA with null LnInst is
                        // compared with '0'. LLN0 matches only an FCDA with blank prefix, class
                        // 'LLN0' and blank LnInst.
                        if (logicalNode == null)
                        {
                            Console.WriteLine($"❌ Не найден LN/LLN0 '{fcda.Prefix}{fcda.LnClass}{NormalizeFcdaLnInst(fcda)}' в LDevice '{fcda.LdInst}'");
                            invalidFCDA.Add(fcda);
                            continue;
                        }

                        // Получение DO с учётом IsNeedToFile
                        IEnumerable<NodeDO> doList =
                        logicalNode is NodeLN ln2 ? ln2.ChildNodes.OfType<NodeDO>() :
                        logicalNode is NodeLN0 ln0b ? ln0b.ChildNodes.OfType<NodeDO>() :
                        Enumerable.Empty<NodeDO>();

                        // DOs with IsNeedToFile false count as absent, so DOs excluded by the
                        // profile drop out of data sets here.
                        var doNode = doList.Where(d => d.IsNeedToFile) // 👈 условие учитывается
                                       .FirstOrDefault(doNode => doNode.Name == fcda.DoName);

                        if (doNode == null)
                        {
                            Console.WriteLine($"❌ DO '{fcda.DoName}' не найден/отключён (IsNeedToFile=false) в '{fcda.Prefix}{fcda.LnClass}{fcda.LnInst}' LDevice '{fcda.LdInst}'");
                            invalidFCDA.Add(fcda);
                            continue;
                        }

                        Console.WriteLine($"✅ FCDA '{fcda.Name}' — корректен");
                    }

                    // Удаление невалидных FCDA
                    foreach (var invalid in invalidFCDA)
                    {
                        // Removal waits until the loop over dataSet.FCDA has finished, since
                        // changing an ObservableCollection while enumerating it throws.
                        dataSet.FCDA.Remove(invalid);
                    }
                }
            }
        }
        private static string NormalizeFcdaLnInst(FCDA fcda)
        {
            // A null FCDA yields '0'. For LLN0 the instance is returned as is, with null becoming
            // empty; for other classes a blank instance becomes '0', so null LnInst with class
            // GGIO gives 'GGIO0' in BuildFcdaLnName.
            if (fcda == null) return "0";
            if (string.Equals(fcda.LnClass, "LLN0", StringComparison.OrdinalIgnoreCase))
                return fcda.LnInst ?? "";           // для LLN0 inst в CID обычно не задают
            return !string.IsNullOrEmpty(fcda.LnInst) ? fcda.LnInst : "0"; // LPHD1 или др.
        }
        /// <summary>
        /// Joins prefix, class and normalized instance; a null prefix adds nothing, so Prefix null,
        /// LnClass 'XCBR', LnInst '1' gives 'XCBR1', and an LLN0 entry without instance gives
        /// 'LLN0'.
        /// </summary>
        private static string BuildFcdaLnName(FCDA fcda) =>
        fcda.Prefix + fcda.LnClass + NormalizeFcdaLnInst(fcda);

        public void RebuildDataSetFromTree()
        {
            // Returns at once while isTreeCheckedByDataSet is false, which is the case during
            // InitNodes and CheckTreeByDataSet.
            if (!isTreeCheckedByDataSet || selectedDataSet == null)
                return;
            // The selected data set is rebuilt from scratch on every checkbox change; its FCDA
            // list holds only what is checked in the tree right now. With no data set selected
            // nothing is rebuilt.
            selectedDataSet.FCDA.Clear();
            foreach (NodeLD logicalDevice in LDDevices.ChildNodes)
            {
                foreach (NodeBase logicalNodes in logicalDevice.ChildNodes)
                {
                    foreach (var referenceObject in logicalNodes.ChildNodes)
                    {
                        // A checked DO adds whole-DO entries and its attributes are not visited;
                        // an unchecked DO is searched attribute by attribute for checked nodes.
                        // Every LN child is cast to NodeDO.
                        if (((NodeDO)referenceObject).IsChecked == true)
                        {
                            AddDOInDataSet((NodeDO)referenceObject);
                        }
                        else
                        {
                            foreach (var attribute in referenceObject.ChildNodes)
                            {
                                GetDAInDataSet((NodeData)attribute, (NodeDO)referenceObject, logicalNodes, logicalDevice);
                            }
                        }

                    }
                }
            }
        }

        public void GetDAInDataSet(NodeData nodeData, NodeDO parentDO, NodeBase parentLN, NodeLD currentLD)
        {
            // A checked node is added and its children are not visited; an unchecked node adds
            // nothing itself, but its children are searched.
            if (nodeData.IsChecked == true)
            {
                // For a nested attribute the path is built upward until the DO is reached.
                if (nodeData.Parent != parentDO)
                {
                    var currentFC = "";
                    var tempParentNode = nodeData.Parent;

                    var currentName = nodeData.Name;
                    do
                    {
                        // For 'orCat' under 'origin' under DO 'Pos', one pass gives 'origin.orCat'
                        // and the loop stops at 'Pos'. FC comes from the nearest ancestor that has
                        // one, but the node's own FCSCL wins when set.
                        currentName = tempParentNode.Name + '.' + currentName;
                        if (!string.IsNullOrEmpty(tempParentNode.FCSCL))
                            currentFC = tempParentNode.FCSCL;

                        if (!string.IsNullOrEmpty(nodeData.FCSCL))
                            currentFC = nodeData.FCSCL;

                        tempParentNode = tempParentNode.Parent;
                    } while (tempParentNode != parentDO);

                    if (parentLN is NodeLN parentNodeLN)
                    {
                        var currentFCDA = new FCDA()
                        {
                            DAName = currentName,
                            DoName = parentDO.Name,
                            Fc = currentFC,
                            LnClass = parentNodeLN.lnClass,
                            Prefix = parentNodeLN.Prefix,
                            LdInst = currentLD.Name,
                            LnInst = parentNodeLN.Inst.ToString()
                        };
                        // An empty prefix, and for LLN0 an empty instance, are stored as null
                        // rather than as empty strings.
                        if(currentFCDA.LnInst == "" && currentFCDA.LnClass == "LLN0") 
                            currentFCDA.LnInst = null;
                        if(currentFCDA.Prefix == "") 
                            currentFCDA.Prefix = null;

                        // An entry whose name is already present is skipped. A new entry with an
                        // FC other than ST or MX is not added and returns from the method, which
                        // has no further work for a checked node since its children are not
                        // visited.
                        if (!SelectedDataSet.CheckIsExistByName(currentFCDA.Name))
                        {
                            if (currentFCDA.Fc != "ST" && currentFCDA.Fc != "MX")
                            {
                                //Если контролируем отдельно LN если в этом нет необходимости то добавить может !(!=MX&=ST)
                                return;
                            }
                            SelectedDataSet.FCDA.Add(currentFCDA);
                        }
                    }
                    if (parentLN is NodeLN0 parentNodeLN0)
                    {
                        // The LLN0 branch builds the same entry without LnInst, so the instance
                        // stays unset.
                        var currentFCDA = new FCDA()
                        {
                            DAName = currentName,
                            DoName = parentDO.Name,
                            Fc = currentFC,
                            LnClass = parentNodeLN0.lnClass,
                            Prefix = parentNodeLN0.Prefix,
                            LdInst = currentLD.Name,
                        };
                        if(currentFCDA.Prefix == "") 
                            currentFCDA.Prefix = null;

                        if (!SelectedDataSet.CheckIsExistByName(currentFCDA.Name))
                        {
                            //Если контролируем отдельно LN если в этом нет необходимости то добавить может !(!=MX&=ST)
                            if (currentFCDA.Fc != "ST" && currentFCDA.Fc != "MX")
                            {
                                return;
                            }
                            SelectedDataSet.FCDA.Add(currentFCDA);
                        }
                    }
                }
                else
                {
                    // For a direct attribute of the DO, DAName is the node's own name and FC its
                    // own FCSCL, e.g. 'stVal' with FC 'ST'.
                    if (parentLN is NodeLN parentNodeLN)
                    {
                        var currentFCDA = new FCDA()
                        {
                            DAName = nodeData.Name,
                            DoName = parentDO.Name,
                            Fc = nodeData.FCSCL,
                            LnClass = parentNodeLN.lnClass,
                            Prefix = parentNodeLN.Prefix,
                            LdInst = currentLD.Name,
                            LnInst = parentNodeLN.Inst.ToString()
                        };
                        if(currentFCDA.LnInst == "" && currentFCDA.LnClass == "LLN0") 
                            currentFCDA.LnInst = null;
                        if(currentFCDA.Prefix == "") 
                            currentFCDA.Prefix = null;
                        if (!SelectedDataSet.CheckIsExistByName(currentFCDA.Name))
                        {
                            //Если контролируем отдельно LN если в этом нет необходимости то добавить может !(!=MX&=ST)
                            if (currentFCDA.Fc != "ST" && currentFCDA.Fc != "MX")
                            {
                                return;
                            }
                            SelectedDataSet.FCDA.Add(currentFCDA);
                        }
                    }
                    if (parentLN is NodeLN0 parentNodeLN0)
                    {
                        var currentFCDA = new FCDA()
                        {
                            DAName = nodeData.Name,
                            DoName = parentDO.Name,
                            Fc = nodeData.FCSCL,
                            LnClass = parentNodeLN0.lnClass,
                            Prefix = parentNodeLN0.Prefix,
                            LdInst = currentLD.Name,
                        };
                        if(currentFCDA.Prefix == "") 
                            currentFCDA.Prefix = null;

                        if (!SelectedDataSet.CheckIsExistByName(currentFCDA.Name))
                        {
                            //Если контролируем отдельно LN если в этом нет необходимости то добавить может !(!=MX&=ST)
                            if (currentFCDA.Fc != "ST" && currentFCDA.Fc != "MX")
                            {
                                return;
                            }
                            SelectedDataSet.FCDA.Add(currentFCDA);
                        }
                    }
                }
            }
            else
            {
                // The recursion passes the same DO, LN and LD down.
                foreach (NodeData childNode in nodeData.ChildNodes)
                {
                    GetDAInDataSet(childNode, parentDO, parentLN, currentLD);
                }
            }
        }
        private void AddDOInDataSet(NodeDO nodeDO)
        {
            // Handles only a DO whose parent is an LN inside an LD; a DO under LLN0 goes to the
            // second branch.
            if (nodeDO.Parent is NodeLN parentNode && parentNode.Parent is NodeLD currentLD)
            {
                List<string> listOfListByFC = new List<string>();
                // The distinct FCs of the DO's direct children are collected in first-seen order.
                // Children with FCs ST, ST, MX, CF give entries for ST and MX only, each with
                // DoName set and no DAName, so one entry stands for all attributes of that FC.
                foreach (var node in nodeDO.ChildNodes)
                {
                    if (!listOfListByFC.Contains(((NodeData)node).FCSCL))
                        listOfListByFC.Add(((NodeData)node).FCSCL);
                }
                foreach (var currentFC in listOfListByFC)
                {
                    var currentFCDA = new FCDA()
                    {
                        DoName = nodeDO.Name,
                        Fc = currentFC,
                        LnClass = parentNode.lnClass,
                        Prefix = parentNode.Prefix,
                        LdInst = currentLD.Name,
                        LnInst = parentNode.Inst.ToString()
                    };
                    if (currentFCDA.Fc == "ST" || currentFCDA.Fc == "MX")
                    {
                        // Here LnInst is dropped when it is empty or when the class is LLN0, and
                        // an empty prefix becomes null.
                        if (currentFCDA.LnInst == "" || currentFCDA.LnClass == "LLN0")
                            currentFCDA.LnInst = null;
                        if (currentFCDA.Prefix == "") 
                            currentFCDA.Prefix = null;

                        // Entries already in the selected data set by name are not added twice.
                        if (!SelectedDataSet.CheckIsExistByName(currentFCDA.Name))
                            SelectedDataSet.FCDA.Add(currentFCDA);
                    }
                }
            }
            // Same steps for a DO under LLN0, with no instance set.
            if (nodeDO.Parent is NodeLN0 parentNode0 && parentNode0.Parent is NodeLD currentLD0)
            {

                List<string> listOfListByFC = new List<string>();
                foreach (var node in nodeDO.ChildNodes)
                {
                    if (!listOfListByFC.Contains(((NodeData)node).FCSCL))
                        listOfListByFC.Add(((NodeData)node).FCSCL);
                }
                foreach (var currentFC in listOfListByFC)
                {
                    var currentFCDA = new FCDA()
                    {
                        DoName = nodeDO.Name,
                        Fc = currentFC,
                        LnClass = parentNode0.lnClass,
                        Prefix = parentNode0.Prefix,
                        LdInst = currentLD0.Name
                    };
                    if (currentFCDA.Fc == "ST" || currentFCDA.Fc == "MX")
                    {
                        if (currentFCDA.Prefix == "") 
                            currentFCDA.Prefix = null;

                        if (!SelectedDataSet.CheckIsExistByName(currentFCDA.Name))
                            SelectedDataSet.FCDA.Add(currentFCDA);
                    }
                }
            }
        }

        // Нормализация FC (чтобы ловить регистр/пробелы)
        private static string NormFc(string fc)
        {
            if (string.IsNullOrWhiteSpace(fc)) return null;
            return fc.Trim().ToUpperInvariant();
        }

        // Считаем допустимыми FC, которые попадают в CF/отчёты: только ST и MX.
        private static bool IsSTorMX(string fc) => fc == "ST" || fc == "MX";

        // Рекурсивное добавление DA (атрибутов) в FCDA.
        // Путь собирается "вниз", FC берётся у каждого узла отдельно,
        // чтобы ST-атрибут внутри структуры не отфильтровался.
        private void AddDaTree(NodeData node, string doName, string daPathPrefix, NodeBase parentLN, NodeLD parentLD)
        {
            // Сформировать относительный DAName (без doName)
            string daPath = string.IsNullOrEmpty(daPathPrefix) ? node.Name : daPathPrefix + "." + node.Name;

            // FC — берём у самого узла
            string currentFC = NormFc(node.FCSCL);

            if (IsSTorMX(currentFC))
            {
                var fcda = new FCDA
                {
                    DoName = doName,
                    DAName = daPath,
                    Fc = currentFC
                };

                // LN-часть: для LLN0 инстанса нет, оставляем null
                if (parentLN is NodeLN ln)
                {
                    fcda.LnClass = ln.lnClass;
                    fcda.Prefix = string.IsNullOrEmpty(ln.Prefix) ? null : ln.Prefix;
                    fcda.LdInst = parentLD.Name;
                    fcda.LnInst = ln.Inst.ToString();
                }
                else if (parentLN is NodeLN0 ln0)
                {
                    fcda.LnClass = ln0.lnClass; // "LLN0"
                    fcda.Prefix = string.IsNullOrEmpty(ln0.Prefix) ? null : ln0.Prefix;
                    fcda.LdInst = parentLD.Name;
                    fcda.LnInst = null;
                }

                // Уникальность
                if (!SelectedDataSet.CheckIsExistByName(fcda.Name))
                    SelectedDataSet.FCDA.Add(fcda);
            }

            // Рекурсивно спускаемся ОБЯЗАТЕЛЬНО вниз
            foreach (NodeData child in node.ChildNodes)
                AddDaTree(child, doName, daPath, parentLN, parentLD);
        }

        /// <summary>
        /// Состояние обновления дерева LD по наборам данных
        /// </summary>
        private bool isTreeCheckedByDataSet = false;
    }
}
