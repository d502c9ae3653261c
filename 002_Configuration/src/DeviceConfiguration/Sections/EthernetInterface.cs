/*
 * The interface part of the Ethernet section. Its fixed head is 21 bytes (23 from version 2):
 * InterfaceCount u8 (mode index: 0 = 1xLAN .. 3 = 4xLAN), point count u8, polling channel count u8,
 * GroupWorkMode u8, in version 2 IsServ2Enabled u8 at 21; the other head bytes are not read here
 * and are written back as they were read. Then come the 17-byte EthernetPoint records and the
 * point names, each ended by a null.
 */
using DeviceConfiguration.Utils;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

namespace DeviceConfiguration.Sections
{
    public class EthernetInterface : Notifier
    {
        /// <summary>
        /// A raw copy of the fixed head as it was last read. It is null for an interface built in
        /// code, and then ToByteArray leaves the unread head bytes zero.
        /// </summary>
        private byte[] head;

        public uint Version { get; set; } = 1;

        /// <summary>
        /// Depends on Version, so ToByteArray sets Version before it sizes the array.
        /// </summary>
        public int MinSectionSize => Version >= 2 ? 23 : 21;

        public int EthernetPointSize => EthernetPoint.RecordSize;

        public byte PollingChannelCount { get; private set; }

        private byte interfaceCount;
        /// <summary>
        /// This is a mode index: the number of LANs is InterfaceCount + 1, which
        /// UpdateCountInterfaces keeps in step.
        /// </summary>
        public byte InterfaceCount
        {
            get => interfaceCount;
            set
            {
                interfaceCount = value;
                NotifyPropertyChanged(nameof(InterfaceCount));
            }
        }

        private byte groupWorkMode;
        public byte GroupWorkMode
        {
            get => groupWorkMode;
            set
            {
                groupWorkMode = value;
                NotifyPropertyChanged(nameof(GroupWorkMode));
            }
        }

        /// <summary>
        /// Stored only from version 2, at head byte 21. Any nonzero byte reads as true, and it is
        /// written back as 1 or 0.
        /// </summary>
        public bool IsServ2Enabled { get; set; }

        /// <summary>
        /// Set by the program from the device description; not stored in the section.
        /// </summary>
        public bool Is2Tx2SfpDevice { get; set; }

        public ObservableCollection<EthernetPoint> EthernetPoints { get; set; } = new ObservableCollection<EthernetPoint>();

        /// <summary>
        /// These give null when the list has fewer points, as Lan3Point does in the default two-LAN
        /// mode.
        /// </summary>
        public EthernetPoint Lan1Point => EthernetPoints.ElementAtOrDefault(0);
        public EthernetPoint Lan2Point => EthernetPoints.ElementAtOrDefault(1);
        public EthernetPoint Lan3Point => EthernetPoints.ElementAtOrDefault(2);
        public EthernetPoint Lan4Point => EthernetPoints.ElementAtOrDefault(3);

        public EthernetInterface(uint version)
        {
            Version = version;
        }

        /// <summary>
        /// Reads the head, then pointCount records, then pointCount names; all names come after all
        /// records.
        /// </summary>
        public static EthernetInterface FromByteArray(byte[] bytes, int offset, uint version)
        {
            EthernetInterface result = new EthernetInterface(version);
            // The whole head is copied before fields are picked out of it, so bytes 4 to 20 pass
            // through a read and a write unchanged.
            result.head = new byte[result.MinSectionSize];
            Array.Copy(bytes, offset, result.head, 0, result.head.Length);
            // Backing fields are set directly, so parsing raises no change notices.
            result.interfaceCount = bytes[offset];
            int pointCount = bytes[offset + 1];
            result.PollingChannelCount = bytes[offset + 2];
            result.groupWorkMode = bytes[offset + 3];
            if (version >= 2)
            {
                // A version 1 head is only 21 bytes long and has no such byte, so the flag keeps
                // its default of false.
                result.IsServ2Enabled = bytes[offset + 21] != 0;
            }
            offset += result.MinSectionSize;
            for (int i = 0; i < pointCount; i++)
            {
                result.EthernetPoints.Add(EthernetPoint.FromByteArray(bytes, offset));
                offset += EthernetPoint.RecordSize;
            }
            for (int i = 0; i < pointCount; i++)
            {
                // Each name ends with a null, and the extra 1 steps over it to the next name.
                int len = ArrayHelper.CalculateStringLength(bytes, offset);
                result.EthernetPoints[i].Name = Encoding.UTF8.GetString(bytes, offset, len);
                offset += len + 1;
            }
            return result;
        }

        /// <summary>
        /// pollCount comes from the caller and also replaces PollingChannelCount. The point count
        /// byte is taken from the list, not from InterfaceCount.
        /// </summary>
        public byte[] ToByteArray(byte pollCount, uint version)
        {
            Version = version;
            byte[] names = Encoding.UTF8.GetBytes(string.Join("\0", EthernetPoints.Select(sp => sp.Name)) + '\0');
            // With version 2 and points named "LAN-1" and "LAN-2", this is 23 + 2 * 17 + 12 name
            // bytes = 69 bytes.
            byte[] bytes = new byte[MinSectionSize + EthernetPoints.Count * EthernetPoint.RecordSize + names.Length];
            if (head != null)
            {
                // Math.Min lets a head read under one version be written under another. A 21-byte
                // head in the 23-byte layout leaves bytes 21 and 22 zero until the flag is set
                // below, while a 23-byte head in the 21-byte layout loses its last two bytes.
                Array.Copy(head, bytes, Math.Min(head.Length, MinSectionSize));
            }
            // The known head fields are written after the head copy, so the current values
            // override the copied bytes.
            bytes[0] = InterfaceCount;
            bytes[1] = (byte)EthernetPoints.Count;
            bytes[2] = PollingChannelCount = pollCount;
            bytes[3] = GroupWorkMode;
            if (version >= 2)
            {
                bytes[21] = (byte)(IsServ2Enabled ? 1 : 0);
            }
            int offset = MinSectionSize;
            foreach (EthernetPoint point in EthernetPoints)
            {
                point.ToByteArray().CopyTo(bytes, offset);
                offset += EthernetPoint.RecordSize;
            }
            names.CopyTo(bytes, offset);
            return bytes;
        }

        /// <summary>
        /// Keeps one point per LAN of the mode (InterfaceCount + 1), adding or removing them at
        /// the end.
        /// </summary>
        public void UpdateCountInterfaces()
        {
            int count = InterfaceCount + 1;
            while (EthernetPoints.Count > count)
            {
                EthernetPoints.RemoveAt(EthernetPoints.Count - 1);
            }
            while (EthernetPoints.Count < count)
            {
                EthernetPoints.Add(EthernetPoint.GetDefaultConfig((byte)(EthernetPoints.Count + 1)));
            }
            // Raises a notice with no property name, so bindings such as Lan1Point to Lan4Point
            // are refreshed along with everything else.
            NotifyPropertyChanged(null);
        }

        /// <summary>
        /// Message naming two LANs that work independently with static addresses in one subnet, or
        /// null when there are none.
        /// </summary>
        public string GetIndependentPortsSameSubnetError()
        {
            // The check runs only when the interface GroupWorkMode is 0; for any other mode the
            // method returns null at once.
            if (GroupWorkMode != 0) return null;
            // Points that use DHCP, belong to a group mode or have address 0 are left out of the
            // comparison.
            var points = EthernetPoints.Where(p => p != null && p.GroupWorkMode == 0 && p.DHCPFlag == 0 && p.IPAddress != 0).ToList();
            for (int i = 0; i < points.Count; i++)
            {
                for (int j = i + 1; j < points.Count; j++)
                {
                    uint mask = points[i].SubnetMask & points[j].SubnetMask;
                    if ((points[i].IPAddress & mask) == (points[j].IPAddress & mask))
                    {
                        // Only the first clashing pair in list order is reported.
                        return $"{points[i].Name} и {points[j].Name} работают независимо и находятся в одной подсети.\nЗадайте им разные подсети.";
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Two LANs (mode 1) in the subnets 192.168.0.0/24 and 192.168.1.0/24.
        /// </summary>
        public static EthernetInterface GetDefaultConfig(uint version = 1)
        {
            // Setting InterfaceCount to 1 and calling UpdateCountInterfaces creates the two
            // default points, and head stays null.
            EthernetInterface result = new EthernetInterface(version) { InterfaceCount = 1 };
            result.UpdateCountInterfaces();
            return result;
        }
    }

    /// <summary>
    /// One LAN: InterfaceNumber u8, IPAddress, SubnetMask, GatewayIPAddress (u32 each, the
    /// address bytes in network order), DHCPFlag u8, GroupWorkMode u8 (0 independent, 1 RSTP,
    /// 2 PRP, 3 HSR), PickedPorts u16 (3 bits per switch port). The name is kept in the name block.
    /// </summary>
    public class EthernetPoint : Notifier
    {
        /// <summary>
        /// The record is 1 + 4 + 4 + 4 + 1 + 1 + 2 = 17 bytes.
        /// </summary>
        public const int RecordSize = 17;

        public byte InterfaceNumber { get; set; }
        public string Name { get; set; } = "";
        public uint IPAddress { get; set; }
        public uint SubnetMask { get; set; }
        public uint GatewayIPAddress { get; set; }
        public byte DHCPFlag { get; set; }

        private byte groupWorkMode;
        public byte GroupWorkMode
        {
            get => groupWorkMode;
            set
            {
                groupWorkMode = value;
                NotifyPropertyChanged(nameof(GroupWorkMode));
            }
        }

        private ushort pickedPorts;
        public ushort PickedPorts
        {
            get => pickedPorts;
            set
            {
                pickedPorts = value;
                NotifyPropertyChanged(nameof(PickedPorts));
            }
        }

        public void UpdateDataView()
        {
            NotifyPropertyChanged(null);
        }

        /// <summary>
        /// Backing fields are set without notices. Name stays empty here and is filled in later by
        /// EthernetInterface from the name block.
        /// </summary>
        public static EthernetPoint FromByteArray(byte[] bytes, int offset)
        {
            return new EthernetPoint
            {
                InterfaceNumber = bytes[offset],
                IPAddress = BitConverter.ToUInt32(bytes, offset + 1),
                SubnetMask = BitConverter.ToUInt32(bytes, offset + 5),
                GatewayIPAddress = BitConverter.ToUInt32(bytes, offset + 9),
                DHCPFlag = bytes[offset + 13],
                groupWorkMode = bytes[offset + 14],
                pickedPorts = BitConverter.ToUInt16(bytes, offset + 15),
            };
        }

        public byte[] ToByteArray()
        {
            byte[] bytes = new byte[RecordSize];
            bytes[0] = InterfaceNumber;
            // BitConverter.GetBytes undoes the ToUInt32 used when reading and when building
            // defaults, so the address bytes are written in the order they were read.
            Array.Copy(BitConverter.GetBytes(IPAddress), 0, bytes, 1, 4);
            Array.Copy(BitConverter.GetBytes(SubnetMask), 0, bytes, 5, 4);
            Array.Copy(BitConverter.GetBytes(GatewayIPAddress), 0, bytes, 9, 4);
            bytes[13] = DHCPFlag;
            bytes[14] = GroupWorkMode;
            Array.Copy(BitConverter.GetBytes(PickedPorts), 0, bytes, 15, 2);
            return bytes;
        }

        /// <summary>
        /// LAN-n at 192.168.(n-1).10/24 with gateway .1.
        /// </summary>
        public static EthernetPoint GetDefaultConfig(byte interfaceNumber)
        {
            byte net = (byte)(interfaceNumber - 1);
            return new EthernetPoint
            {
                InterfaceNumber = interfaceNumber,
                Name = $"LAN-{interfaceNumber}",
                IPAddress = BitConverter.ToUInt32(new byte[] { 192, 168, net, 10 }, 0),
                SubnetMask = BitConverter.ToUInt32(new byte[] { 255, 255, 255, 0 }, 0),
                GatewayIPAddress = BitConverter.ToUInt32(new byte[] { 192, 168, net, 1 }, 0),
            };
        }
    }
}
