/*
 * What the device search works with: the serial and Ethernet search settings (kept in the
 * registry as XAML), the search state, and the devices found. Two found devices are the same
 * device when kind, identifier, serial number and link are equal.
 */
using System;
using System.IO.Ports;

namespace ELRITOR.Model
{
    public enum EventSearch
    {
        SearchingDevices,
        SearchingDevicesFound,
        SearchingDevicesNotFound
    }

    /// <summary>
    /// Serial settings of the search; the COM port is one of the PC's ports or the "all ports" entry.
    /// </summary>
    public class ConnectionParam : Notifier
    {
        private string portName = "";
        private int baudrate = 115200;
        private Parity parity = Parity.None;
        private StopBits stopBits = StopBits.One;

        public string PortName { get => portName; set { portName = value; NotifyPropertyChanged(); } }
        public int Baudrate { get => baudrate; set { baudrate = value; NotifyPropertyChanged(); } }
        public Parity Parity { get => parity; set { parity = value; NotifyPropertyChanged(); } }
        public StopBits StopBits { get => stopBits; set { stopBits = value; NotifyPropertyChanged(); } }

        public override string ToString() => $"{PortName} {Baudrate} {Parity} {StopBits}";
    }

    /// <summary>
    /// Ethernet settings of the search: the first address and how many addresses follow it.
    /// </summary>
    public class EthParam : Notifier
    {
        private byte ipAddress_0 = 192;
        private byte ipAddress_1 = 168;
        private byte ipAddress_2 = 1;
        private byte ipAddress_3 = 1;
        private int maxCntAddress = 10;

        public byte IpAddress_0 { get => ipAddress_0; set { ipAddress_0 = value; NotifyPropertyChanged(); } }
        public byte IpAddress_1 { get => ipAddress_1; set { ipAddress_1 = value; NotifyPropertyChanged(); } }
        public byte IpAddress_2 { get => ipAddress_2; set { ipAddress_2 = value; NotifyPropertyChanged(); } }
        public byte IpAddress_3 { get => ipAddress_3; set { ipAddress_3 = value; NotifyPropertyChanged(); } }
        public int MaxCntAddress { get => maxCntAddress; set { maxCntAddress = value; NotifyPropertyChanged(); } }
    }

    public abstract class SearchedDevices
    {
        protected SearchedDevices(ushort id, int serialNum, string name)
        {
            Id = id;
            SerialNum = serialNum;
            Name = name;
        }

        /// <summary>
        /// Device identifier register: 0x8200 ELRITOR, 0x8201 extension module, 0x24 ElritorDIN.
        /// </summary>
        public ushort Id { get; }
        public int SerialNum { get; }
        public string Name { get; }

        /// <summary>
        /// How the PC reaches the device, as shown in the list.
        /// </summary>
        public abstract string Link { get; }

        public override bool Equals(object obj)
        {
            return obj is SearchedDevices other && other.GetType() == GetType()
                && other.Id == Id && other.SerialNum == SerialNum && other.Link == Link;
        }

        public override int GetHashCode() => HashCode.Combine(GetType(), Id, SerialNum, Link);

        public override string ToString() => $"{Name} №{SerialNum} ({Link})";
    }

    public class USBDevice : SearchedDevices
    {
        public USBDevice(ushort id, int serialNum, string portName, string name) : base(id, serialNum, name)
        {
            PortName = portName;
        }

        public string PortName { get; }
        public override string Link => "USB " + PortName;
    }

    public class RS485Device : SearchedDevices
    {
        public RS485Device(ushort id, int serialNum, byte address, string portName, int baudrate, Parity parity, StopBits stopBits, string name) : base(id, serialNum, name)
        {
            Address = address;
            PortName = portName;
            Baudrate = baudrate;
            Parity = parity;
            StopBits = stopBits;
        }

        public byte Address { get; }
        public string PortName { get; }
        public int Baudrate { get; }
        public Parity Parity { get; }
        public StopBits StopBits { get; }
        public override string Link => $"RS-485 {PortName}, адрес {Address}";
    }

    public class EthernetDevice : SearchedDevices
    {
        public EthernetDevice(ushort id, int serialNum, string ipAddress, string name) : base(id, serialNum, name)
        {
            IpAddress = ipAddress;
        }

        public string IpAddress { get; }
        public override string Link => "Ethernet " + IpAddress;
    }
}
