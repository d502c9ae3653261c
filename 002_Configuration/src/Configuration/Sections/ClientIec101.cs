/*
 * Reads and writes one IEC 101 client block: a common settings header followed by its device
 * client records, laid out back to back. Reading moves the shared ref offset, so the caller's
 * offset ends just past the last device.
 */
using DeviceConfiguration;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Configuration.Sections
{
    public class ClientIec101 
    {
        public CfgResultCode FromByteArray(byte[] bytes, ref int offset, uint version = 1)
        {
            DeviceClients.Clear();          
            CommonSettingsClient101.FromByteArray(bytes, offset, 1);
            // The header is parsed with offset passed by value, so offset is advanced here by the
            // header's own length field at offset + 4.
            offset += BitConverter.ToUInt16(bytes, offset + 4);            
            for (int i = 0; i < CommonSettingsClient101.DeviceCount; i++)
            {
                DeviceClient101 client = new DeviceClient101();
                client.FromByteArray(bytes, ref offset, version);
                DeviceClients.Add(client);
            }            
            return CfgResultCode.SUCCESS;
        }

        public byte[] ToByteArray(uint version = 1)
        {           
            // The header's device count comes from DeviceClients.Count, not the stored
            // DeviceCount, and is written as a single byte.
            byte[] result = CommonSettingsClient101.ToByteArray((byte)DeviceClients.Count, 1);
            foreach (var client in DeviceClients)
            {
                result = result.Concat(client.ToByteArray(version)).ToArray();
            }            
            return result;
        }
        public CommonSettingsClient101 CommonSettingsClient101 { get; set; } = new CommonSettingsClient101();
        public ObservableCollection<DeviceClient101> DeviceClients { get; set; } = new ObservableCollection<DeviceClient101>();


    }
}
