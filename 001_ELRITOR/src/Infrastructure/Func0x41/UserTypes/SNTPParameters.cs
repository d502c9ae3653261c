/*
 * Holds SNTP settings as bindable properties and converts them to and from a 17-byte big-endian
 * block: an enable byte, a timeout, then two address and port pairs. Each setter ignores equal
 * values; otherwise it stores the value, raises a property notification and invokes
 * AnyOptionChanged.
 */
using ELRITOR.Model;
using ModbusLib;
using ModbusLib.Utility;
using System;
using System.Linq;
using System.Text;

namespace ELRITOR.Infrastructure.Func0x41.UserTypes
{
    public class SNTPParameters : Notifier, IParam
    {
        /// <summary>
        /// Invoked after PropertyChanged on every actual change, so one subscriber can react to any
        /// option without tracking property names.
        /// </summary>
        public Action AnyOptionChanged;

        private byte enabled;
        public byte Enabled { get => enabled; set { if (value == enabled) return; enabled = value; NotifyPropertyChanged(); AnyOptionChanged?.Invoke(); } }

        private uint timeout;
        public uint Timeout { get => timeout; set { if (value == timeout) return; timeout = value; NotifyPropertyChanged(); AnyOptionChanged?.Invoke(); } }

        private uint ipAddress1;
        public uint IPAddress1 { get => ipAddress1; set { if (value == ipAddress1) return; ipAddress1 = value; NotifyPropertyChanged(); AnyOptionChanged?.Invoke(); } }

        private ushort port1;
        public ushort Port1 { get => port1; set { if (value == port1) return; port1 = value; NotifyPropertyChanged(); AnyOptionChanged?.Invoke(); } }

        private uint ipAddress2;
        public uint IPAddress2 { get => ipAddress2; set { if (value == ipAddress2) return; ipAddress2 = value; NotifyPropertyChanged(); AnyOptionChanged?.Invoke(); } }

        private ushort port2;
        public ushort Port2 { get => port2; set { if (value == port2) return; port2 = value; NotifyPropertyChanged(); AnyOptionChanged?.Invoke(); } }


        /// <summary>
        /// Each field is set through its property, so one call can fire up to six notifications
        /// plus AnyOptionChanged, and fields that already match fire nothing. Offsets are 0, 1, 5,
        /// 9, 11 and 15, and the last port ends at offset+16.
        /// </summary>
        public void FromByteArray(byte[] bytes, int offset)
        {
            Enabled = bytes[offset];
            Timeout = ModbusConvert.ToUInt32(bytes, offset + 1);
            IPAddress1 = ModbusConvert.ToUInt32(bytes, offset + 5);
            Port1 = ModbusConvert.ToUInt16(bytes, offset + 9);
            IPAddress2 = ModbusConvert.ToUInt32(bytes, offset + 11);
            Port2 = ModbusConvert.ToUInt16(bytes, offset + 15);
            
        }
        public byte[] ToByteArray()
        {
            return new byte[] { Enabled }
                .Concat(BitConverter.GetBytes(Timeout).Reverse())
                .Concat(BitConverter.GetBytes(IPAddress1).Reverse())
                .Concat(BitConverter.GetBytes(Port1).Reverse())
                .Concat(BitConverter.GetBytes(IPAddress2).Reverse())
                .Concat(BitConverter.GetBytes(Port2).Reverse())
                .ToArray();
        }

        /// <summary>
        /// Passes a null name, which by the INotifyPropertyChanged convention signals that all
        /// properties may have changed. AnyOptionChanged is not invoked here.
        /// </summary>
        public void UpdateData()
        {
            NotifyPropertyChanged(null);
        }
    }
}
