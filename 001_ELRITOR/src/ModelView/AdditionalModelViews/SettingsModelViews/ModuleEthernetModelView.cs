/*
 * Exposes the Ethernet settings screen's data. The Ethernet interface, polling channels, SNTP and
 * IEC-104 server sections are read through from the shared DeviceModel instance. The LAN setups
 * and ask channels are local sample collections filled in the constructor. Two commands add and
 * remove polling channels, capped at 16. When the model finishes parsing a configuration, every
 * binding is refreshed so the view shows the new sections.
 */
using DeviceConfiguration.Sections;
using ELRITOR.Command;
using ELRITOR.Dialogs;
using ELRITOR.Model;
using ELRITOR.Model.AdditionalModels;
using ELRITOR.Model.AdditionalModels.SettingsModels;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace ELRITOR.ModelView.AdditionalModelViews.SettingsModelViews
{
    public class ModuleEthernetModelView : Notifier
    {
        private ObservableCollection<AskCanals>? askCanals;


        private string[] modes = new[] { "1xLAN", "2xLAN" };
        /// <summary>
        /// The default must be one of the entries in modes, or a selector bound to Mode and Modes
        /// shows no selected item.
        /// </summary>
        private string mode = "2xLAN";

        private ObservableCollection<CommonSetup>? commonSettingLans;

        /// <summary>
        /// Every pass-through property below reads through this accessor on each get, so nothing
        /// here holds its own copy of the sections that would need updating after a new
        /// configuration arrives.
        /// </summary>
        private DeviceModel model => DeviceModel.GetInstans();
        public Ethernet Ethernet0 { get => model.Ethernet0; }
        public DeviceConfiguration.Sections.EthernetInterface EthernetInterface { get => Ethernet0.EthernetInterface; }
        public ObservableCollection<PollingChannel> PollingChannels { get => Ethernet0.PollChannel; }
        public DeviceConfiguration.Sections.Sntp Sntp { get => Ethernet0.Sntp; }
        public Configuration.Sections.Iec104Svr Iec104Svr { get => model.Iec104Svr0; }
        public ObservableCollection<AskCanals> AskCanals
        {
            get => askCanals;
            set
            {
                askCanals = value;
                NotifyPropertyChanged(nameof(AskCanals));
            }
        }

        public ObservableCollection<CommonSetup> CommonSettingLans
        {

            get => commonSettingLans;
            set
            {
                commonSettingLans = value;
                NotifyPropertyChanged(nameof(CommonSettingLans));
            }
        }

        /// <summary>
        /// Fixed two-item option lists for the selectors bound to these properties; the view can
        /// offer only these values.
        /// </summary>
        public byte[] ListLongAdressCanal { get; } = new byte[2] { 1, 2 };

        public byte[] ListCommonAdressASDU { get; } = new byte[2] { 1, 2 };

        public byte[] ListLongCOT { get; } = new byte[2] { 1, 2 };

        public byte[] ListLongIOA { get; } = new byte[2] { 2, 3 };

        
        public ModuleEthernetModelView()
        {
            CommonSettingLans = new ObservableCollection<CommonSetup>()
            {
                new CommonSetup(),
                new CommonSetup("LAN2", "192.168.0.11", "255.255.252.0","192.168.0.1", true, "", "5555", true)
            };
            AskCanals = new ObservableCollection<AskCanals>() 
            {
                new AskCanals(new AskLan("LAN1", "Modbus-TCP", 502, "255.255.255.255", true, 20, true, true, true), new SettingsIEC104("-", 0, 0, 0, 0, 0), "Канал 1"),
                new AskCanals(new AskLan("LAN2", "IEC-104", 2404, "192.168.1.10", true, 20, true, false, false), new SettingsIEC104("Сервер №1", 12, 8, 15, 10, 10), "Канал 2"),
                new AskCanals(new AskLan("LAN3", "IEC-61850", 2404, "192.168.1.10", true, 20, false, false, false), new SettingsIEC104("Сервер №2", 12, 8, 15, 10, 10), "Канал 3"),
                new AskCanals(new AskLan("LAN4", "Прозрачный канал", 0, "255.255.255.255", false, 20, false, false, false), new SettingsIEC104("Сервер №3", 12, 8, 15, 10, 10), "Канал 4")
            };

            AddNewAskCanalCommand = new LambdaCommand(OnAddNewAskCanalCommandExecuted, null);
            DeleteAskChannelCommand = new LambdaCommand(OnDeleteAskChannelCommandExecuted, null);
            // Subscribing here ties the view model to the model's parse event, so the refresh
            // below runs after each configuration is parsed.
            model.ParseConfigComplete += Model_ParseConfigComplete;
        }

        private void Model_ParseConfigComplete()
        {
            // A null property name tells WPF that all properties changed, so every pass-through
            // property is read again at once instead of being notified one by one.
            NotifyPropertyChanged(null);
        }

        #region Режимы работы
        public string[] Modes => modes;
        public string Mode
        {
            get => mode;
            set
            {
                mode = value;
                NotifyPropertyChanged(nameof(Mode));
            }
        }
        #endregion

        #region Канал опроса
        public ICommand AddNewAskCanalCommand { get; set; }
        public void OnAddNewAskCanalCommandExecuted(object p)
        {
            // At most 16 polling channels; a 17th add shows an error and leaves the collection
            // unchanged.
            if (PollingChannels.Count < 16)
            {
                // The new number is the last channel's number plus one, not the count plus one, so
                // gaps left by deletions stay: channels 1, 2, 5 give 6, and an empty list starts
                // at 1.
                byte num = PollingChannels.Count == 0 ? (byte)1 : (byte)(PollingChannels[PollingChannels.Count - 1].ChannelNumber + 1);
                PollingChannels.Add(
                    new PollingChannel()
                    {
                        ChannelNumber = num,
                        ChannelPollName = "Канал - " + num
                    }
                );
            }
            else
            { 
                ErrorModalDialog.ShowErrorMessage("Максимально допустимое\nколличество каналов опроса - 16");
            }
        }
        public ICommand DeleteAskChannelCommand { get; set; }
        public void OnDeleteAskChannelCommandExecuted(object p)
        {
            // Any parameter that is not a PollingChannel, including null, is ignored without an
            // error.
            if (p is PollingChannel item)
            {
                PollingChannels.Remove(item);
            }
        }
        #endregion
    }
}
