/*
 * Backs the Ethernet settings page by exposing the device model's Ethernet, 4G and IEC 104
 * sections, plus the selection lists, polling-channel commands and live interface data bound to
 * that page. The constructor subscribes to three model events. Before export, static addresses are
 * checked for being private, and on devices that are not 2Tx2Sfp the interface count is clamped
 * and port masks are reassigned. After a config parse, every binding is refreshed. On an update
 * request, the device's live interface state is read into NetworkInterface. UpdateListModes and
 * UpdateListInterfaces must be called from outside when the device type or the LAN set changes,
 * and UpdateListModes can lower InterfaceCount.
 */
using Configuration.Sections;
using DeviceConfiguration.Sections;
using ELRITOR.Command;
using ELRITOR.Dialogs;
using ELRITOR.Infrastructure.MemoryMaps.Func0x41.UserTypes;
using ELRITOR.Model;
using ELRITOR.Model.HibiscusModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Input;

namespace ELRITOR.ModelView.ElritorViewModels
{

    public class SettingsEthernetModelView : Notifier
    {
        /// <summary>
        /// Re-fetched through GetInstans on every access rather than cached, so every property
        /// below follows whatever instance that call returns.
        /// </summary>
        public DeviceModel model => DeviceModel.GetInstans();

        public Ethernet Ethernet => model.Ethernet;

        public Settings4G Settings4G => model.Settings4G;

        /// <summary>
        /// Null when Ethernet is null; only the add command's can-execute predicate checks for
        /// that.
        /// </summary>
        public ObservableCollection<PollingChannel> PollingChannels => Ethernet?.PollChannel;

        public Iec104Svr Iec104Svr => model.Iec104Svr;

        public void UpdateListInterfaces()
        {
            // Notifies first so bound lists reload, then calls the getter again to collect the
            // interface numbers currently offered.
            NotifyPropertyChanged(nameof(ListInterfaces));

            var hashInterfaceNumbers = ListInterfaces.Select(x => x.Value).ToHashSet();
            foreach (var interf in Ethernet.PollChannel)
            {
                // A channel that points to an interface no longer offered is reset to 1 (LAN-1).
                // For example, channel interface 3 after the config drops to two points, or 128
                // when the GSM module is absent.
                if (!hashInterfaceNumbers.Contains(interf.EthernetInterfaceNumber))
                {
                    interf.EthernetInterfaceNumber = 1;
                }
                interf.UpdateData();
            }
        }

        public void UpdateListModes()
        {
            // This is the same test as the private Is2Tx2SfpDevice property: the third FCandC
            // setting equal to 4.
            bool is2Tx2SfpDevice = model.FCandCModel.FCandCSettingsList[2].Value == 4;
            Ethernet.EthernetInterface.Is2Tx2SfpDevice = is2Tx2SfpDevice;
            if (is2Tx2SfpDevice)
            {
                Modes = new List<TypeAndValue<byte>>()
                {
                    new TypeAndValue<byte>{DisplayName = "1xLAN", Value = 0},
                    new TypeAndValue<byte>{DisplayName = "2xLAN", Value = 1},
                    new TypeAndValue<byte>{DisplayName = "3xLAN", Value = 2},
                    new TypeAndValue<byte>{DisplayName = "4xLAN", Value = 3}
                };
            }
            else
            {
                Modes = new List<TypeAndValue<byte>>()
                {

                new TypeAndValue<byte>{DisplayName = "1xLAN", Value = 0},
                new TypeAndValue<byte>{DisplayName = "2xLAN", Value = 1}
                };

                // Non-2Tx2Sfp devices only offer mode values 0 and 1, so a stored 2 or 3 is
                // lowered to 1 (2xLAN) to stay inside the list.
                if (Ethernet.EthernetInterface.InterfaceCount > 1)
                {
                    Ethernet.EthernetInterface.InterfaceCount = 1;
                }
            }
            // Modes is a plain auto-property, so the change must be announced by hand.
            NotifyPropertyChanged(nameof(Modes));

            // Runs after any clamp so the interface count it works from is already final.
            Ethernet.EthernetInterface.UpdateCountInterfaces();
        }

        /// <summary>
        /// Built fresh on each get, with one entry per EthernetPoint numbered from 1. For example,
        /// three points give LAN-1..LAN-3 with values 1..3. A SIM entry with value 128 is appended
        /// only when GsmModule equals 1.
        /// </summary>
        public List<TypeAndValue> ListInterfaces
        {
            get
            {
                var retVal = new List<TypeAndValue>();

                byte index = 1;
                foreach (var point in Ethernet.EthernetInterface.EthernetPoints)
                {
                    retVal.Add(new TypeAndValue { DisplayName = $"LAN-{index}", Value = index });
                    index++;
                }

                if (model.DevInfo.GsmModule == 1)
                {
                    retVal.Add(new TypeAndValue { DisplayName = "SIM", Value = 128 });
                }

                return retVal;
            }
        }

        public List<TypeAndValue<uint>> MobileTypeList { get; } = new List<TypeAndValue<uint>>()
        {
            new TypeAndValue<uint>{DisplayName = "Нет", Value = 0},
            new TypeAndValue<uint>{DisplayName = "2g-4g", Value = 3}
        };

        public NetInterfaces NetworkInterface { get; set; } = new NetInterfaces();


        /// <summary>
        /// Fixed choice lists: 1 or 2 for the first three, 2 or 3 for ListLongIOA.
        /// </summary>
        public byte[] ListLongAdressCanal { get; } = new byte[2] { 1, 2 };
        public byte[] ListCommonAdressASDU { get; } = new byte[2] { 1, 2 };
        public byte[] ListLongCOT { get; } = new byte[2] { 1, 2 };
        public byte[] ListLongIOA { get; } = new byte[2] { 2, 3 };



        /// <summary>
        /// Only the add command has a can-execute predicate; delete and fix are always enabled.
        /// </summary>
        public SettingsEthernetModelView()
        {
            AddNewAskCanalCommand = new LambdaCommand(OnAddNewAskCanalCommandExecuted, CanAddNewAskCanalCommandExecuted);
            DeleteAskChannelCommand = new LambdaCommand(OnDeleteAskChannelCommandExecuted);
            FixSettingsEthInterfaceCommand = new LambdaCommand(OnFixSettingsEthInterfaceCommandExecuted);

            model.PrepareToExportConfig += Model_PrepareToExportConfig; ;
            model.ParseConfigComplete += Model_ParseConfigComplete;
            model.NeedUpdateOtherPages += Model_NeedUpdateOtherPages;
        }

        //Для автоматической установки портов
        private bool Is2Tx2SfpDevice => model.FCandCModel.FCandCSettingsList[2].Value == 4;

        /// <summary>
        /// Validation runs first even on 2Tx2Sfp devices. Those devices then return with count and
        /// ports left as set. Other devices get a count of at most 1 and recomputed ports. A
        /// validation failure does not stop the port step.
        /// </summary>
        private void Model_PrepareToExportConfig(bool isNeedValidate)
        {
            var eth = Ethernet?.EthernetInterface;
            if (eth == null) return;

            if (isNeedValidate)
            {
                ValidatePrivateIpAddresses(eth);
            }

            if (Is2Tx2SfpDevice)
            {
                return;
            }

            if (eth.InterfaceCount > 1)
            {
                eth.InterfaceCount = 1; //0 = 1 LAN, 1 = 2 LAN,
            }

            ApplyAutoPickedPortsForNon2Tx2Sfp(eth);
        }

        private void ValidatePrivateIpAddresses(EthernetInterface eth)
        {
            var errors = new StringBuilder();
            // InterfaceCount is zero-based (0 = 1 LAN), so +1 gives the last LAN number, and +2
            // reaches one more point when IsServ2Enabled. For example, count 1 with Serv2 checks
            // interface numbers 1..3.
            int serviceInterface = eth.IsServ2Enabled ? eth.InterfaceCount + 2 : eth.InterfaceCount + 1;
            foreach (var point in eth.EthernetPoints)
            {
                // Only points numbered within that range with DHCPFlag 0 (static) are checked.
                if (point == null || point.InterfaceNumber == 0 || point.InterfaceNumber > serviceInterface
                    || point.DHCPFlag != 0)
                    continue;

                string lanName = string.IsNullOrWhiteSpace(point.Name)
                    ? $"LAN-{point.InterfaceNumber}"
                    : point.Name;

                AppendIfPublic(errors, lanName + ", IP-адрес", point.IPAddress);
                AppendIfPublic(errors, lanName + ", шлюз", point.GatewayIPAddress);
            }
            // Polling-channel client addresses are checked regardless of any point's DHCP setting.
            if (Ethernet?.PollChannel != null)
            {
                foreach (var channel in Ethernet.PollChannel)
                {
                    string channelName = string.IsNullOrWhiteSpace(channel.ChannelPollName)
                        ? $"Канал {channel.ChannelNumber}"
                        : channel.ChannelPollName;
                    AppendIfPublic(errors,
                        channelName + ", IP-адрес клиента",
                        channel.ClientIpAddress);
                }
            }

            if (Settings4G != null)
            {
                AppendIfPublic(errors, "IP SIM-карты", Settings4G.IpStaticSim);
            }

            // All offending addresses are gathered into one message. The error is flagged on the
            // model only when at least one was found.
            if (errors.Length == 0)
                return;

            model.SetErrorByPrepareToExport();
            ErrorModalDialog.ShowErrorMessage(
                "Нельзя назначать публичные IP-адреса.\n" +
                "Допускаются только частные IPv4-адреса диапазонов " +
                "10.0.0.0/8, 172.16.0.0/12 и 192.168.0.0/16.\n\n" +
                errors);
        }

        /// <summary>
        /// Zero is treated as unset and never reported; any other address is listed unless
        /// IsPrivateIpv4 accepts it.
        /// </summary>
        private static void AppendIfPublic(StringBuilder errors, string title, uint address)
        {
            if (address == 0 || Helpers.IpValidator.IsPrivateIpv4(address))
                return;

            errors.AppendLine($"{title}: {Helpers.IpValidator.FormatIpv4(address)}");
        }

        /// <summary>
        /// All four points have their port masks cleared first, so LANs not used by the chosen mode
        /// carry no ports. Then only the active ones are set.
        /// </summary>
        private void ApplyAutoPickedPortsForNon2Tx2Sfp(EthernetInterface eth)
        {
            var p1 = eth.Lan1Point;
            var p2 = eth.Lan2Point;
            var p3 = eth.Lan3Point;
            var p4 = eth.Lan4Point;

            ResetPickedPorts(p1);
            ResetPickedPorts(p2);
            ResetPickedPorts(p3);
            ResetPickedPorts(p4);

            switch (eth.InterfaceCount)
            {
                case 0: // 1 LAN
                    if (p1 == null) return;

                    byte gwm = p1.GroupWorkMode;
                    bool redundant = gwm == GroupModePRP || gwm == GroupModeHSR;
                    // Masks have one bit per port, per the constant comments. So 17 = 1 + 16
                    // selects Port1 and Port5 for PRP or HSR, and 9 = 1 + 8 selects Port1 and
                    // Port4 otherwise.
                    p1.PickedPorts = redundant ? PortsLan1PrpOrHsr1Lan : PortsLan1IndependentOrRstp1Lan;
                    break;

                case 1: // 2 LAN
                    if (p1 != null)
                    {
                        // In 2-LAN mode both points are forced to independent regardless of what
                        // group mode was set.
                        p1.GroupWorkMode = GroupModeIndependent;
                        p1.PickedPorts = PortsLan1Independent2Lan;
                    }
                    if (p2 != null)
                    {
                        p2.GroupWorkMode = GroupModeIndependent;
                        p2.PickedPorts = PortsLan2Independent2Lan;
                    }
                    break;

                // A count above 1 is set to 1 and the method re-runs, landing in case 1. The
                // recursion ends because the count is now 1. The export handler already clamps, so
                // this only matters for other callers.
                default:
                    eth.InterfaceCount = 1;
                    ApplyAutoPickedPortsForNon2Tx2Sfp(eth);
                    break;
            }

            // Views are refreshed after both the reset and the assignment, including for points
            // that ended with no ports.
            p1?.UpdateDataView();
            p2?.UpdateDataView();
            p3?.UpdateDataView();
            p4?.UpdateDataView();
        }

        private void ResetPickedPorts(EthernetPoint point)
        {
            if (point == null)
                return;

            point.PickedPorts = 0;
        }

        /// <summary>
        /// Values 0..3 line up with the positions of "Нет", "RSTP", "PRP", "HSR" in GroupModList.
        /// </summary>
        private const byte GroupModeIndependent = 0;
        private const byte GroupModeRSTP = 1;
        private const byte GroupModePRP = 2;
        private const byte GroupModeHSR = 3;

        /// <summary>
        /// Bit 0 is Port1, so 8 (bit 3) is Port4.
        /// </summary>
        private const ushort PortsLan1Independent2Lan = 1; //Port1
        private const ushort PortsLan2Independent2Lan = 8; //Port4
        private const ushort PortsLan1IndependentOrRstp1Lan = 9; //Port1, Port4
        private const ushort PortsLan1PrpOrHsr1Lan = 17; //Port1, Port5

        /// <summary>
        /// Skipped when offline. The UI refresh is dispatched only when the Modbus read returned
        /// NO_ERROR. Any exception from the dispatch is logged through Trace and not rethrown.
        /// </summary>
        private void Model_NeedUpdateOtherPages()
        {
            if (model.IsOffline)
                return;

            if (model.MMHibiscus.GetStateNetInterfaces(NetworkInterface) == ModbusLib.MB_ErrorCodes.NO_ERROR)
            {
                try
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(() => NetworkInterface.UpdateData());
                }
                catch (Exception ex)
                {
                    model.Logger.Trace(ex);
                }
            }
        }


        private void Model_ParseConfigComplete()
        {
            // A null property name raises change notification for every property, so all bindings
            // re-read the freshly parsed config.
            NotifyPropertyChanged(null);
        }

        public void OnAddNewAskCanalCommandExecuted(object p)
        {
            if (PollingChannels.Count < 16)
            {
                // The next number is the last channel's number plus one, not the count plus one.
                // For example, after deleting channel 2 from 1, 2, 3, the next channel is 4.
                var newChannelNumber = PollingChannels.Count == 0 ? (byte)1 : (byte)(PollingChannels[PollingChannels.Count - 1].ChannelNumber + 1);
                PollingChannels.Add(new PollingChannel
                {
                    ChannelNumber = newChannelNumber,
                    ChannelPollName = "Канал - " + newChannelNumber,
                    TcpPort = 502

                });

            }
            else
            {
                ErrorModalDialog.ShowErrorMessage("Максимально допустимое\nколличество каналов опроса - 16");
            }

        }
        /// <summary>
        /// Stays enabled at exactly 16 channels. In that case the execute handler shows the limit
        /// message instead of adding.
        /// </summary>
        public bool CanAddNewAskCanalCommandExecuted(object p)
        {

            if (PollingChannels == null || PollingChannels.Count > 16) return false;

            return true;

        }
        public ICommand AddNewAskCanalCommand { get; set; }

        /// <summary>
        /// The parameter is the LAN number as a string from "1" to "4". That point takes the
        /// device's live IP, mask and gateway, and is switched to static by setting DHCPFlag to 0
        /// so the copied values are the ones used. Any other value, or a LAN with no point in the
        /// config, does nothing.
        /// </summary>
        public void OnFixSettingsEthInterfaceCommandExecuted(object p)
        {
            if (p is String num)
            {
                switch (num)
                {
                    case ("1"):
                        if (Ethernet?.EthernetInterface?.Lan1Point == null) break;
                        Ethernet.EthernetInterface.Lan1Point.IPAddress = NetworkInterface.Ipaddres_1;
                        Ethernet.EthernetInterface.Lan1Point.SubnetMask = NetworkInterface.Mask_1;
                        Ethernet.EthernetInterface.Lan1Point.GatewayIPAddress = NetworkInterface.GateWay_1;
                        Ethernet.EthernetInterface.Lan1Point.DHCPFlag = 0;
                        Ethernet.EthernetInterface.Lan1Point.UpdateDataView();
                        break;

                    case ("2"):
                        if (Ethernet?.EthernetInterface?.Lan2Point == null) break;
                        Ethernet.EthernetInterface.Lan2Point.IPAddress = NetworkInterface.Ipaddres_2;
                        Ethernet.EthernetInterface.Lan2Point.SubnetMask = NetworkInterface.Mask_2;
                        Ethernet.EthernetInterface.Lan2Point.GatewayIPAddress = NetworkInterface.GateWay_2;
                        Ethernet.EthernetInterface.Lan2Point.DHCPFlag = 0;
                        Ethernet.EthernetInterface.Lan2Point.UpdateDataView();
                        break;
                    case ("3"):
                        if (Ethernet?.EthernetInterface?.Lan3Point == null) break;
                        Ethernet.EthernetInterface.Lan3Point.IPAddress = NetworkInterface.Ipaddres_3;
                        Ethernet.EthernetInterface.Lan3Point.SubnetMask = NetworkInterface.Mask_3;
                        Ethernet.EthernetInterface.Lan3Point.GatewayIPAddress = NetworkInterface.GateWay_3;
                        Ethernet.EthernetInterface.Lan3Point.DHCPFlag = 0;
                        Ethernet.EthernetInterface.Lan3Point.UpdateDataView();
                        break;


                    case ("4"):
                        if (Ethernet?.EthernetInterface?.Lan4Point == null) break;
                        Ethernet.EthernetInterface.Lan4Point.IPAddress = NetworkInterface.Ipaddres_4;
                        Ethernet.EthernetInterface.Lan4Point.SubnetMask = NetworkInterface.Mask_4;
                        Ethernet.EthernetInterface.Lan4Point.GatewayIPAddress = NetworkInterface.GateWay_4;
                        Ethernet.EthernetInterface.Lan4Point.DHCPFlag = 0;
                        Ethernet.EthernetInterface.Lan4Point.UpdateDataView();
                        break;

                }
            }

        }
        public ICommand FixSettingsEthInterfaceCommand { get; set; }

        public List<String> GroupModList
        {
            get
            {
                var list = new List<String>() { "Нет", "RSTP", "PRP" };

                // HSR is offered only when the CM firmware version is at least 2.0.16, so older
                // firmware sees three group modes.
                if (Helpers.FirmwareVersionChecker.IsVersionGreaterOrEqual(model.Version_CM, new global::Infrastructure.MemoryMaps.Func0x41.VersionPo(2, 0, 16, "")))
                    list.Add("HSR");

                return list;
            }
        }


        /// <summary>
        /// A parameter that is not a PollingChannel becomes null, and Remove then finds nothing and
        /// leaves the collection unchanged.
        /// </summary>
        public void OnDeleteAskChannelCommandExecuted(object p) => PollingChannels.Remove(p as PollingChannel);
        public ICommand DeleteAskChannelCommand { get; set; }

        /// <summary>
        /// Starts with all four modes until UpdateListModes replaces the list for the current
        /// device type.
        /// </summary>
        public List<TypeAndValue<byte>> Modes { get; set; } = new List<TypeAndValue<byte>>()
        {
            new TypeAndValue<byte>{DisplayName = "1xLAN", Value = 0},
            new TypeAndValue<byte>{DisplayName = "2xLAN", Value = 1},
            new TypeAndValue<byte>{DisplayName = "3xLAN", Value = 2},
            new TypeAndValue<byte>{DisplayName = "4xLAN", Value = 3}
        };

    }

}
