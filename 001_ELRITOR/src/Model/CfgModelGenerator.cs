/*
 * Turns a tree of logical devices (LDDevices) plus the SCL description into brace-structured
 * configuration text, and can read such text back to restore signal bindings on the same tree.
 * GenerateCFG walks LD, LN, DO and DA nodes recursively, and every writer appends to the shared
 * filedata field. For an LN0 node it also writes data sets, report controls, publishing blocks and
 * subscription blocks, using the SCL LN0 and the bus input list of the DIN device model. ParseCFG
 * reads the text line by line with a shared index, matches names to child nodes, and stores
 * bit-signal mode, manual value and card bindings back into NodeData objects, which
 * FindCardDataElement resolves by numeric id.
 */
using Configuration.Sections;
using DeviceConfiguration.Sections;
using ELRITOR.Model;
using ELRITOR.Model.CidParse.Nodes;
using ELRITOR.Model.HibiscusModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Control = ELRITOR.Control;

namespace ELRITOR.Model
{
    /// <summary>
    /// Генератор CFG файлов на основе SCL и внутренней модели
    /// </summary>
    class CfgModelGenerator
    {
        /// <summary>
        /// Source of the IED name and of each LDevice's LN0 data sets, report controls and ExtRef
        /// inputs; only the constructor assigns it.
        /// </summary>
        SCL sCL;

        /// <summary>
        /// Root whose ChildNodes are cast to NodeLD during generation; ParseCFG also starts here
        /// and changes NodeData objects inside this tree in place.
        /// </summary>
        CidParse.Nodes.NodeBase LDDevices;
        /// <summary>
        /// Evaluated on every access through GetInstans, so it always returns the current
        /// singleton; only the non-DIN path of FindCardDataElement reads it.
        /// </summary>
        private Model.HibiscusModels.DeviceModel model => Model.HibiscusModels.DeviceModel.GetInstans();

        /// <summary>
        /// Same per-access singleton lookup for the DIN model; used by FindCardDataElementDin.
        /// </summary>
        private Model.ElritorDIN_Models.DeviceModel DinModel => Model.ElritorDIN_Models.DeviceModel.GetInstans();
        /// <summary>
        /// Output buffer shared by every Write method; GenerateCFG clears it first, so each call
        /// returns only its own text. Each += builds a new string.
        /// </summary>
        string filedata = "";

        /// <summary>
        /// Stores both references as given, with no checks; a null argument only surfaces when
        /// GenerateCFG or ParseCFG first uses it.
        /// </summary>
        public CfgModelGenerator(SCL sCL, CidParse.Nodes.NodeBase lDDevices)
        {
            this.sCL = sCL;
            this.LDDevices = lDDevices;
        }

        /// <summary>
        /// Produces the nested text in a fixed shape, for example MODEL(IED1){ LD(LD0){ LN(LLN0){
        /// ... } } }, with each opening and closing brace on its own line end.
        /// </summary>
        public string GenerateCFG()
        {
            filedata = "";
            filedata += $"MODEL({sCL.IED.Name})" +"{\n";
            foreach (var ldDevice in LDDevices.ChildNodes)
            {
                // Every child of LDDevices is cast straight to NodeLD, so a child of another type
                // throws InvalidCastException here.
                filedata += $"LD({((Model.CidParse.Nodes.NodeLD)ldDevice).Name})" + "{\n";
                foreach (var LNnode in ((Model.CidParse.Nodes.NodeLD)ldDevice).ChildNodes)
                {
                    // The LN0 test comes first so an LN0 node gets the extended writer; children
                    // that are neither NodeLN0 nor NodeLN write nothing.
                    var LNn = LNnode as NodeLN0;
                    if (LNn != null)
                    {
                        // Precondition: every LD node name must equal the Inst of an LDevice in
                        // the SCL; FirstOrDefault yields null when none does, and the next line
                        // reads LN0 from the result.
                        var ldevice = sCL.IED.AccessPoint.Server.LDevice.Where(r => r.Inst == ((Model.CidParse.Nodes.NodeLD)ldDevice).Name).FirstOrDefault();
                        var LDD = ldevice.LN0;
                        WriteLN0(LNn, LDD);
                    }

                    else
                    {
                        var LNn0 = LNnode as NodeLN;
                        if (LNn0 != null)
                            WriteLN(LNn0);
                    }
                }
                // Closes the LD block after all of its LN blocks.
                filedata += "}\n";


            }
            // Closes the MODEL block; the result ends with a newline.
            filedata += "}\n";
            return filedata;
        }

      
        /// <summary>
        /// Writes DOs, then data sets, report controls, GSE controls and incoming subscriptions,
        /// then the closing brace. The DO tree and GSEControl list come from the node tree, while
        /// DataSet, ReportControl and Inputs come from the SCL LN0 passed in.
        /// </summary>
        private void WriteLN0(Model.CidParse.Nodes.NodeLN0 nodeLN0, LN0 lN0)
        {
            filedata += $"LN({nodeLN0.Name})" + "{\n";

            foreach (NodeDO DO in nodeLN0.ChildNodes)
            {
                WriteDO(DO);
            }
            // Each SCL data set becomes one DS block inside this LN, after all DO blocks.
            foreach (var item in lN0.DataSet)
            {
                WriteDataSet(item);
            }
            foreach (var rep in lN0.ReportControl)
            {
                // Compared to the string "True" ignoring case, so "true" is indexed too, while an
                // empty value takes the single-instance branch.
                if (string.Equals(rep.Indexed, "True", StringComparison.OrdinalIgnoreCase))
                {
                    // One RC line per instance from 1 to RptEnabled.Max, so a Max of 0 writes
                    // nothing. The index is appended as two uppercase hex digits: Max 3 on report
                    // "brcb" gives brcb01, brcb02 and brcb03, and index 10 gives brcb0A.
                    for (int i = 1; i <= rep.RptEnabled.Max; i++)
                    {
                        // The field order is name plus index, RptID or "-", buffered flag as 1 or
                        // 0, data set or "-", ConfRev, TrgOps, OptFields, BufTime, IntgPd. The
                        // trailing space in the index format and the spaces in " 1 " and " 0 "
                        // separate the fields.
                        filedata += $"RC({rep.Name +  string.Format("{0:X2} ", i)}" + $"{(rep.RptID != null? rep.RptID : "-")}" + $"{(rep.Buffered ? " 1 " : " 0 ")}" + $"{(string.IsNullOrEmpty(rep.DatSet) ? "-" : rep.DatSet)} {rep.ConfRev.ToString()} {rep.TrgOps.TriggersValue.ToString()} {rep.OptFields.TriggersValue.ToString()} {rep.BufTime.ToString()} {rep.IntgPd.ToString()});\n";
                    
                    }
                }
                else
                {
                    // A non-indexed report still gets the suffix 01, so its line has the same
                    // shape as the first indexed instance.
                    filedata += $"RC({rep.Name + "01 "}" + $"{(rep.RptID != null ? rep.RptID : "-")}" + $"{(rep.Buffered ? " 1 " : " 0 ")}" + $"{(string.IsNullOrEmpty(rep.DatSet) ? "-" : rep.DatSet)} {rep.ConfRev.ToString()} {rep.TrgOps.TriggersValue.ToString()} {rep.OptFields.TriggersValue.ToString()} {rep.BufTime.ToString()} {rep.IntgPd.ToString()});\n";

                }
            }



            // One GC block per GSE control of the node tree. An empty AppID or DatSet is written
            // as the literal null, not "-" as in RC lines, and the fifth field is always 0. The
            // nested PA line carries VLAN priority, VLAN id, APPID and the MAC text as the control
            // object gives them; {{ and }} produce literal braces.
            foreach(var gscontrols in nodeLN0.GSEControl)
            {
                filedata += $"GC({gscontrols.Name} {(string.IsNullOrEmpty(gscontrols.AppID) ? "null" : gscontrols.AppID)} {(string.IsNullOrEmpty(gscontrols.DatSet) ? "null" : gscontrols.DatSet)} {gscontrols.ConfRev.ToString()} 0 {gscontrols.MinTime.Value} {gscontrols.MaxTime.Value} ){{\n" +
                    $"PA({gscontrols.VLAN_PRIORITY} {gscontrols.VLAN_ID} {gscontrols.APPID} {gscontrols.MacAddressLower});\n}}\n";
            }

            // Subscription blocks come after the publishing blocks and still sit inside this LN
            // block.
            WriteIncomingGooseInputs(lN0);


            // Closes the LN block opened at the start of this method.
            filedata += "}\n";
        }

        /// <summary>Входящие GOOSE (подписка): блок GI с параметрами PA и строками ER на каждую группу ExtRef (IED, LD, GSE, APPID, MAC).</summary>
        private void WriteIncomingGooseInputs(LN0 lN0)
        {
            // With a null LN0, no Inputs or an empty ExtRef list, the method writes nothing at
            // all, not even an empty GI block.
            var inputs = lN0?.Inputs?.ExtRef;
            if (inputs == null || inputs.Count == 0)
                return;

            // Null when the DIN model is not active or reading it failed; every lookup below then
            // falls back to its default.
            var kiwiBusRef = GetKiwiListInputs();
            // Only bus inputs whose Fc is DG (case-insensitive) supply the GI header ids, in list
            // order; with no bus list this is an empty list.
            var kiwiInputs = kiwiBusRef?.Where(i => string.Equals(i.Fc, "DG", StringComparison.OrdinalIgnoreCase)).ToList() ?? new List<InputExtRef>();

            // The n-th group takes the UId of the n-th DG input, and groups beyond the list get 0.
            // For example, three groups and DG inputs with UIds 101 and 102 give header ids 101,
            // 102 and 0.
            int kiwiCursorHead = 0;
            // ExtRefs that share IED, source LD, control block name, APPID and MAC form one GI
            // block; null parts become empty, so null and "" fall into the same group. GroupBy
            // keeps first-appearance order, which fixes the order of both the blocks and the DG
            // ids they receive.
            var groups = inputs
                .GroupBy(e => string.Join("|", new[]
                {
                    e.IedName ?? "",
                    e.SrcLDInst ?? "",
                    e.SrcCBName ?? "",
                    e.GetAddressP("APPID"),
                    e.GetAddressP("MAC-Address"),
                }))
                .ToList();

            foreach (var g in groups)
            {
                // Header values come from the group's first ExtRef. The key fields are equal
                // across the group, but VLAN values and ConfRev are read only from this entry.
                var h = g.First();
                var ied = h.IedName ?? "";
                // A blank source LD defaults to LD0; otherwise it is trimmed.
                var ldInst = string.IsNullOrWhiteSpace(h.SrcLDInst) ? "LD0" : h.SrcLDInst.Trim();
                var cbName = h.SrcCBName ?? "";
                // IED name and LD are joined with no separator: IED P1, LD LD0 and block gcb1 give
                // P1LD0/LLN0$GO$gcb1.
                var dataSetCfg = ied + ldInst + "/LLN0$GO$" + cbName;

                uint idHead = 0;
                if (kiwiCursorHead < kiwiInputs.Count)
                    idHead = kiwiInputs[kiwiCursorHead++].UId;

                // A missing, unparseable or non-positive ConfRev becomes 1, because TryParse
                // leaves 0 on failure: "5" gives 5, while "0" and "abc" give 1.
                int confRef = 1;
                if (!int.TryParse(h.GetAddressP("ConfRev"), out confRef) || confRef < 1)
                    confRef = 1;

                filedata += $"GI({dataSetCfg} {confRef} {idHead}){{\n";
                var vpRaw = h.GetAddressP("VLAN-PRIORITY");
                var vidRaw = h.GetAddressP("VLAN-ID");
                var appIdRaw = h.GetAddressP("APPID");
                var macRaw = h.GetAddressP("MAC-Address");
                // VLAN priority is read as decimal; on failure TryParse leaves 0.
                int.TryParse(vpRaw, out int vlanPriority);
                // VLAN-ID and APPID go through ParseHexOrDec, so they are read as hex first:
                // "000A" gives 10, and "100" gives 256, not 100.
                int vlanId = ParseHexOrDec(vidRaw);
                int appId = ParseHexOrDec(appIdRaw);
                // Separators are stripped and letters lower-cased; a missing MAC leaves the last
                // PA field empty.
                string macCfg = NormalizeMacForCfg(macRaw);
                filedata += $"PA({vlanPriority} {vlanId} {appId} {macCfg});\n";

                // One ER line per ExtRef of the group, in input order.
                foreach (var ext in g)
                {
                    // Concatenation treats null parts as empty, so prefix "", class GGIO and inst
                    // 1 give GGIO1.
                    var lnFull = (ext.Prefix + ext.LnClass + ext.LnInst).Trim();
                    string fc = GuessFcForExtRef(ext, kiwiBusRef);
                    // LN GGIO1, FC ST, DO Ind1 and DA stVal give GGIO1$ST$Ind1$stVal; without a DA
                    // name the last segment is left off.
                    string fullAttr = string.IsNullOrEmpty(ext.DaName)
                        ? lnFull + "$" + fc + "$" + ext.DoName
                        : lnFull + "$" + fc + "$" + ext.DoName + "$" + ext.DaName;
                    int erType = GetErTypeCode(ext.DaName);
                    // Looked up with this group's IED as publisher; 0 means no matching bus input.
                    uint idEr = FindErUidForStVal(kiwiBusRef, ext, ied);
                    filedata += $"ER({fullAttr} {erType} {idEr});\n";
                }

                filedata += "}\n";
            }
        }

        /// <summary>stVal/q/t в ER; иное — -1</summary>
        private static int GetErTypeCode(string daName)
        {
            // Case-insensitive: stVal gives 0, q gives 23, t gives 22, and anything else,
            // including null, gives -1.
            if (string.Equals(daName, "stVal", StringComparison.OrdinalIgnoreCase))
                return 0;
            if (string.Equals(daName, "q", StringComparison.OrdinalIgnoreCase))
                return 23;
            if (string.Equals(daName, "t", StringComparison.OrdinalIgnoreCase))
                return 22;
            return -1;
        }

        /// <summary>
        /// Any exception while checking or reading the DIN model is swallowed and returns null, so
        /// a failure here never stops generation; callers treat null as having no bus list.
        /// </summary>
        private static List<InputExtRef> GetKiwiListInputs()
        {
            try
            {
                if (!ElritorDIN_Models.DeviceModel.GetActive())
                    return null;
                return ElritorDIN_Models.DeviceModel.GetInstans().KiwiSection?.ListInputs;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>Поиск UId входа (кроме DG) по строке IED$LD$LN$FC$DO$stVal.</summary>
        private static uint FindErUidForStVal(List<InputExtRef> kiwiInputs, ExtRef ext, string pubIed)
        {
            // Without a bus list every ER id is 0.
            if (kiwiInputs == null)
                return 0;

            // Same LN name as the ER line uses, so both match the same path segment.
            var ln = (ext.Prefix + ext.LnClass + ext.LnInst).Trim();
            var doName = ext.DoName ?? "";
            // An empty LD instance, like an empty publisher IED, acts as a wildcard for its
            // segment.
            var ldInst = ext.LdInst ?? "";

            foreach (var u in kiwiInputs)
            {
                // DG entries are skipped because they supply the GI header ids, not attribute ids.
                if (string.Equals(u.Fc, "DG", StringComparison.OrdinalIgnoreCase))
                    continue;
                var fn = u.FullName ?? "";
                // Anything from the first '#' onward is dropped before splitting.
                var tailCut = fn.IndexOf('#');
                if (tailCut >= 0)
                    fn = fn.Substring(0, tailCut);
                // The path is expected as IED$LD$LN$FC$DO$DA. For example,
                // "P1$LD0$GGIO1$ST$Ind1$stVal#x" trims to six segments and matches an ExtRef with
                // LN GGIO1 and DO Ind1 published by P1.
                var parts = fn.Split('$');
                if (parts.Length < 6)
                    continue;
                bool pubOk = string.IsNullOrEmpty(pubIed) || string.Equals(parts[0], pubIed, StringComparison.OrdinalIgnoreCase);
                bool ldOk = string.IsNullOrEmpty(ldInst) || string.Equals(parts[1], ldInst, StringComparison.OrdinalIgnoreCase);
                bool lnOk = string.Equals(parts[2], ln, StringComparison.OrdinalIgnoreCase);
                bool doOk = string.Equals(parts[4], doName, StringComparison.OrdinalIgnoreCase);
                // Only the stVal entry of a DO matches, and the ExtRef's own DA name is not
                // compared, so the q and t ExtRefs of the same DO get the same UId as its stVal.
                bool ok = parts.Length >= 6 && string.Equals(parts[5], "stVal", StringComparison.OrdinalIgnoreCase);
                // The first matching bus input wins.
                if (pubOk && ldOk && lnOk && doOk && ok)
                    return u.UId;
            }

            // 0 marks no match in the ER line.
            return 0;
        }

        /// <summary>
        /// Returns the FC of the first bus input whose LN and DO segments match the ExtRef,
        /// preferring its Fc property and using the fourth path segment when that is empty. Unlike
        /// the UId search, this does not skip DG entries, compare IED or LD, or require a DA
        /// segment; it needs only five segments.
        /// </summary>
        private static string GuessFcForExtRef(ExtRef ext, List<InputExtRef> kiwiInputs)
        {
            if (kiwiInputs != null)
            {
                var ln = (ext.Prefix + ext.LnClass + ext.LnInst).Trim();
                foreach (var u in kiwiInputs)
                {
                    var fn = u.FullName ?? "";
                    var cut = fn.IndexOf('#');
                    if (cut >= 0)
                        fn = fn.Substring(0, cut);
                    var parts = fn.Split('$');
                    if (parts.Length >= 5 &&
                        string.Equals(parts[2], ln, StringComparison.OrdinalIgnoreCase) &&
                        string.Equals(parts[4], ext.DoName ?? "", StringComparison.OrdinalIgnoreCase))
                    {
                        return string.IsNullOrEmpty(u.Fc) ? parts[3] : u.Fc;
                    }
                }
            }

            // The default when there is no bus list or no match.
            return "ST";
        }

        /// <summary>
        /// "01-0C-CD-01-00-01" and "01:0C:CD:01:00:01" both become 010ccd010001; a blank value
        /// gives an empty string.
        /// </summary>
        private static string NormalizeMacForCfg(string mac)
        {
            if (string.IsNullOrWhiteSpace(mac))
                return "";
            return mac.Replace("-", "").Replace(":", "").ToLowerInvariant();
        }

        /// <summary>
        /// An optional 0x prefix is removed and hex is tried first. Decimal is reached only for
        /// text that is not valid hex, such as "-5", which gives -5; "0x1000" gives 4096, "100"
        /// gives 256, and text that parses neither way gives 0.
        /// </summary>
        private static int ParseHexOrDec(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return 0;
            text = text.Trim();
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                text = text.Substring(2);
            if (int.TryParse(text, System.Globalization.NumberStyles.HexNumber, null, out int hx))
                return hx;
            int.TryParse(text, out int dx);
            return dx;
        }

        /// <summary>
        /// A data set without FCDA entries still writes an empty DS block; each member is written
        /// in the text form given by NameforCFG.
        /// </summary>
        private void WriteDataSet(DataSet dataSet)
        {
            filedata += $"DS({dataSet.Name})"+ "{\n";
            foreach (var item in dataSet.FCDA)
            {
                filedata += $"DE({item.NameforCFG});\n";
            }

            filedata += "}\n";

        }

        /// <summary>
        /// A plain LN carries only its DO tree; data sets, reports and GOOSE blocks are written
        /// only for LN0.
        /// </summary>
        private void WriteLN(Model.CidParse.Nodes.NodeLN nodeLN)
        {
            filedata += $"LN({nodeLN.Name})" + "{\n";



            foreach (NodeDO DO in nodeLN.ChildNodes)
            {
                WriteDO(DO);


            }

            filedata += "}\n";
        }

        /// <summary>
        /// The two 0 fields around the CDC are fixed. Children are either attributes or nested DOs,
        /// handled recursively; children of any other kind are skipped.
        /// </summary>
        private void WriteDO(Model.CidParse.Nodes.NodeDO NodedO)
        {
            filedata += $"DO({NodedO.Name} 0 {NodedO.CDC} 0)" + "{\n";



            foreach (var ChildDObjsOrDaObjs in NodedO.ChildNodes)
            {
                var da = ChildDObjsOrDaObjs as NodeData;
                if (da != null)
                {
                    WriteDA(da);
                }
                else
                {
                    var DO1 = ChildDObjsOrDaObjs as NodeDO;
                    if (DO1 != null)
                    {
                        WriteDO(DO1);
                    }
                }
            }

            filedata += "}\n";
        }

        /// <summary>
        /// Leaves with no children go through the type-specific branches below; structured
        /// attributes write a header and recurse through DefaultWriteCfg.
        /// </summary>
        private void WriteDA(Model.CidParse.Nodes.NodeData nodeData)
        {
            // For structured attributes, FC falls back to the parent's when the attribute's own FC
            // text is not a known constraint. Each child is cast to NodeData, so a child of
            // another kind throws.
            void DefaultWriteCfg()
            {
                var fc = GetFCInt(nodeData.FCSCL);
                if (fc == -1)
                    fc = GetFCInt(nodeData.Parent.FCSCL);

                // {"{"} inserts a literal opening brace after the header, so the children appear
                // inside a block that ParseCFG can enter.
                filedata += $"DA({nodeData.Name} 0 {GetTypeInt(nodeData.BType).ToString()} {fc.ToString()} {nodeData.Triggers.ToString()} 0 0){"{"}\n";



                foreach (var SDO in nodeData.ChildNodes)
                {
                    WriteDA((NodeData)SDO);
                }
                filedata += "}\n";
            }

            // Leaf attributes: the first matching condition below decides the line, so the order
            // of the branches matters.
            if (nodeData.ChildNodes.Count == 0)
            {


                // Same fallback as in DefaultWriteCfg: the attribute's FC text, or the parent's
                // when it does not parse.
                var fc = GetFCInt(nodeData.FCSCL);
                if (fc == -1)
                    fc = GetFCInt(nodeData.Parent.FCSCL);


                // A bitmask of sibling attributes: bit 0 is set when a sibling q exists and bit 1
                // when a sibling t exists. A stVal beside q and t gives 3, beside q only gives 1.
                byte quality = 0;
                if (nodeData.Parent != null)
                {
                    var qvalue = nodeData.Parent.ChildNodes.FirstOrDefault(r => r.Name == "q");
                    if (qvalue != null)
                        quality |= 0b01;

                    var tvalue = nodeData.Parent.ChildNodes.FirstOrDefault(r => r.Name == "t");
                    if (tvalue != null)
                        quality |= 0b10;
                }

                // ldNs always gets a fixed quoted value, whatever the model holds.
                if (nodeData.Name == "ldNs")
                    filedata += $"DA({nodeData.Name} 0 {GetTypeInt(nodeData.BType)} {(fc)} {nodeData.Triggers} 0 0)=\"IEC 61850-7-4:2007\";\n";

                else if (nodeData.Name == "ctlModel" && nodeData.Type == "CtlModelKind" && (nodeData.Parent as NodeDO).Id == "SPC_1")
                    filedata += $"DA({nodeData.Name} 0 {GetTypeInt(nodeData.BType)} {(fc)} {nodeData.Triggers} 0 0) = 1;\n";

                else if (nodeData.Type == "BehaviourModeKind" && nodeData.Parent.Name == "Mod" && nodeData.Name == "stVal" && nodeData.Parent.Parent.Name != "LLN0")
                    filedata += $"DA({nodeData.Name} 0 {GetTypeInt(nodeData.BType)} {(fc)} {nodeData.Triggers} 0 0) = 1;\n";
                else if (nodeData.Name == "ctlModel" && nodeData.Type == "CtlModelKind" && nodeData.Parent.ChildNodes.FirstOrDefault(r => r.Name == "Oper") != null)
                    filedata += $"DA({nodeData.Name} 0 {GetTypeInt(nodeData.BType)} {(fc)} {nodeData.Triggers} 0 0) = 1;\n";








                else if (nodeData.BType == "BOOLEAN")
                {
                    // BitSignal picks the form: 0 writes no binding, 1 writes a manual constant, 2
                    // writes a card id and Parameter_1. With quality 3, mode 2, id 42 and
                    // Parameter_1 1, the line ends "0 3 2 42 1);", which ProcessDA reads back from
                    // the same positions.
                    if (nodeData.Name == "stVal" || nodeData.Name == "general")
                    {
                        // Computed for every mode; it is 0 when no card binding is set.
                        var iD = GetIdFromCardDataInfo(nodeData.CardDataInfo);
                        filedata += $"DA({nodeData.Name} 0 {GetTypeInt(nodeData.BType).ToString()} {fc.ToString()} {nodeData.Triggers} 0 {quality} {nodeData.BitSignal}";
                        switch (nodeData.BitSignal)
                        {
                            case 0:
                                filedata += ");\n";
                                break;
                            case 1:
                                // The manual value follows the closing parenthesis, for example ")
                                // = 1;", which ProcessDA reads as the tenth token.
                                filedata += $") = {(nodeData.ManualValue ? 1 : 0)};\n";
                                break;
                            case 2:
                                filedata += $" {iD} {(nodeData.Parameter_1) })" + ";\n";
                                break;
                            default:
                                break;
                        }
                    }
                    else if (nodeData.Name == "ctlVal")
                    {
                        // A control value takes only modes 0 and 1; mode 1 appends the card id of
                        // the bound output.
                        var iD = GetIdFromCardDataInfo(nodeData.CardDataInfo);
                        filedata += $"DA({nodeData.Name} 0 {GetTypeInt(nodeData.BType).ToString()} {fc.ToString()} {nodeData.Triggers} 0 {quality} {nodeData.BitSignal}";
                        switch (nodeData.BitSignal)
                        {
                            case 0:
                                filedata += ");\n";
                                break;
                            case 1:
                                filedata += $" {iD})" + ";\n";
                                break;
                        }
                    }
                    else
                    {
                        // Other boolean leaves get no binding fields and quality 0.
                        filedata += $"DA({nodeData.Name} 0 {GetTypeInt(nodeData.BType)} {fc} {nodeData.Triggers} 0 0);\n";
                    }
                }
                else if (nodeData.BType == "Dbpos")
                {
                    // For a double-point status, mode 1 writes DbposState as a constant after the
                    // parenthesis and mode 2 writes a card id; this is the reverse of ctlVal,
                    // where mode 1 is the id.
                    if (nodeData.Name == "stVal")
                    {
                        filedata += $"DA({nodeData.Name} 0 {GetTypeInt(nodeData.BType).ToString()} {fc.ToString()} {nodeData.Triggers} 0 {quality} {nodeData.BitSignal}";
                        switch (nodeData.BitSignal)
                        {
                            case 0:
                                filedata += ");\n";
                                break;
                            case 1:
                                filedata += $") = {nodeData.DbposState};\n";
                                break;
                            case 2:
                                var iD = GetIdFromCardDataInfo(nodeData.CardDataInfo);
                                filedata += $" {iD})" + ";\n";
                                break;
                            default:
                                break;
                        }
                    }
                    else if (nodeData.Name == "ctlVal")
                    {
                        // Double-point ctlVal always writes quality 3 instead of the computed
                        // sibling mask.
                        filedata += $"DA({nodeData.Name} 0 {GetTypeInt(nodeData.BType).ToString()} {fc.ToString()} {nodeData.Triggers} 0 3 {nodeData.BitSignal}";
                        switch (nodeData.BitSignal)
                        {
                            case 0:
                                filedata += ");\n";
                                break;
                            case 1:
                                var iD = GetIdFromCardDataInfo(nodeData.CardDataInfo);
                                filedata += $" {iD})" + ";\n";
                                break;
                        }
                    }
                    else
                    {
                        filedata += $"DA({nodeData.Name} 0 {GetTypeInt(nodeData.BType)} {fc} {nodeData.Triggers} 0 0);\n";
                    }
                }




                else if (nodeData.Name == "f" && nodeData.BType == "FLOAT32")
                {
                    // Only f under mag or ang can be bound; it always writes quality 3, and mode 1
                    // appends the card id.
                    if (nodeData.Parent.Name == "mag" || nodeData.Parent.Name == "ang")
                    {
                        var iD = GetIdFromCardDataInfo(nodeData.CardDataInfo);
                        filedata += $"DA({nodeData.Name} 0 {GetTypeInt(nodeData.BType)} {fc} {nodeData.Triggers} 0 3 {nodeData.BitSignal}";
                        switch (nodeData.BitSignal)
                        {
                            case 0:
                                filedata += ");\n";
                                break;
                            case 1:
                                filedata += $" {iD})" + ";\n";
                                break;

                        }
                    }
                    else
                    {
                        filedata += $"DA({nodeData.Name} 0 {GetTypeInt(nodeData.BType)} {fc} {nodeData.Triggers} 0 0);\n";
                    }
                }
                else if (nodeData.Name == "actVal" && nodeData.BType == "INT64")
                {
                    // A 64-bit actVal uses the computed sibling mask, and mode 1 appends the card
                    // id.
                    var iD = GetIdFromCardDataInfo(nodeData.CardDataInfo);
                    filedata += $"DA({nodeData.Name} 0 {GetTypeInt(nodeData.BType).ToString()} {fc.ToString()} {nodeData.Triggers} 0 {quality} {nodeData.BitSignal}";
                    switch (nodeData.BitSignal)
                    {
                        case 0:
                            filedata += ");\n";
                            break;
                        case 1:
                            filedata += $" {iD})" + ";\n";
                            break;
                    }
                }
                else
                {
                    // All remaining leaves are written without binding fields.
                    filedata += $"DA({nodeData.Name} 0 {GetTypeInt(nodeData.BType)} {fc} {nodeData.Triggers} 0 0);\n";
                }




            }
            else
            {
                // Structured attribute: header with brace, children recursively, closing brace.
                DefaultWriteCfg();

            }
        }

        /// <summary>
        /// Returns the numeric id stored in the binding's own element: most cases read it from the
        /// nested element object, while GOOSE and TS2 bindings read the wrapper's SignalIdentifier.
        /// A null binding gives 0, and an unlisted subtype falls back to the base SignalIdentifier.
        /// </summary>
        public uint GetIdFromCardDataInfo(Control.CardDataElementsInfo cardDataElementsInfo)
        {
            if (cardDataElementsInfo == null)
            {
                return 0;
            }

            switch (cardDataElementsInfo)
            {
                case Control.TeleSignalRTU rtu:
                    return rtu.TeleElementSignal.SignalIdentifier;
                case Control.TeleSignalRTU_TI rtuTI:
                    return rtuTI.TIElement.SignalIdentifier;
                case Control.TeleSignalRTU_TU rtuTU:
                    // Reads SignalIdentifiers, the property FindCardDataElement also copies for TU
                    // elements.
                    return rtuTU.TUElement.SignalIdentifiers;
                case Control.TeleSignal101 sig101:
                    return sig101.TeleElement101.SignalIdentifier;
                case Control.TeleSignal101TS2 sig101Ts2:
                    return sig101Ts2.TeleElement101.SignalIdentifier;
                case Control.TeleSignalIEC_TI iecTI:
                    return iecTI.TIElement.SignalIdentifier;
                case Control.TeleSignalIEC_TU iecTU:
                    return iecTU.TUElement.SignalId;
                case Control.TeleSignalFliexible_DO flexDO:
                    return flexDO.DiscreteOutputSignalProperties.Id;
                case Control.TeleSignalFliexible_AO flexAO:
                    return flexAO.AnalogOutputSignalProperties.Id;
                case Control.TeleSignalFliexible_TC flexTC:
                    return flexTC.TeleControlInputSignalProperties.Id;
                case Control.TeleSignalExtensionDO extDO:
                    return extDO.DOutput.SelfId;
                case Control.TeleSignalExtensionDI extDI:
                    return extDI.DInput.Id;
                case Control.TeleSignalExtension_AI extAI:
                    return extAI.AInput.Id;
                case Control.TeleSignalExtension_AO extAO:
                    return extAO.AOutput.SelfId;
                case Control.TeleSignalExtension_TC extTC:
                    return extTC.TInput.Id;
                case Control.TeleSignalGoose goose:
                    return goose.SignalIdentifier;
                case Control.TeleSignalRTU_TS2 rtuTS2:
                    return rtuTS2.SignalIdentifier;
                default:
                    return cardDataElementsInfo.SignalIdentifier;
            }
        }

        private int GetFCInt(string fc)
        {

            // The text is prefixed with IEC61850_FC_ and parsed case-sensitively, so ST maps to
            // IEC61850_FC_ST; null, empty or unknown text gives -1, which callers replace with the
            // parent's FC.
            if (Enum.TryParse<FunctionalConstraint>("IEC61850_FC_" + fc, out var res))
                return (int)res;
            else
            {

                return -1;
            }
        }

        private int GetTypeInt(string type)
        {
            // Parsing ignores case, so boolean and BOOLEAN give the same value. Dbpos, which the
            // enum does not hold, gives 25, and anything else, including null, gives -1.
            if (Enum.TryParse<DataAttributeType>(type, true, out var res))
                return (int)res;
            else if (type == "Dbpos")
                return 25;
            else
            {

                return -1;
            }
        }


        public void ParseCFG(string cfgData)
        {
            // Both CR and LF split lines and empty entries are removed, so CRLF text parses like
            // LF text. Parsing starts at LDDevices with index 0.
            var lines = cfgData.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);

            int currentIndex = 0; // Начинаем обработку с первой строки
            ParseNodeRecursive(lines, ref currentIndex, LDDevices);
        }
        /// <summary>
        /// The index is passed by ref so nested calls consume lines for their caller. A line
        /// starting with "}" ends the current block; tags not named below, such as RC, PA, ER and
        /// DE, are passed over as single lines.
        /// </summary>
        private void ParseNodeRecursive(string[] lines, ref int index, NodeBase currentNode)
        {
            while (index < lines.Length)
            {
                string line = lines[index].Trim();
                // The index moves past the line before it is handled, so nested calls start at the
                // first line inside the block.
                index++;

                if (line.StartsWith("}"))
                {
                    // Завершение текущего блока
                    return;
                }

                // Обработка тегов MODEL, LD, LN, DO
                if (line.StartsWith("MODEL(") || line.StartsWith("LD(") || line.StartsWith("LN(") || line.StartsWith("DO("))
                {
                    // The name is the first token inside the brackets.
                    string nodeName = GetNameFromBrackets(line);
                    var childNode = FindChildNode(currentNode, nodeName); // Ищем ноду
                    if (childNode != null)
                    {
                        // A matched node consumes its block up to and including its closing brace.
                        ParseNodeRecursive(lines, ref index, childNode);
                    }
                    else if (!line.StartsWith("MODEL(") && LineContainsOpenBrace(line))
                    {
                        SkipBlock(lines, ref index); // LD/LN/DO без сопоставления в модели — пропускаем вложенный блок
                    }
                }
                // Обработка тега DA
                else if (line.StartsWith("DA("))
                {
                    string nodeName = GetNameFromBrackets(line);
                    var daNode = FindChildNode(currentNode, nodeName) as NodeData;
                    if (daNode != null)
                    {
                        // A structured attribute reads its nested block first; its own header line
                        // is then passed to ProcessDA, which acts only on the leaf kinds.
                        if (daNode.ChildNodes.Count > 0)
                        {
                            ParseNodeRecursive(lines, ref index, daNode);
                        }
                        ProcessDA(line, daNode);
                    }
                    else if (LineContainsOpenBrace(line))
                    {
                        SkipBlock(lines, ref index);
                    }
                }
                // Пропуск блоков DS, GC, GI
                else if (line.StartsWith("DS(") || line.StartsWith("GC(") || line.StartsWith("GI("))
                {
                    // Data set, publishing and subscription blocks are skipped, so DE, PA and ER
                    // lines never change the model.
                    if (LineContainsOpenBrace(line))
                        SkipBlock(lines, ref index);
                }
            }
        }

        private static bool LineContainsOpenBrace(string line) => line.IndexOf('{') >= 0;

        /// <summary>Пропуск блока конфигурации без интерпретации.</summary>
        private void SkipBlock(string[] lines, ref int index)
        {
            // The opening line is already consumed, so depth starts at 1. For a GC block,
            // "PA(...);" adds 0 and "}" brings the depth to 0, leaving the index just after the
            // closing line; a block left open at the end stops at the last line.
            int depth = 1;
            while (index < lines.Length && depth > 0)
            {
                string raw = lines[index];
                index++;
                depth += CountBraceDelta(raw);
            }
        }

        /// <summary>
        /// Counts every brace on the line, including any inside a quoted value.
        /// </summary>
        private static int CountBraceDelta(string line)
        {
            int d = 0;
            foreach (char c in line)
            {
                if (c == '{') d++;
                else if (c == '}') d--;
            }
            return d;
        }

        // Обработка строки DA
        private void ProcessDA(string line, NodeData daNode)
        {
            // Removes "DA(" and the final character, then splits on single spaces. "DA(stVal 0 1 0
            // 1 0 3 2 42 1);" gives tokens 0 to 9, where token 6 is quality, 7 is the mode, 8 the
            // id and 9 is "1)". Plain attributes have seven tokens and are ignored. A malformed
            // number makes the Parse calls below throw FormatException, which ParseCFG does not
            // catch.
            string[] parts = line.Substring(3, line.Length - 4).Split(' ');
            // Extraction of additional information from DA properties
            if (parts.Length < 8)
                return;
            if (daNode.BType == "BOOLEAN")
            {
                if (daNode.Name == "stVal" || daNode.Name == "general")
                {
                    // In mode 0 the seventh token ends with the closing parenthesis, for example
                    // "0)", hence TrimEnd.
                    daNode.BitSignal = byte.Parse(parts[7].TrimEnd(')'));

                    switch (daNode.BitSignal)
                    {
                        case 0:
                            // Ничего не делаем
                            break;
                        case 1:
                            // For ") = 1;" the tokens are "1)", "=" and "1", so the value is at
                            // index 9.
                            daNode.ManualValue = byte.Parse(parts[9]) == 1;
                            break;
                        case 2:
                            // Mode 2 reads the id at index 8 and Parameter_1 at index 9 with its
                            // trailing parenthesis removed.
                            daNode.CardDataInfo = FindCardDataElement(uint.Parse(parts[8]));
                            daNode.Parameter_1 = byte.Parse(parts[9].TrimEnd(')'));
                            break;
                        default:
                            break;
                    }
                    // Returns so that boolean status leaves never reach the ctlVal branches below.
                    return;
                }
            }
            // For Dbpos ctlVal, mode 1 carries the id as the token before ")", for example "42)".
            if (daNode.BType == "Dbpos" && daNode.Name == "ctlVal")
            {
                daNode.BitSignal = byte.Parse(parts[7].TrimEnd(')'));

                switch (daNode.BitSignal)
                {
                    case 0:
                        // Ничего не делаем
                        break;
                    case 1:
                        daNode.CardDataInfo = FindCardDataElement(uint.Parse(parts[8].TrimEnd(')')));
                        break;
                    default:
                        break;
                }
            }
            else if ((daNode.BType == "BOOLEAN" && daNode.Name == "ctlVal") || (daNode.BType == "FLOAT32" && daNode.Name == "f" && (daNode.Parent.Name == "mag" || daNode.Parent.Name == "ang"))
                || (daNode.BType == "INT64" && daNode.Name == "actVal"))
            {
                daNode.BitSignal = byte.Parse(parts[7].TrimEnd(')'));

                switch (daNode.BitSignal)
                {
                    case 0:
                        // Ничего не делаем
                        break;
                    case 1:
                        daNode.CardDataInfo = FindCardDataElement(uint.Parse(parts[8].TrimEnd(')')));
                        break;
                    default:
                        break;
                }
            }
            else if (daNode.BType == "Dbpos" && daNode.Name == "stVal")
            {
                daNode.BitSignal = byte.Parse(parts[7].TrimEnd(')'));

                switch (daNode.BitSignal)
                {
                    case 0:
                        break;
                    case 1:
                        daNode.DbposState = byte.Parse(parts[9]);
                        break;
                    case 2:
                        daNode.CardDataInfo = FindCardDataElement(uint.Parse(parts[8].TrimEnd(')')));
                        break;
                    default:
                        break;
                }
            }
        }

        // Получение имени из тегов типа (MODEL(name))
        private string GetNameFromBrackets(string line)
        {
            // "DO(Ind1 0 SPS 0){" gives Ind1; a line without "(" followed by ")" gives an empty
            // name.
            var start = line.IndexOf('(') + 1;
            var end = line.IndexOf(')');
            if (start > 0 && end > start)
            {
                return line.Substring(start, end - start).Split(' ')[0];
            }
            return string.Empty;
        }

        // Поиск дочерней ноды по имени
        private NodeBase FindChildNode(NodeBase parent, string name)
        {
            // Exact, case-sensitive match on the first child with that name.
            return parent.ChildNodes.FirstOrDefault(n => n.Name == name);
        }

        // Поиск CardDataElement по ID
        public Control.CardDataElementsInfo FindCardDataElement(uint id)
        {
            if (Model.ElritorDIN_Models.DeviceModel.GetActive())
                return FindCardDataElementDin(id);

            // Both the element and its device are needed, because the device settings supply the
            // object and device names.
            var proper = model.ModbusCli.GetCardDataByIDWithOtherData(id, out DeviceClient devic);
            if (proper != null && devic != null)
            {
              
              
               // The element holds several signals; the one with the requested id supplies id,
               // name and address.
               if (proper is TSElement ts)
                {
                    var r = ts.TeleElements.FirstOrDefault(r => r.SignalIdentifier == id);
                    return new Control.TeleSignalRTU()
                    {
                        Protocol = "RTU",
                        ObjectDesc = devic.SettingsDevice.ObjectName,
                        NameDevice = devic.SettingsDevice.DeviceName,
                        SignalIdentifier = r.SignalIdentifier,
                        CardDataElement = Model.HibiscusModels.CardDataElementEnum.TS,
                        TypeSignalOrigin = Control.TypeSignalOrigin.SignalsFromDevices,
                        NameCardElement = r.IdentifiersName,
                        Address = r.Address,
                        TeleElementSignal = r
                    };


                }
                else if (proper is TIElement ti)
                {
                    // The address is written in decimal and then as six hex digits: 4660 becomes
                    // "4660(0x001234)".
                    var r = ti.TeleElements.FirstOrDefault(r => r.SignalIdentifier == id);
                    return new Control.TeleSignalRTU_TI()
                    {
                        Protocol = "RTU",
                        ObjectDesc = devic.SettingsDevice.ObjectName,
                        NameDevice = devic.SettingsDevice.DeviceName,
                        SignalIdentifier = r.SignalIdentifier,
                        CardDataElement = Model.HibiscusModels.CardDataElementEnum.TI,
                        TypeSignalOrigin = Control.TypeSignalOrigin.SignalsFromDevices,
                        NameCardElement = r.IdentifiersName,
                        Address = string.Format("{0}(0x{0:X6})", r.Address),
                        TIElement = r
                    };
                }
                else if (proper is TUElement tu)
                {

                    // The command element is itself the signal and uses its start address.
                    return new Control.TeleSignalRTU_TU()
                    {
                        Protocol = "RTU",
                        ObjectDesc = devic.SettingsDevice.ObjectName,
                        NameDevice = devic.SettingsDevice.DeviceName,
                        SignalIdentifier = tu.SignalIdentifiers,
                        CardDataElement = Model.HibiscusModels.CardDataElementEnum.TU,
                        TypeSignalOrigin = Control.TypeSignalOrigin.SignalsFromDevices,
                        NameCardElement = tu.IdentifiersNames,
                        Address = string.Format("{0}(0x{0:X6})", tu.StartAddress),
                        TUElement = tu
                    };
                }
                else if (proper is TS2Element ts2)
                {
                    // A Modbus element of any other type falls through to the IEC 101 search
                    // below.
                    return new Control.TeleSignalRTU_TS2()
                    {
                        Protocol = "RTU",
                        ObjectDesc = devic.SettingsDevice.ObjectName,
                        NameDevice = devic.SettingsDevice.DeviceName,
                        SignalIdentifier = ts2.SignalIdentifiers,
                        CardDataElement = Model.HibiscusModels.CardDataElementEnum.TS,
                        TypeSignalOrigin = Control.TypeSignalOrigin.SignalsFromDevices,
                        NameCardElement = ts2.IdentifiersNames,
                        Address = ts2.Address0,
                        TS2Element = ts2
                    };

                }





            }
            // Flattens clients into devices and card elements, keeps status cards with ASDU type
            // 1, and returns the first non-null signal with the id.
            var teleSignal101TS = model.Iec101Cli.ClientIec101s.SelectMany(c => c.DeviceClients, (c, d) => new { Client = c, Device = d })
             .SelectMany(cd => cd.Device.CardDataElements, (cd, card) => new { cd.Client, cd.Device, Card = card })
             .Where(cd => cd.Card is ElementTSData)
             .Select(cd => new { cd.Client, cd.Device, Card = (ElementTSData)cd.Card })
             .Where(t => t.Card.TypeASDU == 1)
             .SelectMany(cd => cd.Card.TeleElements, (cd, tele) => new { cd.Client, cd.Device, tele })
             .Where(t => t.tele != null)
             .Select(t => new { t.Client, t.Device, t.tele })
             .FirstOrDefault(s => s.tele.SignalIdentifier == id);
            if (teleSignal101TS != null)
            {
                return new Control.TeleSignal101()
                {
                    ObjectDesc = teleSignal101TS.Device.DeviceSettings101.ObjectName,
                    NameDevice = teleSignal101TS.Device.DeviceSettings101.DeviceName,
                    SignalIdentifier = teleSignal101TS.tele.SignalIdentifier,
                    Protocol = "IEC",
                    CardDataElement = Model.HibiscusModels.CardDataElementEnum.TS,
                    TypeSignalOrigin = Control.TypeSignalOrigin.SignalsFromDevices,
                    NameCardElement = teleSignal101TS.tele.IdentifiersName,
                    Address = teleSignal101TS.tele.Address.ToString(),
                    TeleElement101 = teleSignal101TS.tele
                };
            }

            // Same search for ASDU type 2, which yields the second status binding type.
            var teleSignal101TS2 = model.Iec101Cli.ClientIec101s.SelectMany(c => c.DeviceClients, (c, d) => new { Client = c, Device = d })
             .SelectMany(cd => cd.Device.CardDataElements, (cd, card) => new { cd.Client, cd.Device, Card = card })
             .Where(cd => cd.Card is ElementTSData)
             .Select(cd => new { cd.Client, cd.Device, Card = (ElementTSData)cd.Card })
             .Where(t => t.Card.TypeASDU == 2)
             .SelectMany(cd => cd.Card.TeleElements, (cd, tele) => new { cd.Client, cd.Device, tele })
             .Where(t => t.tele != null)
             .Select(t => new { t.Client, t.Device, t.tele })
             .FirstOrDefault(s => s.tele.SignalIdentifier == id);
            if (teleSignal101TS2 != null)
            {
                return new Control.TeleSignal101TS2()
                {
                    ObjectDesc = teleSignal101TS2.Device.DeviceSettings101.ObjectName,
                    NameDevice = teleSignal101TS2.Device.DeviceSettings101.DeviceName,
                    SignalIdentifier = teleSignal101TS2.tele.SignalIdentifier,
                    Protocol = "IEC",
                    CardDataElement = Model.HibiscusModels.CardDataElementEnum.TS,
                    TypeSignalOrigin = Control.TypeSignalOrigin.SignalsFromDevices,
                    NameCardElement = teleSignal101TS2.tele.IdentifiersName,
                    Address = teleSignal101TS2.tele.Address.ToString(),
                    TeleElement101 = teleSignal101TS2.tele
                };
            }

            // Measurement cards are searched without an ASDU filter.
            var teleSignal101TI = model.Iec101Cli.ClientIec101s.SelectMany(c => c.DeviceClients, (c, d) => new { Client = c, Device = d })
             .SelectMany(cd => cd.Device.CardDataElements, (cd, card) => new { cd.Client, cd.Device, Card = card })
             .Where(cd => cd.Card is ElementTIData)
             .Select(cd => new { cd.Client, cd.Device, Card = (ElementTIData)cd.Card })
             .SelectMany(cd => cd.Card.TeleElements, (cd, tele) => new { cd.Client, cd.Device, tele })
             .Where(t => t.tele != null)
             .Select(t => new { t.Client, t.Device, t.tele })
             .FirstOrDefault(s => s.tele.SignalIdentifier == id);
            if (teleSignal101TI != null)
            {
                return new Control.TeleSignalIEC_TI()
                {
                    ObjectDesc = teleSignal101TI.Device.DeviceSettings101.ObjectName,
                    NameDevice = teleSignal101TI.Device.DeviceSettings101.DeviceName,
                    Protocol = "IEC",
                    SignalIdentifier = teleSignal101TI.tele.SignalIdentifier,
                    CardDataElement = Model.HibiscusModels.CardDataElementEnum.TI,
                    TypeSignalOrigin = Control.TypeSignalOrigin.SignalsFromDevices,
                    NameCardElement = teleSignal101TI.tele.IdentifiersName,
                    Address = teleSignal101TI.tele.Address.ToString(),
                    TIElement = teleSignal101TI.tele
                };
            }

            // Command cards are matched on the card's own SignalId, with no inner signal list.
            var teleSignal101TU = model.Iec101Cli.ClientIec101s.SelectMany(c => c.DeviceClients, (c, d) => new { Client = c, Device = d })
             .SelectMany(cd => cd.Device.CardDataElements, (cd, card) => new { cd.Client, cd.Device, Card = card })
               .Where(cd => cd.Card is ElementTUData)
               .Select(cd => new { cd.Client, cd.Device, Card = (ElementTUData)cd.Card })
               .FirstOrDefault(r => r.Card.SignalId == id);
            if (teleSignal101TU != null)
            {
                return new Control.TeleSignalIEC_TU()
                {
                    ObjectDesc = teleSignal101TU.Device.DeviceSettings101.ObjectName,
                    NameDevice = teleSignal101TU.Device.DeviceSettings101.DeviceName,
                    Protocol = "IEC",
                    SignalIdentifier = teleSignal101TU.Card.SignalId,
                    CardDataElement = Model.HibiscusModels.CardDataElementEnum.TU,
                    TypeSignalOrigin = Control.TypeSignalOrigin.SignalsFromDevices,
                    NameCardElement = teleSignal101TU.Card.Name,
                    Address = teleSignal101TU.Card.Address.ToString(),
                    TUElement = teleSignal101TU.Card
                };
            }


            // Logic discrete outputs are matched on Id and shown under device name FLDO.
            var outLogDiscret = model.FLByteCode.DiscreteOutputSignalProps.OfType<DiscreteOutputSignalProperties>()
                .FirstOrDefault(s => s.Id == id);
            if (outLogDiscret != null)
            {
                return new Control.TeleSignalFliexible_DO()
                {
                    NameDevice = "FLDO",
                    Protocol = "Гибкая логика",
                    SignalIdentifier = outLogDiscret.Id,
                    CardDataElement = Model.HibiscusModels.CardDataElementEnum.TS,
                    TypeSignalOrigin = Control.TypeSignalOrigin.FliexibleLogic,
                    NameCardElement = outLogDiscret.Name,
                    DiscreteOutputSignalProperties = outLogDiscret
                };
            }

            var outLogAdd = model.FLByteCode.AnalogOutputSignalProps.OfType<AnalogOutputSignalProperties>()
                .FirstOrDefault(s => s.Id == id);
            if (outLogAdd != null)
            {
                return new Control.TeleSignalFliexible_AO()
                {
                    NameDevice = "FLAO",
                    Protocol = "Гибкая логика",
                    SignalIdentifier = outLogAdd.Id,
                    CardDataElement = Model.HibiscusModels.CardDataElementEnum.TI,
                    TypeSignalOrigin = Control.TypeSignalOrigin.FliexibleLogic,
                    NameCardElement = outLogAdd.Name,
                    AnalogOutputSignalProperties = outLogAdd
                };
            }

            // Besides the id, the low 16 bits must equal 0x8002; a null collection skips this
            // source. ListOrder 3 gives the device name FLTC3.
            var outLogTele = model.FLByteCode.TeleControlInputSignalProps?.FirstOrDefault(s => s.Id == id
            && (s.Id & 0xFFFF) == 0x8002);
            if (outLogTele != null)
            {
                return new Control.TeleSignalFliexible_TC()
                {
                    NameDevice = $"FLTC{outLogTele.ListOrder}",
                    Protocol = "Гибкая логика",
                    SignalIdentifier = outLogTele.Id,
                    CardDataElement = Model.HibiscusModels.CardDataElementEnum.TU,
                    TypeSignalOrigin = Control.TypeSignalOrigin.FliexibleLogic,
                    NameCardElement = outLogTele.Name,
                    TeleControlInputSignalProperties = outLogTele
                };
            }

            // Extension inputs are matched on Id, while the outputs below are matched on SelfId.
            var dInp = model.DInpExt1.DInputs.OfType<DInput>()
               .FirstOrDefault(s => s.Id == id);
            if (dInp != null)
            {
                return new Control.TeleSignalExtensionDI()
                {
                    NameDevice = "DI",
                    SignalIdentifier = dInp.Id,
                    CardDataElement = Model.HibiscusModels.CardDataElementEnum.TS,
                    TypeSignalOrigin = Control.TypeSignalOrigin.ExtModule,
                    NameCardElement = dInp.Name,
                    DInput = dInp
                };
            }


            var dOup = model.DOutExt1.DOutputs.OfType<DOutput>()
               .FirstOrDefault(s => s.SelfId == id);
            if (dOup != null)
            {
                return new Control.TeleSignalExtensionDO()
                {
                    NameDevice = "DO",
                    SignalIdentifier = dOup.SelfId,
                    CardDataElement = Model.HibiscusModels.CardDataElementEnum.TS,
                    TypeSignalOrigin = Control.TypeSignalOrigin.ExtModule,
                    NameCardElement = dOup.Name,
                    DOutput = dOup
                };
            }

            var aInp = model.AInpExt1.AInputs.OfType<AInput>()
               .FirstOrDefault(s => s.Id == id);
            if (aInp != null)
            {
                return new Control.TeleSignalExtension_AI()
                {
                    NameDevice = "AI",
                    SignalIdentifier = aInp.Id,
                    CardDataElement = Model.HibiscusModels.CardDataElementEnum.TI,
                    TypeSignalOrigin = Control.TypeSignalOrigin.ExtModule,
                    NameCardElement = aInp.Name,
                    AInput = aInp
                };
            }


            var aOup = model.AOutExt1.AOutputs.OfType<AOutput>()
               .FirstOrDefault(s => s.SelfId == id);
            if (aOup != null)
            {
                return new Control.TeleSignalExtension_AO()
                {
                    NameDevice = "AO",
                    SignalIdentifier = aOup.SelfId,
                    CardDataElement = Model.HibiscusModels.CardDataElementEnum.TI,
                    TypeSignalOrigin = Control.TypeSignalOrigin.ExtModule,
                    NameCardElement = aOup.Name,
                    AOutput = aOup
                };
            }

            return null;
        }

        /// <summary>
        /// Searches the DIN model in this order: logic outputs, extension DI, DO, AI, AO and TC,
        /// then bus inputs. Every collection is read with ?., so a missing section is skipped, and
        /// the module name is looked up by signal id. There are no Modbus or IEC 101 sources here.
        /// </summary>
        private Control.CardDataElementsInfo FindCardDataElementDin(uint id)
        {
            var model = DinModel;
            var outLogDiscret = model.FLByteCode?.DiscreteOutputSignalProps?.FirstOrDefault(s => s.Id == id);
            if (outLogDiscret != null)
            {
                return new Control.TeleSignalFliexible_DO()
                {
                    NameDevice = "FLDO",
                    Protocol = "Гибкая логика",
                    SignalIdentifier = outLogDiscret.Id,
                    CardDataElement = Model.HibiscusModels.CardDataElementEnum.TS,
                    TypeSignalOrigin = Control.TypeSignalOrigin.FliexibleLogic,
                    NameCardElement = outLogDiscret.Name,
                    DiscreteOutputSignalProperties = outLogDiscret
                };
            }

            var outLogAdd = model.FLByteCode?.AnalogOutputSignalProps?.FirstOrDefault(s => s.Id == id);
            if (outLogAdd != null)
            {
                return new Control.TeleSignalFliexible_AO()
                {
                    NameDevice = "FLAO",
                    Protocol = "Гибкая логика",
                    SignalIdentifier = outLogAdd.Id,
                    CardDataElement = Model.HibiscusModels.CardDataElementEnum.TI,
                    TypeSignalOrigin = Control.TypeSignalOrigin.FliexibleLogic,
                    NameCardElement = outLogAdd.Name,
                    AnalogOutputSignalProperties = outLogAdd
                };
            }

            var dInp = model.DInpExt?.DInputs?.FirstOrDefault(s => s.Id == id);
            if (dInp != null)
            {
                return new Control.TeleSignalExtensionDI()
                {
                    NameDevice = "DI",
                    Protocol = model.GetModuleNameBySignalId(dInp.Id),
                    SignalIdentifier = dInp.Id,
                    CardDataElement = Model.HibiscusModels.CardDataElementEnum.TS,
                    TypeSignalOrigin = Control.TypeSignalOrigin.ExtModule,
                    NameCardElement = dInp.Name,
                    DInput = dInp
                };
            }

            var dOup = model.DOutExt?.DOutputs?.FirstOrDefault(s => s.SelfId == id);
            if (dOup != null)
            {
                return new Control.TeleSignalExtensionDO()
                {
                    NameDevice = "DO",
                    Protocol = model.GetModuleNameBySignalId(dOup.SelfId),
                    SignalIdentifier = dOup.SelfId,
                    CardDataElement = Model.HibiscusModels.CardDataElementEnum.TS,
                    TypeSignalOrigin = Control.TypeSignalOrigin.ExtModule,
                    NameCardElement = dOup.Name,
                    DOutput = dOup
                };
            }

            var aInp = model.AInpExt?.AInputs?.FirstOrDefault(s => s.Id == id);
            if (aInp != null)
            {
                return new Control.TeleSignalExtension_AI()
                {
                    NameDevice = "AI",
                    Protocol = model.GetModuleNameBySignalId(aInp.Id),
                    SignalIdentifier = aInp.Id,
                    CardDataElement = Model.HibiscusModels.CardDataElementEnum.TI,
                    TypeSignalOrigin = Control.TypeSignalOrigin.ExtModule,
                    NameCardElement = aInp.Name,
                    AInput = aInp
                };
            }

            var aOup = model.AOutExt?.AOutputs?.FirstOrDefault(s => s.SelfId == id);
            if (aOup != null)
            {
                return new Control.TeleSignalExtension_AO()
                {
                    NameDevice = "AO",
                    Protocol = model.GetModuleNameBySignalId(aOup.SelfId),
                    SignalIdentifier = aOup.SelfId,
                    CardDataElement = Model.HibiscusModels.CardDataElementEnum.TI,
                    TypeSignalOrigin = Control.TypeSignalOrigin.ExtModule,
                    NameCardElement = aOup.Name,
                    AOutput = aOup
                };
            }

            var tInp = model.TInpExt?.TInputs?.FirstOrDefault(s => s.Id == id);
            if (tInp != null)
            {
                return new Control.TeleSignalExtension_TC()
                {
                    NameDevice = "TC",
                    Protocol = model.GetModuleNameBySignalId(tInp.Id),
                    SignalIdentifier = tInp.Id,
                    CardDataElement = Model.HibiscusModels.CardDataElementEnum.TU,
                    TypeSignalOrigin = Control.TypeSignalOrigin.ExtModule,
                    NameCardElement = tInp.Name,
                    TInput = tInp
                };
            }

            // Bus inputs are matched on UId, including DG entries, and named through
            // GetSignalNameByUid.
            var kiwiInput = model.KiwiSection?.ListInputs?.FirstOrDefault(s => s.UId == id);
            if (kiwiInput != null)
            {
                return new Control.TeleSignalGoose()
                {
                    NameDevice = "GOOSE",
                    Protocol = "GOOSE",
                    SignalIdentifier = kiwiInput.UId,
                    CardDataElement = Model.HibiscusModels.CardDataElementEnum.TU,
                    TypeSignalOrigin = Control.TypeSignalOrigin.SignalsFromDevices,
                    NameCardElement = model.GetSignalNameByUid(kiwiInput.UId),
                    InputExtRef = kiwiInput
                };
            }

            // null tells ProcessDA the id matched nothing, and the attribute's binding is set to
            // null.
            return null;
        }
    }     
}
