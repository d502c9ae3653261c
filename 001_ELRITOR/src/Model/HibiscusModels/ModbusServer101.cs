/*
 * Builds the child items for a server node backed by a DeviceClient101, turning each tele-element
 * of the client's CardDataElements into a Modbus101 item of the matching kind. Each element is
 * paired with the card-data entry from the shared DeviceModel whose UniqueSignalIdentifier equals
 * its signal id; elements with no such entry are dropped. Items already in ModbusInputs with the
 * same SourceElement are reused and refreshed, so the state they hold survives a rebuild. The
 * result is sorted by the low byte of each item's Id and stored as a new collection, and the
 * constructor then subscribes the parent to the items' check changes.
 */
using Configuration.Sections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ELRITOR.Model.HibiscusModels
{
    public class ModbusServer101 : ModbusServer
    {
        private DeviceClient101 deviceClient;

        /// <summary>
        /// Identifies the node by its client object, falling back to the name only when no client
        /// is set.
        /// </summary>
        public override object DeviceKey => deviceClient ?? (object)name;

        public override string GetNameDevice() => deviceClient is null ? name : deviceClient.DeviceSettings101.DeviceName;

        public void GetChildTeleElements()
        {
            // Collected in a separate list so that the lookup against the old ModbusInputs still
            // sees the previous items until the sorted collection replaces it at the end.
            var tInputs = new List<ModbusInputs>();
            foreach (var asdu in deviceClient.CardDataElements)
            {
                switch (asdu)
                {
                    case ElementTSData tsElement:
                        {
                            // TypeASDU 1 builds Modbus101TS items from TSList, while TypeASDU 2
                            // builds Modbus101TS2 items looked up in TIList instead. Any other
                            // value adds nothing for this element.
                            if (tsElement.TypeASDU == 1)
                            {
                                foreach (var te in tsElement.TeleElements)
                                {
                                    var tsel = model.ModbusSvr.CardData.TSList.FirstOrDefault(r => r.UniqueSignalIdentifier == te.SignalIdentifier);
                                    if (tsel is not null)
                                    {
                                        // Reuse rule: an existing item whose SourceElement is this
                                        // tele-element and which already has the right type is
                                        // kept. It only gets the new card-data entry and a fresh
                                        // GetIDs call. Anything else, including a match of another
                                        // type, yields a new item.
                                        if (ModbusInputs.FirstOrDefault(r=>r.SourceElement == te) is not Modbus101TS tm)
                                        {
                                            //устанавливаем ID для пользователя при первой инициализации
                                            string[] ids = { "01", "02", "03", "04" };
                                            tm = new Modbus101TS(te, tsel, ids);
                                        }
                                        else
                                        {
                                            tm.CardDataElement = tsel;
                                            tm.GetIDs();
                                        }
                                        tInputs.Add(tm);
                                    }
                                }
                            }
                            if (tsElement.TypeASDU == 2)
                            {
                                foreach (var te in tsElement.TeleElements)
                                {
                                    var tiel = model.ModbusSvr.CardData.TIList.FirstOrDefault(r => r.UniqueSignalIdentifier == te.SignalIdentifier);
                                    if (tiel is not null)
                                    {
                                        if (ModbusInputs.FirstOrDefault(r => r.SourceElement == te) is not Modbus101TS2 tm)
                                            tm = new Modbus101TS2(te, tiel);
                                        else
                                        {
                                            tm.CardDataElement = tiel;
                                            tm.GetIDs();
                                        }
                                        tInputs.Add(tm);
                                    }
                                }
                            }
                            break;
                        }

                    case ElementTIData tiElement:
                        {
                            byte format;
                            // Maps the ASDU type to the format byte passed to Modbus101TI: 3 gives
                            // 2, 4 gives 6, 6 gives 3, and any other type gives 0.
                            switch (tiElement.TypeASDU)
                            {
                                case 3:
                                    format = 2;
                                    break;
                                case 4:
                                    format = 6;
                                    break;
                                case 6:
                                    format = 3;
                                    break;
                                default:
                                    format = 0;
                                    break;
                            }
                            foreach (var te in tiElement.TeleElements)
                            {
                                var tiel = model.ModbusSvr.CardData.TIList.FirstOrDefault(r => r.UniqueSignalIdentifier == te.SignalIdentifier);
                                if (tiel is not null)
                                {
                                    if (ModbusInputs.FirstOrDefault(r => r.SourceElement == te) is not Modbus101TI tm)
                                        tm = new Modbus101TI(te, tiel, format);
                                    else
                                    {
                                        tm.CardDataElement = tiel;
                                        tm.GetIDs();
                                    }
                                    tInputs.Add(tm);
                                }   
                            }
                            break;
                        }


                    case ElementTUData tuElement:
                        {
                            // A TU element carries a single SignalId rather than a list of
                            // tele-elements, so it yields at most one item.
                            var tuel = model.ModbusSvr.CardData.TUList.FirstOrDefault(r => r.UniqueSignalIdentifier == tuElement.SignalId);
                            if (tuel is not null)
                            {
                                if (ModbusInputs.FirstOrDefault(r => r.SourceElement == tuElement) is not Modbus101TU tm)
                                    tm = new Modbus101TU(tuElement, tuel);
                                else
                                {
                                    tm.CardDataElement = tuel;
                                    tm.GetIDs();
                                }
                                tInputs.Add(tm);
                            }
                            break;
                        }
                }
            }

            // Sort key taken from the low byte of Id: 17 ranks first, then 20, 18 and 19, and
            // every other value comes last. For example, Id 529 (0x211) has low byte 17 and goes
            // first. OrderBy is stable, so items of equal rank keep the order in which the card
            // data listed them.
            var sortedList = tInputs.OrderBy(x =>
            {
                switch (x.Id & 255)
                {
                    case 17:
                        {
                            return 1;
                        }
                    case 20:
                        {
                            return 2;
                        }
                    case 18:
                        {
                            return 3;
                        }
                    case 19:
                        {
                            return 4;
                        }
                    default:
                        {
                            return 5;
                        }
                }
            }).ToList();

            // Replaces the collection rather than editing it. The new items are not yet
            // subscribed, so SubscribeChangeChilds must run afterwards, as the constructor does.
            // No ModbusInputs change notification is raised here.
            ModbusInputs = new ObservableCollection<ModbusInputs>(sortedList);
        }

        /// <summary>
        /// The base constructor runs with an empty name, which loads no children and subscribes an
        /// empty collection. Children are built and subscribed only after deviceClient is stored,
        /// because GetChildTeleElements, GetNameDevice and DeviceKey read it.
        /// </summary>
        public ModbusServer101(DeviceClient101 deviceClient) : base("")
        {
            this.deviceClient = deviceClient;
            GetChildTeleElements();
            SubscribeChangeChilds();
        }

    }
}
