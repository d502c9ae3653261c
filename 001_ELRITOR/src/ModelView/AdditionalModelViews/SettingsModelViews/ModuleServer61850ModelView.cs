/*
 * Backs the IEC 61850 server settings screen: it deserializes the CID bytes held by the device
 * model into an SCL object and turns them into an editable tree under LDDevices. The tree runs
 * from logical devices through logical nodes and data objects down to data attributes, and it is
 * written back into SCL for download or export. Users grow the tree by cloning nodes from
 * CidNodeTemplates and edit the selected dataset by ticking nodes; every DO and data node raises
 * UpdateDataSet, which rebuilds the dataset's FCDA list from the whole tree. The shared flag
 * isTreeCheckedByDataSet mutes that rebuild while code changes check states. Loading runs
 * InitCidServer61850, then GenerateTreeFromSCL, then InitNodes.
 */
namespace ELRITOR.ModelView.AdditionalModelViews.SettingsModelViews
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;
    using System.Windows.Input;
    using System.Xml;
    using System.Xml.Serialization;
    using Configuration.Sections;
    using ELRITOR.Command;
    using ELRITOR.Dialogs;
    using ELRITOR.Model;
    using ELRITOR.Model.AdditionalModels;
    using ELRITOR.Model.AdditionalModels.SettingsModels;
    using ELRITOR.Model.AdditionalModels.UserControlModels;
    using ELRITOR.Model.CidParse;
    using ELRITOR.Model.CidParse.Nodes;
    using NLog;

    /// <summary>
    /// Loads its state in the constructor and reloads it whenever the device model raises
    /// ParseConfigComplete; on PrepareToExportConfig it writes both the CID bytes and the CFG bytes
    /// back to the model.
    /// </summary>
    public class ModuleServer61850ModelView : Notifier
    {
        /// <summary>
        /// Provides the LDTemplate nodes that new devices, logical nodes and DOs are cloned from.
        /// It also builds the LDDevices tree from SCL and rebuilds SCL from that tree.
        /// </summary>
        private CidNodeTemplates _cidNodeTemplates = new CidNodeTemplates();

        /// <summary>
        /// Root of the editable tree; its own name is empty. Every loop over its children casts
        /// each child to NodeLD, so only logical devices may be added here.
        /// </summary>
        public NodeBase LDDevices { get; set; } = new NodeBase("");

        /// <summary>
        /// Calls DeviceModel.GetInstans on every access instead of caching the result in a field.
        /// </summary>
        public DeviceModel model
        {
            get { return DeviceModel.GetInstans(); }
        }

        /// <summary>
        /// Its FileData is the CID document as bytes: InitCidServer61850 reads it, and
        /// Model_PrepareToExportConfig overwrites it with the serialized SCL.
        /// </summary>
        public Iec61850Cid Iec61850Cid
        {
            get { return model.Iec61850Cid0; }
        }

        /// <summary>
        /// Receives the UTF-8 bytes produced by GenerateCFGFile.
        /// </summary>
        public Iec61850Cfg Iec61850Cfg
        {
            get { return model.Iec61850Cfg0; }
        }

        private ObservableCollection<PickedSignal> signals;
        private ObservableCollection<NavigationGroup> navGroup;
        private ObservableCollection<DataSetTab> datasets;
        private ObservableCollection<Signals> signalSources;
        private ObservableCollection<ReportsList> reports;
        private ObservableCollection<GooseReportList> gooseReports;
        private CommonSetupServer61850 commonSetup;
        private Iec61850State iec61850State;
        private SCL _SCL;
        /// <summary>
        /// False while code is changing check states, so RebuildDataSetFromTree ignores the
        /// UpdateDataSet events those changes raise; true once the tree reflects the intended
        /// state.
        /// </summary>
        private bool isTreeCheckedByDataSet = false;

        public ObservableCollection<PickedSignal> Signals
        {
            get { return signals; }
            set
            {
                signals = value;
                NotifyPropertyChanged("Signals");
            }
        }

        public ObservableCollection<NavigationGroup> NavGroup
        {
            get { return navGroup; }
            set
            {
                navGroup = value;
                NotifyPropertyChanged("NavGroup");
            }
        }

        public ObservableCollection<DataSetTab> Datasets
        {
            get { return datasets; }
            set
            {
                datasets = value;
                NotifyPropertyChanged("Datasets");
            }
        }

        public ObservableCollection<Signals> SignalSources
        {
            get { return signalSources; }
            set
            {
                signalSources = value;
                NotifyPropertyChanged("SignalSources");
            }
        }

        public ObservableCollection<ReportsList> Reports
        {
            get { return reports; }
            set
            {
                reports = value;
                NotifyPropertyChanged("Reports");
            }
        }

        public ObservableCollection<GooseReportList> GooseReports
        {
            get { return gooseReports; }
            set
            {
                gooseReports = value;
                NotifyPropertyChanged("GooseReports");
            }
        }

        public CommonSetupServer61850 CommonSetup
        {
            get { return commonSetup; }
            set
            {
                commonSetup = value;
                NotifyPropertyChanged("CommonSetup");
            }
        }

        public Iec61850State Iec61850State
        {
            get { return iec61850State; }
            set
            {
                // Besides its own name, the setter raises change notifications for Ied and
                // ChildNotes, so bindings on those names refresh when a new parse result is
                // assigned.
                iec61850State = value; 
                NotifyPropertyChanged("Iec61850State");
                NotifyPropertyChanged("Ied");
                NotifyPropertyChanged("ChildNotes");
            }
        }

        /// <summary>
        /// Set by deserializing the CID bytes and refreshed from the tree by
        /// RebuildDevicesAndTemplates before any serialization; GenerateTreeFromSCL and
        /// GenerateCFGFile read it.
        /// </summary>
        public SCL SCL
        {
            get { return _SCL; }
            set
            {
                _SCL = value;
                NotifyPropertyChanged("SCL");
            }
        }


        public ICommand AddNewLogicalDevice { get; }

        /// <summary>
        /// Adding is disabled once the tree holds 64 logical devices.
        /// </summary>
        private bool CanAddNewLogicalDeviceCommandExecuted(object p) => LDDevices.ChildNodes.Count < 64;

        /// <summary>
        /// Builds a device whose first child is a clone of the template LLN0 and whose second is a
        /// clone of LPHD1, and then appends it to the root.
        /// </summary>
        private void OnAddNewLogicalDeviceCommandExecuted(object p)
        {
            // The new name starts from the current child count and skips any number already used
            // by an existing device name.
            var newNodeLD = new NodeLD(LDDevices.GetFreeChildName("LogicalDevice"));
            var cloneNodeLLN0 = _cidNodeTemplates.CloneNodeLN0((NodeLN0) _cidNodeTemplates.LDTemplate.ChildNodes.FirstOrDefault(r => r.Name=="LLN0"));
            // The name is set explicitly so that the device's first child is named LLN0.
            // DeleteLogicalNodeCommandExecuted protects that name, and OnAddDataSetCommandExecuted
            // casts child 0 to NodeLN0, so LLN0 must be added before LPHD1.
            cloneNodeLLN0.Name = "LLN0";
            cloneNodeLLN0.Parent = newNodeLD;
            newNodeLD.ChildNodes.Add(cloneNodeLLN0);
            var cloneNodeLPHD = _cidNodeTemplates.CloneNodeLN((NodeLN) _cidNodeTemplates.LDTemplate.ChildNodes.FirstOrDefault(r => r.Name=="LPHD1"));
            cloneNodeLPHD.Parent = newNodeLD;
            newNodeLD.ChildNodes.Add(cloneNodeLPHD);
            // Parent links are set on every new node because AddDOInDataSet and GetDAInDataSet
            // find the LD and LN by walking Parent upward.
            newNodeLD.Parent = LDDevices;
            LDDevices.ChildNodes.Add(newNodeLD);
            // Hooks UpdateDataSet on the DOs and data nodes of the new device and leaves dataset
            // rebuilding enabled.
            InitNodes();
        }

        public ICommand AddNewLogicalByProfileDevice { get; }

        /// <summary>
        /// Uses the same 64-device limit as the plain add command.
        /// </summary>
        private bool CanAddNewLogicalByProfileDeviceCommandExecuted(object p) => LDDevices.ChildNodes.Count < 64;

        /// <summary>
        /// Performs exactly the same steps as OnAddNewLogicalDeviceCommandExecuted, giving a device
        /// with LLN0 and LPHD1 cloned from the template.
        /// </summary>
        private void OnAddNewLogicalByProfileDeviceCommandExecuted(object p)
        {
            var newNodeLD = new NodeLD(LDDevices.GetFreeChildName("LogicalDevice"));
            var cloneNodeLLN0 = _cidNodeTemplates.CloneNodeLN0((NodeLN0) _cidNodeTemplates.LDTemplate.ChildNodes.FirstOrDefault(r => r.Name=="LLN0"));
            cloneNodeLLN0.Name = "LLN0";
            cloneNodeLLN0.Parent = newNodeLD;
            newNodeLD.ChildNodes.Add(cloneNodeLLN0);
            var cloneNodeLPHD = _cidNodeTemplates.CloneNodeLN((NodeLN) _cidNodeTemplates.LDTemplate.ChildNodes.FirstOrDefault(r => r.Name=="LPHD1"));
            cloneNodeLPHD.Parent = newNodeLD;
            newNodeLD.ChildNodes.Add(cloneNodeLPHD);
            newNodeLD.Parent = LDDevices;
            LDDevices.ChildNodes.Add(newNodeLD);
            InitNodes();
        }

        public void AddNewLogicalNodeCommandExecuted(string NameNode, NodeLD currentNodeLD)
        {
            // A null result from the dialog means nothing is added and InitNodes is not run.
            InfoLogicalNodes infoLogicalNodes = AddNewLogicalModalDialog.ShowAddNewNode(NameNode, currentNodeLD);
            if (infoLogicalNodes != null)
            {
                // The template is looked up by the class name plus "1", so for NameNode "XCBR" the
                // template named "XCBR1" is cloned. If no template has that name, nothing is
                // added.
                var cloneNode = (NodeLN) _cidNodeTemplates.LDTemplate.ChildNodes.FirstOrDefault(r => r.Name == NameNode + "1"); 
                if (cloneNode != null)
                {
                    // Adds CountForAdd clones; a count of zero or less adds none, but InitNodes
                    // still runs.
                    for (int i = 0; i < infoLogicalNodes.CountForAdd; i++)
                    {
                        var newLN = _cidNodeTemplates.CloneNodeLN(cloneNode);
                        newLN.Parent = currentNodeLD;
                        newLN.Prefix = infoLogicalNodes.Prefix;
                        // The post-increment advances StartIndex on the dialog result itself. With
                        // StartIndex 3, CountForAdd 2 and prefix "Q", the nodes get Inst 3 and 4.
                        newLN.Inst = infoLogicalNodes.StartIndex++;
                        newLN.LnClass = infoLogicalNodes.NameLogicalNode;
                        // Continuing that example with NameLogicalNode "XCBR", the names are
                        // "QXCBR3" and "QXCBR4". The class is taken from the dialog result, not
                        // from NameNode.
                        newLN.Name = (newLN.Prefix + newLN.LnClass + newLN.Inst);
                        currentNodeLD.ChildNodes.Add(newLN);
                        NotifyPropertyChanged(null);
                    }
                    InitNodes();
                }
            }
        }

        public void AddNewDOCommandExecuted(string NameNode, NodeDO currentNodeDO)
        {
            // The dialog itself adds the DOs chosen from the templates. InitNodes then runs
            // whatever the outcome, so any new DO and its attributes get the UpdateDataSet
            // handler.
            AddNewLogicalModalDialog.ShowAddNewDONode(NameNode, currentNodeDO, _cidNodeTemplates);
            InitNodes();
        }

        public void DeleteLogicalNodeCommandExecuted(NodeLN currentNodeLN) {
            // LLN0 and LPHD1 are matched by name and never removed; any other node is taken out of
            // its own parent's child list.
            if (currentNodeLN.Name == "LLN0" || currentNodeLN.Name == "LPHD1") return;
            currentNodeLN.Parent.ChildNodes.Remove(currentNodeLN);
        }

        public void DeleteLogicalDeviceCommandExecuted(NodeLD currentNodeLD) {
            // Removes the device from the root only; datasets and the selection are left as they
            // are.
            LDDevices.ChildNodes.Remove(currentNodeLD);
        }

        public ICommand AddDataSetCommand { get; set; }

        /// <summary>
        /// Requires SelectedLogicalDevice to be set and its first child to be a NodeLN0, because
        /// the dataset list lives on that LLN0.
        /// </summary>
        public void OnAddDataSetCommandExecuted(object p)
        {
            var dataSet = new DataSet();
            // Numbers the new dataset from the current count, so with two datasets the name is
            // "DataSet3".
            dataSet.Name = "DataSet" + (((NodeLN0)SelectedLogicalDevice.ChildNodes[0]).DataSet.Count + 1).ToString();
            ((NodeLN0)SelectedLogicalDevice.ChildNodes[0]).DataSet.Add(dataSet);
        }

        /// <summary>
        /// Clones a DO into the same logical node under the lowest free number for its base name.
        /// The node's children are then re-sorted and rehooked with InitNodes.
        /// </summary>
        public void CloneDO(NodeDO nodeDO)
        {
            var cloneNode = _cidNodeTemplates.CloneNodeDO(nodeDO);
            cloneNode.Parent = nodeDO.Parent;
            // The cast requires the DO's parent to be a NodeLN.
            var nodeLN = (NodeLN)cloneNode.Parent;

            string baseName = ExtractBaseName(nodeDO.Name);
            // Any sibling whose name starts with the base name is collected. Names whose remaining
            // text is not a number, such as "Indicator" for base "Ind", are dropped later by
            // FindFirstAvailableIndex.
            var existingNames = nodeLN.ChildNodes.Where(r => r.Name.StartsWith(baseName)).Select(r => r.Name).ToList();
            // For "Ind3" with siblings "Ind1" and "Ind3", the base is "Ind" and the used numbers
            // are {1, 3}, so the clone becomes "Ind2". A DO named "Pos" with no digits gives
            // "Pos1".
            int newIndex = FindFirstAvailableIndex(existingNames, baseName);
            cloneNode.Name = $"{baseName}{newIndex}";
            nodeLN.ChildNodes.Add(cloneNode);
            SortChildNodes(nodeLN);
            InitNodes();
        }

        /// <summary>
        /// Strips trailing digits: "Ind12" gives "Ind", "Mod" stays "Mod", and an all-digit or
        /// empty name gives "".
        /// </summary>
        private string ExtractBaseName(string name)
        {
            int endIndex = name.Length - 1;
            while (endIndex >= 0 && char.IsDigit(name[endIndex]))
            {
                endIndex--;
            }
            return name.Substring(0, endIndex + 1);
        }

        /// <summary>
        /// Returns the smallest number from 1 upward that no name uses as its suffix. Suffixes that
        /// fail to parse, including empty ones and ones too large for int, are ignored, and a
        /// suffix of 0 never matters.
        /// </summary>
        private int FindFirstAvailableIndex(IEnumerable<string> existingNames, string baseName)
        {
            var usedIndexes = new HashSet<int>();
            foreach (var name in existingNames)
            {
                if (int.TryParse(name.Substring(baseName.Length), out int index))
                {
                    usedIndexes.Add(index);
                }
            }

            int newIndex = 1;
            while (usedIndexes.Contains(newIndex))
            {
                newIndex++;
            }
            return newIndex;
        }

        /// <summary>
        /// Orders children by base name and then by numeric suffix, so "Ind1", "Ind10", "Ind2"
        /// become "Ind1", "Ind2", "Ind10".
        /// </summary>
        private void SortChildNodes(NodeLN currentNodeLN)
        {
            // Tuple compares Item1 as strings first and then Item2 as ints; OrderBy is stable, so
            // equal keys keep their previous order.
            var sortedNodes = currentNodeLN.ChildNodes.OrderBy(n=>ParseNameWithIndex(n.Name)).ToList();

            // The existing collection object is refilled rather than replaced, so anything holding
            // a reference to ChildNodes sees the new order.
            currentNodeLN.ChildNodes.Clear();
            foreach (var node in sortedNodes)
            {
                currentNodeLN.ChildNodes.Add(node);
            }
        }

        /// <summary>
        /// Splits a name into its text and its trailing number: "Ind12" gives ("Ind", 12). A name
        /// without digits gives index 0, and so does a digit run too long for int, because TryParse
        /// sets index to 0 when it fails.
        /// </summary>
        private Tuple<string, int> ParseNameWithIndex(string name)
        {
            int endIndex = name.Length;
            while (endIndex > 0 && char.IsDigit(name[endIndex - 1]))
            {
                endIndex--;
            }

            string baseNamePart = name.Substring(0, endIndex);
            string indexPart = name.Substring(endIndex);
            int index = 0;
            if (!string.IsNullOrEmpty(indexPart))
            {
                int.TryParse(indexPart, out index);
            }
            return new Tuple<string, int>(baseNamePart, index);
        }

        /// <summary>
        /// Appends checked DOs and data nodes to listDOData, recursing only through nodes that are
        /// neither. Descent stops at the first DO or data node whatever its state, so ticked
        /// attributes under an unticked DO are not collected.
        /// </summary>
        public void CheckAllNodes(NodeBase node)
        {
            if (node is NodeDO nodeDO)
            {
                if (node.IsChecked == true)
                    listDOData.Add(nodeDO);
            }
            else
            {
                if (node is NodeData nodeData)
                {
                    if (node.IsChecked == true)
                        listDOData.Add(nodeData);
                }
                else
                {
                    foreach (var navLink in node.ChildNodes)
                    {
                        CheckAllNodes(navLink);
                    }
                }
            }
        }

        /// <summary>
        /// Never cleared here, so repeated CheckAllNodes calls keep adding to it unless the caller
        /// empties it first.
        /// </summary>
        public List<NodeBase> listDOData = new List<NodeBase>();

        public ModuleServer61850ModelView()
        {
            AddNewLogicalDevice = new LambdaCommand(OnAddNewLogicalDeviceCommandExecuted, CanAddNewLogicalDeviceCommandExecuted);
            AddNewLogicalByProfileDevice = new LambdaCommand(OnAddNewLogicalByProfileDeviceCommandExecuted, CanAddNewLogicalByProfileDeviceCommandExecuted);
            AddDataSetCommand = new LambdaCommand(OnAddDataSetCommandExecuted);
            
            // Must run before GenerateTreeFromSCL, which reads the SCL deserialized here. If
            // loading fails, the error is only logged and SCL stays null.
            InitCidServer61850();

            // On export the tree is pushed back into the model's CID bytes and a CFG file is
            // generated.
            model.PrepareToExportConfig += Model_PrepareToExportConfig;

            DownloadCidFileCommand = new LambdaCommand(DownloadCidFileCommandExecuted);

            ExpandTreeViewCommand = new LambdaCommand(OnExpandTreeViewCommandExecuted);
            // A newly parsed configuration reruns the same load sequence as the constructor.
            model.ParseConfigComplete += Model_ParseConfigComplete;
            GenerateTreeFromSCL();
            InitNodes();
            // When the tree is empty, SelectedLogicalDevice stays null and
            // OnAddDataSetCommandExecuted cannot be used.
            if (LDDevices.ChildNodes.Count > 0)
            {
                SelectedLogicalDevice = (NodeLD)LDDevices.ChildNodes[0];
            }
        }

        private void Model_ParseConfigComplete()
        {
            InitCidServer61850();
            GenerateTreeFromSCL();
            InitNodes();
            if (LDDevices.ChildNodes.Count > 0)
            {
                SelectedLogicalDevice = (NodeLD)LDDevices.ChildNodes[0];
            }
            // Raises a notification with a null property name after the reload.
            NotifyPropertyChanged(null);
        }

        public ICommand DownloadCidFileCommand { get; set; }

        private void DownloadCidFileCommandExecuted(object p)
        {
            // Pushes the current tree into SCL before it is serialized, so the file reflects the
            // user's edits.
            _cidNodeTemplates.RebuildDevicesAndTemplates(LDDevices, SCL);
            XmlSerializer serializer = new XmlSerializer(typeof(SCL));
            byte[] data;

            using (MemoryStream ms = new MemoryStream())
            {
                // Serialization happens before the dialog is shown, so it runs even if the user
                // cancels. Unlike export, the result is not stored in Iec61850Cid.FileData.
                serializer.Serialize(ms, SCL);
                data = ms.ToArray();
            }
            var saveDialog = new SaveFileDialog();
            saveDialog.Filter = "CID files (*.cid)|*.cid|All files (*.*)|*.*";
            saveDialog.FileName = "ExtensionCid61850.cid";

            if (saveDialog.ShowDialog() == DialogResult.OK)
            {
                // FileMode.Create makes a new file or overwrites an existing one.
                using (FileStream fileStream = new FileStream(saveDialog.FileName, FileMode.Create))
                {
                    fileStream.Write(data, 0, data.Length);
                }
            }
        }

        private void Model_PrepareToExportConfig()
        {
            // The order matters: tree into SCL, SCL into the CID bytes, the bytes reloaded into
            // SCL and Iec61850State, and only then the CFG generated from that reloaded SCL.
            _cidNodeTemplates.RebuildDevicesAndTemplates(LDDevices, SCL);
            XmlSerializer serializer = new XmlSerializer(typeof(SCL));

            using (MemoryStream ms = new MemoryStream())
            {
                serializer.Serialize(ms, SCL);
                Iec61850Cid.FileData = ms.ToArray();
                InitCidServer61850();
            }
            GenerateCFGFile();
        }

        /// <summary>
        /// Does no lookup: it only publishes the given node as SelectedDataContext.
        /// </summary>
        public void FindNodeByName(NodeBase node)
        {
            SelectedDataContext = node;
        }

        /// <summary>
        /// Restores the tree's check and expand states to show the members of dataSet. While this
        /// runs, isTreeCheckedByDataSet is false, so the UpdateDataSet events it triggers do not
        /// rewrite the dataset.
        /// </summary>
        public void CheckTreeByDataSet(DataSet dataSet)
        {
            
            isTreeCheckedByDataSet = false;
            foreach (NodeLD nodeLD in LDDevices.ChildNodes)
            {
                // Assigning true and then false makes the device's IsChecked setter run twice and
                // always end unchecked, whatever its previous value.
                nodeLD.IsChecked = true;
                nodeLD.IsChecked = false;
                nodeLD.IsExpanded = false;
                foreach (var lnNode in nodeLD.ChildNodes)
                    lnNode.IsExpanded = false;
                // A null dataset only resets each logical device; no members are searched.
                if (dataSet == null)
                {
                    continue;
                }
                foreach (var it in dataSet.FCDA)
                {
                    // An FCDA matches a device when its LdInst equals the device's name.
                    if (it.LdInst == nodeLD.Name)
                    {
                        nodeLD.IsExpanded = true;
                        foreach (var currentNodeLD_ChildNodes in nodeLD.ChildNodes)
                        {
                            // The LN name is rebuilt as Prefix + LnClass + LnInst. An LLN0 entry
                            // stored with null prefix and instance gives "LLN0", because null
                            // strings concatenate as empty.
                            if (currentNodeLD_ChildNodes.Name == it.Prefix + it.LnClass + it.LnInst)
                            {
                                currentNodeLD_ChildNodes.IsExpanded = true;
                                foreach (var fCDAstructitem in currentNodeLD_ChildNodes.ChildNodes)
                                {
                                    fCDAstructitem.IsExpanded = false;
                                    // An entry with no DAName names a whole DO, so the DO itself
                                    // is ticked.
                                    if (fCDAstructitem.Name == it.DoName && String.IsNullOrEmpty(it.DAName))
                                    {
                                        fCDAstructitem.IsChecked = true;
                                    }
                                    else
                                    {
                                        if(fCDAstructitem.Name == it.DoName)
                                        {
                                            // DAName is a dotted path below the DO, such as
                                            // "origin.orCat", which is walked one level per
                                            // segment, expanding each node found.
                                            var namesNodes = it.DAName.Split('.');
                                            NodeData nodeData = new NodeData("");
                                            NodeBase currentNode = fCDAstructitem;
                                            for (int i = 0; i < namesNodes.Length; i++)
                                            {
                                                // A missing segment leaves currentNode where it was,
                                                // and the next segment is searched there. Only the
                                                // last lookup decides whether a node is ticked, so
                                                // if the last segment is missing nothing is checked,
                                                // though levels found earlier stay expanded.
                                                nodeData = (NodeData)currentNode.ChildNodes.FirstOrDefault(r => r.Name == namesNodes[i]);
                                                if (nodeData != null)
                                                {
                                                    nodeData.IsExpanded = true;
                                                    currentNode = nodeData;
                                                }
                                            }
                                            if (nodeData != null)
                                            {
                                                nodeData.IsChecked = true;
                                                fCDAstructitem.IsExpanded = true;
                                            }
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

        public void UpdateDataSet( bool isChecked, NodeBase nodeBase)
        {
            // Ignores both arguments and rebuilds the whole dataset from the tree.
            RebuildDataSetFromTree();
        }

        public void RebuildDataSetFromTree()
        {
            // While the tree is being set up or restored this returns at once, so check-state
            // changes made by code do not overwrite SelectedDataSet; it also returns while no
            // dataset is selected.
            if (!isTreeCheckedByDataSet || SelectedDataSet == null)
            {
                return;
            }
            // The list is rebuilt from scratch, so entry order follows tree order (device, LN, DO,
            // attribute) rather than the order in which nodes were ticked.
            SelectedDataSet.FCDA.Clear();
            foreach (NodeLD currentNodeLD in LDDevices.ChildNodes)
            {
                foreach (NodeBase currentNodeLD_ChildNodes in currentNodeLD.ChildNodes)
                {
                    // Every child of a logical node is cast to NodeDO, and every child of a DO to
                    // NodeData.
                    foreach (NodeDO logicalNode_ChildNodes in currentNodeLD_ChildNodes.ChildNodes)
                    {
                        // True adds the whole DO, false searches its attributes; a DO is never
                        // left null, it stays false while only some of its attributes are
                        // ticked.
                        if (logicalNode_ChildNodes.IsChecked == true)
                        {
                            AddDOInDataSet(logicalNode_ChildNodes);
                        }
                        else if (logicalNode_ChildNodes.IsChecked == false)
                        {
                            foreach (NodeData fCDAstructitem in logicalNode_ChildNodes.ChildNodes)
                            {
                                GetDAInDataSet(fCDAstructitem, logicalNode_ChildNodes, currentNodeLD_ChildNodes, currentNodeLD);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds one FCDA for each ticked data node at or below nodeData. An unticked node is
        /// searched recursively, and a node whose IsChecked is null adds nothing and is not
        /// descended into.
        /// </summary>
        public void GetDAInDataSet(NodeData nodeData, NodeDO parentDO, NodeBase parentLN, NodeLD currentLD)
        {
            if (nodeData.IsChecked == true)
            {
                // A node nested deeper than the DO's direct children needs a dotted path. parentDO
                // must be one of its ancestors, otherwise the upward walk runs past the root.
                if (nodeData.Parent != parentDO)
                {
                    var fc = "";
                    NodeBase currentData = nodeData.Parent;

                    string daName = nodeData.Name;
                    // Walks upward, prefixing each ancestor's name. For orCat under origin under
                    // DO Pos, the result is "origin.orCat", and the walk stops on reaching Pos.
                    do
                    {
                        daName = currentData.Name + "." + daName;
                        
                        if (!String.IsNullOrEmpty(currentData.FCSCL))
                        {
                            fc = currentData.FCSCL;
                        }
                        // The node's own FCSCL wins when it is not empty. Otherwise fc ends as the
                        // FCSCL of the ancestor closest to the DO that has one, because later
                        // iterations overwrite earlier ones; with none it stays "".
                        if (!String.IsNullOrEmpty(nodeData.FCSCL))
                        {
                            fc = nodeData.FCSCL;
                        }
                        currentData = currentData.Parent;
                    } while (currentData != parentDO);
                    if (parentLN is NodeLN LN)
                    {
                        FCDA fCDA = new FCDA()
                        {
                            DAName = daName,
                            DoName = parentDO.Name,
                            Fc = fc,
                            LnClass = LN.LnClass,
                            Prefix = LN.Prefix,
                            LdInst = currentLD.Name,
                            LnInst = LN.Inst.ToString(),
                        };
                        // Empty values are replaced by null because XmlSerializer writes nothing
                        // for a null string, so the attribute is left out rather than written
                        // empty.
                        if (fCDA.LnInst == "" && fCDA.LnClass == "LLN0")
                        {
                            fCDA.LnInst = null;
                        }
                        if (fCDA.Prefix == "")
                        {
                            fCDA.Prefix = null;
                        }
                        // An entry is added only if SelectedDataSet.CheckIsExistByName finds no
                        // entry with the same Name.
                        if (!SelectedDataSet.CheckIsExistByName(fCDA.Name))
                        {
                            SelectedDataSet.FCDA.Add(fCDA);
                        }
                    }
                    // An LLN0 parent gives an entry without LnInst and takes its class from
                    // lnClass.
                    if (parentLN is NodeLN0 LN0)
                    {
                        FCDA fCDA = new FCDA()
                        {
                            DAName = daName,
                            DoName = parentDO.Name,
                            Fc = fc,
                            LnClass = LN0.lnClass,
                            Prefix = LN0.Prefix,
                            LdInst = currentLD.Name,
                        };
                        if (fCDA.Prefix == "")
                        {
                            fCDA.Prefix = null;
                        }
                        if (!SelectedDataSet.CheckIsExistByName(fCDA.Name))
                        {
                            SelectedDataSet.FCDA.Add(fCDA);
                        }
                    }
                }
                else
                {
                    // A direct child of the DO uses its own name as DAName and its own FCSCL as
                    // the FC.
                    if (parentLN is NodeLN LN)
                    {
                        FCDA fCDA = new FCDA()
                        {
                            DAName = nodeData.Name,
                            DoName = parentDO.Name,
                            Fc = nodeData.FCSCL,
                            LnClass = LN.LnClass,
                            Prefix = LN.Prefix,
                            LdInst = currentLD.Name,
                            LnInst = LN.Inst.ToString(),
                        };
                        if (fCDA.LnInst == "" && fCDA.LnClass == "LLN0")
                        {
                            fCDA.LnInst = null;
                        }
                        if (fCDA.Prefix == "")
                        {
                            fCDA.Prefix = null;
                        }
                        if (!SelectedDataSet.CheckIsExistByName(fCDA.Name))
                        {
                            SelectedDataSet.FCDA.Add(fCDA);
                        }
                    }
                    if (parentLN is NodeLN0 LN0)
                    {
                        FCDA fCDA = new FCDA()
                        {
                            DAName = nodeData.Name,
                            DoName = parentDO.Name,
                            Fc = nodeData.FCSCL,
                            LnClass = LN0.lnClass,
                            Prefix = LN0.Prefix,
                            LdInst = currentLD.Name,
                        };
                        if (fCDA.Prefix == "")
                        {
                            fCDA.Prefix = null;
                        }
                        if (!SelectedDataSet.CheckIsExistByName(fCDA.Name))
                        {
                            SelectedDataSet.FCDA.Add(fCDA);
                        }
                    }
                }
            }
            else if (nodeData.IsChecked == false)
            {
                foreach (NodeData fCDAstructitem in nodeData.ChildNodes)
                {
                    GetDAInDataSet(fCDAstructitem, parentDO, parentLN, currentLD);
                }
            }
        }

        /// <summary>
        /// Turns a fully ticked DO into one FCDA without DAName for each distinct FC among its
        /// direct children. For children stVal and q with FC ST and ctlModel with CF, that makes
        /// two entries, one for ST and one for CF.
        /// </summary>
        private void AddDOInDataSet(NodeDO nodeDO)
        {
            // The parent chain must be DO, then LN, then LD; if it is not, this block adds
            // nothing.
            if (nodeDO.Parent is NodeLN nodeLN)
            {
                if (nodeLN.Parent is NodeLD nodeLD)
                {
                    var fcs = new List<string>();
                    foreach (NodeData item in nodeDO.ChildNodes)
                    {
                        // Each distinct value is listed once, in first-seen order; a null or empty
                        // FCSCL counts as a value of its own.
                        if (!fcs.Contains(item.FCSCL))
                        {
                            fcs.Add(item.FCSCL);
                        }
                    };

                    foreach (var fc in fcs)
                    {
                        FCDA fCDA = new FCDA()
                        {
                            DoName = nodeDO.Name,
                            Fc = fc,
                            LnClass = nodeLN.lnClass,
                            Prefix = nodeLN.Prefix,
                            LdInst = nodeLD.Name,
                            LnInst = nodeLN.Inst.ToString(),
                        };
                        // Here the instance is dropped when it is empty or when the class is LLN0.
                        if (fCDA.LnInst == "" || fCDA.LnClass == "LLN0")
                        {
                            fCDA.LnInst = null;
                        }
                        if (fCDA.Prefix == "")
                        {
                            fCDA.Prefix = null;
                        }
                        if (!SelectedDataSet.CheckIsExistByName(fCDA.Name))
                        {
                            SelectedDataSet.FCDA.Add(fCDA);
                        }
                    }
                }
            }
            // Same as above for a DO under an LLN0, whose entries carry no LnInst.
            if (nodeDO.Parent is NodeLN0 nodeLN0)
            {
                if (nodeLN0.Parent is NodeLD nodeLD)
                {
                    var fcs = new List<string>();
                    foreach (NodeData item in nodeDO.ChildNodes)
                    {
                        if (!fcs.Contains(item.FCSCL))
                        {
                            fcs.Add(item.FCSCL);
                        }
                    };

                    foreach (var fc in fcs)
                    {
                        FCDA fCDA = new FCDA()
                        {
                            DoName = nodeDO.Name,
                            Fc = fc,
                            LnClass = nodeLN0.lnClass,
                            Prefix = nodeLN0.Prefix,
                            LdInst = nodeLD.Name,
                        };
                        if (fCDA.Prefix == "")
                        {
                            fCDA.Prefix = null;
                        }
                        if (!SelectedDataSet.CheckIsExistByName(fCDA.Name))
                        {
                            SelectedDataSet.FCDA.Add(fCDA);
                        }
                    }
                }
            }
        }

        private object selectedDataContext;
        public object SelectedDataContext
        {
            get { return selectedDataContext; }
            set
            {
                selectedDataContext = value;
                NotifyPropertyChanged("SelectedDataContext");
            }
        }

        private NodeBase selectedNode;
        /// <summary>
        /// The setter raises no notification of its own; it passes the node on to
        /// SelectedDataContext, which does.
        /// </summary>
        public NodeBase SelectedNode
        {
            get { return selectedNode; }
            set
            {
                selectedNode = value;
                FindNodeByName(selectedNode);
            }
        }

        private DataSet selectedDataSet;
        public DataSet SelectedDataSet
        {
            get { return selectedDataSet; }
            set
            {
                selectedDataSet = value;
                NotifyPropertyChanged("SelectedDataSet");
            }
        }

        private NodeLD selectedLogicalDevice;
        public NodeLD SelectedLogicalDevice
        {
            get { return selectedLogicalDevice; }
            set
            {
                selectedLogicalDevice = value;
                NotifyPropertyChanged("SelectedLogicalDevice");
            }
        }

        /// <summary>
        /// Deserializes the CID bytes into SCL, then parses the same bytes a second time into
        /// Iec61850State. Any failure, including null FileData, is only logged at Trace level; if
        /// the second step fails, SCL is already updated while Iec61850State keeps its old value.
        /// </summary>
        public void InitCidServer61850()
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(SCL));

                using (XmlReader reader = XmlReader.Create(new MemoryStream(Iec61850Cid.FileData)))
                {
                    SCL = (SCL)serializer.Deserialize(reader);
                }
                Iec61850State = SCLParser.CreateTree(Iec61850Cid.FileData);
            }
            catch (Exception ex)
            {
                model.Logger.Trace(ex.ToString());
            }
        }

        /// <summary>
        /// Walks three fixed levels (device, logical node, DO) and then recurses through data
        /// nodes, hooking UpdateDataSet and enabling each one. Rebuilding is muted during the walk
        /// and enabled again at the end.
        /// </summary>
        public void InitNodes()
        {
            isTreeCheckedByDataSet = false;
            foreach (NodeLD currentLD in LDDevices.ChildNodes)
            {
                foreach (NodeBase node in currentLD.ChildNodes)
                {
                    foreach (NodeDO nodeDO in node.ChildNodes)
                    {
                        // Removing before adding keeps exactly one subscription when InitNodes
                        // runs repeatedly; delegates built from the same method and target compare
                        // equal, so the removal finds the earlier one.
                        nodeDO.UpdateDataSet -= new Action<bool, NodeBase>(UpdateDataSet);
                        nodeDO.UpdateDataSet += new Action<bool, NodeBase>(UpdateDataSet);
                        nodeDO.IsEnabled = true;
                        foreach (NodeData it in nodeDO.ChildNodes)
                        {
                            SubNodeData(it);
                        }
                    }
                }
            }
            isTreeCheckedByDataSet = true;
        }

        /// <summary>
        /// Hooks and enables one data node and then every node below it, depth-first.
        /// </summary>
        private void SubNodeData(NodeData nodeData)
        {
            nodeData.UpdateDataSet -= new Action<bool, NodeBase>(UpdateDataSet);
            nodeData.UpdateDataSet += new Action<bool, NodeBase>(UpdateDataSet);
            nodeData.IsEnabled = true;

            if (nodeData.ChildNodes.Count > 0)
            {
                foreach (NodeData item in nodeData.ChildNodes)
                {
                    SubNodeData(item);
                }
            }
        }

        public void GenerateCFGFile()
        {
            try
            {
                model.Logger.Trace("Генерация CFG файла начата");
                CfgModelGenerator cfgModelGenerator = new(SCL, LDDevices);
                // If GenerateCFG throws, the assignment never happens and the previous CFG bytes
                // are kept; the error is only logged.
                Iec61850Cfg.FileData = System.Text.Encoding.UTF8.GetBytes(cfgModelGenerator.GenerateCFG());
                model.Logger.Trace("Генерация CFG файла успешно завершена");
            }
            catch (Exception ex)
            {
                model.Logger.Trace(ex.ToString());
            }
        }

        public ICommand ExpandTreeViewCommand { get; set; }
        /// <summary>
        /// A bool argument is applied inverted to the whole tree, so true collapses every node and
        /// false expands every node; any other argument is ignored.
        /// </summary>
        private void OnExpandTreeViewCommandExecuted(object p)
        {
            if(p is bool)
            {
                var isExpanded = (bool)p;
                UpdateIsExpandedNodes(LDDevices, !isExpanded);
            }
        }

        /// <summary>
        /// Sets the flag on the given node and on every descendant, recursing depth-first.
        /// </summary>
        public void UpdateIsExpandedNodes(NodeBase nodeBase, bool isExpanded)
        {
            nodeBase.IsExpanded = isExpanded;
            if(nodeBase.ChildNodes.Count > 0)
            {
                foreach ( var it in nodeBase.ChildNodes)
                {
                    UpdateIsExpandedNodes(it, isExpanded);
                }
            }
        }

        /// <summary>
        /// Fills LDDevices from the SCL loaded by InitCidServer61850, so it must run after that
        /// call and before InitNodes.
        /// </summary>
        public void GenerateTreeFromSCL()
        {
            _cidNodeTemplates.CreateTreeNode(LDDevices, SCL);
        }
    }
}
