/*
 * Holds the process-wide connection model for one device: the parsed configuration sections, live
 * input and output states, the access level and the file-transfer workflows built on
 * MMExtensionModule. ParseConfig loads a configuration and starts a background thread running
 * UpdateDataFromDevice, which polls the device and writes the readings into the section objects
 * until ShouldStopUpdate is set. The section properties create a default section in config on
 * first read, so reading them can add to the exported configuration. The upload and firmware
 * methods raise IsShouldStopForTime while their progress dialog runs, which parks the poll loops
 * until the transfer ends. ResetDeviceModel drops the shared instance so the next GetInstans call
 * builds a new one.
 */
namespace ELRITOR.Model.AdditionalModels
{
    using ModbusLib;
    using NLog;
    using System;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using Configuration.Sections;
    using DeviceConfiguration;
    using DeviceConfiguration.Sections;
    using Dialogs;
    using ELRITOR.Helpers;
    using ELRITOR.Infrastructure.MemoryMaps;
    using ELRITOR.Infrastructure.MemoryMaps.Func0x41.UserTypes;
    using ELRITOR.Dialogs;
    using ELRITOR.Model.BaseModels;

    /// <summary>
    /// The single shared model; the UI, the poll thread and the transfer dialogs all read and write
    /// its fields and flags.
    /// </summary>
    public class DeviceModel : Notifier, IDeviceModel
    {
        private static DeviceModel deviceModel;
        /// <summary>
        /// Credentials kept by SaveLastInputAuth so CheckAccess and InputSaveAccess can log in
        /// again without asking the user.
        /// </summary>
        private string userName_Saved;
        private string password_Saved;
        /// <summary>
        /// Only this flag decides whether the saved credentials are replayed; the strings are not
        /// checked for emptiness.
        /// </summary>
        private bool authSaved;
        /// <summary>
        /// Set once by ParseConfig; ResetDeviceModel uses its null value to tell whether polling
        /// ever started.
        /// </summary>
        public Thread UpdateThread;
        public Thread CheckChangeConfigThread;
        public byte[] configFromDevice;
        private bool _uiHooksRegistered;

        private static readonly object _instanceLock = new object();

        /// <summary>
        /// Double-checked locking creates the instance once; after ResetDeviceModel clears it, the
        /// next call creates a new one. The UI hook step runs on every call but registers its
        /// handler only once per instance.
        /// </summary>
        public static DeviceModel GetInstans()
        {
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
            deviceModel.EnsureUiHooksRegistered();
            return deviceModel;
        }


        /// <summary>
        /// Shared stop flag for the poll loops; the application Exit handler, ResetDeviceModel and
        /// ParseConfig write it.
        /// </summary>
        public bool ShouldStopUpdate { get; set; } = false;

        public void SaveLastInputAuth(string username, string password)
        {
            userName_Saved = username;
            password_Saved = password;
            authSaved = true;
        }

        /// <summary>
        /// Clearing authSaved makes CheckAccess and InputSaveAccess return false unless the level
        /// already matches.
        /// </summary>
        public void LoseLastInputAuth()
        {
            userName_Saved = "";
            password_Saved = "";
            authSaved = false;
        }

        /// <summary>
        /// Compares for equality, not at-least: with the default 3, a current level of 4 does not
        /// pass here and falls through to the saved credentials. A successful replay returns true
        /// but does not change AccessLevel; the next GetAccessLevel poll refreshes it.
        /// </summary>
        public bool CheckAccess(uint accessLevel = 3)
        {
            if (AccessLevel == accessLevel)
                return true;
            if (authSaved)
            {
                // Any result other than NO_ERROR, including a failed link, counts as denied.
                if (MMExtensionModule.EnterPasswordForSession(userName_Saved, password_Saved, out _) == MB_ErrorCodes.NO_ERROR)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Same replay as CheckAccess without the shortcut on the current level, so it always asks
        /// the device when credentials are saved.
        /// </summary>
        public bool InputSaveAccess ()
        {
            if (authSaved)
            {
                if (MMExtensionModule.EnterPasswordForSession(userName_Saved, password_Saved, out _) == MB_ErrorCodes.NO_ERROR)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Stops the old instance's poll loop, which then closes its port, as the Home button does.
        /// A port whose polling never started is closed here.
        /// </summary>
        public static void ResetDeviceModel()
        {
            if (deviceModel != null)
            {
                deviceModel.ShouldStopUpdate = true;
                // Clearing the pause flag matters because the inner pause loop in
                // UpdateDataFromDevice does not look at ShouldStopUpdate; a thread parked there
                // would never reach the stop check.
                deviceModel.IsShouldStopForTime = false;
                if (deviceModel.UpdateThread == null && !deviceModel.IsOffline)
                    deviceModel.MMExtensionModule.DisconectModbus();
            }
            deviceModel = null;
        }

        /// <summary>
        /// True until ResetDeviceModel clears the instance; it never creates one.
        /// </summary>
        public static bool GetActive()
        {
            return (deviceModel != null);
        }

        public Logger Logger { get; set; } = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Raised by ParseConfig before config is replaced, so listeners can drop references to old
        /// sections.
        /// </summary>
        public event Action PrepareToParseConfig;

        public event Action ParseConfigComplete;

        /// <summary>
        /// Raised first in ToByteArray, before any section is read for export.
        /// </summary>
        public event Action PrepareToExportConfig;

        public event Action MessageLogsChanged;

        public event Action AccessChanged;
        public event Action AlgorithmStateChanged;

        /// <summary>
        /// Carries the new FKIK state each time GetFKIKState sees it change.
        /// </summary>
        public event Action<bool> StateFkikChanged;

        /// <summary>
        /// Section store for the whole class; every section property searches it and adds a default
        /// section when its name is missing.
        /// </summary>
        public Config config = new Config();

        public DeviceDiagnostic DeviceDiagnostic { get; set; } = new DeviceDiagnostic();

        public InfoDeviceHibiscus InfoDeviceHibiscus { get; set; } = new InfoDeviceHibiscus();

        /// <summary>
        /// Four fixed entries, created with the instance and only named here.
        /// </summary>
        public ObservableCollection<CommunicationDiagnosticsElement> CommunicationDiagnostics { get; set; } = new ObservableCollection<CommunicationDiagnosticsElement>
        {
            new CommunicationDiagnosticsElement{Name = "MS sync at master"},
            new CommunicationDiagnosticsElement{Name = "MS sync at slave"},
            new CommunicationDiagnosticsElement{Name = "InterCPU at GD"},
            new CommunicationDiagnosticsElement{Name = "InterCPU at T113"},
        };


        /// <summary>
        /// Это смещение берется, потому что конфиг для устройства включает еще и конфиг 61850, который, 
        /// мы читать не можем по enable. Поэтому смещение константное
        /// </summary>
        private int offsetStartChange = 230;

        private DeviceModel()
        {
            // Debug mode comes from a registry value read once when the instance is built.
            IsDebug = HelperRegedit.GetRegistryKey("Debug");
        }

        /// <summary>
        /// Subscribes to Application.Exit once, so closing the application sets ShouldStopUpdate
        /// and the poll loops end.
        /// </summary>
        private void EnsureUiHooksRegistered()
        {
            if (_uiHooksRegistered)
            {
                return;
            }

            // Without a WPF application nothing is registered and the flag stays false, so a later
            // GetInstans call tries again.
            var app = Application.Current;
            if (app == null)
            {
                return;
            }

            // Calls from a worker thread are marshalled to the UI dispatcher with a synchronous
            // Invoke, because the Exit event is subscribed on the UI thread.
            if (!app.Dispatcher.CheckAccess())
            {
                app.Dispatcher.Invoke(new Action(EnsureUiHooksRegistered));
                return;
            }

            app.Exit += Current_Exit;
            _uiHooksRegistered = true;
        }

        private void Current_Exit(object sender, ExitEventArgs e)
        {
            ShouldStopUpdate = true;
        }

        public ObservableCollection<string> AllUsersName { get; set; }

        private ModbusClient _ModbusClient;

        /// <summary>
        /// Each assignment builds a new MMExtensionModule around the client, so code holding the
        /// old module keeps talking through the old client.
        /// </summary>
        public ModbusClient ModbusClient
        {
            get => _ModbusClient;
            set
            {
                _ModbusClient = value;
                MMExtensionModule = new MMExtensionModule(_ModbusClient);
            }
        }
        public MMExtensionModule MMExtensionModule;

        private bool isDebug;
        public bool IsDebug
        {
            get => isDebug;
            set
            {
                isDebug = value;
                NotifyPropertyChanged("IsDebug");
            }
        }

        private bool isFkikEnabled;
        public bool IsFkikEnabled
        {
            get => isFkikEnabled;
            set
            {
                isFkikEnabled = value;
                NotifyPropertyChanged("IsFkikEnabled");
            }
        }

        /// <summary>
        /// Offline means no client has been assigned; every polling method and loop returns early
        /// in that case.
        /// </summary>
        public bool IsOffline
        {
            get { return ModbusClient == null; }
        }

        public ConfigHeader Header
        {
            get { return config.Header; }
        }

        /// <summary>
        /// Reading this property adds a default DevInfoExt0 section when none exists; the other
        /// section properties below follow the same find-or-create pattern with their own defaults.
        /// </summary>
        public DevInfoExt DevInfoExt0
        {
            get
            {
                // A miss costs about 100 ms because of the retry inside SearchSectionByName.
                BaseSection section = SearchSectionByName("DevInfoExt0");
                if (section == null)
                {
                    section = new BaseSection
                    {
                        Header = new SectionHeader { SectionName = "DevInfoExt0" },
                        Body = DevInfoExt.GetDefaultConfig(1, 1)
                    };
                    config.Sections.Add(section);
                }
                // The "as" cast yields null if a section of this name holds a body of another
                // type.
                return section.Body as DevInfoExt;
            }
        }

        public DInpExt DInpExt0
        {
            get
            {
                BaseSection section = SearchSectionByName("DInpExt0");
                if (section == null)
                {
                    section = new BaseSection
                    {
                        Header = new SectionHeader { SectionName = "DInpExt0" },
                        Body = DInpExt.GetDefaultConfig(1, 1)
                    };
                    config.Sections.Add(section);
                }
                return section.Body as DInpExt;
            }
        }

        public DOutExt DOutExt0
        {
            get
            {
                BaseSection section = SearchSectionByName("DOutExt0");
                if (section == null)
                {
                    section = new BaseSection
                    {
                        Header = new SectionHeader { SectionName = "DOutExt0" },
                        Body = DOutExt.GetDefaultConfig(1, 1)
                    };
                    config.Sections.Add(section);
                }
                return section.Body as DOutExt;
            }
        }

        public AInpExt AInpExt0
        {
            get
            {
                BaseSection section = SearchSectionByName("AInpExt0");
                if (section == null)
                {
                    section = new BaseSection
                    {
                        Header = new SectionHeader { SectionName = "AInpExt0" },
                        Body = AInpExt.GetDefaultConfig(1, 1)
                    };
                    config.Sections.Add(section);
                }
                return section.Body as AInpExt;
            }
        }

        public AOutExt AOutExt0
        {
            get
            {
                BaseSection section = SearchSectionByName("AOutExt0");
                if (section == null)
                {
                    section = new BaseSection
                    {
                        Header = new SectionHeader { SectionName = "AOutExt0" },
                        Body = AOutExt.GetDefaultConfig(1, 1)
                    };
                    config.Sections.Add(section);
                }
                return section.Body as AOutExt;
            }
        }

        public SerialLinesExt SerialLines0
        {
            get
            {
                BaseSection section = SearchSectionByName("SerialLines0");
                if (section == null)
                {
                    section = new BaseSection
                    {
                        Header = new SectionHeader { SectionName = "SerialLines0" },
                        Body = SerialLinesExt.GetDefaultConfig(1, 1)
                    };
                    config.Sections.Add(section);
                }
                return section.Body as SerialLinesExt;
            }
        }

        public ModbusSvr ModbusSvr0
        {
            get
            {
                BaseSection section = SearchSectionByName("ModbusSvr0");
                if (section == null)
                {
                    section = new BaseSection
                    {
                        Header = new SectionHeader { SectionName = "ModbusSvr0" },
                        Body = ModbusSvr.GetDefaultConfig(1)
                    };
                    config.Sections.Add(section);
                }
                return section.Body as ModbusSvr;
            }
        }

        public Iec101Svr Iec101Svr0
        {
            get
            {
                BaseSection section = SearchSectionByName("Iec101Svr0");
                if (section == null)
                {
                    section = new BaseSection
                    {
                        Header = new SectionHeader { SectionName = "Iec101Svr0" },
                        Body = Iec101Svr.GetDefaultConfig(1)
                    };
                    config.Sections.Add(section);
                }
                return section.Body as Iec101Svr;
            }
        }

        public Iec104Svr Iec104Svr0
        {
            get
            {
                BaseSection section = SearchSectionByName("Iec104Svr0");
                if (section == null)
                {
                    section = new BaseSection
                    {
                        Header = new SectionHeader { SectionName = "Iec104Svr0" },
                        Body = Iec104Svr.GetDefaultConfig(1)
                    };
                    config.Sections.Add(section);
                }
                return section.Body as Iec104Svr;
            }
        }

        public Iec61850Cid Iec61850Cid0
        {
            get
            {
                BaseSection section = SearchSectionByName("Iec61850Cid0");
                if (section == null)
                {
                    section = new BaseSection
                    {
                        Header = new SectionHeader { SectionName = "Iec61850Cid0" },
                        Body = Iec61850Cid.GetDefaultConfigEM(0)
                    };
                    config.Sections.Add(section);
                }
                return section.Body as Iec61850Cid;
            }
        }

        public Iec61850Cfg Iec61850Cfg0
        {
            get
            {
                BaseSection section = SearchSectionByName("Iec61850Cfg0");
                if (section == null)
                {
                    section = new BaseSection
                    {
                        Header = new SectionHeader { SectionName = "Iec61850Cfg0" },
                        Body = new Iec61850Cfg()
                    };
                    config.Sections.Add(section);
                }
                return section.Body as Iec61850Cfg;
            }
        }

        public Ethernet Ethernet0
        {
            get
            {
                BaseSection section = SearchSectionByName("Ethernet0");
                if (section == null)
                {
                    section = new BaseSection
                    {
                        Header = new SectionHeader { SectionName = "Ethernet0" },
                        Body = Ethernet.GetDefaultConfig(1)
                    };
                    config.Sections.Add(section);
                }
                return section.Body as Ethernet;
            }
        }

        public FLByteCode FLByteCode0
        {
            get
            {
                BaseSection section = SearchSectionByName("FLByteCode0");
                if (section == null)
                {
                    section = new BaseSection
                    {
                        Header = new SectionHeader { SectionName = "FLByteCode0" },
                        Body = new FLByteCode()
                    };
                    config.Sections.Add(section);
                }
                return section.Body as FLByteCode;
            }
        }

        public FLDiagram FLDiagram0
        {
            get
            {
                BaseSection section = SearchSectionByName("FLDiagram0");
                if (section == null)
                {
                    section = new BaseSection
                    {
                        Header = new SectionHeader { SectionName = "FLDiagram0" },
                        Body = new FLDiagram()
                    };
                    config.Sections.Add(section);
                }
                return section.Body as FLDiagram;
            }
        }

        /// <summary>
        /// Returns the first section whose header name matches exactly. If the first lookup misses,
        /// the thread sleeps 100 ms and looks once more before returning null.
        /// </summary>
        public BaseSection SearchSectionByName(string sectionName)
        {
            BaseSection section = config.Sections.FirstOrDefault(x => x.Header.SectionName == sectionName);
            if (section == null)
            {
                Thread.Sleep(100);
                section = config.Sections.FirstOrDefault(x => x.Header.SectionName == sectionName);
            }
            return section;
        }

        /// <summary>
        /// The device answer is applied only when it has exactly 10 inputs and 9 outputs; the loops
        /// index by the section's own counts, so DInputs may hold at most 10 entries and DOutputs
        /// at most 9.
        /// </summary>
        public void GetDiscreteState()
        {
            if (!IsOffline)
            {
                bool[] diStates = MMExtensionModule.GetDI();
                bool[] doStates = MMExtensionModule.GetDO();
                if (diStates != null && diStates.Length == 10)
                {
                    for (int i = 0; i < DInpExt0.DInputs.Count; i++)
                    {
                        DInpExt0.DInputs[i].State = diStates[i];
                    }
                }
                if (doStates != null && doStates.Length == 9)
                {
                    for (int i = 0; i < DOutExt0.DOutputs.Count; i++)
                    {
                        DOutExt0.DOutputs[i].State = doStates[i];
                    }
                }
            }
        }

        /// <summary>
        /// Accepts only a 256-entry answer; DiscreteOutputSignalProps must then hold no more than
        /// 256 items.
        /// </summary>
        public void GetFLDiscreteState()
        {
            if (!IsOffline)
            {
                bool[] doFLStates = MMExtensionModule.GetStateFLDO();
                if (doFLStates != null && doFLStates.Length == 256)
                {
                    for (int i = 0; i < FLByteCode0.DiscreteOutputSignalProps.Count; i++)
                    {
                        FLByteCode0.DiscreteOutputSignalProps[i].State = doFLStates[i];
                    }
                }
            }
        }

        private int accessLevel = 0;
        /// <summary>
        /// Changes fire only when the value differs; AccessChanged is raised before the binding
        /// notifications, including those for the two visibility properties derived from it.
        /// </summary>
        public int AccessLevel
        {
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
        /// Visible while the level is 0 and collapsed once any level above 0 is held; IsNotLogin is
        /// its complement.
        /// </summary>
        public Visibility IsLogin => (AccessLevel == 0) ? Visibility.Visible : Visibility.Collapsed;

        public Visibility IsNotLogin => (AccessLevel > 0) ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// The answer must hold exactly 6 analog inputs and 4 analog outputs; otherwise the
        /// previous values stay in place.
        /// </summary>
        public void GetAnalogState()
        {
            if (!IsOffline)
            {
                float[] aiFLStates = MMExtensionModule.GetAI();
                float[] aoFLStates = MMExtensionModule.GetAO();
                if (aiFLStates != null && aiFLStates.Length == 6)
                {
                    for (int i = 0; i < AInpExt0.AInputs.Count; i++)
                    {
                        AInpExt0.AInputs[i].ValueAInp = aiFLStates[i];
                    }
                }
                if (aoFLStates != null && aoFLStates.Length == 4)
                {
                    for (int i = 0; i < AOutExt0.AOutputs.Count; i++)
                    {
                        AOutExt0.AOutputs[i].ValueAOut = aoFLStates[i];
                    }
                }
            }
        }

        /// <summary>
        /// Like GetFLDiscreteState, it takes only a 256-value answer.
        /// </summary>
        public void GetFLAnalogState()
        {
            if (!IsOffline)
            {
                float[] aoFLStates = MMExtensionModule.GetStateFLAO();
                if (aoFLStates != null && aoFLStates.Length == 256)
                {
                    for (int i = 0; i < FLByteCode0.AnalogOutputSignalProps.Count; i++)
                    {
                        FLByteCode0.AnalogOutputSignalProps[i].AnalogValue = aoFLStates[i];
                    }
                }
            }
        }

        /// <summary>
        /// On failure AccessLevel keeps its old value; the error code is returned for the caller to
        /// judge.
        /// </summary>
        public MB_ErrorCodes GetAccessLevel()
        {
            MB_ErrorCodes AnswerResponse = MMExtensionModule.GetAccessLevel(out ushort accessLevel);
            if (AnswerResponse == MB_ErrorCodes.NO_ERROR)
            {
                AccessLevel = accessLevel;
            }
            return AnswerResponse;
        }

        /// <summary>
        /// Poll loop run on UpdateThread. A full cycle reads FKIK state, access level, I/O and FL
        /// states, raises the state events and refreshes diagnostics and device info, then sleeps 2
        /// s. It disconnects Modbus when ShouldStopUpdate ends the loop.
        /// </summary>
        public void UpdateDataFromDevice()
        {
            if (IsOffline)
                return;
            while (!ShouldStopUpdate)
            {
                // Upload and firmware dialogs set IsShouldStopForTime, so polling checks every 1.5
                // s and resumes only after they clear it.
                while (IsShouldStopForTime)
                    Thread.Sleep(1500);
                // While FKIK is enabled, only FKIK state, access level and plain I/O are polled
                // every 1.5 s; FL states, events and diagnostics wait until FKIK turns off or a
                // stop is requested.
                while (IsFkikEnabled && !ShouldStopUpdate)
                {
                    GetFKIKState();
                    GetAccessLevel();
                    GetDiscreteState();
                    GetAnalogState();
                    Thread.Sleep(1500);
                }
                GetFKIKState();
                GetAccessLevel();
                GetDiscreteState();
                GetAnalogState();
                GetFLAnalogState();
                GetFLDiscreteState();


                // These events carry no data; listeners read the updated sections from this model.
                AlgorithmStateChanged?.Invoke();
                MessageLogsChanged?.Invoke();
                MMExtensionModule.GetInfoDeviceDiagnostic(DeviceDiagnostic);
                MMExtensionModule.ReadInfoAboutDevice(InfoDeviceHibiscus);

                Thread.Sleep(2000);
            }
            if (MMExtensionModule != null)
                MMExtensionModule.DisconectModbus();
        }

        /// <summary>
        /// Shown only in debug mode with a device connected.
        /// </summary>
        public Visibility IsShouldFkikShow
        {
            get
            {
                if (!IsDebug || IsOffline)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Reads the FKIK flag and raises StateFkikChanged only on a change; a failed read leaves
        /// the flag as it was. The new value also switches UpdateDataFromDevice into or out of its
        /// reduced loop.
        /// </summary>
        public void GetFKIKState()
        {
            if (MMExtensionModule.GetStateFKIK(out bool stateFkik) == MB_ErrorCodes.NO_ERROR)
            {
                if (IsFkikEnabled != stateFkik)
                {
                    IsFkikEnabled = stateFkik;
                    StateFkikChanged?.Invoke(IsFkikEnabled);
                }
            }
        }

        private bool isConfigChanged;
        public bool IsConfigChanged
        {
            get => isConfigChanged;
            set
            {
                isConfigChanged = value;
                NotifyPropertyChanged("IsConfigChanged");
            }
        }
        /// <summary>
        /// Second poll loop, every 2 s, honouring the same pause and stop flags as
        /// UpdateDataFromDevice.
        /// </summary>
        public void ConfigCheckUpdate()
        {
            if (IsOffline)
                return;
            while (!ShouldStopUpdate)
            {
                while (IsShouldStopForTime)
                    Thread.Sleep(1500);
                IsConfigChanged = CheckIsConfigChanged();
                Thread.Sleep(2000);
            }
        }

        /// <summary>
        /// Shared pause flag between the UI thread and the poll loops; the transfer methods set it
        /// before their dialog and clear it after.
        /// </summary>
        public bool IsShouldStopForTime = false;
        public bool IsMonitoringShowing = false;
        public bool CheckIsConfigChanged()
        {
            return false;
        }

        /// <summary>
        /// Only an explicit true from the dialog counts; false or null means not authorised.
        /// </summary>
        public bool Authorizaion()
        {
            return AuthorizationPage.ShowDialogAuthorization(this) == true;
        }

        /// <summary>
        /// Sends the password to the device; AccessLevel changes only when the next GetAccessLevel
        /// poll reads it.
        /// </summary>
        public MB_ErrorCodes EnterPassword(string pass)
        {
            return MMExtensionModule.SetAccesLevel(pass);
        }

        /// <summary>
        /// Order: listeners are warned, config is parsed, the stop flag is cleared, polling starts
        /// if needed, then all bindings and ParseConfigComplete are refreshed. Any exception shows
        /// one error dialog and skips ParseConfigComplete.
        /// </summary>
        public void ParseConfig(byte[] data)
        {
            try
            {
                PrepareToParseConfig?.Invoke();
                config.ParseConfig(data);
                ShouldStopUpdate = false;
                // At most one poll thread is started per instance.
                if (UpdateThread == null)
                {
                    UpdateThread = new Thread(UpdateDataFromDevice);
                    UpdateThread.Start();
                }
                // A null property name tells WPF bindings that every property of the model may
                // have changed.
                NotifyPropertyChanged(null);
                ParseConfigComplete?.Invoke();
            }
            catch (Exception)
            {
                ErrorModalDialog.ShowErrorMessage("Ошибка разбора конфигурации.");
            }
        }

        /// <summary>
        /// Prepares the configuration for export and serialises it; it changes config as it goes,
        /// so the changes persist after the call.
        /// </summary>
        public byte[] ToByteArray()
        {
            PrepareToExportConfig?.Invoke();
            // Copies the group settings from each IEC 104 server to the IEC 101 server at the same
            // index; the 101 list needs at least as many entries as the 104 list.
            for (int i = 0; i < Iec104Svr0.ServerIec104List.Count; i++)
            {
                Iec101Svr0.ServerIec101List[i].ConfigurationGroup = Iec104Svr0.ServerIec104List[i].ConfigurationGroup;
                Iec101Svr0.ServerIec101List[i].TIGroup = Iec104Svr0.ServerIec104List[i].TIGroup;
                Iec101Svr0.ServerIec101List[i].TSGroup = Iec104Svr0.ServerIec104List[i].TSGroup;
                Iec101Svr0.ServerIec101List[i].TUGroup = Iec104Svr0.ServerIec104List[i].TUGroup;
            }
            CopyDuplicatedSettings();
            // The exported device-info section always carries extension address 0.
            DevInfoExt0.ExtModuleAddress = 0x00;
            // Only the first DevInfoExt1 section found is removed before serialising.
            var devInfoExt1 = config.Sections.FirstOrDefault(r => r.Header.SectionName == "DevInfoExt1");
            if (devInfoExt1 != null)
            {
                config.Sections.Remove(devInfoExt1);
            }
            return config.ToByteArray();
        }

        /// <summary>
        /// The serial-line settings mirror the first IEC 101 server, so ServerIec101List must hold
        /// at least one entry. CommonAddress is cast to byte; in C#'s default unchecked context a
        /// value of 300 becomes 44.
        /// </summary>
        public void CopyDuplicatedSettings()
        {
            SerialLines0.SerialLineConfigs.ChannelAddressLength = Iec101Svr0.ServerIec101List[0].SettingsServerIec101.ChannelLevelAddressLength;
            SerialLines0.SerialLineConfigs.ASDUAddressLength = Iec101Svr0.ServerIec101List[0].SettingsServerIec101.ASDUCommonAddressLength;
            SerialLines0.SerialLineConfigs.COTLength = Iec101Svr0.ServerIec101List[0].SettingsServerIec101.COTLength;
            SerialLines0.SerialLineConfigs.IOALength = Iec101Svr0.ServerIec101List[0].SettingsServerIec101.IOAAddressLength;
            SerialLines0.SerialLineConfigs.IOAGeneralAddress = (byte)Iec101Svr0.ServerIec101List[0].SettingsServerIec101.CommonAddress;
            SerialLines0.SerialLineConfigs.ConfirmationTimeout = Iec101Svr0.ServerIec101List[0].SettingsServerIec101.ConfirmationTimeout;
            SerialLines0.SerialLineConfigs.RetransmissionTimeout = Iec101Svr0.ServerIec101List[0].SettingsServerIec101.RetransmissionTimeout;
            SerialLines0.SerialLineConfigs.SessionBreakTimeout = Iec101Svr0.ServerIec101List[0].SettingsServerIec101.SessionTerminationTimeout;
            SerialLines0.SerialLineConfigs.ExpectedSyncTime = Iec101Svr0.ServerIec101List[0].SettingsServerIec101.ExpectedSynchronizationTime;
            SerialLines0.SerialLineConfigs.TimeZoneAccounting = Iec101Svr0.ServerIec101List[0].SettingsServerIec101.TimeZoneAccounting;
            SerialLines0.SerialLineConfigs.OneByteConfirmationFlag = Iec101Svr0.ServerIec101List[0].SettingsServerIec101.OneByteConfirmationFlag;
            SerialLines0.SerialLineConfigs.BufferClearOnConnection = Iec101Svr0.ServerIec101List[0].SettingsServerIec101.TransmissionBufferClearance;
        }

        /// <summary>
        /// Fills config with a test configuration and raises ParseConfigComplete; it does not raise
        /// PrepareToParseConfig or start polling.
        /// </summary>
        public void GenerateTestConfig()
        {
            Config.GenerateTestEMConfig(config);
            ParseConfigComplete?.Invoke();
        }

        /// <summary>
        /// The configuration is serialised before the password check, so the export changes from
        /// ToByteArray happen even if the user cancels authorisation.
        /// </summary>
        public ProgressWindowError UploadAndApplyConfigurationFile()
        {
            Stream fileStream = new MemoryStream(ToByteArray());
            if (AccessLevel == 0)
            {
                if (!Authorizaion())
                {
                    return new ProgressWindowError(ProgressWindowErrorCode.Canceled, "Для записи конфигурации нужно ввести пароль");
                }
            }
            // Polling is paused so the file transfer has the Modbus link to itself; the flag is
            // cleared once the dialog returns.
            IsShouldStopForTime = true;
            ProgressWindowError progressResult = DownloadingModalDialog.ShowProgressDialog("Подождите", "Загрузка файла конфигурации в устройство", (update, check) =>
            {
                Thread.Sleep(1000);
                MB_ErrorCodes returnedCode = MMExtensionModule.Func0x41.WriteFile("/PRJ/project.bin", fileStream, update,check);
                if (returnedCode == MB_ErrorCodes.USER_ABORTED_REQUEST)
                {
                    // A user abort is reported to the dialog as -1; other results pass through as
                    // the numeric Modbus error code.
                    return -1;
                }
                // Zero is MB_ErrorCodes.NO_ERROR here. The configuration is applied only after the whole
                // file was written.
                if (returnedCode == 0)
                {
                    returnedCode = MMExtensionModule.Func0x41.ApplyFileConfig(global::Infrastructure.MemoryMaps.Func0x41.ApplyConfigType.WithoutCalibrationTables);
                }
                return (int)returnedCode;
            });
            IsShouldStopForTime = false;
            return progressResult;
        }

        /// <summary>
        /// The device path keeps only the file name: a local file "C:\fw\app.bin" is written as
        /// "/FIRMWARE/app.bin".
        /// </summary>
        public ProgressWindowError UploadFirmwareVersion(string fileName)
        {
            string FwName = Path.GetFileName(fileName);
            // The file is opened before authorisation; it is closed only on the path where the
            // dialog has run.
            Stream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            if (AccessLevel == 0)
            {
                if (!Authorizaion())
                {
                    return new ProgressWindowError(ProgressWindowErrorCode.Canceled, "Для обновления прошивки нужно ввести пароль");
                }
            }

            IsShouldStopForTime = true;
            ProgressWindowError progressResult = DownloadingModalDialog.ShowProgressDialog("Подождите", "Загрузка файла прошивки в устройство", (update, check) =>
            {
                MB_ErrorCodes returnedCode = MMExtensionModule.Func0x41.WriteFile($"/FIRMWARE/{FwName}", fileStream, update, check);
                if (returnedCode == MB_ErrorCodes.USER_ABORTED_REQUEST)
                {
                    return -1;
                }
                return (int)returnedCode;
            });
            IsShouldStopForTime = false;
            fileStream.Close();
            return progressResult;
        }

        /// <summary>
        /// Sends the update command, waits 5 s, then keeps requesting device info until the device
        /// answers. No password check is made here.
        /// </summary>
        public ProgressWindowError ApplyFirmwareVersion()
        {
            int timeUpdate = 1;
            IsShouldStopForTime = true;
            ProgressWindowError progressResult = DownloadingModalDialog.ShowIndeterminateProgressDialog("Подождите", "Идет применение прошивки", (check) =>
            {
                Thread.Sleep(500);
                MB_ErrorCodes returnedCode = MMExtensionModule.UpdateDeviceSoftware(global::Infrastructure.MemoryMaps.Func0x41.UpdateCode.Altey);
                Thread.Sleep(5000);
                Stopwatch stopWatch = new Stopwatch();
                stopWatch.Start();
                MB_ErrorCodes appRes;
                do
                {
                    appRes = MMExtensionModule.ReadInfoAboutDevice(out _);
                    // With timeUpdate at 1 the wait ends after 1 × 60 × 1100 = 66,000 ms and
                    // returns -2.
                    if (stopWatch.ElapsedMilliseconds >= timeUpdate * 60 * 1100)
                    {
                        return -2;
                    }
                } while (appRes != MB_ErrorCodes.NO_ERROR);
                // An abort on the update command is checked only after the device answers again,
                // so it still waits for the reconnect first.
                if (returnedCode == MB_ErrorCodes.USER_ABORTED_REQUEST)
                {
                    return -1;
                }
                return (int)appRes;
            });
            IsShouldStopForTime = false;
            return progressResult;
        }

        /// <summary>
        /// Negative codes show the stored message only when there is one. Success shows a message
        /// unless withSuccessMessage is false. Any other code shows its enum name.
        /// </summary>
        public void CheckErrors(ProgressWindowError progressResult, bool withSuccessMessage = true)
        {
            if ((int)progressResult.Error < 0)
            {
                if (!string.IsNullOrEmpty(progressResult.ErrorStr))
                    ErrorModalDialog.ShowErrorMessage(progressResult.ErrorStr);
                return;
            }
            if (progressResult.Error == ProgressWindowErrorCode.Success)
            {
                if (withSuccessMessage)
                {
                    ErrorModalDialog.ShowErrorMessage("Успешно!");
                }
                return;
            }
            ErrorModalDialog.ShowErrorMessage(
                string.Format("Произошла ошибка. \nКод ошибки: " + progressResult.Error.ToString()));
        }

        /// <summary>
        /// Searches inputs by Id and outputs by SelfId in the order DI, DO, AI, AO, returning the
        /// first hit. A DI with Number 3 and Name "Pump" gives "DI3 Pump"; no match gives an empty
        /// string.
        /// </summary>
        public string GetNameById(uint id)
        {
            DInput dInput = DInpExt0.DInputs.FirstOrDefault(DI => DI.Id == id);
            if (dInput != null)
            {
                return "DI" + dInput.Number.ToString() + " " + dInput.Name;
            }
            DOutput dOutput = DOutExt0.DOutputs.FirstOrDefault(DO => DO.SelfId == id);
            if (dOutput != null)
            {
                return "DO" + dOutput.Number.ToString() + " " + dOutput.Name;
            }
            AInput aInput = AInpExt0.AInputs.FirstOrDefault(AI => AI.Id == id);
            if (aInput != null)
            {
                return "AI" + aInput.Number.ToString() + " " + aInput.Name;
            }
            AOutput aOutput = AOutExt0.AOutputs.FirstOrDefault(AO => AO.SelfId == id);
            if (aOutput != null)
            {
                return "AO" + aOutput.Number.ToString() + " " + aOutput.Name;
            }
            return "";
        }

        /// <summary>
        /// The methods from here on forward unchanged to MMExtensionModule or its Func0x41 file API
        /// and return the device's error code.
        /// </summary>
        public MB_ErrorCodes ReadUserData(string name, out ObservableCollection<UserData0x41> userDataList)
        {
            return MMExtensionModule.ReadUserData(name, out userDataList);
        }

        public MB_ErrorCodes EnterPasswordForSession(string nameUser, string passUser, out AnswerForEnterPass answer)
        {
            return MMExtensionModule.EnterPasswordForSession(nameUser, passUser, out answer);
        }

        public int GetAccessLevelCurrent()
        {
            return AccessLevel;
        }

        public bool GetStateDebug()
        {
            return IsDebug;
        }

        public MB_ErrorCodes ChangeNameUser(string pastNameUser, string newNameUser)
        {
            return MMExtensionModule.ChangeNameUser(pastNameUser, newNameUser);
        }

        public MB_ErrorCodes SetPasswordForKiwi(string nameUser, string passUser)
        {
            return MMExtensionModule.SetPasswordForKiwi(nameUser, passUser);
        }

        public MB_ErrorCodes CreateUser(byte code, string nameUser, string passUser)
        {
            return MMExtensionModule.CreateUser(code, nameUser, passUser);
        }

        public MB_ErrorCodes ReadFile(string pathFile, out byte[] file, Action<uint, uint> updateProgress, Func<bool> checkCancel)
        {
            return MMExtensionModule.Func0x41.ReadFile(pathFile, out file, updateProgress, checkCancel);
        }

        public MB_ErrorCodes GetFullListOfBackUps(out ObservableCollection<BackUpConfig> backUpConfigs)
        {
            return MMExtensionModule.GetFullListOfBackUps(out backUpConfigs);
        }

        public MB_ErrorCodes SetSecuritySettings(InformationSecurity informationSecurity)
        {
            return MMExtensionModule.SetSecuritySettings(informationSecurity);
        }

        public event Action<string, bool, ColorBottomLine> SendMsgToBottomLine;

        /// <summary>
        /// Raises SendMsgToBottomLine with the given text, default flag and colour; with no
        /// subscribers nothing happens.
        /// </summary>
        public void SendMessageToBottomLine(string str, bool isDefault, ColorBottomLine res = ColorBottomLine.Success)
        {
            SendMsgToBottomLine?.Invoke(str, isDefault, res);
        }
    }
}
