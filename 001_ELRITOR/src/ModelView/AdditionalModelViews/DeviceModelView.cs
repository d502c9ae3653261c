/*
 * Backs the device-information, user, clock and firmware screens with bindable properties over the
 * shared DeviceModel singleton. Hardware fields are read from and written into model.DevInfoExt0,
 * and the setters turn combo-box strings such as "10DI" or "110" into the bytes stored there.
 * Device I/O goes through model.MMExtensionModule. After each ParseConfigComplete, GetInfoData
 * pulls the serial number, manufacture date, clock, daylight-saving rule and software version,
 * then hooks AccessChanged so the user lists refresh whenever the access level changes. Commands
 * that write to the device are disabled offline, and at access level 0 they call
 * model.Authorizaion first; a one-second DispatcherTimer keeps the device and PC clock displays
 * ticking.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using ELRITOR.Command;
using ELRITOR.Dialogs;
using ELRITOR.Helpers;
using ELRITOR.Model;
using ELRITOR.Model.AdditionalModels;
using DeviceConfiguration.Sections;
using Infrastructure.MemoryMaps.Func0x41;
using ModbusLib;

namespace ELRITOR.ModelView.AdditionalModelViews
{
    public class DeviceModelView : Notifier
    {
        #region Properties

        /// <summary>
        /// Every access calls DeviceModel.GetInstans(), so this view model and
        /// FunctionalControlViewModel work on the same model instance and see each other's changes.
        /// </summary>
        public DeviceModel model => DeviceModel.GetInstans();

        #region DeviceInfo

        /// <summary>
        /// The Voltage and Count* properties read and write through this object, so their setters
        /// change model.DevInfoExt0 directly rather than a local copy.
        /// </summary>
        public DevInfoExt DevInfoExt0 => model.DevInfoExt0;

        #region VoltageList

        /// <summary>
        /// These entries are exactly the strings the Voltage setter recognises.
        /// </summary>
        public string[] VoltageList { get; } = new string[] { "220", "110", "24" };

        public string Voltage
        {
            get
            {
                // Any PowerCode outside 0x00–0x02 is shown as "220", so an unknown code displays
                // the same as code 0x00.
                switch (this.DevInfoExt0.PowerCode)
                {
                    case 0x00:
                        return "220";
                    case 0x01:
                        return "110";
                    case 0x02:
                        return "24";
                    default:
                        return "220";
                }
            }
            set
            {
                // A string not in VoltageList leaves PowerCode unchanged, but the notification
                // still fires, so the view re-reads and shows the stored value.
                switch (value)
                {
                    case ("220"):
                        DevInfoExt0.PowerCode = 0x00;
                        break;
                    case ("110"):
                        DevInfoExt0.PowerCode = 0x01;
                        break;
                    case ("24"):
                        DevInfoExt0.PowerCode = 0x02;
                        break;
                }
                NotifyPropertyChanged(nameof(Voltage));
            }
        }

        #endregion VoltageList

        #region DiscreteInputList

        public string[] DiscreteInputList { get; } = new string[] { "0", "10DI" };

        public string CountDI
        {
            get => DevInfoExt0.CountDI.ToString() + "DI";
            set
            {
                // Trim removes every 'D' and 'I' character from both ends, so "10DI" becomes "10"
                // and parses to 10. If the parse fails, val stays 0 and a count of zero is stored.
                value = value.Trim("DI".ToCharArray());
                byte.TryParse(value, out byte val);
                DevInfoExt0.CountDI = val;
                NotifyPropertyChanged(nameof(CountDI));
            }
        }

        #endregion DiscreteInputList

        #region DiscreteOutputsList

        public string[] DiscreteOutputsList { get; } = new string[] { "0", "9DO" };

        public string CountDO
        {
            get => DevInfoExt0.CountDO.ToString() + "DO";
            set
            {
                // Same trimming as CountDI: "9DO" becomes "9" and stores 9, while unparseable text
                // stores 0.
                value = value.Trim("DO".ToCharArray());
                byte.TryParse(value, out byte val);
                DevInfoExt0.CountDO = val;

                NotifyPropertyChanged(nameof(CountDO));
            }
        }

        #endregion DiscreteOutputsList

        #region AnalogInputList

        public string[] AnalogInputList { get; } = new string[] { "0", "6AI" };

        public string CountAI
        {
            get => DevInfoExt0.CountAI.ToString() + "AI";
            set
            {
                // "6AI" trims to "6"; a failed parse stores 0.
                value = value.Trim("AI".ToCharArray());
                byte.TryParse(value, out byte val);
                DevInfoExt0.CountAI = val;

                NotifyPropertyChanged(nameof(CountAI));
            }
        }

        #endregion AnalogInputList

        #region AnalogOutputList

        public string[] AnalogOutputList { get; } = new string[] { "0", "4AO" };

        public string CountAO
        {
            get => DevInfoExt0.CountAO.ToString() + "AO";
            set
            {
                // "4AO" trims to "4"; a failed parse stores 0.
                value = value.Trim("AO".ToCharArray());
                byte.TryParse(value, out byte val);
                DevInfoExt0.CountAO = val;

                NotifyPropertyChanged(nameof(CountAO));
            }
        }

        #endregion AnalogOutputList

        #region TypeModuleCommunicationList

        public string[] TypeModuleCommunicationList { get; } = new string[] { "0", "RSTX" };

        #endregion TypeModuleCommunicationList

        #region CountRS485List

        /// <summary>
        /// The entries cover one to six ports; the CountRS setter turns "3RS" into 3.
        /// </summary>
        public string[] CountRS485List { get; } = new string[] { "1RS", "2RS", "3RS", "4RS", "5RS", "6RS" };

        public string CountRS
        {
            get => DevInfoExt0.CntRs485.ToString() + "RS";
            set
            {
                value = value.Trim("RS".ToCharArray());
                byte.TryParse(value, out byte val);
                DevInfoExt0.CntRs485 = val;

                NotifyPropertyChanged(nameof(CountRS));
            }
        }

        #endregion CountRS485List

        #region TypeModuleCommunication

        public string FlagEth
        {
            get
            {
                // Any non-zero FlagEth byte displays as "RSTX". The setter writes 1 for every
                // string except "0".
                return DevInfoExt0.FlagEth == 0 ? "0" : "RSTX";
            }
            set
            {
                DevInfoExt0.FlagEth = (byte)(value == "0" ? 0 : 1);
                NotifyPropertyChanged(nameof(FlagEth));
            }
        }

        #endregion TypeModuleCommunication

        /// <summary>
        /// GetInfoData fills SerialNumber and DateOfManufacture without raising notifications
        /// itself. The view picks up the new values from the NotifyPropertyChanged(null) that
        /// ParseConfigCompleted raises afterwards.
        /// </summary>
        public string SerialNumber { get; set; } = "0";

        public string DateOfManufacture { get; set; } = "";

        public string VersionBFPO
        {
            get
            {
                // Formats the first two BfpoVersion bytes as "a.b", so bytes {1, 4} give "1.4".
                // The array must hold at least two elements.
                return $"{DevInfoExt0.BfpoVersion[0]}.{DevInfoExt0.BfpoVersion[1]}";
            }
        }

        #region UserSecurity

        /// <summary>
        /// CountWrongPass (default 5) and DurationOfPassProhibition (default 300) are local values;
        /// each setter only stores the value and notifies.
        /// </summary>
        private int countWrongPass = 5;
        public int CountWrongPass
        {
            get => countWrongPass;
            set
            {
                countWrongPass = value;
                NotifyPropertyChanged(nameof(CountWrongPass));
            }
        }

        private int durationOfPassProhibition = 300;
        public int DurationOfPassProhibition
        {
            get => durationOfPassProhibition;
            set
            {
                durationOfPassProhibition = value;
                NotifyPropertyChanged(nameof(DurationOfPassProhibition));
            }
        }

        /// <summary>
        /// Model_AccessChanged rebuilds this list at access level 3 from device users whose Code is
        /// 2, and OnAddNewUserCommandExecuted refuses to add a user once it holds three.
        /// </summary>
        private ObservableCollection<UserModel> usersData = new ObservableCollection<UserModel>();
        public ObservableCollection<UserModel> UsersData
        {
            get => usersData;
            set
            {
                usersData = value;
                NotifyPropertyChanged(nameof(UsersData));
            }
        }

        private UserModel currentUser = new UserModel();

        public UserModel CurrentUser
        {
            get => currentUser;
            set
            {
                currentUser = value;
                NotifyPropertyChanged(nameof(CurrentUser));
            }
        }

        /// <summary>
        /// Refreshed in place through SetValues, so bindings that hold this instance keep working
        /// across reloads.
        /// </summary>
        public ELRITOR.Infrastructure.MemoryMaps.Func0x41.UserTypes.InformationSecurity InformationSecurity { get; set; } = new ELRITOR.Infrastructure.MemoryMaps.Func0x41.UserTypes.InformationSecurity();

        /// <summary>
        /// Filled from GetVersionPO in GetInfoData and after a firmware update; VersionPO formats
        /// it.
        /// </summary>
        private VersionPo Version { get; set; } = new VersionPo();

        public ICommand DeleteUserCommand { get; }

        /// <summary>
        /// Deletes the user on the device by name, then reloads the list from the device through
        /// Model_AccessChanged instead of removing the entry locally.
        /// </summary>
        private void OnDeleteUserCommandExecuted(object p)
        {
            if (p == null) { return; }

            if (p is UserModel user)
            {
                model.MMExtensionModule.DeleteUser(user.NameUser);
                Model_AccessChanged();
            }
        }

        public ICommand AddNewUser { get; }

        private void OnAddNewUserCommandExecuted(object p)
        {
            // The three-user limit is checked before the parameter, so the message appears even
            // when no parameter is passed. After the dialog closes, the list is reloaded whatever
            // the dialog returned.
            if (UsersData.Count == 3)
            {
                ErrorModalDialog.ShowErrorMessage("Достигнуто максимальное колличество пользователей-инженеров - 3");
                return;
            }

            if (p == null) { return; }

            UserEditModalWindow.ShowAddNewUserData(model);
            Model_AccessChanged();
        }

        public ICommand EditAdminData { get; }

        private void OnEditAdminDataCommandExecuted(object p)
        {
            if (p == null) { return; }
            if (p is UserModel user)
            {
                // The edit dialog changes the bound user object directly, so the name and password
                // are copied first and written back when the dialog returns "Cancel".
                var cacheUserNameUser = new UserModel();
                cacheUserNameUser.NameUser = user.NameUser;
                cacheUserNameUser.PassUser = user.PassUser;
                if (UserEditModalWindow.ShowEditUserData(model, user) == "Cancel")
                {
                    user.PassUser = cacheUserNameUser.PassUser;
                    user.NameUser = cacheUserNameUser.NameUser;
                }
            }
        }

        #endregion UserSecurity

        #endregion DeviceInfo

        #region DateTime

        /// <summary>
        /// Null until GetInfoData creates it. UpdateTimeExtensionByLocal checks for null, but
        /// UpdateDateTimeDevice expects it to be set.
        /// </summary>
        public DateTimeModelDevice ExtensionTime { get; set; }

        public DateInfo DateInfo
        {
            get => dateInfo;
            set
            {
                dateInfo = value;
                NotifyPropertyChanged(nameof(DateInfo));
            }
        }

        private DateInfo dateInfo;

        public ICommand CheckForAccessCommand { get; set; }

        /// <summary>
        /// Only navigation index 1 starts authorization, and only when the model is online at
        /// access level 0. Other indexes and non-int parameters are ignored.
        /// </summary>
        public void OnCheckForAccessCommandExecuted(object p)
        {
            if (p is int)
            {
                int navigateIndex = (int)p;
                if (navigateIndex == 1)
                {
                    if (model.AccessLevel == 0 && !model.IsOffline)
                    {
                        model.Authorizaion();
                    }
                }
            }
        }

        public ICommand SyncCommand { get; set; }

        public bool CanSyncCommandExecute(object p)
        {
            return (!model.IsOffline);
        }

        /// <summary>
        /// With access, writes the current UTC time. When the PC time-zone option is set, it also
        /// writes the local base UTC offset in minutes (UTC+3 gives 180; daylight saving is not
        /// included). Without access, it calls Authorizaion and, on success, runs itself again with
        /// null; a refused login ends the command.
        /// </summary>
        public void OnSyncCommandExecuted(object p)
        {
            if (model.AccessLevel != 0)
            {
                if (PCTime.IsTimeZoneFromPC == true)
                {
                    this.model.MMExtensionModule.SetDateTime(DateTime.UtcNow);
                    this.model.MMExtensionModule.SetTimeZone((int)TimeZoneInfo.Local.BaseUtcOffset.TotalMinutes);


                }
                else
                {
                    this.model.MMExtensionModule.SetDateTime(DateTime.UtcNow);

                }

                // Reads the clock back from the device, so the display shows what the device
                // stored rather than what was sent.
                UpdateDateTimeDevice();
            }
            else
            {
                if (model.Authorizaion()) { OnSyncCommandExecuted(null); }
            }
        }

        public ICommand SetTimeManualCommand { get; set; }

        /// <summary>
        /// Time is derived from DateTimer, so both notifications are raised; assigning an equal
        /// value raises neither.
        /// </summary>
        public DateTime DateTimer
        {
            get => _dateTimer;
            set
            {
                if (_dateTimer != value)
                {
                    _dateTimer = value;
                    NotifyPropertyChanged(nameof(Time));
                    NotifyPropertyChanged(nameof(DateTimer));
                }
            }
        }

        public string Time
        {
            get => DateTimer.ToString("HH:mm");
            set
            {
                // Parses exact "HH:mm" with the invariant culture. "07:45" keeps DateTimer's date
                // and sets 07:45:00. Invalid text shows an error and keeps the old time, and the
                // final notification makes the text box show the stored time again.
                if (DateTime.TryParseExact(value, "HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d))
                {
                    DateTimer = new DateTime(DateTimer.Year,
                                             DateTimer.Month,
                                             DateTimer.Day,
                                             d.Hour,
                                             d.Minute,
                                             0);
                }
                else
                {
                    ErrorModalDialog.ShowErrorMessage("Неправильный формат времени");
                }

                NotifyPropertyChanged(nameof(Time));
            }
        }

        public int TimeZone
        {
            get => _timeZone;
            set
            {
                if (_timeZone != value)
                {
                    // The offset is in minutes, so -720..720 spans ±12 hours. An out-of-range
                    // value is rejected with a message, and the notification still fires so the
                    // view reverts to the stored value.
                    if (value >= -720 && value <= 720)
                    {
                        _timeZone = value;
                    }
                    else
                    {
                        ErrorModalDialog.ShowErrorMessage("Вы вышли за границы диапазона,\n допустимые значения \nот -720 до 720");
                    }
                    NotifyPropertyChanged(nameof(TimeZone));
                }
            }
        }

        public bool CanSetTimeManualCommandExecute(object p)
        {
            return (!model.IsOffline);
        }

        /// <summary>
        /// Sends DateTimer exactly as entered along with TimeZone, then reads both back. Without
        /// access it uses the same authorize-then-retry pattern as OnSyncCommandExecuted.
        /// </summary>
        public void OnSetTimeManualCommandExecuted(object p)
        {
            if (model.AccessLevel != 0)
            {
                this.model.MMExtensionModule.SetDateTime(DateTimer);
                this.model.MMExtensionModule.SetTimeZone(TimeZone);

                UpdateDateTimeDevice();
            }
            else
            {
                if (model.Authorizaion()) { OnSetTimeManualCommandExecuted(null); }
            }
        }

        /// <summary>
        /// Reads the device clock and time zone into ExtensionTime. The time-zone array is used as
        /// [hours, minutes] and must hold two items, and ExtensionTime must already exist.
        /// </summary>
        private void UpdateDateTimeDevice()
        {
            this.model.MMExtensionModule.GetDateTime(out DateTime dateTime);
            ExtensionTime.SetTimeHibiscus(dateTime);
            this.model.MMExtensionModule.GetTimeZone(out int[] timeZone);
            ExtensionTime.TimeZoneHours = timeZone[0];
            ExtensionTime.TimeZoneMinutes = timeZone[1];
            ExtensionTime.UpdateTime();
        }

        #region DaylightSaving

        /// <summary>
        /// Option lists for the daylight-saving editor: Difference runs from -3 to 3, Days holds
        /// "0" to "31" (32 entries from Range(0, 32)), and Times lists whole hours from "00:00" to
        /// "23:00".
        /// </summary>
        public int[] Difference { get; } = new int[] { -3, -2, -1, 0, 1, 2, 3 };
        public string[] Months { get; } = new string[] { "Январь", "Февраль", "Март",
            "Апрель", "Май", "Июнь", "Июль", "Август", "Сентябрь", "Октябрь", "Ноябрь", "Декабрь" };
        public string[] Days { get; } = Enumerable.Range(0, 32).Select(n => n.ToString()).ToArray();
        public string[] DaysOfWeek { get; } = new string[] { "Любой день недели", "Понедельник", "Вторник", "Среда", "Четверг",
                                                              "Пятница", "Суббота", "Воскресенье"};
        public string[] Times { get; } = Enumerable.Range(0, 24).Select(n => $"{n:00}:00").ToArray();

        public DaylightSavingTimeTransition DaylightSavingTimeTransition { get; set; }

        public ICommand SetDaylightTransitionCommand { get; set; }

        public bool CanSetDaylightTransitionCommandExecute(object p)
        {
            return (!model.IsOffline);
        }

        /// <summary>
        /// Unlike the clock commands, a successful authorization continues in the same call rather
        /// than recursing, and a refused one returns without writing.
        /// </summary>
        public void OnSetDaylightTransitionCommandExecuted(object p)
        {
            if (this.model.AccessLevel == 0)
            {
                if (!this.model.Authorizaion())
                    return;
            }
            this.model.MMExtensionModule.SetDaylightSavingTimeTransition(DaylightSavingTimeTransition);
        }

        #endregion DaylightSaving

        #endregion DateTime

        #region OTAUpdate

        public ICommand UpdateFirmwareCommand { get; set; }

        public bool CanUpdateFirmwareCommandExecute(object p)
        {
            return (!model.IsOffline);
        }

        /// <summary>
        /// Uploads the file at fileFrimWarePath and applies it only if the upload reports Success.
        /// It then reads the restart code: 0x0402 and 0x0412 each show a fixed message, and any
        /// other code is shown in hex. The version is then read again so VersionPO updates. An
        /// apply result of Failure goes to CheckErrors with true instead.
        /// </summary>
        public void OnUpdateFirmwareCommandExecuted(object p)
        {
            var progressWindowError = model.UploadFirmwareVersion(fileFrimWarePath);
            model.CheckErrors(progressWindowError, false);

            if (progressWindowError.Error == ProgressWindowErrorCode.Success)
            {
                ProgressWindowError res = model.ApplyFirmwareVersion();
                if (res.Error != ProgressWindowErrorCode.Failure)
                {
                    this.model.MMExtensionModule.GetCodeRestart(out ushort code);
                    this.model.Logger.Trace("Код рестарта - " + code);
                    if (code == 0x0402)
                    {
                        ErrorModalDialog.ShowErrorMessage("Прошивка успешно применена!");
                    }
                    else if (code == 0x0412)
                    {
                        ErrorModalDialog.ShowErrorMessage("Ошибка применения прошивки");
                    }
                    else
                    {
                        ErrorModalDialog.ShowErrorMessage($"Ошибка применения прошивки\nКод рестарта - {code:X2}");
                    }

                    if (this.model.MMExtensionModule.GetVersionPO(out VersionPo version) == 0)
                    {
                        this.Version = version;
                        NotifyPropertyChanged(nameof(VersionPO));
                    }
                }
                else
                {
                    model.CheckErrors(res, true);
                }
            }
        }

        public string VersionPO
        {
            get
            {
                // Major 1, Minor 2 and Patch 3 format as "1.2.3(#" followed by Hash and ")".
                return string.Format(
                    "{0}.{1}.{2}(#{3})",
                    Version.Major,
                    Version.Minor,
                    Version.Patch,
                    Version.Hash
                    );
            }
        }

        /// <summary>
        /// Replaces the path found by CheckActualFrimwareVesion; the next firmware update uses this
        /// file.
        /// </summary>
        public void UpdateFrimwareChooseFile(string choosedFileFrimwarePath)
        {
            fileFrimWarePath = choosedFileFrimwarePath;
        }

        #endregion OTAUpdate

        public ObservableCollection<string> UsersNames { get; set; } = new ObservableCollection<string>();

        /// <summary>
        /// Starts at the PC's local time; _timeZone starts at the local base UTC offset in minutes.
        /// </summary>
        DateTime _dateTimer = DateTime.Now;

        int _timeZone = (int)TimeZoneInfo.Local.BaseUtcOffset.TotalMinutes;

        DispatcherTimer _timer;
        /// <summary>
        /// Started in the constructor with a one-second interval; each tick runs
        /// UpdateTimeExtensionByLocal.
        /// </summary>
        public DispatcherTimer timer = new DispatcherTimer();

        /// <summary>
        /// Stays null unless the firmware folder holds exactly one file or UpdateFrimwareChooseFile
        /// sets it.
        /// </summary>
        private string fileFrimWarePath;

        private VersionPo ActualFirmWareVersion { get; set; } = new VersionPo();

        public string ActualFirmWareVersionPo
        {
            get
            {
                return string.Format(
                    "{0}.{1}.{2}(#{3})",
                    this.ActualFirmWareVersion.Major,
                    this.ActualFirmWareVersion.Minor,
                    this.ActualFirmWareVersion.Patch,
                    this.ActualFirmWareVersion.Hash
                    );
            }
        }

        public DateTimeModelPC PCTime { get; set; } = new DateTimeModelPC();

        #endregion Properties

        /// <summary>
        /// Two handlers are attached to ParseConfigComplete, and both raise a refresh of every
        /// property; ParseConfigCompleted also loads the device data first. The firmware folder is
        /// scanned and the clock timer started at construction.
        /// </summary>
        public DeviceModelView()
        {
            DeleteUserCommand = new LambdaCommand(OnDeleteUserCommandExecuted);
            EditAdminData = new LambdaCommand(OnEditAdminDataCommandExecuted);
            AddNewUser = new LambdaCommand(OnAddNewUserCommandExecuted);
            SyncCommand = new LambdaCommand(OnSyncCommandExecuted, CanSyncCommandExecute);
            SetTimeManualCommand = new LambdaCommand(OnSetTimeManualCommandExecuted, CanSetTimeManualCommandExecute);
            SetDaylightTransitionCommand = new LambdaCommand(OnSetDaylightTransitionCommandExecuted, CanSetDaylightTransitionCommandExecute);
            this.DateInfo = new DateInfo();
            model.ParseConfigComplete += ParseConfigCompleted;
            CheckForAccessCommand = new LambdaCommand(OnCheckForAccessCommandExecuted);
            UpdateFirmwareCommand = new LambdaCommand(OnUpdateFirmwareCommandExecuted, CanUpdateFirmwareCommandExecute);
            this.DaylightSavingTimeTransition = new DaylightSavingTimeTransition();
            CheckActualFrimwareVesion();
            timer.Tick += new EventHandler(UpdateTimeExtensionByLocal);
            timer.Interval = new TimeSpan(0, 0, 1);
            timer.Start();
            model.ParseConfigComplete += new System.Action(this.Model_ParseConfigComplete);
        }

        #region UpdateTime

        private void Model_ParseConfigComplete()
        {
            // A null property name tells bindings that every property may have changed.
            NotifyPropertyChanged(null);
        }

        /// <summary>
        /// Runs on the dispatcher thread on each timer tick; the device clock is skipped until
        /// GetInfoData has created ExtensionTime.
        /// </summary>
        public void UpdateTimeExtensionByLocal(object sender, EventArgs e)
        {
            if (ExtensionTime != null) { ExtensionTime.UpdateTime(); }
            PCTime.UpdateTime();
        }

        #endregion UpdateTime

        /// <summary>
        /// Does nothing offline. Otherwise it replaces ExtensionTime with a fresh instance before
        /// UpdateDateTimeDevice fills it, and replaces DaylightSavingTimeTransition with the object
        /// read from the device before calling UpdateParam.
        /// </summary>
        public void GetInfoData()
        {
            if (!model.IsOffline)
            {
                this.model.MMExtensionModule.GetSerialNum(out int serialNum);
                this.SerialNumber = serialNum.ToString();
                this.model.MMExtensionModule.GetDateofManufacture(out string dateofManufacture);
                this.DateOfManufacture = dateofManufacture;
                ExtensionTime = new DateTimeModelDevice();
                UpdateDateTimeDevice();
                this.model.MMExtensionModule.GetDaylightSavingTimeTransition(out DaylightSavingTimeTransition daylightSavingTimeTransition);
                DaylightSavingTimeTransition = daylightSavingTimeTransition;
                DaylightSavingTimeTransition.UpdateParam();
                if (this.model.MMExtensionModule.GetVersionPO(out VersionPo version) == 0)
                {
                    this.Version = version;
                    NotifyPropertyChanged(nameof(VersionPO));
                }
                // Removes any earlier subscription first, so repeated config parses keep a single
                // AccessChanged handler.
                model.AccessChanged -= Model_AccessChanged;
                model.AccessChanged += Model_AccessChanged;
            }
        }

        private void Model_AccessChanged()
        {
            // Invoke runs the body on the UI thread and waits for it, so the bound CurrentUser and
            // UsersData are changed on the thread their bindings use.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Level 2 reads only the current user's name. Level 3 also reloads the security
                // settings and the user list. Other levels change nothing here.
                if (model.AccessLevel == 2)
                {
                    if (model.MMExtensionModule.ReadCurrentUserData(out ELRITOR.Infrastructure.MemoryMaps.Func0x41.UserTypes.UserData0x41 user) == 0)
                    {
                        CurrentUser.NameUser = user.Name;
                    }
                }

                if (model.AccessLevel == 3)
                {
                    // The list is cleared before any read, so a failed read leaves it empty.
                    UsersData.Clear();

                    if (model.MMExtensionModule.ReadCurrentUserData(out ELRITOR.Infrastructure.MemoryMaps.Func0x41.UserTypes.UserData0x41 user) == 0)
                    {
                        CurrentUser.NameUser = user.Name;
                        //Get security info
                        model.MMExtensionModule.GetSecuritySettings(out ELRITOR.Infrastructure.MemoryMaps.Func0x41.UserTypes.InformationSecurity informationSecurity);
                        this.InformationSecurity.SetValues(informationSecurity);

                        //Get users
                        if (model.MMExtensionModule.ReadUserData("", out ObservableCollection<ELRITOR.Infrastructure.MemoryMaps.Func0x41.UserTypes.UserData0x41> usersData) == 0)
                        {
                            foreach (var userData in usersData)
                            {
                                // Only entries with Code 2 are listed; entries with any other code
                                // are skipped.
                                if (userData.Code == 2)
                                {
                                    UsersData.Add(new UserModel
                                    {
                                        NameUser = userData.Name,
                                    });
                                }
                            }
                        }
                    }
                }
            });
        }

        private void ParseConfigCompleted()
        {
            GetInfoData();
            NotifyPropertyChanged(null);
        }

        private void CheckActualFrimwareVesion()
        {
            try
            {
                // Looks in the "firmware" folder beside the executable. Exactly one file sets the
                // path and ActualFirmWareVersion; an empty folder or several files only write a
                // console message and leave the path unset. A missing folder throws, and the
                // exception message goes to the trace log.
                string[] filePaths = Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "firmware"));

                if (filePaths.Length == 1)
                {
                    fileFrimWarePath = Path.GetFullPath(filePaths[0]);
                    this.ActualFirmWareVersion = FirmwareVersionChecker.GetFirmwareVersion(fileFrimWarePath);
                }
                else if (filePaths.Length == 0)
                {
                    Console.WriteLine("Папка пуста");
                }
                else
                {
                    Console.WriteLine("В папке несколько файлов");
                }
            }
            catch (Exception ex)
            {
                model.Logger.Trace(ex.Message);
            }
        }
    }
}
