/*
 * Common settings of one LAN as the Ethernet pages list them (sample rows built by the view
 * models; not part of the section bytes).
 */
using DeviceConfiguration.Utils;

namespace DeviceConfiguration.Sections
{
    public class CommonSetup : Notifier
    {
        public string NameInterface { get; set; } = "LAN1";
        public string IpAddress { get; set; } = "192.168.0.10";
        public string SubnetMask { get; set; } = "255.255.255.0";
        public string Gateway { get; set; } = "192.168.0.1";
        public bool IsDhcp { get; set; }
        public string Description { get; set; } = "";
        public string Port { get; set; } = "502";
        public bool IsEnabled { get; set; } = true;

        public CommonSetup()
        {
        }

        public CommonSetup(string nameInterface, string ipAddress, string subnetMask, string gateway, bool isDhcp, string description, string port, bool isEnabled)
        {
            NameInterface = nameInterface;
            IpAddress = ipAddress;
            SubnetMask = subnetMask;
            Gateway = gateway;
            IsDhcp = isDhcp;
            Description = description;
            Port = port;
            IsEnabled = isEnabled;
        }
    }
}
