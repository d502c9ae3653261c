/*
 * Holds the list of server blocks and turns it into or out of one section byte range. Parsing
 * clears the list and reads ServerIec101 records back to back, each advancing the shared offset,
 * until the consumed bytes reach size. Serializing joins each server's bytes in list order with
 * nothing between them. Both default factories build two servers numbered 0 and 1.
 */
using DeviceConfiguration.Sections;
using DeviceConfiguration;

using System;
using System.Linq;
using System.Collections.ObjectModel;
using DeviceConfiguration.Utils;

namespace Configuration.Sections
{
    public class Iec101Svr : IBodySection
    {
        public ObservableCollection<ServerIec101> ServerIec101List { get; set; } = new ObservableCollection<ServerIec101>();

        public uint Version { get; set; } = 1;

        public Iec101Svr(uint version)
        {
            Version = version;
        }

        public Iec101Svr(uint address, uint version)
        {
            Version = version;
        }

        public uint GetVersion() { return Version; }

        /// <summary>
        /// Index 0 and 1 are the two servers the default factories create. With fewer servers the
        /// indexer throws ArgumentOutOfRangeException, and when no TU element has the id the result
        /// is null.
        /// </summary>
        public CardDataElementIec GetTUElementByID_FromS1(uint id) => ServerIec101List[0].TUGroup.FirstOrDefault(r => r.UniqueSignalIdentifier == id);
        public CardDataElementIec GetTUElementByID_FromS2(uint id) => ServerIec101List[1].TUGroup.FirstOrDefault(r => r.UniqueSignalIdentifier == id);

        public CfgResultCode FromByteArray(uint version, byte[] bytes, int offset, int size)
        {
            ServerIec101List.Clear();
            int startOffset = offset;

            // Consumption is measured from startOffset, so size counts only this section's bytes.
            while ((offset - startOffset) < size)
            {
                ServerIec101 newSrv = new ServerIec101();
                newSrv.FromByteArray(version, bytes, ref offset);
                ServerIec101List.Add(newSrv);
            }

            return CfgResultCode.SUCCESS;
        }

        public byte[] ToByteArray(uint version)
        {
            byte[] joinBytes = new byte[0];
            foreach (ServerIec101 srv in ServerIec101List)
            {
                // Concat rebuilds the array for each server; the result is the records in order,
                // which is what FromByteArray walks.
                joinBytes = joinBytes.Concat(srv.ToByteArray()).ToArray();
            }
            return joinBytes;
        }

        public static Iec101Svr GetDefaultConfig(uint version = 1)
        {
            Iec101Svr dlt = new Iec101Svr(version);
            ServerIec101 svr0 = new ServerIec101
            {

            };
            svr0.SettingsServerIec101.ServerNumber = 0;
            dlt.ServerIec101List.Add(svr0);

            ServerIec101 svr1 = new ServerIec101
            {

            };
            svr1.SettingsServerIec101.ServerNumber = 1;
            dlt.ServerIec101List.Add(svr1);
            return dlt;
        }

        public static Iec101Svr GetDefaultDINConfig(uint version = 1)
        {
            Iec101Svr dlt = new Iec101Svr(version);
            ServerIec101 svr0 = new ServerIec101
            {

            };
            svr0.SettingsServerIec101.ServerNumber = 0;
            dlt.ServerIec101List.Add(svr0);

            ServerIec101 svr1 = new ServerIec101
            {

            };
            svr1.SettingsServerIec101.ServerNumber = 1;
            dlt.ServerIec101List.Add(svr1);
            return dlt;
        }
    }
}
