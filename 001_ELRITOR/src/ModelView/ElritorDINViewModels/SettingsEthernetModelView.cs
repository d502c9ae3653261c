/*
 * A WPF view model for the Ethernet settings page, reading and writing the shared device model
 * singleton. At construction it subscribes to model events. After a config parse it re-hooks the
 * interface's change notifications and rebuilds the SNTP interface choices. Before a validated
 * export it checks that independent ports use different subnets, and when the model asks other
 * pages to update it reads live network state from the device. Changes to group work mode,
 * interface count or connection type refresh reservation visibility, the LAN2 fixed-IP switch and
 * the SNTP list, and a command copies a port's live addresses into the configuration.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DeviceConfiguration.Sections;
using ELRITOR.Command;
using ELRITOR.Dialogs;
using ELRITOR.Model;
using ELRITOR.Model.ElritorDIN_Models;
using ELRITOR.Infrastructure.MemoryMaps.Func0x41.UserTypes;

namespace ELRITOR.ModelView.ElritorDINViewModels
{
	public class SettingsEthernetModelView : Notifier
	{
		/// <summary>
		/// Independent-port subnets are validated on export only when the model's connection type
		/// equals this value.
		/// </summary>
		const byte TypeConn2Rs2Tx = 3;
		/// <summary>
		/// Matches index 1 of GroupModList, the RSTP entry; in this mode LAN2 addresses cannot be
		/// fixed.
		/// </summary>
		const byte GroupModeRSTP = 1;

		public DeviceModel model => DeviceModel.GetInstans();
		public Ethernet Ethernet => model.Ethernet;
		public Configuration.Sections.Iec104Svr Iec104Svr => model.Iec104Svr;

		/// <summary>
		/// Visible only when InterfaceCount is exactly 1; a missing interface gives Collapsed.
		/// </summary>
		public Visibility ReservationVisibility => Ethernet?.EthernetInterface?.InterfaceCount == 1
			? Visibility.Visible
			: Visibility.Collapsed;

		/// <summary>
		/// True while no interface is loaded, so LAN2 is only blocked once RSTP mode is actually
		/// set.
		/// </summary>
		public bool IsLan2FixIpEnabled => Ethernet?.EthernetInterface == null ||
			Ethernet.EthernetInterface.GroupWorkMode != GroupModeRSTP;

		public NetInterfaces NetworkInterface { get; set; } = new NetInterfaces();

		public byte[] ListLongAdressCanal { get; } = { 1, 2 };

		public byte[] ListCommonAdressASDU { get; } = { 1, 2 };

		public byte[] ListLongCOT { get; } = { 1, 2 };

		public byte[] ListLongIOA { get; } = { 2, 3 };

		public string[] GroupModList { get; } = {
			"Независимая работа портов ethernet",
			"Резервирование RSTP",
			"Резервирование PRP",
			"Резервирование HSR"
		};

		public ICommand FixSettingsEthInterfaceCommand { get; set; }

		public ObservableCollection<TypeAndValue> SntpInterfaceList { get; } = new ObservableCollection<TypeAndValue>();
		public TypeAndValue SelectedMainSntpInterface
		{
			// A missing Sntp section reads as number 0, and an unknown number falls back to the
			// first list entry.
			get => FindSntpInterface(Ethernet?.Sntp?.MainServerInterfaceNumber ?? 0);
			set
			{
				// Ignoring null keeps the stored interface number when the selection is cleared.
				if (value == null || Ethernet?.Sntp == null)
					return;

				Ethernet.Sntp.MainServerInterfaceNumber = value.Value;
				NotifyPropertyChanged(nameof(SelectedMainSntpInterface));
			}
		}

		public TypeAndValue SelectedBackupSntpInterface
		{
			get => FindSntpInterface(Ethernet?.Sntp?.BackupServerInterfaceNumber ?? 0);
			set
			{
				if (value == null || Ethernet?.Sntp == null)
					return;

				Ethernet.Sntp.BackupServerInterfaceNumber = value.Value;
				NotifyPropertyChanged(nameof(SelectedBackupSntpInterface));
			}
		}
		private TypeAndValue FindSntpInterface(byte number)
		{
			// Example: entries 0, 1, 2 and number 5 give no match, so entry 0 is returned; an
			// empty list returns null.
			return SntpInterfaceList.FirstOrDefault(x => x.Value == number) ?? SntpInterfaceList.FirstOrDefault();
		}

		/// <summary>
		/// Entry 0 ("any") always comes first, then one entry per non-null point, named by the
		/// point or as LAN-n.
		/// </summary>
		private void RebuildSntpInterfaceList()
		{
			SntpInterfaceList.Clear();
			SntpInterfaceList.Add(new TypeAndValue { DisplayName = "Любой", Value = 0 });

			if (Ethernet?.EthernetInterface?.EthernetPoints != null)
			{
				foreach (EthernetPoint point in Ethernet.EthernetInterface.EthernetPoints)
				{
					if (point == null)
						continue;

					SntpInterfaceList.Add(new TypeAndValue
					{
						DisplayName = string.IsNullOrWhiteSpace(point.Name) ? $"LAN-{point.InterfaceNumber}" : point.Name,
						Value = point.InterfaceNumber
					});
				}
			}

			if (Ethernet?.Sntp != null)
			{
				// Because lookup falls back to the first entry, a differing Value means the number
				// is gone: stored 3 with points 1 and 2 finds entry 0, so 3 is reset to 0.
				if (FindSntpInterface(Ethernet.Sntp.MainServerInterfaceNumber)?.Value != Ethernet.Sntp.MainServerInterfaceNumber)
					Ethernet.Sntp.MainServerInterfaceNumber = 0;

				if (FindSntpInterface(Ethernet.Sntp.BackupServerInterfaceNumber)?.Value != Ethernet.Sntp.BackupServerInterfaceNumber)
					Ethernet.Sntp.BackupServerInterfaceNumber = 0;
			}

			// Selectors re-read their items here, after the list and stored numbers are settled.
			NotifyPropertyChanged(nameof(SelectedMainSntpInterface));
			NotifyPropertyChanged(nameof(SelectedBackupSntpInterface));
		}

		public SettingsEthernetModelView()
		{
			FixSettingsEthInterfaceCommand = new LambdaCommand(OnFixSettingsEthInterfaceCommandExecuted);

			model.ParseConfigComplete += Model_ParseConfigComplete;
			model.PrepareToExportConfig += Model_PrepareToExportConfig;
			model.NeedUpdateOtherPages += Model_NeedUpdateOtherPages;
			model.PropertyChanged += Model_PropertyChanged;
			// Hooks the current interface first, then fills the SNTP list from its points.
			SubscribeEthernetInterface();
			RebuildSntpInterfaceList();

		}

		private void Model_PrepareToExportConfig(bool isNeedValidate)
		{
			if (!isNeedValidate)
				return;

			ValidateIndependentSubnets();
		}

		private void ValidateIndependentSubnets()
		{
			if (model.TypeConnBaseValue != TypeConn2Rs2Tx)
				return;

			string error = Ethernet?.EthernetInterface?.GetIndependentPortsSameSubnetError();
			if (string.IsNullOrEmpty(error))
				return;

			// Flags the export as failed before showing the message.
			model.SetErrorByPrepareToExport();
			ErrorModalDialog.ShowErrorMessage(error);
		}

		private void SubscribeEthernetInterface()
		{
			if (Ethernet?.EthernetInterface == null)
				return;

			// Removing first keeps repeated calls, from the constructor and every parse, from
			// attaching the handler twice.
			Ethernet.EthernetInterface.PropertyChanged -= EthernetInterface_PropertyChanged;
			Ethernet.EthernetInterface.PropertyChanged += EthernetInterface_PropertyChanged;
		}

		private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName != nameof(DeviceModel.TypeConnBaseValue))
				return;

			NotifyReservationState();
		}

		private void EthernetInterface_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only these two properties affect reservation visibility and the LAN2 switch.
			if (e.PropertyName != nameof(EthernetInterface.GroupWorkMode) &&
				e.PropertyName != nameof(EthernetInterface.InterfaceCount))
				return;

			NotifyReservationState();
		}

		private void NotifyReservationState()
		{
			NotifyPropertyChanged(nameof(ReservationVisibility));
			NotifyPropertyChanged(nameof(IsLan2FixIpEnabled));
			// Rebuilt too, since the available points may have changed.
			RebuildSntpInterfaceList();
		}

		public void OnFixSettingsEthInterfaceCommandExecuted(object p)
		{
			// The view passes "1" or "2" as a string; any other parameter does nothing.
			switch (p as string)
			{
				case "1":
					if (Ethernet?.EthernetInterface?.Lan1Point != null)
					{
						Ethernet.EthernetInterface.Lan1Point.IPAddress = NetworkInterface.Ipaddres_1;
						Ethernet.EthernetInterface.Lan1Point.SubnetMask = NetworkInterface.Mask_1;
						Ethernet.EthernetInterface.Lan1Point.GatewayIPAddress = NetworkInterface.GateWay_1;
						Ethernet.EthernetInterface.Lan1Point.DHCPFlag = 0;
						Ethernet.EthernetInterface.Lan1Point.UpdateDataView();
					}
					break;
				case "2":
					// LAN2 is left unchanged in RSTP mode even if the command still fires.
					if (Ethernet?.EthernetInterface?.Lan2Point != null && IsLan2FixIpEnabled)
					{
						Ethernet.EthernetInterface.Lan2Point.IPAddress = NetworkInterface.Ipaddres_2;
						Ethernet.EthernetInterface.Lan2Point.SubnetMask = NetworkInterface.Mask_2;
						Ethernet.EthernetInterface.Lan2Point.GatewayIPAddress = NetworkInterface.GateWay_2;
						Ethernet.EthernetInterface.Lan2Point.DHCPFlag = 0;
						Ethernet.EthernetInterface.Lan2Point.UpdateDataView();
					}
					break;
			}
		}

		#region Обрабочики событий
		private void Model_NeedUpdateOtherPages()
		{
			if (!model.HasLiveConnection)
				return;

			// The device read runs on the calling thread; only the refresh of bound data is
			// marshalled to the UI thread, and its exceptions are logged, not rethrown.
			if (model.MMElritorDINDevice.GetStateNetInterfaces(NetworkInterface) == ModbusLib.MB_ErrorCodes.NO_ERROR)
			{
				try
				{
					Application.Current.Dispatcher.Invoke(() =>
					{
						NetworkInterface.UpdateData();
					});
				}
				catch (Exception ex)
				{
					model.Logger.Trace(ex);
				}
			}
		}
		private void Model_ParseConfigComplete()
		{
			SubscribeEthernetInterface();
			RebuildSntpInterfaceList();
			// A null name tells bindings that every property changed, since the parse may replace
			// the Ethernet sections.
			NotifyPropertyChanged(null);
		}
		#endregion
	}
}
