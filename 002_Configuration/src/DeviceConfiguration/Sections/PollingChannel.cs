/*
 * One polling channel of the Ethernet section: a TCP link on which the device serves (or polls)
 * a protocol. Record: ChannelNumber u8, ApplicationProtocolCode u8, ModuleInstanceNumber u8,
 * EthernetInterfaceNumber u8, TcpPort u16, ClientIpAddress u32 (0 = any client), TimeSyncFlag u8
 * (1 = the channel is a time source), then the name ended by a null.
 */
using DeviceConfiguration.Utils;
using System;
using System.Collections.ObjectModel;
using System.Text;

namespace DeviceConfiguration.Sections
{
    public class PollingChannel : Notifier
    {
        private const int HeaderLength = 11;

        public byte ChannelNumber { get; set; }
        public byte ApplicationProtocolCode { get; set; }
        public byte ModuleInstanceNumber { get; set; }
        public byte EthernetInterfaceNumber { get; set; } = 1;
        public ushort TcpPort { get; set; }
        public uint ClientIpAddress { get; set; }
        public byte TimeSyncFlag { get; set; }
        public string ChannelPollName { get; set; } = "";

        public int FullLength => HeaderLength + Encoding.UTF8.GetByteCount(ChannelPollName + '\0');

        public void UpdateData()
        {
            NotifyPropertyChanged(null);
        }

        public static PollingChannel FromByteArray(byte[] bytes, int offset)
        {
            int len = ArrayHelper.CalculateStringLength(bytes, offset + HeaderLength);
            return new PollingChannel
            {
                ChannelNumber = bytes[offset],
                ApplicationProtocolCode = bytes[offset + 1],
                ModuleInstanceNumber = bytes[offset + 2],
                EthernetInterfaceNumber = bytes[offset + 3],
                TcpPort = BitConverter.ToUInt16(bytes, offset + 4),
                ClientIpAddress = BitConverter.ToUInt32(bytes, offset + 6),
                TimeSyncFlag = bytes[offset + 10],
                ChannelPollName = Encoding.UTF8.GetString(bytes, offset + HeaderLength, len),
            };
        }

        public byte[] ToByteArray()
        {
            byte[] bytes = new byte[FullLength];
            bytes[0] = ChannelNumber;
            bytes[1] = ApplicationProtocolCode;
            bytes[2] = ModuleInstanceNumber;
            bytes[3] = EthernetInterfaceNumber;
            Array.Copy(BitConverter.GetBytes(TcpPort), 0, bytes, 4, 2);
            Array.Copy(BitConverter.GetBytes(ClientIpAddress), 0, bytes, 6, 4);
            bytes[10] = TimeSyncFlag;
            Encoding.UTF8.GetBytes(ChannelPollName).CopyTo(bytes, HeaderLength);
            return bytes;
        }

        /// <summary>
        /// One channel, number 1, on port 502.
        /// </summary>
        public static ObservableCollection<PollingChannel> GetDefaultConfig(uint version = 1)
        {
            return new ObservableCollection<PollingChannel>
            {
                new PollingChannel { ChannelNumber = 1, ChannelPollName = "Канал - 1", TcpPort = 502 }
            };
        }
    }
}
