/*
 * Pairs a device's settings header with its card data and keeps their order in the byte stream.
 * The header comes first, and its MemoryMapElementCount tells CardDataDevice how many element
 * records follow. When writing, that count is taken from the element list itself, cast to ushort.
 */
using System;
using System.Linq;

namespace Configuration.Sections
{
    public class DeviceClient
    {
        public SettingsDeviceConfig SettingsDevice { get; set; } = new SettingsDeviceConfig();
        public CardDataDevice CardData { get; set; } = new CardDataDevice();

        public DeviceClient()
        {
        }

        public int GetFullLength(uint version = 1)
        {
            return SettingsDevice.GetFullLength(version) + CardData.GetFullLength(version);
        }

        public DeviceConfiguration.CfgResultCode FromByteArray(byte[] bytes, ref int offset, uint version = 1)
        { 
            SettingsDevice.FromByteArray(bytes, ref offset, version);
            CardData.FromByteArray(bytes, ref offset, SettingsDevice.MemoryMapElementCount, version);
            return DeviceConfiguration.CfgResultCode.SUCCESS;
        }

        public byte[] ToByteArray(uint version = 1)
        {
            var headArr = SettingsDevice.ToByteArray((ushort)CardData.ElementCardDataList.Count, version);
            return headArr.Concat(CardData.ToByteArray(version)).ToArray();
        }
    }
}
