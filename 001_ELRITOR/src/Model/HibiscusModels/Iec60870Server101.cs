/*
 * Builds the list of memory-map inputs for one device client. It matches each of the client's card
 * data elements against the configured IEC 101 server entries, and for TU points also against the
 * IEC 104 entries, then writes a type code onto every matched server entry. Group choice lists are
 * first gathered from the IEC 104 servers' configuration groups. Each input then receives one list
 * for server 1 and one for server 2. The constructor stores the client, runs the build, then calls
 * SubscribeChangeChilds, and the build ends by reordering the inputs by type rank.
 */
using Configuration.Sections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Net.Sockets;
using System.Linq;
using System.Timers;
using System.Xml.Serialization;
using static System.Net.Mime.MediaTypeNames;

namespace ELRITOR.Model.HibiscusModels
{
    public class Iec60870Server101 : IEC60870Server
    {
        /// <summary>
        /// Device client this server view is built from. It may be null; then the name field stands
        /// in for it in DeviceKey and the name accessors, and no inputs are built.
        /// </summary>
        Configuration.Sections.DeviceClient101 DeviceClient101 { get; set; }
        /// <summary>
        /// Key identifying the device: the client object itself when present, otherwise the name
        /// string boxed as object.
        /// </summary>
        public override object DeviceKey => DeviceClient101 ?? (object)name;
        public string Name => DeviceClient101 != null ? DeviceClient101.DeviceSettings101.DeviceName : name;
        /// <summary>
        /// Returns the same value as Name: the device name from the client's settings, or the name
        /// field when there is no client.
        /// </summary>
        public override string GetNameDevice() => DeviceClient101 != null ? DeviceClient101.DeviceSettings101.DeviceName : name;

        /// <summary>
        /// Rebuilds MemoryMap60870Inputs on each call in four steps: clear it, collect group lists,
        /// create one input per matched point, then sort. Server 1 entries are searched by
        /// UniqueSignalIdentifier in Iec101Svr.ServerIec101List[0], and a point with no server 1
        /// match produces no input.
        /// </summary>
        public void GetChildTeleElements(Dictionary<uint, Configuration.Sections.CardDataElementIec> tsDict,
        Dictionary<uint, Configuration.Sections.CardDataElementIec> tiDict,
        Dictionary<uint, Configuration.Sections.CardDataElementIec> tuDict,
         Dictionary<uint, Configuration.Sections.CardDataElementIec> tsDict2,
        Dictionary<uint, Configuration.Sections.CardDataElementIec> tiDict2,
        Dictionary<uint, Configuration.Sections.CardDataElementIec> tuDict2)
        {
            // Cleared first so a repeated call does not append duplicates; when DeviceClient101 is
            // null the list is left empty.
            MemoryMap60870Inputs.Clear();
         
            // Group lists for server 1; ts2b below holds those for server 2. Both are keyed by the
            // same five group kinds and start empty.
            Dictionary<string, BindingList<TypeAndValue>> tsb = new Dictionary<string, BindingList<TypeAndValue>>() {    { "TS", new BindingList<TypeAndValue> ()}
            ,{ "TS2", new BindingList<TypeAndValue> ()}
            ,{ "TI_UInt32", new BindingList<TypeAndValue> ()}
            ,{ "TI_Float", new BindingList<TypeAndValue> ()}
            ,{ "TI_Int32", new BindingList<TypeAndValue> ()} };

            Dictionary<string, BindingList<TypeAndValue>> ts2b = new Dictionary<string, BindingList<TypeAndValue>>() {   { "TS", new BindingList<TypeAndValue> ()}
             ,{ "TS2", new BindingList<TypeAndValue> ()}
            ,{ "TI_UInt32", new BindingList<TypeAndValue> ()}
            ,{ "TI_Float", new BindingList<TypeAndValue> ()}
            ,{ "TI_Int32", new BindingList<TypeAndValue> ()} };

	    
            // Index 0 fills tsb and every later index fills ts2b. With three or more IEC 104
            // servers, the groups of servers 2, 3 and onward are merged into ts2b.
            for (int i = 0; i < model.Iec104Svr.ServerIec104List.Count; i++)
	    {
                var serverGroups = (i==0 )? tsb:ts2b;
               
               
              
                 foreach (var group in model.Iec104Svr.ServerIec104List[i].ConfigurationGroup)
                    {
                        // Each configuration group becomes one choice entry, with its name for
                        // display and its identifier as the value.
                        var groupEntry = new TypeAndValue() { DisplayName = group.GroupName, Value = group.GroupIdentifier };
                        // DataType 0 to 4 selects the target list; any other value has no case, so
                        // that group is dropped.
                        switch (group.DataType)
                        {
                            case 0:
                                serverGroups["TS"].Add(groupEntry);
                                break;
                            case 1:
                                serverGroups["TS2"].Add(groupEntry);
                                break;
                            case 2:
                                serverGroups["TI_UInt32"].Add(groupEntry);
                                break;
                            case 3:
                                serverGroups["TI_Float"].Add(groupEntry);
                                break;
                            case 4:
                                serverGroups["TI_Int32"].Add(groupEntry);
                                break;
                        }

                    }

	    }

            // These same list objects are passed to every input created below, one set for server
            // 1 and one for server 2.
            BindingList<TypeAndValue> tsServGr = tsb["TS"];
            BindingList<TypeAndValue> ts2ServGr = tsb["TS2"];
            BindingList<TypeAndValue> ti_uIntServGr = tsb["TI_UInt32"];
            BindingList<TypeAndValue> ti_floatServGr = tsb["TI_Float"];
            BindingList<TypeAndValue> ti_iIntServGr = tsb["TI_Int32"];

            BindingList<TypeAndValue> tsServGrSer2 = ts2b["TS"];
            BindingList<TypeAndValue> ts2ServGrSer2 = ts2b["TS2"];
            BindingList<TypeAndValue> ti_uIntServGrSer2 = ts2b["TI_UInt32"];
            BindingList<TypeAndValue> ti_floatServGrSer2 = ts2b["TI_Float"];
            BindingList<TypeAndValue> ti_iIntServGrSer2 = ts2b["TI_Int32"];




            if (DeviceClient101 != null)
            {
                foreach (var t in DeviceClient101.CardDataElements)
                {

                    // The as/is pair matches exactly when t is an ElementTSData. TypeASDU then
                    // picks the TS path (1) or the TS2 path (2); any other value adds nothing.
                    if (t as ElementTSData is ElementTSData tsElement)
                    {
                        if (tsElement.TypeASDU == 1)
                        {
                            foreach (var te in tsElement.TeleElements)
                            {


                                // Server 1 must hold a TS entry with this signal id. If it does
                                // not, FirstOrDefault returns null and the point is skipped.
                                CardDataElementIec tsServer1 = Iec101Svr.ServerIec101List[0].TSGroup.FirstOrDefault(r => r.UniqueSignalIdentifier == te.SignalIdentifier);
                                // Server 2 is searched only when exactly two servers are
                                // configured. With one server, or more than two, tsServer2 is null
                                // and the input is built with server 1 alone.
                                CardDataElementIec tsServer2 = Iec101Svr.ServerIec101List?.Count == 2 ? Iec101Svr.ServerIec101List[1].TSGroup.FirstOrDefault(r => r.UniqueSignalIdentifier == te.SignalIdentifier) : null;


                                if (tsServer1 == null)
                                    continue;
                                // The type code is written onto the shared server entry, and the
                                // sort at the end reads it back through CardDataElementServ1.
                                tsServer1.ElementTypeIdentifier = 1;
                                if(tsServer2 != null)
                                tsServer2.ElementTypeIdentifier = 1;



                                BindingList<TypeAndValue> psAddreses = tsServGr;
                                BindingList<TypeAndValue> psAddresesSer2 = tsServGrSer2;

                                // Each TS input gets the TS group lists of both servers.
                                MemoryMap60870Inputs.Add(new MemoryMaps60870TeleElement(tsServer1, tsServer2, te, psAddreses, psAddresesSer2));
                            }

                        }
                        else if (tsElement.TypeASDU == 2)
                        {
                            foreach (var te in tsElement.TeleElements)
                            {

                                // With TypeASDU 2 the point is looked up in TIGroup rather than
                                // TSGroup, tagged 2, and given the TS2 group lists.
                                CardDataElementIec tsServer1 = Iec101Svr.ServerIec101List[0].TIGroup.FirstOrDefault(r => r.UniqueSignalIdentifier == te.SignalIdentifier);
                                CardDataElementIec tsServer2 = Iec101Svr.ServerIec101List?.Count == 2 ? Iec101Svr.ServerIec101List[1].TIGroup.FirstOrDefault(r => r.UniqueSignalIdentifier == te.SignalIdentifier) : null;

                                if (tsServer1 == null)
                                    continue;
                                tsServer1.ElementTypeIdentifier = 2;
                                if (tsServer2 != null)
                                    tsServer2.ElementTypeIdentifier = 2;

                                BindingList<TypeAndValue> ps = ts2ServGr;
                                BindingList<TypeAndValue> psSer2 = ts2ServGrSer2;

                                MemoryMap60870Inputs.Add(new MemoryMaps60870TS2_101(tsServer1, tsServer2, te, ps, psSer2));
                            }
                        }
                    }
                    else if (t is ElementTIData el)
                    {
                        foreach (var te in el.TeleElements)
                        {

                            CardDataElementIec tsServer1 = Iec101Svr.ServerIec101List[0].TIGroup.FirstOrDefault(r => r.UniqueSignalIdentifier == te.SignalIdentifier);
                            CardDataElementIec tsServer2 = Iec101Svr.ServerIec101List?.Count == 2 ? Iec101Svr.ServerIec101List[1].TIGroup.FirstOrDefault(r => r.UniqueSignalIdentifier == te.SignalIdentifier) : null;


                            if (tsServer1 == null)
                                continue;
                            tsServer1.ElementTypeIdentifier = 2;
                            if (tsServer2 != null)
                                tsServer2.ElementTypeIdentifier = 2;

                            // Empty defaults that remain when TypeASDU is not 3, 4 or 6, so such
                            // an input has no groups to choose from.
                            BindingList<TypeAndValue> ps = new BindingList<TypeAndValue>();
                            BindingList<TypeAndValue> psSer2 = new BindingList<TypeAndValue>();

                            // 3 selects the TI_UInt32 lists, 4 the TI_Float lists and 6 the
                            // TI_Int32 lists. Example: TypeASDU 4 gives ps = tsb["TI_Float"] and
                            // psSer2 = ts2b["TI_Float"].
                            switch (el.TypeASDU)
                            {
                                case 3:
                                    {
                                        ps = ti_uIntServGr;
                                        psSer2 = ti_uIntServGrSer2;
                                        break;
                                    }
                                case 4:
                                    {
                                        ps = ti_floatServGr;
                                        psSer2 = ti_floatServGrSer2;
                                        break;
                                    }
                                case 6:
                                    {
                                        ps = ti_iIntServGr;
                                        psSer2 = ti_iIntServGrSer2;
                                        break;
                                    }

                            }


                            MemoryMap60870Inputs.Add(new MemoryMaps60870TeleElement(tsServer1, tsServer2, te, ps, psSer2));
                        }
                    }
                    else if (t is ElementTUData tuElement)
                    {
                        CardDataElementIec tsServer1 = Iec101Svr.ServerIec101List[0].TUGroup.FirstOrDefault(r => r.UniqueSignalIdentifier == tuElement.SignalId);
                        CardDataElementIec tsServer2 = Iec101Svr.ServerIec101List?.Count == 2 ? Iec101Svr.ServerIec101List[1].TUGroup.FirstOrDefault(r => r.UniqueSignalIdentifier == tuElement.SignalId) : null;

                        CardDataElementIec tsServer1104 = Iec104Svr.ServerIec104List[0].TUGroup.FirstOrDefault(r => r.UniqueSignalIdentifier == tuElement.SignalId);
                        CardDataElementIec tsServer2104 = Iec104Svr.ServerIec104List?.Count == 2 ? Iec104Svr.ServerIec104List[1].TUGroup.FirstOrDefault(r => r.UniqueSignalIdentifier == tuElement.SignalId) : null;
                        // The input is added only when both the IEC 101 server 1 and the IEC 104
                        // server 1 hold this signal. The server 2 entries are optional and are
                        // tagged only when found.
                        if (tsServer1 != null && tsServer1104 != null)
                        {

                            tsServer1.ElementTypeIdentifier = 3;
                            tsServer1104.ElementTypeIdentifier = 3;
                            if (tsServer2 != null)
                                tsServer2.ElementTypeIdentifier = 3;
                            if (tsServer2104 != null)
                                tsServer2104.ElementTypeIdentifier = 3;

                            MemoryMap60870Inputs.Add(new MemoryMaps60870TU(tsServer1, tsServer2, tuElement, tsServer1104, tsServer2104));
                        }
                    }
                }

                // OrderBy is stable, so inputs keep their device order within a rank. Example:
                // inputs A (rank 2), B (rank 1), C (rank 2) come out as B, A, C.
                List<MemoryMaps60870Input> teleelements = MemoryMap60870Inputs.OrderBy(input =>
                {
                    // CardDataElementServ1 is read with no null check. Every input added above has
                    // a non-null server 1 element, since unmatched points are skipped.
                    if (input.CardDataElementServ1.ElementTypeIdentifier == (byte)CardDataElementEnum.TS)
                        return 1;
                    else if (input.CardDataElementServ1.ElementTypeIdentifier == (byte)CardDataElementEnum.TI)
                        return 2;
                    else if (input is MemoryMaps60870TuDualServer)
                        return 3; // Двойные ТУ

                    else
                        return 4;
                }).ToList();

                // ToList above has already materialized the sorted sequence; OrderBy is deferred,
                // so clearing before that would leave nothing to sort. The same collection is
                // refilled rather than replaced.
                MemoryMap60870Inputs.Clear();
                foreach (var element in teleelements)
                {
                    MemoryMap60870Inputs.Add(element);
                }
            }
        }
        /// <summary>
        /// The six dictionaries are forwarded unchanged to GetChildTeleElements.
        /// </summary>
        public Iec60870Server101(Configuration.Sections.DeviceClient101 deviceClient101, 
         Dictionary<uint, Configuration.Sections.CardDataElementIec> tsDict,
        Dictionary<uint, Configuration.Sections.CardDataElementIec> tiDict,
        Dictionary<uint, Configuration.Sections.CardDataElementIec> tuDict,
        Dictionary<uint, Configuration.Sections.CardDataElementIec> tsDict2,
        Dictionary<uint, Configuration.Sections.CardDataElementIec> tiDict2,
        Dictionary<uint, Configuration.Sections.CardDataElementIec> tuDict2) : base("")
        {
            DeviceClient101 = deviceClient101;
            GetChildTeleElements(tsDict, tiDict, tuDict, tsDict2, tiDict2, tuDict2);
            SubscribeChangeChilds();
        }
    }
}
