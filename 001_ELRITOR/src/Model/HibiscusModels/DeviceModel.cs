/*
 * Keeps one shared model of the connected board: its parsed configuration, the live Modbus link,
 * the user's access level and the signal values read back. Section properties find a section by
 * name and append a default one when it is missing. ToByteArray raises the preparation events in a
 * fixed order before serialising the sections for upload. ParseConfig loads a configuration,
 * settles version-dependent settings and starts a thread running UpdateDataFromDevice, which polls
 * the board until ShouldStopUpdate is set or the link drops. Free signal identifiers are handed
 * out through delegates installed on TUElement, backed by a cache of used identifiers per type
 * that is rebuilt lazily.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Markup;
using ELRITOR.Infrastructure.MemoryMaps;
using ELRITOR.Infrastructure.MemoryMaps.Func0x41.UserTypes;
using ELRITOR.Helpers;
using ELRITOR.ModelView.ElritorViewModels;
using ELRITOR.Dialogs;
using ELRITOR.Model.BaseModels;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using Configuration;
using Configuration.Sections;
using DeviceConfiguration;
using DeviceConfiguration.Sections;
using ModbusLib;
using NLog;
using Tumbleweed.Controls;
using ELRITOR.Infrastructure.MemoryMaps.Func0x41;
using Infrastructure.MemoryMaps.Func0x41;

namespace ELRITOR.Model.HibiscusModels
{
    /// <summary>
    /// The constructor is private, so GetInstans is the only way to get an instance;
    /// ResetDeviceModel drops it so that the next GetInstans builds a fresh model with an empty
    /// configuration.
    /// </summary>
    public class DeviceModel : Notifier, IDeviceModel
    {
        #region Singleton
        /// <summary>
        /// Lock taken only while GetInstans creates the instance.
        /// </summary>
        private static readonly object _instanceLock = new object();
        private static DeviceModel deviceModel;

        /// <summary>
        /// Метод для получения экземпляра класса
        /// </summary>
        /// <returns></returns>
        public static DeviceModel GetInstans()
        {
            // Double-checked creation: the outer null test skips the lock once an instance exists,
            // and the inner test stops two threads that both saw null from each building a model.
            if (deviceModel == null)
            {
                lock (_instanceLock)
                {
                    if (deviceModel == null)
                    {
                        deviceModel = new DeviceModel();
                    }
                }
            }

            // Runs on every call, not only at creation, because Application.Current or its
            // MainWindow may not exist yet on the first call; once the hooks are attached it
            // returns at once.
            deviceModel.EnsureUiHooksRegistered();
            return deviceModel;
        }

        /// <summary>
        /// Получение активен класс или нет
        /// </summary>
        /// <returns></returns>
        public static bool GetActive()
        {
            // True while an instance exists; false after ResetDeviceModel until the next
            // GetInstans builds a new one.
            return deviceModel != null;
        }

        /// <summary>
        /// Сброс экземпляра класса
        /// </summary>
        public static void ResetDeviceModel()
        {
            // Stops the old instance's poll loop, which then closes its port, as the Home button does.
            // A port whose polling never started is closed here.
            if (deviceModel != null)
            {
                deviceModel.ShouldStopUpdate = true;
                deviceModel.IsShouldStopForTime = false;
                deviceModel.IsMonitoringShowing = false;
                if (deviceModel.UpdateThread == null && !deviceModel.IsOffline)
                    deviceModel.MMHibiscus.DisconectModbus();
            }
            // With the field cleared, the next GetInstans constructs a new model, whose
            // constructor installs its own identifier delegates on TUElement in place of this
            // instance's.
            deviceModel = null;
        }
        #endregion

        #region Опрос
        /// <summary>
        /// Set by SaveLastInputAuth and replayed by CheckAccess, InputSaveAccess and, through
        /// GetRestartCode, after certain restarts; LoseLastInputAuth clears them when the board
        /// drops the access level to 0.
        /// </summary>
        private string userName_Saved;
        private string password_Saved;
        private bool authSaved = false;
        /// <summary>
        /// Thread running UpdateDataFromDevice; ParseConfig and GenerateTestConfig start a new one
        /// only when this is null or no longer alive.
        /// </summary>
        public Thread UpdateThread;
        public TypeConnections TypeConnection;
        #endregion

        #region Variables

        /// <summary>
        /// Set only after the Exit and StateChanged handlers are attached, so a call made before
        /// the application or its window exists tries again on a later GetInstans.
        /// </summary>
        private bool _uiHooksRegistered;
        private bool _isDev;
        private bool isWindowMaximazied = false;
        #endregion
        #region Property
        /// <summary>
        /// Ends the outer loop of UpdateDataFromDevice at its next check; reset, application exit
        /// and a lost connection set it, and it is cleared just before a poll thread is started or
        /// kept running.
        /// </summary>
        public bool ShouldStopUpdate { get; set; } = false;
        /// <summary>
        /// Modbus read timeout in milliseconds that UploadConfigurationFile restores after the
        /// apply step, which runs with 20000 ms.
        /// </summary>
        public int _timeoutMS = 450;
        #endregion
        #region Загрузка/выгрузка конфигурации

        #region Функции обновления данных у устройства

        #region Переменные для обновления
        /// <summary>
        /// PrepareToParseConfig fires before config.ParseConfig runs, so handlers still see the old
        /// sections; ParseConfigComplete fires only after the finally block has settled the
        /// version, the description model and the set points.
        /// </summary>
        public event Action PrepareToParseConfig;
        public event Action ParseConfigComplete;
        /// <summary>
        /// Carries the isNeedValidate flag from ToByteArray; a call to SetErrorByPrepareToExport
        /// made while this event runs makes ToByteArray return null.
        /// </summary>
        public event Action<bool> PrepareToExportConfig;
        public event Action NeedUpdateOtherPages;
        public event Action NeedUpdateSyncJournal;
        public event Action AccessChanged;
        public event Action AlgorithmStateChanged;
        public event Action NeedToReBuildIds;
        public event Action NeedToPrepareServerPairings;
        public event Action NeedToStampServerIds;
        public event Action NeedInitSettings;
        public event Action UploadConfigComplete;
        /// <summary>
        /// Raised about every 1.5 s from the monitoring loop of UpdateDataFromDevice, so handlers
        /// run on the poll thread, not on the UI thread.
        /// </summary>
        public event Action NeedToGetValuesMonitoring;
        /// <summary>
        /// Событие для обновления времени
        /// </summary>
        public event Action NeedUpdateTime;
        /// <summary>
        /// Raised after every successful read of the sync channel, whether or not the channel
        /// changed; StateFkikChanged, by contrast, fires only on a change.
        /// </summary>
        public event Action<ushort> ActiveChannelSyncChanged;
        public event Action<bool> StateFkikChanged;
        public event Action<bool> StateExtChanged;
        public event Action<string, bool, ColorBottomLine> SendMsgToBottomLineAction;
        public event Action<string> ChangeConnText;
        public event Action NeedToUpdateLists;

        private ModbusLib.ModbusClient _ModbusClient;
        /// <summary>
        /// Wrapper that the ModbusClient setter builds around the client; CheckConnection sets it
        /// to null on the dispatcher after a loss, which makes IsOffline true and stops the poll
        /// loops at their next check.
        /// </summary>
        public MMHibiscus MMHibiscus;
        private int accessLevel = 0;

        public byte[] FileConfigurationFromDevice { get; set; }
        /// <summary>
        /// While true, each loop in UpdateDataFromDevice sleeps in 1.5 s steps before touching the
        /// board; UploadConfigurationFile sets it for the whole upload and clears it in finally.
        /// </summary>
        public bool IsShouldStopForTime;
        /// <summary>
        /// Keeps the poll thread in its monitoring loop. That loop does not test ShouldStopUpdate,
        /// so reset, exit, a logic switch-off and a connection loss all clear this flag to let the
        /// loop end.
        /// </summary>
        public bool IsMonitoringShowing;
        /// <summary>
        /// Connection state for CheckConnection: hasConnection drives ConnectionColor,
        /// connectionLossMessageShown limits the loss dialog to once per connection, and
        /// isDisconnecting stops further checks after a loss. Assigning a new ModbusClient resets
        /// all three.
        /// </summary>
        private bool hasConnection;
        private bool connectionLossMessageShown = false;
        private bool isDisconnecting = false;
        #endregion
        /// <summary>
        /// Firmware version of the board. ParseConfig reads it from the device when online, and
        /// CheckVersionOffline infers it from section versions when offline;
        /// ConvertConfigurationVersions and the version_Func0x6F choice depend on it.
        /// </summary>
        public VersionPo Version_CM
        {
            get
            {
                return version_CM;
            }
            set
            {
                version_CM = value;
                NotifyPropertyChanged("Version_CM");
            }
        }
        VersionPo version_CM = new VersionPo();

        public VersionPo VersionKM
        {
            get
            {
                return versionKM;
            }
            set
            {
                versionKM = value;
                NotifyPropertyChanged("VersionKM");
            }
        }
        VersionPo versionKM = new VersionPo();
        #region Функции просмотра

        /// <summary>
        /// CheckSettingsSection compares Version_CM with its VersionCP before it replaces set
        /// points on a connected board.
        /// </summary>
        public OperationFrimwareBase FrimwareBase { get; set; } = new OperationFrimwareBase();

        /// <summary>
        /// Shared object that GetState4G passes to MMHibiscus on every outer poll pass.
        /// </summary>
        public StateModule4G StateModule4G { get; set; } = new StateModule4G();

        /// <summary>
        /// Сохранить последнее введенное имя пользователя
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        public void SaveLastInputAuth(string username, string password)
        {
            // Kept only in memory, for later silent re-login.
            userName_Saved = username;
            password_Saved = password;
            authSaved = true;
        }

        /// <summary>
        /// Очистить имя пользователя если ошибка
        /// </summary>
        public void LoseLastInputAuth()
        {
            // Clearing authSaved is what stops CheckAccess and InputSaveAccess from sending
            // logins; the strings are emptied as well.
            userName_Saved = "";
            password_Saved = "";
            authSaved = false;

        }

        /// <summary>
        /// Проверка на уровень доступа
        /// </summary>
        /// <param name="accessLevel"></param>
        /// <returns></returns>
        public bool CheckAccess(uint accessLevel = 3)
        {
            // Only an exact match passes without a round trip: with the default of 3, a level of 4
            // also falls through to the saved login. A successful re-login returns true without
            // touching AccessLevel, which changes only when the next GetAccessLevel reads the
            // board.
            if (AccessLevel == accessLevel)
                return true;
            if (authSaved)
            {
                AnswerForEnterPass answerForEnterPass;
                // Each call that reaches this line with saved credentials sends a login request,
                // so calling it repeatedly costs one Modbus exchange per call.
                var code = MMHibiscus.EnterPasswordForSession(userName_Saved, password_Saved, out answerForEnterPass);
                if (code == MB_ErrorCodes.NO_ERROR)
                {
                    return true;
                }
                else
                    return false;
            }
            else 
                return false;


        }

        /// <summary>
        /// Попытка входа с имеющимися данными
        /// </summary>
        /// <returns></returns>
        public bool InputSaveAccess()
        {
            // Same saved login as CheckAccess but without the level test; GetRestartCode uses it
            // after the board reports one of three restart codes.
            if (authSaved)
            {
                AnswerForEnterPass answerForEnterPass;
                var code = MMHibiscus.EnterPasswordForSession(userName_Saved, password_Saved, out answerForEnterPass);
                if (code == MB_ErrorCodes.NO_ERROR)
                {
                    return true;
                }
                else
                    return false;
            }
            else
                return false;
        }
        #endregion

        public string IP { get; set; } = "192.168.1.11";
        public string ComPort { get; set; } = "";
        public Logger Logger { get; set; } = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// In-memory configuration that every section property reads and extends on demand;
        /// GenerateTestConfig clears and refills it, and ParseConfig fills it from bytes.
        /// </summary>
        public Config config = new Config();
        /// <summary>
        /// The poll loop passes this object and InfoDeviceHibiscus to MMHibiscus once per outer
        /// pass.
        /// </summary>
        public DiagnosticsHibiscus DeviceDiagnostic { get; set; } = new DiagnosticsHibiscus();
        public InfoDeviceHibiscus InfoDeviceHibiscus { get; set; } = new InfoDeviceHibiscus();
        /// <summary>
        /// Six entries whose names are fixed here; ReadCommunicationDiagnostics receives this
        /// collection on every outer poll pass, in this order.
        /// </summary>
        public ObservableCollection<CommunicationDiagnosticsElement> CommunicationDiagnostics { get; set; } = new ObservableCollection<CommunicationDiagnosticsElement>() {
            new CommunicationDiagnosticsElement(){Name= "Master <-> slave spi fast (1 - line)" },
            new CommunicationDiagnosticsElement(){Name= "Master <-> slave spi slow"},
            new CommunicationDiagnosticsElement(){Name= "Slave <-> extension spi fast"},
            new CommunicationDiagnosticsElement(){Name= "Slave <-> extension uart" },
            new CommunicationDiagnosticsElement(){Name= "InterCPU at GD"},
            new CommunicationDiagnosticsElement(){Name= "InterCPU at T113"}
        };

        /// <summary>
        /// Gates the NeedUpdateSyncJournal event in the poll loop; ResetViewUpdate sets it to
        /// false.
        /// </summary>
        public bool IsDevicePageShowing = true;
        /// <summary>
        /// Starts true. SetErrorByPrepareToExport clears it, and ToByteArray sets it back to true
        /// after rejecting one export, so a reported error blocks only that export.
        /// </summary>
        private bool isPrepareToExportSuccess = true;
        /// <summary>
        /// Temp file that receives the configuration bytes given to ParseConfig, both after a parse
        /// exception and after a completed load.
        /// </summary>
        private string fileNameParse = Path.GetTempPath() + "\\parseConfigTempELRITOR.bin";
        private string fileNameTempConfig = Path.GetTempPath() + "\\TempConfigELRITOR.bin";
        /// <summary>
        /// Format version passed to every GetStateSignalsFromDevices call. It starts at 1, and
        /// ParseConfig raises it to 2, 3 or 5 once Version_CM reaches 2.0.3, 2.0.11 or 2.0.17.
        /// </summary>
        public byte version_Func0x6F = 1;
        /// <summary>
        /// Identifiers in use for each signal type from 1 to 8, merged from the Modbus and IEC-101
        /// client sections; the next lookup rebuilds it whenever _usedIdentifiersDirty is set.
        /// </summary>
        private Dictionary<int, HashSet<uint>> _cachedUsedIdentifiers = new Dictionary<int, HashSet<uint>>();
        /// <summary>
        /// Starts true, so the first lookup builds the cache; InvalidateUsedIdentifiers and the
        /// repair passes set it again.
        /// </summary>
        private bool _usedIdentifiersDirty = true;
        // Счётчик свободных номеров для каждого типа (обновляется при выделении)
        public readonly Dictionary<int, uint> _nextFreeForType = new Dictionary<int, uint>();
        #endregion
        #endregion
        /// <summary>
        /// Reads two registry flags and installs the identifier delegates. The delegates are static
        /// members of TUElement, so the instance built last is the one that serves them.
        /// </summary>
        private DeviceModel()
        {
            this.IsDebug = HelperRegedit.GetRegistryKey("Debug");
            this.IsDev = HelperRegedit.GetRegistryKey("GhyhorsPrgh");
            RegisterSignalIdentifierAllocators();
        }

        /// <summary>
        /// Called off the UI thread, it re-enters itself synchronously through Dispatcher.Invoke,
        /// so the handlers are attached on the UI thread and the caller waits for that. Without an
        /// application it returns and leaves the flag clear.
        /// </summary>
        private void EnsureUiHooksRegistered()
        {
            if (_uiHooksRegistered) return;
            var app = Application.Current;
            if (app == null) return;
            if (!app.Dispatcher.CheckAccess())
            {
                app.Dispatcher.Invoke(new Action(EnsureUiHooksRegistered));
                return;
            }
            app.Exit += Current_Exit;
            if (app.MainWindow != null)
            {
                app.MainWindow.StateChanged += MainWindow_StateChanged;
                // Seeds IsWindowMaximazied from the current state, because StateChanged reports
                // only later changes.
                IsWindowMaximazied = app.MainWindow.WindowState == WindowState.Maximized;
            }
            _uiHooksRegistered = true;
        }

        /// <summary>
        /// Lets TUElement ask this model for a free identifier, test a candidate for clashes and
        /// mark the cache stale, without holding a reference to the model.
        /// </summary>
        private void RegisterSignalIdentifierAllocators()
        {
            Configuration.Sections.TUElement.AllocateUniqueIdentifier = (type, yy) => GetFreeUniqueIdentifier(type, yy);
            Configuration.Sections.TUElement.IsSignalIdentifierWithoutYyInUse = IsSignalIdentifierWithoutYyInUse;
            Configuration.Sections.TUElement.InvalidateUsedIdentifiersCache = InvalidateUsedIdentifiers;
        }

        /// <summary>
        /// Returns false when the candidate equals exceptWithoutYy, so an element's own current
        /// value does not count as a clash. Otherwise, after rebuilding a stale cache, it searches
        /// the sets of all eight types, not only one: a value held by a TS signal counts as in use
        /// for a TU too.
        /// </summary>
        private bool IsSignalIdentifierWithoutYyInUse(uint candidateWithoutYy, uint exceptWithoutYy)
        {
            if (candidateWithoutYy == exceptWithoutYy)
                return false;
            if (_usedIdentifiersDirty)
                RebuildUsedIdentifiers();
            foreach (var used in _cachedUsedIdentifiers.Values)
                if (used.Contains(candidateWithoutYy))
                    return true;
            return false;
        }

        /// <summary>
        /// Only marks the cache, so the rebuild happens at the next lookup and a run of edits costs
        /// one rebuild.
        /// </summary>
        public void InvalidateUsedIdentifiers()
        {
            _usedIdentifiersDirty = true;
        }

        public void SendMessageToBottomLine(string str, bool isDefault, ColorBottomLine res = ColorBottomLine.Success)
        {
            SendMsgToBottomLineAction?.Invoke(str, isDefault, res);
        }

        #region Переменные win
        /// <summary>
        /// Only a sender of type MainWindow updates the flag; any other sender is ignored.
        /// </summary>
        private void MainWindow_StateChanged(object sender, System.EventArgs e)
        {
            if (sender is MainWindow window)
            {
                IsWindowMaximazied = window.WindowState == WindowState.Maximized;
            }
        }
        #endregion

        #region Property
        public bool IsDev { get => _isDev; set { _isDev = value; NotifyPropertyChanged("IsDev"); } }
        public bool IsWindowMaximazied { get => isWindowMaximazied; set { isWindowMaximazied = value; NotifyPropertyChanged("IsWindowMaximazied"); } }
        #endregion

        #region Функции при закрытии класса
        /// <summary>
        /// Sets the same three flags as ResetDeviceModel so the poll thread leaves its loops and
        /// closes the port itself; the instance is kept.
        /// </summary>
        private void Current_Exit(object sender, ExitEventArgs e)
        {
            ShouldStopUpdate = true;
            IsShouldStopForTime = false;
            IsMonitoringShowing = false;
        }
        #endregion

        #region Подключение


        /// <summary>
        /// модбас клиент
        /// </summary>
        public ModbusLib.ModbusClient ModbusClient
        {
            get => _ModbusClient;
            // Assigning a client resets every connection flag and builds a new MMHibiscus around
            // it. It then reads register 0xFFFF straight away to get the card version; a failed
            // or short read leaves the version at 0 until the poll loop reads it.
            set
            {
                _ModbusClient = value;
                // Each assignment replaces MMHibiscus, dropping whatever state the previous
                // wrapper held, and IsOffline turns false.
                MMHibiscus = new MMHibiscus(_ModbusClient);
                hasConnection = true;
                connectionLossMessageShown = false;
                isDisconnecting = false;
                byte[] data;
                if (_ModbusClient.ReadHoldingRegisters(0xffff, 1, out data) == MB_ErrorCodes.NO_ERROR && data.Length > 1)
                    MMHibiscus.versionCardData = data[1];
            }
        }


        /// <summary>
        /// Флаг о состоянии подключения устройства к пк
        /// </summary>
        public bool IsOffline => MMHibiscus == null || ModbusClient == null;

        #endregion

        #region Свойства вкладок

        /// <summary>
        /// Вкладка устройства
        /// </summary>
        public ProjectEditorPage ProjectEditorPage { get; set; } = null;


        /// <summary>
        /// Заголовок
        /// </summary>
        public ConfigHeader Header => config.Header;

        /// <summary>
        /// Информация об устройстве
        /// </summary>
        public DevInfo DevInfo
        {
            // Reading this property can change config: when no section is named DevInfo, a default
            // one is built and appended, so the getter never returns null. The default's project
            // name depends on App.UseTestTheme, and the cast throws InvalidCastException if a
            // section of this name holds another body type.
            get
            {
                var devInfo = config.Sections.FirstOrDefault(x => x.Header.SectionName == "DevInfo");

                if (devInfo == null)
                {
                    var projectName = App.UseTestTheme ? "i-Link" : "ELRITOR";
                    devInfo = new BaseSection()
                    {
                        Header = new SectionHeader()
                        {
                            SectionName = "DevInfo"
                        },
                        Body = (DeviceConfiguration.Sections.DevInfo)DevInfo.GetDefaultConfig(version: 1, nameDev: projectName)
                    };
                    config.Sections.Add(devInfo);
                }

                return (DevInfo)devInfo.Body;
            }
        }

        /// <summary>
        /// Настройки линий
        /// </summary>
        public SerialLines SerialLines
        {
            get
            {
                // Same find-or-create pattern, with a version 1 default. Callers get the body
                // object stored in config, so their edits are serialised with the configuration.
                var serialLines = config.Sections.FirstOrDefault(x => x.Header.SectionName == "SerialLines");

                if (serialLines == null)
                {
                    serialLines = new BaseSection()
                    {
                        Header = new SectionHeader()
                        {
                            SectionName = "SerialLines"
                        },
                        Body = (DeviceConfiguration.Sections.SerialLines)SerialLines.GetDefaultConfig(1)
                    };
                    config.Sections.Add(serialLines);
                }

                return (SerialLines)serialLines.Body;
            }
        }

        /// <summary>
        /// Настройки линий
        /// </summary>
        public Ethernet Ethernet
        {
            get
            {
                // The local variable shares the property's name; lookup and creation follow the
                // same pattern with a version 1 Ethernet default.
                var Ethernet = config.Sections.FirstOrDefault(x => x.Header.SectionName == "Ethernet");

                if (Ethernet == null)
                {
                    Ethernet = new BaseSection()
                    {
                        Header = new SectionHeader()
                        {
                            SectionName = "Ethernet"
                        },
                        Body = (DeviceConfiguration.Sections.Ethernet)DeviceConfiguration.Sections.Ethernet.GetDefaultConfig(1)
                    };
                    config.Sections.Add(Ethernet);
                }

                return (DeviceConfiguration.Sections.Ethernet)Ethernet.Body;
            }
        }

        /// <summary>
        /// Настройки серверов Модбас (СМ)
        /// </summary>
        public ModbusSvr ModbusSvr
        {
            get
            {
                // Server section that IsAddressAlreadyPicked queries and that
                // RepairCollidingModbusSignalIds draws spare TU identifiers from; a version 1
                // default is created when it is missing.
                var ModbusSvr = config.Sections.FirstOrDefault(x => x.Header.SectionName == "ModbusSvr");

                if (ModbusSvr == null)
                {
                    ModbusSvr = new BaseSection()
                    {
                        Header = new SectionHeader()
                        {
                            SectionName = "ModbusSvr"
                        },
                        Body = (Configuration.Sections.ModbusSvr)Configuration.Sections.ModbusSvr.GetDefaultConfig(1)
                    };
                    config.Sections.Add(ModbusSvr);
                }

                return (Configuration.Sections.ModbusSvr)ModbusSvr.Body;
            }
        }

        /// <summary>
        /// Общие настройки
        /// </summary>
        public Settings Settings
        {
            get
            {
                // Holds the set points that CheckSettingsSection compares with the loaded
                // description model and may rebuild from it.
                var Settings = config.Sections.FirstOrDefault(x => x.Header.SectionName == "Settings");

                if (Settings == null)
                {
                    Settings = new BaseSection()
                    {
                        Header = new SectionHeader()
                        {
                            SectionName = "Settings"
                        },
                        Body = (DeviceConfiguration.Sections.Settings)DeviceConfiguration.Sections.Settings.GetDefaultConfig(1)
                    };
                    config.Sections.Add(Settings);
                }

                return (DeviceConfiguration.Sections.Settings)Settings.Body;
            }
        }

        /// <summary>
        /// Настройки клиентов Модбас (СМ)
        /// </summary>
        public ModbusCli ModbusCli
        {
            get
            {
                // Client section walked by the signal counters, the identifier cache and the
                // repair passes; ConvertConfigurationVersions sets its Version to 2 or 3.
                var ModbusCli = config.Sections.FirstOrDefault(x => x.Header.SectionName == "ModbusCli");

                if (ModbusCli == null)
                {
                    ModbusCli = new BaseSection()
                    {
                        Header = new SectionHeader()
                        {
                            SectionName = "ModbusCli"
                        },
                        Body = (Configuration.Sections.ModbusCli)Configuration.Sections.ModbusCli.GetDefaultConfig(1)
                    };
                    config.Sections.Add(ModbusCli);
                }

                return (Configuration.Sections.ModbusCli)ModbusCli.Body;
            }
        }

        /// <summary>
        /// Настройки IEC-104
        /// </summary>
        public Iec104Svr Iec104Svr
        {
            get
            {
                // Find-or-create with a version 1 default, like the other protocol sections.
                var Iec104Svr = config.Sections.FirstOrDefault(x => x.Header.SectionName == "Iec104Svr");

                if (Iec104Svr == null)
                {
                    Iec104Svr = new BaseSection()
                    {
                        Header = new SectionHeader()
                        {
                            SectionName = "Iec104Svr"
                        },
                        Body = (Configuration.Sections.Iec104Svr)Configuration.Sections.Iec104Svr.GetDefaultConfig(1)
                    };
                    config.Sections.Add(Iec104Svr);
                }

                return (Configuration.Sections.Iec104Svr)Iec104Svr.Body;
            }
        }

        /// <summary>
        /// Настройки IEC-101
        /// </summary>
        public Iec101Svr Iec101Svr
        {
            get
            {
                // CopyDuplicatedSettings writes into the first two servers of this section from
                // the matching serial-line configurations.
                var Iec101Svr = config.Sections.FirstOrDefault(x => x.Header.SectionName == "Iec101Svr");

                if (Iec101Svr == null)
                {
                    Iec101Svr = new BaseSection()
                    {
                        Header = new SectionHeader()
                        {
                            SectionName = "Iec101Svr"
                        },
                        Body = (Configuration.Sections.Iec101Svr)Configuration.Sections.Iec101Svr.GetDefaultConfig(1)
                    };
                    config.Sections.Add(Iec101Svr);
                }

                return (Configuration.Sections.Iec101Svr)Iec101Svr.Body;
            }
        }
        public Iec101Cli Iec101Cli
        {
            get
            {
                // Second client source, beside ModbusCli, for the counters and the identifier
                // cache; CheckVersionOffline reads a Version of 2 here as firmware 2.0.10 or
                // later.
                var Iec101Cli = config.Sections.FirstOrDefault(x => x.Header.SectionName == "Iec101Cli");

                if (Iec101Cli == null)
                {
                    Iec101Cli = new BaseSection()
                    {
                        Header = new SectionHeader()
                        {
                            SectionName = "Iec101Cli"
                        },
                        Body = (Configuration.Sections.Iec101Cli)Configuration.Sections.Iec101Cli.GetDefaultConfig(1)
                    };
                    config.Sections.Add(Iec101Cli);
                }

                return (Configuration.Sections.Iec101Cli)Iec101Cli.Body;
            }
        }
        public Iec61850Cfg Iec61850Cfg
        {
            get
            {
                // Unlike most sections, the default here is a plain new instance rather than a
                // GetDefaultConfig result, so its fields keep their constructor values.
                var Iec61850Cfg = config.Sections.FirstOrDefault(x => x.Header.SectionName == "Iec61850Cfg");

                if (Iec61850Cfg == null)
                {
                    Iec61850Cfg = new BaseSection()
                    {
                        Header = new SectionHeader()
                        {
                            SectionName = "Iec61850Cfg"
                        },
                        Body = (Configuration.Sections.Iec61850Cfg)new Configuration.Sections.Iec61850Cfg()
                    };
                    config.Sections.Add(Iec61850Cfg);
                }

                return (Configuration.Sections.Iec61850Cfg)Iec61850Cfg.Body;
            }
        }
        public Iec61850Cid Iec61850Cid
        {
            get
            {
                // The default comes from GetDefaultConfigBase(1) instead of GetDefaultConfig.
                var Iec61850Cid = config.Sections.FirstOrDefault(x => x.Header.SectionName == "Iec61850Cid");

                if (Iec61850Cid == null)
                {
                    Iec61850Cid = new BaseSection()
                    {
                        Header = new SectionHeader()
                        {
                            SectionName = "Iec61850Cid"
                        },
                        Body = (Configuration.Sections.Iec61850Cid)Configuration.Sections.Iec61850Cid.GetDefaultConfigBase(1)
                    };
                    config.Sections.Add(Iec61850Cid);
                }

                return (Configuration.Sections.Iec61850Cid)Iec61850Cid.Body;
            }
        }

        /// <summary>
        /// Настройки 4G
        /// </summary>
        public Settings4G Settings4G
        {
            get
            {
                var Settings4G = config.Sections.FirstOrDefault(x => x.Header.SectionName == "Settings4G");

                if (Settings4G == null)
                {
                    Settings4G = new BaseSection()
                    {
                        Header = new SectionHeader()
                        {
                            SectionName = "Settings4G"
                        },
                        Body = (Configuration.Sections.Settings4G)Configuration.Sections.Settings4G.GetDefaultConfig(1)
                    };
                    config.Sections.Add(Settings4G);
                }

                return (Configuration.Sections.Settings4G)Settings4G.Body;
            }
        }

        /// <summary>
        /// Настройки ftp сервера
        /// </summary>
        public FtpServer FtpServer
        {
            get
            {
                // Default is a plain new instance, as for FLDiagram and FLByteCode.
                var FtpServer = config.Sections.FirstOrDefault(x => x.Header.SectionName == "FtpServer");

                if (FtpServer == null)
                {
                    FtpServer = new BaseSection()
                    {
                        Header = new SectionHeader()
                        {
                            SectionName = "FtpServer"
                        },
                        Body = (Configuration.Sections.FtpServer)new Configuration.Sections.FtpServer()
                    };
                    config.Sections.Add(FtpServer);
                }

                return (Configuration.Sections.FtpServer)FtpServer.Body;
            }
        }

        public FLDiagram FLDiagram
        {
            get
            {
                var FLDiagram = config.Sections.FirstOrDefault(x => x.Header.SectionName == "FLDiagram");

                if (FLDiagram == null)
                {
                    FLDiagram = new BaseSection()
                    {
                        Header = new SectionHeader()
                        {
                            SectionName = "FLDiagram"
                        },
                        Body = (Configuration.Sections.FLDiagram)new Configuration.Sections.FLDiagram()
                    };
                    config.Sections.Add(FLDiagram);
                }

                return (Configuration.Sections.FLDiagram)FLDiagram.Body;
            }
        }
        public FLByteCode FLByteCode
        {
            get
            {
                // Source of the logic output lists and telecontrol input lists that
                // GetSignalsFLogic and GetFLOutSignalValues read; a Version of 2 or more makes
                // CheckVersionOffline assume firmware 2.0.17 or later.
                var FLByteCode = config.Sections.FirstOrDefault(x => x.Header.SectionName == "FLByteCode");

                if (FLByteCode == null)
                {
                    FLByteCode = new BaseSection()
                    {
                        Header = new SectionHeader()
                        {
                            SectionName = "FLByteCode"
                        },
                        Body = (Configuration.Sections.FLByteCode)new Configuration.Sections.FLByteCode()
                    };
                    config.Sections.Add(FLByteCode);
                }

                return (Configuration.Sections.FLByteCode)FLByteCode.Body;
            }
        }
        /// <summary>
        /// Информация об расширении 1
        /// </summary>
        public DevInfoExt DevInfoExt1
        {
            get
            {
                // Looks the section up through SearchSectionByName, so a miss costs a 100 ms pause
                // and a second search before a default extension 1 section is appended.
                var devInfoExt1 = SearchSectionByName("DevInfoExt1");

                if (devInfoExt1 == null)
                {
                    devInfoExt1 = new BaseSection()
                    {
                        Header = new SectionHeader()
                        {
                            SectionName = "DevInfoExt1"
                        },
                        Body = (DeviceConfiguration.Sections.DevInfoExt)DevInfoExt.GetDefaultConfig(1, 1)
                    };
                    config.Sections.Add(devInfoExt1);
                }

                return (DevInfoExt)devInfoExt1.Body;
            }
        }

        /// <summary>
        /// Настройки дискретных входов на расширении 1
        /// </summary>
        public DInpExt DInpExt1
        {
            get
            {
                // Discrete inputs of extension 1; GetSignalsExtensionModule takes the upper 16
                // bits of the first input's Id as the start of its read range.
                var DInpExt1 = config.Sections.FirstOrDefault(x => x.Header.SectionName == "DInpExt1");

                if (DInpExt1 == null)
                {
                    DInpExt1 = new BaseSection()
                    {
                        Header = new SectionHeader()
                        {
                            SectionName = "DInpExt1"
                        },
                        Body = (DeviceConfiguration.Sections.DInpExt)DInpExt.GetDefaultConfig(1, 1)
                    };
                    config.Sections.Add(DInpExt1);
                }

                return (DInpExt)DInpExt1.Body;
            }
        }

        /// <summary>
        /// Настройки дискретных выходов на расширении 1
        /// </summary>
        public DOutExt DOutExt1
        {
            get
            {
                var DOutExt1 = config.Sections.FirstOrDefault(x => x.Header.SectionName == "DOutExt1");

                if (DOutExt1 == null)
                {
                    DOutExt1 = new BaseSection()
                    {
                        Header = new SectionHeader()
                        {
                            SectionName = "DOutExt1"
                        },
                        Body = (DeviceConfiguration.Sections.DOutExt)DOutExt.GetDefaultConfig(1, 1)
                    };
                    config.Sections.Add(DOutExt1);
                }

                return (DOutExt)DOutExt1.Body;
            }
        }

        /// <summary>
        /// Настройки аналоговых входов на расширении 1
        /// </summary>
        public AInpExt AInpExt1
        {
            get
            {
                var AInpExt1 = config.Sections.FirstOrDefault(x => x.Header.SectionName == "AInpExt1");

                if (AInpExt1 == null)
                {
                    AInpExt1 = new BaseSection()
                    {
                        Header = new SectionHeader()
                        {
                            SectionName = "AInpExt1"
                        },
                        Body = (DeviceConfiguration.Sections.AInpExt)AInpExt.GetDefaultConfig(1, 1)
                    };
                    config.Sections.Add(AInpExt1);
                }

                return (AInpExt)AInpExt1.Body;
            }
        }

        /// <summary>
        /// Настройки аналоговых выходов на расширении 1
        /// </summary>
        public AOutExt AOutExt1
        {
            get
            {
                var AOutExt1 = config.Sections.FirstOrDefault(x => x.Header.SectionName == "AOutExt1");

                if (AOutExt1 == null)
                {
                    AOutExt1 = new BaseSection()
                    {
                        Header = new SectionHeader()
                        {
                            SectionName = "AOutExt1"
                        },
                        Body = (DeviceConfiguration.Sections.AOutExt)AOutExt.GetDefaultConfig(1, 1)
                    };
                    config.Sections.Add(AOutExt1);
                }

                return (AOutExt)AOutExt1.Body;
            }
        }

        /// <summary>
        /// Настройки цифровых линий на расширении 1
        /// </summary>
        public SerialLinesExt SerialLinesExt1
        {
            get
            {
                // Stored under the name SerialLines1, so a loaded configuration must use that name
                // or a new default section is appended beside it.
                var SerialLines1 = config.Sections.FirstOrDefault(x => x.Header.SectionName == "SerialLines1");

                if (SerialLines1 == null)
                {
                    SerialLines1 = new BaseSection()
                    {
                        Header = new SectionHeader()
                        {
                            SectionName = "SerialLines1"
                        },
                        Body = (DeviceConfiguration.Sections.SerialLinesExt)SerialLinesExt.GetDefaultConfig(1, 1)
                    };
                    config.Sections.Add(SerialLines1);
                }

                return (SerialLinesExt)SerialLines1.Body;
            }
        }
        /// <summary>
        /// Настройки серверов Модбас (СМ) на расширении 1
        /// </summary>
        public ModbusSvr ModbusSvr1
        {
            get
            {
                // Reuses the ModbusSvr type under the name ModbusSvr1 and, like DevInfoExt1,
                // searches through SearchSectionByName with its retry.
                var ModbusSvr1 = SearchSectionByName("ModbusSvr1");

                if (ModbusSvr1 == null)
                {
                    ModbusSvr1 = new BaseSection()
                    {
                        Header = new SectionHeader()
                        {
                            SectionName = "ModbusSvr1"
                        },
                        Body = (Configuration.Sections.ModbusSvr)Configuration.Sections.ModbusSvr.GetDefaultConfig(version: 1)
                    };
                    config.Sections.Add(ModbusSvr1);
                }

                return (ModbusSvr)ModbusSvr1.Body;
            }
        }
        /// <summary>
        /// Настройки линий на расширении 1
        /// </summary>
        public Ethernet Ethernet1
        {
            get
            {
                // Reuses the Ethernet type under the name Ethernet1, with the same retried lookup
                // and version 1 default.
                var Ethernet1 = SearchSectionByName("Ethernet1");

                if (Ethernet1 == null)
                {
                    Ethernet1 = new BaseSection()
                    {
                        Header = new SectionHeader()
                        {
                            SectionName = "Ethernet1"
                        },
                        Body = (DeviceConfiguration.Sections.Ethernet)Ethernet.GetDefaultConfig(version: 1)
                    };
                    config.Sections.Add(Ethernet1);
                }

                return (Ethernet)Ethernet1.Body;
            }
        }
        #region Вспомогательные функции в работе свойства
        /// <summary>
        /// Функция поиска секции в списке секций
        /// </summary>
        /// <param name="sectionName"></param>
        /// <returns></returns>
        public BaseSection SearchSectionByName(string sectionName)
        {
            // Returns the first section with exactly this name, or null. On a miss it blocks the
            // calling thread for 100 ms and searches once more, so a section that appears during
            // the pause is still found.
            var section = config.Sections.FirstOrDefault(x => x.Header.SectionName == sectionName);
            // ошибка в получении расширений
            if (section == null)
            {
                Thread.Sleep(100);
                section = config.Sections.FirstOrDefault(x => x.Header.SectionName == sectionName);
            }

            return section;
        }
        #endregion

        #region Вспомогательные свойства

        /// <summary>
        /// Получаем актуальные кол-во объектов управления ТС
        /// </summary>
        public int ActualCountSignalsTS
        {
            // Recomputed on every read. A TSElement adds its CountTS, a TS2Element adds one, and
            // IEC-101 TS data adds its AddressCount: elements with CountTS 8 and 4, two TS2Element
            // and one IEC entry with AddressCount 16 give 8 + 4 + 2 + 16 = 30.
            get
            {
                var count = 0;
                foreach (var clientModbus in ModbusCli.ClientModbusList)
                {
                    foreach (var deviceClient in clientModbus.DeviceClientList)
                    {
                        count += deviceClient.CardData.ElementCardDataList
                            .OfType<TSElement>()
                            .Sum(ts => ts.CountTS);

                        count += deviceClient.CardData.ElementCardDataList
                            .OfType<TS2Element>().Count();
                    }
                }
                
                foreach (var clientIec101 in Iec101Cli.ClientIec101s)
                {
                    foreach (var deviceClient in clientIec101.DeviceClients)
                    {
                        count += deviceClient.CardDataElements
                            .OfType<ElementTSData>().Sum(ts => ts.AddressCount);
                    }
                }
                return count;
            }
        }

        /// <summary>
        /// Получаем актуальные кол-во объектов управления ТИ
        /// </summary>
        public int ActualCountSignalsTI
        {
            // Same walk as the TS count, summing CountTI on the Modbus side and AddressCount on
            // the IEC-101 side.
            get
            {
                var count = 0;
                foreach (var clientModbus in ModbusCli.ClientModbusList)
                {
                    foreach (var deviceClient in clientModbus.DeviceClientList)
                    {
                        count += deviceClient.CardData.ElementCardDataList
                            .OfType<TIElement>()
                            .Sum(ts => ts.CountTI);
                    }
                }
                foreach (var clientIec101 in Iec101Cli.ClientIec101s)
                {
                    foreach (var deviceClient in clientIec101.DeviceClients)
                    {
                        count += deviceClient.CardDataElements
                            .OfType<ElementTIData>().Sum(ts => ts.AddressCount);
                    }
                }
                return count;
            }
        }

        /// <summary>
        /// Получаем актуальные кол-во объектов управления ТУ
        /// </summary>
        public int ActualCountSignalsTU
        {
            // Each TU element counts as one on both sides, whereas a TS or TI element can stand
            // for several signals.
            get
            {
                var count = 0;
                foreach (var clientModbus in ModbusCli.ClientModbusList)
                {
                    foreach (var deviceClient in clientModbus.DeviceClientList)
                    {
                        count += deviceClient.CardData.ElementCardDataList
                            .OfType<TUElement>().Count();
                    }
                }
                foreach (var clientIec101 in Iec101Cli.ClientIec101s)
                {
                    foreach (var deviceClient in clientIec101.DeviceClients)
                    {
                        count += deviceClient.CardDataElements
                            .OfType<ElementTUData>().Count();
                    }
                }
                return count;
            }
        }
        /// <summary>
        /// Получаем актуальные кол-во устройств
        /// </summary>
        public int ActualCountDevices
        {
            // Number of device entries across all Modbus and IEC-101 clients.
            get
            {
                var count = 0;
                foreach (var clientModbus in ModbusCli.ClientModbusList)
                {
                    count += clientModbus.DeviceClientList.Count;
                }
                foreach (var clientIec101 in Iec101Cli.ClientIec101s)
                {
                    count += clientIec101.DeviceClients.Count;
                }
                return count;
            }
        }
        #endregion
        #region Вспомогательные функции для свойств

        /// <summary>
        /// Пересчитать актуальное кол-во объектов управления
        /// </summary>
        public void UpdateCountActualSignalsCount()
        {
            // The counts are computed properties with no backing field, so bindings see new values
            // only when these notifications are raised.
            NotifyPropertyChanged("ActualCountSignalsTS");
            NotifyPropertyChanged("ActualCountSignalsTI");
            NotifyPropertyChanged("ActualCountSignalsTU");
            NotifyPropertyChanged("ActualCountDevices");
        }
        #endregion
        #endregion
        // последний полученный код перезапуска с платы
        public RestartCode RestartCodeDevice { get; set; }
        /// <summary>
        /// Получить код перезапуска с платы
        /// </summary>
        public void GetRestartCode()
        {
            // Acts only when the code read differs from the last stored one, so a code the board
            // repeats on every poll triggers one re-login. The three listed codes replay the saved
            // login through InputSaveAccess; any other code is just stored, and a failed read
            // leaves RestartCodeDevice unchanged.
            RestartCode restartCode;
            var code = MMHibiscus.GetCodeRestart(out restartCode);
            if (code == MB_ErrorCodes.NO_ERROR)
            {
                if (RestartCodeDevice != restartCode)
                {
                    RestartCodeDevice = restartCode;
                    switch (RestartCodeDevice)
                    {
                        // тестовый режим устройства
                        case RestartCode.SoftTestModeReq:
                        case RestartCode.SoftAfterProjectUpdate:
                        case RestartCode.SoftTestModeExit:
                            InputSaveAccess();
                            return;
                    }
                }
            }
        }
        #region Функции для доступа

        /// <summary>
        /// Уровень доступа
        /// </summary>
        public int AccessLevel
        {
            // Events and notifications fire only on a real change; IsLogin and IsNotLogin are
            // derived from this value, so they are notified here as well.
            get => accessLevel;
            set
            {
                if (accessLevel != value)
                {
                    accessLevel = value;
                    AccessChanged?.Invoke();
                    NotifyPropertyChanged("AccessLevel");
                    NotifyPropertyChanged("IsLogin");
                    NotifyPropertyChanged("IsNotLogin");
                }
            }
        }
        /// <summary>
        /// Visible at level 0, while IsNotLogin is visible above 0, so exactly one of the two shows
        /// for any level of 0 or more.
        /// </summary>
        public Visibility IsLogin
        {
            get
            {
                if (AccessLevel == 0)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }

        public Visibility IsNotLogin
        {
            get
            {
                if (AccessLevel > 0)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Ввести пароль
        /// </summary>
        /// <param name="pass"></param>
        public MB_ErrorCodes EnterPassword(string pass)
        {

            // AccessLevel is not touched here; it changes when the poll loop's GetAccessLevel next
            // reads the board.
            var code = MMHibiscus.SetAccesLevel(pass);
            return code;
        }

        /// <summary>
        /// Функция обновления ключа доступа
        /// </summary>
        /// <returns></returns>
        public MB_ErrorCodes GetAccessLevel()
        {
            // A failed read leaves both the level and the saved login as they were. On success, a
            // drop from a positive level to 0 means the board ended the session, so the saved
            // login is cleared before the new level is stored.
            ushort accessLevel;
            var code = MMHibiscus.GetAccessLevel(out accessLevel);
            if (code == MB_ErrorCodes.NO_ERROR)
            {
                // дисконект по доступу, выкидываем
                if (AccessLevel > 0 && accessLevel == 0)
                {
                    LoseLastInputAuth();
                }
                AccessLevel = accessLevel;
            }
            return code;
        }

        /// <summary>
        /// Авторизация
        /// </summary>
        /// <returns></returns>
        public bool Authorizaion()
        {
            // The dialog returns a nullable bool, and both false and null count as no.
            var result = AuthorizationPage.ShowDialogAuthorization(this);
            return result == true;
        }

        #endregion

        #region Функции для опроса устройства

        /// <summary>
        /// Обновление данных с платы
        /// </summary>
        public void UpdateDataFromDevice()
        {
            // Runs on the thread that ParseConfig or GenerateTestConfig starts and returns at once
            // when offline. Each outer pass reads access, restart code, time flag, sync channel,
            // card version, 4G and logic state, extension state and signal values, raises the page
            // events and sleeps 2 s; it then stays in the logic loop while the logic is on and in
            // the monitoring loop while monitoring is shown.
            if (IsOffline) return;

            while (!ShouldStopUpdate)
            {
                // загрузка извне, отдыхаем
                while (IsShouldStopForTime)
                {
                    Thread.Sleep(1500);
                }
                // The connection is checked before any other read. After a loss, isDisconnecting
                // is set at once while MMHibiscus is nulled later on the dispatcher, which is why
                // the test below checks both.
                CheckConnection();
                if (MMHibiscus == null || isDisconnecting)
                {
                    break;
                }

                // обновление ключа доступа
                GetAccessLevel();

                // код хоста
                GetRestartCode();

                // флаг требования времени
                CheckSyncTime();

                // активный канал синхронизации
                GetActiveChannelSync();

                // версия платы
                GetVersionCardData();

                // получение состояние 4G модуля
                GetState4G();

                // получение состояние 4G модуля 2 часть
                MMHibiscus.SetConnectionUSPDandELRITOR();

                // лог автоматики вкл или выкл
                GetFKIKState();

                // расширение
                if (DevInfo.ExtModule > 0)
                {
                    // on_connect
                    GetExtStateConn();
                }
                // обновление значений подключения
                this.NeedUpdateOtherPages?.Invoke();

                // обновление значений подключения
                if (IsDevicePageShowing)
                {
                    // Raised only while IsDevicePageShowing is true; ResetViewUpdate clears that
                    // flag.
                    this.NeedUpdateSyncJournal?.Invoke();
                }

                // обновления значений выходов расширения
                GetExtensionModuleSignalValues();

                // обновление значений выходов системы
                GetSystemSignalValues();

                // алгоритмы
                if (ProjectEditorPage != null)
                {
                    // The algorithm event and the logic output read happen only while a
                    // ProjectEditorPage is set; otherwise logic values are not polled.
                    AlgorithmStateChanged?.Invoke();
                    Logger.Trace("Опрос выходов гибкой логики");
                    // выходные сигналы гибкой логики
                    GetFLOutSignalValues();
                    Logger.Trace("Опрос выходов гибкой логики закончен");
                }

                // Вкладка синхронизация, Технологические параметры и кэш журнал посдение соедениения
                Logger.Trace("Чтение информации об устройстве");
                // These three reads pass model objects to MMHibiscus once per outer pass; the
                // logic and monitoring loops below do not repeat them.
                MMHibiscus.GetInfoDeviceDiagnostic(this.DeviceDiagnostic);
                MMHibiscus.ReadCommunicationDiagnostics(CommunicationDiagnostics);
                MMHibiscus.ReadInfoAboutDevice(this.InfoDeviceHibiscus);
                Logger.Trace("Чтение информации об устройстве завершено");

                // Pause after a full outer pass; the inner loops below wait 1.5 s per round.
                Thread.Sleep(2000);

                // опрос при включенной логике автоматики
                while (IsFkikEnabled && !ShouldStopUpdate)
                {
                    // загрузка извне, отдыхаем
                    while (IsShouldStopForTime)
                    {
                        Thread.Sleep(1500);
                    }
                    CheckConnection();
                    if (MMHibiscus == null || isDisconnecting)
                    {
                        break;
                    }

                    // The logic loop polls only the access level and the logic state, and it ends
                    // when the logic switches off, ShouldStopUpdate is set or the connection is
                    // lost.
                    GetAccessLevel();
                    GetFKIKState();
                    Thread.Sleep(1500);
                }

                // включение монитроинг 
                while (IsMonitoringShowing)
                {
                    // загрузка извне, отдыхаем
                    while (IsShouldStopForTime)
                    {
                        Thread.Sleep(1500);
                    }
                    // The monitoring loop has no ShouldStopUpdate test of its own; it ends when
                    // IsMonitoringShowing is cleared or a lost connection breaks out, and the
                    // outer while then tests ShouldStopUpdate.
                    CheckConnection();
                    if (MMHibiscus == null || isDisconnecting)
                    {
                        break;
                    }

                    // текущий уровень доступа
                    GetAccessLevel();

                    GetFKIKState();

                    // выходные сигналы системы
                    GetSystemSignalValues();

                    // отображение сигналов монитроинга
                    NeedToGetValuesMonitoring?.Invoke();
                    Thread.Sleep(1500);
                }
            }

            // However the loops end, the poll thread closes the port here; if the dispatcher has
            // already set MMHibiscus to null after a loss, this step is skipped.
            if (MMHibiscus != null)
            {
                MMHibiscus.DisconectModbus();
            }
        }

        /// <summary>
        /// Получение версии платы
        /// </summary>
        public void GetVersionCardData()
        {
            byte[] data;
            // Reads register 0xFFFF on every pass and keeps the second byte of the reply as the
            // card version; after a failed read the previous value stays.
            ModbusLib.MB_ErrorCodes err = _ModbusClient.ReadHoldingRegisters(0xffff, 1, out data);
            if (err == MB_ErrorCodes.NO_ERROR)
            {
                MMHibiscus.versionCardData = data[1];
            }
        }

        /// <summary>
        /// Получение состояние 4G модуля
        /// </summary>
        public void GetState4G()
        {
            MMHibiscus.GetState4G(StateModule4G);
        }

        /// <summary>
        /// Версия платы
        /// </summary>
        public int VersionCardData => MMHibiscus.versionCardData;

        /// <summary>
        /// Цвет подключения к юсб
        /// </summary>
        public Brush ConnectionColor
        {
            // Gray when offline, red after CheckConnection has seen a link error while still
            // online, green otherwise; CheckConnection raises the change notification at the end
            // of each check.
            get
            {
                if (IsOffline)
                    return Brushes.Gray;
                else if (!hasConnection)
                    return Brushes.Red;
                else return Brushes.Green;
            }
        }

        /// <summary>
        /// Проверка состояния подключения к устройству
        /// </summary>
        public void CheckConnection()
        {
            // Tries GetId up to three times and stops at the first success, so fail, fail, ok ends
            // with NO_ERROR after three calls. Only the four receive and connection errors count
            // as a loss; any other error code is treated like success and marks the link as
            // present.
            if (MMHibiscus == null || isDisconnecting)
            {
                return;
            }

            MB_ErrorCodes err = MB_ErrorCodes.NO_ERROR;
            var count = 3;
            do
            {
                var result = MMHibiscus.GetId(out _);
                err = result;
                count--;
            } while (count > 0 && err != MB_ErrorCodes.NO_ERROR);


            if (err == MB_ErrorCodes.RX_ERR ||
                err == MB_ErrorCodes.RX_TIMEOUT ||
                err == MB_ErrorCodes.CONNECTION_ERROR ||
                err == MB_ErrorCodes.CONNECTION_CLOSED)
            {
                // A loss is handled once: after the first one hasConnection is false, so later
                // failures return without scheduling another disconnect.
                if (!hasConnection)
                {
                    return;
                }

                // These flags are set on the calling thread before the dispatcher work, so the
                // poll loops stop at their next check even while the UI thread is busy.
                hasConnection = false;
                isDisconnecting = true;
                ShouldStopUpdate = true;

                Logger.Trace("Соединение с устройством потеряно");

                try
                {
                    // Use BeginInvoke to avoid blocking and deadlocks
                    Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                    {
                        // On the UI thread it clears the loop flags, shows the loss dialog once,
                        // closes the port and sets MMHibiscus to null so IsOffline becomes true.
                        // It then drops the access level to 0 and reports the offline channel
                        // text.
                        IsShouldStopForTime = false;
                        IsMonitoringShowing = false;
                        IsFkikEnabled = false;

                        if (!connectionLossMessageShown)
                        {
                            connectionLossMessageShown = true;
                            ErrorModalDialog.ShowErrorMessage("Потеряно соединение с устройством\nКанал подключения изменен на Offline");
                        }

                        MMHibiscus.DisconectModbus();
                        MMHibiscus = null;
                        AccessLevel = 0;
                        NotifyPropertyChanged("IsOffline");
                        ChangeConnText?.Invoke($"Канал подключения: Offline");
                    }));
                }
                catch (Exception ex)
                {
                    // If Application.Current is null, the call throws and lands here; the failure
                    // is only logged and MMHibiscus stays set, though the flags above already stop
                    // polling.
                    Logger.Trace($"Не удалось вызвать диспатчер - {ex.Message}");
                }
            }
            else
            {
                // Any result that is not a loss restores the connected state and re-arms the loss
                // dialog.
                hasConnection = true;
                connectionLossMessageShown = false;
            }

            NotifyPropertyChanged("ConnectionColor");
        }

        /// <summary>
        /// Получение активного канала синхронизации
        /// </summary>
        public void GetActiveChannelSync()
        {
            ushort type;
            var code = MMHibiscus.GetActiveChannelSync(out type);
            if (code == MB_ErrorCodes.NO_ERROR)
            {
                ActiveChannelSyncChanged?.Invoke(type);
            }
        }

        /// <summary>
        /// Получение флага запроса времени
        /// </summary>
        public void CheckSyncTime()
        {
            // When the board raises its time-request flag, NeedUpdateTime is raised first and the
            // flag is then acknowledged with SetFlagSyncWithDevice, so each request is served
            // once; a failed read does neither.
            bool flag;
            var code = MMHibiscus.GetFlagNeedSyncWithDevice(out flag);
            if (code == MB_ErrorCodes.NO_ERROR)
            {
                // надо обновлять время
                if (flag)
                {
                    // событие обновления времени
                    this.NeedUpdateTime?.Invoke();
                    MMHibiscus.SetFlagSyncWithDevice();
                }
            }
        }

        /// <summary>
        /// Получение состояния фортнамонитронга
        /// </summary>
        public bool IsFkikEnabled { get => isFkikEnabled; set { isFkikEnabled = value; NotifyPropertyChanged("IsFkikEnabled"); } }
        bool isFkikEnabled = false;
        public bool IsExtOnConnection { get => isExtOnConnection; set { isExtOnConnection = value; NotifyPropertyChanged("IsExtOnConnection"); } }
        bool isExtOnConnection = false;
        public bool IsDebug { get => isDebug; set { isDebug = value; NotifyPropertyChanged("IsDebug"); } }
        bool isDebug = false;
        /// <summary>
        /// Visible only when IsDebug is set and a board is connected.
        /// </summary>
        public Visibility IsShouldFkikShow
        {
            get
            {
                if (IsDebug == true && !IsOffline)
                    return Visibility.Visible;

                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Clearing these flags lets the poll thread leave its monitoring loop and stop raising the
        /// sync journal event.
        /// </summary>
        public void ResetViewUpdate()
        {
            IsShouldStopForTime = false;
            IsMonitoringShowing = false;
            IsDevicePageShowing = false;
        }

        /// <summary>
        /// Включение отображения в реальном времени схем монитроинга
        /// </summary>
        /// <returns></returns>
        public void GetFKIKState()
        {
            // Acts only on a change. When the logic goes from on to off, ResetViewUpdate first
            // clears the pause, monitoring and device-page flags, so the poll thread leaves the
            // monitoring loop; the new state is then stored and StateFkikChanged is raised.
            // Switching on only stores the state and raises the event.
            bool state;
            var code = MMHibiscus.GetStateFKIK(out state);
            if (code == MB_ErrorCodes.NO_ERROR)
            {
                if (IsFkikEnabled != state)
                {
                    if (IsFkikEnabled)
                    {
                        ResetViewUpdate();
                    }
                    IsFkikEnabled = state;

                    StateFkikChanged?.Invoke(IsFkikEnabled);
                }

            }
        }

        /// <summary>
        /// получить состояние расширения
        /// </summary>
        public void GetExtStateConn()
        {
            // Updates IsExtOnConnection only when the read succeeds and the state differs, and
            // raises StateExtChanged at that point.
            bool state;
            var code = MMHibiscus.GetStateExtModule(out state);
            if (code == MB_ErrorCodes.NO_ERROR)
            {
                if (IsExtOnConnection != state)
                {
                    IsExtOnConnection = state;

                    StateExtChanged?.Invoke(IsFkikEnabled);
                }

            }
        }
        #endregion

        #region Функции работы с секциями конфигурации

        /// <summary>
        /// Добавление пустой секции расширения
        /// </summary>
        public void AddDevInfoExt1Section()
        {
            // Same find-or-add as the DevInfoExt1 getter, without returning the body; a second
            // call finds the section and adds nothing.
            var devInfoExt1 = SearchSectionByName("DevInfoExt1");
            if (devInfoExt1 == null)
            {
                devInfoExt1 = new BaseSection()
                {
                    Header = new SectionHeader()
                    {
                        SectionName = "DevInfoExt1"
                    },
                    Body = (DeviceConfiguration.Sections.DevInfoExt)DevInfoExt.GetDefaultConfig(1, 1)
                };
                config.Sections.Add(devInfoExt1);
            }
        }
        #endregion

        #region Функции по выгрузке файла конфигурации

        /// <summary>
        /// Отлавливет ошибку по подготовке к выгрузкефайла конфигурации
        /// </summary>
        public void SetErrorByPrepareToExport()
        {
            // The flag stays cleared until ToByteArray reads it, so a call made outside an export
            // makes the next export fail once.
            isPrepareToExportSuccess = false;
        }

        /// <summary>
        /// Конвертация в разные версии в зависимости от версии ключа доступа
        /// </summary>
        public void ConvertConfigurationVersions()
        {
            // Sets section versions from Version_CM, testing the thresholds in turn: 2.0.12 sets
            // SerialLines, Iec101Cli and ModbusCli to 2, while 2.0.16 or later also sets Ethernet
            // and FLByteCode to 2 and ModbusCli to 3. Below 2.0.10 the versions are left as they
            // are.
            var versionKey = new VersionPo(2, 0, 10, "");

            // проверка версии ключа доступа сравниваемого с данной версией
            if (FirmwareVersionChecker.IsVersionGreaterOrEqual(version_CM, versionKey))
            {
                SerialLines.Version = 2;
                Iec101Cli.Version = 2;
                ModbusCli.Version = 2;
            }

            var versionKey1 = new VersionPo(2, 0, 16, "");

            if (FirmwareVersionChecker.IsVersionGreaterOrEqual(version_CM, versionKey1))
            {
                Ethernet.Version = 2;
                FLByteCode.Version = 2;
                ModbusCli.Version = 3;
            }
        }

        /// <summary>
        /// Функция формирования байтового массива полученного из моделей
        /// </summary>
        /// <returns></returns>
        public byte[] ToByteArray(bool isNeedValidate = true)
        {
            // инициализация параметров в зависимости от установленых параметров
            NeedInitSettings?.Invoke();

            // конвертация настроек под устройство
            ConvertConfigurationVersions();

            // The events run in a fixed order: settings init, version conversion, server pairings,
            // id rebuild, server id stamping, then export preparation with validation. Handlers of
            // later events see what earlier ones changed.
            NeedToPrepareServerPairings?.Invoke();

            // пересборка id
            this.NeedToReBuildIds?.Invoke();

            // востановление личных id для серверов
            this.NeedToStampServerIds?.Invoke();

            // событие для подготовки к выгрузке файла конфигурации
            PrepareToExportConfig?.Invoke(isNeedValidate);

            // A failure reported during PrepareToExportConfig shows one message, re-arms the flag
            // and returns null; UploadConfigurationFile treats null as nothing to send.
            if (isPrepareToExportSuccess == false)
            {
                ErrorModalDialog.ShowErrorMessage("В сборке имеются ошибки, после исправления попробуйте снова");
                isPrepareToExportSuccess = true;
                return null;
            }

            // временная заглушка (хз почему раньше работало и во время отладки по новой так сразу)
            Thread.Sleep(100);

            // копирование настроек где надо
            CopyDuplicatedSettings();

            // на текущий момент происходит вывоз параметров по идее только доп устройства FAM, FWI. FWC
            if (this.DevInfoExt1 != null || this.DevInfo.ExtModule > 0)
            {
                // The extension block ensures a DevInfoExt1 section, fixes its ExtModuleAddress at
                // 1 and removes any DevInfoExt0 section, so the serialised configuration carries
                // extension data only under index 1.
                if (this.DevInfoExt1 == null)
                {
                    AddDevInfoExt1Section();
                }

                // адресс доп модуля
                this.DevInfoExt1.ExtModuleAddress = 1;

                // удаление секции DevInfoExt0
                var devInfoExt0Section = config.Sections.FirstOrDefault(r => r.Header.SectionName == "DevInfoExt0");
                if (devInfoExt0Section != null)
                {
                    config.Sections.Remove(devInfoExt0Section);
                }
            }

            // Serialisation comes last, after every event and copy above has changed the sections.
            return config.ToByteArray();
        }
        #endregion

        #region Функции работы с сигналами монитроинга

        /// <summary>
        /// Upper 16 bits of a signal id; for example 0x00050011 gives slot 5.
        /// </summary>
        private static ushort GetSignalSlotIndex(uint id)
        {
            return (ushort)((id >> 16) & 0xFFFF);
        }

        /// <summary>
        /// Диапазон SignalsToRead и тип пакета для выхода гибкой логики (ненулевой SlotIndex)
        /// </summary>
        private static SignalsToRead CreateFLogicSignalsRead(
            ushort typeRange,
            IEnumerable<OutputSignalProperties> outputs,
            byte typeData = 0)
        {
            // One range spans the lowest to the highest slot, gaps included: slots 3, 5 and 9 give
            // ValueFirst 3 and ValueCount 7, with seven placeholder entries. Min and Max throw on
            // an empty list, and every caller tests Count above zero first. A typeData of 0 leaves
            // each entry's TypeData at its default.
            var slotIndexes = outputs.Select(o => (int)GetSignalSlotIndex(o.Id)).ToList();
            var minSlotIndex = slotIndexes.Min();
            var count = slotIndexes.Max() - minSlotIndex + 1;

            var read = new SignalsToRead
            {
                TypeRange = typeRange,
                ValueFirst = (ushort)minSlotIndex,
                ValueCount = (ushort)count
            };

            for (var i = 0; i < count; i++)
            {
                read.SignalValueAndTypeList.Add(typeData == 0
                    ? new ValueAndTypeSignal()
                    : new ValueAndTypeSignal { TypeData = typeData });
            }

            return read;
        }

        private static void ApplyFLOutSignalValues<T>(IEnumerable<T> outputs, SignalsToRead signalsRead,
            Action<T, double> assign)
            where T : OutputSignalProperties
        {
            // Each output is mapped back through its own slot minus ValueFirst, so gaps are
            // skipped and list order does not matter: with ValueFirst 3, an output in slot 5 reads
            // entry 2. Indexes outside the reply are ignored.
            var firstSlot = signalsRead.ValueFirst;
            foreach (var output in outputs)
            {
                var index = GetSignalSlotIndex(output.Id) - firstSlot;
                if (index < 0 || index >= signalsRead.SignalValueAndTypeList.Count)
                {
                    continue;
                }

                assign(output, signalsRead.SignalValueAndTypeList[index].Value);
            }
        }

        public List<SignalsToRead> GetSignalsFLogic()
        {
            // Ranges are appended in a fixed order, discrete outputs, analog outputs, then
            // telecontrol bool, int and float inputs, each only when non-empty.
            // GetFLOutSignalValues walks the reply with the same tests in the same order, so the
            // two methods must change together.
            var list = new List<SignalsToRead>(); // Основной диспетчер. Здесь все диапазоны адресов выходов гибкой логики

            if (FLByteCode.DiscreteOutputSignalProps.Count > 0)
            {
                list.Add(CreateFLogicSignalsRead(32768, FLByteCode.DiscreteOutputSignalProps));
            }

            if (FLByteCode.AnalogOutputSignalProps.Count > 0)
            {
                list.Add(CreateFLogicSignalsRead(32769, FLByteCode.AnalogOutputSignalProps, 6));
            }

            // Telecontrol inputs are grouped by the low 16 bits of their Id, 0x8002, 0x8003 and
            // 0x8004, and the TypeRange passed for each group, 32770 to 32772, equals that same
            // value.
            var teleControlBoolRead = FLByteCode.TeleControlInputSignalProps
                .Where(p => (p.Id & 0xFFFF) == 0x8002)
                .ToList();
            var teleControlIntRead = FLByteCode.TeleControlInputSignalProps
                .Where(p => (p.Id & 0xFFFF) == 0x8003)
                .ToList();
            var teleControlFloatRead = FLByteCode.TeleControlInputSignalProps
                .Where(p => (p.Id & 0xFFFF) == 0x8004)
                .ToList();

            if (teleControlBoolRead.Count > 0)
            {
                list.Add(CreateFLogicSignalsRead(32770, teleControlBoolRead));
            }

            if (teleControlIntRead.Count > 0)
            {
                list.Add(CreateFLogicSignalsRead(32771, teleControlIntRead, 3));
            }

            if (teleControlFloatRead.Count > 0)
            {
                list.Add(CreateFLogicSignalsRead(32772, teleControlFloatRead, 6));
            }

            return list;
        }

        /// <summary>
        /// Получаем список объектов управления для расширения
        /// </summary>
        /// <returns></returns>
        public List<SignalsToRead> GetSignalsExtensionModule()
        {
            var list = new List<SignalsToRead>();

            #region Дискретные входы

            // The range starts at the slot of the first input and spans as many slots as there are
            // inputs, so the inputs are read as consecutive slots from the first.
            if (DInpExt1.Count > 0)
            {
                var signalsRead = new SignalsToRead();
                signalsRead.TypeRange = 1;
                signalsRead.ValueFirst = (ushort)((DInpExt1.DInputs[0].Id >> 16) & 0xffff);
                signalsRead.ValueCount = (ushort)DInpExt1.DInputs.Count;
                foreach (var i in DInpExt1.DInputs)
                {
                    signalsRead.SignalValueAndTypeList.Add(new ValueAndTypeSignal());
                };
                list.Add(signalsRead);
            }
            #endregion
            #region Дискретные выходы

            // Outputs take their slot from SelfId rather than Id; the range is laid out the same
            // way as for the inputs.
            if (DOutExt1.Count > 0)
            {
                var signalsRead = new SignalsToRead();
                signalsRead.TypeRange = 2;
                signalsRead.ValueFirst = (ushort)((DOutExt1.DOutputs[0].SelfId >> 16) & 0xffff);
                signalsRead.ValueCount = (ushort)DOutExt1.DOutputs.Count;
                foreach (var i in DOutExt1.DOutputs)
                {
                    signalsRead.SignalValueAndTypeList.Add(new ValueAndTypeSignal());
                };
                list.Add(signalsRead);
            }
            #endregion
            #region Аналоговые входы

            // Analog ranges mark every placeholder with TypeData 6, as do the analog logic
            // outputs.
            if (AInpExt1.Count > 0)
            {
                var signalsRead = new SignalsToRead();
                signalsRead.TypeRange = 7;
                signalsRead.ValueFirst = (ushort)((AInpExt1.AInputs[0].Id >> 16) & 0xffff);
                signalsRead.ValueCount = (ushort)AInpExt1.AInputs.Count;
                foreach (var i in AInpExt1.AInputs)
                {
                    signalsRead.SignalValueAndTypeList.Add(new ValueAndTypeSignal() { TypeData = 6 });
                };
                list.Add(signalsRead);
            }
            #endregion
            #region Аналоговые выходы

            if (AOutExt1.Count > 0)
            {
                var signalsRead = new SignalsToRead();
                signalsRead.TypeRange = 8;
                signalsRead.ValueFirst = (ushort)((AOutExt1.AOutputs[0].SelfId >> 16) & 0xffff);
                signalsRead.ValueCount = (ushort)AOutExt1.AOutputs.Count;
                foreach (var i in AOutExt1.AOutputs)
                {
                    signalsRead.SignalValueAndTypeList.Add(new ValueAndTypeSignal() { TypeData = 6 });
                };
                list.Add(signalsRead);
            }
            #endregion


            return list;
        }

        /// <summary>
        /// Получение значений выходных сигналов гибкой логики
        /// </summary>
        public void GetFLOutSignalValues()
        {
            // All ranges go out in one GetStateSignalsFromDevices call with the current
            // version_Func0x6F; on any error no value is updated and the last values stay.
            if (IsOffline) return;

            var signalsRead = GetSignalsFLogic();
            var errSvr = MMHibiscus.GetStateSignalsFromDevices(signalsRead, version_Func0x6F);

            // обработка успешного чтения
            if (errSvr == MB_ErrorCodes.NO_ERROR)
            {
                // signalIndex moves past a group only when that group was non-empty, matching the
                // ranges GetSignalsFLogic appended.
                var signalIndex = 0;

                if (FLByteCode.DiscreteOutputSignalProps.Count > 0)
                {
                    ApplyFLOutSignalValues(
                        FLByteCode.DiscreteOutputSignalProps,
                        signalsRead[signalIndex],
                        (prop, value) => prop.State = value == 1);
                    signalIndex++;
                }

                if (FLByteCode.AnalogOutputSignalProps.Count > 0)
                {
                    ApplyFLOutSignalValues(
                        FLByteCode.AnalogOutputSignalProps,
                        signalsRead[signalIndex],
                        (prop, value) => prop.AnalogValue = (float)value);
                    signalIndex++;
                }

                // The telecontrol lists are filtered here again with the same masks; they must
                // match what GetSignalsFLogic built, or a group would read another group's range.
                var teleControlBool = FLByteCode.TeleControlInputSignalProps
                    .Where(p => (p.Id & 0xFFFF) == 0x8002)
                    .ToList();
                var teleControlInt = FLByteCode.TeleControlInputSignalProps
                    .Where(p => (p.Id & 0xFFFF) == 0x8003)
                    .ToList();
                var teleControlFloat = FLByteCode.TeleControlInputSignalProps
                    .Where(p => (p.Id & 0xFFFF) == 0x8004)
                    .ToList();

                if (teleControlBool.Count > 0)
                {
                    ApplyFLOutSignalValues(
                        teleControlBool,
                        signalsRead[signalIndex],
                        (prop, value) =>
                        {
                            // The type test skips entries of the group that are not the expected
                            // subclass and leaves their values as they were; a bool counts as on
                            // only for a value of exactly 1.
                            if (prop is TeleControlBoolOutputSignalProperties boolProp)
                            {
                                boolProp.State = value == 1;
                            }
                        });
                    signalIndex++;
                }

                if (teleControlInt.Count > 0)
                {
                    ApplyFLOutSignalValues(
                        teleControlInt,
                        signalsRead[signalIndex],
                        (prop, value) =>
                        {
                            if (prop is TeleControlIntOutputSignalProperties intProp)
                            {
                                // The cast truncates toward zero, so a reply of 2.9 stores 2.
                                intProp.ValueInt = (int)value;
                            }
                        });
                    signalIndex++;
                }

                if (teleControlFloat.Count > 0)
                {
                    ApplyFLOutSignalValues(
                        teleControlFloat,
                        signalsRead[signalIndex],
                        (prop, value) =>
                        {
                            if (prop is TeleControlFloatOutputSignalProperties floatProp)
                            {
                                floatProp.AnalogValue = (float)value;
                            }
                        });
                }
            }
        }
        /// <summary>
        /// Получение значений выходных сигналов модуля расширения
        /// </summary>
        public void GetExtensionModuleSignalValues()
        {
            // Runs only when DevInfo.ExtModule is exactly 1, although the poll loop reads the
            // extension link state for any value above 0.
            if (IsOffline == true) return;

            if (this.DevInfo.ExtModule == 1)
            {
                var signalsRead = GetSignalsExtensionModule();
                var errSvr = MMHibiscus.GetStateSignalsFromDevices(signalsRead, version_Func0x6F);

                // обработка успешного чтения
                if (errSvr == MB_ErrorCodes.NO_ERROR)
                {
                    // The ranges follow the order in which GetSignalsExtensionModule adds the DI,
                    // DO, AI and AO ranges. A range is added only when that section's count is
                    // above zero, so signalIndex advances only past sections that have one.
                    var signalIndex = 0;
                    for (int i = 0; i < DInpExt1.DInputs.Count; i++)
                    {
                        // A discrete value counts as on only when it is exactly 1; any other value
                        // reads as off.
                        DInpExt1.DInputs[i].State = signalsRead[signalIndex].SignalValueAndTypeList[i].Value == 1;
                    }
                    if (DInpExt1.Count > 0) signalIndex++;
                    for (int i = 0; i < DOutExt1.DOutputs.Count; i++)
                    {
                        DOutExt1.DOutputs[i].State = signalsRead[signalIndex].SignalValueAndTypeList[i].Value == 1;
                    }
                    if (DOutExt1.Count > 0) signalIndex++;
                    for (int i = 0; i < AInpExt1.AInputs.Count; i++)
                    {
                        AInpExt1.AInputs[i].ValueAInp = (float)signalsRead[signalIndex].SignalValueAndTypeList[i].Value;
                    }
                    if (AInpExt1.Count > 0) signalIndex++;
                    for (int i = 0; i < AOutExt1.AOutputs.Count; i++)
                    {
                        AOutExt1.AOutputs[i].ValueAOut = (float)signalsRead[signalIndex].SignalValueAndTypeList[i].Value;
                    }
                }
            }
        }

        public List<SignalsToRead> GetSystemSignals()
        {
            // Splits the system signals into runs of consecutive slots, each a TypeRange 6 range:
            // slots 1, 2, 3, 7 and 8 give start 1 with count 3 and start 7 with count 2. A
            // repeated or lower slot also starts a new range, and the order follows
            // DeviceSystemSignals.
            var list = new List<SignalsToRead>();

            #region Выходные сигналы системы

            if (FCandCModel.DeviceSystemSignals.Count > 0)
            {
                SignalsToRead signalsRead = null;
                // Starts at 0, but the null test on signalsRead already forces a new range for the
                // first signal.
                uint prevAddress = 0;

                foreach (var signal in FCandCModel.DeviceSystemSignals)
                {
                    // Извлекаем адрес из Id (старшие 16 бит)
                    var address = (signal.Id >> 16) & 0xffff;

                    // Если это первый сигнал или адрес идёт подряд (1, 2, 3, 4...), добавляем в текущий диапазон
                    if (signalsRead == null || address != prevAddress + 1)
                    {
                        // Если есть предыдущий диапазон, сохраняем его
                        if (signalsRead != null)
                        {
                            list.Add(signalsRead);
                        }

                        // Создаём новый диапазон для подряд идущих адресов
                        signalsRead = new SignalsToRead();
                        signalsRead.TypeRange = 6;
                        signalsRead.ValueFirst = (ushort)address;
                        signalsRead.ValueCount = 0;
                        signalsRead.SignalValueAndTypeList = new List<ValueAndTypeSignal>();
                    }

                    // Добавляем сигнал в текущий диапазон
                    signalsRead.SignalValueAndTypeList.Add(new ValueAndTypeSignal());
                    signalsRead.ValueCount++;
                    prevAddress = address;
                }

                // Добавляем последний диапазон
                if (signalsRead != null)
                {
                    list.Add(signalsRead);
                }
            }
            #endregion

            return list;
        }

        /// <summary>
        /// Получение значений выходных сигналов системы
        /// </summary>
        public void GetSystemSignalValues()
        {
            // Values are handed out in list order across all ranges, matching how GetSystemSignals
            // built them; each signal is set true only for a value of exactly 1 before
            // UpdateValues runs, and the Count guard stops at the end of the list.
            if (IsOffline) return;

            var signalsRead = GetSystemSignals();
            var errSvr = MMHibiscus.GetStateSignalsFromDevices(signalsRead, version_Func0x6F);

            // обработка успешного чтения
            if (errSvr == MB_ErrorCodes.NO_ERROR)
            {
                var signalIndex = 0;

                // выходные сигналы системы - перебираем диапазоны
                foreach (var diapazone in signalsRead)
                {
                    // выводим полученные значения для каждого диапазона
                    for (int i = 0; i < diapazone.ValueCount; i++)
                    {
                        if (signalIndex < FCandCModel.DeviceSystemSignals.Count)
                        {
                            var systemSignal = FCandCModel.DeviceSystemSignals[signalIndex];
                            systemSignal.Value = diapazone.SignalValueAndTypeList[i].Value == 1;
                            systemSignal.UpdateValues();
                            signalIndex++;
                        }
                    }
                }
            }
        }

        #endregion

        #region Функции для работы конфигурации

        /// <summary>
        /// Парсинг конфигурации
        /// </summary>
        /// <param name="data"></param>
        public void ParseConfig(byte[] data)
        {
            // A parse exception does not end the method: the raw bytes go to the temp file, an
            // error is shown, and the finally block still runs, where empty sections lead to the
            // file-choice dialog.
            try
            {
                // событие подготовки к парсингу
                PrepareToParseConfig?.Invoke();
                // парсим 
                config.ParseConfig(data);
            }
            catch (Exception)
            {
                using (FileStream fs = new FileStream(fileNameParse, FileMode.OpenOrCreate, FileAccess.Write))
                {
                    fs.Write(data, 0, data.Length);
                }
                ErrorModalDialog.ShowErrorMessage("Ошибка разбора конфигурации.");
            }
            finally
            {
                // загрузка по дефолту 
                bool isStopChoose = false;
                // Missing or empty sections ask the user for a source: Cancel returns to the main
                // screen and skips the rest, NewFile builds the test configuration, and a disk
                // file that passes IsAccepted is parsed by a recursive ParseConfig call.
                if (config.Sections == null || config.Sections?.Count == 0)
                {
                    var fileConfig = ChooseFileConfigurationModalDialog.ShowChooseConfigModal(true);
                    if (fileConfig != null)
                    {
                        switch (fileConfig.dialogResultCode)
                        {
                            case DialogResultCode.Cancel:
                                {
                                    (Application.Current.MainWindow as MainWindow)?.ReturnToMain();
                                    isStopChoose = true;
                                    break;
                                }
                            case DialogResultCode.NewFile:
                                {
                                    GenerateTestConfig();
                                    break;
                                }
                            case DialogResultCode.ChooseFromPC:
                                {
                                    var path = fileConfig.path;
                                    byte[] fileData = File.ReadAllBytes(path);
                                    if (!ConfigFileImport.IsAccepted(fileData, ConfigFileKind.USPD))
                                    {
                                        (Application.Current.MainWindow as MainWindow)?.ReturnToMain();
                                        isStopChoose = true;
                                    }
                                    else
                                    {
                                        // The nested call completes its own load first, including
                                        // its ParseConfigComplete event; the project name is set
                                        // afterwards, and this outer call then repeats the
                                        // version, description and notification steps on the
                                        // filled configuration.
                                        ParseConfig(fileData);
                                        this.Header.ProjectName = Path.GetFileName(path);
                                    }

                                    break;
                                }
                        }
                    }
                }


                if (isStopChoose == false)
                {

                    // Sets Version_CM only when offline; online, the version read just below
                    // replaces it.
                    CheckVersionOffline();

                    // No argument is passed, so the description model always comes from the
                    // version 1 file.
                    FCandCModel = GetFCandCFileByVersion();

                    if (IsOffline == false)
                    {
                        // версия платы
                        VersionPo versionAsync;
                        // If the online version read fails, Version_CM keeps its earlier value and
                        // the set point check is skipped.
                        var err = this.MMHibiscus.GetVersionPO(out versionAsync);
                        if (err == MB_ErrorCodes.NO_ERROR)
                        {
                            this.Version_CM = versionAsync;
                            CheckSettingsSection(FCandCModel);
                        }
                    }
                    // после загрузки конфигурации
                    ParseConfigComplete?.Invoke();

                    // включить обновление кругом
                    ShouldStopUpdate = false;
                    // A poll thread is started only when none is running, so the recursive parse
                    // or GenerateTestConfig above does not leave two on one connection. The running
                    // one keeps going because ShouldStopUpdate is cleared just before.
                    if (UpdateThread?.IsAlive != true)
                    {
                        UpdateThread = new Thread(UpdateDataFromDevice);
                        UpdateThread.Start();
                    }
                    // A null property name tells bindings that every property may have changed,
                    // which covers all section properties at once.
                    NotifyPropertyChanged(null);

                    // Writes the bytes given to this call, which on the outer call of a nested
                    // load are not the bytes the nested call parsed.
                    using (FileStream fs = new FileStream(fileNameParse, FileMode.OpenOrCreate, FileAccess.Write))
                    {
                        fs.Write(data, 0, data.Length);
                    }
                    #region Чтение данных от ГЛ к устройству на основании версии ПО полученной с платы
                    // чтение данных ОТ устройства
                    // прошивки до 2.0.3

                    if (FirmwareVersionChecker.IsVersionGreaterOrEqual(this.Version_CM, new VersionPo() { Major = 2, Minor = 0, Patch = 3 }))
                    {
                        // The thresholds are tested from low to high, so the last one met wins:
                        // 2.0.12 gives 2 and then 3, 2.0.17 gives 5, and below 2.0.3 the value is
                        // left as it was.
                        version_Func0x6F = 2;
                    }
                    // прошивки не ниже 2.0.11
                    if (FirmwareVersionChecker.IsVersionGreaterOrEqual(this.Version_CM, new VersionPo() { Major = 2, Minor = 0, Patch = 11 }))
                    {
                        version_Func0x6F = 3;
                    }

                    if (FirmwareVersionChecker.IsVersionGreaterOrEqual(this.Version_CM, new VersionPo() { Major = 2, Minor = 0, Patch = 17 }))
                    {
                        version_Func0x6F = 5;
                    }

                    #endregion
                }
            }
        }
        public void CheckVersionOffline()
        {
            // Offline only. It infers a firmware version from section versions, newest first:
            // FLByteCode at 2 or more gives 2.0.17 marked ≥, Ethernet at 2 or ModbusCli at 3 or
            // more gives 2.0.16 ≥, Iec101Cli at 2 gives 2.0.10 ≥, anything else gives 2.0.9 marked
            // ≤. These are the thresholds ConvertConfigurationVersions applies when exporting.
            if (IsOffline == false) return;

            if (this.FLByteCode.Version >= 2)
            {
                this.Version_CM = new VersionPo(2, 0, 17, "") { extendedSimbol = "≥" };
            }
            else if (this.Ethernet.Version == 2 || this.ModbusCli.Version >= 3)
            {
                this.Version_CM = new VersionPo(2, 0, 16, "") { extendedSimbol = "≥" };
            }
            else if (this.Iec101Cli.Version == 2)
            {
                this.Version_CM = new VersionPo(2, 0, 10, "") { extendedSimbol = "≥" };
            }
            else
            {
                this.Version_CM = new VersionPo(2, 0, 9, "") { extendedSimbol = "≤" };
            }
        }

        private FCandCModel fCandCModel;
        public FCandCModel FCandCModel
        {
            get => fCandCModel;
            set
            {
                fCandCModel = value;
                NotifyPropertyChanged("FCandCModel");
            }
        }
        public void GenerateTestConfig()
        {
            // Clears all sections before Config.GenerateTestConfig fills them, then follows the
            // tail of ParseConfig: description model, set point check, full notification,
            // completion event and poll thread. It reads no board version and leaves
            // version_Func0x6F unchanged.
            config.Sections.Clear();
            Config.GenerateTestConfig(config);
            FCandCModel = GetFCandCFileByVersion();
            CheckSettingsSection(FCandCModel);
            // after project read update all
            NotifyPropertyChanged(null);
            // после загрузки конфигурации
            ParseConfigComplete?.Invoke();

            // включить обновление кругом
            ShouldStopUpdate = false;
            if (UpdateThread?.IsAlive != true)
            {
                UpdateThread = new Thread(UpdateDataFromDevice);
                UpdateThread.Start();
            }
        }

        /// <summary>
        /// Загрузка описания уставок и системных сигналов для версии
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        public FCandCModel GetFCandCFileByVersion(int version = 1)
        {
            try
            {
                // Loads from Resources/Base under the application folder, with the version padded
                // to three digits, so 1 becomes _001. A missing file shows a message and the read
                // that follows throws; that and any XAML load or cast error are caught and logged,
                // and null is returned.
                var baseFolder = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources"), "Base");
                var fileName = string.Format("USPD_{0:D3}.xaml", version);
                var filePath = Path.Combine(baseFolder, fileName);

                if (!File.Exists(filePath))
                {
                    ErrorModalDialog.ShowErrorMessage($"Файл версии {version} не найден в папке Resources.");
                }

                FCandCModel model;
                using (var textReader = new StringReader(File.ReadAllText(filePath)))
                using (var xmlReader = XmlReader.Create(textReader))
                {
                    model = (FCandCModel)XamlReader.Load(xmlReader);
                }

                return model;
            }
            catch (Exception)
            {
                Logger.Error("Неизвестный или неисправный файл");
                return null;
            }
        }

        /// <summary>
        /// Сверка уставок конфигурации с описанием для версии
        /// </summary>
        /// <param name="fCandCModel"></param>
        /// <param name="afterFirmwareUpdate"></param>
        public void CheckSettingsSection(FCandCModel fCandCModel, bool afterFirmwareUpdate = false)
        {
            // A null description ends the check. Otherwise set points are compared position by
            // position with the description, and different counts or any unequal pair stop the
            // comparison as unequal.
            if (fCandCModel == null) return;

            var isEqual = false;
            if (this.Settings.Count == fCandCModel.FCandCSettingsList.Count)
            {
                for (int i = 0; i < this.Settings.Count; i++)
                {
                    isEqual = fCandCModel.FCandCSettingsList[i].EqualsToSetPoint(this.Settings.SetPoints[i]);
                    if (!isEqual)
                        break;
                }
            }

            if (isEqual) return;

            // Online, set points are replaced only when Version_CM is at least
            // FrimwareBase.VersionCP; offline, any mismatch replaces them.
            if (!FirmwareVersionChecker.IsVersionGreaterOrEqual(Version_CM, FrimwareBase.VersionCP) && !IsOffline)
                return;

            // The whole list is rebuilt from the description, so values the user had set are
            // replaced by the description's values.
            this.Settings.SetPoints.Clear();
            foreach (var setting in fCandCModel.FCandCSettingsList)
            {
                this.Settings.SetPoints.Add(new DeviceConfiguration.Sections.SetPoint()
                {
                    Id = setting.Id,
                    IdGroup = setting.IdGroup,
                    IsUsed = setting.IsUsed,
                    ValueCount = setting.ValueCount,
                    NumberUst = setting.NumberUst,
                    UnitId = setting.UnitId,
                    Multiplier = setting.Multiplier,
                    Devider = setting.Devider,
                    MinValue = setting.MinValue,
                    MaxValue = setting.MaxValue,
                    Step = setting.Step,
                    Name = setting.Name,
                    Value = setting.Value
                });
            }

            // Online, the new set points are uploaded at once after a firmware update, or once the
            // user agrees, and the result goes through CheckErrors with a success message.
            if (IsOffline) return;

            ProgressWindowError uploadResult = null;
            if (afterFirmwareUpdate)
            {
                uploadResult = UploadConfigurationFile();
            }
            else if (ErrorModalDialog.ShowYesNoMessage("Обновлены уставки для данной версии\nЗагрузить конфигурацию сейчас?", "Да", "Нет"))
            {
                uploadResult = UploadConfigurationFile();
            }

            if (uploadResult != null)
            {
                CheckErrors(uploadResult, true);
            }
        }

        /// <summary>
        /// Key in _nextFreeForType shared by all pooled TU types; it lies outside 1 to 8, so it
        /// never collides with a per-type counter.
        /// </summary>
        const int TuOrdinalPoolType = 90;

        /// <summary>Типы кодов TU с общим пулом ordinal.</summary>
        private static readonly int[] TuPoolTypes = { 3, 5, 6, 7, 8 };

        /// <summary>
        /// One client signal's id during repair: Type is the allocator type, IsTu marks TU
        /// elements, Keep marks ids that stay, and Assign writes a new id back into the element.
        /// </summary>
        private sealed class ModbusSignalIdRef
        {
            public uint Id;
            public int Type;
            public bool IsTu;
            public bool Keep;
            public Action<uint> Assign;
        }

        /// <summary>
        /// True for 3, 5, 6, 7 and 8, the same set as TuPoolTypes; type 4 keeps its own counter.
        /// </summary>
        private static bool UsesTuOrdinalPool(int type) =>
            type >= 3 && type <= 8 && type != 4;

        /// <summary>
        /// An id of 0 means unassigned and is skipped; otherwise its upper 16 bits are recorded, so
        /// 0x00040013 adds 4.
        /// </summary>
        private static void AddUsedOrdinal(HashSet<uint> usedOrdinals, uint id)
        {
            if (id != 0)
                usedOrdinals.Add(id >> 16);
        }

        public void RebuildUsedIdentifiers()
        {
            // Both client caches are cleared first, so the sets asked for reflect the current
            // elements. Each of the eight types gets the union of its Modbus and IEC-101 sets, and
            // a type with no signals gets an empty set.
            _cachedUsedIdentifiers.Clear();
            ModbusCli.InvalidateCache();
            Iec101Cli.InvalidateCache();

            foreach (var type in new[] { 1, 2, 3, 4, 5, 6, 7, 8 })
            {
                var used = new HashSet<uint>(ModbusCli.GetHashSetByTypeWithoutYY(type));
                used.UnionWith(Iec101Cli.GetHashSetByTypeWithoutYY(type));
                _cachedUsedIdentifiers[type] = used;
            }

            _usedIdentifiersDirty = false;
        }

        /// <summary>
        /// Builds an id as ordinal &lt;&lt; 16 | tag and returns it with YY in bits 8 to 15. TU
        /// types 3 and 5 to 8 avoid ordinals used by any of them and share one counter; other types
        /// look only at their own set. With type 1, YY 2, counter 0, ordinal 0 taken and 1 free,
        /// 0x00010011 is cached, 0x00010211 returned and the counter set to 2.
        /// </summary>
        public uint GetFreeUniqueIdentifier(int type, uint YY)
        {
            if (_usedIdentifiersDirty)
                RebuildUsedIdentifiers();

            if (!_cachedUsedIdentifiers.TryGetValue(type, out var usedIdentifiers))
            {
                usedIdentifiers = new HashSet<uint>();
                _cachedUsedIdentifiers[type] = usedIdentifiers;
            }

            var usedOrdinals = new HashSet<uint>();
            if (UsesTuOrdinalPool(type))
            {
                foreach (var poolType in TuPoolTypes)
                {
                    if (_cachedUsedIdentifiers.TryGetValue(poolType, out var pool))
                        foreach (var id in pool)
                            AddUsedOrdinal(usedOrdinals, id);
                }
            }
            else
            {
                foreach (var id in usedIdentifiers)
                    AddUsedOrdinal(usedOrdinals, id);
            }

            var allocType = UsesTuOrdinalPool(type) ? TuOrdinalPoolType : type;

            // The counter only moves past ordinals it hands out, so an ordinal below it that
            // becomes free is not reused until the entry is removed, as
            // RepairCollidingModbusSignalIds and EnsureDistinctTuOrdinals do.
            if (!_nextFreeForType.TryGetValue(allocType, out var nextFree))
                nextFree = 0;

            uint tag;
            switch (type)
            {
                case 1: tag = 0x11; break; // TS
                case 2: tag = 0x12; break; // TI
                case 3: tag = 0x13; break; // TU
                case 4: tag = 0x14; break; // TS_2
                case 5: tag = 0x15; break; // TU_Retranslated
                case 6: tag = 0x16; break; // TU_Module
                case 7: tag = 0x17; break; // TU_Impulse
                case 8: tag = 0x18; break; // TU_Inverse
                // An unknown type shows a message and returns 0, which the repair code treats as
                // failure; the empty set created above stays in the cache.
                default:
                    ErrorModalDialog.ShowErrorMessage("Неизвестный тип сигнала");
                    return 0;
            }

            // Ordinals run up to 65534; when all of them are taken, a message is shown and 0 is
            // returned.
            while (nextFree < 65535)
            {
                if (!usedOrdinals.Contains(nextFree))
                {
                    var id = (nextFree << 16) | tag;
                    // The cached entry carries no YY bits, so the sets are compared by ordinal and
                    // tag; it goes into the requesting type's own set, which the TU pool also
                    // reads for its next request.
                    usedIdentifiers.Add(id);
                    _nextFreeForType[allocType] = nextFree + 1;
                    return id | (YY << 8);
                }

                // Не запоминаем пропуск global-счётчиком — Excel и кэш могут отдать разные
                // следующие ординалы между вызовами (иначе TU растягивает пул на 65000+).
                nextFree++;
            }

            ErrorModalDialog.ShowErrorMessage("Свободные идентификаторы закончились");
            return 0;
        }

        /// <summary>
        /// Устраняет коллизии ID у сигналов клиента Modbus.
        /// TU с нулём / дубликатом берут свободный ID из TU сервера Modbus;
        /// остальные сигналы с нулём / дубликатом получают новый свободный ID.
        /// </summary>
        private void RepairCollidingModbusSignalIds()
        {
            // Collects each client Modbus signal's id together with a setter, keeps the first
            // holder of each non-zero id, and treats zeros and later duplicates as conflicts.
            if (ModbusCli == null)
                return;

            var modbusRefs = new List<ModbusSignalIdRef>();
            foreach (var cliMod in ModbusCli.ClientModbusList)
            {
                foreach (var devCli in cliMod.DeviceClientList)
                {
                    foreach (var el in devCli.CardData.ElementCardDataList)
                    {
                        switch (el)
                        {
                            case TSElement ts:
                                foreach (var tel in ts.TeleElements)
                                {
                                    // Copying into a local gives each Assign lambda its own
                                    // element to write to.
                                    var sig = tel;
                                    modbusRefs.Add(new ModbusSignalIdRef
                                    {
                                        Id = sig.SignalIdentifier,
                                        Type = 1, // TS
                                        Assign = id => sig.SignalIdentifier = id
                                    });
                                }
                                break;
                            case TIElement ti:
                                foreach (var tel in ti.TeleElements)
                                {
                                    var sig = tel;
                                    modbusRefs.Add(new ModbusSignalIdRef
                                    {
                                        Id = sig.SignalIdentifier,
                                        Type = 2, // TI
                                        Assign = id => sig.SignalIdentifier = id
                                    });
                                }
                                break;
                            case TUElement tu:
                                modbusRefs.Add(new ModbusSignalIdRef
                                {
                                    Id = tu.SignalIdentifiers,
                                    Type = tu.GetSignalIdentifierType(),
                                    IsTu = true,
                                    Assign = id => tu.SignalIdentifiers = id
                                });
                                break;
                            case TS2Element ts2:
                                modbusRefs.Add(new ModbusSignalIdRef
                                {
                                    Id = ts2.SignalIdentifiers,
                                    Type = 4, // TS_2
                                    Assign = id => ts2.SignalIdentifiers = id
                                });
                                break;
                        }
                    }
                }
            }

            // Первый по порядку сигналов с данным ID остаётся, остальные — конфликтуют.
            var seen = new HashSet<uint>();
            var conflicts = new List<ModbusSignalIdRef>();
            foreach (var r in modbusRefs)
            {
                // Order matters: the first signal in client, device and element order keeps its
                // id, so of two signals holding 0x00070211 the second goes to conflicts. An id of
                // 0 is never kept.
                if (r.Id != 0 && seen.Add(r.Id))
                    r.Keep = true;
                else
                    conflicts.Add(r);
            }

            if (conflicts.Count == 0)
                return;

            var freeTuOrdinals = new List<uint>();
            // Spare ids come from the server TU list: the non-zero ones that no kept client signal
            // uses, in list order.
            if (ModbusSvr?.CardData?.TUList != null)
            {
                foreach (var tu in ModbusSvr.CardData.TUList)
                {
                    var id = tu.UniqueSignalIdentifier;
                    if (id != 0 && !seen.Contains(id))
                        freeTuOrdinals.Add(id);
                }
            }

            int repaired = 0;

            // TU conflicts first take a spare server id whose low byte equals their type code,
            // 0x15 for type 5 for example; a TU with no match is left for the next step.
            foreach (var r in conflicts)
            {
                if (!r.IsTu)
                    continue;

                var typeCode = TuTypeCode(r.Type);
                var freeIndex = freeTuOrdinals.FindIndex(id => (byte)(id & 0xFF) == typeCode);
                if (freeIndex < 0)
                    continue;

                var newId = freeTuOrdinals[freeIndex];
                freeTuOrdinals.RemoveAt(freeIndex);
                r.Assign(newId);
                r.Id = newId;
                r.Keep = true;
                seen.Add(newId);
                repaired++;
            }

            // Remaining conflicts get new ids from GetFreeUniqueIdentifier after the cache is
            // marked stale and all counters are cleared, so allocation starts again from ordinal 0
            // and fills gaps.
            if (conflicts.Any(r => !r.Keep))
            {
                InvalidateUsedIdentifiers();
                _nextFreeForType.Clear();

                foreach (var r in conflicts)
                {
                    if (r.Keep)
                        continue;

                    // YY is taken from bits 8 to 15 of the old id, so 0x00030211 keeps 2, and a YY
                    // of 0 becomes 1.
                    var yy = (r.Id >> 8) & 0xFF;
                    if (yy == 0)
                        yy = 1; // anti-burst: TS_2 и TS/TI с нулём в YY

                    var newId = GetFreeUniqueIdentifier(r.Type, yy);
                    // When no id can be made, the element keeps its old id and stays unresolved.
                    if (newId == 0)
                        continue;

                    r.Assign(newId);
                    r.Id = newId;
                    r.Keep = true;
                    seen.Add(newId);
                    repaired++;
                }
            }

            // Only a pass that changed something logs a warning and marks the caches stale again.
            if (repaired > 0)
            {
                Logger.Warn(
                    $"RepairCollidingModbusSignalIds: переназначено {repaired} сигналов клиента Modbus с нулевым или повторяющимся идентификатором.");
                InvalidateUsedIdentifiers();
                ModbusCli.InvalidateCache();
            }
        }

        /// <summary>
        /// Same tags as the TU cases of GetFreeUniqueIdentifier; any other type gives 0.
        /// </summary>
        private static byte TuTypeCode(int type)
        {
            switch (type)
            {
                case 3: return 0x13;
                case 5: return 0x15;
                case 6: return 0x16;
                case 7: return 0x17;
                case 8: return 0x18;
                default: return 0;
            }
        }

        /// <summary>
        /// Приводит имеющиеся сигналы TU к вычисленному пулу (как логика в RebuildIds),
        /// чтобы GetFreeUniqueIdentifier уже учитывал занятость — без пересборки всех ID.
        /// </summary>
        public void EnsureDistinctTuOrdinals()
        {
            // Runs the Modbus repair first, then drops the TU pool counter so new ids can fill
            // gaps from ordinal 0.
            RepairCollidingModbusSignalIds();

            InvalidateUsedIdentifiers();
            _nextFreeForType.Remove(TuOrdinalPoolType);
            var any = false;

            // --- Client Modbus TU (типы 3, 5–8) ---
            var usedIds = new HashSet<uint>();
            foreach (var cliMod in ModbusCli.ClientModbusList)
            {
                foreach (var devCli in cliMod.DeviceClientList)
                {
                    foreach (var tu in devCli.CardData.ElementCardDataList.OfType<TUElement>())
                    {
                        // Ordinals are shared across all client TU, Modbus and IEC-101 together:
                        // the first element with an ordinal keeps it and each later one gets a new
                        // id. For two Modbus TU with ordinal 4, the first stays and the second
                        // gets the next free ordinal, with its YY kept or set to 1.
                        var ord = tu.SignalIdentifiers >> 16;
                        if (usedIds.Contains(ord))
                        {
                            var yy = (tu.SignalIdentifiers >> 8) & 0xFF;
                            if (yy == 0) yy = 1; // anti-burst = 1
                            // The first call rebuilds the cache, and each id handed out in this
                            // pass is added to it, so two repaired elements never get the same
                            // ordinal.
                            tu.SignalIdentifiers = GetFreeUniqueIdentifier(tu.GetSignalIdentifierType(), yy);
                            ord = tu.SignalIdentifiers >> 16;
                            any = true;
                        }
                        usedIds.Add(ord);
                    }
                }
            }

            // --- Client IEC-101 TU ---
            foreach (var cliIec in Iec101Cli.ClientIec101s)
            {
                foreach (var devCli in cliIec.DeviceClients)
                {
                    foreach (var tu in devCli.CardDataElements.OfType<ElementTUData>())
                    {
                        var ord = tu.SignalId >> 16;
                        if (usedIds.Contains(ord))
                        {
                            var yy = (tu.SignalId >> 8) & 0xFF;
                            // IEC-101 TU fall back to a YY of 2 instead of 1 when theirs is 0.
                            if (yy == 0) yy = 2; // anti-burst = 2
                            tu.SignalId = GetFreeUniqueIdentifier(tu.GetSignalIdentifierType(), yy);
                            ord = tu.SignalId >> 16;
                            any = true;
                        }
                        usedIds.Add(ord);
                    }
                }
            }

            // The caches are marked stale only when an id actually changed.
            if (any)
            {
                InvalidateUsedIdentifiers();
                ModbusCli.InvalidateCache();
                Iec101Cli.InvalidateCache();
            }
        }

        /// <summary>
        /// Searches extension 1 in the order DI, DO, AI, AO, matching Id for inputs and SelfId for
        /// outputs; a hit gives, for example, DI3 followed by the name, and no hit gives an empty
        /// string.
        /// </summary>
        public string GetNameById(uint id)
        {
            var dInput = DInpExt1.DInputs.FirstOrDefault(DI => DI.Id == id);
            if (dInput != null) return "DI" + dInput.Number + " " + dInput.Name;

            var dOutput = DOutExt1.DOutputs.FirstOrDefault(DO => DO.SelfId == id);
            if (dOutput != null) return "DO" + dOutput.Number + " " + dOutput.Name;

            var aInput = AInpExt1.AInputs.FirstOrDefault(AI => AI.Id == id);
            if (aInput != null) return "AI" + aInput.Number + " " + aInput.Name;

            var aOutput = AOutExt1.AOutputs.FirstOrDefault(AO => AO.SelfId == id);
            if (aOutput != null) return "AO" + aOutput.Number + " " + aOutput.Name;

            return "";
        }

        public void RebuildIds()
        {
            // Raises the same event that ToByteArray raises before export, so subscribers rebuild
            // ids without serialising.
            NeedToReBuildIds?.Invoke();
        }

        /// <summary>
        /// Обновить страницу списки на основе сервера и полученных моделей
        /// </summary>
        public void UpdateLists()
        {
            NeedToUpdateLists?.Invoke();
        }

        /// <summary>
        /// Копируем дублирующиеся объекты
        /// </summary>
        public void CopyDuplicatedSettings()
        {

            // Does nothing without IEC-101 servers. The first serial line with protocol code 4
            // feeds server 0 and the first with code 7 feeds server 1, copying address lengths,
            // addresses, timeouts and flags so the server settings match the line.
            if (Iec101Svr.ServerIec101List.Count == 0)
                return;

            #region 101 slave

            var duplicatedConfig_101lp1 = SerialLines.SerialLineConfigs.FirstOrDefault(r => r.ApplicationProtocolCode == 4);
            var duplicatedConfig_101lp2 = SerialLines.SerialLineConfigs.FirstOrDefault(r => r.ApplicationProtocolCode == 7);
            if (duplicatedConfig_101lp1 != null)
            {
                Iec101Svr.ServerIec101List[0].SettingsServerIec101.ChannelLevelAddressLength = duplicatedConfig_101lp1.ChannelAddressLength;
                Iec101Svr.ServerIec101List[0].SettingsServerIec101.ASDUCommonAddressLength = duplicatedConfig_101lp1.ASDUAddressLength;
                Iec101Svr.ServerIec101List[0].SettingsServerIec101.COTLength = duplicatedConfig_101lp1.COTLength;
                Iec101Svr.ServerIec101List[0].SettingsServerIec101.IOAAddressLength = duplicatedConfig_101lp1.IOALength;
                Iec101Svr.ServerIec101List[0].SettingsServerIec101.CommonAddress = duplicatedConfig_101lp1.ASDUGeneralAddress;
                Iec101Svr.ServerIec101List[0].SettingsServerIec101.ChannelAddress = duplicatedConfig_101lp1.ChannelGeneralAddress;
                Iec101Svr.ServerIec101List[0].SettingsServerIec101.ConfirmationTimeout = duplicatedConfig_101lp1.ConfirmationTimeout;
                Iec101Svr.ServerIec101List[0].SettingsServerIec101.RetransmissionTimeout = duplicatedConfig_101lp1.RetransmissionTimeout;
                Iec101Svr.ServerIec101List[0].SettingsServerIec101.SessionTerminationTimeout = duplicatedConfig_101lp1.SessionBreakTimeout;
                Iec101Svr.ServerIec101List[0].SettingsServerIec101.ExpectedSynchronizationTime = duplicatedConfig_101lp1.SyncPeriodicity;
                Iec101Svr.ServerIec101List[0].SettingsServerIec101.TimeZoneAccounting = duplicatedConfig_101lp1.TimeZoneAccounting;
                Iec101Svr.ServerIec101List[0].SettingsServerIec101.OneByteConfirmationFlag = duplicatedConfig_101lp1.OneByteConfirmationFlag;
                Iec101Svr.ServerIec101List[0].SettingsServerIec101.TransmissionBufferClearance = duplicatedConfig_101lp1.BufferClearOnConnection;
            }

            if (duplicatedConfig_101lp2 != null)
            {
                Iec101Svr.ServerIec101List[1].SettingsServerIec101.ChannelLevelAddressLength = duplicatedConfig_101lp2.ChannelAddressLength;
                Iec101Svr.ServerIec101List[1].SettingsServerIec101.ASDUCommonAddressLength = duplicatedConfig_101lp2.ASDUAddressLength;
                Iec101Svr.ServerIec101List[1].SettingsServerIec101.COTLength = duplicatedConfig_101lp2.COTLength;
                Iec101Svr.ServerIec101List[1].SettingsServerIec101.IOAAddressLength = duplicatedConfig_101lp2.IOALength;
                Iec101Svr.ServerIec101List[1].SettingsServerIec101.CommonAddress = duplicatedConfig_101lp2.ASDUGeneralAddress;
                Iec101Svr.ServerIec101List[1].SettingsServerIec101.ChannelAddress = duplicatedConfig_101lp2.ChannelGeneralAddress;
                Iec101Svr.ServerIec101List[1].SettingsServerIec101.ConfirmationTimeout = duplicatedConfig_101lp2.ConfirmationTimeout;
                Iec101Svr.ServerIec101List[1].SettingsServerIec101.RetransmissionTimeout = duplicatedConfig_101lp2.RetransmissionTimeout;
                Iec101Svr.ServerIec101List[1].SettingsServerIec101.SessionTerminationTimeout = duplicatedConfig_101lp2.SessionBreakTimeout;
                Iec101Svr.ServerIec101List[1].SettingsServerIec101.ExpectedSynchronizationTime = duplicatedConfig_101lp2.SyncPeriodicity;
                Iec101Svr.ServerIec101List[1].SettingsServerIec101.TimeZoneAccounting = duplicatedConfig_101lp2.TimeZoneAccounting;
                Iec101Svr.ServerIec101List[1].SettingsServerIec101.OneByteConfirmationFlag = duplicatedConfig_101lp2.OneByteConfirmationFlag;
                Iec101Svr.ServerIec101List[1].SettingsServerIec101.TransmissionBufferClearance = duplicatedConfig_101lp2.BufferClearOnConnection;
            }
            #endregion
        }

        #region Получения списка пользователей
        /// <summary>
        /// Прочитать данные о пользователях
        /// </summary>
        /// <param name="name"></param>
        /// <param name="userDataList"></param>
        /// <returns></returns>
        public ModbusLib.MB_ErrorCodes ReadUserData(string name, out ObservableCollection<UserData0x41> userDataList)
        {
            // Like the user, password, file and backup helpers below, a direct pass-through to
            // MMHibiscus, so it needs a live connection: when offline MMHibiscus is null and the
            // call throws NullReferenceException.
            return this.MMHibiscus.ReadUserData(name, out userDataList);
        }
        #endregion

        #region Вход в пользователя 
        /// <summary>
        /// Войти в пользователя
        /// </summary>
        public MB_ErrorCodes EnterPasswordForSession(string nameUser, string passUser, out AnswerForEnterPass answer)
        {
            return MMHibiscus.EnterPasswordForSession(nameUser, passUser, out answer);
        }
        #endregion
        #region Функции работы с паролями

        /// <summary>
        /// Узнать текущий уровень доступа
        /// </summary>
        /// <returns></returns>
        public int GetAccessLevelCurrent()
        {
            return AccessLevel;
        }

        /// <summary>
        /// Состояние режима отладки - true раbota / false stop
        /// </summary>
        /// <returns></returns>
        public bool GetStateDebug()
        {
            return IsDebug;
        }

        /// <summary>
        /// Изменить имя пользователя
        /// </summary>
        /// <param name="pastNameUser"></param>
        /// <param name="newNameUser"></param>
        /// <returns></returns>
        public MB_ErrorCodes ChangeNameUser(string pastNameUser, string newNameUser)
        {
            return MMHibiscus.ChangeNameUser(pastNameUser, newNameUser);
        }

        /// <summary>
        /// Устанока пароля для ki
        /// </summary>
        /// <param name="nameUser"></param>
        /// <param name="passUser"></param>
        /// <returns></returns>
        public MB_ErrorCodes SetPasswordForKiwi(string nameUser, string passUser)
        {
            return MMHibiscus.SetPasswordForKiwi(nameUser, passUser);
        }

        /// <summary>
        /// Создание пользователя
        /// </summary>
        /// <param name="code"></param>
        /// <param name="nameUser"></param>
        /// <param name="passUser"></param>
        public MB_ErrorCodes CreateUser(byte code, string nameUser, string passUser)
        {
            return this.MMHibiscus.CreateUser(code, nameUser, passUser);
        }
        #endregion
        #region Функции чтения файла
        /// <summary>
        /// Выгрузка файла c устройства
        /// </summary>
        /// <param name="pathFile"></param>
        /// <param name="file"></param>
        /// <returns></returns>
        public ModbusLib.MB_ErrorCodes ReadFile(string pathFile, out byte[] file, Action<uint, uint> updateProgress,
            Func<bool> checkCancel)
        {
            // The progress and cancel callbacks are handed on unchanged to the file read.
            return this.MMHibiscus.Func0x41.ReadFile(pathFile, out file, updateProgress, checkCancel);
        }
        #endregion

        #region Функции с бекапом
        /// <summary>
        /// Полный список резервных файлов с устройства
        /// </summary>
        /// <param name="backUpConfigs"></param>
        /// <returns></returns>
        public MB_ErrorCodes GetFullListOfBackUps(out ObservableCollection<BackUpConfig> backUpConfigs)
        {
            return this.MMHibiscus.GetFullListOfBackUps(out backUpConfigs);
        }
        #endregion

        #region Функция <Безопасность информации>
        /// <summary>
        /// Метод устанавливает настройки безопасности информации
        /// </summary>
        /// <param name="informationSecurity"></param>
        /// <returns></returns>
        public MB_ErrorCodes SetSecuritySettings(InformationSecurity informationSecurity)
        {
            return this.MMHibiscus.SetSecuritySettings(informationSecurity);
        }
        #endregion  

        public ProgressWindowError UploadConfigurationFile()
        {
            // Pauses the poll loops for the whole upload and clears the pause in finally on every
            // path. A null export returns null without a message of its own, since ToByteArray has
            // already shown one; at access level 0 the user must log in or gets a Canceled result.
            IsShouldStopForTime = true;
            try
            {
                byte[] config = ToByteArray();

                if (config == null) return null;

                if (AccessLevel == 0 && !Authorizaion())
                {
                    return new ProgressWindowError(ProgressWindowErrorCode.Canceled, "Для загрузки конфигурации в устройство нужно ввести пароль");
                }

                // запись файла
                Stream fileStream = new MemoryStream(config);
                // The worker returns -1 for a user abort and otherwise the Modbus error code as
                // int; only after a successful write is the file applied, with the read timeout
                // raised to 20000 ms for that step and then set back to _timeoutMS.
                var progressResult = DownloadingModalDialog.ShowProgressDialog("Подождите", "Загрузка файла конфигурации в устройство",
                    (updateProgress, checkCancel) =>
                    {
                        MB_ErrorCodes err = MMHibiscus.Func0x41.WriteFile("/PRJ/project.bin", fileStream, updateProgress, checkCancel);
                        if (err == MB_ErrorCodes.USER_ABORTED_REQUEST) return -1;

                        if (err == MB_ErrorCodes.NO_ERROR)
                        {
                            MMHibiscus.Func0x41.SetReadTimeOut(20000);
                            err = MMHibiscus.Func0x41.ApplyFileConfig(ApplyConfigType.WithoutCalibrationTables);
                            MMHibiscus.Func0x41.SetReadTimeOut(_timeoutMS);
                        }

                        return (int)err;
                    });
                // A zero result raises UploadConfigComplete and then waits for the restart, and
                // the restart wait's result replaces the upload result.
                if ((int)progressResult.Error == 0)
                {
                    UploadConfigComplete?.Invoke();
                    progressResult = AwaitRestartInterfaces();
                }

                return progressResult;
            }
            catch (Exception ex)
            {
                // Any exception becomes a Failure result carrying its message, and the finally
                // block still clears the pause.
                return new ProgressWindowError(ProgressWindowErrorCode.Failure, "Ошибка загрузки конфигурации: " + ex.Message);
            }
            finally
            {
                IsShouldStopForTime = false;
            }
        }

        public ProgressWindowError AwaitRestartInterfaces()
        {
            // Waits 1 s, sends one GetId, waits 4 s, then polls ReadInfoAboutDevice until it
            // succeeds. timeUpdate 1 gives a limit of 1 × 60 × 1100 = 66000 ms counted from the
            // start of polling, after which -2 is returned; cancel returns -1. Each success also
            // reads the restart code, which can replay the saved login.
            int timeUpdate = 1;
            return DownloadingModalDialog.ShowIndeterminateProgressDialog(
                "Подождите", "В данный момент устройство перезагружается",
                checkCancel =>
                {
                    Thread.Sleep(1000);
                    MMHibiscus.GetId(out _);
                    Thread.Sleep(4000);
                    var stopwatch = new Stopwatch();
                    stopwatch.Start();
                    MB_ErrorCodes err;
                    do
                    {
                        MM_AboutDevice log;
                        err = MMHibiscus.ReadInfoAboutDevice(out log);
                        // проверяем не превышен ли лимит на ожидания, если да, то выходим из цикла
                        if (stopwatch.ElapsedMilliseconds >= timeUpdate * 60 * 1100)
                        {
                            return -2;
                        }

                        // в случае успешного исполнения необходимо еще получить код перезагрузки
                        if (err == MB_ErrorCodes.NO_ERROR)
                        {
                            GetRestartCode();
                        }

                        if (checkCancel())
                            return -1;

                    } while (err != MB_ErrorCodes.NO_ERROR);

                    if (checkCancel())
                        return -1;
                    return (int)err;
                });
        }

        public void CheckErrors(ProgressWindowError progressResult, bool withSuccessMessage = true)
        {
            // Negative results show their text when there is any, zero shows a success message
            // unless withSuccessMessage is false, and positive results show the error code's name.
            if ((int)progressResult.Error < 0)
            {
                if (!string.IsNullOrEmpty(progressResult.ErrorStr))
                    ErrorModalDialog.ShowErrorMessage(progressResult.ErrorStr);
            }
            else if ((int)progressResult.Error == 0)
            {
                if (!withSuccessMessage) return;

                ErrorModalDialog.ShowErrorMessage("Успешно!");
            }
            else
            {
                var code = progressResult.Error;
                ErrorModalDialog.ShowErrorMessage($"Произошла ошибка. \nКод ошибки: {code.ToString()}");
            }
        }
        #endregion

        #region Идентификаторы
        public bool IsAddressAlreadyPicked(int address)
        {
            // Asks the server section's card data; the ModbusSvr getter creates that section first
            // when it is missing.
            return ModbusSvr.CardData.IsAddressTaken(address);
        }
        #endregion
    }
}
