/*
 * Builds the child items for a server node backed by a DeviceClient, turning each element of the
 * client's card data into a ModbusTS, ModbusTS2, ModbusTI or ModbusTU item. Matching card-data
 * entries arrive as three dictionaries keyed by signal id, so each match is a direct key lookup
 * and elements whose id is missing are skipped. Items are ordered by kind and placed in a new
 * ModbusInputs collection with a change notification. The constructor then subscribes the parent
 * to their check changes.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Configuration.Sections;

namespace ELRITOR.Model.HibiscusModels
{
    public class ModbusServerRTU : ModbusServer
    {

        private DeviceClient deviceClient;

        public override object DeviceKey => deviceClient ?? (object)name;

        public override string GetNameDevice() => deviceClient is null ? name : deviceClient.SettingsDevice.DeviceName;

        public void GetChildTeleElements(Dictionary<uint, CardDataElement> tsDict, Dictionary<uint, CardDataElement> tiDict, Dictionary<uint, CardDataElement> tuDict)
        {
            List<ModbusInputs> tempInputs = new List<ModbusInputs>();

            foreach (ICardDataElement cardData in deviceClient.CardData.ElementCardDataList)
            {
                switch (cardData)
                {
                    case TSElement ts:
                        {
                            foreach (var teleElementSignal in ts.TeleElements)
                            {
                                if (tsDict.TryGetValue(teleElementSignal.SignalIdentifier, out var element))
                                    tempInputs.Add(new ModbusTS(teleElementSignal, element));
                            }
                            break;
                        }
                    case TIElement ti:
                        {
                            foreach (var teleElementI in ti.TeleElements)
                            {
                                // TI items also receive the element's CodeDataType.
                                if (tiDict.TryGetValue(teleElementI.SignalIdentifier, out var element))
                                    tempInputs.Add(new ModbusTI(teleElementI, element, ti.CodeDataType));
                            }
                            break;
                        }
                    case TUElement tu:
                        {
                            if (tuDict.TryGetValue(tu.SignalIdentifiers, out var element))
                                tempInputs.Add(new ModbusTU(tu, element));
                            break;
                        }
                    case TS2Element ts2:
                        {
                            // TS2 elements are looked up in the TI dictionary, not the TS one.
                            if (tiDict.TryGetValue(ts2.SignalIdentifiers, out var element))
                                tempInputs.Add(new ModbusTS2(ts2, element));
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }

            }

            // Groups items by kind in the order TS, TS2, TI, TU, then anything else, and the
            // stable sort keeps card-data order inside each group. Switch arms are tried top to
            // bottom, so an item that matches more than one type gets the first matching rank.
            var sortedInputs = tempInputs.OrderBy(input =>
            {
                return input switch
                {
                    ModbusTS _ => 1,
                    ModbusTS2 _ => 2,
                    ModbusTI _ => 3,
                    ModbusTU _ => 4,
                    _ => 5
                };
            });

            ModbusInputs = new ObservableCollection<ModbusInputs>(sortedInputs);
            // Raised because the property is replaced rather than edited, so bound views pick up
            // the new collection.
            NotifyPropertyChanged("ModbusInputs");
        }

        /// <summary>
        /// As in the other derived server, base("") loads and subscribes nothing useful. Children
        /// are built only after deviceClient is stored, and are subscribed after that.
        /// </summary>
        public ModbusServerRTU(DeviceClient deviceClient, Dictionary<uint, Configuration.Sections.CardDataElement> tslist, Dictionary<uint, Configuration.Sections.CardDataElement> tilist, Dictionary<uint, Configuration.Sections.CardDataElement> tulist) : base("")
        {
            this.deviceClient = deviceClient;
            GetChildTeleElements(tslist, tilist, tulist);
            SubscribeChangeChilds();
        }
    }
}
