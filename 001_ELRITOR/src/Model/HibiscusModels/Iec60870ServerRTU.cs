/*
 * Builds the memory-map inputs for an RTU device client by looking up each card data element's
 * signal ids in the dictionaries passed to the constructor, one set for server 1 and one for
 * server 2. Each entry found gets a type code written onto it. Every TS, TI and TS2 element yields
 * an input even when no dictionary matches, while a TU element also needs an IEC 104 server 1
 * entry. Group choice lists come from the IEC 104 configuration groups, and the finished inputs
 * are sorted by type rank before SubscribeChangeChilds is called.
 */
using Configuration.Sections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Net.Sockets;
using System.Linq;
using System.Timers;
using System.Xml.Serialization;

namespace ELRITOR.Model.HibiscusModels
{
    public class Iec60870ServerRTU : IEC60870Server
    {
        /// <summary>
        /// GetChildTeleElements reads this client's card data without a null check, so the build
        /// needs a non-null client; DeviceKey and GetNameDevice do tolerate null.
        /// </summary>
        Configuration.Sections.DeviceClient DeviceClient101 { get; set; }
        public override object DeviceKey => DeviceClient101 ?? (object)name;
        /// <summary>
        /// Device name from the client's SettingsDevice, or the name field when there is no client.
        /// </summary>
        public override string GetNameDevice() => DeviceClient101 != null ? DeviceClient101.SettingsDevice.DeviceName : name;

        /// <summary>
        /// Fetched from DeviceModel.GetInstans on every access; its Iec104Svr supplies the
        /// configuration groups.
        /// </summary>
        private DeviceModel model => DeviceModel.GetInstans();

        /// <summary>
        /// Rebuilds MemoryMap60870Inputs on each call in four steps: clear it, gather group lists,
        /// add one input per TS or TI tele element and per TS2 or TU element, then sort.
        /// </summary>
        public void GetChildTeleElements(Dictionary<uint, Configuration.Sections.CardDataElementIec> tsDict,
        Dictionary<uint, Configuration.Sections.CardDataElementIec> tiDict,
        Dictionary<uint, Configuration.Sections.CardDataElementIec> tuDict,
         Dictionary<uint, Configuration.Sections.CardDataElementIec> tsDict2,
        Dictionary<uint, Configuration.Sections.CardDataElementIec> tiDict2,
        Dictionary<uint, Configuration.Sections.CardDataElementIec> tuDict2)
        {
            MemoryMap60870Inputs.Clear();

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


            // Same split as before: index 0 fills tsb and every later index fills ts2b. Group
            // DataType values outside 0 to 4 are dropped.
            for (int i = 0; i < model.Iec104Svr.ServerIec104List.Count; i++)
            {
                var serverGroups = (i == 0) ? tsb : ts2b;



                foreach (var group in model.Iec104Svr.ServerIec104List[i].ConfigurationGroup)
                {
                    var groupEntry = new TypeAndValue() { DisplayName = group.GroupName, Value = group.GroupIdentifier };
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



            // Only TSElement, TIElement, TS2Element and TUElement entries produce inputs; other
            // element types are passed over.
            foreach (var t in DeviceClient101.CardData.ElementCardDataList)
            {

                if (t is TSElement tsElement)
                {
                    foreach (var te in tsElement.TeleElements)
                    {
                        CardDataElementIec el = null;
                        CardDataElementIec el2 = null;
                        // A miss leaves el null. When tsDict2 is null the lookup is skipped and
                        // el2 stays null.
                        tsDict.TryGetValue(te.SignalIdentifier, out el);
                        tsDict2?.TryGetValue(te.SignalIdentifier, out el2);

                        if (el != null)
                            el.ElementTypeIdentifier = 1;
                        if (el2 != null)
                            el2.ElementTypeIdentifier = 1;


                        // Added whether or not a dictionary entry was found, so an input here may
                        // be built with a null el.
                        MemoryMap60870Inputs.Add(new MemoryMaps60870TS_RTU(el, el2, te,
                            tsServGr, tsServGrSer2));

                    }
                }
                else if (t is TIElement ElemTI)
                {

                    foreach (var te in ElemTI.TeleElements)
                    {
                        CardDataElementIec el = null;
                        CardDataElementIec el2 = null;
                        tiDict.TryGetValue(te.SignalIdentifier, out el);
                        tiDict2?.TryGetValue(te.SignalIdentifier, out el2);

                        if (el != null)
                            el.ElementTypeIdentifier = 2;
                        if (el2 != null)
                            el2.ElementTypeIdentifier = 2;

                        // Empty defaults that remain when CodeDataType is not 2, 3 or 6.
                        BindingList<TypeAndValue> ps = new BindingList<TypeAndValue>();
                        BindingList<TypeAndValue> psSer2 = new BindingList<TypeAndValue>();

                        // 2 selects the TI_UInt32 lists, 3 the TI_Int32 lists and 6 the TI_Float
                        // lists. Example: CodeDataType 3 gives ps = tsb["TI_Int32"] and psSer2 =
                        // ts2b["TI_Int32"].
                        switch (ElemTI.CodeDataType)
                        {

                            case 2:
                                {
                                    ps = ti_uIntServGr;
                                    psSer2 = ti_uIntServGrSer2;
                                    break;
                                }
                            case 3:
                                {
                                    ps = ti_iIntServGr;
                                    psSer2 = ti_iIntServGrSer2;
                                    break;
                                }
                            case 6:
                                {
                                    ps = ti_floatServGr;
                                    psSer2 = ti_floatServGrSer2;
                                    break;
                                }
                        }

                        MemoryMap60870Inputs.Add(new MemoryMaps60870TI_RTU(el, el2, te, ps, psSer2));
                    }

                }
                else if (t is TS2Element ts2Element)
                {
                    CardDataElementIec el = null;
                    CardDataElementIec el2 = null;
                    tiDict.TryGetValue(ts2Element.SignalIdentifiers, out el);
                    tiDict2?.TryGetValue(ts2Element.SignalIdentifiers, out el2);

                    if (el != null)
                        el.ElementTypeIdentifier = 2;
                    if (el2 != null)
                        el2.ElementTypeIdentifier = 2;


                    MemoryMap60870Inputs.Add(new MemoryMaps60870TS2_RTU(el, el2, ts2Element,
                        ts2ServGr, ts2ServGrSer2));
                }
                else if (t is TUElement tuElement)
                {
                    CardDataElementIec el = null;
                    CardDataElementIec el2 = null;
                    tuDict.TryGetValue(tuElement.SignalIdentifiers, out el);
                    tuDict2?.TryGetValue(tuElement.SignalIdentifiers, out el2);

                    // The matching IEC 104 TU entries are found by the same signal id; server 2 is
                    // searched only when there are exactly two IEC 104 servers.
                    var tsServer1 = Iec104Svr.ServerIec104List[0].TUGroup.FirstOrDefault(r => r.UniqueSignalIdentifier == tuElement.SignalIdentifiers);
                    var tsServer2 = Iec104Svr.ServerIec104List?.Count == 2 ? Iec104Svr.ServerIec104List[1].TUGroup.FirstOrDefault(r => r.UniqueSignalIdentifier == tuElement.SignalIdentifiers) : null;


                    // The input needs both a tuDict entry and an IEC 104 server 1 match; otherwise
                    // the TU element adds nothing.
                    if (el != null && tsServer1 != null)
                    {

                        if (el != null)
                            el.ElementTypeIdentifier = 3;
                        if (el2 != null)
                            el2.ElementTypeIdentifier = 3;



                        MemoryMap60870Inputs.Add(new MemoryMaps60870TU_RTU(el, el2, tuElement, tsServer1, tsServer2));

                    }
                }

            }

            // Null-conditional reads handle inputs whose CardDataElementServ1 is null. Such a null
            // compares unequal to both enum values, so the input falls to rank 3 or 4 instead of
            // throwing.
            List<MemoryMaps60870Input> tu = MemoryMap60870Inputs.OrderBy(input =>
            {
                if (input.CardDataElementServ1?.ElementTypeIdentifier == (byte)CardDataElementEnum.TS)
                    return 1;
                else if (input.CardDataElementServ1?.ElementTypeIdentifier == (byte)CardDataElementEnum.TI)
                    return 2;
                else if (input is MemoryMaps60870TuDualServer)
                    return 3; // Двойные ТУ

                else
                    return 4;
            }).ToList();

            // ToList has already materialized the sorted list before this Clear, so the same
            // collection is refilled in rank order.
            MemoryMap60870Inputs.Clear();
            foreach (var element in tu)
            {
                MemoryMap60870Inputs.Add(element);
            }

        }
        /// <summary>
        /// tsDict, tiDict and tuDict are read directly, while tsDict2, tiDict2 and tuDict2 are read
        /// through ?. and may be null.
        /// </summary>
        public Iec60870ServerRTU(Configuration.Sections.DeviceClient deviceClient101,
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
