/*
 * Loads a complete CID template from an embedded resource into an SCL object model and turns it
 * into an editable node tree: logical device, then LLN0 and other logical nodes, then data
 * objects, then data attributes or sub data objects, then nested attributes. Named accessors hand
 * out the template's logical nodes, and the Clone methods make independent copies of them for a
 * user's own tree. RebuildDevicesAndTemplates goes the other way, writing a tree back into an SCL.
 * It regenerates the device list and the LNodeType, DOType, DAType and EnumType lists, reusing a
 * structurally equal type where one exists and otherwise choosing a free id. Two pieces of state
 * are shared: the template SCL, and the enum types saved by RebuildDevicesAndTemplates, which the
 * Create*FromNode methods read while it runs.
 */
using ELRITOR.Model.CidParse.Nodes;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

namespace ELRITOR.Model
{
  public class CidNodeTemplates
  {
    /// <summary>
    /// Template document deserialized from the embedded resource; besides feeding the node tree,
    /// its EnumType list is the first place missing enum types are copied from during a rebuild.
    /// </summary>
    private SCL SCL;

    /// <summary>
    /// The target SCL's own EnumType definitions, kept by RebuildDevicesAndTemplates before it
    /// clears them; an enum type the template lacks is copied back from here.
    /// </summary>
    private List<EnumType> loadedEnumTypes = new List<EnumType>();

    /// <summary>
    /// Root of the template tree; its children are the NodeLD objects built from the template's
    /// LDevice entries, in file order.
    /// </summary>
    private NodeBase LDDevices { get; set; } = new NodeBase("");

    public NodeLD EmptyLogicalDevice { get; set; }

    public NodeLD LogicalDeviceWithStandart { get; set; }

    /// <summary>
    /// Each accessor searches the first template device on every call and returns the live template
    /// node, or null when no child has that name; callers wanting their own copy pass the result to
    /// CloneNodeLN or CloneNodeLN0.
    /// </summary>
    public NodeLN0 LLN0 => (NodeLN0)LDTemplate.ChildNodes.FirstOrDefault(r => r.Name == "LLN0");

    /// <summary>
    /// Names are prefix + class + instance as built in CreateLNNode, so "LPHD1" means class LPHD,
    /// instance 1, no prefix.
    /// </summary>
    public NodeLN LPHD => (NodeLN)LDTemplate.ChildNodes.FirstOrDefault(r => r.Name == "LPHD1");

    public NodeLN ATCC => (NodeLN)LDTemplate.ChildNodes.FirstOrDefault(r => r.Name == "ATCC1");

    public NodeLN CALH => (NodeLN)LDTemplate.ChildNodes.FirstOrDefault(r => r.Name == "CALH1");

    public NodeLN CCGR => (NodeLN)LDTemplate.ChildNodes.FirstOrDefault(r => r.Name == "CCGR1");

    public NodeLN CILO => (NodeLN)LDTemplate.ChildNodes.FirstOrDefault(r => r.Name == "CILO1");

    public NodeLN CSWI => (NodeLN)LDTemplate.ChildNodes.FirstOrDefault(r => r.Name == "CSWI1");

    public NodeLN IHMI => (NodeLN)LDTemplate.ChildNodes.FirstOrDefault(r => r.Name == "IHMI1");

    public NodeLN KFAN => (NodeLN)LDTemplate.ChildNodes.FirstOrDefault(r => r.Name == "KFAN1");

    public NodeLN KPMP => (NodeLN)LDTemplate.ChildNodes.FirstOrDefault(r => r.Name == "KPMP1");

    public NodeLN KVLV => (NodeLN)LDTemplate.ChildNodes.FirstOrDefault(r => r.Name == "KVLV1");

    public NodeLN MMDC => (NodeLN)LDTemplate.ChildNodes.FirstOrDefault(r => r.Name == "MMDC1");

    public NodeLN MMTR => (NodeLN)LDTemplate.ChildNodes.FirstOrDefault(r => r.Name == "MMTR1");

    public NodeLN MMXU => (NodeLN)LDTemplate.ChildNodes.FirstOrDefault(r => r.Name == "MMXU1");

    public NodeLN PDIF => (NodeLN)LDTemplate.ChildNodes.FirstOrDefault(r => r.Name == "PDIF1");

    public NodeLN PDIS => (NodeLN)LDTemplate.ChildNodes.FirstOrDefault(r => r.Name == "PDIS1");

    public NodeLN PHIZ => (NodeLN)LDTemplate.ChildNodes.FirstOrDefault(r => r.Name == "PHIZ1");

    public NodeLN PIOC => (NodeLN)LDTemplate.ChildNodes.FirstOrDefault(r => r.Name == "PIOC1");

    public NodeLN PSDE => (NodeLN)LDTemplate.ChildNodes.FirstOrDefault(r => r.Name == "PSDE1");

    public NodeLN PTEF => (NodeLN)LDTemplate.ChildNodes.FirstOrDefault(r => r.Name == "PTEF1");

    public NodeLN PTOC => (NodeLN)LDTemplate.ChildNodes.FirstOrDefault(r => r.Name == "PTOC1");

    public NodeLN PTOF => (NodeLN)LDTemplate.ChildNodes.FirstOrDefault(r => r.Name == "PTOF1");

    public NodeLN PTOV => (NodeLN)LDTemplate.ChildNodes.FirstOrDefault(r => r.Name == "PTOV1");

    public NodeLN PTRC => (NodeLN)LDTemplate.ChildNodes.FirstOrDefault(r => r.Name == "PTRC1");

    public NodeLN PTUF => (NodeLN)LDTemplate.ChildNodes.FirstOrDefault(r => r.Name == "PTUF1");

    public NodeLN PTUV => (NodeLN)LDTemplate.ChildNodes.FirstOrDefault(r => r.Name == "PTUV1");

    public NodeLN RBRF => (NodeLN)LDTemplate.ChildNodes.FirstOrDefault(r => r.Name == "RBRF1");

    public NodeLN RFLO => (NodeLN)LDTemplate.ChildNodes.FirstOrDefault(r => r.Name == "RFLO1");

    public NodeLN RREC => (NodeLN)LDTemplate.ChildNodes.FirstOrDefault(r => r.Name == "RREC1");

    public NodeLN SARC => (NodeLN)LDTemplate.ChildNodes.FirstOrDefault(r => r.Name == "SARC1");

    public NodeLN SIMG => (NodeLN)LDTemplate.ChildNodes.FirstOrDefault(r => r.Name == "SIMG1");

    public NodeLN STMP => (NodeLN)LDTemplate.ChildNodes.FirstOrDefault(r => r.Name == "STMP1");

    public NodeLN XCBR => (NodeLN)LDTemplate.ChildNodes.FirstOrDefault(r => r.Name == "XCBR1");

    public NodeLN XSWI => (NodeLN)LDTemplate.ChildNodes.FirstOrDefault(r => r.Name == "XSWI1");

    public NodeLN YLTC => (NodeLN)LDTemplate.ChildNodes.FirstOrDefault(r => r.Name == "YLTC1");

    public NodeLN ZBAT => (NodeLN)LDTemplate.ChildNodes.FirstOrDefault(r => r.Name == "ZBAT1");

    public NodeLN ZCAP => (NodeLN)LDTemplate.ChildNodes.FirstOrDefault(r => r.Name == "ZCAP1");

    public NodeLN GGIO => (NodeLN)LDTemplate.ChildNodes.FirstOrDefault(r => r.Name == "GGIO1");

    /// <summary>
    /// Needs at least one device in the template tree; index 0 on an empty child list throws.
    /// </summary>
    public NodeLD LDTemplate => (NodeLD)LDDevices.ChildNodes[0];

    /// <summary>
    /// The template is read once here, so every accessor above works on the same tree for the life
    /// of the object.
    /// </summary>
    public CidNodeTemplates()
    {
      InitCidServer61850();
    }

    /// <summary>
    /// Replaces whatever the given root held with one NodeLD per LDevice of the server, in document
    /// order; the root need not be this object's own LDDevices.
    /// </summary>
    public void CreateTreeNode(NodeBase LDDevices, SCL sCL)
    {
      LDDevices.ChildNodes.Clear();
      foreach (LDevice device in sCL.IED.AccessPoint.Server.LDevice)
      {
        LDDevices.AddChildNode(CreateNodeLogicalDevice(device, sCL));
      }
    }

    /// <summary>
    /// LLN0 is always added first and the LNs follow in file order, each with its Parent set to the
    /// device node, which later code such as IsDOMandatory relies on.
    /// </summary>
    private NodeLD CreateNodeLogicalDevice(LDevice device, SCL sCL)
    {
      // The device node is named by its instance string, and RebuildDevicesAndTemplates later
      // writes that name back as LDevice.Inst.
      NodeLD nodeLD = new NodeLD(device.Inst){ Desc = device.Desc };
      NodeLN0 nodeLN0 = CreateLN0Node(device.LN0, sCL);
      nodeLN0.Parent = nodeLD;
      nodeLD.AddChildNode(nodeLN0);
      foreach (LN lN in device.LN)
      {
        NodeLN nodeLN = CreateLNNode(lN, sCL);
        nodeLN.Parent = nodeLD;
        nodeLD.AddChildNode(nodeLN);
      }
      return nodeLD;
    }

    /// <summary>
    /// The LLN0 node is named by its class, so it is found by the name "LLN0" elsewhere; its
    /// DataSet, ReportControl, DOI and Inputs are taken over from the parsed LN0 rather than
    /// rebuilt.
    /// </summary>
    private NodeLN0 CreateLN0Node(LN0 ln0, SCL sCL)
    {
      LN0 LN0 = ln0;
      NodeLN0 nodeLN0 = new NodeLN0(LN0.LnClass){ lnClass = LN0.LnClass, TypeId = LN0.LnType, Desc = LN0.Desc, DataSet = LN0.DataSet, ReportControl = LN0.ReportControl, DOI = LN0.DOI, Inputs = LN0.Inputs };
      if (LN0.GSEControl != null)
      {
        foreach (GSEControl gSEControl in LN0.GSEControl)
        {
          GooseConrolBlock nodeConrolBlock = new GooseConrolBlock();
          nodeConrolBlock.SetStateGSEConrol(gSEControl);
          // A GOOSE control's address data is the first GSE whose CbName equals the control's
          // name; with no match the block keeps only the control's own settings.
          GSE gSE = sCL.Communication.SubNetwork.ConnectedAP.GSE.FirstOrDefault(r => r.CbName == gSEControl.Name);
          if (gSE != null)
          {
            nodeConrolBlock.SetStateGSE(gSE);
          }
          nodeLN0.GSEControl.Add(nodeConrolBlock);
        }
      }
      // The LN0's type must exist in DataTypeTemplates, because the lookup result is dereferenced
      // without a check.
      foreach (DO dO in sCL.DataTypeTemplates.LNodeType.FirstOrDefault(x => x.Id == nodeLN0.TypeId).DO)
      {
        NodeDO node = CreateNodeDO(dO, sCL);
        node.Parent = nodeLN0;
        // Every DO of LLN0 is marked mandatory, matching the LLN0 case of IsDOMandatory.
        node.IsMandatory = true;
        nodeLN0.ChildNodes.Add(node);
      }
      return nodeLN0;
    }

    private NodeLN CreateLNNode(LN lN, SCL sCL)
    {
      LN LN = lN;
      // Prefix, class and instance are joined with no separator, e.g. prefix "" + "PTOC" + 1 gives
      // "PTOC1", the form the accessors search for.
      NodeLN nodeLN = new NodeLN(LN.Prefix + LN.LnClass + LN.Inst.ToString()){ Prefix = LN.Prefix, lnClass = LN.LnClass, TypeId = LN.LnType, Desc = LN.Desc, Inst = LN.Inst };
      foreach (DO dO in sCL.DataTypeTemplates.LNodeType.FirstOrDefault(x => x.Id == LN.LnType).DO)
      {
        NodeDO node = CreateNodeDO(dO, sCL);
        // Parent must be set before IsDOMandatory, which casts the DO's parent to NodeLN to read
        // its class.
        node.Parent = nodeLN;
        node.IsMandatory = IsDOMandatory(node);
        nodeLN.ChildNodes.Add(node);
      }
      return nodeLN;
    }

    /// <summary>
    /// Builds one DO node and its whole data subtree from the DOType named by dO.Type; a DO with an
    /// empty or unknown type gets no CDC, no Id and no children.
    /// </summary>
    private NodeDO CreateNodeDO(DO dO, SCL sCL)
    {
      DOType dOType = null;
      if (!string.IsNullOrEmpty(dO.Type))
      {
        dOType = sCL.DataTypeTemplates.DOType.FirstOrDefault(r => r.Id == dO.Type);
      }
      // When the DO has no description of its own, the DOType's description is used; every DO
      // built here starts with IsNeedToFile set.
      NodeDO obj = new NodeDO(dO.Name) { Desc = string.IsNullOrEmpty(dO.Desc) ? dOType?.Desc : dO.Desc, Type = dO.Type, IsNeedToFile = true };
      NodeDO nodeDO = obj;
      if (nodeDO.Name == "Beh")
      {
        nodeDO.IsMandatory = true;
        nodeDO.IsNeedToFile = true;
      }
      if (dOType != null)
      {
        nodeDO.CDC = dOType.Cdc;
        nodeDO.Id = dOType.Id;
        // A DOType with any DA is treated as attribute-only and its SDO list is not read; only a
        // type with zero DAs gets SDO children.
        if (dOType.DA.Count > 0)
        {
          foreach (DA da in dOType.DA)
          {
            NodeData node = CreateNodeDataDA(da, sCL);
            nodeDO.AddChildNode(node);
          }
        }
        else
        {
          foreach (SDO sDO in dOType.SDO)
          {
            // The parent DO's CDC is passed down so an SDO whose own type is missing still carries
            // a CDC.
            NodeData node2 = CreateNodeDataSDO(sDO, nodeDO.CDC, sCL);
            nodeDO.AddChildNode(node2);
          }
        }
      }
      return nodeDO;
    }

    /// <summary>
    /// The DA's functional constraint is handed to every nested BDA, because BDA entries have no FC
    /// of their own and the tree shows each leaf with an FC.
    /// </summary>
    private NodeData CreateNodeDataDA(DA dA, SCL sCL)
    {
      NodeData NodeData = new NodeData(dA.Name){ Type = dA.Type, BType = dA.BType, FCSCL = dA.Fc, Dchg = dA.Dchg, Dupd = dA.Dupd, Qchg = dA.Qchg, Desc = dA.Desc };
      if (!string.IsNullOrEmpty(dA.Type))
      {
        // When no DAType has this id, as with an enum type id, the attribute stays a leaf.
        DAType DAType = sCL.DataTypeTemplates.DAType.FirstOrDefault(r => r.Id == dA.Type);
        if (DAType != null)
        {
          foreach (BDA bDA in DAType.BDA)
          {
            NodeData nodeBDA = CreateNodeDataBDA(bDA, sCL, NodeData.FCSCL);
            nodeBDA.Parent = NodeData;
            NodeData.AddChildNode(nodeBDA);
          }
        }
      }
      return NodeData;
    }

    /// <summary>
    /// Recurses through nested DATypes, passing the same FC to every level so a leaf three levels
    /// down carries the FC of its top DA.
    /// </summary>
    private NodeData CreateNodeDataBDA(BDA bDA, SCL sCL, string inheritedFc = null)
    {
      NodeData NodeData = new NodeData(bDA.Name){ BType = bDA.BType, Type = bDA.Type, FCSCL = inheritedFc };
      if (!string.IsNullOrEmpty(bDA.Type))
      {
        DAType DAType = sCL.DataTypeTemplates.DAType.FirstOrDefault(r => r.Id == bDA.Type);
        if (DAType != null)
        {
          foreach (BDA bDA2 in DAType.BDA)
          {
            NodeData nodeBDA = CreateNodeDataBDA(bDA2, sCL, NodeData.FCSCL);
            nodeBDA.Parent = NodeData;
            if (nodeBDA.FCSCL == null)
            {
              nodeBDA.FCSCL = NodeData.FCSCL;
            }
            NodeData.ChildNodes.Add(nodeBDA);
          }
        }
      }
      return NodeData;
    }

    /// <summary>
    /// SDO nodes get the CDC of their own DOType, or of their enclosing DO when that type is missing.
    /// </summary>
    private NodeData CreateNodeDataSDO(SDO SDO, string cdc, SCL sCL)
    {
      DOType dOType = null;
      if (!string.IsNullOrEmpty(SDO.Type))
      {
        dOType = sCL.DataTypeTemplates.DOType.FirstOrDefault(r => r.Id == SDO.Type);
      }
      // SDO nodes are flagged IsSDO so CreateDOFromNode later writes them back as SDO entries
      // rather than DAs.
      NodeData NodeData = new NodeData(SDO.Name) { Type = SDO.Type, Desc = string.IsNullOrEmpty(SDO.Desc) ? dOType?.Desc : SDO.Desc, IsSDO = true, CDC = dOType?.Cdc ?? cdc };
      if (dOType != null)
      {
        foreach (DA da in dOType.DA)
        {
          NodeData nodeData = CreateNodeDataDA(da, sCL);
          nodeData.Parent = NodeData;
          NodeData.AddChildNode(nodeData);
        }
        // An SDO takes the first non-empty FC among its attributes; children with FC null and "ST"
        // give "ST", and no typed children leave it null.
        NodeData.FCSCL = NodeData.ChildNodes.Select(n => n.FCSCL).FirstOrDefault(fc => !string.IsNullOrEmpty(fc));
      }
      return NodeData;
    }

    /// <summary>
    /// Reads the resource fully into memory, deserializes it as SCL and fills LDDevices; any
    /// exception on the way is caught here.
    /// </summary>
    public void InitCidServer61850()
    {
      try
      {
        Assembly entryAssembly = Assembly.GetEntryAssembly();
        string name = "ELRITOR.Resources.FullCIDTemplate.cid";
        MemoryStream CID = new MemoryStream();
        using (Stream stream = entryAssembly.GetManifestResourceStream(name))
        {
          if (stream == null)
          {
            // A missing resource throws, and the catch below handles it like any other load
            // failure.
            throw new Exception("Could not find the specified resource.");
          }
          stream.CopyTo(CID);
        }
        // Copying the bytes into a fresh stream starts reading at position zero; the first stream
        // is left at its end after CopyTo.
        byte[] buffer = CID.ToArray();
        XmlSerializer serializer = new XmlSerializer(typeof(SCL));
        using (XmlReader reader = XmlReader.Create(new MemoryStream(buffer)))
        {
          SCL = (SCL)serializer.Deserialize(reader);
        }
        CreateTreeNode(LDDevices, SCL);
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Copies an LLN0 template with empty DataSet, ReportControl and GOOSE lists and no Inputs, so
    /// a new device gets none of the template's control blocks; DOI is the same collection object
    /// as the template's.
    /// </summary>
    public NodeLN0 CloneNodeLN0(NodeLN0 templateNode)
    {
      NodeLN0 NodeLN = new NodeLN0(templateNode.Prefix + templateNode.lnClass + templateNode.Inst)
      {
        Prefix = templateNode.Prefix, lnClass = templateNode.lnClass, TypeId = templateNode.TypeId, Desc = templateNode.Desc, Inst = templateNode.Inst, DOI = templateNode.DOI,
        DataSet = new ObservableCollection<DataSet>(), ReportControl = new ObservableCollection<ReportControl>(), GSEControl = new ObservableCollection<GooseConrolBlock>(), Inputs = null
      };
      // Only DO children are copied; any other child type is skipped.
      foreach (NodeBase child in templateNode.ChildNodes)
      {
        if (child is NodeDO templateDO)
        {
          NodeDO clonedDO = CloneNodeDO(templateDO);
          clonedDO.Parent = NodeLN;
          NodeLN.ChildNodes.Add(clonedDO);
        }
      }
      return NodeLN;
    }

    /// <summary>
    /// Same copy as CloneNodeLN0 without the LN0-only collections; each DO is deep-copied by
    /// CloneNodeDO and re-parented to the new node.
    /// </summary>
    public NodeLN CloneNodeLN(NodeLN templateNode)
    {
      NodeLN NodeLN = new NodeLN(templateNode.Prefix + templateNode.lnClass + templateNode.Inst)
      { Prefix = templateNode.Prefix, lnClass = templateNode.lnClass, TypeId = templateNode.TypeId, Desc = templateNode.Desc, Inst = templateNode.Inst };
      foreach (NodeBase child in templateNode.ChildNodes)
      {
        if (child is NodeDO templateDO)
        {
          NodeDO clonedDO = CloneNodeDO(templateDO);
          clonedDO.Parent = NodeLN;
          NodeLN.ChildNodes.Add(clonedDO);
        }
      }
      return NodeLN;
    }

    /// <summary>
    /// Keeps the IsNeedToFile and IsMandatory flags, so a copied DO is written back or left out
    /// exactly as its template would be.
    /// </summary>
    public NodeDO CloneNodeDO(NodeDO templateDO)
    {
      NodeDO NodeDO = new NodeDO(templateDO.Name){ Desc = templateDO.Desc, Type = templateDO.Type, CDC = templateDO.CDC, Id = templateDO.Id, IsNeedToFile = templateDO.IsNeedToFile, IsMandatory = templateDO.IsMandatory };
      foreach (NodeBase child in templateDO.ChildNodes)
      {
        if (child is NodeData templateData)
        {
          NodeData clonedData = CloneNodeData(templateData);
          clonedData.Parent = NodeDO;
          NodeDO.AddChildNode(clonedData);
        }
      }
      return NodeDO;
    }

    /// <summary>
    /// Recursive deep copy of an attribute subtree; every child of a NodeData is expected to be a
    /// NodeData.
    /// </summary>
    public NodeData CloneNodeData(NodeData templateData)
    {
      NodeData NodeData = new NodeData(templateData.Name){ Type = templateData.Type, BType = templateData.BType, FCSCL = templateData.FCSCL, Dchg = templateData.Dchg, Dupd = templateData.Dupd, Qchg = templateData.Qchg, IsSDO = templateData.IsSDO, Desc = templateData.Desc, CDC = templateData.CDC };
      foreach (NodeBase child in templateData.ChildNodes)
      {
        NodeData nodeData = CloneNodeData(child as NodeData);
        nodeData.Parent = NodeData;
        NodeData.AddChildNode(nodeData);
      }
      return NodeData;
    }

    /// <summary>
    /// Rewrites the devices and all type templates of sCL from the node tree; LDevices, all four
    /// template lists and GSE are cleared first, so anything not in the tree is lost. Enum types
    /// the tree uses come back from the template, or from sCL's own when the template lacks them.
    /// </summary>
    public void RebuildDevicesAndTemplates(NodeBase nodeLDevices, SCL sCL)
    {
      // Everything is cleared before rebuilding, so the type lists end up holding only types the
      // tree reaches.
      sCL.IED.AccessPoint.Server.LDevice.Clear();
      sCL.DataTypeTemplates.LNodeType.Clear();
      sCL.DataTypeTemplates.DOType.Clear();
      sCL.DataTypeTemplates.DAType.Clear();
      // The file's enum types must be saved before the clear, because CreateDAFromNode and
      // CreateBDAFromNode fall back to this list when the template lacks an enum.
      loadedEnumTypes = sCL.DataTypeTemplates.EnumType.ToList();
      sCL.DataTypeTemplates.EnumType.Clear();
      sCL.Communication.SubNetwork.ConnectedAP.GSE.Clear();
      // Each NodeLD becomes one LDevice whose Inst is the node's name.
      foreach (NodeLD item in nodeLDevices.ChildNodes)
      {
        LDevice lDevice = new LDevice(){ Inst = item.Name, LN = new System.Collections.Generic.List<LN>() };
        // Every device must contain a child named "LLN0"; its ReportControl and GSEControl lists
        // are read without a null check.
        NodeLN0 nodeLN0 = (NodeLN0)item.ChildNodes.FirstOrDefault(r => r.Name == "LLN0");
        foreach (ReportControl reportControl in nodeLN0.ReportControl)
        {
          if (string.IsNullOrEmpty(reportControl.RptID))
          {
            // An empty report ID is filled from IED name, LN0 name and control name, e.g. IED
            // "IED1" and report "rpt01" give "IED1/LLN0/rpt01".
            reportControl.RptID = $"{sCL.IED.Name}/{nodeLN0.Name}/{reportControl.Name}";
            reportControl.UpdateData();
          }
        }
        foreach (GooseConrolBlock gooseConrolBlock in nodeLN0.GSEControl)
        {
          if (string.IsNullOrEmpty(gooseConrolBlock.AppID))
          {
            // GOOSE blocks with no AppID get one in the same IED/LN0/name pattern, and UpdateData
            // follows each change just as for reports.
            gooseConrolBlock.AppID = $"{sCL.IED.Name}/{nodeLN0.Name}/{gooseConrolBlock.Name}";
            gooseConrolBlock.UpdateData();
          }
        }

        // Convert NodeLN0 to LN0 and add to LDevice
        LN0 lN = new LN0()
        {
          Desc = nodeLN0.Desc, LnClass = "LLN0", LnType = "LLN0_0", Inst = "",
          DataSet = nodeLN0.DataSet, ReportControl = nodeLN0.ReportControl, GSEControl = nodeLN0.GetGSEControlList(), DOI = nodeLN0.DOI, Inputs = nodeLN0.Inputs
        };
        // The GSE list was emptied above, so the communication section ends up with only the GSE
        // entries of the tree's LLN0 nodes.
        sCL.Communication.SubNetwork.ConnectedAP.GSE.AddRange(nodeLN0.GetGSEList());

        // Add LN0 to LDevice
        lDevice.LN0 = lN;

        // Add LNodeType 
        LNodeType lNodeTypeFind = sCL.DataTypeTemplates.LNodeType.FirstOrDefault(x => x.Id == lN.LnType);
        // LLN0 starts from the fixed type id "LLN0_0"; a device whose LLN0 content differs from the
        // existing type gets the id of an equal type or a new one.
        LNodeType lNodeType;
        {
          // A fresh LNodeType is built for every device, even when an identical one already
          // exists, and is compared only after all its DOs are registered.
          lNodeType = new LNodeType()
          {
            Id = lN.LnType, LnClass = lN.LnClass, DO = new System.Collections.Generic.List<DO>()
          };
          // Unlike the LN path, every DO of LLN0 is written, IsNeedToFile is not checked, and
          // existing DO and DA types are reused by id without comparing content.
          foreach (NodeDO child10 in nodeLN0.ChildNodes)
          {
            // Add all DO's to LNodeType
            DO dO = new DO()
            {
              Desc = child10.Desc, Name = child10.Name, Type = child10.Type
            };
            // DO entries keep the order of the LLN0's children, which matters because
            // IsDifferenseLN compares them position by position.
            lNodeType.DO.Add(dO);

            // A DOType is looked up by the DO's type id and, when found, reused unchanged.
            DOType dOType = sCL.DataTypeTemplates.DOType.FirstOrDefault(x => x.Id == dO.Type);
            if (dOType == null)
            {
              // If DOType doesn't exist
              dOType = new DOType
              {
                Cdc = child10.CDC, Desc = child10.Desc, Id = child10.Type, DA = new System.Collections.Generic.List<DA>()
              };
              // Each attribute of the DO becomes a DA that carries its own FC, since the FC lives
              // on the DA in SCL.
              foreach (NodeData item10 in child10.ChildNodes)
              {
                // Add all DA's to DOType
                DA dA = new DA
                {
                  BType = item10.BType, Type = item10.Type, Name = item10.Name, Dchg = item10.Dchg, Dupd = item10.Dupd, Qchg = item10.Qchg, Fc = item10.FCSCL
                };
                dOType.DA.Add(dA);

                // Basic-type attributes have no Type and add nothing to the type lists.
                if (!string.IsNullOrEmpty(item10.Type))
                {
                  DAType dAType = sCL.DataTypeTemplates.DAType.FirstOrDefault(x => x.Id == item10.Type);
                  if (dAType == null)
                  {
                    // If DAType doesn't exist
                    dAType = new DAType
                    {
                      Id = item10.Type, BDA = new System.Collections.Generic.List<BDA>()
                    };

                    // Add all BDA's to DAType
                    foreach (NodeData item11 in item10.ChildNodes)
                    {
                      BDA bDA = new BDA
                      {
                        BType = item11.BType, Type = item11.Type, Name = item11.Name
                      };
                      dAType.BDA.Add(bDA);
                      // Only one further level of nesting is written here: dAType2 gets the fields
                      // of its members, but not their own types.
                      if (!string.IsNullOrEmpty(item11.Type))
                      {
                        // If type is not empty
                        DAType dAType2 = sCL.DataTypeTemplates.DAType.FirstOrDefault(x => x.Id == item11.Type);
                        // This branch runs only when the type is set, so the new DAType gets the
                        // member's type as Id.
                        if (dAType2 == null && item11.BType != "Enum")
                        {
                          // If there is no such DAType and BType is not Enum, create a new DAType
                          dAType2 = new DAType
                          {
                            Id = item11.Type, BDA = new System.Collections.Generic.List<BDA>()
                          };
                          foreach (NodeData item12 in item11.ChildNodes)
                          {
                            BDA bDA2 = new BDA
                            {
                              BType = item12.BType, Type = item12.Type, Name = item12.Name
                            };
                            // Each added BDA takes item12's own fields.
                            dAType2.BDA.Add(bDA2);
                          }
                          // The nested type is added before its containing DAType, which is added
                          // after its loop below.
                          sCL.DataTypeTemplates.DAType.Add(dAType2);
                        }
                      }
                    }
                    // Enum types are imported from the template SCL, or the loaded file's own,
                    // instead of being added as a DAType.
                    if (item10.BType == "Enum")
                    {
                      // If BType is Enum
                      if (sCL.DataTypeTemplates.EnumType.FirstOrDefault(r => r.Id == item10.Type) == null)
                      {
                        // there is no such EnumType, if we find it in templates or the loaded file we import it
                        EnumType EnumType = this.SCL.DataTypeTemplates.EnumType.FirstOrDefault(r => r.Id == item10.Type) ?? loadedEnumTypes.FirstOrDefault(r => r.Id == item10.Type);
                        if (EnumType != null)
                        {
                          sCL.DataTypeTemplates.EnumType.Add(EnumType);
                        }
                      }
                    }
                    else
                    {
                      // Added only after all its members have been processed, and only when the
                      // attribute is not an enum.
                      sCL.DataTypeTemplates.DAType.Add(dAType);
                    }
                  }
                }
              }
              // The DOType goes in after the DA types it references.
              sCL.DataTypeTemplates.DOType.Add(dOType);
            }
          }
          // A missing LLN0 type is added under its own id; an equal existing one leaves the LN0
          // pointing at "LLN0_0".
          if (lNodeTypeFind == null)
          {
            sCL.DataTypeTemplates.LNodeType.Add(lNodeType);
          }
          else if (IsDifferenseLN(lNodeType, lNodeTypeFind))
          {
            // GetFreeLNodeTypeId returns null after setting lNodeType.Id to an equal existing
            // type; otherwise it returns an unused id such as "LLN0_1", and the new type is added
            // under it.
            string id = GetFreeLNodeTypeId(lNodeType, sCL);
            if (id != null)
            {
              lNodeType.Id = id;
              sCL.DataTypeTemplates.LNodeType.Add(lNodeType);
            }
            // Either way lNodeType.Id now names the type that describes this LLN0, so the LN0 is
            // pointed at it.
            lN.LnType = lNodeType.Id;
          }
        }

        // Convert NodeLN to LN and add to LDevice
        foreach (NodeBase child2 in item.ChildNodes)
        {
          if (child2 is NodeLN nodeLN)
          {
            // Each LN conversion also registers the LNodeType, DOTypes and DATypes it needs in
            // sCL.
            lDevice.LN.Add(CreateLNFromNode(nodeLN, sCL));
          }
        }

        // Devices are added in tree order after all their types are registered.
        sCL.IED.AccessPoint.Server.LDevice.Add(lDevice);
      }
    }

    /// <summary>
    /// Converts one LN node to an SCL LN and makes sure sCL holds an LNodeType matching the node's
    /// DOs, reusing an equal type or adding one under a new id.
    /// </summary>
    public LN CreateLNFromNode(NodeLN nodeLN, SCL sCL)
    {

      LN lN = new LN()
      {
        Desc = nodeLN.Desc, LnClass = nodeLN.lnClass, LnType = nodeLN.TypeId, Prefix = nodeLN.Prefix, Inst = nodeLN.Inst
      };

      // Getting LNodeType
      LNodeType lNodeTypeFind = sCL.DataTypeTemplates.LNodeType.FirstOrDefault(x => x.Id == lN.LnType);
      LNodeType templLNodeType = new LNodeType()
      {
        Id = lN.LnType,
        LnClass = lN.LnClass,
        DO = new System.Collections.Generic.List<DO>()
      };

      // Recreate LNodeType
      foreach (NodeDO node in nodeLN.ChildNodes)
      {
        // DOs added by AddNotExistingDO carry IsNeedToFile false and are left out of the type, so
        // they never reach the file unless that flag is set.
        if (node.IsNeedToFile)
        {
          // CreateDOFromNode registers the DO's types as a side effect, so they exist before the
          // LNodeType that refers to them.
          templLNodeType.DO.Add(CreateDOFromNode(node, sCL));
        }
      }

      if (lNodeTypeFind != null)
      {
        // We have find LNodeType
        // check if templLNodeType's different
        if (IsDifferenseLN(templLNodeType, lNodeTypeFind))
        {
          // They are different, need to find new id
          string id = GetFreeLNodeTypeId(templLNodeType, sCL);

          // A non-null id is fresh and unused, so the new type is stored under it.
          if (id != null)
          {
            lN.LnType = id;
            templLNodeType.Id = id;
            sCL.DataTypeTemplates.LNodeType.Add(templLNodeType);
          }
          else
          {
            // A null id means GetFreeLNodeTypeId found an equal type and already set
            // templLNodeType.Id to it, e.g. "PTOC_2", which the LN now uses.
            lN.LnType = templLNodeType.Id;
          }
        }
      }
      else
      {
        // No type with this id yet, so the rebuilt one is added under the node's own TypeId.
        sCL.DataTypeTemplates.LNodeType.Add(templLNodeType);
      }

      return lN;
    }

    /// <summary>
    /// Builds a DO entry and a DOType from the node's children, then reuses, renames or adds that
    /// type the same way CreateLNFromNode handles LNodeTypes.
    /// </summary>
    public DO CreateDOFromNode(NodeDO nodeDO, SCL sCL)
    {
      DO dO = new DO()
      {
        Desc = nodeDO.Desc, Name = nodeDO.Name, Type = nodeDO.Type
      };

      DOType dOTypeFind = sCL.DataTypeTemplates.DOType.FirstOrDefault(x => x.Id == dO.Type);
      DOType templateDOType = new DOType()
      {
        Cdc = nodeDO.CDC, Desc = nodeDO.Desc, Id = nodeDO.Type, DA = new System.Collections.Generic.List<DA>(), SDO = new System.Collections.Generic.List<SDO>()
      };
      foreach (NodeData node in nodeDO.ChildNodes)
      {
        // Children flagged IsSDO become SDO entries with their own DOType; all others become DAs.
        if (node.IsSDO)
        {
          templateDOType.SDO.Add(CreateSDOFromNode(node, sCL));
        }
        else
        {
          templateDOType.DA.Add(CreateDAFromNode(node, sCL));
        }
      }

      if (dOTypeFind != null)
      {
        // We find existing DOType
        // compare if it's the same
        if (IsDOTypeDifferent(templateDOType, dOTypeFind))
        {
          // if it's different
          // try to find another templateDOType
          string id = GetFreeDOTypeId(templateDOType, sCL);

          // The differing type is stored under a new id built from its CDC, such as "SPS_1", and
          // the DO refers to it.
          if (id != null)
          {
            dO.Type = id;
            templateDOType.Id = id;
            sCL.DataTypeTemplates.DOType.Add(templateDOType);
          }
          else
          {
            // GetFreeDOTypeId returned null after pointing templateDOType.Id at an equal existing
            // type, so the DO takes that id.
            dO.Type = templateDOType.Id;
          }
        }

      }
      else
      {
        // We don't have dOType in templates
        sCL.DataTypeTemplates.DOType.Add(templateDOType);
      }
      return dO;
    }

    /// <summary>
    /// Converts one attribute node to a DA; enum attributes only make sure their EnumType is
    /// present, other attributes register their DAType recursively through CreateBDAFromNode.
    /// </summary>
    public DA CreateDAFromNode(NodeData nodeData, SCL sCL)
    {
      DA dA = new DA()
      {
        BType = nodeData.BType, Type = nodeData.Type, Name = nodeData.Name, Dchg = nodeData.Dchg, Dupd = nodeData.Dupd, Qchg = nodeData.Qchg, Fc = nodeData.FCSCL
      };

      // Enum attributes never create a DAType; only the EnumType is imported from the template,
      // or the loaded file's own, when missing.
      if (dA.BType == "Enum")
      {
        // If DA is Enum 
        if (sCL.DataTypeTemplates.EnumType.FirstOrDefault(r => r.Id == dA.Type) == null)
        {
          // there is no such EnumType, if we find it in templates or the loaded file we import it
          EnumType EnumType = this.SCL.DataTypeTemplates.EnumType.FirstOrDefault(r => r.Id == dA.Type) ?? loadedEnumTypes.FirstOrDefault(r => r.Id == dA.Type);
          if (EnumType != null)
          {
            sCL.DataTypeTemplates.EnumType.Add(EnumType);
          }
        }
      }
      else
      {
        DAType dATypeFind = sCL.DataTypeTemplates.DAType.FirstOrDefault(x => x.Id == dA.Type);
        DAType templateDAType = new DAType()
        {
          Id = dA.Type, BDA = new System.Collections.Generic.List<BDA>()
        };

        // The BDA list follows the order of the node's children, since IsDATypeDifferent compares
        // members by position.
        foreach (NodeData node in nodeData.ChildNodes)
        {
          templateDAType.BDA.Add(CreateBDAFromNode(node, sCL));
        }

        if (dATypeFind != null)
        {
          // We find existing DAType
          // compare if it's the same
          if (IsDATypeDifferent(templateDAType, dATypeFind))
          {
            // if it's different
            // try to find another DAType
            string id = GetFreeDATypeId(templateDAType, sCL);

            if (id != null)
            {
              dA.Type = id;
              templateDAType.Id = id;
              sCL.DataTypeTemplates.DAType.Add(templateDAType);
            }
            else
            {
              // Null means an equal DAType was found and its id was written into
              // templateDAType.Id, which the DA now uses.
              dA.Type = templateDAType.Id;
            }
          }
        }
        else if (templateDAType.BDA.Count > 0)
        {
          // We don't have dAType in templates
          sCL.DataTypeTemplates.DAType.Add(templateDAType);
        }
      }

      return dA;
    }

    /// <summary>
    /// Builds an SDO entry and a DOType for it; all of the node's children are written as DAs of
    /// that type.
    /// </summary>
    public SDO CreateSDOFromNode(NodeData nodeData, SCL sCL)
    {
      SDO sDO = new SDO()
      {
        Name = nodeData.Name, Desc = nodeData.Desc, Type = nodeData.Type
      };

      DOType dOTypeFind = sCL.DataTypeTemplates.DOType.FirstOrDefault(x => x.Id == sDO.Type);
      DOType templateSDOType = new DOType()
      {
        Cdc = nodeData.CDC, Desc = nodeData.Desc, Id = nodeData.Type, DA = new System.Collections.Generic.List<DA>(), SDO = new System.Collections.Generic.List<SDO>()
      };
      foreach (NodeData node in nodeData.ChildNodes)
      {
        templateSDOType.DA.Add(CreateDAFromNode(node, sCL));
      }
      // Reuse, rename or add follows the same three cases as CreateDOFromNode.
      if (dOTypeFind != null)
      {
        // We find existing DOType
        // compare if it's the same
        if (IsDOTypeDifferent(templateSDOType, dOTypeFind))
        {
          // if it's different
          // try to find another templateDOType
          string id = GetFreeDOTypeId(templateSDOType, sCL);

          if (id != null)
          {
            sDO.Type = id;
            templateSDOType.Id = id;
            sCL.DataTypeTemplates.DOType.Add(templateSDOType);
          }
          else
          {
            sDO.Type = templateSDOType.Id;
          }
        }
      }
      else
      {
        // We don't have dOType in templates
        sCL.DataTypeTemplates.DOType.Add(templateSDOType);
      }

      return sDO;
    }

    /// <summary>
    /// Recursive counterpart of CreateDAFromNode for nested members: enums import their EnumType,
    /// other typed members register a DAType built from their own children.
    /// </summary>
    public BDA CreateBDAFromNode(NodeData nodeData, SCL sCL)
    {
      BDA bDA = new BDA()
      {
        BType = nodeData.BType, Type = nodeData.Type, Name = nodeData.Name
      };
      // Enum members add no DAType, only the EnumType when sCL lacks it.
      if (bDA.BType == "Enum")
      {
        // If BDA is Enum 
        if (sCL.DataTypeTemplates.EnumType.FirstOrDefault(r => r.Id == bDA.Type) == null)
        {
          // there is no such EnumType, if we find it in templates or the loaded file we import it
          EnumType EnumType = this.SCL.DataTypeTemplates.EnumType.FirstOrDefault(r => r.Id == bDA.Type) ?? loadedEnumTypes.FirstOrDefault(r => r.Id == bDA.Type);
          if (EnumType != null)
          {
            sCL.DataTypeTemplates.EnumType.Add(EnumType);
          }
        }
      }
      else
      {
        DAType dATypeFind = sCL.DataTypeTemplates.DAType.FirstOrDefault(x => x.Id == bDA.Type);
        DAType templateBDAType = new DAType()
        {
          Id = bDA.Type, BDA = new System.Collections.Generic.List<BDA>()
        };

        foreach (NodeData node in nodeData.ChildNodes)
        {
          templateBDAType.BDA.Add(CreateBDAFromNode(node, sCL));
        }

        // An existing type with the same id is compared structurally; equal means reuse, different
        // means a new or matching id.
        if (dATypeFind != null)
        {
          // We find existing DAType
          // compare if it's the same
          if (IsDATypeDifferent(templateBDAType, dATypeFind))
          {
            // if it's different
            // try to find another DAType
            string id = GetFreeDATypeId(templateBDAType, sCL);

            if (id != null)
            {
              bDA.Type = id;
              templateBDAType.Id = id;
              sCL.DataTypeTemplates.DAType.Add(templateBDAType);
            }
            else
            {
              bDA.Type = templateBDAType.Id;
            }
          }
        }
        else if (templateBDAType.BDA.Count > 0)
        {
          // We don't have dAType in templates
          sCL.DataTypeTemplates.DAType.Add(templateBDAType);
        }
      }

      return bDA;
    }

    /// <summary>
    /// Two LNodeTypes are equal only with the same id, class and the same DOs in the same order; a
    /// swapped pair of DOs counts as different.
    /// </summary>
    public bool IsDifferenseLN(LNodeType lNodeType, LNodeType lNodeTypeFind)
    {
      if (lNodeType.Id != lNodeTypeFind.Id || lNodeType.LnClass != lNodeTypeFind.LnClass)
      {
        return true;
      }

      if (lNodeType.DO.Count != lNodeTypeFind.DO.Count)
      {
        return true;
      }

      // Compare properties of each DO
      for (int i = 0; i < lNodeType.DO.Count; i++)
      {
        DO doNode = lNodeType.DO[i];
        DO doNodeFind = lNodeTypeFind.DO[i];
        // DOs are compared by name, type id and description only, not by the content of the
        // referenced DOType.
        if (doNode.Name != doNodeFind.Name || doNode.Type != doNodeFind.Type || doNode.Desc != doNodeFind.Desc)
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Compares CDC, description, id, then DAs by position and, when the second type has an SDO
    /// list, SDOs by position.
    /// </summary>
    public bool IsDOTypeDifferent(DOType doType1, DOType doType2)
    {
      // Compare properties of DOType
      if (doType1.Cdc != doType2.Cdc || doType1.Desc != doType2.Desc || doType1.Id != doType2.Id)
      {
        return true;
      }

      // Compare number of DAs
      if (doType1.DA.Count != doType2.DA.Count)
      {
        return true;
      }

      // Compare properties of each DA
      for (int i = 0; i < doType1.DA.Count; i++)
      {
        if (IsDADifferent(doType1.DA[i], doType2.DA[i]))
        {
          return true;
        }
      }

      // When the second type's SDO list is null, SDOs are not compared.
      if (doType2.SDO != null)
      {
        // Compare number of SDOs
        if (doType1.SDO.Count != doType2.SDO.Count)
        {
          return true;
        }

        // Compare properties of each SDO
        for (int i = 0; i < doType1.SDO.Count; i++)
        {
          if (IsSDODifferent(doType1.SDO[i], doType2.SDO[i]))
          {
            return true;
          }
        }
      }

      return false;
    }

    /// <summary>
    /// Every listed field must match, including ValKind and Desc, for two DAs to count as equal.
    /// </summary>
    private bool IsDADifferent(DA da1, DA da2)
    {
      return !(da1.BType == da2.BType && da1.Dchg == da2.Dchg && da1.Dupd == da2.Dupd && da1.Fc == da2.Fc && da1.Name == da2.Name && da1.Type == da2.Type && da1.Qchg == da2.Qchg && da1.ValKind == da2.ValKind && da1.Desc == da2.Desc);
    }

    /// <summary>
    /// SDOs are compared by name, type id and description only.
    /// </summary>
    private bool IsSDODifferent(SDO sdo1, SDO sdo2)
    {
      return !(sdo1.Name == sdo2.Name && sdo1.Type == sdo2.Type && sdo1.Desc == sdo2.Desc);
    }

    /// <summary>
    /// Equal only with the same id and the same BDAs in the same order; comparison stops at the
    /// first difference.
    /// </summary>
    public bool IsDATypeDifferent(DAType daType1, DAType daType2)
    {
      // Compare properties of DAType
      if (daType1.Id != daType2.Id)
      {
        return true;
      }

      // Compare number of BDAs
      if (daType1.BDA.Count != daType2.BDA.Count)
      {
        return true;
      }

      // Compare properties of each BDA
      for (int i = 0; i < daType1.BDA.Count; i++)
      {
        if (IsBDADifferent(daType1.BDA[i], daType2.BDA[i]))
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// A BDA's description is not part of the comparison.
    /// </summary>
    private bool IsBDADifferent(BDA bda1, BDA bda2)
    {
      return !(bda1.BType == bda2.BType && bda1.Name == bda2.Name && bda1.Type == bda2.Type);
    }

    /// <summary>
    /// Returns null and sets lNodeType.Id when an existing type equals it in everything but id;
    /// otherwise returns the lowest unused id of the form class_n.
    /// </summary>
    private string GetFreeLNodeTypeId(LNodeType lNodeType, SCL sCL)
    {
      // The copy shares the DO list but takes each candidate's id in turn, so the id check in
      // IsDifferenseLN never decides the result.
      LNodeType lNodeTypeTemp = new LNodeType
      {
        LnClass = lNodeType.LnClass, Id = lNodeType.Id, DO = lNodeType.DO
      };

      foreach (LNodeType oldLNodeType in sCL.DataTypeTemplates.LNodeType)
      {
        lNodeTypeTemp.Id = oldLNodeType.Id;
        if (!IsDifferenseLN(lNodeTypeTemp, oldLNodeType))
        {
          lNodeType.Id = oldLNodeType.Id;
          return null;
        }
      }

      // Prefix filtering only narrows the list; the loop checks exact ids, so existing "PTOC_1"
      // and "PTOC_2" give "PTOC_3".
      List<string> listSameIds = sCL.DataTypeTemplates.LNodeType.Where(x => x.Id.StartsWith(lNodeType.LnClass)).Select(x => x.Id).ToList();

      int count = 1;
      string id;
      do
      {
        id = string.Format("{0}_{1}", lNodeType.LnClass, count);
        count++;
      } while (listSameIds.Contains(id));

      return id;
    }

    /// <summary>
    /// Same contract as GetFreeLNodeTypeId, comparing content without the id and numbering new ids
    /// after the CDC.
    /// </summary>
    private string GetFreeDOTypeId(DOType dOType, SCL sCL)
    {
      DOType dOTypeTemp = new DOType()
      {
        Cdc = dOType.Cdc, Id = dOType.Id, DA = dOType.DA, SDO = dOType.SDO, Desc = dOType.Desc
      };

      foreach (DOType oldDOType in sCL.DataTypeTemplates.DOType)
      {
        // The id is overwritten per candidate so IsDOTypeDifferent ignores it while still checking
        // CDC, description, DAs and SDOs.
        dOTypeTemp.Id = oldDOType.Id;
        if (!IsDOTypeDifferent(dOTypeTemp, oldDOType))
        {
          dOType.Id = oldDOType.Id;
          return null;
        }
      }

      List<string> listSameIds = sCL.DataTypeTemplates.DOType.Where(x => x.Id.StartsWith(dOType.Cdc)).Select(x => x.Id).ToList();
      int count = 1;
      string id;
      do
      {
        // Counting starts at 1, so with "SPS_1" already taken the first free id is "SPS_2".
        id = string.Format("{0}_{1}", dOType.Cdc, count);
        count++;
      } while (listSameIds.Contains(id));

      return id;
    }

    /// <summary>
    /// Same contract as the other id finders; new DAType ids are numbered after the first member's
    /// type.
    /// </summary>
    private string GetFreeDATypeId(DAType dAType, SCL sCL)
    {
      DAType dATypeTemp = new DAType()
      {
        Id = dAType.Id, BDA = dAType.BDA
      };

      foreach (DAType oldDAType in sCL.DataTypeTemplates.DAType)
      {
        // As with the other finders, only the members decide equality here, not the id.
        dATypeTemp.Id = oldDAType.Id;
        if (!IsDATypeDifferent(dATypeTemp, oldDAType))
        {
          dAType.Id = oldDAType.Id;
          return null;
        }
      }

      // New DAType ids are built from the first BDA's type; without one the prefix is empty.
      List<string> listSameIds = sCL.DataTypeTemplates.DAType.Where(x => x.Id.StartsWith(dAType.BDA.FirstOrDefault()?.Type ?? string.Empty)).Select(x => x.Id).ToList();

      int count = 1;
      string id;
      do
      {
        // A first member of type "Vector" gives "Vector_1" when free; with no members the result
        // is "_1".
        id = string.Format("{0}_{1}", dAType.BDA.FirstOrDefault()?.Type, count);
        count++;
      } while (listSameIds.Contains(id));

      return id;
    }

    /// <summary>
    /// Decides whether a DO is required in its logical node; the DO's Parent must already be set to
    /// a NodeLN, since its class is read from there.
    /// </summary>
    public bool IsDOMandatory(NodeDO DO)
    {
      NodeLN parentLN = (NodeLN)DO.Parent;
      string name = DO.Name;
      // "Beh" is required in every class, before the class table is checked.
      if (DO.Name == "Beh")
      {
        return true;
      }
      switch (parentLN.lnClass)
      {
        // Every DO of LLN0 counts as required.
        case "LLN0":
          return true;
        case "LPHD":
          if (name == "PhyNam" || name == "PhyHealth")
          {
            return true;
          }
          break;
        case "ATCC":
          if (name == "ParOP" || name == "CtlV")
          {
            return true;
          }
          break;
        case "CILO":
          if (name == "EnaOpn" || name == "EnaCls")
          {
            return true;
          }
          break;
        case "CSWI":
          if (name == "Pos")
          {
            return true;
          }
          break;
        case "KVLV":
          if (name == "Loc")
          {
            return true;
          }
          break;
        case "PDIF":
          if (name == "Op")
          {
            return true;
          }
          break;
        // These protection classes all require both Str and Op, e.g. a PTOC DO named "Str" gives
        // true and one named "Mod" gives false.
        case "PDIS":
        case "PHIZ":
        case "PTOF":
        case "PTOC":
        case "PTUV":
        case "PTUF":
          if (name == "Str" || name == "Op")
          {
            return true;
          }
          break;
        case "PIOC":
          if (name == "Op")
          {
            return true;
          }
          break;
        case "PTOV":
        case "PSDE":
          if (name == "Str")
          {
            return true;
          }
          break;
        case "RFLO":
          if (name == "FltZ")
          {
            return true;
          }
          break;
        case "RREC":
          if (name == "OpCls" || name == "AutoRecSt")
          {
            return true;
          }
          break;
        case "SARC":
          if (name == "FACntRs" || name == "FADet")
          {
            return true;
          }
          break;
        case "SIMG":
          if (name == "InsAlm")
          {
            return true;
          }
          break;
        // The two switch classes share one list of six required DOs.
        case "XSWI":
        case "XCBR":
          if (name == "Loc" || name == "OpCnt" || name == "Pos" || name == "BlkOpn" || name == "BlkCls" || name == "SWTyp")
          {
            return true;
          }
          break;
        case "YLTC":
          if (name == "EndPosR" || name == "EndPosL")
          {
            return true;
          }
          break;
        case "ZBAT":
          if (name == "BatSt" || name == "BatTyp" || name == "Vol")
          {
            return true;
          }
          break;
        case "ZCAP":
          if (name == "CapDS" || name == "DschBlk")
          {
            return true;
          }
          break;
      }
      // Classes not listed, and names not matched for a listed class, give false.
      return false;
    }

    /// <summary>
    /// Fills every LN of a user tree with the template DOs it lacks, so the editor can offer them;
    /// a null root is ignored.
    /// </summary>
    public void AddNotExistingDO(NodeBase NodeBase)
    {
      if (NodeBase == null)
      {
        return;
      }

      foreach (NodeBase node in NodeBase.ChildNodes)
      {
        // Every child of the root is cast to NodeLD, so the root must hold only device nodes.
        foreach (NodeBase item in ((NodeLD)node).ChildNodes)
        {
          if (item is NodeLN nodeLN)
          {
            // Matches by lnClass only, so every instance gets the DOs of the first template LN of
            // that class; a class not in the template gives null and is skipped.
            NodeLN NodeLN = LDTemplate.ChildNodes.OfType<NodeLN>().FirstOrDefault(r => r.lnClass == nodeLN.lnClass);
            if (NodeLN == null)
            {
              continue;
            }
            foreach (NodeDO nodeDOTemp in NodeLN.ChildNodes)
            {
              // Presence is checked by DO name alone; a DO the LN already has is left as it is.
              NodeDO NodeDO = nodeLN.ChildNodes.OfType<NodeDO>().FirstOrDefault(r => r.Name == nodeDOTemp.Name);
              if (NodeDO == null)
              {
                NodeDO nodeDO = CloneNodeDO(nodeDOTemp);
                nodeDO.Parent = nodeLN;
                // Added DOs are marked as not to be written, so CreateLNFromNode leaves them out
                // until the flag is set.
                nodeDO.IsNeedToFile = false;
                nodeLN.ChildNodes.Add(nodeDO);
              }
            }
          }
        }
      }
    }
  }
}
