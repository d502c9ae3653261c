/*
 * Backs the device screens: device identity, firmware versions, users and rights, time
 * synchronization settings, and the synchronization journal, all read from and written to the
 * connected device through model.MMHibiscus. All device state lives in the shared instance
 * returned by DeviceModel.GetInstans(). The constructor subscribes to ParseConfigComplete, and
 * only when that event fires does it start the journal download, build SyncSettings and the two
 * time commands, and read device data in GetInfoData, which in turn subscribes to further model
 * events. Several commands check model.AccessLevel, call model.Authorizaion when it is zero, and
 * run themselves again on success. A one-second DispatcherTimer refreshes the displayed device and
 * PC clocks.
 */
using ELRITOR.Dialogs;
using ELRITOR.Infrastructure.MemoryMaps.Func0x41.UserTypes;
using ELRITOR.Model;
using ELRITOR.Model.BaseModels;
using ELRITOR.Command;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using ELRITOR.Model.HibiscusModels;
using static System.TimeZoneInfo;

using DeviceConfiguration.Sections;

using Infrastructure.MemoryMaps.Func0x41;
using System.ComponentModel;
using ModbusLib;
using ELRITOR.Helpers;
using System.Windows.Controls.Primitives;

namespace ELRITOR.ModelView.ElritorViewModels
{
    /// <summary>
    /// Derives from Notifier, whose NotifyPropertyChanged raises change notifications for bindings
    /// by property name.
    /// </summary>
    public class DeviceModelView : Notifier
    {
        private ObservableCollection<UserModel> usersData;
        /// <summary>
        /// The administrator is held apart from UsersData, so every list of all user names has to
        /// add it separately.
        /// </summary>
        public UserModel Admin
        {
            get { return admin; }
            set
            {
                admin = value;
                NotifyPropertyChanged("Admin");
                NotifyPropertyChanged("AllUsers");
            }
        }
        private DateInfo dateInfo;
        private UserModel admin;
        private TypeConnection typeConnection;
        public DateInfo DateInfo
        {
            get { return dateInfo; }
            set
            {
                dateInfo = value;
                NotifyPropertyChanged("DateInfo");
            }
        }
        public TypeConnection TypeConnection
        {
            get { return typeConnection; }
            set
            {
                typeConnection = value;
                NotifyPropertyChanged("TypeConnection");
            }
        }
        public DaylightSavingTimeTransition DaylightSavingTimeTransition { get; set; }
        #region DeviceInformation
        /// <summary>
        /// Each access calls GetInstans, and the view model keeps no reference of its own, so every
        /// member reads the same shared device state.
        /// </summary>
        public DeviceModel model => DeviceModel.GetInstans();
        public DevInfo DevInfo { get => model.DevInfo; }
        public Ethernet Ethernet { get => model.Ethernet; }
        public string[] Difference { get; } = { "-3", "-2", "-1", "0", "1", "2", "3" };
        public int CountWrongPass { 
            get => countWrongPass; 
            set
            {
                    countWrongPass = value;
                NotifyPropertyChanged("CountWrongPass");
            }
        }
        public int DurationOfPassProhibition {
            get => durationOfPassProhibition;
            set
            {
                    durationOfPassProhibition = value;
                NotifyPropertyChanged("DurationOfPassProhibition");

            }
        }
        private int countWrongPass = 5;
        private int durationOfPassProhibition = 300;
                                                     /// <summary>
                                                     /// VersionBFPO joins the first two elements of
                                                     /// DevInfo.BfpoVersion as "major.minor", so {2, 7}
                                                     /// gives "2.7". BfpoVersion must hold at least two
                                                     /// elements.
                                                     /// </summary>
                                                     public string SerialNumber { get; set; } = "0"; public string DateOfManufacture { get; set; } = ""; public string VersionBFPO { get { return DevInfo.BfpoVersion[0].ToString() + "." + DevInfo.BfpoVersion[1].ToString(); } }
        public ObservableCollection<UserModel> UsersData 
        {
            get => usersData;
            set
            {
                usersData = value;
                NotifyPropertyChanged("UsersData");
                NotifyPropertyChanged("AllUsers");
            }
        }

        /// <summary>
        /// Month names in calendar order, so index 0 is January and index 11 is December.
        /// </summary>
        public string[] Months { get; } = { "Январь", "Февраль", "Март",
        "Апрель", "Май", "Июнь", "Июль", "Август", "Сентябрь", "Октябрь",
        "Ноябрь", "Декабрь" };

        /// <summary>
        /// Holds 32 entries: index 0 is "Последний" (last), and index n is day n, so a selected
        /// index maps straight to a day number for 1 to 31.
        /// </summary>
        public List<string> Days { get; } = Enumerable.Concat(new[] { "Последний" }, Enumerable.Range(1, 31).Select(n => n.ToString())).ToList();


        /// <summary>
        /// Index 0 is "Любой" (any), then Monday is 1 through Sunday at 7.
        /// </summary>
        public string[] DaysOfWeek { get; } = { "Любой", "Понедельник", "Вторник", "Среда",
        "Четверг", "Пятница", "Суббота", "Воскресенье" };


        /// <summary>
        /// Holds six entries: index 0 is "Последний" (last), then weeks 1 to 5 at indices 1 to 5.
        /// </summary>
        public List<string> WeekNumbers { get; } = Enumerable.Concat(new[] { "Последний" }, Enumerable.Range(1, 5).Select(n => n.ToString())).ToList();


        /// <summary>
        /// Holds 24 whole-hour labels, "00:00" through "23:00", so the index equals the hour.
        /// </summary>
        public string[] Times { get; } = Enumerable.Range(0, 24).Select(n => $"{n:00}:00").ToArray();

        public string[] ExtModuleList { get; } = { "Отсутствует", "Присутствует" };

        /// <summary>
        /// Value is the code stored in settings and DisplayName is the text shown, so "110" is
        /// stored as 1.
        /// </summary>
        public List<TypeAndValue<int>> VoltageList { get; }
            = new List<TypeAndValue<int>>()
            {
                new TypeAndValue<int>() { DisplayName = "220", Value = 0 },
                new TypeAndValue<int>() { DisplayName = "110", Value = 1},
                new TypeAndValue<int>() { DisplayName = "24" , Value = 2}
            };

        /// <summary>
        /// Ethernet variant codes 0 to 4 in the same order as their labels.
        /// </summary>
        public List<TypeAndValue<int>> EthTypeList { get; }
            = new List<TypeAndValue<int>>()
            {
                new TypeAndValue<int>() { DisplayName = "1xTX", Value =0 },
                new TypeAndValue<int>() { DisplayName = "1xFX", Value =1 },
                new TypeAndValue<int>() { DisplayName = "2xTX", Value =2 },
                new TypeAndValue<int>() { DisplayName = "2xFX", Value =3 },
                new TypeAndValue<int>() { DisplayName = "2xTX 2xSFP", Value =4 },
            };

        /// <summary>
        /// The code equals the number of RS-485 ports, from 0 ("нет", none) up to 6.
        /// </summary>
        public List<TypeAndValue<int>> CountRS485List { get; }
            = new List<TypeAndValue<int>>()
            {
                new TypeAndValue<int>() { DisplayName = "нет", Value = 0},
                new TypeAndValue<int>() { DisplayName = "1RS", Value = 1},
                new TypeAndValue<int>() { DisplayName = "2RS", Value = 2},
                new TypeAndValue<int>() { DisplayName = "3RS", Value = 3},
                new TypeAndValue<int>() { DisplayName = "4RS", Value = 4},
                new TypeAndValue<int>() { DisplayName = "5RS", Value = 5},
                new TypeAndValue<int>() { DisplayName = "6RS", Value = 6},
            };

        public string[] GSMList { get; } = { "SIM:Нет", "SIM:Есть" };

        /// <summary>
        /// Does nothing when the settings, the SetPoints list or the entry is missing, or when the
        /// index is out of range, so a short SetPoints list never throws here.
        /// </summary>
        private void SetSetPointValueIfExists(int index, byte value)
        {
            if (model?.Settings?.SetPoints == null)
                return;
            if (index < 0 || index >= model.Settings.SetPoints.Count)
                return;
            if (model.Settings.SetPoints[index] is null)
                return;
            model.Settings.SetPoints[index].Value = value;
        }

        /// <summary>
        /// Mirrors five factory settings into DevInfo and into Settings.SetPoints at the same
        /// indices. FCandCSettingsList must hold at least 21 entries, because index 20 is read.
        /// Each Value is narrowed to byte. Runs from Model_PrepareToExportConfig, so an exported
        /// configuration carries the current values.
        /// </summary>
        public void CopyDevInfoFromSettings()
        {
            var settingsList = model.FCandCModel.FCandCSettingsList;
            byte powerCode = (byte)settingsList[0].Value;
            byte countRs485 = (byte)settingsList[1].Value;
            byte ethType = (byte)settingsList[2].Value;
            byte gsmModule = (byte)settingsList[3].Value;
            byte setting20 = (byte)settingsList[20].Value;

            // Only the first four values have DevInfo fields. Setting 20 goes to SetPoints alone.
            model.DevInfo.PowerCode = powerCode;
            model.DevInfo.CntRs485 = countRs485;
            model.DevInfo.EthType = ethType;
            model.DevInfo.GsmModule = gsmModule;

            SetSetPointValueIfExists(0, powerCode);
            SetSetPointValueIfExists(1, countRs485);
            SetSetPointValueIfExists(2, ethType);
            SetSetPointValueIfExists(3, gsmModule);
            SetSetPointValueIfExists(20, setting20);

            // Called last, so DevInfo refreshes once after all four fields are set.
            model.DevInfo.UpdateData();
        }

        private VersionPo versionCP = new VersionPo();
        public VersionPo VersionCP
        {
            get { return versionCP; }
            set
            {
                versionCP = value;
                NotifyPropertyChanged("VersionCP");
            }
        }
        private VersionPo versionKM = new VersionPo();
        public VersionPo VersionKM
        {
            get { return versionKM; }
            set
            {
                versionKM = value;
                NotifyPropertyChanged("VersionKM");
            }
        }
        private VersionPo versionAUX = new VersionPo();
        public VersionPo VersionAUX
        {
            get { return versionAUX; }
            set
            {
                versionAUX = value;
                NotifyPropertyChanged("VersionAUX");
            }
        }
        private VersionPo versionExtModule = new VersionPo();
        public VersionPo VersionExtModule
        {
            get { return versionExtModule; }
            set
            {
                versionExtModule = value;
                NotifyPropertyChanged("VersionExtModule");
            }
        }
        
        public bool IsVersionCPGreater { get; set; }
        public bool IsVersionKMGreater { get; set; }
        /// <summary>
        /// Returns Red when the flag is set, otherwise a brush parsed from the hex string. A new
        /// brush is built on every read. The flag has no notification of its own, so
        /// CheckVersionsOnGreater raises this property by name.
        /// </summary>
        public Brush VersionCPColor
        {
            get
            {
                if (IsVersionCPGreater)
                    return System.Windows.Media.Brushes.Red;
                else 
                    return (SolidColorBrush)new BrushConverter().ConvertFromString("#22b14c"); 
            }
        }
        public Brush VersionKMColor
        {
            get
            {
                if (IsVersionKMGreater)
                    return System.Windows.Media.Brushes.Red;
                else
                    return (SolidColorBrush)new BrushConverter().ConvertFromString("#22b14c");
            }
        }
        /// <summary>
        /// Compares the versions known to FrimwareBase with those last read from the device, then
        /// notifies both colour properties. Call it again after either side changes: after device
        /// reads, after an upload, and at startup.
        /// </summary>
        public void CheckVersionsOnGreater()
        {
            IsVersionKMGreater = FirmwareVersionChecker.IsVersionGreater(model.FrimwareBase.VersionKM, VersionKM);
            IsVersionCPGreater = FirmwareVersionChecker.IsVersionGreater(model.FrimwareBase.VersionCP, VersionCP);
            
            NotifyPropertyChanged("VersionCPColor");
            NotifyPropertyChanged("VersionKMColor");
        }
        /// <summary>
        /// Builds a new collection on each read, with the administrator first and then UsersData in
        /// order. With the three default engineers it yields four names.
        /// </summary>
        public ObservableCollection<string> AllUsersName
        {
            get
            {
                var tmp = new ObservableCollection<string>();
                tmp.Add(Admin.NameUser);
                foreach(var user in UsersData)
                    tmp.Add(user.NameUser);
                return tmp;
            }
        }

        #endregion

        public ICommand StartUploadFirmware { get; set; }
        /// <summary>
        /// The command is enabled only while a device is connected.
        /// </summary>
        public bool CanStartUploadFirmware(object p) => model.IsOffline == false;
        /// <summary>
        /// At access level 0 this authorizes first and, on success, runs again with a null
        /// parameter.
        /// </summary>
        public void OnStartUploadFirmwareCommand(object p)
        {
            if (model.AccessLevel == 0)
            {
                if (model.Authorizaion())
                {
                    OnStartUploadFirmwareCommand(null);
                }
            }
            else
            {
                // Before the dialog opens, NeedInitSettings runs (if anyone subscribed), and
                // IsShouldStopForTime is set. LoadLog sets the same flag during the journal
                // download.
                NeedInitSettings?.Invoke();
                model.IsShouldStopForTime = true;
                // Runs only after a successful upload. It waits for the interfaces to restart,
                // then rereads and recompares the versions, then checks the settings section.
                if (UploadFirmwareFileModalDialog.ShowUploadFirmware(model.FrimwareBase))
                {
                    model.AwaitRestartInterfaces();
                    GetVersionFromDevice();
                    CheckVersionsOnGreater();
                    model.CheckSettingsSection(model.FCandCModel, true);
                }
                // Cleared after both a successful and a cancelled upload.
                model.IsShouldStopForTime = false;
            }
        }
        public ICommand CheckForAccessCommand { get; set; }
        /// <summary>
        /// Only the int 1 acts. It authorizes only when access is 0 and a device is connected. Any
        /// other value, or a non-int, is ignored.
        /// </summary>
        public void OnCheckForAccessCommandExecuted(object p)
        {
            if (p is int)
            {
                int startIndex = (int)p;
                switch (startIndex)
                {
                    case 1:
                        {
                            {
                                if (model.AccessLevel == 0 && !model.IsOffline)
                                    model.Authorizaion();
                            }
                        }
                        break;
                    default:
                        return;
                }
            }
        }
        public ICommand DeleteUserCommand { get; }
        /// <summary>
        /// Deletes the user on the device by name. Model_AccessChanged then reloads UsersData from
        /// the device, but only at access level 3.
        /// </summary>
        private void OnDeleteUserCommandExecuted(object p)
        {
            if (p == null) return;
            var userName = p as UserModel;
            if (userName is not null)
            {
                model.MMHibiscus.DeleteUser(userName.NameUser);
                Model_AccessChanged();
            }
        }
        public ICommand AddNewUser { get; }
        /// <summary>
        /// The limit of three engineers is checked before the null parameter. The dialog returns
        /// null when cancelled, and then nothing is added.
        /// </summary>
        private void OnAddNewUserCommandExecuted(object p)
        {
            if (UsersData.Count == 3)
            {
                ErrorModalDialog.ShowErrorMessage("Достигнуто максимальное колличество пользователей-инженеров - 3");
                return;
            }
            if (p == null) return;
            UserModel newUser = UserEditModalWindow.ShowAddNewUserData(model);
            if (newUser != null)
            {
                UsersData.Add(newUser);
            }
        }
        public ICommand EditAdminData { get; }

        /// <summary>
        /// The edit dialog changes the passed object in place, so its name and password are copied
        /// first. A "Cancel" result restores them.
        /// </summary>
        private void OnEditAdminDataCommandExecuted(object p)
        {
            if (p == null) return;
            var userName = p as UserModel;
            if (userName is not null)
            {
                var tmpUser = new UserModel()
                {
                    NameUser = userName.NameUser,
                    PassUser = userName.PassUser
                };
                if (UserEditModalWindow.ShowEditUserData(model, userName) == "Cancel")
                {
                    userName.PassUser = tmpUser.PassUser;
                    userName.NameUser = tmpUser.NameUser;
                }
            }
        }

        /// <summary>
        /// Packs three bytes: 1 in bits 16–23, the source in bits 8–15, the sub-source in bits 0–7.
        /// </summary>
        public UInt32 GetIdSource()
        {
            UInt32 idSource = 0;
            UInt32 idSubSource = 0;
            UInt32 id1 = 1;

            // Enum values below 6 use source 4 with the enum value as sub-source. For value 2 the
            // result is 0x010402 = 66562.
            if ((int)TypeConnection < 6)
            {
                idSource = 4;
                idSubSource = (UInt32)TypeConnection;
            }
            else
            {
                // USB gives 0x010700 and ModbusTCP gives 0x010600. Any other value of 6 or more
                // leaves the source at 0, giving 0x010000.
                switch (TypeConnection)
                {
                    case TypeConnection.USB:
                        idSource = 7;
                        break;
                    case TypeConnection.ModbusTCP:
                        idSource = 6;
                        break;
                    default:
                        break;
                }
            }
            var result = ((id1 & 0xFF) << (8 * 2)) |
                      ((idSource & 0xFF) << (8 * 1)) |
                      ((idSubSource & 0xFF) << (8 * 0));
            return result;
        }
        public ICommand SyncCommand { get; set; }

        /// <summary>
        /// The command is created only in DeviceModel_ParseConfigComplete, after SyncSettings
        /// exists, so the checks below always find it set.
        /// </summary>
        public bool CanSyncCommandExecute(object p) => model.IsOffline == false;

        public void OnSyncCommandExecuted(object p)
        {
            // Manual sync is refused while any of the three sync channels is active.
            // Model_ActiveChannelSyncChanged keeps these flags up to date.
            if (SyncSettings.IsCheckedNum_1 || SyncSettings.IsCheckedNum_2 || SyncSettings.IsCheckedNum_3)
            {
                ErrorModalDialog.ShowErrorMessage("В данный момент существует активный источник времени.\nДля ручной синхронизации отключите все источники");
                return;
            }
            if (model.AccessLevel != 0)
            {
                var id = GetIdSource();
                //Посчитали время (общее кол-во тиков (это 100 нс))
                var systeTime = DateTimeOffset.UtcNow - new DateTimeOffset(1970, 1, 1, 0, 0, 0, TimeSpan.Zero);
                // Ticks are 100 ns, so dividing by 10 gives microseconds since the Unix epoch. 1.5
                // s is 15,000,000 ticks, which becomes 1,500,000.
                UInt64 ticksSync = (UInt64)(systeTime.Ticks / 10);

                //если выбрано "Часовой пояс от ПК", записываем в устройство пояс от ПК
                if (PCTime.IsTimeZoneFromPC == true)
                    model.MMHibiscus.SetTimeZone((int)Local.BaseUtcOffset.TotalMinutes);

                //записали в устройство время по ELRITOR
                model.MMHibiscus.SetDateTimeELRITOR(id, ticksSync);

                // Reads the time back from the device so the display shows what the device
                // accepted.
                UpdateDateTimeDevice();
            }
            else
            {
                if (model.Authorizaion())
                {
                    // After successful authorization the method runs again. The access check then
                    // passes, and the time is taken anew.
                    OnSyncCommandExecuted(null);
                }
            }
        }

        public ICommand SetTimeManualCommand { get; set; }

        public bool CanSetTimeManualCommandExecute(object p) => model.IsOffline == false;

        public void OnSetTimeManualCommandExecuted(object p)
        {
            if (SyncSettings.IsCheckedNum_1 || SyncSettings.IsCheckedNum_2 || SyncSettings.IsCheckedNum_3)
            {
                ErrorModalDialog.ShowErrorMessage("В данный момент существует активный источник времени.\nДля ручной синхронизации отключите все источники");
                return;
            }
            if (model.AccessLevel != 0)
            {
                // Whether daylight saving is active is judged for the entered date, before the
                // time is converted.
                bool isActiveDS = DaylightSavingTimeTransition.IsActiveDaylightSaving(DateTimer);

                // DateTimer counts as local time in the TimeZone offset. For example, 12:00 with
                // TimeZone 180 becomes 09:00 UTC, and with daylight saving active and a difference
                // of 1 it becomes 08:00.
                DateTime manualDateAndTimeUtc = DateTimer.AddMinutes(-TimeZone);
                
                if(isActiveDS)
                    manualDateAndTimeUtc = manualDateAndTimeUtc.AddHours(-LastDiffDaylightSaving);

                DateTime referenceTimeUtc = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

                //Определите разницу в тиках.
                var systeTime = manualDateAndTimeUtc - referenceTimeUtc;
                UInt64 ticksSet = (UInt64)(systeTime.Ticks / 10);

                var id = GetIdSource();

                //записали в устройство время ELRITOR
                model.MMHibiscus.SetTimeZone(TimeZone);
                model.MMHibiscus.SetDateTimeELRITOR(id, ticksSet);

                UpdateDateTimeDevice();
            }
            else
            {
                if (model.Authorizaion())
                {
                    OnSetTimeManualCommandExecuted(null);
                }
            }
        }

        /// <summary>
        /// ExtensionTime must be set before this runs. GetInfoData creates it just before its first
        /// call.
        /// </summary>
        private void UpdateDateTimeDevice()
        {
            //Запросили из устройства
            model.MMHibiscus.GetTimeZoneWithDaylight(out short timeZonefromdivais);
            model.MMHibiscus.GetDateTime(out DateTime timefromdevise);

            // Device time plus the zone offset including daylight saving, in minutes. 10:00 with
            // 180 shows as 13:00.
            ExtensionTime.SetTimeHibiscus(timefromdevise.AddMinutes(timeZonefromdivais));
            model.MMHibiscus.GetTimeZone(out var timeZoneTuple);
            // The plain zone comes back as two elements: hours at index 0 and minutes at index 1.
            ExtensionTime.TimeZoneHours = timeZoneTuple[0];
            ExtensionTime.TimeZoneMinutes = timeZoneTuple[1];
            ExtensionTime.UpdateTime();
        }

        public ICommand SetDaylightTransitionCommand { get; set; }
        public bool CanSetDaylightTransitionCommandExecute(object p) => model.IsOffline == false;
        /// <summary>
        /// Enabled only while a device is connected. A zero result counts as success.
        /// </summary>
        public void OnSetDaylightTransitionCommandExecuted(object p)
        {
            MB_ErrorCodes res = model.MMHibiscus.SetDaylightSavingTimeTransition(DaylightSavingTimeTransition);
            if (res == 0)
            {
                model.SendMessageToBottomLine("Параметры перехода на зимнее/летнее время записаны успешно", false, ColorBottomLine.Success);
                UpdateDateTimeDevice();
                // The new hour difference is what manual time setting subtracts from then on.
                LastDiffDaylightSaving = DaylightSavingTimeTransition.DSTHoursDifference;
            }
            else
            {
                model.SendMessageToBottomLine(MB_ErrorCodesExtensions.ToString(res), true, ColorBottomLine.Error);
            }
        }

        /// <summary>
        /// Hours of the daylight-saving shift. Set by GetInfoData and by each successful
        /// daylight-saving write.
        /// </summary>
        private int LastDiffDaylightSaving;
        private DispatcherTimer _timer;
        #region Journal
        public DateTimeModelDevice ExtensionTime { get; set; }
        /// <summary>
        /// Set when a download returns code 200. It is never reset here.
        /// </summary>
        public bool FullLogDownloaded = false;
        public ObservableCollection<ELRITOR.Infrastructure.MemoryMaps.Func0x41.UserTypes.EventSyncJournalElement>
            EventMessageElements { get; set; }
                             = new ObservableCollection<ELRITOR.Infrastructure.MemoryMaps.Func0x41.UserTypes.EventSyncJournalElement>();
        /// <summary>
        /// Size of the first journal batch, requested by LoadLog.
        /// </summary>
        private const uint recordsForDownloadStart = 20;
        /// <summary>
        /// Must be called on a thread with a synchronization context, or
        /// FromCurrentSynchronizationContext throws. The continuation runs whether the download
        /// succeeded or failed.
        /// </summary>
        public void LoadLog()
        {
            if(!model.IsOffline) 
            {
                model.IsShouldStopForTime = true;
                // The continuation runs on the UI context. The journal-update handler and the row
                // renumbering are attached only after the first batch has finished downloading,
                // once however often the configuration is parsed again.
                GetAnotherLogsAsync(recordsForDownloadStart).ContinueWith(_ => 
                {
                    // Numbers the first batch directly, because the renumbering handler is not
                    // attached while AddRange runs.
                    EventMessageElements_CollectionChanged(null, null);
                    model.IsShouldStopForTime = false;
                    model.NeedUpdateSyncJournal -= Model_MessageLogsChanged;
                    model.NeedUpdateSyncJournal += Model_MessageLogsChanged;
                    EventMessageElements.CollectionChanged -= EventMessageElements_CollectionChanged;
                    EventMessageElements.CollectionChanged += EventMessageElements_CollectionChanged;
                },TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        /// <summary>
        /// Numbers rows from 1 in list order, across the whole collection, on every change. An
        /// insert at the top therefore renumbers every row.
        /// </summary>
        private void EventMessageElements_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs? e)
        {
            for (int i = 0; i < EventMessageElements.Count; i++)
                EventMessageElements[i].RowNumber = i + 1;
        }

        /// <summary>
        /// Fetches records added to the device journal since the newest one held. Nothing happens
        /// until at least one record is loaded.
        /// </summary>
        private void Model_MessageLogsChanged()
        {
            ObservableCollection<ELRITOR.Infrastructure.MemoryMaps.Func0x41.UserTypes.EventSyncJournalElement> eventmessageList;

            if(model.MMHibiscus == null)
                return;

            //узнаем ид последнего сообщения журнала (если он изменился - доскачиваем нужное кол-во записей)
            if (model.MMHibiscus.GetEventLogInfo(TypeJournal.SyncJournal, out var obj) == MB_ErrorCodes.NO_ERROR
                && obj is not null && EventMessageElements.Count > 0
                && EventMessageElements[0].RecordNumber != obj.IdLastRecord)
            {
                model.Logger.Trace($"ЖС: ID в журнале синхронизации обновился: id в конфигураторе - {EventMessageElements[0].RecordNumber}, id в устройстве - {obj.IdLastRecord}");
                if (model.MMHibiscus.GetUpdatedMessageLog(TypeJournal.SyncJournal, 0,
                    (uint)(obj.IdLastRecord - EventMessageElements[0].RecordNumber), EventMessageElements.First().RecordNumber, out eventmessageList) == MB_ErrorCodes.NO_ERROR
                    && eventmessageList is not null)
                {
                    try
                    {
                        // The change goes through the dispatcher, so the bound collection is
                        // modified on the UI thread.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            // Inserting at 0 from the last element backwards keeps the downloaded
                            // order, so the first downloaded record ends up at the top.
                            for (int i = eventmessageList.Count - 1; i >= 0 ; i--)
                            {
                                EventMessageElements.Insert(0, eventmessageList[i]);
                            }
                        });
                    }
                    catch (Exception)
                    {
                    }
                }
                // Logs the case where the request succeeded but returned no records.
                if(eventmessageList != null && eventmessageList.Count == 0)
                    model.Logger.Trace($"ЖС: В журнал ничего не добавилось, но что-то качалось");
            }
        }

        /// <summary>
        /// Runs on a thread pool thread and returns true only when a batch was appended.
        /// </summary>
        public Task<bool> GetAnotherLogsAsync(uint recordsForDownload)
        {

            return Task.Run(() =>
            {
                try
                {
                    if (model.IsOffline)
                        return false;

                    model.Logger.Info("Скачивание журнала");
                    // Starts at the count already held, so each call fetches the next page below
                    // the existing records.
                    int startIndex = EventMessageElements.Count;
                    // The newest held record number anchors the download. UInt64.MaxValue stands
                    // in when nothing is loaded yet.
                    ulong lastMessageHash = EventMessageElements.Count > 0 ? EventMessageElements.First().RecordNumber : UInt64.MaxValue;
                    ObservableCollection<ELRITOR.Infrastructure.MemoryMaps.Func0x41.UserTypes.EventSyncJournalElement> eventMessageList;
                    var errorResult = model.MMHibiscus.DownloadSyncLogsInRange(TypeJournal.SyncJournal, (uint)startIndex, recordsForDownload, lastMessageHash, out eventMessageList);
                    if (errorResult == ModbusLib.MB_ErrorCodes.NO_ERROR)
                    {
                        // Appends through the dispatcher, because this code runs off the UI
                        // thread.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            EventMessageElements.AddRange(eventMessageList);
                        });
                        return true;
                    }
                    else if ((int)errorResult == 200)
                    {
                        FullLogDownloaded = true;
                        return false;
                    }
                    else
                    {
                        model.Logger.Error("Произошла ошибка при скачивании журнала - " + MB_ErrorCodesExtensions.ToString(errorResult));
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    model.Logger.Error("Произошла ошибка при скачивании журнала -" + ex.Message);
                    return false;
                }
            }
            );
        }

        /// <summary>
        /// Tick handler of the one-second timer. ExtensionTime is null until GetInfoData first
        /// runs, so it is checked.
        /// </summary>
        public void UpdateTimeExtensionByLocal(object sender, EventArgs e)
        {
            if (ExtensionTime != null)
                ExtensionTime.UpdateTime();
            PCTime.UpdateTime();
        }

        #endregion

        private DateTime _dateTimer = DateTime.Now;

        /// <summary>
        /// Notifies only on a real change, and notifies Time too, because Time is formatted from
        /// this value.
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

        /// <summary>
        /// Text that does not parse as HH:mm:ss in the invariant culture, such as "25:00:00",
        /// leaves DateTimer unchanged. The notification then makes the binding show the previous
        /// value again. A valid time keeps the date part.
        /// </summary>
        public string Time
        {
            get => DateTimer.ToString("HH:mm:ss");
            set
            {
                if (DateTime.TryParseExact(value, "HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime dt1))
                {
                    DateTimer = new DateTime(DateTimer.Year, DateTimer.Month, DateTimer.Day,
                        dt1.Hour, dt1.Minute, dt1.Second);
                }
                NotifyPropertyChanged(nameof(Time));
            }
        }
        /// <summary>
        /// Formatted as Major.Minor.Patch(#Hash) from Version, which GetVersionFromDevice replaces
        /// with the CP version.
        /// </summary>
        public string VersionPO => $"{Version.Major}.{Version.Minor}.{Version.Patch}(#{Version.Hash})";

        private VersionPo Version { get; set; } = new VersionPo();

        public InformationSecurity InformationSecurity { get; set; } = new InformationSecurity();
        public ICommand SetInformationSecurityCommand { get; set; }
        /// <summary>
        /// Its can-execute is CanSetDaylightTransitionCommandExecute, which only checks that a
        /// device is connected. A zero result counts as success.
        /// </summary>
        public void OnSetInformationSecutrityCommandExecuted(object p)
        {
            MB_ErrorCodes res = model.MMHibiscus.SetSecuritySettings(InformationSecurity);
            if (res == 0)
            {
                model.SendMessageToBottomLine($"Настройки безопасности успешно записаны в устройство", false, ColorBottomLine.Success);
            }
            else
            {
                model.SendMessageToBottomLine(MB_ErrorCodesExtensions.ToString(res), true, ColorBottomLine.Error);
            }

        }

        private UserModel currentUser = new UserModel();
        /// <summary>
        /// Model_AccessChanged sets NameUser on the existing object and does not replace it.
        /// </summary>
        public UserModel CurrentUser { get => currentUser; set { currentUser = value; NotifyPropertyChanged("CurrentUser"); } }

        /// <summary>
        /// Starts at the PC's base UTC offset in minutes, excluding daylight saving.
        /// </summary>
        private int _timeZone = (int)Local.BaseUtcOffset.TotalMinutes;
        public int TimeZone
        {
            get => _timeZone;
            set
            {
                if (_timeZone != value)
                {
                    // Accepts minutes from -720 to 720, that is ±12 h. A value such as 800 shows
                    // an error and keeps the old value.
                    if(value >= -720 && value <= 720)
                    {
                        _timeZone = value;
                    }
                    else
                    {
                        ErrorModalDialog.ShowErrorMessage("Вы вышли за границы диапазона,\n допустимые значения \nот -720 до 720");
                    }
                    // Raised even after a rejected value, so the bound field reverts to the kept
                    // value.
                    NotifyPropertyChanged(nameof(TimeZone));
                }
            }
        }

        /// <summary>
        /// Started in the constructor with a one-second interval. It drives
        /// UpdateTimeExtensionByLocal.
        /// </summary>
        public DispatcherTimer timer = new DispatcherTimer();

        #region ExtModuleInfo
        /// <summary>
        /// Recomputed on each read from model.IsExtOnConnection. Model_StateExtChanged raises its
        /// notification.
        /// </summary>
        public Visibility IsExtEnabled { get { if (!model.IsExtOnConnection) return Visibility.Collapsed; else return Visibility.Visible; } }
        #endregion
        /// <summary>
        /// Invoked just before the firmware upload dialog opens, if anyone subscribed.
        /// </summary>
        public Action NeedInitSettings;

        public DeviceModelView()
        {
            // Default administrator and three engineer placeholders, shown until
            // Model_AccessChanged reloads the users from the device.
            admin = new UserModel("Admin", "1234");
            UsersData = new ObservableCollection<UserModel>() 
            { 
                new UserModel("Инженер1"), new UserModel("Инженер2"),
                new UserModel("Инженер3")
            };
            // Sync and manual-time commands are not created here. DeviceModel_ParseConfigComplete
            // creates them once SyncSettings exists.
            CheckForAccessCommand = new LambdaCommand(OnCheckForAccessCommandExecuted, null);
            DeleteUserCommand = new LambdaCommand(OnDeleteUserCommandExecuted);
            EditAdminData = new LambdaCommand(OnEditAdminDataCommandExecuted);
            AddNewUser = new LambdaCommand(OnAddNewUserCommandExecuted);
            StartUploadFirmware = new LambdaCommand(OnStartUploadFirmwareCommand, CanStartUploadFirmware);
            SetDaylightTransitionCommand = new LambdaCommand(OnSetDaylightTransitionCommandExecuted, CanSetDaylightTransitionCommandExecute);
            SetInformationSecurityCommand = new LambdaCommand(OnSetInformationSecutrityCommandExecuted, CanSetDaylightTransitionCommandExecute);
            DaylightSavingTimeTransition = new DaylightSavingTimeTransition();

            DateInfo = new DateInfo();

            // Everything read from the device waits for this event.
            model.ParseConfigComplete += DeviceModel_ParseConfigComplete;
            model.PrepareToExportConfig += Model_PrepareToExportConfig;

            timer.Tick += UpdateTimeExtensionByLocal;
            timer.Interval = new TimeSpan(0, 0, 1);
            timer.Start();

            GetFrimwareVersionsPC();
        }
        /// <summary>
        /// The flag is not used. Before each export, the factory settings are copied into DevInfo
        /// and SetPoints.
        /// </summary>
        private void Model_PrepareToExportConfig(bool obj)
        {
            CopyDevInfoFromSettings();
        }

        #region THIS IS FOR JOURNAL
        public DateTimeModelPC PCTime { get; set; } = new DateTimeModelPC();
        #endregion

        public SyncSettings SyncSettings { get => syncSettings; set { syncSettings = value; NotifyPropertyChanged(nameof(SyncSettings)); } }
        private SyncSettings syncSettings;

        /// <summary>
        /// Order matters. The journal download starts, SyncSettings is recreated, and GetInfoData
        /// reads the device. Then the time commands, which depend on SyncSettings, are created, and
        /// a null name refreshes every binding.
        /// </summary>
        private void DeviceModel_ParseConfigComplete()
        {
            LoadLog();
            SyncSettings = new SyncSettings();
            NotifyPropertyChanged(nameof(SyncSettings));
            GetInfoData();
            SyncCommand = new LambdaCommand(OnSyncCommandExecuted, CanSyncCommandExecute);
            SetTimeManualCommand = new LambdaCommand(OnSetTimeManualCommandExecuted, CanSetTimeManualCommandExecute);
            NotifyPropertyChanged(null);
        }

        /// <summary>
        /// Any exception is only traced, so a failure here does not stop the constructor.
        /// </summary>
        public void GetFrimwareVersionsPC()//Чтение версий ПО ПК
        {
            try
            {
                model.FrimwareBase.SetFrimwareVersions();
                CheckVersionsOnGreater();
            }
            catch (Exception ex)
            {
                model.Logger.Trace(ex.Message);
            }
        }
        /// <summary>
        /// Writes into SetPoints only when no device is connected. ID must be a valid index.
        /// </summary>
        public void CopyComboValuesToSettings(int ID, int value)
        {
            if (model.IsOffline)
                model.Settings.SetPoints[ID].Value = value;
        }
        private void Timer_Tick(object sender, EventArgs e)
        {
            Time = DateTime.Now.ToString("HH:mm:ss");
            DateTimer = DateTime.Now;
        }
        /// <summary>
        /// The model events are subscribed once, however often the configuration is parsed again.
        /// </summary>
        public void GetInfoData()
        {
            // Each handler is removed before it is added, so it stays attached once.
            if (!model.IsOffline)
            {
                model.StateExtChanged -= Model_StateExtChanged;
                model.StateExtChanged += Model_StateExtChanged;
                model.NeedUpdateTime -= Model_NeedUpdateTime;
                model.NeedUpdateTime += Model_NeedUpdateTime;
                model.ActiveChannelSyncChanged -= Model_ActiveChannelSyncChanged;
                model.ActiveChannelSyncChanged += Model_ActiveChannelSyncChanged;
                MB_ErrorCodes mB;

                mB = model.MMHibiscus.GetSerialNum(out int serNum);
                SerialNumber = serNum.ToString();
                mB = model.MMHibiscus.GetDateofManufacture(out string manufactureDate);
                DateOfManufacture = manufactureDate;
                // Created before UpdateDateTimeDevice, which writes into it.
                ExtensionTime = new();
                UpdateDateTimeDevice();
                mB = model.MMHibiscus.GetDaylightSavingTimeTransition(out var dstTransition);
                DaylightSavingTimeTransition = dstTransition;
                // The daylight-saving shift read from the device is stored in
                // LastDiffDaylightSaving for manual time setting.
                DaylightSavingTimeTransition.UpdateParam();
                LastDiffDaylightSaving = DaylightSavingTimeTransition.DSTHoursDifference;
                GetVersionFromDevice();
                // TypeConnection changes only on a successful read, and GetIdSource depends on it.
                if (model.MMHibiscus.GetConnectionTypeFromDevice(out var id) == MB_ErrorCodes.NO_ERROR)
                {
                    TypeConnection = (TypeConnection)id;
                }
                // After the factory settings are read, each item refreshes its own data.
                model.MMHibiscus.ReadFCandCSettingsValues(model.FCandCModel);
                foreach(var item in model.FCandCModel.FCandCSettingsList)
                {
                    item.UpdateData();
                }
                CheckVersionsOnGreater();
                // Attached last, after the device data has been read.
                model.AccessChanged -= Model_AccessChanged;
                model.AccessChanged += Model_AccessChanged;
            }
        }
        /// <summary>
        /// Each version is replaced only on a successful read. Otherwise the previous value stays.
        /// </summary>
        public void GetVersionFromDevice()
        {
            if (model.IsOffline) return;
            {
                MB_ErrorCodes mB;
                mB = model.MMHibiscus.GetVersionPO(out VersionPo versionCP);
                if (mB == MB_ErrorCodes.NO_ERROR)
                {
                    // The CP version is also stored in Version, for the VersionPO display, and in
                    // model.Version_CM.
                    VersionCP = versionCP;
                    Version = versionCP;
                    model.Version_CM = versionCP;
                    NotifyPropertyChanged("VersionPO");
                }
                mB = model.MMHibiscus.GetVersionPO(DeviceIdentificationVersionPo.VersionPO_KM, out VersionPo versionKM);
                if (mB == MB_ErrorCodes.NO_ERROR)
                {
                    VersionKM = versionKM;
                    model.VersionKM = versionKM;
                }
                mB = model.MMHibiscus.GetVersionPO(DeviceIdentificationVersionPo.VersionPO_AUX, out VersionPo versionAUX);
                if (mB == MB_ErrorCodes.NO_ERROR)
                {
                    VersionAUX = versionAUX;
                }
                // The side module is queried only when DevInfo reports one. A false state shows a
                // lost-connection error.
                if (DevInfo.ExtModule > 0)
                {
                    mB = model.MMHibiscus.GetVersionPO(DeviceIdentificationVersionPo.VersionPO_EXTModule, out VersionPo versionExtModule);
                    if (mB == MB_ErrorCodes.NO_ERROR)
                    {
                        VersionExtModule = versionExtModule;
                    }
                    mB = model.MMHibiscus.GetStateExtModule(out var stateExtModule);
                    if (mB == MB_ErrorCodes.NO_ERROR)
                    {
                        if (stateExtModule == false)
                            ErrorModalDialog.ShowErrorMessage("С боковым модулем потеряно соединение!");
                    }
                }
            }
        }

        /// <summary>
        /// Values 0 to 2 mark exactly one of the three channels active. Value 3 clears all three,
        /// which unblocks manual sync and manual time setting. Other values change nothing.
        /// </summary>
        private void Model_ActiveChannelSyncChanged(ushort obj)
        {
            switch (obj)
            {
                case 0:
                    {
                        SyncSettings.IsCheckedNum_1 = true;
                        SyncSettings.IsCheckedNum_2 = false;
                        SyncSettings.IsCheckedNum_3 = false;
                    }
                    break;
                case 1:
                    {
                        SyncSettings.IsCheckedNum_1 = false;
                        SyncSettings.IsCheckedNum_2 = true;
                        SyncSettings.IsCheckedNum_3 = false;
                    }
                    break;
                case 2:
                    {
                        SyncSettings.IsCheckedNum_1 = false;
                        SyncSettings.IsCheckedNum_2 = false;
                        SyncSettings.IsCheckedNum_3 = true;
                    }
                    break;
                case 3:
                    {
                        SyncSettings.IsCheckedNum_1 = false;
                        SyncSettings.IsCheckedNum_2 = false;
                        SyncSettings.IsCheckedNum_3 = false;
                    }
                    break;
                default:
                    break;
            }
        }

        private void Model_NeedUpdateTime()
        {
            UpdateDateTimeDevice();
        }

        /// <summary>
        /// The bool is not used. It rereads the side module version and refreshes IsExtEnabled.
        /// </summary>
        private void Model_StateExtChanged(bool obj)
        {
        MB_ErrorCodes mB;

            mB = model.MMHibiscus.GetVersionPO(DeviceIdentificationVersionPo.VersionPO_EXTModule, out VersionPo versionExtModule);
            if (mB == MB_ErrorCodes.NO_ERROR)
            {
                VersionExtModule = versionExtModule;
            }
            NotifyPropertyChanged("IsExtEnabled");
        }

        /// <summary>
        /// Runs through the dispatcher. Level 2 refreshes only the current user name. Level 3 also
        /// loads security settings and the user list. Other levels change nothing.
        /// </summary>
        void Model_AccessChanged()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (model.AccessLevel == 2)
                {
                    if (model.MMHibiscus.ReadCurrentUserData(out var current) == MB_ErrorCodes.NO_ERROR)
                        CurrentUser.NameUser = current.Name;
                }
                if (model.AccessLevel == 3)
                {
                    MB_ErrorCodes mB;
                    // The list is cleared before reading, so it stays empty if the reads fail.
                    UsersData.Clear();
                    mB = model.MMHibiscus.ReadCurrentUserData(out var current);
                    if (mB == MB_ErrorCodes.NO_ERROR)
                    {
                        CurrentUser.NameUser = current.Name;
                        model.MMHibiscus.GetSecuritySettings(out var information);
                        InformationSecurity.SetValues(information);
                        mB = model.MMHibiscus.ReadUserData("", out var userData);
                        if (mB == MB_ErrorCodes.NO_ERROR)
                        {
                            foreach (var user in userData)
                            {
                                // Only entries with code 2 are listed as engineers, by name only.
                                if (user.Code == 2)
                                {
                                    UsersData.Add(new UserModel() { NameUser = user.Name });
                                }
                            }
                        }
                    }
                }
            });
        }
    }
}
