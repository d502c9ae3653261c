/*
 * A view model for IEC 61850 server settings: it builds a tree of logical devices (LDDevices) from
 * the SCL model deserialized from the CID section bytes, lets the UI add, clone and delete
 * devices, logical nodes and data objects from templates, and keeps the selected DataSet's FCDA
 * list in step with the check marks in that tree. When the DeviceModel singleton reports
 * ParseConfigComplete, it reloads SCL, the tree and the CFG data from the model. When the
 * singleton reports PrepareToExportConfig, it prunes stale FCDA entries, rebuilds SCL from the
 * tree, writes the serialized SCL back into Iec61850Cid.FileData, regenerates the CFG text and can
 * validate the result. It also listens to the Ethernet interface and forces GOOSE publishing (set
 * point id 3) to Lan1 while the second interface is off. The isTreeCheckedByDataSet flag blocks
 * tree-to-dataset rebuilds while this code changes the tree itself.
 */
using Configuration.Sections;
using DeviceConfiguration;
using DeviceConfiguration.Sections;
using ELRITOR.Command;
using ELRITOR.Dialogs;
using ELRITOR.Model;
using ELRITOR.Model.CidParse;
using ELRITOR.Model.CidParse.Nodes;
using ELRITOR.Model.ElritorDIN_Models;
using ELRITOR.Model.HibiscusModels;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using System.Xml.Serialization;
using DeviceModel = ELRITOR.Model.ElritorDIN_Models.DeviceModel;
using TypeAndValue = ELRITOR.Model.ElritorDIN_Models.TypeAndValue;

namespace ELRITOR.ModelView.ElritorDINViewModels
{
    /// <summary>
    /// Most of the state lives in the DeviceModel singleton. This class itself holds only the node
    /// tree, the selections and the flags that link them.
    /// </summary>
    public class Settings61850ModelView : Notifier
    {
        /// <summary>Интерфейс публикации GOOSE Lan1.</summary>
        private const byte GooseInterfaceLan1 = 1;

        /// <summary>
        /// Calls GetInstans() on every access, so every property below reads the current singleton
        /// rather than a stored copy.
        /// </summary>
        public DeviceModel model => DeviceModel
            .GetInstans();

        /// <summary>
        /// Shortcuts into the model's CID and CFG sections; assignments through them change those
        /// section objects directly.
        /// </summary>
        public Iec61850Cid Iec61850Cid => model.Iec61850Cid;
        public Iec61850Cfg Iec61850Cfg => model.Iec61850Cfg;

        /// <summary>
        /// Used only on the import error path; every other trace in this class goes through
        /// model.Logger.
        /// </summary>
        private readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Выбор интерфейса публикации GOOSE доступен, только если включён второй интерфейс (IsServ2Enabled).
        /// Иначе работает только Lan1.
        /// </summary>
        public bool IsGooseInterfaceSelectionEnabled =>
            model.Ethernet?.EthernetInterface?.IsServ2Enabled ?? false;

        /// <summary>
        /// Интерфейс публикации GOOSE (SetPoint id=3): 1 = Lan1, 2 = Lan2.
        /// </summary>
        public byte GooseInterfaceValue
        {
            // While selection is disabled the getter reports Lan1 whatever the set point holds, so
            // the UI shows Lan1 even before ApplyGooseInterfaceConstraint overwrites a stored 2.
            get
            {
                if (!IsGooseInterfaceSelectionEnabled)
                {
                    return GooseInterfaceLan1;
                }

                // A missing set point reads as Lan1. Any stored value other than 2 also maps to 1;
                // for example 0 and 5 both show as Lan1.
                var sp = GetGooseInterfaceSetPoint();
                var raw = sp?.Value ?? GooseInterfaceLan1;
                return raw == 2 ? (byte)2 : (byte)1;
            }
            // Has no effect when set point id 3 does not exist, so the choice is not stored
            // anywhere.
            set
            {
                var sp = GetGooseInterfaceSetPoint();
                if (sp == null)
                {
                    return;
                }

                // При недоступном выборе Lan2 — только Lan1; иначе пишем выбор пользователя.
                var effective = IsGooseInterfaceSelectionEnabled && value == 2 ? 2 : GooseInterfaceLan1;
                // Example: picking Lan2 while selection is disabled and the stored value is
                // already 1 gives an effective value of 1, so this returns early and raises no
                // notification.
                if (sp.Value == effective)
                {
                    return;
                }

                sp.Value = effective;
                NotifyPropertyChanged(nameof(GooseInterfaceValue));
            }
        }

        /// <summary>
        /// Display list that pairs behaviour mode names with the values 1 to 5.
        /// </summary>
        public List<TypeAndValue> BehaviourModeKind { get; } = new List<TypeAndValue>()
        {
            new TypeAndValue(){DisplayName = "on", Value = 1},
            new TypeAndValue(){DisplayName = "blocked", Value = 2},
            new TypeAndValue(){DisplayName = "test", Value = 3},
            new TypeAndValue(){DisplayName = "test/blocked", Value = 4},
            new TypeAndValue(){DisplayName = "off", Value = 5},
        };

        /// <summary>
        /// Choices for GooseInterfaceValue; the values 1 and 2 are exactly the two results its
        /// getter can produce.
        /// </summary>
        public List<TypeAndValue> GooseInterfaceList { get; } = new List<TypeAndValue>
        {
            new TypeAndValue { DisplayName = "Lan1", Value = 1 },
            new TypeAndValue { DisplayName = "Lan2", Value = 2 }
        };

        /// <summary>
        /// Returns null when Settings, its SetPoints list or an entry with Id 3 is missing; every
        /// caller checks for that null.
        /// </summary>
        private SetPoint GetGooseInterfaceSetPoint() =>
            model.Settings?.SetPoints?.FirstOrDefault(p => p.Id == 3);

        /// <summary>
        /// The interface this instance is currently attached to. It is kept so the handler can be
        /// detached again when model.Ethernet holds another object after a new parse.
        /// </summary>
        private EthernetInterface _subscribedEthernetInterface;

        /// <summary>
        /// Detaches from the previously stored interface before attaching to the current one. Calls
        /// from the constructor and from each ParseConfigComplete therefore leave at most one
        /// subscription.
        /// </summary>
        private void SubscribeEthernetInterface()
        {
            if (_subscribedEthernetInterface != null)
            {
                _subscribedEthernetInterface.PropertyChanged -= EthernetInterface_PropertyChanged;
                _subscribedEthernetInterface = null;
            }

            // If no interface exists, nothing is attached and the stored reference stays null
            // until the next call.
            var ei = model.Ethernet?.EthernetInterface;
            if (ei == null)
            {
                return;
            }

            _subscribedEthernetInterface = ei;
            _subscribedEthernetInterface.PropertyChanged += EthernetInterface_PropertyChanged;
        }

        /// <summary>
        /// Only GroupWorkMode and IsServ2Enabled changes re-run the constraint, because
        /// IsGooseInterfaceSelectionEnabled depends on IsServ2Enabled.
        /// </summary>
        private void EthernetInterface_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(EthernetInterface.GroupWorkMode) &&
                e.PropertyName != nameof(EthernetInterface.IsServ2Enabled))
            {
                return;
            }

            ApplyGooseInterfaceConstraint();
        }

        /// <summary>
        /// При недоступном выборе интерфейса выставляет Lan1.
        /// Синхронизирует SetPoint id=3 с доступными интерфейсами.
        /// </summary>
        private void ApplyGooseInterfaceConstraint()
        {
            // Writes Lan1 into the set point directly instead of going through the
            // GooseInterfaceValue setter. The two notifications below then tell the UI to re-read
            // both the enablement and the value.
            if (!IsGooseInterfaceSelectionEnabled)
            {
                var sp = GetGooseInterfaceSetPoint();
                if (sp != null && sp.Value != GooseInterfaceLan1)
                {
                    sp.Value = GooseInterfaceLan1;
                }
            }

            // Raised even when nothing changed, so that after a parse or an Ethernet change the
            // bindings always pick up the new state.
            NotifyPropertyChanged(nameof(IsGooseInterfaceSelectionEnabled));
            NotifyPropertyChanged(nameof(GooseInterfaceValue));
        }

        private ObservableCollection<PickedSignal> signals;
        private ObservableCollection<NavigationGroup> navGroup;
        private ObservableCollection<DataSetTab> datasets;
        private ObservableCollection<Signals> signalSources;
        private ObservableCollection<ReportsList> reports;
        private ObservableCollection<GooseReportList> gooseReports;
        private CommonSetupServer61850 commonSetup;

        /// <summary>
        /// One template holder per view model. It clones LLN0, LPHD1, LN and DO nodes, builds the
        /// tree from SCL, and rebuilds SCL from the tree before download or export.
        /// </summary>
        CidNodeTemplates _cidNodeTemplates = new CidNodeTemplates();

        public ObservableCollection<PickedSignal> Signals
        {
            get { return signals; }
            set { signals = value; NotifyPropertyChanged(nameof(Signals)); }
        }

        public ObservableCollection<NavigationGroup> NavGroup
        {
            get { return navGroup; }
            set { navGroup = value; NotifyPropertyChanged(nameof(NavGroup)); }
        }

        public ObservableCollection<DataSetTab> Datasets
        {
            get { return datasets; }
            set { datasets = value; NotifyPropertyChanged(nameof(Datasets)); }
        }

        public ObservableCollection<Signals> SignalSources
        {
            get { return signalSources; }
            set { signalSources = value; NotifyPropertyChanged(nameof(SignalSources)); }
        }

        public ObservableCollection<ReportsList> Reports
        {
            get { return reports; }
            set { reports = value; NotifyPropertyChanged(nameof(Reports)); }
        }

        public ObservableCollection<GooseReportList> GooseReports
        {
            get { return gooseReports; }
            set { gooseReports = value; NotifyPropertyChanged(nameof(GooseReports)); }
        }

        public CommonSetupServer61850 CommonSetup
        {
            get { return commonSetup; }
            set { commonSetup = value; NotifyPropertyChanged(nameof(CommonSetup)); }
        }


        /// <summary>
        /// CheckAllNodes appends every checked DO or data node it reaches to this list.
        /// </summary>
        public List<NodeBase> listDOData = new List<Model.CidParse.Nodes.NodeBase>();

        /// <summary>
        /// Nameless root of the tree. Its children are NodeLD, their children are logical nodes,
        /// and below those come NodeDO and NodeData; the nested foreach loops cast to these types
        /// at each level.
        /// </summary>
        public NodeBase LDDevices { get; set; } = new NodeBase("");


        private Iec61850State iec61850State;
        private SCL _SCL;
        /// <summary>
        /// Set to true by the import command and reset to false by Model_ParseConfigComplete; while
        /// true, both add-device commands are disabled.
        /// </summary>
        private bool _isModelFromKiwi;

        /// <summary>
        /// Wires the commands, subscribes to the model's export, parse and ID-check events, then
        /// loads the current model state at once instead of waiting for the next parse.
        /// </summary>
        public Settings61850ModelView()
        {
            AddNewLogicalDevice = new LambdaCommand(OnAddNewLogicalDeviceCommandExecuted, CanAddNewLogicalDeviceCommandExecuted);
            AddNewLogicalByProfileDevice = new LambdaCommand(OnAddNewLogicalByProfileDeviceCommandExecuted, CanAddNewLogicalByProfileDeviceCommandExecuted);
            AddDataSetCommand = new LambdaCommand(OnAddDataSetCommandExecuted, null);
            model.PrepareToExportConfig += Model_PrepareToExportConfig;
            DownloadCidFileCommand = new LambdaCommand(DownloadCidFileCommandExecuted, null);
            ImportFromKiwi61850Command = new LambdaCommand(ImportFromKiwi61850CommandExecuted, null);
            ExpandTreeViewCommand = new LambdaCommand(OnExpandTreeViewCommandExecuted, null);
            model.ParseConfigComplete += Model_ParseConfigComplete;
            model.RequestIDTUAlreadyTaken += Model_RequestIDTUAlreadyTaken;
            SubscribeEthernetInterface();
            // Calling the parse handler directly builds SCL, the tree, the selection and the CFG
            // state for the model as it stands when the view model is created.
            Model_ParseConfigComplete();
        }

        /// <summary>
        /// Answers whether a signal id is already bound to a data node. It walks LD, LN, DO and
        /// top-level data nodes, and CheckNodeDataAndChildren covers the deeper levels; the first
        /// match returns true.
        /// </summary>
        private bool Model_RequestIDTUAlreadyTaken(uint id)
        {
            foreach (NodeLD nodeLD in LDDevices.ChildNodes)
            {
                foreach (NodeBase nodeLN in nodeLD.ChildNodes)
                {
                    foreach (NodeDO nodeDO in nodeLN.ChildNodes)
                    {
                        foreach (NodeData nodeData in nodeDO.ChildNodes)
                        {
                            if (CheckNodeDataAndChildren(nodeData, id))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// A node without CardDataInfo never matches, so unbound nodes are not reported as holding
        /// any id.
        /// </summary>
        public bool CheckIdInNodeData(NodeData nodeData, uint id)
        {
            if (nodeData.CardDataInfo == null)
                return false;
            return nodeData.CardDataInfo.SignalIdentifier == id;
        }

        /// <summary>
        /// Depth-first search: the node itself is checked first, then each child subtree, stopping
        /// at the first hit.
        /// </summary>
        private bool CheckNodeDataAndChildren(NodeData nodeData, uint id)
        {
            if (CheckIdInNodeData(nodeData, id))
                return true;
            foreach (NodeData childNode in nodeData.ChildNodes)
            {
                if (CheckNodeDataAndChildren(childNode, id))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Decodes the stored CFG bytes as UTF-8 and applies them through CfgModelGenerator to the
        /// current SCL and tree. It therefore has to run after the tree is built, as it does in
        /// Refresh61850FromModel; null FileData skips parsing.
        /// </summary>
        private void ParseCfg()
        {
            var cfgGenerator = new CfgModelGenerator(SCL, LDDevices);
            if (model.Iec61850Cfg.FileData != null)
            {
                string cfgText = Encoding.UTF8.GetString(model.Iec61850Cfg.FileData);
                cfgGenerator.ParseCFG(cfgText);
            }
        }

        /// <summary>
        /// Besides its own name, the setter raises notifications for "Ied" and "ChildNotes", so
        /// bindings on those paths refresh together with the state.
        /// </summary>
        public Iec61850State Iec61850State
        {
            get => iec61850State;
            set
            {
                iec61850State = value;
                NotifyPropertyChanged(nameof(Iec61850State));
                NotifyPropertyChanged("Ied");
                NotifyPropertyChanged("ChildNotes");
            }
        }

        /// <summary>
        /// Replaced by InitCidServer61850 on each reload. Download and export serialize it after
        /// RebuildDevicesAndTemplates has copied the tree into it.
        /// </summary>
        public SCL SCL
        {
            get => _SCL;
            set
            {
                _SCL = value;
                NotifyPropertyChanged(nameof(SCL));
            }
        }
        public ICommand AddNewLogicalDevice { get; }

        private bool CanAddNewLogicalDeviceCommandExecuted(object p)
        {
            // Adding is blocked for an imported KIWI model and once 64 logical devices exist in
            // the tree.
            return !IsModelFromKiwi && LDDevices.ChildNodes.Count < 64;
        }

        private void OnAddNewLogicalDeviceCommandExecuted(object p)
        {
            // The name starts from the current count and skips any number already used by an
            // existing device name.
            NodeLD nodeLD = new NodeLD(LDDevices.GetFreeChildName("LogicalDevice"));

            // Clones the template's LLN0 and names it "LLN0". Together with the LPHD1 clone below,
            // every new device starts with the two nodes that DeleteLogicalNodeCommandExecuted
            // refuses to remove.
            var currentTemplate = (NodeLN0)_cidNodeTemplates.LDTemplate.ChildNodes.FirstOrDefault(r => r.Name == "LLN0");
            var newNode = _cidNodeTemplates.CloneNodeLN0(currentTemplate); ;
            newNode.Name = "LLN0";
            newNode.Parent = nodeLD;
            nodeLD.ChildNodes.Add(newNode);

            // The LPHD1 clone keeps the name it has from the template, since no rename happens
            // here.
            var currentTemplate1 = (NodeLN)_cidNodeTemplates.LDTemplate.ChildNodes.FirstOrDefault(r => r.Name == "LPHD1");
            var Node1 = _cidNodeTemplates.CloneNodeLN(currentTemplate1);
            Node1.Parent = nodeLD;
            nodeLD.ChildNodes.Add(Node1);

            // Parent links are set before the nodes are added. Later walks up the tree, such as
            // AddDOInDataSet reading DO.Parent.Parent, depend on them.
            nodeLD.Parent = LDDevices;
            LDDevices.ChildNodes.Add(nodeLD);
            // Re-hooks UpdateDataSet and enables every DO and data node, including the ones just
            // cloned, and re-arms the rebuild flag.
            InitNodes();
        }
        public ICommand AddNewLogicalByProfileDevice { get; }

        private bool CanAddNewLogicalByProfileDeviceCommandExecuted(object p)
        {
            return !IsModelFromKiwi && LDDevices.ChildNodes.Count < 64;
        }

        /// <summary>
        /// Runs the same steps as OnAddNewLogicalDeviceCommandExecuted: a free "LogicalDevice"
        /// name, cloned LLN0 and LPHD1, then InitNodes.
        /// </summary>
        private void OnAddNewLogicalByProfileDeviceCommandExecuted(object p)
        {
            NodeLD nodeLD = new NodeLD(LDDevices.GetFreeChildName("LogicalDevice"));
            var currentTemplate = (NodeLN0)_cidNodeTemplates.LDTemplate.ChildNodes.FirstOrDefault(r => r.Name == "LLN0");
            var newNode = _cidNodeTemplates.CloneNodeLN0(currentTemplate); ;
            newNode.Name = "LLN0";
            newNode.Parent = nodeLD;
            nodeLD.ChildNodes.Add(newNode);

            var currentTemplate1 = (NodeLN)_cidNodeTemplates.LDTemplate.ChildNodes.FirstOrDefault(r => r.Name == "LPHD1");
            var Node1 = _cidNodeTemplates.CloneNodeLN(currentTemplate1);
            Node1.Parent = nodeLD;
            nodeLD.ChildNodes.Add(Node1);

            nodeLD.Parent = LDDevices;
            LDDevices.ChildNodes.Add(nodeLD);
            InitNodes();
        }


        /// <summary>
        /// Shows a dialog; a null result means nothing is added. The template is looked up by
        /// NameNode plus "1", so "GGIO" looks for a template child named "GGIO1".
        /// </summary>
        public void AddNewLogicalNodeCommandExecuted(string NameNode, NodeLD currentNodeLD)
        {
            var infoLogicalNodes = AddNewLogicalModalDialog.ShowAddNewNode(NameNode, currentNodeLD);
            if (infoLogicalNodes != null)
            {
                var currentTemplate = (NodeLN)_cidNodeTemplates.LDTemplate.ChildNodes.FirstOrDefault(r => r.Name == NameNode + "1");
                if (currentTemplate != null)
                {
                    // Each copy takes the current StartIndex as inst and then increments it.
                    // Example: StartIndex 3 and CountForAdd 2 give inst 3 and 4, leaving
                    // StartIndex at 5 on the dialog result.
                    for (int i = 0; i < infoLogicalNodes.CountForAdd; i++)
                    {
                        var newNode = _cidNodeTemplates.CloneNodeLN(currentTemplate);
                        newNode.Parent = currentNodeLD;
                        newNode.prefix = infoLogicalNodes.Prefix;
                        newNode.inst = infoLogicalNodes.StartIndex;
                        newNode.lnClass = infoLogicalNodes.NameLogicalNode;
                        infoLogicalNodes.StartIndex++;
                        newNode.Name = newNode.Prefix + newNode.LnClass + newNode.Inst;
                        currentNodeLD.ChildNodes.Add(newNode);
                        // Passing null as the property name signals that all bindings of this view
                        // model should refresh; it is raised once per added node.
                        NotifyPropertyChanged(null);
                    }
                    InitNodes();
                }
            }

        }

        /// <summary>
        /// The dialog adds the DO nodes itself; InitNodes afterwards hooks and enables whatever it
        /// added.
        /// </summary>
        public void AddNewDOCommandExecuted(string NameNode, NodeDO currentNodeDO)
        {
            AddNewLogicalModalDialog.ShowAddNewDONode(NameNode, currentNodeDO, _cidNodeTemplates);
            InitNodes();
        }

        /// <summary>
        /// Nodes named LLN0 or LPHD1 are never removed. The node is removed from its own parent's
        /// collection; FCDA entries that point to it stay until CheckDataSetActual drops them
        /// during export.
        /// </summary>
        public void DeleteLogicalNodeCommandExecuted(NodeLN currentNodeLN)
        {
            if (currentNodeLN.Name == "LLN0" || currentNodeLN.Name == "LPHD1")
                return;
            currentNodeLN.Parent.ChildNodes.Remove(currentNodeLN);
        }

        /// <summary>
        /// LLN0 gets no extra DOs here. The template is the first template LN with the same
        /// LnClass, and if the class has no template nothing happens.
        /// </summary>
        public void AddNewDOInLogicalNodeCommandExecuted(NodeLN currentNodeLN)
        {
            if (currentNodeLN.Name == "LLN0")
                return;
            var nameLN = currentNodeLN.LnClass;
            var currentNode = _cidNodeTemplates.LDTemplate.ChildNodes.OfType<NodeLN>().FirstOrDefault(r => r.LnClass == nameLN);
            if (currentNode != null)
            {
                AddNewDOModalDialog.ShowAddNewDOModalDialog(currentNodeLN, currentNode, _cidNodeTemplates);
                InitNodes();
            }
        }

        /// <summary>
        /// Only the tree changes here; FCDA entries naming this device are removed by
        /// CheckDataSetActual on the next export.
        /// </summary>
        public void DeleteLogicalDeviceCommandExecuted(NodeLD currentNodeLD)
        {
            LDDevices.ChildNodes.Remove(currentNodeLD);
        }

        public ICommand AddDataSetCommand { get; set; }

        public void OnAddDataSetCommandExecuted(object p)
        {
            // Assumes the selected device exists and its first child is the LLN0 node; new
            // datasets are named by count + 1, and names already taken are skipped.
            var currentNode = (NodeLN0)SelectedLogicalDevice.ChildNodes[0];
            DataSet dataSet = new DataSet();
            // Example: with DataSet1 and DataSet3 present the count gives 3, which is taken, so
            // the new set is named DataSet4.
            int dataSetIndex = currentNode.DataSet.Count + 1;
            while (currentNode.DataSet.Any(d => d.Name == "DataSet" + dataSetIndex))
                dataSetIndex++;
            dataSet.Name = "DataSet" + dataSetIndex;
            currentNode.DataSet.Add(dataSet);
        }

        /// <summary>
        /// Clones a DO into the same LN under the lowest free numeric suffix of its base name, then
        /// re-sorts the siblings and re-hooks the tree. Example: siblings Ind1, Ind2 and Ind4 give
        /// a clone of Ind2 the name Ind3.
        /// </summary>
        public void CloneDO(NodeDO nodeDO)
        {
            var newNodeDO = _cidNodeTemplates.CloneNodeDO(nodeDO);
            newNodeDO.Parent = nodeDO.Parent;
            var parentNode = (NodeLN)newNodeDO.Parent;
            string baseName = ExtractBaseName(nodeDO.Name);
            // StartsWith also matches longer names such as IndX1. Their suffix "X1" fails to parse
            // in FindFirstAvailableIndex and is ignored.
            var existingNames = parentNode.ChildNodes
                .Where(r => r.Name.StartsWith(baseName))
                .Select(r => r.Name)
                .ToList();
            int newIndex = FindFirstAvailableIndex(existingNames, baseName);
            newNodeDO.Name = $"{baseName}{newIndex}";
            parentNode.ChildNodes.Add(newNodeDO);
            // Sorting keeps the clone next to its numbered siblings instead of leaving it at the
            // end of the list.
            SortChildNodes(parentNode);
            InitNodes();
        }
        /// <summary>
        /// Strips trailing digits. For example, "Ind12" gives "Ind", "Mod" stays "Mod", and an
        /// all-digit name such as "123" gives an empty string.
        /// </summary>
        private string ExtractBaseName(string name)
        {
            int i = name.Length - 1;
            while (i >= 0 && char.IsDigit(name[i]))
            {
                i--;
            }
            return name.Substring(0, i + 1);
        }
        /// <summary>
        /// Collects the numeric suffixes after baseName and returns the smallest positive integer
        /// not among them, so indexes 1, 2 and 4 give 3 and an empty list gives 1.
        /// </summary>
        private int FindFirstAvailableIndex(IEnumerable<string> existingNames, string baseName)
        {
            HashSet<int> existingIndexes = new HashSet<int>();
            foreach (var name in existingNames)
            {
                if (int.TryParse(name.Substring(baseName.Length), out int index))
                {
                    existingIndexes.Add(index);
                }
            }
            int newIndex = 1;
            while (existingIndexes.Contains(newIndex))
            {
                newIndex++;
            }
            return newIndex;
        }
        /// <summary>
        /// Clears and re-adds the nodes instead of assigning a new collection, so the same
        /// ObservableCollection instance stays bound to the view.
        /// </summary>
        private void SortChildNodes(NodeLN currentNodeLN)
        {
            var sortedNodes = currentNodeLN.ChildNodes.OrderBy(n => ParseNameWithIndex(n.Name)).ToList();
            // The list is materialized before Clear, so the ordering is not lost when the
            // collection is emptied.
            currentNodeLN.ChildNodes.Clear();
            foreach (var sortedNode in sortedNodes)
            {
                currentNodeLN.ChildNodes.Add(sortedNode);
            }
        }

        /// <summary>
        /// Splits a name into text and trailing number so that, when sorting, Ind2 comes before
        /// Ind10. A name without digits, or with digits too large for int, gets index 0.
        /// </summary>
        private Tuple<string, int> ParseNameWithIndex(string name)
        {
            int i = name.Length;
            while (i > 0 && char.IsDigit(name[i - 1]))
            {
                i--;
            }
            string baseName = name.Substring(0, i);
            string indexPart = name.Substring(i);
            int index = 0;
            if (!string.IsNullOrEmpty(indexPart))
            {
                int.TryParse(indexPart, out index);
            }
            return new Tuple<string, int>(baseName, index);
        }

        /// <summary>
        /// Stops at any DO or data node, checked or not, adding it only if IsChecked is true. Every
        /// other node (the root, devices, logical nodes) is walked through its children.
        /// </summary>
        public void CheckAllNodes(NodeBase node)
        {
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
                foreach (var node2 in node.ChildNodes)
                {
                    CheckAllNodes(node2);
                }
            }
        }

        public ICommand DownloadCidFileCommand { get; set; }
        public ICommand ImportFromKiwi61850Command { get; set; }

        /// <summary>True — модель (CID/CFG/KiwiSection) загружена из KIWI-61850 и ещё не пересохранена.</summary>
        public bool IsModelFromKiwi
        {
            get => _isModelFromKiwi;
            private set
            {
                // Assigning the same value raises no notification.
                if (_isModelFromKiwi == value)
                {
                    return;
                }

                _isModelFromKiwi = value;
                NotifyPropertyChanged(nameof(IsModelFromKiwi));
            }
        }

        private void DownloadCidFileCommandExecuted(object p)
        {
            // Copies the tree into SCL first, so the saved file includes edits made since the last
            // export. The bytes are serialized before the dialog opens, and cancelling the dialog
            // discards them.
            _cidNodeTemplates.RebuildDevicesAndTemplates(LDDevices, SCL);
            XmlSerializer serializer = new XmlSerializer(typeof(SCL));
            byte[] buffer;
            using (var ms = new MemoryStream())
            {
                serializer.Serialize(ms, SCL);
                buffer = ms.ToArray();
            }
            var saveFileDialog = new System.Windows.Forms.SaveFileDialog
            {
                Filter = "CID files (*.cid)|*.cid|All files (*.*)|*.*",
                FileName = $"ExtensionCid61850.cid"
            };

            if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // FileMode.Create overwrites an existing file of the same name.
                using (var fs = new FileStream(saveFileDialog.FileName, FileMode.Create))
                {
                    fs.Write(buffer, 0, buffer.Length);
                }
            }
        }

        /// <summary>
        /// Imports CID, CFG and KiwiSection from a binary config file. The file is fully parsed and
        /// its CID checked as SCL before the model is touched. After that the sections are written
        /// in order, so an exception at a later step leaves the earlier writes in place and only
        /// shows the error.
        /// </summary>
        private void ImportFromKiwi61850CommandExecuted(object p)
        {
            var ofd = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "BIN (*.bin)|*.bin",
                Title = "Импорт из KIWI-61850"
            };

            // Cancelling the file dialog leaves the model unchanged.
            if (ofd.ShowDialog() != true)
            {
                return;
            }

            try
            {
                var fileBytes = File.ReadAllBytes(ofd.FileName);
                var parsed = new Config();
                var parseResult = parsed.ParseConfig(fileBytes);
                // Any result other than ALL_OK, and then a header that is not marked IsKiwiConfig,
                // stops the import before any model write.
                if (parseResult != CfgResultCode.ALL_OK)
                {
                    ErrorModalDialog.ShowErrorMessage("Не удалось разобрать файл конфигурации KIWI-61850.");
                    return;
                }

                if (!parsed.Header.IsKiwiConfig)
                {
                    ErrorModalDialog.ShowErrorMessage("Выбранный файл не является конфигурацией KIWI-61850.");
                    return;
                }

                // Sections are found by header name. A missing section, or a body of another type,
                // gives null.
                var iec61850CidSection = parsed.Sections.FirstOrDefault(x => x.Header.SectionName == "Iec61850Cid")
                    ?.Body as Iec61850Cid;
                if (iec61850CidSection?.FileData == null || iec61850CidSection.FileData.Length == 0)
                {
                    ErrorModalDialog.ShowErrorMessage("В файле отсутствует секция Iec61850Cid с моделью.");
                    return;
                }
                // A model that does not parse as SCL throws here, before anything is written, and
                // the catch below reports it.
                SCL.Deserialize(iec61850CidSection.FileData);

                // An empty stored name falls back to "iec61850.cid". The bytes are cloned so the
                // model does not share the buffer owned by the parsed config.
                Iec61850Cid.OriginalFileName = string.IsNullOrEmpty(iec61850CidSection.OriginalFileName)
                    ? "iec61850.cid"
                    : iec61850CidSection.OriginalFileName;
                Iec61850Cid.FileData = (byte[])iec61850CidSection.FileData.Clone();

                var iec61850CfgSection = parsed.Sections.FirstOrDefault(x => x.Header.SectionName == "Iec61850Cfg")
                    ?.Body as Iec61850Cfg;
                // With a CFG section present, its name, profile flag, mode and a clone of its
                // bytes replace the current ones; null bytes become an empty array.
                if (iec61850CfgSection != null)
                {
                    Iec61850Cfg.OriginalFileName = string.IsNullOrEmpty(iec61850CfgSection.OriginalFileName)
                        ? "iec61850-cid.cfg"
                        : iec61850CfgSection.OriginalFileName;
                    Iec61850Cfg.IsProfileActive = iec61850CfgSection.IsProfileActive;
                    Iec61850Cfg.ModeWork = iec61850CfgSection.ModeWork;
                    Iec61850Cfg.FileData = iec61850CfgSection.FileData != null
                        ? (byte[])iec61850CfgSection.FileData.Clone()
                        : Array.Empty<byte>();
                    Iec61850Cfg.UpdateData();
                }
                else
                {
                    // Without a CFG section, only the data is emptied; IsProfileActive, ModeWork
                    // and OriginalFileName keep their previous values.
                    Iec61850Cfg.FileData = Array.Empty<byte>();
                    Iec61850Cfg.UpdateData();
                }

                var kiwiBody = parsed.Sections.FirstOrDefault(x => x.Header.SectionName == "KiwiSection")
                    ?.Body as KiwiSection;
                ApplyKiwiSectionFromImport(kiwiBody);

                // The flag is set before the refresh. Refresh61850FromModel is used instead of
                // Model_ParseConfigComplete, which would reset IsModelFromKiwi to false.
                IsModelFromKiwi = true;
                Refresh61850FromModel();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "ImportFromKiwi61850 failed");
                ErrorModalDialog.ShowErrorMessage($"Ошибка импорта из KIWI-61850:\n{ex.Message}");
            }
        }

        /// <summary>
        /// Copies the imported KiwiSection values into the model's section, or zeroes them when the
        /// file has none.
        /// </summary>
        private void ApplyKiwiSectionFromImport(KiwiSection kiwiBody)
        {
            var target = model.KiwiSection;
            // A missing section clears the address values to 0 and replaces the inputs with an
            // empty list; PackInputSignalIds is not called in this case.
            if (kiwiBody == null)
            {
                target.Ip = 0;
                target.SubNet = 0;
                target.GateWay = 0;
                target.ListInputs = new List<InputExtRef>();
                return;
            }

            target.Ip = kiwiBody.Ip;
            target.SubNet = kiwiBody.SubNet;
            target.GateWay = kiwiBody.GateWay;
            // Each input is rebuilt from UId, Fc and FullName, so the model keeps its own
            // InputExtRef objects rather than those of the parsed file; a null list becomes empty.
            target.ListInputs = (kiwiBody.ListInputs ?? new List<InputExtRef>())
                .Select(x => new InputExtRef(x.UId, x.Fc, x.FullName))
                .ToList();
            target.PackInputSignalIds();
        }

        /// <summary>
        /// Runs after each config parse and at the end of every export. It clears the import flag
        /// and re-attaches to model.Ethernet, which may now hold a different interface object. It
        /// then re-applies the GOOSE constraint and reloads the whole 61850 view from the model.
        /// </summary>
        private void Model_ParseConfigComplete()
        {
            IsModelFromKiwi = false;
            SubscribeEthernetInterface();
            ApplyGooseInterfaceConstraint();
            Refresh61850FromModel();
        }

        /// <summary>
        /// The order matters: the SCL and state come from the CID bytes, the tree comes from SCL,
        /// InitNodes hooks the nodes, and the CFG is applied last onto that tree.
        /// </summary>
        private void Refresh61850FromModel()
        {
            InitCidServer61850();
            GenerateTreeFromSCL();
            InitNodes();
            // Selecting the first device gives OnAddDataSetCommandExecuted a target. With no
            // devices, the previous selection stays.
            if (LDDevices.ChildNodes.Count > 0)
            {
                SelectedLogicalDevice = (NodeLD)LDDevices.ChildNodes[0];
            }
            // If CID deserialization failed, InitCidServer61850 has only logged it, so the tree
            // and the CFG are built from whatever SCL was stored before.
            ParseCfg();
            NotifyPropertyChanged(null);
        }

        /// <summary>
        /// Prepares the 61850 sections for export, but only when TypeConnBaseValue equals 3; for
        /// any other value it returns at once.
        /// </summary>
        private void Model_PrepareToExportConfig(bool isNeedValidate)
        {
            if (model.TypeConnBaseValue != 3) { return; }

            ApplyGooseInterfaceConstraint();
            // Stale FCDA entries are pruned before SCL is rebuilt, so the serialized datasets no
            // longer point at removed devices, LNs or disabled DOs.
            CheckDataSetActual();
            _cidNodeTemplates.RebuildDevicesAndTemplates(LDDevices, SCL);
            XmlSerializer serializer = new XmlSerializer(typeof(SCL));
            using (var ms = new MemoryStream())
            {
                serializer.Serialize(ms, SCL);
                // The serialized SCL becomes the CID section bytes. InitCidServer61850 then
                // re-reads them so SCL and the state match exactly what was stored.
                Iec61850Cid.FileData = ms.ToArray();
                InitCidServer61850();
            }
            GenerateCFGFile();
            // Rebuilds the tree from the freshly written CID and CFG bytes. This also clears
            // IsModelFromKiwi, so an imported model counts as re-saved after export.
            Model_ParseConfigComplete();
            // Validation runs on the tree regenerated from the exported bytes.
            if (isNeedValidate)
            {
                Validate();

            }
        }

        /// <summary>
        /// Checks each device's LN0 for empty or duplicate DataSet names, empty datasets,
        /// ReportControls with an empty or duplicate name or a missing or unknown datSet, duplicate
        /// rptIDs and non-ST/MX FCs. All names are trimmed and compared case-insensitively.
        /// </summary>
        public void Validate()
        {
            var errors = new List<string>();
            var warnings = new List<string>();
            // Shared across all devices, so the same rptID in two devices is caught. For example,
            // "Rpt1" in one device and "rpt1 " in another is reported as a duplicate.
            var rptIdSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // ---- 1) Проверки по LDevice/LN0: DataSet, ReportControl и их связность + rptID уникальны ----
            foreach (NodeLD ld in LDDevices.ChildNodes) // type: NodeLD
            {
                // A device without an LN0 node is skipped entirely.
                var ln0 = ld.ChildNodes.OfType<NodeLN0>().FirstOrDefault();
                if (ln0 == null) continue;

                var dataSets = ln0.DataSet; // ObservableCollection<DataSet>
                var reportControls = ln0.ReportControl; // ObservableCollection<ReportControl>
                var gseControls = ln0.GSEControl; // ObservableCollection<GSEControl> (пока не трогаем)

                string ldName = ld.Name;

                // --- 1.1 DataSet name duplication ---
                var dataSetByName = new Dictionary<string, DataSet>(StringComparer.OrdinalIgnoreCase);
                // Empty names are reported and left out of the dictionary, so a ReportControl can
                // never resolve to an unnamed set.
                foreach (var ds in dataSets)
                {
                    string name = (ds?.Name ?? "").Trim();
                    if (string.IsNullOrEmpty(name))
                    {
                        errors.Add($"LDevice={ldName}/LN0 DataSet: пустое имя.");
                        continue;
                    }

                    // For duplicates the first DataSet stays in the dictionary; later ones are
                    // only reported.
                    if (dataSetByName.ContainsKey(name))
                    {
                        errors.Add($"LDevice={ldName}/LN0 DataSet '{name}': дублирование имени в LN0.");
                    }
                    else
                    {
                        dataSetByName[name] = ds;
                    }
                }

                // --- 1.2 DataSet без членов ---
                foreach (var kv in dataSetByName)
                {
                    var ds = kv.Value;

                    // Only dictionary entries are checked here, so a duplicate-named second
                    // DataSet is not tested for being empty.
                    int fcdaCount = ds.FCDA?.Count ?? 0;
                    if (fcdaCount == 0)
                    {
                        errors.Add($"LDevice={ldName}/LN0 DataSet '{ds.Name}': пустой набор (нет FCDA).");
                    }
                }

                // --- 1.3 ReportControl уникальность + привязка к существующему DataSet в том же LDevice ---
                var rcNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                foreach (var rc in reportControls)
                {
                    string rcName = (rc?.Name ?? "").Trim();
                    if (string.IsNullOrEmpty(rcName))
                    {
                        errors.Add($"LDevice={ldName}/LN0 ReportControl: пустой @name.");
                    }
                    else if (!rcNames.Add(rcName))
                    {
                        errors.Add($"LDevice={ldName}/LN0 ReportControl '{rcName}': дублирование @name в LN0.");
                    }

                    // The datSet check runs even when the name check failed, in which case the
                    // message shows an empty name.
                    string datSet = (rc?.DatSet ?? "").Trim();
                    if (string.IsNullOrEmpty(datSet))
                    {
                        errors.Add($"LDevice={ldName}/LN0 ReportControl '{rcName}': отсутствует @datSet.");
                    }
                    else if (!dataSetByName.ContainsKey(datSet))
                    {
                        errors.Add($"LDevice={ldName}/LN0 ReportControl '{rcName}': не найден DataSet '{datSet}' в LN0.");
                    }

                    // --- 1.4 rptID уникальность в полном IED ---
                    string rptId = (rc?.RptID ?? "").Trim();
                    // An empty rptID is neither reported nor added to the shared set.
                    if (!string.IsNullOrEmpty(rptId))
                    {
                        if (!rptIdSet.Add(rptId))
                        {
                            errors.Add($"LDevice={ldName}/LN0 ReportControl '{rcName}': дублирование rptID '{rptId}' (уникально в IED).");
                        }
                    }

                    // --- 1.5 DataSet содержит FC вне ST/MX ---
                    if (!string.IsNullOrEmpty(datSet) && dataSetByName.TryGetValue(datSet, out var ds2))
                    {
                        // Uses the DataSet that the dictionary holds for datSet. FCs are
                        // upper-cased, and a null FC becomes an empty string, which also counts as
                        // a non-ST/MX FC.
                        var fcBad = (ds2.FCDA ?? new ObservableCollection<FCDA>())
                            .Select(x => (x?.Fc ?? "").ToUpperInvariant())
                            .Where(fc => fc != "ST" && fc != "MX")
                            .Distinct()
                            .ToList();

                        if (fcBad.Count > 0)
                        {
                            errors.Add(
                                $"LDevice={ldName}/LN0 ReportControl '{rcName}': " +
                                $"DataSet '{datSet}' содержит нерекомендуемые FC для отчётов: {string.Join(", ", fcBad)}."
                            );
                        }
                    }
                }
            }

            // ---- Формируем итоговый текст ----
            if (errors.Count == 0 && warnings.Count == 0)
                return;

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

            // Only errors mark the model through SetErrorByPrepareToExport. The dialog is shown
            // whenever any message exists; with none, the method returned earlier without showing
            // anything.
            if (errors.Count > 0)
                model.SetErrorByPrepareToExport();

            ErrorModalDialog.ShowExtendedErrorMessage(sb.ToString());
        }

        /// <summary>
        /// Walks every data node at every depth and clears bindings whose signal id no longer
        /// exists in the model.
        /// </summary>
        public void CheckExistSignalsInTree()
        {

            foreach (NodeLD nodeLD in LDDevices.ChildNodes)
            {
                foreach (NodeBase nodeLN in nodeLD.ChildNodes)
                {
                    foreach (NodeDO nodeDO in nodeLN.ChildNodes)
                    {
                        foreach (NodeData nodeData in nodeDO.ChildNodes)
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

        public void CheckNodeDataRecursive(NodeData node)
        {
            foreach (NodeData nodeData in node.ChildNodes)
            {
                CheckIsExistById(nodeData);
                if (nodeData.ChildNodes.Count > 0)
                {
                    CheckNodeDataRecursive(nodeData);
                }
            }
        }

        /// <summary>
        /// Leaves a node alone when it has no binding, when its id is 0, or when the model knows
        /// the id as external. Otherwise the id must be found in the Modbus, IEC 101 or IEC 104
        /// tables, or the binding is removed.
        /// </summary>
        public void CheckIsExistById(NodeData node)
        {
            if (node.CardDataInfo == null)
                return;

            uint idFromLD = node.CardDataInfo.SignalIdentifier;
            if (idFromLD == 0)
                return;

            if (model.IsKnownExternalSignalId(idFromLD))
                return;

            // IEC 101 and IEC 104 are each searched through both their S1 and S2 lookups; all five
            // lookups must return null before the binding is cleared.
            if (model.ModbusSvr.GetTUElementByID(idFromLD) == null &&
                model.Iec101Svr.GetTUElementByID_FromS1(idFromLD) == null &&
                model.Iec101Svr.GetTUElementByID_FromS2(idFromLD) == null &&
                model.Iec104Svr.GetTUElementByID_FromS1(idFromLD) == null &&
                model.Iec104Svr.GetTUElementByID_FromS2(idFromLD) == null)
            {
                node.CardDataInfo = null;
            }
        }

        /// <summary>
        /// Gives the previous selection a black brush and the new one a "#22b14c" brush. Setting
        /// SelectedDataContext raises the notification the view listens to.
        /// </summary>
        public void FindNodeByName(NodeBase node)
        {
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

        private object selectedDataContext;

        public object SelectedDataContext
        {
            get => selectedDataContext;
            set
            {
                selectedDataContext = value;
                NotifyPropertyChanged(nameof(SelectedDataContext));
            }
        }

        private NodeBase selectedNode;
        private DataSet selectedDataSet;
        private NodeLD selectedLogicalDevice;

        /// <summary>
        /// The setter raises no notification of its own; the visible change comes through
        /// SelectedDataContext inside FindNodeByName.
        /// </summary>
        public NodeBase SelectedNode
        {
            get => selectedNode;
            set
            {
                selectedNode = value;
                FindNodeByName(selectedNode);
            }
        }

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
        /// Target device for OnAddDataSetCommandExecuted, whose first child is taken as its LN0.
        /// </summary>
        public NodeLD SelectedLogicalDevice
        {
            get => selectedLogicalDevice;
            set
            {
                selectedLogicalDevice = value;
                NotifyPropertyChanged(nameof(SelectedLogicalDevice));
            }
        }

        /// <summary>
        /// Тип работы с профилем
        /// true - активно (доступно редактирование профиля)
        /// false - не активно 
        /// </summary>

        public bool IsProfileActive
        {
            // Any non-zero byte reads as active; the setter always writes 1 or 0.
            get { return Iec61850Cfg.IsProfileActive != 0; }
            set
            {
                // The byte is stored first, so ProfileActiveChanged reads the new value through
                // the getter.
                Iec61850Cfg.IsProfileActive = (byte)(value == true ? 1 : 0);
                ProfileActiveChanged();
                NotifyPropertyChanged(nameof(IsProfileActive));
            }
        }

        /// <summary>
        /// Sets IsNeedToFile on every non-mandatory DO to the profile flag; mandatory DOs keep
        /// theirs. CheckDataSetActual later removes FCDA entries that point at DOs with
        /// IsNeedToFile false.
        /// </summary>
        public void ProfileActiveChanged()
        {
            foreach (NodeLD nodeLD in LDDevices.ChildNodes)
            {
                foreach (NodeBase nodeLN in nodeLD.ChildNodes)
                {
                    foreach (NodeDO nodeDO in nodeLN.ChildNodes)
                    {
                        if (!nodeDO.IsMandatory)
                        {
                            nodeDO.IsNeedToFile = IsProfileActive;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deserializes both SCL and Iec61850State from the CID bytes. SCL is assigned first, so if
        /// CreateTree throws, SCL is already new while the state stays old.
        /// </summary>
        public void InitCidServer61850()
        {
            try
            {

                SCL = SCL.Deserialize(Iec61850Cid.FileData);
                Iec61850State = SCLParser.CreateTree(Iec61850Cid.FileData);
            }
            catch (Exception ex)
            {
                // Failures such as null or malformed bytes are logged at trace level only, and
                // callers continue with the previous values.
                model.Logger.Trace(ex.ToString());
            }
        }

        /// <summary>
        /// Re-hooks UpdateDataSet and enables every DO and data node. The -= before += leaves
        /// exactly one handler per node, however often this runs.
        /// </summary>
        public void InitNodes()
        {
            // The flag is lowered during the walk, so no UpdateDataSet raised meanwhile rebuilds
            // the dataset. It ends up true even if it was false before the call.
            isTreeCheckedByDataSet = false;
            foreach (NodeLD nodeLD in LDDevices.ChildNodes)
            {
                foreach (NodeBase nodeLN in nodeLD.ChildNodes)
                {
                    foreach (NodeDO nodeDO in nodeLN.ChildNodes)
                    {
                        nodeDO.UpdateDataSet -= UpdateDataSet;
                        nodeDO.UpdateDataSet += UpdateDataSet;
                        nodeDO.IsEnabled = true;
                        foreach (NodeData nodeData in nodeDO.ChildNodes)
                        {
                            SubNodeData(nodeData);
                        }
                    }
                }
            }
            // Raising the flag here is what first allows RebuildDataSetFromTree to run at all,
            // since the field starts out false.
            isTreeCheckedByDataSet = true;
        }

        public void CheckActualSignals()
        {
            foreach (NodeLD nodeLD in LDDevices.ChildNodes)
            {
                foreach (NodeBase nodeLN in nodeLD.ChildNodes)
                {
                    foreach (NodeDO nodeDO in nodeLN.ChildNodes)
                    {
                        foreach (NodeData nodeData in nodeDO.ChildNodes)
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows a dataset in the tree by checking and expanding the nodes its FCDA entries name.
        /// The flag is lowered meanwhile, so these check changes do not rebuild the dataset being
        /// shown.
        /// </summary>
        public void CheckTreeByDataSet(DataSet dataSet)
        {
            isTreeCheckedByDataSet = false;
            foreach (NodeLD nodeLD in LDDevices.ChildNodes)
            {
                // IsChecked is assigned true and then false, leaving every device unchecked; all
                // devices and their LNs are collapsed before matching begins.
                nodeLD.IsChecked = true;
                nodeLD.IsChecked = false;
                nodeLD.IsExpanded = false;
                foreach (NodeBase lnNode in nodeLD.ChildNodes)
                    lnNode.IsExpanded = false;
                // A null dataset only resets each logical device; no members are searched.
                if (dataSet == null)
                    continue;
                // A device is matched when FCDA.LdInst equals its name, and an LN when its name
                // equals BuildFcdaLnName.
                foreach (FCDA fcda in dataSet.FCDA)
                {
                    if (fcda.LdInst == nodeLD.Name)
                    {
                        nodeLD.IsExpanded = true;
                        foreach (NodeBase nodeLN in nodeLD.ChildNodes)
                        {
                            if (nodeLN.Name == BuildFcdaLnName(fcda))
                            {
                                nodeLN.IsExpanded = true;
                                foreach (NodeDO nodeDO in nodeLN.ChildNodes)
                                {
                                    nodeDO.IsExpanded = false;
                                    // An FCDA without DAName checks the whole DO. Every DO is
                                    // collapsed first and expanded again only if a data attribute
                                    // under it gets checked.
                                    if (nodeDO.Name == fcda.DoName && string.IsNullOrEmpty(fcda.DAName))
                                    {
                                        nodeDO.IsChecked = true;
                                    }
                                    else if (nodeDO.Name == fcda.DoName)
                                    {
                                        // A dotted DAName such as "mag.f" finds "mag" under the DO
                                        // and then "f" under "mag", expanding each level it finds.
                                        // A missing segment leaves the search at the same level
                                        // for the next segment.
                                        var namesNodes = fcda.DAName.Split('.');
                                        NodeData nodeData = new NodeData("");
                                        NodeBase currentChildNodes = nodeDO;
                                        for (int i = 0; i < namesNodes.Length; i++)
                                        {
                                            nodeData = (NodeData)currentChildNodes.ChildNodes.FirstOrDefault(r => r.Name == namesNodes[i]);
                                            if (nodeData != null)
                                            {
                                                nodeData.IsExpanded = true;
                                                currentChildNodes = nodeData;
                                            }
                                        }
                                        // Only the result of the last segment's lookup is checked,
                                        // so if the last segment is missing nothing is checked for
                                        // this FCDA.
                                        if (nodeData != null)
                                        {
                                            nodeData.IsChecked = true;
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

        /// <summary>
        /// Recursively hooks UpdateDataSet on a data node and all its descendants and enables them.
        /// </summary>
        private void SubNodeData(NodeData nodeData)
        {
            // An explicit delegate built from the same method equals the method-group delegate, so
            // this -= removes a handler added by InitNodes or by an earlier call.
            nodeData.UpdateDataSet -= new Action<bool, NodeBase>(UpdateDataSet);
            nodeData.UpdateDataSet += new Action<bool, NodeBase>(UpdateDataSet);
            nodeData.IsEnabled = true;
            if (nodeData.ChildNodes.Count > 0)
            {
                foreach (NodeData nodeChild in nodeData.ChildNodes)
                {
                    SubNodeData(nodeChild);
                }
            }
        }

        /// <summary>
        /// Generates CFG text from the current SCL and tree and stores it as UTF-8 bytes in the CFG
        /// section.
        /// </summary>
        public void GenerateCFGFile()
        {
            try
            {
                model.Logger.Trace("Генерация CFG файла начата");
                var cfgGenerator = new CfgModelGenerator(SCL, LDDevices);
                string cfgText = cfgGenerator.GenerateCFG();
                Iec61850Cfg.FileData = Encoding.UTF8.GetBytes(cfgText);
                model.Logger.Trace("Генерация CFG файла успешно завершена");
            }
            catch (Exception ex)
            {
                model.Logger.Trace(ex.ToString());
                // On failure the CFG bytes keep their previous value and the model is marked as
                // having an export error.
                model.SetErrorByPrepareToExport();
            }
        }

        /// <summary>
        /// Rebuilds LDDevices' children from SCL through the templates; node hooks are added
        /// afterwards by InitNodes.
        /// </summary>
        public void GenerateTreeFromSCL()
        {
            _cidNodeTemplates.CreateTreeNode(LDDevices, SCL);
        }

        public ICommand ExpandTreeViewCommand { get; set; }
        private void OnExpandTreeViewCommandExecuted(object p)
        {
            if (p is bool)
            {
                var value = (bool)p;
                // The bool is inverted: true collapses the whole tree and false expands it. A
                // parameter that is not a bool does nothing.
                UpdateIsExpandedNodes(LDDevices, !value);
            }
        }

        /// <summary>
        /// Sets IsExpanded on the node itself and recursively on every descendant, root included.
        /// </summary>
        public void UpdateIsExpandedNodes(NodeBase nodeBase, bool isExpanded)
        {
            nodeBase.IsExpanded = isExpanded;
            if (nodeBase.ChildNodes.Count > 0)
            {
                foreach (NodeBase nodeBase2 in nodeBase.ChildNodes)
                {
                    UpdateIsExpandedNodes(nodeBase2, isExpanded);
                }
            }
        }

        /// <summary>
        /// Самостоятельное обновление dataset при изменении флага в дереве объекта 61850
        /// </summary>
        /// <param name="isChecked"></param>
        /// <param name="nodeBase"></param>
        public void UpdateDataSet(bool isChecked, NodeBase nodeBase)
        {
            // The arguments are ignored; any check change triggers a full rebuild of the selected
            // dataset.
            RebuildDataSetFromTree();
        }

        /// <summary>
        /// Removes every FCDA entry from every LN0 dataset unless it still resolves to an existing
        /// device (by LdInst), an LN (by prefix, class and instance) and a DO with IsNeedToFile set
        /// (by name). DAName is not checked, and results go only to the console.
        /// </summary>
        public void CheckDataSetActual()
        {
            foreach (var nodeLD in LDDevices.ChildNodes.OfType<NodeLD>())
            {
                var nodeLN0 = nodeLD.ChildNodes.OfType<NodeLN0>().FirstOrDefault();
                if (nodeLN0 != null)
                {
                    foreach (var dataSet in nodeLN0.DataSet)
                    {
                        List<FCDA> removedList = new List<FCDA>();
                        foreach (var fcda in dataSet.FCDA)
                        {
                            var currentLD = LDDevices.ChildNodes.OfType<NodeLD>()
                                .FirstOrDefault(ld => ld.Name == fcda.LdInst);
                            // Removals are collected first and applied after the loop, because
                            // removing from the collection inside its own foreach would throw.
                            if (currentLD == null)
                            {
                                Console.WriteLine($"❌ Не найден LDevice '{fcda.LdInst}' для FCDA '{fcda.Name}'");
                                removedList.Add(fcda);
                                continue;
                            }
                            // A null prefix and an empty one compare equal. The instance is
                            // compared as text against NormalizeFcdaLnInst, so for example an LN
                            // with Inst 0 matches an FCDA whose LnInst is null. An LN0 node
                            // matches only LLN0 entries with no prefix and no instance.
                            var currentLN = currentLD.ChildNodes.FirstOrDefault(node =>
                                (node is NodeLN ln &&
                                 (ln.Prefix ?? "") == (fcda.Prefix ?? "") &&
                                 ln.LnClass == fcda.LnClass &&
                                 ln.Inst.ToString() == NormalizeFcdaLnInst(fcda))
                                || (node is NodeLN0 && string.IsNullOrEmpty(fcda.Prefix) && fcda.LnClass == "LLN0" && string.IsNullOrEmpty(fcda.LnInst))
                            );
                            if (currentLN == null)
                            {
                                Console.WriteLine($"❌ Не найден LN/LLN0 '{fcda.Prefix}{fcda.LnClass}{NormalizeFcdaLnInst(fcda)}' в LDevice '{fcda.LdInst}'");
                                removedList.Add(fcda);
                                continue;
                            }
                            IEnumerable<NodeDO> doCandidates;
                            if (currentLN is NodeLN foundLN)
                                doCandidates = foundLN.ChildNodes.OfType<NodeDO>();
                            else if (currentLN is NodeLN0 foundLN0)
                                doCandidates = foundLN0.ChildNodes.OfType<NodeDO>();
                            else
                                doCandidates = Enumerable.Empty<NodeDO>();

                            // DOs with IsNeedToFile false count as missing, so turning the profile
                            // off drops FCDA entries for non-mandatory DOs.
                            var isExistDO = doCandidates.Where(d => d.IsNeedToFile)
                                                        .FirstOrDefault(doNode => doNode.Name == fcda.DoName);

                            if (isExistDO == null)
                            {
                                Console.WriteLine($"❌ DO '{fcda.DoName}' не найден/отключён (IsNeedToFile=false) в '{fcda.Prefix}{fcda.LnClass}{fcda.LnInst}' LDevice '{fcda.LdInst}'");
                                removedList.Add(fcda);
                                continue;
                            }
                          
                            Console.WriteLine($"✅ FCDA '{fcda.Name}' — корректен");
                        }
                        // Removal by reference from the dataset's own collection, after
                        // enumeration has finished.
                        foreach (var fcda in removedList)
                        {
                            dataSet.FCDA.Remove(fcda);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Normalizes an FCDA's LN instance text for name matching: LLN0 (any letter case) keeps
        /// its instance or gets an empty string, and every other class falls back to "0".
        /// </summary>
        private static string NormalizeFcdaLnInst(FCDA fcda)
        {
            if (fcda == null)
                return "0";

            // LLN0: LnInst хранится как null → в имени пустая строка
            if (string.Equals(fcda.LnClass, "LLN0", StringComparison.OrdinalIgnoreCase))
            {
                // An LLN0 entry's instance is kept as it is when set, and a null becomes the empty
                // string used in the LLN0 node name.
                return fcda.LnInst ?? "";
            }

            // Обычные LN: если null/пусто — это ошибка данных, считаем 0
            if (!string.IsNullOrEmpty(fcda.LnInst))
                return fcda.LnInst;

            // A null or empty instance on an ordinary LN, and a null FCDA, both give "0".
            return "0";
        }

        /// <summary>
        /// Example: prefix "A", class GGIO and LnInst "2" give "AGGIO2". A null prefix adds
        /// nothing, so an LLN0 entry gives "LLN0".
        /// </summary>
        private static string BuildFcdaLnName(FCDA fcda)
        {
            return fcda.Prefix + fcda.LnClass + NormalizeFcdaLnInst(fcda);
        }

        /// <summary>
        /// While false, RebuildDataSetFromTree does nothing. InitNodes and CheckTreeByDataSet lower
        /// it around their own tree changes and raise it afterwards.
        /// </summary>
        private bool isTreeCheckedByDataSet = false;

        /// <summary>
        /// Clears the selected dataset and refills it from the current check marks. It does nothing
        /// before the first InitNodes, while the flag is lowered, or when no dataset is selected.
        /// </summary>
        public void RebuildDataSetFromTree()
        {
            if (!isTreeCheckedByDataSet || SelectedDataSet == null)
                return;
            // Сначала очищаем существующий список элементов датасета
            SelectedDataSet.FCDA.Clear();
            foreach (NodeLD nodeLD in LDDevices.ChildNodes)
            {
                foreach (NodeBase nodeLN in nodeLD.ChildNodes)
                {
                    foreach (NodeDO nodeDO in nodeLN.ChildNodes)
                    {
                        //Если установлен галочка целиком то добавляем полностью DO
                        if (nodeDO.IsChecked == true)
                        {
                            // A fully checked DO becomes one FCDA per ST or MX FC found among its
                            // direct children, without a DAName; otherwise its data attributes are
                            // searched one by one.
                            AddDOInDataSet(nodeDO);
                        }
                        //Иначе добавляем только отдельные DA
                        else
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

        /// <summary>
        /// Adds a checked data node as one FCDA with a dotted DAName. An unchecked node passes the
        /// search on to its children; a checked node's children are not visited.
        /// </summary>
        public void GetDAInDataSet(NodeData nodeData, NodeDO parentDO, NodeBase parentLN, NodeLD currentLD)
        {
            if (nodeData.IsChecked == true)
            {
                // A nested node's path is built by walking parents up to the DO. For example, "f"
                // under "mag" under the DO gives the DAName "mag.f".
                if (nodeData.Parent != parentDO)
                {
                    string fc = "";
                    var currentNode = nodeData.Parent;
                    string namesNode = nodeData.Name;

                    // The node's own FC wins whenever it is set. Otherwise the last ancestor with
                    // an FC wins, and since the walk goes upward, that is the highest one below
                    // the DO.
                    do
                    {
                        namesNode = currentNode.Name + "." + namesNode;
                        if (!string.IsNullOrEmpty(currentNode.FCSCL))
                        {
                            fc = (currentNode).FCSCL;
                        }

                        if (!string.IsNullOrEmpty(nodeData.FCSCL))
                            fc = nodeData.FCSCL;
                        currentNode = currentNode.Parent;
                    } while (currentNode != parentDO);


                    if (parentLN is NodeLN currentNodeLN)
                    {
                        FCDA fcda = new FCDA()
                        {
                            DAName = namesNode,
                            DoName = parentDO.Name,
                            Fc = fc,
                            LnClass = currentNodeLN.lnClass,
                            Prefix = currentNodeLN.Prefix,
                            LdInst = currentLD.Name,
                            LnInst = currentNodeLN.Inst.ToString()
                        };
                        // An empty prefix and an empty LLN0 instance become null, matching how
                        // CheckDataSetActual and NormalizeFcdaLnInst treat absent values.
                        if (fcda.LnInst == "" && fcda.LnClass == "LLN0") fcda.LnInst = null;
                        if (fcda.Prefix == "") fcda.Prefix = null;
                        // Entries whose FCDA.Name is already in the dataset are skipped. The
                        // return below means a non-ST/MX FC adds nothing for this node.
                        if (!SelectedDataSet.CheckIsExistByName(fcda.Name))
                        {
                            if (fcda.Fc != "ST" && fcda.Fc != "MX") { return; }
                            SelectedDataSet.FCDA.Add(fcda);
                        }
                    }
                    if (parentLN is NodeLN0 currentNodeLN0)
                    {
                        FCDA fcda = new FCDA()
                        {
                            DAName = namesNode,
                            DoName = parentDO.Name,
                            Fc = fc,
                            LnClass = currentNodeLN0.lnClass,
                            Prefix = currentNodeLN0.Prefix,
                            LdInst = currentLD.Name
                        };
                        if (fcda.Prefix == "") fcda.Prefix = null;
                        if (!SelectedDataSet.CheckIsExistByName(fcda.Name))
                        {
                            if (fcda.Fc != "ST" && fcda.Fc != "MX") { return; }
                            SelectedDataSet.FCDA.Add(fcda);
                        }
                    }
                }
                else //Тут создаем объект для непосредственных child DA. Сделано для того чтобы правильно указать FC если оно было изменено
                {
                    // A direct child of the DO uses its own FCSCL as the FC and its own name as
                    // the DAName.
                    if (parentLN is NodeLN currentNodeLN)
                    {
                        FCDA fcda = new FCDA()
                        {
                            DAName = nodeData.Name,
                            DoName = parentDO.Name,
                            Fc = nodeData.FCSCL,
                            LnClass = currentNodeLN.lnClass,
                            Prefix = currentNodeLN.Prefix,
                            LdInst = currentLD.Name,
                            LnInst = currentNodeLN.Inst.ToString()
                        };
                        if (fcda.LnInst == "" && fcda.LnClass == "LLN0") fcda.LnInst = null;
                        if (fcda.Prefix == "") fcda.Prefix = null;
                        if (!SelectedDataSet.CheckIsExistByName(fcda.Name))
                        {
                            if (fcda.Fc != "ST" && fcda.Fc != "MX") { return; }
                            SelectedDataSet.FCDA.Add(fcda);
                        }
                    }
                    if (parentLN is NodeLN0 currentNodeLN0)
                    {
                        FCDA fcda = new FCDA()
                        {
                            DAName = nodeData.Name,
                            DoName = parentDO.Name,
                            Fc = nodeData.FCSCL,
                            LnClass = currentNodeLN0.lnClass,
                            Prefix = currentNodeLN0.Prefix,
                            LdInst = currentLD.Name
                        };
                        if (fcda.Prefix == "") fcda.Prefix = null;
                        if (!SelectedDataSet.CheckIsExistByName(fcda.Name))
                        {
                            if (fcda.Fc != "ST" && fcda.Fc != "MX") { return; }
                            SelectedDataSet.FCDA.Add(fcda);
                        }
                    }
                }
            }
            else
            {
                // Only unchecked nodes reach this point; their children are searched with the same
                // DO, LN and device context.
                foreach (NodeData node in nodeData.ChildNodes)
                {
                    GetDAInDataSet(node, parentDO, parentLN, currentLD);
                }
            }
        }

        /// <summary>
        /// Adds one FCDA per distinct FC among the DO's direct children. Example: stVal, q and t
        /// under ST and ctlModel under CF give a single ST entry, and CF is dropped.
        /// </summary>
        private void AddDOInDataSet(NodeDO nodeDO)
        {
            if (nodeDO.Parent is NodeLN currentNodeLN)
            {
                if (currentNodeLN.Parent is NodeLD currentNodeLD)
                {
                    List<string> fcNames = new List<string>();
                    // Only the DO's direct children are read for FC values; deeper data nodes do
                    // not add FCs here.
                    foreach (NodeData nodeData in nodeDO.ChildNodes)
                    {
                        if (!fcNames.Contains(nodeData.FCSCL))
                        {
                            fcNames.Add(nodeData.FCSCL);
                        }
                    }
                    foreach (var fcName in fcNames)
                    {
                        FCDA fcda = new FCDA()
                        {
                            DoName = nodeDO.Name,
                            Fc = fcName,
                            LnClass = currentNodeLN.lnClass,
                            Prefix = currentNodeLN.Prefix,
                            LdInst = currentNodeLD.Name,
                            LnInst = currentNodeLN.Inst.ToString()
                        };
                        // Entries with an FC other than ST or MX are dropped.
                        if (fcda.Fc != "ST" && fcda.Fc != "MX") //выпилил пользовательские FC (UC и SG)
                        { continue; }
                        // Under an LN parent, the instance becomes null when it is empty or when
                        // the class is LLN0.
                        if (fcda.LnInst == "" || fcda.LnClass == "LLN0")
                            fcda.LnInst = null;
                        if (fcda.Prefix == "")
                            fcda.Prefix = null;
                        if (!SelectedDataSet.CheckIsExistByName(fcda.Name))
                        {
                            SelectedDataSet.FCDA.Add(fcda);
                        }
                    }
                }
            }
            // Under an LN0 parent, LnInst is never set, and an empty prefix becomes null.
            if (nodeDO.Parent is NodeLN0 currentNodeLN0)
            {
                if (currentNodeLN0.Parent is NodeLD currentNodeLD)
                {
                    List<string> fcNames = new List<string>();
                    foreach (NodeData nodeData in nodeDO.ChildNodes)
                    {
                        if (!fcNames.Contains(nodeData.FCSCL))
                        {
                            fcNames.Add(nodeData.FCSCL);
                        }
                    }
                    foreach (var fcName in fcNames)
                    {
                        FCDA fcda = new FCDA()
                        {
                            DoName = nodeDO.Name,
                            Fc = fcName,
                            LnClass = currentNodeLN0.lnClass,
                            Prefix = currentNodeLN0.Prefix,
                            LdInst = currentNodeLD.Name,
                        };

                        if (fcda.Fc != "ST" && fcda.Fc != "MX") //выпилил пользовательские FC (UC и SG)
                        { continue; }
                        if (fcda.Prefix == "")
                            fcda.Prefix = null;
                        if (!SelectedDataSet.CheckIsExistByName(fcda.Name))
                        {
                            SelectedDataSet.FCDA.Add(fcda);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Trims and upper-cases an FC; a blank or null FC becomes null and so never counts as ST
        /// or MX.
        /// </summary>
        private static string NormFc(string fc)
        {
            if (string.IsNullOrWhiteSpace(fc)) return null;
            return fc.Trim().ToUpperInvariant();
        }

        /// <summary>
        /// Exact, case-sensitive comparison; callers are expected to pass an FC already normalized
        /// by NormFc.
        /// </summary>
        private static bool IsSTorMX(string fc) => fc == "ST" || fc == "MX";
        /// <summary>
        /// Adds an FCDA for every ST or MX node at any depth under a DO, ignoring check marks, and
        /// keeps descending even after adding. Example: "mag" with an empty prefix gives "mag", and
        /// its child "f" gives "mag.f".
        /// </summary>
        private void AddDaTree(NodeData node, string doName, string daPathPrefix, NodeBase parentLN, NodeLD parentLD)
        {
            string daFullPath = string.IsNullOrEmpty(daPathPrefix)
                ? node.Name
                : daPathPrefix + "." + node.Name;

            // The FC is normalized, so for example " st " counts as ST and is stored upper-cased.
            var fc = NormFc(node.FCSCL);
            if (IsSTorMX(fc))
            {
                var fcda = new FCDA()
                {
                    DoName = doName,
                    DAName = daFullPath,
                    Fc = fc
                };

                // Заполняем LD/LN из parentLN
                if (parentLN is NodeLN pln)
                {
                    // Under an LN parent the device, class, prefix and instance are filled in;
                    // under an LN0 parent the instance is left null.
                    fcda.LnClass = pln.lnClass;
                    fcda.Prefix = string.IsNullOrEmpty(pln.Prefix) ? null : pln.Prefix;
                    fcda.LdInst = parentLD.Name;
                    fcda.LnInst = pln.Inst.ToString();
                }
                else if (parentLN is NodeLN0 ln0)
                {
                    fcda.LnClass = ln0.lnClass;
                    fcda.Prefix = string.IsNullOrEmpty(ln0.Prefix) ? null : ln0.Prefix;
                    fcda.LdInst = parentLD.Name;
                    fcda.LnInst = null;
                }

                // Entries whose FCDA.Name already exists in the selected dataset are not added
                // again.
                if (!SelectedDataSet.CheckIsExistByName(fcda.Name))
                    SelectedDataSet.FCDA.Add(fcda);
            }

            // DA-детей обходим по дереву (ST/MX могут быть на любой глубине)
            foreach (NodeData ch in node.ChildNodes)
                AddDaTree(ch, doName, daFullPath, parentLN, parentLD);
        }
    }
}
