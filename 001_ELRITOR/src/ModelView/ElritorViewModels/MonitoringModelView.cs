/*
 * Builds the tree of monitored devices shown in the UI and polls their signal values. When the
 * shared DeviceModel reports a parsed or uploaded configuration, UpdateMonitoringModel rebuilds
 * MonitoringDeviceList. It draws on the flexible-logic bytecode, the extension module and the
 * Modbus and IEC 101 client devices, and resolves each signal's Modbus and IEC server addresses.
 * When the model asks for values, GetValuesMonitoring turns each selected device's signals into
 * SignalsToRead address ranges. It reads them in one request per pass and hands the results back
 * to the range objects. Configuration sections are read from the model singleton on every access,
 * so the device list is only as current as the last rebuild.
 */
using ModbusLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Helpers;
using ELRITOR.Helpers;
using ELRITOR.Model;
using ELRITOR.Model.HibiscusModels;

namespace ELRITOR.ModelView.ElritorViewModels
{
    /// <summary>
    /// Derives from Notifier, which supplies the NotifyPropertyChanged call used by the
    /// MonitoringDeviceList setter.
    /// </summary>
    public class MonitoringModelView : Notifier
    {


        /// <summary>
        /// Each section property forwards to the model on every read rather than caching a
        /// reference, so the getters always return whatever the model currently holds.
        /// </summary>
        public DeviceConfiguration.Sections.DevInfo DevInfo =>
         model.DevInfo;

        public Configuration.Sections.ModbusCli ModbusCli => model.ModbusCli;

        public Configuration.Sections.Iec101Cli Iec101Cli => model.Iec101Cli;

        public Configuration.Sections.FLByteCode FLByteCode => model.FLByteCode;

        public DeviceConfiguration.Sections.DInpExt DInpExt1 => model.DInpExt1;

        public DeviceConfiguration.Sections.DOutExt DOutExt1 => model.DOutExt1;

        public DeviceConfiguration.Sections.AInpExt AInpExt1 => model.AInpExt1;

        public DeviceConfiguration.Sections.AOutExt AOutExt1 => model.AOutExt1;

        public Configuration.Sections.ModbusSvr ModbusSvr => model.ModbusSvr;

        public Configuration.Sections.Iec101Svr Iec101Svr => model.Iec101Svr;




        /// <summary>
        /// UpdateMonitoringModel and UpdateVisibleChildMonitoring work on this instance in place,
        /// so a property change for the whole list is raised only when a new collection is assigned
        /// through the setter.
        /// </summary>
        SuspendableObservableCollection<MonitoringDevice> monitoringDeviceList = new SuspendableObservableCollection<MonitoringDevice>();
        public SuspendableObservableCollection<MonitoringDevice> MonitoringDeviceList
        {
            get => monitoringDeviceList;
            set
            {
                monitoringDeviceList = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Shared model obtained once at construction; every section property above and all three
        /// event subscriptions go through it.
        /// </summary>
        public DeviceModel model { get; private set; } = DeviceModel.GetInstans();


        /// <summary>
        /// Both configuration events lead to a full rebuild of the device list, and the values
        /// request leads to a poll; handlers run on whatever thread the model raises its events on.
        /// </summary>
        public MonitoringModelView()
        {
            model.ParseConfigComplete += Model_ParseConfigComplete; ;
            model.UploadConfigComplete += UpdateMonitoringModel;

            model.NeedToGetValuesMonitoring += GetValuesMonitoring;
        }



        /// <summary>
        /// Метод чтения и разбора монитоируемых сигналов
        /// </summary>
        private void GetValuesMonitoring()
        {
            // The first pass gathers ranges only for the flexible-logic and extension-module
            // entries and applies results with UpdateValuesInMonitoring. The second pass handles
            // every other device and applies results with UpdateValuesInMonitoringDevice.
            List<SignalsToRead> listFunc = [];
            foreach (MonitoringDevice item in MonitoringDeviceList)
            {
                // Only entries whose IsNotExpanded flag is true are polled;
                // UpdateVisibleChildMonitoring sets that flag on every entry at once.
                if (item.IsNotExpanded)
                {
                    // Matching is by the exact display names assigned in UpdateMonitoringModel. If
                    // a literal changes in one place and not the other, that entry falls into the
                    // default branch here and is read by the second pass through GetSignalsDevice
                    // instead.
                    switch (item.NameDevice)
                    {
                        case "Гибкая логика":
                            listFunc.AddRange(GetSignalsFLogic(item));
                            break;
                        case "Дополнительный модуль":
                            listFunc.AddRange(GetSignalsExtensionModule(item));
                            break;
                        default:
                            break;
                    }
                }
            }

            // No request is made when no selected entry produced a range.
            if (listFunc.Count > 0)
            {
                // All ranges of the pass go out in one call. Values are applied only when the call
                // returns NO_ERROR, so any failure leaves every range of this pass without an
                // update.
                MB_ErrorCodes err = model.MMHibiscus.GetStateSignalsFromDevices(listFunc, model.version_Func0x6F);
                if (err == MB_ErrorCodes.NO_ERROR)
                {
                    foreach (SignalsToRead _func in listFunc)
                    {
                        _func.UpdateValuesInMonitoring();
                    }
                }
                else
                {
                    // A failure inside the logger is swallowed so that it cannot stop the second
                    // pass from running.
                    try
                    {
                        model.Logger.Error(MB_ErrorCodesExtensions.ToString(err));
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            // The same list is reused for the second pass, so it is cleared here to keep
            // first-pass ranges from being read and applied again.
            listFunc.Clear();

            foreach (MonitoringDevice item in MonitoringDeviceList)
            {
                if (item.IsNotExpanded)
                {
                    switch (item.NameDevice)
                    {
                        case "Гибкая логика":
                            break;
                        case "Дополнительный модуль":
                            break;
                        default:
                            // Every entry other than the two special names is read here;
                            // UpdateMonitoringModel builds these from the Modbus and IEC 101
                            // client devices.
                            listFunc.AddRange(GetSignalsDevice(item));
                            break;
                    }
                }
            }

            if (listFunc.Count > 0)
            {
                // Same all-or-nothing handling as the first pass, but results are written back
                // through the device-specific update method.
                MB_ErrorCodes err = model.MMHibiscus.GetStateSignalsFromDevices(listFunc, model.version_Func0x6F);
                if (err == MB_ErrorCodes.NO_ERROR)
                {
                    foreach (SignalsToRead _func in listFunc)
                    {
                        _func.UpdateValuesInMonitoringDevice();
                    }
                }
                else
                {
                    try
                    {
                        model.Logger.Error(MB_ErrorCodesExtensions.ToString(err));
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Универсальный генератор диапазонов с объединением смежных адресов.
        /// Сортирует по адресу, объединяет смежные сигналы в диапазон (не более maxBlockLength),
        /// создает и инициализирует ValueAndTypeSignal для каждого сигнала.
        /// </summary>
        /// <typeparam name="T">Тип сигнала</typeparam>
        /// <param name="items">Коллекция сигналов</param>
        /// <param name="getId">Функция получения ID сигнала</param>
        /// <param name="typeRange">Тип диапазона</param>
        /// <param name="monitoringDevice">Устройство мониторинга</param>
        /// <param name="initValue">Функция инициализации ValueAndTypeSignal</param>
        /// <param name="maxBlockLength">Макс. размер блока</param>
        private static IEnumerable<SignalsToRead> BuildRangesGeneric<T>(
            IEnumerable<T> items,
            Func<T, uint> getId,
            ushort typeRange,
            MonitoringDevice monitoringDevice,
            Func<T, ValueAndTypeSignal> initValue,
            int maxBlockLength = int.MaxValue)
        {
            // Ranges need ascending addresses, and the address is the high 16 bits of the id.
            // OrderBy is stable, so signals that share an address keep their input order.
            var sorted = items.OrderBy(x => (ushort)((getId(x) >> 16) & 0xFFFF)).ToList();
            var results = new List<SignalsToRead>();

            // Empty input yields an empty list rather than a range with a zero count.
            if (sorted.Count == 0)
                return results;

            SignalsToRead current = null;
            // lastAddr and first only matter once a range exists; first is cleared after the first
            // signal, so the gap test never applies to it.
            ushort lastAddr = 0xFFFF;
            bool first = true;

            foreach (var item in sorted)
            {
                uint id = getId(item);
                ushort addr = (ushort)((id >> 16) & 0xFFFF);

                // Новый диапазон: первый адрес, разрыв или переполнение блока
                if (current == null ||
                    (!first && addr != (ushort)(lastAddr + 1)) ||
                    current.SignalValueAndTypeList.Count >= maxBlockLength)
                {
                    // This closes the previous range, whose count is the number of signals added
                    // to it. Example: addresses 5, 6, 7, 10 give (first 5, count 3) and (first 10,
                    // count 1). With maxBlockLength 2 they give (5, 2), (7, 1) and (10, 1). A
                    // repeated address also opens a new range, since 5 is not 5 + 1.
                    if (current != null)
                        current.ValueCount = (ushort)current.SignalValueAndTypeList.Count;

                    // Each new range is added to results at once and then filled by reference as
                    // later signals arrive.
                    current = new SignalsToRead
                    {
                        TypeRange = typeRange,
                        ValueFirst = addr,
                        monitoringDevice = monitoringDevice
                    };
                    results.Add(current);
                }

                // The caller's factory sets the data type, and the full 32-bit id, not just the
                // address, is then stored on every value.
                var valueAndType = initValue(item);
                valueAndType.IdSignal = id;
                current.SignalValueAndTypeList.Add(valueAndType);

                lastAddr = addr;
                first = false;
            }

            // The last range has no successor to close it, so its count is set here.
            if (current != null)
                current.ValueCount = (ushort)current.SignalValueAndTypeList.Count;

            return results;
        }


        /// <summary> Получает адрес сигнала из id: (id >> 16) & 0xFFFF </summary>
        private static ushort GetAddr(uint id) => (ushort)((id >> 16) & 0xFFFF);

        /// <summary> Определяет тип данных ТУ по ZZ: 22->3, 23->2, 24->6 </summary>
        private static int GetTuMonitoringTypeDataByZz(uint id) => ((id & 0xFF)) switch
        {
            22 => 3,
            23 => 2,
            24 => 6,
            _ => 0
        };

        /// <summary>
        /// Data type for a Modbus control element. Low byte 22 with CodeDataType 1 gives 1;
        /// otherwise the low-byte table applies. For example, low byte 22 with CodeDataType 0 gives
        /// 3, and an unlisted low byte gives 0.
        /// </summary>
        private static int GetTuMonitoringTypeData(Configuration.Sections.TUElement tu)
        {
            if ((byte)(tu.SignalIdentifiers & 0xFF) == 22 && tu.CodeDataType == 1)
                return 1;
            return GetTuMonitoringTypeDataByZz(tu.SignalIdentifiers);
        }

        /// <summary>
        /// Only elements whose id low byte is 21 get the two-bit view; all others get None.
        /// </summary>
        private static TypeStringView GetTuMonitoringStringView(Configuration.Sections.TUElement tu)
        {
            if ((byte)(tu.SignalIdentifiers & 0xFF) != 21)
                return TypeStringView.None;
            return TypeStringView.Bit_2;
        }

        /// <summary>
        /// IEC 101 counterpart: command type 4 forces data type 1; otherwise the type comes from
        /// the low byte of SignalId, as in the Modbus case.
        /// </summary>
        private static int GetTuMonitoringTypeData(Configuration.Sections.ElementTUData tu)
        {
            if (tu.AsduCommandType == 4)
                return 1;
            return GetTuMonitoringTypeDataByZz(tu.SignalId);
        }

        /// <summary>
        /// Here the two-bit view follows the element's IsDoubleBitTU flag rather than its id.
        /// </summary>
        private static TypeStringView GetTuMonitoringStringView(Configuration.Sections.ElementTUData tu)
        {
            return tu.IsDoubleBitTU ? TypeStringView.Bit_2 : TypeStringView.None;
        }


        /// <summary>
        /// Метод чтения и разбора монитоируемых сигналов для Гибкой Логики
        /// </summary>
        /// <returns></returns>
        public List<SignalsToRead> GetSignalsFLogic(MonitoringDevice monitoringDevice)
        {
            // Range type codes 0x8000 to 0x8004 separate the flexible-logic groups. Outputs are
            // taken whole, while telecontrol inputs are split by the low 16 bits of their id.
            List<SignalsToRead> results = [];

            // The ! operator has no runtime effect; a null FLByteCode still throws on this access.
            if (FLByteCode!.DiscreteOutputSignalProps.Count > 0)

                results.AddRange(BuildRangesGeneric(
                FLByteCode!.DiscreteOutputSignalProps,
                         d => d.Id, 0x8000, monitoringDevice, d => new ValueAndTypeSignal()));

            // Analog outputs are requested with TypeData 6, the same code UpdateMonitoringModel
            // gives them for display.
            if (FLByteCode.AnalogOutputSignalProps.Count > 0)
                results.AddRange(BuildRangesGeneric(
                    FLByteCode.AnalogOutputSignalProps,
                    a => a.Id, 0x8001, monitoringDevice, a => new ValueAndTypeSignal { TypeData = 6 }));


            // Telecontrol inputs whose low 16 bits are not 0x8002, 0x8003 or 0x8004 are never
            // read. Each group is cut into its own ranges by the high-16-bit address.
            var listFl_tc = FLByteCode.TeleControlInputSignalProps.Where(p => (p.Id & 0xFFFF) == 0x8002).ToList();
            if (listFl_tc.Count > 0)
                results.AddRange(BuildRangesGeneric(listFl_tc, p => p.Id, 0x8002, monitoringDevice, p => new ValueAndTypeSignal()));

            var listFl_ti32 = FLByteCode.TeleControlInputSignalProps.Where(p => (p.Id & 0xFFFF) == 0x8003).ToList();
            // TypeData 3 here and 6 below mirror the data types chosen for 0x8003 and 0x8004 in
            // UpdateMonitoringModel.
            if (listFl_ti32.Count > 0)
                results.AddRange(BuildRangesGeneric(listFl_ti32, p => p.Id, 0x8003, monitoringDevice, p => new ValueAndTypeSignal { TypeData = 3 }));

            var listFl_ti_float = FLByteCode.TeleControlInputSignalProps.Where(p => (p.Id & 0xFFFF) == 0x8004).ToList();
            if (listFl_ti_float.Count > 0)
                results.AddRange(BuildRangesGeneric(listFl_ti_float, p => p.Id, 0x8004, monitoringDevice, p => new ValueAndTypeSignal { TypeData = 6 }));

            return results;
        }

        /// <summary>
        /// Метод чтения и разбора монитоируемых сигналов telesignal
        /// </summary>
        /// <param name="monitoringDevice"></param>
        /// <returns></returns>
        public List<SignalsToRead> GetSignalsDevice(MonitoringDevice monitoringDevice)
        {
            // Elements are grouped by the low byte of their id, which also serves as the range
            // type code. Each group is cut into contiguous ranges separately, so two groups may
            // cover the same addresses.
            List<SignalsToRead> results = [];

            var tm = monitoringDevice.ElementTeleMonitoringList;
            // Ids whose low byte falls outside 0x11 to 0x18 match none of these filters and are
            // never requested.
            var ts = tm.Where(e => (e.Id & 0xFF) == 0x11).ToList();
            var ts_32bits = tm.Where(e => (e.Id & 0xFF) == 0x12).ToList();
            var ts2 = tm.Where(e => (e.Id & 0xFF) == 0x14).ToList();
            var ti32 = tm.Where(e => (e.Id & 0xFF) == 0x13).ToList();
            var tius = tm.Where(e => (e.Id & 0xFF) == 0x15).ToList();
            var tius_float_tu = tm.Where(e => (e.Id & 0xFF) == 0x16).ToList();
            var tius_int_tu = tm.Where(e => (e.Id & 0xFF) == 0x17).ToList();
            var tius_uint_tu = tm.Where(e => (e.Id & 0xFF) == 0x18).ToList();


            // Each value's type is copied from its element and its IEC 101 flag from the owning
            // device, so all ranges of one device carry the same flag.
            if (ts.Count > 0)
                results.AddRange(BuildRangesGeneric(ts, e => e.Id, 0x11, monitoringDevice,
                    e => new ValueAndTypeSignal { TypeData = e.TypeDataTI, IsIec101Signal = monitoringDevice.Is101Device }));

            if (ti32.Count > 0)
                results.AddRange(BuildRangesGeneric(ti32, e => e.Id, 0x13, monitoringDevice,
                    e => new ValueAndTypeSignal { TypeData = e.TypeDataTI, IsIec101Signal = monitoringDevice.Is101Device }));

            if (tius.Count > 0)
                results.AddRange(BuildRangesGeneric(tius, e => e.Id, 0x15, monitoringDevice,
                    e => new ValueAndTypeSignal { TypeData = e.TypeDataTI, IsIec101Signal = monitoringDevice.Is101Device }));



            if (tius_float_tu.Count > 0)
                results.AddRange(BuildRangesGeneric(tius_float_tu, e => e.Id, 0x16, monitoringDevice,
                    e => new ValueAndTypeSignal { TypeData = e.TypeDataTI, IsIec101Signal = monitoringDevice.Is101Device }));

            if (tius_int_tu.Count > 0)
                results.AddRange(BuildRangesGeneric(tius_int_tu, e => e.Id, 0x17, monitoringDevice,
                    e => new ValueAndTypeSignal { TypeData = e.TypeDataTI, IsIec101Signal = monitoringDevice.Is101Device }));

            if (tius_uint_tu.Count > 0)
                results.AddRange(BuildRangesGeneric(tius_uint_tu, e => e.Id, 0x18, monitoringDevice,
                    e => new ValueAndTypeSignal { TypeData = e.TypeDataTI, IsIec101Signal = monitoringDevice.Is101Device }));



            // Two-bit and 32-bit telesignal ranges are appended last; this order of appends is the
            // order of ranges in the request.
            if (ts2.Count > 0)
                results.AddRange(BuildRangesGeneric(ts2, e => e.Id, 0x14, monitoringDevice,
                    e => new ValueAndTypeSignal { TypeData = e.TypeDataTI, IsIec101Signal = monitoringDevice.Is101Device }));

            if (ts_32bits.Count > 0)
                results.AddRange(BuildRangesGeneric(ts_32bits, e => e.Id, 0x12, monitoringDevice,
                    e => new ValueAndTypeSignal { TypeData = e.TypeDataTI, IsIec101Signal = monitoringDevice.Is101Device }));

            return results;
        }

        /// <summary>
        /// Метод чтения и разбора монитоируемых сигналов для Доп модуля
        /// </summary>
        /// <param name="monitoringDevice"></param>
        /// <returns></returns>
        public List<SignalsToRead> GetSignalsExtensionModule(MonitoringDevice monitoringDevice)
        {
            // Unlike the other builders, each non-empty group becomes exactly one range, with no
            // sorting or gap check. The start is the address of the group's first listed element
            // and the count is the group size. Example: inputs at 4, 5, 6 give first 4, count 3.
            // Values here carry no IdSignal.
            var results = new List<SignalsToRead>();

            // The guard reads the section's Count, while the start address and the values come
            // from the DInputs list.
            if (DInpExt1.Count > 0)
            {
                var signalToRead = new SignalsToRead();
                signalToRead.TypeRange = 1;
                signalToRead.ValueFirst = (ushort)((DInpExt1.DInputs[0].Id >> 16) & 0xFFFF);
                signalToRead.ValueCount = (ushort)((DInpExt1.DInputs.Count));
                signalToRead.monitoringDevice = monitoringDevice;
                foreach (var _DI in DInpExt1.DInputs)
                {
                    signalToRead.SignalValueAndTypeList.Add(new ValueAndTypeSignal());
                }
                results.Add(signalToRead);
            }

            if (DOutExt1.Count > 0)
            {
                var signalToRead = new SignalsToRead();
                // Outputs take their address from SelfId rather than Id.
                signalToRead.TypeRange = 2;
                signalToRead.ValueFirst = (ushort)((DOutExt1.DOutputs[0].SelfId >> 16) & 0xFFFF);
                signalToRead.ValueCount = (ushort)((DOutExt1.DOutputs.Count));
                signalToRead.monitoringDevice = monitoringDevice;
                foreach (var _DO in DOutExt1.DOutputs)
                {
                    signalToRead.SignalValueAndTypeList.Add(new ValueAndTypeSignal());
                }
                results.Add(signalToRead);
            }

            if (AInpExt1.Count > 0)
            {
                var signalToRead = new SignalsToRead();
                // Range types are 1 for digital inputs, 2 for digital outputs, 7 for analog inputs
                // and 8 for analog outputs; the analog values are created with TypeData 6.
                signalToRead.TypeRange = 7;
                signalToRead.ValueFirst = (ushort)((AInpExt1.AInputs[0].Id >> 16) & 0xFFFF);
                signalToRead.ValueCount = (ushort)((AInpExt1.AInputs.Count));
                signalToRead.monitoringDevice = monitoringDevice;
                foreach (var _AI in AInpExt1.AInputs)
                {
                    signalToRead.SignalValueAndTypeList.Add(new ValueAndTypeSignal { TypeData = 6 });
                }
                results.Add(signalToRead);
            }

            if (AOutExt1.Count > 0)
            {
                var signalToRead = new SignalsToRead();
                signalToRead.TypeRange = 8;
                signalToRead.ValueFirst = (ushort)((AOutExt1.AOutputs[0].SelfId >> 16) & 0xFFFF);
                signalToRead.ValueCount = (ushort)((AOutExt1.AOutputs.Count));
                signalToRead.monitoringDevice = monitoringDevice;
                foreach (var _AI in AOutExt1.AOutputs)
                {
                    signalToRead.SignalValueAndTypeList.Add(new ValueAndTypeSignal { TypeData = 6 });
                }
                results.Add(signalToRead);
            }

            return results;
        }

        /// <summary>
        /// Метод для разрешения перечитки монитоируемых сигналов
        /// </summary>
        private void Model_ParseConfigComplete()
        {
            // A freshly parsed configuration is handled exactly like an uploaded one: the whole
            // monitoring list is rebuilt.
            UpdateMonitoringModel();
        }


        /// <summary>
        /// Метод для изменения свойства всех раскрытий  devices для мониторинга сигналов в элементах UI
        /// </summary>

        public void UpdateVisibleChildMonitoring(bool? isExpanded)
        {
            // A null argument counts as false. Because GetValuesMonitoring polls only entries with
            // this flag true, this call switches polling for all entries together.
            foreach (var item in MonitoringDeviceList)
            {
                item.IsNotExpanded = isExpanded.GetValueOrDefault();
            }
        }

        /// <summary>
        /// Метод разбора сигналов для мониторинга
        /// </summary>
        private ElementTeleMonitoring CreateMon(
    uint id, string name,
    Dictionary<uint, Configuration.Sections.CardDataElement> modbusMap,
    Dictionary<uint, Configuration.Sections.CardDataElementIec> iec0Map,
    Dictionary<uint, Configuration.Sections.CardDataElementIec> iec1Map = null,
    int typeDataTI = 0,
    bool isModusSignal = false,
    TypeStringView typeStringView = TypeStringView.None)
        {
            // Each map is searched independently. A null map or a missing id leaves that address
            // 0, so 0 is also what an unmapped signal shows. Example: an id found only in the
            // Modbus map gets its ModbusStartAddress and 0 for both IEC server addresses.
            Configuration.Sections.CardDataElement modbus = null;
            Configuration.Sections.CardDataElementIec iec0 = null;
            Configuration.Sections.CardDataElementIec iec1 = null;
            modbusMap?.TryGetValue(id, out modbus);
            iec0Map?.TryGetValue(id, out iec0);
            iec1Map?.TryGetValue(id, out iec1);
            // typeDataTI is narrowed to a byte here, so only values from 0 to 255 keep their
            // value.
            return new ElementTeleMonitoring
            {
                Name = name,
                Id = id,
                AddressModbus = (uint)(modbus?.ModbusStartAddress ?? 0),
                AddressIecServ1 = iec0?.ElementAddress ?? 0,
                AddressIecServ2 = iec1?.ElementAddress ?? 0,
                TypeDataTI = (byte)typeDataTI,
                IsModbusSignal = isModusSignal,
                TypeStringView = typeStringView,
            };
        }




        /// <summary>
        /// Метод для обновления мониторинговой модели данных
        /// </summary>
        private void UpdateMonitoringModel()
        {
            // Clearing and refilling happen between SuspendNotifications and ResumeNotifications,
            // which must stay paired for the collection to report the rebuilt contents.
            MonitoringDeviceList.SuspendNotifications();
            MonitoringDeviceList.Clear();

            // These map signal ids to the Modbus server's card entries. ToDictionary throws if two
            // entries share a UniqueSignalIdentifier, which aborts the rebuild.
            var tsById = ModbusSvr.CardData.TSList.ToDictionary(e => e.UniqueSignalIdentifier);
            var tiById = ModbusSvr.CardData.TIList.ToDictionary(e => e.UniqueSignalIdentifier);
            var tuById = ModbusSvr.CardData.TUList.ToDictionary(e => e.UniqueSignalIdentifier);

            Dictionary<uint, Configuration.Sections.CardDataElementIec> iec0Ts = null, iec0Ti = null, iec0Tu = null;
            // The first IEC 101 server's maps exist whenever at least one server is configured.
            // The second server's maps exist only when the list holds exactly two; with any other
            // count, its addresses stay 0.
            if (Iec101Svr.ServerIec101List.Count > 0)
            {
                iec0Ts = Iec101Svr.ServerIec101List[0].TSGroup.ToDictionary(e => e.UniqueSignalIdentifier);
                iec0Ti = Iec101Svr.ServerIec101List[0].TIGroup.ToDictionary(e => e.UniqueSignalIdentifier);
                iec0Tu = Iec101Svr.ServerIec101List[0].TUGroup.ToDictionary(e => e.UniqueSignalIdentifier);
            }

            Dictionary<uint, Configuration.Sections.CardDataElementIec> iec1Ts = null, iec1Ti = null, iec1Tu = null;
            if (Iec101Svr.ServerIec101List.Count == 2)
            {
                iec1Ts = Iec101Svr.ServerIec101List[1].TSGroup.ToDictionary(e => e.UniqueSignalIdentifier);
                iec1Ti = Iec101Svr.ServerIec101List[1].TIGroup.ToDictionary(e => e.UniqueSignalIdentifier);
                iec1Tu = Iec101Svr.ServerIec101List[1].TUGroup.ToDictionary(e => e.UniqueSignalIdentifier);
            }


            // Гибкая Логика
            if (FLByteCode.DiscreteOutputSignalProps.Count > 0 ||
                FLByteCode.AnalogOutputSignalProps.Count > 0 ||
                FLByteCode.TeleControlInputSignalProps.Count > 0)
            {
                // The display name is matched literally in GetValuesMonitoring to route this entry
                // to GetSignalsFLogic.
                var flDev = new MonitoringDevice { NameDevice = "Гибкая логика" };

                // Discrete outputs resolve addresses through the TS maps; analog outputs use the
                // TI maps with data type 6.
                foreach (var signal in FLByteCode.DiscreteOutputSignalProps)
                    flDev.ElementTeleMonitoringList.Add(CreateMon(signal.Id,
                        $"FLDO{signal.OutputOrder} - {signal.Name}", tsById, iec0Ts, iec1Ts));

                foreach (var signal in FLByteCode.AnalogOutputSignalProps)
                    flDev.ElementTeleMonitoringList.Add(CreateMon(signal.Id,
                        $"FLAO{signal.OutputOrder} - {signal.Name}", tiById, iec0Ti, iec1Ti, typeDataTI: 6));

                // Telecontrol inputs use the TU maps. The data type follows the id's low 16 bits:
                // 0x8003 gives 3, 0x8004 gives 6 and anything else gives 0. The string view stays
                // None for all of them.
                foreach (var signal in FLByteCode.TeleControlInputSignalProps)
                {
                    int tiType = 0;
                    TypeStringView sv = TypeStringView.None;
                    switch (signal.Id & 0xFFFF)
                    {
                        case 0x8003: tiType = 3; break;  // int
                        case 0x8004: tiType = 6; break;  // float
                    }
                    flDev.ElementTeleMonitoringList.Add(CreateMon(signal.Id,
                        $"FLTC{signal.ListOrder} - {signal.Name}", tuById, iec0Tu, iec1Tu, typeDataTI: tiType, typeStringView: sv));
                }

                MonitoringDeviceList.Add(flDev);
            }

            // Доп модуль
            if (DevInfo.ExtModule == 1)
            {
                // Added only when DevInfo.ExtModule is 1. Its name routes it to
                // GetSignalsExtensionModule, which reads the sections directly rather than this
                // entry's element list.
                var dev = new MonitoringDevice { NameDevice = "Дополнительный модуль" };

                foreach (var item in DInpExt1.DInputs)
                    dev.ElementTeleMonitoringList.Add(CreateMon(item.Id,
                        $"DI{item.Number} - {item.Name}", tsById, iec0Ts, iec1Ts, isModusSignal: true));

                // Outputs are identified by SelfId, matching GetSignalsExtensionModule, and
                // digital outputs look up the TS maps just as inputs do.
                foreach (var item in DOutExt1.DOutputs)
                    dev.ElementTeleMonitoringList.Add(CreateMon(item.SelfId,
                        $"DO{item.Number} - {item.Name}", tsById, iec0Ts, iec1Ts, isModusSignal: true));

                foreach (var item in AInpExt1.AInputs)
                    dev.ElementTeleMonitoringList.Add(CreateMon(item.Id,
                        $"AI{item.Number} - {item.Name}", tiById, iec0Ti, iec1Ti, typeDataTI: 6, isModusSignal: true));

                foreach (var item in AOutExt1.AOutputs)
                    dev.ElementTeleMonitoringList.Add(CreateMon(item.SelfId,
                        $"AO{item.Number} - {item.Name}", tiById, iec0Ti, iec1Ti, typeDataTI: 6, isModusSignal: true));

                MonitoringDeviceList.Add(dev);
            }

            // Устройства Modbus
            foreach (var cst in ModbusCli.ClientModbusList)
            {
                // One entry is created for each configured device of every Modbus client, named by
                // its DeviceName.
                foreach (var dt in cst.DeviceClientList)
                {
                    var el = new MonitoringDevice
                    {
                        NameDevice = dt.SettingsDevice.DeviceName,
                        DeviceId = dt.SettingsDevice.DeviceID
                    };

                    // Card elements of other kinds are skipped. TS2 elements are resolved through
                    // the TI maps, and TU elements take their type and view from the helpers
                    // above.
                    foreach (var item in dt.CardData.ElementCardDataList)
                    {
                        if (item is Configuration.Sections.TSElement ts)
                        {
                            foreach (var element in ts.TeleElements)
                                el.ElementTeleMonitoringList.Add(CreateMon(
                                    element.SignalIdentifier,
                                    $"ТС: {element.Address} - {element.IdentifiersName}",
                                    tsById, iec0Ts, iec1Ts, isModusSignal: true));
                        }
                        else if (item is Configuration.Sections.TIElement ti)
                        {
                            foreach (var element in ti.TeleElements)
                                el.ElementTeleMonitoringList.Add(CreateMon(
                                    element.SignalIdentifier,
                                    $"ТИ: {element.Address} (0x{element.Address:X2}) - {element.IdentifiersName}",
                                    tiById, iec0Ti, iec1Ti, typeDataTI: ti.CodeDataType, isModusSignal: true));
                        }
                        else if (item is Configuration.Sections.TS2Element ts2)
                        {
                            el.ElementTeleMonitoringList.Add(CreateMon(
                                ts2.SignalIdentifiers,
                                $"ТС2: {ts2.Address0}:{ts2.Address1} - {ts2.IdentifiersNames}",
                                tiById, iec0Ti, iec1Ti, typeDataTI: 0, isModusSignal: true, typeStringView: TypeStringView.Bit_2));
                        }
                        else if (item is Configuration.Sections.TUElement tu)
                        {
                            el.ElementTeleMonitoringList.Add(CreateMon(
                                tu.SignalIdentifiers,
                                $"ТУ: {tu.StartAddress} (0x{tu.StartAddress:X2}) - {tu.IdentifiersNames}",
                                tuById, iec0Tu, iec1Tu, typeDataTI: GetTuMonitoringTypeData(tu), isModusSignal: true,
                                typeStringView: GetTuMonitoringStringView(tu)));
                        }
                    }

                    // Reorders by the id's low byte: 0x11 first, then 0x14, then 0x12, then
                    // everything else. OrderBy is stable, so the original order holds within each
                    // group. The list is cleared and refilled because it is modified in place.
                    var sorted = el.ElementTeleMonitoringList
                        .OrderBy(x => (x.Id & 0xFF) == 0x11 ? 1 : (x.Id & 0xFF) == 0x14 ? 2 : (x.Id & 0xFF) == 0x12 ? 3 : 4)
                        .ToList();
                    el.ElementTeleMonitoringList.Clear();
                    el.ElementTeleMonitoringList.AddRange(sorted);

                    MonitoringDeviceList.Add(el);
                }
            }

            // Устройства IEC101
            foreach (var css in Iec101Cli.ClientIec101s)
            {
                // IEC 101 entries set Is101Device, which GetSignalsDevice copies into every value
                // as IsIec101Signal. Unlike Modbus entries, their elements are not reordered, and
                // IsModbusSignal stays false.
                foreach (var dt in css.DeviceClients)
                {
                    var el = new MonitoringDevice
                    {
                        NameDevice = dt.DeviceSettings101.DeviceName,
                        DeviceId = dt.DeviceSettings101.DeviceId,
                        Is101Device = true,
                    };

                    foreach (var item in dt.CardDataElements)
                    {
                        if (item is Configuration.Sections.ElementTSData iecTs)
                        {
                            // Telesignal groups with ASDU type 1 go to the TS maps. Type 2 is
                            // shown as two-bit and resolved through the TI maps. Any other type
                            // adds nothing.
                            if (iecTs.TypeASDU == 1)
                            {
                                foreach (var elements in iecTs.TeleElements)
                                    el.ElementTeleMonitoringList.Add(CreateMon(
                                        elements.SignalIdentifier,
                                        $"ТС: {elements.Address} - {elements.IdentifiersName}",
                                        tsById, iec0Ts, iec1Ts));
                            }
                            else if (iecTs.TypeASDU == 2)
                            {
                                foreach (var elements in iecTs.TeleElements)
                                    el.ElementTeleMonitoringList.Add(CreateMon(
                                        elements.SignalIdentifier,
                                        $"ТС2: {elements.Address} - {elements.IdentifiersName}",
                                        tiById, iec0Ti, iec1Ti, typeStringView: TypeStringView.Bit_2));
                            }
                            continue;
                        }

                        if (item is Configuration.Sections.ElementTIData iecTi)
                        {
                            // ASDU type 3 gives data type 2 with a 32-bit view, 4 gives 6, 6 gives
                            // 3, and any other type falls back to 6.
                            int tiType = 6; TypeStringView sv = TypeStringView.None;
                            switch (iecTi.TypeASDU)
                            {
                                case 3: tiType = 2; sv = TypeStringView.Bit_32; break;
                                case 4: tiType = 6; break;
                                case 6: tiType = 3; break;
                            }
                            foreach (var elements in iecTi.TeleElements)
                            {
                                el.ElementTeleMonitoringList.Add(CreateMon(
                                    elements.SignalIdentifier,
                                    $"ТИ: {elements.Address} - {elements.IdentifiersName}",
                                    tiById, iec0Ti, iec1Ti, typeDataTI: tiType, typeStringView: sv));
                            }
                            continue;
                        }

                        if (item is Configuration.Sections.ElementTUData iecTu)
                        {
                            // A control element contributes a single entry, typed by the
                            // ElementTUData helpers.
                            el.ElementTeleMonitoringList.Add(CreateMon(
                                iecTu.SignalId,
                                $"ТУ: {iecTu.Address} - {iecTu.Name}",
                                tuById, iec0Tu, iec1Tu,
                                typeDataTI: GetTuMonitoringTypeData(iecTu),
                                typeStringView: GetTuMonitoringStringView(iecTu)));
                        }
                    }

                    MonitoringDeviceList.Add(el);
                }
            }

            // Pairs with SuspendNotifications at the start of the rebuild.
            MonitoringDeviceList.ResumeNotifications();
        }


    }
}
