/*
 * The Modbus server map of the device ("ModbusSvr", "ModbusSvr0/1"): which signals (TS, TI, TU) a
 * Modbus master can reach and at which address. The body is the CardData: three u16 counts (TS,
 * TI, TU), then the 10-byte CardDataElement records of the three lists in that order.
 */
using DeviceConfiguration.Sections;
using System.Linq;

namespace Configuration.Sections
{
    public class ModbusSvr : IBodySection
    {
        public uint Version { get; set; } = 1;

        public CardData CardData { get; set; } = new CardData();

        public ModbusSvr(uint version = 1)
        {
            Version = version;
        }

        public uint GetVersion()
        {
            return Version;
        }

        public DeviceConfiguration.CfgResultCode FromByteArray(uint version, byte[] bytes, int offset, int size)
        {
            Version = version;
            CardData = new CardData();
            return CardData.FromByteArray(bytes, offset, size);
        }

        public byte[] ToByteArray(uint version)
        {
            Version = version;
            return CardData.ToByteArray();
        }

        public CardDataElement GetTUElementByID(uint id)
        {
            return CardData.TUList.FirstOrDefault(r => r.UniqueSignalIdentifier == id);
        }

        public static ModbusSvr GetDefaultConfig(uint version = 1)
        {
            return new ModbusSvr(version) { CardData = CardData.GetDefaultConfig(version) };
        }
    }
}
