/*
 * Base entry for one configured device. It exposes the shared `DeviceModel`, a change-notified
 * checkbox flag and identity properties that subclasses override, and in the base it leaves both
 * card-data commands unassigned and both update methods empty. `CollectSignalIdsExcept` walks
 * every Modbus and IEC-101 client device in that model and gathers their non-zero signal
 * identifiers, skipping one device of each protocol. A subclass's `UpdateSignalIdentifiers` starts
 * from that set and uses `KeepSignalId` to keep or reject each of its own identifiers.
 */
using Configuration.Sections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace ELRITOR.Model.HibiscusModels
{
    /// <summary>
    /// Главная модель устройства (корневой класс)
    /// </summary>
    public class ConfigurationDeviceMain : Notifier
    {
        /// <summary>
        /// Главная модель
        /// </summary>
        public DeviceModel model { get { return DeviceModel.GetInstans(); } }

        private bool isChecked;

        /// <summary>
        /// Properties keep their initializers here: `IsEnabled` starts true, `DeviceDescriptions`
        /// empty and `IsChecked` false.
        /// </summary>
        public ConfigurationDeviceMain() { }

        /// <summary>
        /// Доступность элемента
        /// </summary>
        public bool IsEnabled { get; set; } = true;

        /// <summary>
        /// Отмечен ли элемент в списке чекбоксов
        /// </summary>
        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                // The notification fires on every assignment, including one that stores the same
                // value again.
                isChecked = value;
                NotifyPropertyChanged("IsChecked");
            }
        }


        /// <summary>
        /// Список типов устройств
        /// </summary>
        public ObservableCollection<string> DeviceDescriptions { get; set; } = new ObservableCollection<string>();

        /// <summary>
        /// время синхронизации устройства
        /// </summary>
        public string[] SyncTimeCode { get; set; } = { "Синхронизация времени отключена", "Алтей", "Алтей-01", "Лютик", "Лютик-Плюс", "БЗП-01",
            "БЗП-02", "БЗП-03", "Лайм-Плюс", "Геум-И", "Геум-К", "LAUREL", "Ирис-96", "Ирис-120", "Ирис-О", "ИРИС-О2", "Ирис-DIN", "Кактус", "Мелисса",
            "Мелисса 2.0", "Репей" };

        /// <summary>
        /// Объект защиты
        /// </summary>
        public virtual string ObjectName { get; }

        /// <summary>
        /// Наименование устройства с ЕСУ ТС
        /// </summary>
        public virtual string DeviceName { get; }

        /// <summary>
        /// Адрес устройства
        /// </summary>
        public virtual ushort DeviceAddress { get; }

        /// <summary>
        /// Номер порта
        /// </summary>
        public virtual byte PortNum { get; }

        #region Команды ПКМ для карты памяти

        /// <summary>
        /// Both card-data commands stay null in the base; `ConfigurationDeviceModbus` assigns them
        /// in each of its constructors.
        /// </summary>
        public ICommand ClearCardDataCommand { get; set; }

        public ICommand ExportCardDataCommand { get; set; }

        #endregion

        #region Команды идентификаторов сигналов

        /// <summary>
        /// Перенумерация идентификаторов сигналов данного устройства
        /// с учётом занятых другими устройствами.
        /// </summary>
        public virtual void UpdateSignalIdentifiers()
        {
        }

        /// <summary>
        /// Оставляет непустой идентификатор, если он ещё не занят;
        /// при этом записывает его в <paramref name="taken"/>.
        /// </summary>
        protected static bool KeepSignalId(uint id, HashSet<uint> taken)
        {
            // Zero is never kept and never enters the set, because `&&` stops before `Add`. For
            // example, with an empty set, 12 returns true and is added, a second 12 returns false
            // because `HashSet.Add` rejects duplicates, and 0 returns false.
            return id != 0 && taken.Add(id);
        }

        /// <summary>
        /// Множество занятых идентификаторов у всех клиентов, кроме указанных.
        /// </summary>
        protected HashSet<uint> CollectSignalIdsExcept(DeviceClient exceptModbus, DeviceClient101 exceptIec)
        {
            // Starts empty and ends with the union of the non-zero identifiers of all devices
            // except the two excluded ones; the caller owns it and may keep adding to it.
            var taken = new HashSet<uint>();
            // A null Modbus section contributes nothing, and neither does a null IEC-101 section
            // below.
            if (model.ModbusCli != null)
            {
                foreach (ClientModbus client in model.ModbusCli.ClientModbusList)
                {
                    foreach (DeviceClient dev in client.DeviceClientList)
                    {
                        // The device being renumbered is skipped so that its own current
                        // identifiers do not look taken by another device; a caller with nothing
                        // to exclude for a protocol passes null.
                        if (dev == exceptModbus)
                            continue;
                        foreach (ICardDataElement cardDataElement in dev.CardData.ElementCardDataList)
                        {
                            // TS and TI elements carry one identifier per item, while TU and TS2
                            // elements carry a single identifier each; any other element kind adds
                            // nothing.
                            if (cardDataElement is TSElement tsElement)
                            {
                                foreach (TeleElementSignal tsItem in tsElement.TeleElements)
                                {
                                    // Zero marks an item without an identifier, so it is left out
                                    // here, matching `KeepSignalId`.
                                    if (tsItem.SignalIdentifier != 0)
                                        taken.Add(tsItem.SignalIdentifier);
                                }
                            }
                            else if (cardDataElement is TIElement tiElement)
                            {
                                foreach (TeleElementI tiItem in tiElement.TeleElements)
                                {
                                    if (tiItem.SignalIdentifier != 0)
                                        taken.Add(tiItem.SignalIdentifier);
                                }
                            }
                            else if (cardDataElement is TUElement tuElement)
                            {
                                if (tuElement.SignalIdentifiers != 0)
                                    taken.Add(tuElement.SignalIdentifiers);
                            }
                            else if (cardDataElement is TS2Element ts2Element && ts2Element.SignalIdentifiers != 0)
                            {
                                taken.Add(ts2Element.SignalIdentifiers);
                            }
                        }
                    }
                }
            }

            // The IEC-101 side repeats the pattern over `CardDataElements`, where the TU element
            // keeps its identifier in `SignalId`.
            if (model.Iec101Cli != null)
            {
                foreach (ClientIec101 client in model.Iec101Cli.ClientIec101s)
                {
                    foreach (DeviceClient101 dev in client.DeviceClients)
                    {
                        if (dev == exceptIec)
                            continue;
                        foreach (ICardDataElement cardDataElement in dev.CardDataElements)
                        {
                            if (cardDataElement is ElementTSData ts)
                            {
                                foreach (TeleElement101 item in ts.TeleElements)
                                {
                                    if (item.SignalIdentifier != 0)
                                        taken.Add(item.SignalIdentifier);
                                }
                            }
                            else if (cardDataElement is ElementTIData ti)
                            {
                                foreach (TeleElement101 item in ti.TeleElements)
                                {
                                    if (item.SignalIdentifier != 0)
                                        taken.Add(item.SignalIdentifier);
                                }
                            }
                            else if (cardDataElement is ElementTUData tu && tu.SignalId != 0)
                            {
                                taken.Add(tu.SignalId);
                            }
                        }
                    }
                }
            }

            // The set is only a snapshot; identifiers assigned later reach it only if the caller
            // adds them.
            return taken;
        }

        #endregion
        /// <summary>
        /// Обновление всего
        /// </summary>
        public virtual void UpdateData()
        {

        }

        /// <summary>
        /// Обновление количества TS TI TU когда TS TU удалился
        /// </summary>
        public virtual void UpdateActualSignalCount()
        {

        }
    }
}
