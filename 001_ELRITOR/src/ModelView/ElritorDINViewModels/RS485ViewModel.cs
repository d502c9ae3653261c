/*
 * Exposes the RS-485 serial line settings and the IEC 60870-5-101 server settings of the shared
 * model, along with fixed option lists for the UI. Before export, each serial line's address
 * lengths, addresses, timeouts and flags are copied into the server at the same position. A
 * command copies the settings of one line onto the other.
 */
using Configuration.Sections;
using DeviceConfiguration.Sections;
using ELRITOR.Command;
using ELRITOR.Helpers;
using ELRITOR.Model;
using ELRITOR.Model.ElritorDIN_Models;
using System.Windows.Input;

namespace ELRITOR.ModelView.ElritorDINViewModels
{
    public class RS485ViewModel : Notifier
    {
        /// <summary>
        /// Fixed choices for the selection lists, exposed exactly as written here.
        /// </summary>
        public uint[] ListSpeed { get; } = { 9600, 14400, 19200, 28800, 38400, 57600, 115200 };
        public string[] ListParity { get; } = { "НЕТ", "НЕЧЕТ", "ЧЕТ" };
        public byte[] ListStopBit { get; } = { 1, 2 };
        public byte[] ListLongAdressCanal { get; } = { 1, 2 };
        public byte[] ListCommonAdressASDU { get; } = { 1, 2 };
        public byte[] ListLongCOT { get; } = { 1, 2 };
        public byte[] ListLongIOA { get; } = { 2, 3 };

        /// <summary>
        /// All settings live in the shared singleton model, so no state is kept here.
        /// </summary>
        private DeviceModel model => DeviceModel.GetInstans();

        public SerialLines SerialLines => model.SerialLines;
        public Iec101Svr Iec101Svr => model.Iec101Svr;

        public ICommand TransferSettingsCommand { get; set; }
        public RS485ViewModel() 
        {
            model.PrepareToExportConfig += Model_PrepareToExportConfig;
            model.ParseConfigComplete += Model_ParseConfigComplete;
            TransferSettingsCommand = new LambdaCommand(OnTransferSettingsCommandExecuted);
        }

        private void Model_PrepareToExportConfig(bool obj)
        {
            CopyDuplicatedSettings();
        }
        /// <summary>
        /// Pairs servers and serial lines by position, so the i-th server takes its values from
        /// SerialLineConfigs[i]. With no servers it does nothing. It runs just before export so the
        /// server section leaves with the line values.
        /// </summary>
        public void CopyDuplicatedSettings()
        {
            if (Iec101Svr.ServerIec101List.Count == 0) return;
            int y = 0;
            foreach (var iec101 in Iec101Svr.ServerIec101List)
            {
                iec101.SettingsServerIec101.ChannelLevelAddressLength = SerialLines.SerialLineConfigs[y].ChannelAddressLength;
                iec101.SettingsServerIec101.ASDUCommonAddressLength = SerialLines.SerialLineConfigs[y].ASDUAddressLength;
                iec101.SettingsServerIec101.COTLength = SerialLines.SerialLineConfigs[y].COTLength;
                iec101.SettingsServerIec101.IOAAddressLength = SerialLines.SerialLineConfigs[y].IOALength;
                iec101.SettingsServerIec101.CommonAddress = SerialLines.SerialLineConfigs[y].ASDUGeneralAddress;
                iec101.SettingsServerIec101.ChannelAddress = SerialLines.SerialLineConfigs[y].ChannelGeneralAddress;
                iec101.SettingsServerIec101.ConfirmationTimeout = SerialLines.SerialLineConfigs[y].ConfirmationTimeout;
                iec101.SettingsServerIec101.RetransmissionTimeout = SerialLines.SerialLineConfigs[y].RetransmissionTimeout;
                iec101.SettingsServerIec101.SessionTerminationTimeout = SerialLines.SerialLineConfigs[y].SessionBreakTimeout;
                iec101.SettingsServerIec101.ExpectedSynchronizationTime = SerialLines.SerialLineConfigs[y].SyncPeriodicity;
                iec101.SettingsServerIec101.TimeZoneAccounting = SerialLines.SerialLineConfigs[y].TimeZoneAccounting;
                iec101.SettingsServerIec101.OneByteConfirmationFlag = SerialLines.SerialLineConfigs[y].OneByteConfirmationFlag;
                iec101.SettingsServerIec101.TransmissionBufferClearance = SerialLines.SerialLineConfigs[y].BufferClearOnConnection;
                y++;
            }
        }
        /// <summary>
        /// A null property name tells WPF bindings that every property changed, so all fields
        /// re-read the parsed values.
        /// </summary>
        private void Model_ParseConfigComplete()
        {
            NotifyPropertyChanged(null);
        }
        public void OnTransferSettingsCommandExecuted(object p)
        {
            if(p is string pString && int.TryParse(pString, out int pInt))
            {
                switch(pInt)
                {
                    case 1:
                        SerialLines.SerialLineConfigs[1].SetSettings(SerialLines.SerialLineConfigs[0]);
                        break;
                    case 2:
                        SerialLines.SerialLineConfigs[0].SetSettings(SerialLines.SerialLineConfigs[1]);
                        break;
                }
            }
        }
    }
}
