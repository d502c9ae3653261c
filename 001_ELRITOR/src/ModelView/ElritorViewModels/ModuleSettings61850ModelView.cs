/*
 * Builds and edits an IEC 61850 server model as a tree of logical devices, logical nodes, data
 * objects and data attributes, and keeps the selected data set's FCDA list in step with the tree's
 * check boxes. The constructor wires the commands and the device-model events, then
 * GenerateTreeFromSCL fills LDDevices from SCL through CidNodeTemplates, and InitNodes attaches
 * UpdateDataSet to every data object and attribute. A check change leads to
 * RebuildDataSetFromTree, which clears SelectedDataSet.FCDA and refills it from the checked nodes.
 * CheckTreeByDataSet goes the other way and sets checks from a data set. The
 * isTreeCheckedByDataSet flag is false during these tree passes so they do not rebuild the data
 * set, and both export paths write the tree back into SCL before serializing it.
 */
using ELRITOR.Command;
using ELRITOR.Model;
using ELRITOR.Model.CidParse;
using ELRITOR.Model.CidParse.Nodes;
using ELRITOR.Model.HibiscusModels;
using ELRITOR.Properties;
using Microsoft.Win32;
using NLog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Serialization;
using  ELRITOR.Dialogs;
using System.Windows;
using System.Windows.Input;
using System.Windows.Forms;

namespace ELRITOR.ModelView.ElritorViewModels
{
    /// <summary>
    /// Notifier supplies NotifyPropertyChanged, which every settable property here calls so the
    /// view sees replaced collections and selections.
    /// </summary>
    public class ModuleSettings61850ModelView : Notifier
    {
        private readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Each access returns the shared DeviceModel instance, and the constructor subscribes to
        /// its PrepareToExportConfig and ParseConfigComplete events.
        /// </summary>
        public Model.HibiscusModels.DeviceModel model { get { return Model.HibiscusModels.DeviceModel.GetInstans(); } }
        private ObservableCollection<PickedSignal> signals;
        public ObservableCollection<PickedSignal> Signals
        {
            get { return signals; }
            set
            {
                signals = value;
                NotifyPropertyChanged(nameof(Signals));
            }
        }

        private ObservableCollection<NavigationGroup> navGroup;
        public ObservableCollection<NavigationGroup> NavGroup
        {
            get { return navGroup; }
            set
            {
                navGroup = value;
                NotifyPropertyChanged(nameof(NavGroup));
            }
        }
        
        private ObservableCollection<DataSetTab> datasets;
        public ObservableCollection<DataSetTab> Datasets
        {
            get { return datasets; }
            set
            {
                datasets = value;
                NotifyPropertyChanged(nameof(Datasets));
            }
        }
        
        private ObservableCollection<Signals> signalSources;
        public ObservableCollection<Signals> SignalSources
        {
            get { return signalSources; }
            set
            {
                signalSources = value;
                NotifyPropertyChanged(nameof(SignalSources));
            }
        }
        
        private ObservableCollection<ReportsList> reports;
        public ObservableCollection<ReportsList> Reports
        {
            get { return reports; }
            set
            {
                reports = value;
                NotifyPropertyChanged(nameof(Reports));
            }
        }
        private ObservableCollection<GooseReportList> gooseReports;
        public ObservableCollection<GooseReportList> GooseReports
        {
            get { return gooseReports; }
            set
            {
                gooseReports = value;
                NotifyPropertyChanged(nameof(GooseReports));
            }
        }

        private CommonSetupServer61850 commonSetup;
        public CommonSetupServer61850 CommonSetup
        {
            get { return commonSetup; }
            set
            {
                commonSetup = value;
                NotifyPropertyChanged(nameof(CommonSetup));
            }
        }


        private ELRITOR.Model.CidParse.Iec61850State iec61850State;
        public ELRITOR.Model.CidParse.Iec61850State Iec61850State
        {
            get { return iec61850State; }
            set
            {
                iec61850State = value;
                NotifyPropertyChanged(nameof(Iec61850State));
                // The extra notices under "Ied" and "ChildNotes" make bindings that listen under
                // those names refresh whenever the state object is replaced.
                NotifyPropertyChanged("Ied");
                NotifyPropertyChanged("ChildNotes");
            }
        }

		/// <summary>
		/// Root of the editable tree, with an empty name; its ChildNodes are the logical devices,
		/// and every walk in this class starts here and casts those children to NodeLD.
		/// </summary>
		public NodeBase LDDevices { get; set; } = new NodeBase("");

		/// <summary>
		/// Holds LDTemplate, the source of every cloned LLN0, LPHD1, logical node and data object,
		/// and converts between LDDevices and SCL in both directions.
		/// </summary>
		private CidNodeTemplates _cidNodeTemplates = new CidNodeTemplates();
        private SCL _SCL;
        /// <summary>
        /// SCL is the document model that GenerateTreeFromSCL reads and that both export paths
        /// rebuild from the tree and then serialize.
        /// </summary>
        public SCL SCL
        {
            get { return _SCL; }
            set
            {
                _SCL = value;
                NotifyPropertyChanged(nameof(SCL));
            }
        }

        public ModuleSettings61850ModelView()
        {
            AddNewLogicalDevice = new LambdaCommand(OnAddNewLogicalDeviceCommandExecuted, CanAddNewLogicalDeviceCommandExecuted);
            AddNewLogicalByProfileDevice = new LambdaCommand(OnAddNewLogicalByProfileDeviceCommandExecuted, CanAddNewLogicalByProfileDeviceCommandExecuted);
            AddDataSetCommand = new LambdaCommand(OnAddDataSetCommandExecuted, null);
            // The initialisation and event wiring come before the tree is built, so a later
            // parse-complete event rebuilds the tree through Model_ParseConfigComplete.
            InitCidServer61850();
            model.PrepareToExportConfig += Model_PrepareToExportConfig;
            DownloadCidFileCommand = new LambdaCommand(DownloadCidFileCommandExecuted, null);
            ExpandTreeViewCommand = new LambdaCommand(OnExpandTreeViewCommandExecuted, null);
            model.ParseConfigComplete += Model_ParseConfigComplete;
            // The tree must exist before InitNodes walks it to attach handlers.
            GenerateTreeFromSCL();
            InitNodes();
            // Only when at least one device exists is the first one selected; otherwise
            // SelectedLogicalDevice stays null, and OnAddDataSetCommandExecuted needs a selected
            // device.
            if (LDDevices.ChildNodes.Count > 0)
                SelectedLogicalDevice = (NodeLD)LDDevices.ChildNodes[0];
        }

        /// <summary>
        /// Команда добавления нового Entry
        /// </summary>
        public ICommand AddNewLogicalDevice { get; }
        
        /// <summary>
        /// Проверка возможности добавления нового логического устройства
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        private bool CanAddNewLogicalDeviceCommandExecuted(object p) => LDDevices.ChildNodes.Count < 64;

		/// <summary>
		/// Действия по добавления нового Entry
		/// </summary>
		/// <param name="p"></param>
		private void OnAddNewLogicalDeviceCommandExecuted(object p)
		{
			// The name starts from the current number of devices and moves on until it does not
			// repeat the name of a device that still exists.
			NodeLD logicalDevice = new NodeLD(LDDevices.GetFreeChildName("LogicalDevice"));

			// LLN0
			NodeLN0 templateLN0 = (NodeLN0)_cidNodeTemplates.LDTemplate.ChildNodes.FirstOrDefault(r => r.Name == "LLN0");
			// The clone's name is then set explicitly to "LLN0", because
			// DeleteLogicalNodeCommandExecuted and the data set code match on that exact name.
			NodeLN0 LLN0 = _cidNodeTemplates.CloneNodeLN0(templateLN0);
			LLN0.Name = "LLN0";
			// Parent links are set before the nodes are added, because deletion, DO cloning and
			// the FCDA builders climb the tree through Parent.
			LLN0.Parent = logicalDevice;
			logicalDevice.ChildNodes.Add(LLN0);

			// LPHD
			NodeLN templateLPHD = (NodeLN)_cidNodeTemplates.LDTemplate.ChildNodes.FirstOrDefault(r => r.Name == "LPHD1");
			NodeLN LPHD = _cidNodeTemplates.CloneNodeLN(templateLPHD);
			LPHD.Parent = logicalDevice;
			logicalDevice.ChildNodes.Add(LPHD);
			logicalDevice.Parent = LDDevices;
			// Each new device gets LLN0 as its first child, which OnAddDataSetCommandExecuted
			// relies on when it casts ChildNodes[0] to NodeLN0.
			LDDevices.ChildNodes.Add(logicalDevice);

			// Attaches UpdateDataSet to the new data objects and attributes, so checking them can
			// change the selected data set.
			InitNodes();
		}

        /// <summary>
		/// Команда добавления нового Entry
		/// </summary>
		public ICommand AddNewLogicalByProfileDevice { get; }

        /// <summary>
		/// Проверка возможности добавления нового логического устройства
		/// </summary>
		/// <param name="p"></param>
		/// <returns></returns>
		private bool CanAddNewLogicalByProfileDeviceCommandExecuted(object p) => LDDevices.ChildNodes.Count < 64;

        /// <summary>
		/// Действия по добавления нового Entry
		/// </summary>
		/// <param name="p"></param>
		private void OnAddNewLogicalByProfileDeviceCommandExecuted(object p)
        {
			// Builds the same default device, LLN0 plus LPHD1, from the same templates as the
			// plain add command.
			NodeLD logicalDevice = new NodeLD(LDDevices.GetFreeChildName("LogicalDevice"));

			// LLN0
			NodeLN0 templateLN0 = (NodeLN0)_cidNodeTemplates.LDTemplate.ChildNodes.FirstOrDefault(r => r.Name == "LLN0");
			NodeLN0 LLN0 = _cidNodeTemplates.CloneNodeLN0(templateLN0);
			LLN0.Name = "LLN0";
			LLN0.Parent = logicalDevice;
			logicalDevice.ChildNodes.Add(LLN0);

			// LPHD
			NodeLN templateLPHD = (NodeLN)_cidNodeTemplates.LDTemplate.ChildNodes.FirstOrDefault(r => r.Name == "LPHD1");
			NodeLN LPHD = _cidNodeTemplates.CloneNodeLN(templateLPHD);
			LPHD.Parent = logicalDevice;
			logicalDevice.ChildNodes.Add(LPHD);
			logicalDevice.Parent = LDDevices;
			LDDevices.ChildNodes.Add(logicalDevice);

            InitNodes();
		}

		/// <summary>
		/// Добавление логического узла
		/// </summary>
		/// <param name="p"></param>
		public void AddNewLogicalNodeCommandExecuted(string NameNode, NodeLD currentNodeLD)
        {
            InfoLogicalNodes info = AddNewLogicalModalDialog.ShowAddNewNode(NameNode, currentNodeLD);
            if (info != null) // если диалог был завершён, известно количество экземпляров
            {
                // The template is looked up by the name plus "1"; for example NameNode "XCBR"
                // looks for "XCBR1" in LDTemplate, and if there is no such node nothing is added.
                NodeLN template = (NodeLN)_cidNodeTemplates.LDTemplate.ChildNodes.FirstOrDefault(r => r.Name == NameNode + "1");
                if (template != null) // если удалось найти узел в шаблоне
                {
                    for (int i = 0; i < info.CountForAdd; i++) // цикл копирования (CountForAdd - Количество необходимых екземпляров)
                    {
                        // Each pass clones the template again, so the copies share no child nodes
                        // with each other or with the template.
                        NodeLN clone = _cidNodeTemplates.CloneNodeLN(template);
                        clone.Parent = currentNodeLD;
                        clone.Prefix = info.Prefix;
                        // The instance counter lives on the dialog result and is advanced after
                        // each copy, so Prefix "Q", class "XCBR", StartIndex 3 and CountForAdd 2
                        // give the names "QXCBR3" and "QXCBR4".
                        clone.Inst = info.StartIndex;
                        clone.LnClass = info.NameLogicalNode;
                        info.StartIndex++;
                        clone.Name = clone.Prefix + clone.LnClass + clone.Inst;
                        currentNodeLD.ChildNodes.Add(clone);
                        // A null property name tells listeners that all properties may have
                        // changed; this is raised once per added copy.
                        NotifyPropertyChanged(null);
                    }
                    // Attaches UpdateDataSet to the new data objects and attributes; InitNodes
                    // removes each handler before adding it, so nodes that already had one are not
                    // subscribed twice.
                    InitNodes();
                }
            }
        }

        /// <summary>
        /// Добавление объекта данных
        /// </summary>
        /// <param name="p"></param>
        public void AddNewDOCommandExecuted(string NameNode, NodeDO currentNodeDO)
        {
            // The dialog does the whole job here and receives the templates so it can clone data
            // objects from them.
            AddNewLogicalModalDialog.ShowAddNewDONode(NameNode, currentNodeDO ,_cidNodeTemplates);
        }
        /// <summary>
        /// Удалить логический узел(но если он LPHD1 или LLN0 - то не получается удалить)
        /// </summary>
        /// <param name="currentNodeLN"></param>
        public void DeleteLogicalNodeCommandExecuted(NodeLN currentNodeLN)
        {
            // Nodes named "LLN0" or "LPHD1" are kept; the check is by name only, so a node with
            // either name is never removed here.
            if(currentNodeLN.Name == "LLN0" || currentNodeLN.Name == "LPHD1") return;
            // Removal goes through the node's Parent, so the node must have been linked when it
            // was created.
            currentNodeLN.Parent.ChildNodes.Remove(currentNodeLN);
        }

        /// <summary>
        /// Удалить логическое устройство
        /// </summary>
        /// <param name="currentNodeLD"></param>
        public void DeleteLogicalDeviceCommandExecuted(NodeLD currentNodeLD)
        {     
           // Removes the device and its whole subtree from the root; SelectedLogicalDevice is not
           // changed here.
           LDDevices.ChildNodes.Remove(currentNodeLD);       
        }

        /// <summary>
        /// Команда Добавления нового набора данных(его наименование формируется на основе количества имеющихся наборов данных в данной выбраной группе логических узлов)
        /// </summary>
        public ICommand AddDataSetCommand { get; set; }
        
        /// <summary>
        /// Команда Добавления нового набора данных(его наименование формируется на основе количества имеющихся наборов данных в данной выбраной группе логических узлов)
        /// </summary>
        public void OnAddDataSetCommandExecuted(object p)
        {
            DataSet dataSet = new DataSet();
            // The name comes from the current count in the device's LLN0, so with two existing
            // data sets the new one is "DataSet3"; ChildNodes[0] must be the NodeLN0.
            dataSet.Name = "DataSet" + (((NodeLN0)SelectedLogicalDevice.ChildNodes[0]).DataSet.Count + 1);
            ((NodeLN0)SelectedLogicalDevice.ChildNodes[0]).DataSet.Add(dataSet);
        }

        /// <summary>
        /// Перебор узлов с ДО и Клонирование Нужного ДО в Нужный ЛН
        /// </summary>
        /// <param name="nodeDO"></param>
        public void CloneDO(NodeDO nodeDO)
        {
            // The clone goes into the same logical node as the source, under the source's base
            // name and the lowest free index.
            var newNodeDO = _cidNodeTemplates.CloneNodeDO(nodeDO);
            newNodeDO.Parent = nodeDO.Parent;
            var parentNode = (NodeLN)newNodeDO.Parent;
            string baseName = ExtractBaseName(nodeDO.Name);
            // Names that share the prefix but do not end in a plain number, such as "IndX5" for
            // base "Ind", fail to parse in FindFirstAvailableIndex and so occupy no index.
            var existingNames = parentNode.ChildNodes.Where(r => r.Name.StartsWith(baseName)).Select(r => r.Name).ToList();
            // For existing "Ind1", "Ind2" and "Ind4", cloning "Ind2" gives base "Ind", taken
            // numbers {1, 2, 4} and the new name "Ind3".
            int newIndex = FindFirstAvailableIndex(existingNames, baseName);
            newNodeDO.Name = $"{baseName}{newIndex}";
            parentNode.ChildNodes.Add(newNodeDO);
            // The node is first added at the end and then placed in index order among its
            // siblings.
            SortChildNodes(parentNode);
            // Subscribes the cloned data object and its attributes so that checking them can
            // update the data set.
            InitNodes();
        }

        /// <summary>
        /// Strips trailing digits: "Ind12" gives "Ind", "Pos" stays "Pos", and an all-digit name
        /// such as "123" gives an empty string.
        /// </summary>
        private string ExtractBaseName(string name)
        {
            int i = name.Length - 1;
            while (i >= 0 && char.IsDigit(name[i]))
                i--;
            return name.Substring(0, i + 1);
        }

        private int FindFirstAvailableIndex(IEnumerable<string> existingNames, string baseName)
        {
            var numbers = new HashSet<int>();
            foreach (var name in existingNames)
            {
                // A name equal to the base leaves an empty remainder that fails to parse, so a
                // bare "Ind" does not take index 1.
                if (int.TryParse(name.Substring(baseName.Length), out int number))
                {
                    numbers.Add(number);
                }
            }
            // Counting starts at 1, so index 0 is never handed out even when it is free.
            int index = 1;
            while (numbers.Contains(index))
                index++;
            return index;
        }

        private void SortChildNodes(NodeLN currentNodeLN)
        {
            // Keys compare the text prefix first and then the numeric suffix, so "Ind2" comes
            // before "Ind10", unlike a plain string sort.
            var sortedNodes = currentNodeLN.ChildNodes
                .OrderBy(n => ParseNameWithIndex(n.Name))
                .ToList();

            // The existing collection is cleared and refilled instead of being replaced by a new
            // one.
            currentNodeLN.ChildNodes.Clear();
            foreach (var node in sortedNodes)
            {
                currentNodeLN.ChildNodes.Add(node);
            }
        }

        /// <summary>
        /// Splits a name into its text part and its trailing number: "Ind07" gives ("Ind", 7), and
        /// "Pos" gives ("Pos", 0).
        /// </summary>
        private Tuple<string, int> ParseNameWithIndex(string name)
        {
            int numberStartIndex = name.Length;
            while (numberStartIndex > 0 && char.IsDigit(name[numberStartIndex - 1]))
            {
                numberStartIndex--;
            }

            string prefix = name.Substring(0, numberStartIndex);
            string numberPart = name.Substring(numberStartIndex);

            int index = 0;

            if (!string.IsNullOrEmpty(numberPart))
                int.TryParse(numberPart, out index);

            return new Tuple<string, int>(prefix, index);
        }
        #region Проверка и обновление дерезева при Dataset(Перебор ДО и ДА)

        /// <summary>
        /// CheckAllNodes only appends to this list and never clears it, so repeated walks pile up
        /// entries.
        /// </summary>
        public List<NodeBase> listDOData = new List<NodeBase>();
        /// <summary>
        /// Рекурсия перебор всего дерева
        /// </summary>
        /// <param name="node"></param>
        public void CheckAllNodes(NodeBase node)
        {
           // The walk stops at the first data object or data attribute on each branch, so a
           // checked object is added without its attributes, and checked attributes under an
           // unchecked object are not collected.
           if(node is NodeDO nodeDO)
            {
                // IsChecked is compared with true, so both false and null leave the node out.
                if (node.IsChecked == true)
                {
                    listDOData.Add(nodeDO);
                }
                return;
            }
            else if(node is NodeData nodeData)
            {
                if (node.IsChecked == true)
                {
                    listDOData.Add(nodeData);
                }
                return;
            }
            else
            {
                foreach (var item in node.ChildNodes)
                {
                    CheckAllNodes(item);
                }
            }

        }
        #endregion

        /// <summary>
        /// Adds one FCDA for each checked attribute found under the given data object. It descends
        /// only through attributes whose IsChecked is false, so a null, partly checked attribute is
        /// neither added nor searched.
        /// </summary>
        public void GetDAInDataSet(NodeData nodeData, NodeDO parentDO, NodeBase parentLN, NodeLD currentLD)
        {
            if(nodeData.IsChecked == true)
            {
                // A nested attribute is named by the path from the data object down. For DO "A"
                // with attribute "mag" inside "cVal" inside "phsA", the loop gives "cVal.mag" and
                // then "phsA.cVal.mag", and it stops when parent reaches "A".
                if (nodeData.Parent != parentDO) // data object test.dd.fff
                {
                    string Fc = ""; //test.dd
                    NodeBase parent = nodeData.Parent;
                    string name = nodeData.Name; //fff
                    do
                    {
                        name = parent.Name + "." + name;
                        // The FC is taken from the highest ancestor on the path that has one, but
                        // the checked attribute's own non-empty FCSCL overrides it on every pass.
                        if (!string.IsNullOrEmpty(parent.FCSCL))
                            Fc = parent.FCSCL;
                        if(!string.IsNullOrEmpty(nodeData.FCSCL))
                            Fc = nodeData.FCSCL;
                        parent = parent.Parent;

                    } while (parent != parentDO);

                    if (parentLN is NodeLN nodeLD)
                    {
                        // The logical node's Inst is written as text into LnInst; the device name
                        // becomes LdInst.
                        FCDA fcda = new FCDA
                        {
                            DAName = name,
                            DoName = parentDO.Name,
                            Fc = Fc,
                            LnClass = nodeLD.lnClass,
                            Prefix = nodeLD.Prefix,
                            LdInst = currentLD.Name,
                            LnInst = nodeLD.Inst.ToString()
                        };

                        // Empty strings become null so that XmlSerializer leaves those attributes
                        // out of the SCL instead of writing them empty.
                        if(fcda.LnInst == "" && fcda.LnClass == "LLN0")
                            fcda.LnInst = null;
                        if (fcda.Prefix == "")
                            fcda.Prefix = null;
                        // The entry is added only when the data set reports no existing entry with
                        // this FCDA's Name.
                        if (SelectedDataSet.CheckIsExistByName(fcda.Name) == false)
                        {
                            SelectedDataSet.FCDA.Add(fcda);
                        }
                    }

                    if (parentLN is NodeLN0 nodeLN)
                    {
                        // For LLN0 no LnInst is set at all, so it stays at the FCDA's default.
                        FCDA fcda = new FCDA
                        {
                            DAName = name,
                            DoName = parentDO.Name,
                            Fc = Fc,
                            LnClass = nodeLN.lnClass,
                            Prefix = nodeLN.Prefix,
                            LdInst = currentLD.Name
                        };

                        if (fcda.Prefix == "")
                            fcda.Prefix = null;
                        if (SelectedDataSet.CheckIsExistByName(fcda.Name) == false)
                        {
                            SelectedDataSet.FCDA.Add(fcda);
                        }
                    }
                }
                else
                {
                    // An attribute directly under the data object uses its own name as DAName and
                    // its own FCSCL as the FC.
                    if (parentLN is NodeLN nodeLD)
                    {
                        FCDA fcda = new FCDA
                        {
                            DAName = nodeData.Name,
                            DoName = parentDO.Name,
                            Fc = nodeData.FCSCL,
                            LnClass = nodeLD.lnClass,
                            Prefix = nodeLD.Prefix,
                            LdInst = currentLD.Name,
                            LnInst = nodeLD.Inst.ToString()
                        };

                        if (fcda.LnInst == "" && fcda.LnClass == "LLN0")
                            fcda.LnInst = null;

                        if (fcda.Prefix == "")
                            fcda.Prefix = null;
                        if (SelectedDataSet.CheckIsExistByName(fcda.Name) == false)
                        {
                            SelectedDataSet.FCDA.Add(fcda);
                        }
                    }

                    if (parentLN is NodeLN0 nodeLN)
                    {
                        FCDA fcda = new FCDA
                        {
                            DAName = nodeData.Name,
                            DoName = parentDO.Name,
                            Fc = nodeData.FCSCL,
                            LnClass = nodeLN.lnClass,
                            Prefix = nodeLN.Prefix,
                            LdInst = currentLD.Name,
                        };
                        if (fcda.Prefix == "")
                            fcda.Prefix = null;
                        if (SelectedDataSet.CheckIsExistByName(fcda.Name) == false)
                        {
                            SelectedDataSet.FCDA.Add(fcda);
                        }
                    }
                }
            }
            else if(nodeData.IsChecked == false)
            {
                // The children are cast to NodeData, so an attribute's subtree must hold only
                // NodeData nodes.
                foreach (NodeData childNode in nodeData.ChildNodes)
                {
                    GetDAInDataSet(childNode, parentDO, parentLN, currentLD);
                }
            }

        }
        /// <summary>
        /// Adds a whole data object as one FCDA per distinct FC among its direct attributes, with
        /// no DAName. For example, children stVal (ST), q (ST) and ctlModel (CF) give two entries,
        /// one for ST and one for CF.
        /// </summary>
        private void AddDOInDataSet(NodeDO nodeDO)
        {
            if (nodeDO.Parent is NodeLN parentLN)
            {
                if (parentLN.Parent is NodeLD currentLD)
                {
                    // A null FCSCL is collected like any other value, so attributes without an FC
                    // produce their own entry.
                    List<string> FCSCLs = new List<string>();

                    foreach (NodeData childNode in nodeDO.ChildNodes)
                    {
                        if (FCSCLs.Contains(childNode.FCSCL) == false)
                        {
                            FCSCLs.Add(childNode.FCSCL);
                        }
                    }
                    foreach (string FCSCL in FCSCLs)
                    {
                        FCDA fcda = new FCDA
                        {
                            DoName = nodeDO.Name,
                            Fc = FCSCL,
                            LnClass = parentLN.lnClass,
                            Prefix = parentLN.Prefix,
                            LdInst = currentLD.Name,
                            LnInst = parentLN.Inst.ToString()
                        };
                        // Here LnInst becomes null when it is empty or when the class is LLN0,
                        // whatever the instance value.
                        if (fcda.LnInst == "" || fcda.LnClass=="LLN0")
                            fcda.LnInst = null;
                        if (fcda.Prefix == "")
                            fcda.Prefix = null;
                        if (SelectedDataSet.CheckIsExistByName(fcda.Name) == false)
                        {
                            SelectedDataSet.FCDA.Add(fcda);
                        }
                    }
                }
            }
            // The LLN0 branch writes no LnInst, and otherwise follows the same distinct-FC rule.
            if (nodeDO.Parent is NodeLN0 parentLN0)
            {
                if (parentLN0.Parent is NodeLD currentLD)
                {
                    List<string> FCSCLs = new List<string>();

                    foreach (NodeData childNode in nodeDO.ChildNodes)
                    {
                        if (FCSCLs.Contains(childNode.FCSCL) == false)
                        {
                            FCSCLs.Add(childNode.FCSCL);
                        }
                    }
                    foreach (string FCSCL in FCSCLs)
                    {
                        FCDA fcda = new FCDA
                        {
                            DoName = nodeDO.Name,
                            Fc = FCSCL,
                            LnClass = parentLN0.lnClass,
                            Prefix = parentLN0.Prefix,
                            LdInst = currentLD.Name
                        };
                        if (fcda.Prefix == "")
                            fcda.Prefix = null;
                        if (SelectedDataSet.CheckIsExistByName(fcda.Name) == false)
                        {
                            SelectedDataSet.FCDA.Add(fcda);
                        }
                    }
                }
            }
        }

        #region ObjectsSelectedInTreeview
        public void FindNodeByName(NodeBase node)
        {
            // Assigns the node itself as the context for the detail view; no search takes place.
            SelectedDataContext = node;
        }

        private object selectedDataContext;
        public object SelectedDataContext
        {
            get { return selectedDataContext; }
            set
            {
                selectedDataContext = value;
                NotifyPropertyChanged(nameof(SelectedDataContext));
            }
        }

        private NodeBase selectedNode;
        public NodeBase SelectedNode
        {
            get { return selectedNode; }
            set
            {
                selectedNode = value;
                // SelectedNode raises no notice of its own; the change reaches the view through
                // SelectedDataContext.
                FindNodeByName(selectedNode);
            }
        }
        #endregion

        #region Selection

        /// <summary>
        /// Переменная "выбраный" набор данных
        /// </summary>
        private DataSet selectedDataSet;
        /// <summary>
        /// Every FCDA addition, and the clear at the start of RebuildDataSetFromTree, act on this
        /// data set; assigning it does not update the tree, which CheckTreeByDataSet does.
        /// </summary>
        public DataSet SelectedDataSet
        {
            get { return selectedDataSet; }
            set
            {
                selectedDataSet = value;
                NotifyPropertyChanged(nameof(SelectedDataSet));
            }
        }

        /// <summary>
        /// Переменная "выбраный" boolean значения, если isTreeCheckedByDataSet - true, то можно обновлять набор данных по дереву
        /// </summary>
        private bool isTreeCheckedByDataSet = false;


        /// <summary>
        /// Переменная "выбраное" логическое устройство
        /// </summary>
        private NodeLD selectedLogicalDevice;
        /// <summary>
        /// OnAddDataSetCommandExecuted adds new data sets to the first child of this device.
        /// </summary>
        public NodeLD SelectedLogicalDevice
        {
            get { return selectedLogicalDevice; }
            set
            {
                selectedLogicalDevice = value;
                NotifyPropertyChanged(nameof(SelectedLogicalDevice));
            }
        }
        #endregion

        #region Генерация Cid Файла и сама модель SCL

        #region Иниализация
        public void InitCidServer61850()
        {
        }

        public void InitNodes()
        {
            // The flag stays false for the whole walk, so RebuildDataSetFromTree returns early if
            // any handler fires while nodes are being enabled.
            isTreeCheckedByDataSet = false;
            foreach (NodeBase nodeLD in LDDevices.ChildNodes)
            {
                foreach (NodeBase nodeLN in ((NodeLD)nodeLD).ChildNodes)
                {
                    // The tree shape assumed here is device, then logical node, then NodeDO, then
                    // NodeData; the children are cast to those types.
                    foreach (NodeDO nodeDO in nodeLN.ChildNodes)
                    {
                        // Removing the handler before adding it leaves exactly one subscription
                        // per node, because InitNodes runs again after each add or clone.
                        nodeDO.UpdateDataSet -= UpdateDataSet; // For subscriber
                        nodeDO.UpdateDataSet += UpdateDataSet; // For subscriber
                        nodeDO.IsEnabled = true;

                        foreach (NodeData nodeData in nodeDO.ChildNodes)
                        {
                            SubNodeData(nodeData);
                        }

                    }
                }
            }
            // Rebuilding from the tree is allowed again only after every node is wired.
            isTreeCheckedByDataSet = true;
        }
        /// <summary>
        /// Recursively wires nested attributes at any depth, in the same way InitNodes wires the
        /// top-level ones.
        /// </summary>
        private void SubNodeData(NodeData nodeData)
        {
            nodeData.UpdateDataSet -= UpdateDataSet;
            nodeData.UpdateDataSet += UpdateDataSet; // For subscriber
            nodeData.IsEnabled = true;
            if (nodeData.ChildNodes.Count > 0)
            {
                foreach (NodeData nodeData1 in nodeData.ChildNodes)
                {
                    SubNodeData(nodeData1);
                }
            }
        }

        public ICommand ExpandTreeViewCommand { get; set; }
        /// <summary>
        /// Метод "схлопывания"  "разворачивания" TreView - Команда
        /// </summary>
        /// <param name="p"></param>
        private void OnExpandTreeViewCommandExecuted(object p)
        {
            // The tree is set to the opposite of the passed flag, so true collapses every node and
            // false expands them all; a value that is not a bool does nothing.
            if (p is bool isExpanded)
                UpdateIsExpandedNodes(LDDevices, !isExpanded);
        }
        public void UpdateIsExpandedNodes(NodeBase nodeBase, bool isExpanded)
        {
            // The parent's state is set before its children, and the recursion reaches every
            // descendant of the starting node.
            nodeBase.IsExpanded = isExpanded;
            if (nodeBase.ChildNodes.Count > 0)
            {
                foreach (NodeBase node in nodeBase.ChildNodes)
                {
                    UpdateIsExpandedNodes(node, isExpanded);
                }
            }
        }
        #endregion
        #region Создание, загрузка и считывание ода/Строки
        /// <summary>
        /// Создание модели Узлов
        /// </summary>
        public void GenerateTreeFromSCL()
        {
            // Fills LDDevices with nodes built from the current SCL model.
            _cidNodeTemplates.CreateTreeNode(LDDevices, SCL);
        }

        #endregion
        #region Кнопки

        public ICommand DownloadCidFileCommand { get; set; }
        private void DownloadCidFileCommandExecuted(object p)
        {
            // Writes the tree's devices and templates back into SCL first, so the saved file
            // reflects the user's edits.
            _cidNodeTemplates.RebuildDevicesAndTemplates(LDDevices, SCL);
            XmlSerializer serializer = new XmlSerializer(typeof(Model.SCL));
            // The bytes are produced before the dialog opens, and if the user cancels nothing is
            // written.
            byte[] fileBytes;
            using (var memoryStream = new MemoryStream())
            {
                serializer.Serialize(memoryStream, SCL);
                fileBytes = memoryStream.ToArray();
            }
            var saveFileDialog = new System.Windows.Forms.SaveFileDialog
            {
                Filter = "CID files (*.cid)|*.cid|All files (*.*)|*.*",
                FileName = "ExtensionCid61850.cid"
            };
            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                // FileMode.Create overwrites an existing file of the same name.
                using (var fileStream = new FileStream(saveFileDialog.FileName, FileMode.Create))
                {
                    fileStream.Write(fileBytes, 0, fileBytes.Length);
                }
            }
        }

        private void Model_PrepareToExportConfig(bool isNeedValidate)
        {
            // Pushes the edited tree into SCL before the export continues, as the download command
            // does.
            _cidNodeTemplates.RebuildDevicesAndTemplates(LDDevices, SCL);
            
            XmlSerializer serializer = new XmlSerializer(typeof(Model.SCL));
            using (var memoryStream = new MemoryStream())
            {
                serializer.Serialize(memoryStream, SCL);

                InitCidServer61850();
            }
            GenerateCFGFile();
        }

        private void Model_ParseConfigComplete()
        {
            // After a new configuration is parsed, the tree is rebuilt from SCL, rewired, and the
            // first device is selected again.
            InitCidServer61850();
            GenerateTreeFromSCL();
            InitNodes();
            if (LDDevices.ChildNodes.Count > 0)
                SelectedLogicalDevice = (NodeLD)LDDevices.ChildNodes[0];
            // A null name refreshes all bindings, because the tree, the selection and the
            // collections may all have changed.
            NotifyPropertyChanged(null);
        }

        public void GenerateCFGFile()
        {
        }
        #endregion

        #endregion

        #region Функции дерева
        /// <summary>
        /// Изменение состояния галочки на узле дерева при изменении структуры отображаемого в нем объекта данных
        /// </summary>
        /// <param name="dataSet">Выбранный набор данных, структуру которого необходимо отобразить в дереве</param>

        public void CheckTreeByDataSet(DataSet dataSet)
        {
            // With the flag false, the check changes made below cannot call
            // RebuildDataSetFromTree, which would clear the very data set being shown and refill
            // it from a half-updated tree.
            isTreeCheckedByDataSet = false;
            foreach (NodeLD node in LDDevices.ChildNodes) // поиск логического устройства с именем LDInst из набора данных в списке логических устройств
            {
                // The value goes through true first, so a device that was already unchecked still
                // receives a change to false.
                node.IsChecked = true;
                node.IsChecked = false;
                // Every device and its logical nodes are collapsed first, so afterwards only the
                // nodes matched by the data set are open.
                node.IsExpanded = false;
                foreach (NodeBase logicalNode in node.ChildNodes)
                    logicalNode.IsExpanded = false;
                // A null data set skips matching, so every logical device is only left
                // unchecked.
                if (dataSet == null)
                    continue;
                foreach (FCDA fcda in dataSet.FCDA)
                {
                    // An FCDA applies only to the device whose Name equals its LdInst.
                    if (fcda.LdInst == node.Name)
                    {
                        node.IsExpanded = true;
                        foreach (NodeBase logicalNode in node.ChildNodes) // поиск логического узла с именем LNInst из набора данных в списке логических узлов и их объектов данных
                        {
                            // Logical nodes are matched by the concatenated name; an LLN0 entry
                            // with null Prefix and LnInst gives "" + "LLN0" + "" = "LLN0".
                            if (logicalNode.Name == fcda.Prefix + fcda.LnClass + fcda.LnInst)
                            {
                                logicalNode.IsExpanded = true;
                                foreach (NodeBase dataObject in logicalNode.ChildNodes) // поиск объекта данных с именем DOName из набора данных и установка по нему галочки
                                {
                                    dataObject.IsExpanded = false;
                                    // An FCDA with no DAName refers to the whole data object, so
                                    // the object itself is checked.
                                    if (dataObject.Name == fcda.DoName && string.IsNullOrEmpty(fcda.DAName))
                                    {
                                        dataObject.IsChecked = true;
                                    }
                                    else if (dataObject.Name == fcda.DoName)
                                    {
                                        // The DAName path is followed one segment at a time, for
                                        // example "phsA.cVal.mag". A segment that is not found
                                        // leaves parentNode unchanged, so only the result of the
                                        // last lookup decides whether an attribute is checked.
                                        string[] namesNodes = fcda.DAName.Split('.');
                                        NodeData dataProperty = new NodeData("");
                                        NodeBase parentNode = dataObject;

                                        for (int i = 0; i < namesNodes.Length; i++)
                                        {
                                            // FirstOrDefault returns null when no child has that
                                            // name, and children found here are cast to NodeData.
                                            dataProperty = (NodeData)parentNode.ChildNodes.FirstOrDefault(r => r.Name == namesNodes[i]);
                                            if (dataProperty != null)
                                            {
                                                dataProperty.IsExpanded = true;
                                                parentNode = dataProperty;
                                            }
                                        }
                                        if (dataProperty != null)
                                        {
                                            dataProperty.IsChecked = true;
                                            dataObject.IsExpanded = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Later check changes made by the user rebuild the data set again.
            isTreeCheckedByDataSet = true;
        }
        #endregion
        #region UpdateDataSet
        public void UpdateDataSet(bool isChecked, NodeBase nodeBase)
        {
            // Both arguments are ignored; every change triggers a full rebuild from the whole
            // tree.
            RebuildDataSetFromTree();
        }
        /// <summary>
        /// The FCDA list is rebuilt from scratch, so its order follows the order of devices,
        /// logical nodes and data objects in the tree.
        /// </summary>
        public void RebuildDataSetFromTree()
        {
            if (!isTreeCheckedByDataSet || selectedDataSet == null)
                return;
            // The guard above keeps this line from running during tree setup or when no data
            // set is selected.
            selectedDataSet.FCDA.Clear();

            // The walk spans every device, not only SelectedLogicalDevice, so checked nodes
            // anywhere in the tree end up in the selected data set.
            foreach (NodeLD nodeLD in LDDevices.ChildNodes)
            {
                foreach (NodeBase nodeLN in nodeLD.ChildNodes)
                {
                    foreach (NodeDO nodeDO in nodeLN.ChildNodes)
                    {
                        // True adds the whole data object. False descends into its attributes;
                        // a data object is never left null, it stays false while only some of its
                        // attributes are checked.
                        if (nodeDO.IsChecked == true)
                        {
                            AddDOInDataSet(nodeDO);

                        }
                        else if (nodeDO.IsChecked == false)
                        {
                            foreach (NodeData nodeData in nodeDO.ChildNodes)
                            {
                                GetDAInDataSet(nodeData, nodeDO, nodeLN, nodeLD);
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
