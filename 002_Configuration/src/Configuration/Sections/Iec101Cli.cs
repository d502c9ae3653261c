/*
 * Holds the IEC 101 client section as a list of client blocks and converts it to and from bytes.
 * Reading parses blocks back to back until size bytes have been consumed, and writing concatenates
 * each client's bytes. The class also looks up signal identifiers across every client, device and
 * card data element, keeping two per-type caches of identifier sets, one raw and one masked. Only
 * InvalidateCache drops the caches, and loading, moving a device and ClearIDs call it. Edits made
 * directly to the nested collections or elements need an explicit InvalidateCache before the next
 * lookup.
 */
using DeviceConfiguration;
using DeviceConfiguration.Sections;
using System.Collections.ObjectModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Configuration.Sections
{
    public class Iec101Cli : IBodySection
    {
        /// <summary>
        /// The order of this list is the order in which blocks are written.
        /// </summary>
        public ObservableCollection<ClientIec101> ClientIec101s { get; set; } = new ObservableCollection<ClientIec101>();
        public uint Version { get; set; } = 1;

        /// <summary>
        /// Per-type identifier sets built by GetHashSetByType. The WithoutYY pair below serves
        /// GetHashSetByTypeWithoutYY in the same way.
        /// </summary>
        private Dictionary<int, HashSet<uint>> _cachedIdentifiers = new Dictionary<int, HashSet<uint>>();
        private Dictionary<int, HashSet<uint>> _cachedIdentifiersWithoutYY = new Dictionary<int, HashSet<uint>>();
        private bool _cacheDirty = true;       
        private bool _cacheDirtyWithoutYY = true;
        public Iec101Cli(uint version)
        {
            Version = version;
        }
        private const uint YY = 0x2;    
        public Iec101Cli(uint address, uint version)
        {
            Version = version;
        }
        public CfgResultCode FromByteArray(uint version, byte[] bytes,int offset, int size)
        {
            Version = version;
            ClientIec101s.Clear();           
            int start = offset;
            // The check runs before each block, so the last block is parsed whole even if it ends
            // past start + size.
            while (offset - start < size)
            {
                ClientIec101 tmpc = new ClientIec101();
                tmpc.FromByteArray(bytes, ref offset, version);
                ClientIec101s.Add(tmpc);
            }   
            // Loading replaces every client, so the cached identifier sets are dropped.
            InvalidateCache();          
            return CfgResultCode.SUCCESS;
        }
        public byte[] ToByteArray(uint version)
        {           
            byte[] clientData = new byte[0];
            foreach (ClientIec101 client in ClientIec101s)
            {
                // Each client is written with the Version property, and the version argument is
                // not used.
                clientData = clientData.Concat(client.ToByteArray(Version)).ToArray();
            }           
            return clientData;
        }
      

        /// <summary>
        /// Returns a section with no clients.
        /// </summary>
        public static Iec101Cli GetDefaultConfig(uint version = 1)
        {
            Iec101Cli cfg = new Iec101Cli(version);                       
            return cfg;
        }

        public void ChangeClientDevice(DeviceClient101 deviceClient, byte indentificatorOld, byte indentificatorNew)
        {
            // Clients are matched by ClientNumber, and the first match wins when numbers repeat.
            ClientIec101 clientOld = ClientIec101s.FirstOrDefault(r => r.CommonSettingsClient101.ClientNumber == indentificatorOld);
            ClientIec101 clientNew = ClientIec101s.FirstOrDefault(r => r.CommonSettingsClient101.ClientNumber == indentificatorNew);
            // A missing old client is tolerated, but a client with indentificatorNew must exist or
            // the Add below throws. When old and new are the same, the device moves to the end of
            // that client's list.
            if (clientOld != null) { clientOld.DeviceClients.Remove(deviceClient); }
            clientNew.DeviceClients.Add(deviceClient);
            InvalidateCache();
        }
        public bool CheckIdentifierInConfigFrom101Serv(int type, uint signalIdentifier)
        {
            // type uses the codes described at GetHashSetByType.
            return GetHashSetByType(type).Contains(signalIdentifier);
        }
       
        /// <summary>
        /// Returns the first element, in client, device and element order, whose tele elements (TS,
        /// TI) or SignalId (TU) carry identifier, or null if none does. After ClearIDs every
        /// identifier is 0, so asking for 0 returns the first such element.
        /// </summary>
        public ICardDataElement GetCardDataByID(uint identifier)
        {
            foreach (var clientIec101 in ClientIec101s)
            {
                foreach (var deviceClient in clientIec101.DeviceClients)
                {
                    foreach (var cardDataElement in deviceClient.CardDataElements)
                    {
                        if (cardDataElement is ElementTSData elementTSData && elementTSData.TeleElements.FirstOrDefault(r=>r.SignalIdentifier == identifier)!= null)
                        {
                            return elementTSData;
                        }

                        else if (cardDataElement is ElementTIData elementTIData && elementTIData.TeleElements.FirstOrDefault(r => r.SignalIdentifier == identifier) != null) 
                        {                            
                            return elementTIData;
                        }

                        else if (cardDataElement is ElementTUData elementTUData && elementTUData.SignalId == identifier)
                        {                            
                            return elementTUData;
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Type 1 collects TS elements with TypeASDU 1, type 4 collects TS elements with TypeASDU 2
        /// and type 2 collects every TI element. Any type also collects TU elements whose
        /// GetSignalIdentifierType() equals it. The cached set itself is returned, so a caller that
        /// changes it changes later results until the next invalidation.
        /// </summary>
        public HashSet<uint> GetHashSetByType(int type)
        {
           
            // One dirty flag covers all types, so after an invalidation the first call rebuilds
            // and clears the flag. The ContainsKey check then makes every other type rebuild as
            // well, because InvalidateCache also emptied the dictionary.
            if (_cacheDirty || !_cachedIdentifiers.ContainsKey(type))
            {
                HashSet<uint> result = new HashSet<uint>();                 
                foreach (var clientIec101 in ClientIec101s)
                {
                    foreach (var deviceClient in clientIec101.DeviceClients)
                    {
                        foreach (var cardDataElement in deviceClient.CardDataElements)
                        {                          
                            if (cardDataElement is ElementTSData elementTSData && type == 1)
                            {                              
                                // For type 1, a TS element of another ASDU type contributes
                                // nothing, and the else-if chain stops at this branch.
                                if (elementTSData.TypeASDU == 1)
                                {
                                    foreach (var telemetryElement101 in elementTSData.TeleElements)
                                    {
                                        result.Add(telemetryElement101.SignalIdentifier);
                                    }
                                }
                            }

                            else if (cardDataElement is ElementTSData elementTSData1 && type == 4) 
                            {                               
                                if (elementTSData1.TypeASDU == 2)
                                {
                                    foreach (var telemetryElement101 in elementTSData1.TeleElements)
                                    {
                                        result.Add(telemetryElement101.SignalIdentifier);
                                    }
                                }
                            }

                            else if (cardDataElement is ElementTIData elementTIData && type == 2) 
                            {                              
                                foreach (var telemetryElement101 in elementTIData.TeleElements)
                                {
                                    result.Add(telemetryElement101.SignalIdentifier);
                                }
                            }

                            else if (cardDataElement is ElementTUData elementTUData && elementTUData.GetSignalIdentifierType() == type) 
                            {                                
                                // A TU element adds exactly one identifier, its SignalId.
                                result.Add(elementTUData.SignalId);
                            }                                                       
                        }
                    }
                }
                
                _cachedIdentifiers[type] = result;
                _cacheDirty = false;
            }
            
            return _cachedIdentifiers[type];
        }
        /// <summary>
        /// Uses the same selection as GetHashSetByType, but each identifier is masked with
        /// 0xFFFF00FF, which clears bits 8-15, so 0x12345678 is stored as 0x12340078. Identifiers
        /// that differ only in those bits collapse into one entry.
        /// </summary>
        public HashSet<uint> GetHashSetByTypeWithoutYY(int type)
        {           
            if (_cacheDirtyWithoutYY || !_cachedIdentifiersWithoutYY.ContainsKey(type))
            {
                HashSet<uint> result = new HashSet<uint>();               
                foreach (var clientIec101 in ClientIec101s)
                {
                    foreach (var deviceClient in clientIec101.DeviceClients)
                    {
                        foreach (var cardDataElement in deviceClient.CardDataElements)
                        {                           
                            if (cardDataElement is ElementTSData elementTSData && type == 1 && elementTSData.TypeASDU == 1) 
                            {                                
                                foreach (var telemetryElement101 in elementTSData.TeleElements)
                                {
                                    result.Add(telemetryElement101.SignalIdentifier & 0xFFFF00FF);
                                }
                            }                           
                            if (cardDataElement is ElementTSData elementTSData1 && type == 4 && elementTSData1.TypeASDU == 2) 
                            {                              
                                foreach (var telemetryElement101 in elementTSData1.TeleElements)
                                {
                                    result.Add(telemetryElement101.SignalIdentifier & 0xFFFF00FF);
                                }
                            }
                            else if (cardDataElement is ElementTIData elementTIData && type == 2) 
                            {                                
                                foreach (var telemetryElement101 in elementTIData.TeleElements)
                                {
                                    result.Add(telemetryElement101.SignalIdentifier & 0xFFFF00FF);
                                }
                            }                           
                            else if (cardDataElement is ElementTUData elementTUData && elementTUData.GetSignalIdentifierType() == type) 
                            {
                                result.Add(elementTUData.SignalId & 0xFFFF00FF);
                            }                        
                        }
                    }
                }               
                _cachedIdentifiersWithoutYY[type] = result;
                _cacheDirtyWithoutYY = false;
            }           
            return _cachedIdentifiersWithoutYY[type];
        }
        /// <summary>
        /// Sets every TS and TI tele element identifier and every TU SignalId to 0, then drops the
        /// caches so that lookups see the zeros.
        /// </summary>
        public void ClearIDs()
        {
            foreach (var clientIec101 in ClientIec101s)
            {
                foreach (var deviceClient in clientIec101.DeviceClients)
                {
                    foreach (var cardDataElement in deviceClient.CardDataElements)
                    {
                        if (cardDataElement is ElementTSData elementTSData)
                        {
                            foreach (var telemetryElement101 in elementTSData.TeleElements)
                            {
                                telemetryElement101.SignalIdentifier = 0;
                            }
                        }

                        if (cardDataElement is ElementTIData elementTIData)
                        {
                            foreach (var telemetryElement101 in elementTIData.TeleElements)
                            {
                                telemetryElement101.SignalIdentifier = 0;
                            }
                        }                        
                        if (cardDataElement is ElementTUData elementTUData)
                        {
                            elementTUData.SignalId = 0;
                        }
                    }
                }
            }
           InvalidateCache();
        }

        /// <summary>
        /// Clearing the dictionaries, not just the flags, matters here. The first lookup after this
        /// clears its flag, and only the missing key makes every other type rebuild.
        /// </summary>
        public void InvalidateCache()
        {
            _cacheDirty = true;
            _cacheDirtyWithoutYY = true;
            _cachedIdentifiers.Clear();
            _cachedIdentifiersWithoutYY.Clear();
        }

        /// <summary>
        /// Returns the version last given to a constructor or FromByteArray, unless Version was set
        /// directly.
        /// </summary>
        public uint GetVersion()
        {
            return Version;
        }
    }
}
