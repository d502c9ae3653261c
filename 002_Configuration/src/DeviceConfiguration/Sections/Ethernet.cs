/*
 * Builds and parses the Ethernet section of a device configuration as one contiguous byte block.
 * The block holds the interface record (including its NUL-joined point names), then each polling
 * channel in list order, then the SNTP block. ToByteArray and FromByteArray walk this same order,
 * so the offsets computed while reading must match the sizes written. The version passed in is
 * pushed into the interface, which chooses its own layout, and the static factories return
 * instances preloaded with component defaults.
 */
using DeviceConfiguration.Utils;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

namespace DeviceConfiguration.Sections
{
    public class Ethernet : IBodySection
    {
        /// <summary>
        /// Sum of the three per-part minimum sizes, fixed in the constructor once the version has
        /// chosen the interface minimum.
        /// </summary>
        private readonly int MinSectionSize;
        private readonly int EthernetInterfaceMinSize = 21;
        private readonly int PChnMinSize = 24;
        /// <summary>
        /// SNTP block length, added at the end of the buffer size computed in ToByteArray.
        /// </summary>
        private readonly int SNTPSize = 20;

        public EthernetInterface EthernetInterface { get; set; } = new EthernetInterface(1);
        public ObservableCollection<PollingChannel> PollChannel { get; set; } = new ObservableCollection<PollingChannel>();
        public Sntp Sntp { get; set; } = new Sntp();

        public uint Version { get; set; } = 1;

        public Ethernet(uint version)
        {
            Version = version;
            // Versions other than 1 and 2 match no case and keep the initializer value of 21
            // bytes.
            switch (Version)
            {
                case 1:
                    EthernetInterfaceMinSize = 21;
                    break;
                case 2:
                    EthernetInterfaceMinSize = 23;
                    break;
            }
            // Example: version 2 gives 23 + 24 + 20 = 67; version 1 gives 21 + 24 + 20 = 65.
            MinSectionSize = EthernetInterfaceMinSize + PChnMinSize + SNTPSize;

        }
        public Ethernet(byte address, uint version)
        {
            Version = version;
            switch (Version)
            {
                case 1:
                    EthernetInterfaceMinSize = 21;
                    break;
                case 2:
                    EthernetInterfaceMinSize = 23;
                    break;
            }
            MinSectionSize = EthernetInterfaceMinSize + PChnMinSize + SNTPSize;
        }

        public uint GetVersion()
        {
            return Version;
        }

        /// <summary>
        /// Serializes with the given version, which is first stored on the interface so its own
        /// serializer and size fields follow that layout.
        /// </summary>
        public byte[] ToByteArray(uint version)
        {
            EthernetInterface.Version = version;
            // Point names are joined with NUL separators plus a trailing NUL, so names A and BC
            // become A\0BC\0, which is 5 UTF-8 bytes. Only the byte length is used here, to size
            // the buffer.
            var pointNames = $"{string.Join("\0", EthernetInterface.EthernetPoints.Select(sp => sp.Name))}" + '\0';
            byte[] tmpData = Encoding.UTF8.GetBytes(pointNames);

            int pChanDataSize = 0;
            foreach (PollingChannel pChan in PollChannel)
                pChanDataSize += pChan.FullLength;

            // Buffer length is the interface fixed part, plus one fixed-size record per point,
            // plus the name bytes, plus every channel's FullLength, plus the SNTP bytes.
            var data = new byte[EthernetInterface.MinSectionSize + EthernetInterface.EthernetPoints.Count * EthernetInterface.EthernetPointSize + tmpData.Length + pChanDataSize + SNTPSize];
            // The interface record is given the channel count as a byte, so the reader later
            // learns how many channels follow from PollingChannelCount.
            Array.Copy(EthernetInterface.ToByteArray((byte)PollChannel.Count, version), 0, data, 0, EthernetInterface.ToByteArray((byte)PollChannel.Count, version).Length);
            int offset = EthernetInterface.ToByteArray((byte)PollChannel.Count, version).Length;
            // Channels are copied back to back in collection order, each advancing the offset by
            // its own serialized length.
            foreach (PollingChannel pChan in PollChannel)
            {
                var bArray = pChan.ToByteArray();
                Array.Copy(bArray, 0, data, offset, bArray.Length);
                offset += bArray.Length;
            }
            var snptArray = Sntp.ToByteArray();
            Array.Copy(snptArray, 0, data, offset, snptArray.Length);
            return data;
        }
        /// <summary>
        /// Reads the interface at offset, then skips past it by recomputing its length from the
        /// parsed points exactly as ToByteArray sizes it. It then reads PollingChannelCount
        /// channels and finally the SNTP block, and returns SUCCESS on every path shown.
        /// </summary>
        public CfgResultCode FromByteArray(uint version, byte[] bytes, int offset, int size)
        {
            Version = version;
            EthernetInterface = EthernetInterface.FromByteArray(bytes, offset, version);
            var pointNames = $"{string.Join("\0", EthernetInterface.EthernetPoints.Select(sp => sp.Name))}" + '\0';
            byte[] tmpData = Encoding.UTF8.GetBytes(pointNames);
            offset += EthernetInterface.MinSectionSize + EthernetInterface.EthernetPointSize * EthernetInterface.EthernetPoints.Count + tmpData.Length;

            // Clearing first keeps channels from accumulating across repeated loads into the same
            // collection instance.
            PollChannel.Clear();
            for (int i = 0; i < EthernetInterface.PollingChannelCount; i++)
            {
                PollChannel.Add(PollingChannel.FromByteArray(bytes, offset));
                offset += PollChannel[i].FullLength;
            }
            Sntp = Sntp.FromByteArray(bytes, offset);
            return CfgResultCode.SUCCESS;
        }
        /// <summary>
        /// In all three factories the component defaults are built with argument 1, whatever
        /// version is passed; the version only reaches the Ethernet constructor.
        /// </summary>
        public static Ethernet GetDefaultConfigExt(byte address = 1, uint version = 1)
        {
            return new Ethernet(address, version)
            {
                EthernetInterface = EthernetInterface.GetDefaultConfig(1),
                PollChannel = PollingChannel.GetDefaultConfig(1),
                Sntp = Sntp.GetDefaultConfig(1)
            };
        }
        public static Ethernet GetDefaultConfig(uint version = 1)
        {
            return new Ethernet(version)
            {
                EthernetInterface = EthernetInterface.GetDefaultConfig(1),
                PollChannel = PollingChannel.GetDefaultConfig(1),
                Sntp = Sntp.GetDefaultConfig(1)
            };
        }
        public static Ethernet GetDefaultDINConfig(uint version = 1)
        {
            return new Ethernet(version)
            {
                EthernetInterface = EthernetInterface.GetDefaultConfig(1),
                PollChannel = PollingChannel.GetDefaultConfig(1),
                Sntp = Sntp.GetDefaultConfig(1)
            };
        }
    }
}
