using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using Configuration.Sections;
using DeviceConfiguration;
using DeviceConfiguration.Sections;
using ELRITOR.Dialogs;
using ELRITOR.Helpers;
using ELRITOR.Infrastructure.MemoryMaps;
using ELRITOR.Infrastructure.MemoryMaps.Func0x41.UserTypes;
using ELRITOR.Model.BaseModels;
using Helpers;
using Infrastructure.MemoryMaps.Func0x41;
using ModbusLib;
using NLog;
using Tumbleweed.Controls;

namespace ELRITOR.Model.ElritorDIN_Models
{
    /// <summary>
    /// The ElritorDIN device: its configuration sections, the connection state and the polling
    /// loop. One instance lives per session, like the models of the other device families.
    /// </summary>
    public class DeviceModel : Notifier, IDeviceModel
    {
        #region Singleton
        private static readonly object _instanceLock = new object();
        private static DeviceModel deviceModel;

        /// <summary>
        /// Метод для получения экземпляра класса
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
        /// Получение активен класс или нет
        /// </summary>
        public static bool GetActive()
        {
            return deviceModel != null;
        }

        /// <summary>
        /// Сброс экземпляра класса. The old instance's poll loop is told to stop.
        /// </summary>
        public static void ResetDeviceModel()
        {
            // A port whose polling never started is closed here; a running poll loop closes its own.
            if (deviceModel != null)
            {
                deviceModel.ShouldStopUpdate = true;
                deviceModel.IsShouldStopForTime = false;
                if (deviceModel.UpdateThread == null && !deviceModel.IsOffline)
                    deviceModel.MMElritorDINDevice.DisconectModbus();
            }
            deviceModel = null;
        }
        #endregion

        /// <summary>
        /// Connection kinds of the base module, by the value of TypeConnBaseValue (the
        /// ElritorDinModuleInfo.BaseConn of the base type): 0 has no RS-485 port, 2 and more have
        /// Ethernet, 3 also the 61850 server.
        /// </summary>
        public enum TypeConn : byte
        {
            RS485 = 0,
            EthernetMms = 2,
            IEC101 = 3
        }

        #region Events
        public event Action ParseConfigComplete;
        public event Action<bool> PrepareToExportConfig;
        public event Action NeedRebuildSetting;
        public event Action NeedUpdateOtherPages;
        public event Action AlgorithmStateChanged;
        public event Action<string> ChangeConnText;
        public event Action ConnectionRestored;
        public event Action<string, bool, ColorBottomLine> SendMsgToBottomLine;
        public event Func<uint, bool> RequestIDTUAlreadyTaken;
        public event Action NeedToUpdateLists;
        #endregion

        #region Variables
        private bool _uiHooksRegistered;
        private bool isPrepareToExportSuccess = true;
        private bool hasConnection = false;
        private int accessLevel = 0;
        private byte typeConnBaseValue;
        private ModbusClient _ModbusClient;
        public Thread UpdateThread;
        public TypeConnections TypeConnection;
        public int _timeoutMS = 450;
        public Config config = new Config();
        public MMElritorDIN MMElritorDINDevice;
        #endregion

        #region Property
        public bool ShouldStopUpdate { get; set; } = false;
        public bool IsShouldStopForTime;
        public string IP { get; set; } = "";
        public string ComPort { get; set; } = "";
        public Logger Logger { get; set; } = LogManager.GetCurrentClassLogger();
        public DiagnosticsElritorDIN DeviceDiagnostic { get; set; } = new DiagnosticsElritorDIN();
        public byte[] FileConfigurationFromDevice { get; set; }
        public bool IsConfigLoadedInSession { get; set; }
        public int SerialNum { get; set; }
        public CurrentPage CurrentPage { get; set; } = CurrentPage.Device;
        public ProjectEditorPage ProjectEditorPage { get; set; } = null;

        private bool isDebug = false;
        public bool IsDebug { get => isDebug; set { isDebug = value; NotifyPropertyChanged("IsDebug"); } }

        /// <summary>
        /// Connection kind of the base module, 0..3 (see TypeConn).
        /// </summary>
        public byte TypeConnBaseValue
        {
            get => typeConnBaseValue;
            set
            {
                if (typeConnBaseValue == value) return;
                typeConnBaseValue = value;
                NotifyPropertyChanged("TypeConnBaseValue");
                NotifyPropertyChanged("Is2Rs2TxBase");
            }
        }

        public bool Is2Rs2TxBase => TypeConnBaseValue == (byte)ElritorDinModuleInfo.BaseConn.RS2_TX2;
        #endregion

        private DeviceModel()
        {
            IsDebug = HelperRegedit.GetRegistryKey("Debug");
        }

        /// <summary>
        /// Subscribes to application exit once, on the dispatcher thread.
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
            _uiHooksRegistered = true;
        }

        private void Current_Exit(object sender, ExitEventArgs e)
        {
            ShouldStopUpdate = true;
            IsShouldStopForTime = false;
        }

        #region Подключение
        /// <summary>
        /// модбас клиент; assigning one builds the memory map of the device around it.
        /// </summary>
        public ModbusClient ModbusClient
        {
            get => _ModbusClient;
            set
            {
                _ModbusClient = value;
                MMElritorDINDevice = new MMElritorDIN(_ModbusClient);
                // The card-map version (register 0xFFFF) picks the address map, as the search read it.
                if (_ModbusClient.ReadHoldingRegisters(0xffff, 1, out byte[] data) == MB_ErrorCodes.NO_ERROR && data.Length > 1)
                    MMElritorDINDevice.versionCardData = data[1];
                hasConnection = true;
                if (MMElritorDINDevice.GetSerialNum(out int serialNum) == MB_ErrorCodes.NO_ERROR)
                    SerialNum = serialNum;
            }
        }

        /// <summary>
        /// Флаг о состоянии подключения устройства к пк
        /// </summary>
        public bool IsOffline => MMElritorDINDevice == null || ModbusClient == null;

        /// <summary>
        /// The device is connected and answers.
        /// </summary>
        public bool HasLiveConnection => !IsOffline && hasConnection;

        /// <summary>
        /// Reads the connection channel from the device and passes its text on.
        /// </summary>
        public void UpdateConnectionTextFromDevice()
        {
            if (IsOffline) return;
            if (MMElritorDINDevice.GetConnectionTypeFromDevice(out ushort typeConnect) != MB_ErrorCodes.NO_ERROR)
                return;

            var typeConnection = (Model.TypeConnection)typeConnect;
            string portOrIp = "";
            if ((uint)typeConnection <= 5)
            {
                portOrIp = "(" + ComPort + ")";
            }
            else if (typeConnection == Model.TypeConnection.ModbusTCP)
            {
                portOrIp = "(" + IP + ")";
            }
            ChangeConnText?.Invoke("Канал подключения: " + typeConnection.GetDescription() + " " + portOrIp);
        }

        /// <summary>
        /// Проверка состояния подключения к устройству. While the device does not answer, the
        /// device commands are off (HasLiveConnection) and the bottom line says so; when it answers
        /// again, ConnectionRestored is raised. The page stays online until the user leaves it.
        /// </summary>
        public void CheckConnection()
        {
            if (MMElritorDINDevice == null)
                return;

            MB_ErrorCodes err;
            var count = 3;
            do
            {
                err = MMElritorDINDevice.GetId(out _);
                count--;
            } while (count > 0 && err != MB_ErrorCodes.NO_ERROR);

            bool answered = err == MB_ErrorCodes.NO_ERROR;
            if (answered != hasConnection)
            {
                hasConnection = answered;
                Logger.Trace(answered ? "Соединение с устройством восстановлено" : "Соединение с устройством потеряно");
                NotifyPropertyChanged("HasLiveConnection");
                if (answered)
                {
                    SendMessageToBottomLine("Соединение с устройством восстановлено", false, ColorBottomLine.Success);
                    ConnectionRestored?.Invoke();
                }
                else
                {
                    SendMessageToBottomLine("Нет ответа от устройства", false, ColorBottomLine.Warning);
                }
            }
        }
        #endregion

        #region Опрос устройства
        /// <summary>
        /// Обновление данных с устройства. Runs on the thread started after each parse, until
        /// ShouldStopUpdate is set, which is tested again before each device read and event so that
        /// no handler runs after Home; while the device does not answer only the connection is checked.
        /// </summary>
        public void UpdateDataFromDevice()
        {
            if (IsOffline) return;

            while (!ShouldStopUpdate)
            {
                // загрузка извне, отдыхаем
                while (IsShouldStopForTime)
                {
                    Thread.Sleep(1500);
                }
                if (ShouldStopUpdate)
                    break;

                CheckConnection();
                if (MMElritorDINDevice == null || ShouldStopUpdate)
                    break;

                if (hasConnection)
                {
                    // обновление ключа доступа
                    GetAccessLevel();

                    // самодиагностика
                    MMElritorDINDevice.GetInfoDeviceDiagnostic(DeviceDiagnostic);
                    if (ShouldStopUpdate)
                        break;

                    // обновление страниц
                    NeedUpdateOtherPages?.Invoke();

                    // состояние алгоритмов гибкой логики
                    if (ProjectEditorPage != null && !ShouldStopUpdate)
                    {
                        AlgorithmStateChanged?.Invoke();
                    }
                }

                Thread.Sleep(2000);
            }

            MMElritorDINDevice?.DisconectModbus();
        }

        /// <summary>
        /// One poll thread at a time: a configuration loaded again keeps the running one.
        /// </summary>
        private void StartUpdate()
        {
            ShouldStopUpdate = false;
            if (UpdateThread?.IsAlive == true)
                return;
            UpdateThread = new Thread(UpdateDataFromDevice) { IsBackground = true };
            UpdateThread.Start();
        }
        #endregion

        #region Доступ
        public int AccessLevel
        {
            get => accessLevel;
            set
            {
                if (accessLevel == value) return;
                accessLevel = value;
                NotifyPropertyChanged("AccessLevel");
            }
        }

        /// <summary>
        /// Nothing is kept: the ElritorDIN page does not log in again by itself.
        /// </summary>
        public void SaveLastInputAuth(string username, string password)
        {
        }

        /// <summary>
        /// Функция обновления ключа доступа
        /// </summary>
        public MB_ErrorCodes GetAccessLevel()
        {
            var code = MMElritorDINDevice.GetAccessLevel(out ushort level);
            if (code == MB_ErrorCodes.NO_ERROR)
                AccessLevel = level;
            return code;
        }

        /// <summary>
        /// Авторизация
        /// </summary>
        public bool Authorizaion()
        {
            return AuthorizationPage.ShowDialogAuthorization(this) == true;
        }

        public MB_ErrorCodes ReadUserData(string name, out ObservableCollection<UserData0x41> userDataList)
        {
            return MMElritorDINDevice.ReadUserData(name, out userDataList);
        }

        public MB_ErrorCodes EnterPasswordForSession(string nameUser, string passUser, out AnswerForEnterPass answer)
        {
            return MMElritorDINDevice.EnterPasswordForSession(nameUser, passUser, out answer);
        }

        public int GetAccessLevelCurrent()
        {
            return AccessLevel;
        }

        public bool GetStateDebug()
        {
            return IsDebug;
        }

        public MB_ErrorCodes ReadFile(string pathFile, out byte[] file, Action<uint, uint> updateProgress, Func<bool> checkCancel)
        {
            return MMElritorDINDevice.Func0x41.ReadFile(pathFile, out file, updateProgress, checkCancel);
        }

        public MB_ErrorCodes GetFullListOfBackUps(out ObservableCollection<BackUpConfig> backUpConfigs)
        {
            return MMElritorDINDevice.GetFullListOfBackUps(out backUpConfigs);
        }

        public MB_ErrorCodes SetSecuritySettings(InformationSecurity informationSecurity)
        {
            return MMElritorDINDevice.SetSecuritySettings(informationSecurity);
        }

        /// <summary>
        /// The bottom line is shown on the UI thread, also for messages of the poll thread.
        /// </summary>
        public void SendMessageToBottomLine(string str, bool isDefault, ColorBottomLine res = ColorBottomLine.Success)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(new Action(() => SendMessageToBottomLine(str, isDefault, res)));
                return;
            }
            SendMsgToBottomLine?.Invoke(str, isDefault, res);
        }
        #endregion

        #region Секции конфигурации
        public ConfigHeader Header => config.Header;

        /// <summary>
        /// Returns the body of the named section and adds a default one when the configuration
        /// has none.
        /// </summary>
        private T GetSection<T>(string name, Func<IBodySection> createDefault) where T : class
        {
            var section = config.Sections.FirstOrDefault(x => x.Header.SectionName == name);
            if (section == null)
            {
                section = new BaseSection(name) { Body = createDefault() };
                config.Sections.Add(section);
            }
            return section.Body as T;
        }

        public DevInfo DevInfo => GetSection<DevInfo>("DevInfo", () => DevInfo.GetDefaultDINConfig(1));
        public Settings Settings => GetSection<Settings>("Settings", () => Settings.GetDefaultDINConfig(1));
        public SerialLines SerialLines => GetSection<SerialLines>("SerialLines", () => SerialLines.GetDefaultDINConfig(2));
        public Ethernet Ethernet => GetSection<Ethernet>("Ethernet", () => Ethernet.GetDefaultDINConfig(1));
        public ModuleDIN ModuleDIN => GetSection<ModuleDIN>("ModuleDIN", () => ModuleDIN.GetDefaultConfig(1));
        public ModbusSvr ModbusSvr => GetSection<ModbusSvr>("ModbusSvr", () => ModbusSvr.GetDefaultConfig(1));
        public Iec104Svr Iec104Svr => GetSection<Iec104Svr>("Iec104Svr", () => Iec104Svr.GetDefaultConfigDIN(1));
        public Iec101Svr Iec101Svr => GetSection<Iec101Svr>("Iec101Svr", () => Iec101Svr.GetDefaultDINConfig(1));
        public Iec61850Cid Iec61850Cid => GetSection<Iec61850Cid>("Iec61850Cid", () => Iec61850Cid.GetDefaultConfigDIN(0));
        public Iec61850Cfg Iec61850Cfg => GetSection<Iec61850Cfg>("Iec61850Cfg", () => new Iec61850Cfg());
        public KiwiSection KiwiSection => GetSection<KiwiSection>("KiwiSection", () => new KiwiSection());
        public FLDiagram FLDiagram => GetSection<FLDiagram>("FLDiagram", () => new FLDiagram());
        public FLByteCode FLByteCode => GetSection<FLByteCode>("FLByteCode", () => new FLByteCode());
        public DInpExt DInpExt => GetSection<DInpExt>("DInpExt", () => DInpExt.GetDefaultDINConfig(1, 1));
        public DOutExt DOutExt => GetSection<DOutExt>("DOutExt", () => DOutExt.GetDefaultDINConfig(1, 1));
        public AInpExt AInpExt => GetSection<AInpExt>("AInpExt", () => AInpExt.GetDefaultDINConfig(1, 1));
        public AOutExt AOutExt => GetSection<AOutExt>("AOutExt", () => AOutExt.GetDefaultDINConfig(1, 1));
        public TInpExt TInpExt => GetSection<TInpExt>("TInpExt", () => TInpExt.GetDefaultConfig(1, 1));
        public OscSettings OscSettings => GetSection<OscSettings>("OscSettings", () => new OscSettings(1));
        #endregion

        #region Загрузка/выгрузка конфигурации
        /// <summary>
        /// Новая конфигурация по умолчанию
        /// </summary>
        public void GenerateTestConfig()
        {
            config.Sections.Clear();
            Config.GenerateTestGARADINConfig(config);
            AfterConfigLoaded();
        }

        /// <summary>
        /// Разбор конфигурации из массива байт
        /// </summary>
        public void ParseConfig(byte[] data)
        {
            var result = CfgResultCode.SUCCESS;
            try
            {
                result = config.ParseConfig(data);
            }
            catch (Exception ex)
            {
                Logger.Trace("Ошибка разбора конфигурации: " + ex.Message);
                result = CfgResultCode.INVALID_FILE_SIZE;
            }

            if (result != CfgResultCode.SUCCESS || config.Sections.Count == 0)
            {
                ErrorModalDialog.ShowErrorMessage("Ошибка разбора конфигурации.");
                if (config.Sections.Count == 0)
                {
                    Config.GenerateTestGARADINConfig(config);
                }
            }
            AfterConfigLoaded();
        }

        /// <summary>
        /// The base connection kind follows the base module type; the pages rebuild from the new
        /// sections and the poll loop starts.
        /// </summary>
        private void AfterConfigLoaded()
        {
            IsConfigLoadedInSession = true;
            UpdateTypeConnBaseFromModule();
            ModuleDIN.UpdateModuleVariables();

            NotifyPropertyChanged(null);
            ParseConfigComplete?.Invoke();
            NeedToUpdateLists?.Invoke();

            StartUpdate();
        }

        private void UpdateTypeConnBaseFromModule()
        {
            var baseModule = ModuleDIN.BaseModule;
            if (baseModule == null) return;
            foreach (var pair in ElritorDinModuleInfo.BaseTypeMap)
            {
                if (pair.Value == baseModule.Type)
                {
                    TypeConnBaseValue = (byte)pair.Key.Item2;
                    return;
                }
            }
        }

        /// <summary>
        /// Отлавливает ошибку по подготовке к выгрузке файла конфигурации
        /// </summary>
        public void SetErrorByPrepareToExport()
        {
            isPrepareToExportSuccess = false;
        }

        /// <summary>
        /// Функция формирования байтового массива полученного из моделей. Every page prepares its
        /// sections; one that reports an error stops the export.
        /// </summary>
        public byte[] ToByteArray(bool isNeedValidate = true)
        {
            PrepareToExportConfig?.Invoke(isNeedValidate);

            if (isPrepareToExportSuccess == false)
            {
                isPrepareToExportSuccess = true;
                ErrorModalDialog.ShowErrorMessage("В сборке имеются ошибки, после исправления попробуйте снова");
                return null;
            }

            return config.ToByteArray();
        }

        /// <summary>
        /// Запись конфигурации в устройство и применение её. Polling pauses for the upload.
        /// </summary>
        public ProgressWindowError UploadConfigurationFile()
        {
            IsShouldStopForTime = true;
            try
            {
                byte[] file = ToByteArray();
                if (file == null) return null;

                if (AccessLevel == 0 && !Authorizaion())
                {
                    return new ProgressWindowError(ProgressWindowErrorCode.Canceled, "Для загрузки конфигурации в устройство нужно ввести пароль");
                }

                Stream fileStream = new MemoryStream(file);
                var progressResult = DownloadingModalDialog.ShowProgressDialog("Подождите", "Загрузка файла конфигурации в устройство",
                    (updateProgress, checkCancel) =>
                    {
                        MB_ErrorCodes err = MMElritorDINDevice.Func0x41.WriteFile("/s/cfg.bin", fileStream, updateProgress, checkCancel);
                        if (err == MB_ErrorCodes.USER_ABORTED_REQUEST) return -1;

                        if (err == MB_ErrorCodes.NO_ERROR)
                        {
                            MMElritorDINDevice.Func0x41.SetReadTimeOut(20000);
                            err = MMElritorDINDevice.Func0x41.ApplyFileConfig(ApplyConfigType.WithoutCalibrationTables);
                            MMElritorDINDevice.Func0x41.SetReadTimeOut(_timeoutMS);
                        }
                        return (int)err;
                    });

                if ((int)progressResult.Error == 0)
                {
                    FileConfigurationFromDevice = file;
                    progressResult = AwaitRestartInterfaces();
                }
                return progressResult;
            }
            catch (Exception ex)
            {
                Logger.Trace("Ошибка записи конфигурации: " + ex.Message);
                return new ProgressWindowError(ProgressWindowErrorCode.Failure, "Ошибка записи конфигурации: " + ex.Message);
            }
            finally
            {
                IsShouldStopForTime = false;
            }
        }

        /// <summary>
        /// Waits while the device restarts after applying a configuration: it polls the device
        /// information until it answers, -2 after about a minute, -1 on cancel.
        /// </summary>
        public ProgressWindowError AwaitRestartInterfaces()
        {
            return DownloadingModalDialog.ShowIndeterminateProgressDialog(
                "Подождите", "В данный момент устройство перезагружается",
                checkCancel =>
                {
                    Thread.Sleep(5000);
                    var stopwatch = System.Diagnostics.Stopwatch.StartNew();
                    MB_ErrorCodes err;
                    do
                    {
                        err = MMElritorDINDevice.ReadInfoAboutDevice(out MM_AboutDevice _);
                        if (stopwatch.ElapsedMilliseconds >= 60 * 1100)
                            return -2;
                        if (checkCancel())
                            return -1;
                    } while (err != MB_ErrorCodes.NO_ERROR);
                    return (int)err;
                });
        }

        /// <summary>
        /// Negative codes come from the dialog itself, zero is success, positive values are Modbus
        /// error codes.
        /// </summary>
        public void CheckErrors(ProgressWindowError progressResult, bool withSuccessMessage = true)
        {
            if ((int)progressResult.Error < 0)
            {
                if (!string.IsNullOrEmpty(progressResult.ErrorStr))
                    ErrorModalDialog.ShowErrorMessage(progressResult.ErrorStr);
            }
            else if ((int)progressResult.Error == 0)
            {
                if (withSuccessMessage)
                    ErrorModalDialog.ShowErrorMessage("Успешно!");
            }
            else
            {
                ErrorModalDialog.ShowErrorMessage($"Произошла ошибка. \nКод ошибки: {MB_ErrorCodesExtensions.ToString((MB_ErrorCodes)progressResult.Error)}");
            }
        }
        #endregion

        #region Модули и сигналы
        /// <summary>
        /// The module list changed: the signal pages rebuild their lists.
        /// </summary>
        public void RebuildSettings()
        {
            ModuleDIN.UpdateModuleVariables();
            UpdateTypeConnBaseFromModule();
            NeedRebuildSetting?.Invoke();
            UpdateLists();
        }

        public void UpdateLists()
        {
            ModuleDIN.UpdateLists();
            NeedToUpdateLists?.Invoke();
        }

        /// <summary>
        /// Module slot code YY of a module UID: the base is 0x05, module n is 0x10 + n - 1.
        /// </summary>
        private static byte GetModuleYY(byte uid) => uid == 0 ? (byte)0x05 : (byte)(uid - 1 + 0x10);

        private static byte GetYY(uint id) => (byte)((id >> 8) & 0xFF);

        private static byte GetZZ(uint id) => (byte)(id & 0xFF);

        private IEnumerable<uint> GetAllSignalIds()
        {
            return DInpExt.DInputs.Select(d => d.Id)
                .Concat(DOutExt.DOutputs.Select(d => d.SelfId))
                .Concat(AInpExt.AInputs.Select(a => a.Id))
                .Concat(AOutExt.AOutputs.Select(a => a.SelfId))
                .Concat(TInpExt.TInputs.Select(t => t.Id));
        }

        /// <summary>
        /// Free signal identifier NNNN_YY_ZZ: ZZ is the signal kind (1 DI, 2 DO, 7 AI, 8 AO), YY
        /// the module slot of the module UID, NNNN the lowest index that no signal of that kind
        /// holds yet.
        /// </summary>
        public uint GetFreeID(byte kind, byte uid)
        {
            var used = new HashSet<uint>(GetAllSignalIds().Where(id => GetZZ(id) == kind).Select(id => id >> 16));
            uint index = 0;
            while (used.Contains(index))
                index++;
            return (index << 16) | ((uint)GetModuleYY(uid) << 8) | kind;
        }

        /// <summary>
        /// Analog and discrete modules are numbered apart, so one slot code YY can name an analog
        /// and a discrete module: the kind ZZ of the signal (7, 8 analog) tells them apart.
        /// </summary>
        private ElritorDINModule GetModuleBySignalId(uint id)
        {
            byte yy = GetYY(id);
            byte zz = GetZZ(id);
            var modules = new List<ElritorDINModule>();
            if (ModuleDIN.BaseModule != null)
                modules.Add(ModuleDIN.BaseModule);
            modules.AddRange(zz == 7 || zz == 8 ? ModuleDIN.AnalogModules : ModuleDIN.DiscreteModules);
            return modules.FirstOrDefault(m => GetModuleYY(m.UID) == yy);
        }

        /// <summary>
        /// Имя модуля, к которому относится сигнал
        /// </summary>
        public string GetModuleNameBySignalId(uint id)
        {
            var module = GetModuleBySignalId(id);
            if (module == null)
                return "";
            if (module.UID == 0)
                return "База";
            return (module.Name + " " + ElritorDinModuleInfo.GetDescription(module.Type)).Trim();
        }

        /// <summary>
        /// Префикс аналогового входа: U for the voltage module 8U, AI for the others.
        /// </summary>
        public static string AnalogInputPrefix(ModuleType type)
        {
            return type == ModuleType.Analog_8U ? "U" : "AI";
        }

        /// <summary>
        /// Channel label of an analog input, e.g. "AI3" or "U3".
        /// </summary>
        public string FormatAnalogChannel(uint id, ushort number)
        {
            var module = GetModuleBySignalId(id);
            return (module == null ? "AI" : AnalogInputPrefix(module.Type)) + number;
        }

        public string FormatAnalogChannelName(AInput aInput)
        {
            return $"{FormatAnalogChannel(aInput.Id, aInput.Number)}. {aInput.Name}";
        }

        /// <summary>
        /// Derived parameters of one input of an 8U module. The module has 8 inputs and 24
        /// parameters: after the 8 measured voltages come, per input, its frequency and its phase
        /// angle, numbered 9..24, in the module's slot with the input's own index.
        /// </summary>
        public IEnumerable<Derived8UMeasure> Create8UDerivedMeasures(AInput aInput)
        {
            ushort first = (ushort)(8 + (aInput.Number - 1) * 2 + 1);
            uint slot = aInput.Id & 0xFF00;
            yield return new Derived8UMeasure(((uint)first << 16) | slot | 0x07, first, $"f {aInput.Name}", aInput.IsUsed);
            yield return new Derived8UMeasure(((uint)(first + 1) << 16) | slot | 0x07, (ushort)(first + 1), $"φ {aInput.Name}", aInput.IsUsed);
        }

        /// <summary>
        /// Название сигнала по идентификатору: module inputs and outputs, flexible-logic outputs,
        /// GOOSE inputs.
        /// </summary>
        public string GetSignalNameByUid(uint uid)
        {
            var di = DInpExt.DInputs.FirstOrDefault(d => d.Id == uid);
            if (di != null) return di.Name;
            var dout = DOutExt.DOutputs.FirstOrDefault(d => d.SelfId == uid);
            if (dout != null) return dout.Name;
            var ai = AInpExt.AInputs.FirstOrDefault(a => a.Id == uid);
            if (ai != null) return ai.Name;
            var ao = AOutExt.AOutputs.FirstOrDefault(a => a.SelfId == uid);
            if (ao != null) return ao.Name;
            var ti = TInpExt.TInputs.FirstOrDefault(t => t.Id == uid);
            if (ti != null) return ti.Name;
            var flDo = FLByteCode.DiscreteOutputSignalProps?.FirstOrDefault(s => s.Id == uid);
            if (flDo != null) return flDo.Name;
            var flAo = FLByteCode.AnalogOutputSignalProps?.FirstOrDefault(s => s.Id == uid);
            if (flAo != null) return flAo.Name;
            var goose = KiwiSection.FindInputByUid(uid);
            if (goose != null) return goose.FullName;
            return $"0x{uid:X8}";
        }

        /// <summary>
        /// The identifier belongs to a signal of the configuration that no server defines: a
        /// module input or output, a flexible-logic output or a GOOSE input.
        /// </summary>
        public bool IsKnownExternalSignalId(uint id)
        {
            if (GetAllSignalIds().Contains(id))
                return true;
            if (FLByteCode.DiscreteOutputSignalProps?.Any(s => s.Id == id) == true ||
                FLByteCode.AnalogOutputSignalProps?.Any(s => s.Id == id) == true)
                return true;
            return KiwiSection.FindInputByUid(id) != null;
        }
        #endregion
    }
}
