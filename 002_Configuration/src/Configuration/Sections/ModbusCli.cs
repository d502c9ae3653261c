/*
 * Holds the list of Modbus clients and walks the whole client, device and card element tree for
 * serialization, lookups and edits. FromByteArray reads client records until the given size is
 * used up, then invalidates the caches and renumbers the devices. Signal identifier lookups are
 * answered from three lazily built caches: a map from each identifier to its element, and two
 * per-type identifier sets, one raw and one with bits 8–15 masked off. Any change to the tree made
 * outside FromByteArray, ChangeClientDevice and ClearIDs leaves these caches stale until
 * InvalidateCache is called.
 */
using DeviceConfiguration.Sections;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Configuration.Sections
{
    public class ModbusCli : IBodySection
    {
        /// <summary>
        /// Per-type identifier sets, keyed by the type code passed to GetHashSetByType and emptied
        /// by InvalidateCache.
        /// </summary>
        private Dictionary<int, HashSet<uint>> _cachedIdentifiers = new Dictionary<int, HashSet<uint>>();
        private Dictionary<int, HashSet<uint>> _cachedIdentifiersWithoutYY = new Dictionary<int, HashSet<uint>>();
        /// <summary>
        /// Set by InvalidateCache and cleared after any single type is rebuilt. Because
        /// InvalidateCache also empties the dictionary, the other types are still rebuilt through
        /// the missing-key check.
        /// </summary>
        private bool _cacheDirty = true;
        private bool _cacheDirtyWithoutYY = true;
        private bool _isSignalIdCacheBuilt = false;
        /// <summary>
        /// Maps a signal identifier to the element that holds it; filled all at once by
        /// BuildSignalIdCache.
        /// </summary>
        private Dictionary<uint, ICardDataElement> _signalIdCache = new Dictionary<uint, ICardDataElement>();
        public ObservableCollection<ClientModbus> ClientModbusList { get; set; } = new ObservableCollection<ClientModbus>();
        /// <summary>
        /// Layout version handed down to every client, device and element when reading or writing.
        /// </summary>
        public uint Version { get; set; } = 1;

        public ModbusCli(uint version = 1)
        {
            Version = version;
        }

        public ModbusCli(uint address, uint version)
        {
            Version = version;
        }


        /// <summary>
        /// Parses consecutive client records from offset up to offset + size and replaces the
        /// current list. Each record is checked against the end only at its start, so the last
        /// record's own lengths decide where reading stops.
        /// </summary>
        public DeviceConfiguration.CfgResultCode FromByteArray(uint version, byte[] bytes, int offset, int size)
        {
            Version = version;
            ClientModbusList.Clear();

            int i = offset;
            int endOffset = offset + size;

            while (i < endOffset)
            {
                int previous = i;
                var clientModbus = new ClientModbus();
                clientModbus.FromByteArray(bytes, ref i, Version);

                // A record that does not move the position would loop forever. For example, a
                // stored header length of 0 with no devices leaves i unchanged, so reading stops
                // and that record is dropped.
                if (i <= previous) break;

                ClientModbusList.Add(clientModbus);
            }

            // Invalidation runs before renumbering. RebuildDeviceIDs then overwrites the DeviceID
            // values just read, numbering devices from 1 in list order.
            InvalidateCache();
            RebuildDeviceIDs();
            return DeviceConfiguration.CfgResultCode.SUCCESS;
        }

        /// <summary>
        /// Also stores version as the current Version.
        /// </summary>
        public byte[] ToByteArray(uint version)
        {
            Version = version;
            var result = new List<byte>();
            foreach (var client in ClientModbusList)
            {
                result.AddRange(client.ToByteArray(Version));
            }
            return result.ToArray();
        }

        public uint GetVersion()
        {
            return Version;
        }

        /// <summary>
        /// The loop runs once, so the default holds a single client with identifier 1, no devices
        /// and the property defaults of CommonSettingsClient.
        /// </summary>
        public static ModbusCli GetDefaultConfig(uint version = 1)
        {
            var defaultConfig = new ModbusCli(version);
            for (int i = 0; i < 1; i++)
            {
                var clientModbus = new ClientModbus();
                clientModbus.CommonSettingsClient.ClientIdentifier = (byte)(i + 1);
                defaultConfig.ClientModbusList.Add(clientModbus);
            }
            return defaultConfig;
        }

        /// <summary>
        /// Moves a device between the clients found by identifier. If the old client is missing,
        /// the device is only added; if the new one is missing, it is only removed and ends up in
        /// no client. Equal identifiers move it to the end of that client's list. DeviceIDs are not
        /// renumbered here.
        /// </summary>
        public void ChangeClientDevice(DeviceClient deviceClient, byte indentificatorOld, byte indentificatorNew)
        {
            var from = ClientModbusList.FirstOrDefault(r => r.CommonSettingsClient.ClientIdentifier == indentificatorOld);
            var to = ClientModbusList.FirstOrDefault(r => r.CommonSettingsClient.ClientIdentifier == indentificatorNew);
            if (from != null)
            {
                from.DeviceClientList.Remove(deviceClient);
            }
            if (to != null)
            {
                to.DeviceClientList.Add(deviceClient);
            }
            InvalidateCache();
        }

        /// <summary>
        /// Assigns by indexer, so when several elements share an identifier, the last one in tree
        /// order wins. TS and TI elements contribute every tele entry; TU and TS2 elements
        /// contribute one identifier each.
        /// </summary>
        private void BuildSignalIdCache()
        {
            _signalIdCache.Clear();
            foreach (var modbusClient in ClientModbusList)
            {
                foreach (var deviceClient in modbusClient.DeviceClientList)
                {
                    foreach (var element in deviceClient.CardData.ElementCardDataList)
                    {
                        if (element is TSElement tsElement)
                        {
                            foreach (var tele in tsElement.TeleElements)
                            {
                                _signalIdCache[tele.SignalIdentifier] = tsElement;
                            }
                        }
                        else if (element is TIElement tiElement)
                        {
                            foreach (var tele in tiElement.TeleElements)
                            {
                                _signalIdCache[tele.SignalIdentifier] = tiElement;
                            }
                        }
                        else if (element is TUElement tuElement)
                        {
                            _signalIdCache[tuElement.SignalIdentifiers] = tuElement;
                        }
                        else if (element is TS2Element ts2Element)
                        {
                            _signalIdCache[ts2Element.SignalIdentifiers] = ts2Element;
                        }
                    }
                }
            }
            _isSignalIdCacheBuilt = true;
        }

        /// <summary>
        /// Builds the map on first use after an invalidation, then answers with one lookup; an
        /// unknown identifier returns null.
        /// </summary>
        public ICardDataElement GetCardDataByID(uint identifier)
        {
            if (!_isSignalIdCacheBuilt)
            {
                BuildSignalIdCache();
            }

            if (_signalIdCache.TryGetValue(identifier, out ICardDataElement element))
            {
                return element;
            }

            return null;
        }

        /// <summary>
        /// Scans the tree without the cache and returns the first match in tree order, together
        /// with its device. When an identifier is duplicated, this can differ from GetCardDataByID,
        /// which returns the last match. Both outputs are null when nothing matches.
        /// </summary>
        public ICardDataElement GetCardDataByIDWithOtherData(uint identifier, out DeviceClient deviceClientOut)
        {
            deviceClientOut = null;

            foreach (var v in ClientModbusList)
            {
                foreach (var c in v.DeviceClientList)
                {
                    foreach (var element in c.CardData.ElementCardDataList)
                    {
                        // Check TSElement
                        if (element is TSElement tsE)
                        {
                            if (tsE.TeleElements.Any(r => r.SignalIdentifier == identifier))
                            {
                                deviceClientOut = c;
                                return tsE;
                            }
                        }
                        // Check TIElement
                        else if (element is TIElement tiE)
                        {
                            if (tiE.TeleElements.Any(r => r.SignalIdentifier == identifier))
                            {
                                deviceClientOut = c;
                                return tiE;
                            }
                        }
                        // Check TUElement
                        else if (element is TUElement tuE)
                        {
                            if (tuE.SignalIdentifiers == identifier)
                            {
                                deviceClientOut = c;
                                return tuE;
                            }
                        }
                        // Check TS2Element
                        else if (element is TS2Element ts2E)
                        {
                            if (ts2E.SignalIdentifiers == identifier)
                            {
                                deviceClientOut = c;
                                return ts2E;
                            }
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Checks membership in the cached set for the type, building that set if needed.
        /// </summary>
        public bool CheckIdentifierInConfigFromMBServ(int type, uint signalIdentifier)
        {
            var hashSet = GetHashSetByType(type);
            return hashSet.Contains(signalIdentifier);
        }

        /// <summary>
        /// Type 1 collects TS tele identifiers, 2 collects TI tele identifiers and 4 collects TS2
        /// identifiers. TU elements join whichever type their GetSignalIdentifierType returns. The
        /// cached set itself is returned, not a copy, so a caller that changes it changes the cache
        /// until the next invalidation.
        /// </summary>
        public HashSet<uint> GetHashSetByType(int type)
        {
            if (_cacheDirty || !_cachedIdentifiers.ContainsKey(type))
            {
                var hashSet = new HashSet<uint>();

                foreach (var v in ClientModbusList)
                {
                    foreach (var c in v.DeviceClientList)
                    {
                        foreach (var element in c.CardData.ElementCardDataList)
                        {
                            if (type == 1 && element is TSElement tsElement)
                            {
                                foreach (var tele in tsElement.TeleElements)
                                {
                                    hashSet.Add(tele.SignalIdentifier);
                                }
                            }
                            else if (type == 2 && element is TIElement tiElement)
                            {
                                foreach (var tele in tiElement.TeleElements)
                                {
                                    hashSet.Add(tele.SignalIdentifier);
                                }
                            }
                            else if (element is TUElement tuElement && tuElement.GetSignalIdentifierType() == type)
                            {
                                hashSet.Add(tuElement.SignalIdentifiers);
                            }
                            else if (type == 4 && element is TS2Element ts2Element)
                            {
                                hashSet.Add(ts2Element.SignalIdentifiers);
                            }
                        }
                    }
                }

                _cachedIdentifiers[type] = hashSet;
                _cacheDirty = false;
            }

            return _cachedIdentifiers[type];
        }

        /// <summary>
        /// Works like GetHashSetByType, but masks each identifier with 0xFFFF00FF to clear bits
        /// 8–15. For example, 0x12345678 is stored as 0x12340078, so identifiers that differ only
        /// in those bits collapse to one entry. It keeps its own dirty flag and dictionary.
        /// </summary>
        public HashSet<uint> GetHashSetByTypeWithoutYY(int type)
        {
            if (_cacheDirtyWithoutYY || !_cachedIdentifiersWithoutYY.ContainsKey(type))
            {
                var hashSet = new HashSet<uint>();

                foreach (var v in ClientModbusList)
                {
                    foreach (var c in v.DeviceClientList)
                    {
                        foreach (var element in c.CardData.ElementCardDataList)
                        {
                            if (type == 1 && element is TSElement tsElement)
                            {
                                foreach (var tele in tsElement.TeleElements)
                                {
                                    hashSet.Add(tele.SignalIdentifier & 0xFFFF00FFu);
                                }
                            }
                            else if (type == 2 && element is TIElement tiElement)
                            {
                                foreach (var tele in tiElement.TeleElements)
                                {
                                    hashSet.Add(tele.SignalIdentifier & 0xFFFF00FFu);
                                }
                            }
                            else if (element is TUElement tuElement && tuElement.GetSignalIdentifierType() == type)
                            {
                                hashSet.Add(tuElement.SignalIdentifiers & 0xFFFF00FFu);
                            }
                            else if (type == 4 && element is TS2Element ts2Element)
                            {
                                hashSet.Add(ts2Element.SignalIdentifiers & 0xFFFF00FFu);
                            }
                        }
                    }
                }

                _cachedIdentifiersWithoutYY[type] = hashSet;
                _cacheDirtyWithoutYY = false;
            }

            return _cachedIdentifiersWithoutYY[type];
        }

        /// <summary>
        /// Sets every signal identifier in the tree to 0, then invalidates the caches so lookups
        /// stop returning the old values. Afterwards every element shares identifier 0.
        /// </summary>
        public void ClearIDs()
        {
            foreach (var v in ClientModbusList)
            {
                foreach (var c in v.DeviceClientList)
                {
                    foreach (var element in c.CardData.ElementCardDataList)
                    {
                        if (element is TSElement tsElement)
                        {
                            foreach (var tele in tsElement.TeleElements)
                            {
                                tele.SignalIdentifier = 0;
                            }
                        }
                        else if (element is TIElement tiElement)
                        {
                            foreach (var tele in tiElement.TeleElements)
                            {
                                tele.SignalIdentifier = 0;
                            }
                        }
                        else if (element is TUElement tuElement)
                        {
                            tuElement.SignalIdentifiers = 0;
                        }
                        else if (element is TS2Element ts2Element)
                        {
                            ts2Element.SignalIdentifiers = 0;
                        }
                    }
                }
            }
            InvalidateCache();
        }

        /// <summary>
        /// Resets all three caches; each one is rebuilt on its next request.
        /// </summary>
        public void InvalidateCache()
        {
            _isSignalIdCacheBuilt = false;
            _cacheDirty = true;
            _cacheDirtyWithoutYY = true;
            _cachedIdentifiers.Clear();
            _cachedIdentifiersWithoutYY.Clear();
        }

        /// <summary>
        /// Numbers devices from 1 across all clients in list order; for example, clients with 2 and
        /// 3 devices get 1–2 and 3–5. The counter is a ushort, so after 65535 it wraps to 0.
        /// </summary>
        public void RebuildDeviceIDs()
        {
            ushort deviceID = 1;
            foreach (var v in ClientModbusList)
            {
                foreach (var c in v.DeviceClientList)
                {
                    c.SettingsDevice.DeviceID = deviceID++;
                }
            }
        }
    }
}
