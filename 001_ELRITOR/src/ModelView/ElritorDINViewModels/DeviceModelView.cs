/*
 * View model of the ElritorDIN device page over the shared model from DeviceModel.GetInstans. It
 * maps three list choices to a base module type, compares the device's firmware versions with
 * those of a package on the PC, shows engineer accounts and security settings to the
 * administrator, and reads and sets the device clock. Device data is fetched when the model
 * reports a parsed configuration or a new access level, and all five commands need a live
 * connection. Many values read from the device raise no notification themselves;
 * Model_ParseConfigComplete ends by refreshing every binding.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Configuration.Sections;
using ELRITOR.Command;
using ELRITOR.Dialogs;
using ELRITOR.Helpers;
using ELRITOR.Infrastructure.MemoryMaps.Func0x41.UserTypes;
using ELRITOR.Model;
using ELRITOR.Model.BaseModels;
using ELRITOR.Model.ElritorDIN_Models;
using Infrastructure.MemoryMaps.Func0x41;
using ModbusLib;
using DeviceModel = ELRITOR.Model.ElritorDIN_Models.DeviceModel;

namespace ELRITOR.ModelView.ElritorDINViewModels
{
    /// <summary>
    /// The device page of the ElritorDIN: base module type, users and information security, the
    /// real-time clock and the firmware versions.
    /// </summary>
    public class DeviceModelView : Notifier
    {
        /// <summary>
        /// Expression-bodied: each access calls GetInstans again; no field holds the model.
        /// </summary>
        public DeviceModel model => DeviceModel.GetInstans();

        #region Base module
        public string[] VoltageList { get; } = { "24V", "220V" };
        public string[] Rs485List { get; } = { "Нет", "2 x RS-485" };
        public string[] EthernetList { get; } = { "Нет", "1 x Ethernet", "2 x Ethernet" };

        /// <summary>
        /// Indexes into the three lists above; the voltage starts at 1, the 220V entry.
        /// </summary>
        public int SelectedVoltage { get; set; } = 1;
        public int SelectedRs485 { get; set; }
        public int SelectedEthernet { get; set; }

        /// <summary>
        /// Builds the base module type from the three choices: Ethernet ports come only with the
        /// RS-485 ports, so choosing Ethernet also selects them.
        /// </summary>
        public void RebuildBaseModuleType()
        {
            if (model.ModuleDIN.BaseModule == null) return;
            // The RS-485 choice is fixed before mapping so the lists never show Ethernet without
            // RS-485; the notification is raised here because the property has none of its own.
            if (SelectedEthernet > 0 && SelectedRs485 == 0)
            {
                SelectedRs485 = 1;
                NotifyPropertyChanged(nameof(SelectedRs485));
            }
            // Ethernet decides first: with SelectedEthernet 1 and SelectedVoltage 1 the key is
            // (V220, RS2_TX), whatever SelectedRs485 holds.
            var conn = SelectedEthernet == 2 ? ElritorDinModuleInfo.BaseConn.RS2_TX2
                : SelectedEthernet == 1 ? ElritorDinModuleInfo.BaseConn.RS2_TX
                : SelectedRs485 > 0 ? ElritorDinModuleInfo.BaseConn.RS2
                : ElritorDinModuleInfo.BaseConn.None;
            var voltage = SelectedVoltage == 0 ? ElritorDinModuleInfo.BaseVoltage.V24 : ElritorDinModuleInfo.BaseVoltage.V220;
            var type = ElritorDinModuleInfo.BaseTypeMap[(voltage, conn)];
            // Same type as before: nothing changes; only a real change sets the image key and
            // rebuilds the settings.
            if (model.ModuleDIN.BaseModule.Type == type) return;

            model.ModuleDIN.BaseModule.Type = type;
            model.ModuleDIN.BaseModule.ImageKey = ElritorDinModuleInfo.GetImageKey(type);
            model.RebuildSettings();
        }

        /// <summary>
        /// Shows the choices of the base module type of the loaded configuration.
        /// </summary>
        private void ReadBaseModuleType()
        {
            var baseModule = model.ModuleDIN.BaseModule;
            if (baseModule == null) return;
            // Reverse lookup of the map; if no pair holds the module's type, FirstOrDefault gives
            // a default pair whose key holds the default value of each enum.
            var key = ElritorDinModuleInfo.BaseTypeMap.FirstOrDefault(p => p.Value == baseModule.Type).Key;
            // These auto-properties raise nothing; the page learns of them from the
            // NotifyPropertyChanged(null) that follows in Model_ParseConfigComplete.
            SelectedVoltage = key.Item1 == ElritorDinModuleInfo.BaseVoltage.V24 ? 0 : 1;
            // 1 for every connection but None, so RS2, RS2_TX and RS2_TX2 all show the RS-485
            // ports.
            SelectedRs485 = key.Item2 == ElritorDinModuleInfo.BaseConn.None ? 0 : 1;
            SelectedEthernet = key.Item2 == ElritorDinModuleInfo.BaseConn.RS2_TX2 ? 2 : key.Item2 == ElritorDinModuleInfo.BaseConn.RS2_TX ? 1 : 0;
        }
        #endregion

        #region Versions and firmware
        public Model.HibiscusModels.OperationFrimwareBase FrimwareBase { get; } = new Model.HibiscusModels.OperationFrimwareBase();
        public VersionPo VersionCP { get; set; } = new VersionPo();
        public VersionPo VersionKM { get; set; } = new VersionPo();
        public string SerialNumber { get; set; } = "0";
        public string DateOfManufacture { get; set; } = "";
        public bool IsVersionCPGreater { get; set; }
        public bool IsVersionKMGreater { get; set; }
        /// <summary>
        /// A new brush is built on each read; the colour changes only when CheckVersionsOnGreater
        /// raises these names.
        /// </summary>
        public Brush VersionCPColor => IsVersionCPGreater ? Brushes.Red : (SolidColorBrush)new BrushConverter().ConvertFromString("#22b14c");
        public Brush VersionKMColor => IsVersionKMGreater ? Brushes.Red : (SolidColorBrush)new BrushConverter().ConvertFromString("#22b14c");

        /// <summary>
        /// Red marks a firmware version of the package on the PC that is newer than the device's.
        /// </summary>
        public void CheckVersionsOnGreater()
        {
            IsVersionKMGreater = FirmwareVersionChecker.IsVersionGreater(FrimwareBase.VersionKM, VersionKM);
            IsVersionCPGreater = FirmwareVersionChecker.IsVersionGreater(FrimwareBase.VersionCP, VersionCP);
            NotifyPropertyChanged("VersionCPColor");
            NotifyPropertyChanged("VersionKMColor");
        }

        /// <summary>
        /// Firmware package picked by the user (Ctrl-click on the package name).
        /// </summary>
        public void SetFirmwarePackage(string path)
        {
            // Reads the versions of the chosen package, then recolours against the device versions
            // already held.
            FrimwareBase.UpdateVersions(path);
            CheckVersionsOnGreater();
        }

        /// <summary>
        /// Polling pauses for the whole upload; once the device has restarted, the versions are read
        /// again.
        /// </summary>
        public void OnStartUploadFirmwareCommand(object p)
        {
            // Not logged in: after a successful login the method calls itself once more to run the
            // upload; a refused login ends it.
            if (model.AccessLevel == 0)
            {
                if (model.Authorizaion())
                    OnStartUploadFirmwareCommand(null);
                return;
            }

            // Polling stops before the dialog opens and resumes after it closes, whether or not an
            // upload took place.
            model.IsShouldStopForTime = true;
            if (UploadFirmwareFileModalDialog.ShowUploadFirmware(FrimwareBase))
            {
                // The device restarts after an upload, so the versions are read only once its
                // interfaces answer again.
                model.AwaitRestartInterfaces();
                GetVersionFromDevice();
                CheckVersionsOnGreater();
            }
            model.IsShouldStopForTime = false;
        }

        private void GetVersionFromDevice()
        {
            // Offline there is nothing to read, and the versions shown stay as they were.
            if (model.IsOffline) return;
            // A failed read keeps the old version; both names are raised either way.
            if (model.MMElritorDINDevice.GetVersionPO(DeviceIdentificationVersionPo.MainCpuSoftwareVersion, out VersionPo cp) == MB_ErrorCodes.NO_ERROR)
                VersionCP = cp;
            if (model.MMElritorDINDevice.GetVersionT113(out VersionPo km) == MB_ErrorCodes.NO_ERROR)
                VersionKM = km;
            NotifyPropertyChanged(nameof(VersionCP));
            NotifyPropertyChanged(nameof(VersionKM));
        }
        #endregion

        #region Administration
        public ObservableCollection<UserModel> UsersData { get; } = new ObservableCollection<UserModel>();
        public UserModel CurrentUser { get; } = new UserModel();
        public InformationSecurity InformationSecurity { get; set; } = new InformationSecurity();

        /// <summary>
        /// Tab 1 (administration) needs a login when the device is online.
        /// </summary>
        public void OnCheckForAccessCommandExecuted(object p)
        {
            // p must be a boxed int equal to 1; any other index or type does nothing.
            if (p is int startIndex && startIndex == 1)
            {
                // A login is asked for only when not logged in on a live connection; the result is
                // not checked here, since Model_PropertyChanged reacts to the new level.
                if (model.AccessLevel == 0 && model.HasLiveConnection)
                    model.Authorizaion();
            }
        }

        public ICommand DeleteUserCommand { get; }
        /// <summary>
        /// Level 3 only, and only with a live connection.
        /// </summary>
        private bool CanAdministrate(object p) => model.HasLiveConnection && model.AccessLevel == 3;
        private void OnDeleteUserCommandExecuted(object p)
        {
            if (p is not UserModel user) return;
            var res = model.MMElritorDINDevice.DeleteUser(user.NameUser);
            // The list loses the user only when the device confirmed the deletion.
            if (res == MB_ErrorCodes.NO_ERROR)
                UsersData.Remove(user);
            else
                model.SendMessageToBottomLine(MB_ErrorCodesExtensions.ToString(res), true, ColorBottomLine.Error);
        }

        public ICommand SetInformationSecurityCommand { get; }
        private void OnSetInformationSecurityCommandExecuted(object p)
        {
            MB_ErrorCodes res = model.SetSecuritySettings(InformationSecurity);
            if (res == MB_ErrorCodes.NO_ERROR)
                model.SendMessageToBottomLine("Настройки безопасности успешно записаны в устройство", false, ColorBottomLine.Success);
            else
                model.SendMessageToBottomLine(MB_ErrorCodesExtensions.ToString(res), true, ColorBottomLine.Error);
        }

        /// <summary>
        /// On a login the current user is read; the administrator also gets the engineers and the
        /// security settings.
        /// </summary>
        private void Model_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "AccessLevel" || !model.HasLiveConnection) return;
            // The work runs through the UI dispatcher so the bound UsersData and other bound
            // objects change on the UI thread; with no Application it is skipped.
            Application.Current?.Dispatcher.Invoke(() =>
            {
                // Emptied on every level change, so a lower level leaves no accounts shown.
                UsersData.Clear();
                // Below level 2 nothing is read; level 2 reads the current user; level 3 also
                // reads the security settings and the accounts.
                if (model.AccessLevel < 2) return;
                if (model.MMElritorDINDevice.ReadCurrentUserData(out var current) == MB_ErrorCodes.NO_ERROR)
                    CurrentUser.NameUser = current.Name;
                if (model.AccessLevel != 3) return;
                if (model.MMElritorDINDevice.GetSecuritySettings(out var information) == MB_ErrorCodes.NO_ERROR)
                    InformationSecurity.SetValues(information);
                if (model.ReadUserData("", out var userData) == MB_ErrorCodes.NO_ERROR)
                {
                    // Only accounts with code 2 are listed.
                    foreach (var user in userData.Where(u => u.Code == 2))
                        UsersData.Add(new UserModel() { NameUser = user.Name });
                }
            });
        }
        #endregion

        #region Clock
        private string deviceTime = "";
        public string DeviceTime { get => deviceTime; set { deviceTime = value; NotifyPropertyChanged(); } }

        private DateTime dateTimer = DateTime.Now;
        public DateTime DateTimer { get => dateTimer; set { dateTimer = value; NotifyPropertyChanged(); NotifyPropertyChanged(nameof(Time)); } }

        /// <summary>
        /// Time of day entered by hand, "HH:mm:ss"; the date part is kept.
        /// </summary>
        public string Time
        {
            get => DateTimer.ToString("HH:mm:ss");
            set
            {
                // Text that is not exactly HH:mm:ss, e.g. 25:00:00, leaves DateTimer unchanged,
                // and the notification below puts the old time back into the box.
                if (DateTime.TryParseExact(value, "HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime t))
                    DateTimer = DateTimer.Date + t.TimeOfDay;
                NotifyPropertyChanged(nameof(Time));
            }
        }

        /// <summary>
        /// Starts from the PC's standard offset without daylight saving; OnSyncCommandExecuted
        /// replaces it with the current offset, which includes it.
        /// </summary>
        private int timeZone = (int)TimeZoneInfo.Local.BaseUtcOffset.TotalMinutes;
        /// <summary>
        /// Часовой пояс в минутах, -720..720
        /// </summary>
        public int TimeZone
        {
            get => timeZone;
            set
            {
                // Out of range, e.g. 800, the old value stays and the notification resets the box
                // to it.
                if (value >= -720 && value <= 720)
                    timeZone = value;
                else
                    ErrorModalDialog.ShowErrorMessage("Вы вышли за границы диапазона,\n допустимые значения \nот -720 до 720");
                NotifyPropertyChanged(nameof(TimeZone));
            }
        }

        public DaylightSavingTimeTransition DaylightSavingTimeTransition { get; set; } = new DaylightSavingTimeTransition();

        public ICommand SyncCommand { get; }
        public ICommand SetTimeManualCommand { get; }
        public ICommand SetDaylightTransitionCommand { get; }
        private bool CanSetTime(object p) => model.HasLiveConnection;

        /// <summary>
        /// Writes the PC time and time zone into the device clock.
        /// </summary>
        private void OnSyncCommandExecuted(object p)
        {
            // Not logged in and login refused: nothing is written.
            if (model.AccessLevel == 0 && !model.Authorizaion()) return;
            // Current offset of the PC including daylight saving, e.g. 180 for UTC+3; the setter
            // applies the range check.
            TimeZone = (int)TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalMinutes;
            WriteTime(DateTimeOffset.UtcNow);
        }

        /// <summary>
        /// Writes the time entered by hand, taken as local time of the chosen time zone.
        /// </summary>
        private void OnSetTimeManualCommandExecuted(object p)
        {
            if (model.AccessLevel == 0 && !model.Authorizaion()) return;
            // SpecifyKind drops the Local kind DateTimer may carry from DateTime.Now, which
            // DateTimeOffset would reject with an offset other than the PC's. Example: 12:00:00
            // with TimeZone 180 becomes 09:00:00 UTC.
            WriteTime(new DateTimeOffset(DateTime.SpecifyKind(DateTimer, DateTimeKind.Unspecified), TimeSpan.FromMinutes(TimeZone)).ToUniversalTime());
        }

        private void WriteTime(DateTimeOffset utc)
        {
            // The zone is written first; the time is written only if that succeeded, and the shown
            // device time is re-read in every case.
            var res = model.MMElritorDINDevice.SetTimeZone(TimeZone);
            if (res == MB_ErrorCodes.NO_ERROR)
                res = model.MMElritorDINDevice.SetDateTime(utc);
            if (res == MB_ErrorCodes.NO_ERROR)
                model.SendMessageToBottomLine("Время записано в устройство", false, ColorBottomLine.Success);
            else
                model.SendMessageToBottomLine(MB_ErrorCodesExtensions.ToString(res), true, ColorBottomLine.Error);
            UpdateDateTimeDevice();
        }

        private void OnSetDaylightTransitionCommandExecuted(object p)
        {
            MB_ErrorCodes res = model.MMElritorDINDevice.SetDaylightSavingTimeTransition(DaylightSavingTimeTransition);
            if (res == MB_ErrorCodes.NO_ERROR)
            {
                model.SendMessageToBottomLine("Параметры перехода на зимнее/летнее время записаны успешно", false, ColorBottomLine.Success);
                UpdateDateTimeDevice();
            }
            else
            {
                model.SendMessageToBottomLine(MB_ErrorCodesExtensions.ToString(res), true, ColorBottomLine.Error);
            }
        }

        /// <summary>
        /// Device time (UTC) shifted by its time zone with daylight saving.
        /// </summary>
        private void UpdateDateTimeDevice()
        {
            if (!model.HasLiveConnection) return;
            // A failed read of either value leaves DeviceTime as it was, and so does a time equal
            // to DateTime.MinValue.
            if (model.MMElritorDINDevice.GetTimeZoneWithDaylight(out short zone) != MB_ErrorCodes.NO_ERROR) return;
            if (model.MMElritorDINDevice.GetDateTime(out DateTime time) != MB_ErrorCodes.NO_ERROR || time == DateTime.MinValue) return;
            // Example: device time 10:00:00 and zone 180 give 13:00:00.
            DeviceTime = time.AddMinutes(zone).ToString("dd.MM.yyyy HH:mm:ss");
        }
        #endregion

        public DeviceModelView()
        {
            DeleteUserCommand = new LambdaCommand(OnDeleteUserCommandExecuted, CanAdministrate);
            SetInformationSecurityCommand = new LambdaCommand(OnSetInformationSecurityCommandExecuted, CanAdministrate);
            SyncCommand = new LambdaCommand(OnSyncCommandExecuted, CanSetTime);
            SetTimeManualCommand = new LambdaCommand(OnSetTimeManualCommandExecuted, CanSetTime);
            SetDaylightTransitionCommand = new LambdaCommand(OnSetDaylightTransitionCommandExecuted, CanSetTime);

            // The page reacts to each parsed configuration and each property change of the shared
            // model; this class does not remove these handlers.
            model.ParseConfigComplete += Model_ParseConfigComplete;
            model.PropertyChanged += Model_PropertyChanged;

            // A failure to read the package versions is only logged, so the page still builds.
            try
            {
                FrimwareBase.SetFrimwareVersions();
            }
            catch (Exception ex)
            {
                model.Logger.Trace(ex.Message);
            }
        }

        /// <summary>
        /// After a configuration is loaded: the base module choices, and online the device data.
        /// </summary>
        private void Model_ParseConfigComplete()
        {
            // Runs offline too: the base module choices come from the loaded configuration alone.
            ReadBaseModuleType();
            if (model.HasLiveConnection)
            {
                if (model.MMElritorDINDevice.GetSerialNum(out int serNum) == MB_ErrorCodes.NO_ERROR)
                    SerialNumber = serNum.ToString();
                if (model.MMElritorDINDevice.GetDateofManufacture(out string date) == MB_ErrorCodes.NO_ERROR)
                    DateOfManufacture = date;
                if (model.MMElritorDINDevice.GetTimeZone(out int[] zone) == MB_ErrorCodes.NO_ERROR)
                    timeZone = zone[0] * 60 + zone[1];
                if (model.MMElritorDINDevice.GetDaylightSavingTimeTransition(out var transition) == MB_ErrorCodes.NO_ERROR)
                {
                    DaylightSavingTimeTransition = transition;
                    DaylightSavingTimeTransition.UpdateParam();
                }
                UpdateDateTimeDevice();
                GetVersionFromDevice();
                CheckVersionsOnGreater();
            }
            // A null name refreshes every binding of the page, including SerialNumber,
            // DateOfManufacture, the Selected values and the time zone set above without
            // notification.
            NotifyPropertyChanged(null);
        }
    }
}
