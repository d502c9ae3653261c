/*
 * Represents one Modbus client record: a common settings header followed by one record per device.
 * Reading takes the device count from the header, while writing derives it from DeviceClientList.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Configuration.Sections
{
    public class ClientModbus
    {
        public CommonSettingsClient CommonSettingsClient { get; set; } = new CommonSettingsClient();
        public ObservableCollection<DeviceClient> DeviceClientList { get; set; } = new ObservableCollection<DeviceClient>();

        /// <summary>
        /// Devices are appended without clearing DeviceClientList, so calling this on an instance
        /// that already has devices adds to them.
        /// </summary>
        public DeviceConfiguration.CfgResultCode FromByteArray(byte[] bytes, ref int offset, uint version = 1)
        {
            CommonSettingsClient.FromByteArray(bytes, ref offset);
            for (int i = 0; i < CommonSettingsClient.DeviceCount; i++)
            {
                var devClient = new DeviceClient();
                devClient.FromByteArray(bytes, ref offset, version);
                DeviceClientList.Add(devClient);
            }
            return DeviceConfiguration.CfgResultCode.SUCCESS;
        }

        public byte[] ToByteArray(uint version = 1)
        {
            // The count is cast to byte, so 256 devices would be written as a count of 0.
            var headeArr = CommonSettingsClient.ToByteArray((byte)DeviceClientList.Count);
            foreach (DeviceClient devClient in DeviceClientList)
            {
                headeArr = headeArr.Concat(devClient.ToByteArray(version)).ToArray();
            }
            return headeArr;
        }
    }
}
