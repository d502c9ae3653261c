/*
 * Backs the settings screen for the IEC 60870-101/104 servers. It edits the server and group lists
 * held by the device model, and it builds a memory map that pairs each discrete and analog signal
 * of the device configuration with its card data element on server 1 and server 2.
 * UpdateCardDataElements rebuilds that map from the configuration sections whenever the section
 * collection or the server list changes, and the model's parse events detach and reattach those
 * triggers around a reparse. View commands add or remove servers and groups, reset values and
 * assign addresses. The setters for start address, group, offsets and picked signal rerun the
 * address or checkbox passes at once, so they only affect rows already present in MemoryMaps60870.
 */
using Configuration.Sections;
using ELRITOR.Command;
using ELRITOR.Dialogs;
using ELRITOR.Helpers;
using ELRITOR.Model;
using ELRITOR.Model.AdditionalModels;
using ELRITOR.Model.AdditionalModels.SettingsModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

namespace ELRITOR.ModelView.AdditionalModelViews.SettingsModelViews
{
    /// <summary>
    /// Raises change notifications through Notifier. All device data is read through model, while
    /// this class keeps only the memory map, the table rows of Server60870 and the values typed
    /// into the address tools.
    /// </summary>
    public class ModuleSettings60870ModelView : Notifier
    {
        /// <summary>
        /// Fetched anew on each access, so every property below reads the sections the model holds
        /// at that moment, including after a reparse.
        /// </summary>
        public DeviceModel model => DeviceModel.GetInstans();
        #region Параметры
        public ICommand AddDataSetCommand { get; set; }

        /// <summary>
        /// Команда добавления группы 
        /// </summary>
        /// <param name="p">Конфигурация сервера</param>
        private void OnAddDataSetCommandExecuted(object p)
        {
            // Parameters other than a ServerIec104 are ignored. The loop runs CountToAdd times,
            // but each pass adds a group only while the count is below 65, so 65 is the cap. With
            // 63 groups and CountToAdd 5, two groups are added and three passes do nothing; a
            // CountToAdd of zero or less adds none.
            if (p is ServerIec104 serverIec104)
            {
                for (int i = 0; i < CountToAdd; i++)
                {
                    if (serverIec104.ConfigurationGroup.Count < 65)
                    {
                        serverIec104.ConfigurationGroup.Add(new ConfigurationGroup());
                    }                    
                }
            }
        }
        public ICommand DeleteServerCommand { get; set; }

        /// <summary>
        /// Выполняет удаление сервера 
        /// </summary>
        /// <param name="p">Сервер</param>
        private void OnDeleteServerCommandExecuted(object p)
        {
            // Removing from ServerIec104List raises its CollectionChanged, which rebuilds the
            // memory map without the removed server while the constructor's subscription is
            // attached.
            if (p is ServerIec104 serverIec104)
            {
                Iec104Svr0.ServerIec104List.Remove(serverIec104);
            }
        }
        public ICommand DeleteConfigurationGroupCommand { get; set; }

        /// <summary>
        /// Выполняет удаление группы
        /// </summary>
        /// <param name="p">Группа</param>
        private void OnDeleteConfigurationGroupCommandExecuted(object p)
        {
            // The group is looked for in server 1 first, and the list of server 2 is tried only
            // when that Remove returns false.
            if (p is ConfigurationGroup configurationGroup)
            {
                if (!Iec104Svr0.ServerIec104List[0].ConfigurationGroup.Remove(configurationGroup))
                {
                    Iec104Svr0.ServerIec104List[1].ConfigurationGroup.Remove(configurationGroup);
                }
            }
        }
        public ICommand AddServerCommand { get; set; }

        /// <summary>
        /// Выполняет добавление сервера
        /// </summary>
        /// <param name="p"></param>
        private void OnAddServerCommandExecuted(object p)
        {
            // At most two servers exist, and the map and GroupsComboS1/S2 address them by indexes
            // 0 and 1. An added server raises CollectionChanged and so triggers a rebuild of the
            // memory map; a third request only shows the error dialog.
            if (Iec104Svr0.ServerIec104List.Count < 2)
            {
                Iec104Svr0.ServerIec104List.Add(new ServerIec104());
            }
            else
            {
                ErrorModalDialog.ShowErrorMessage("Достигнуто максимальное количество серверов - 2");
            }
        }
        public ICommand ResetToDefaultCommand { get; set; }

        /// <summary>
        /// Выполняет сброс данных сервера до значений по умолчанию
        /// </summary>
        /// <param name="p"></param>
        private void OnResetToDefaultCommandExecuted(object p)
        {
            // Every group of every server is reset first. The card data addresses and offsets are
            // then reset through the same handler ResetToDefaultCardDataCommand uses; that handler
            // does not read its parameter, so null is passed.
            foreach (ServerIec104 server in Iec104Svr0.ServerIec104List)
            {
                foreach (ConfigurationGroup configurationGroup in server.ConfigurationGroup)
                {
                    configurationGroup.ResetToDefaultAll();
                }
            }
            OnResetToDefaultCardDataCommandExecuted(null);
        }
        public ICommand ResetToDefaultCardDataCommand { get; set; }

        /// <summary>
        /// Выполняет сброс карты данных до значений по умолчанию
        /// </summary>
        /// <param name="p"></param>
        private void OnResetToDefaultCardDataCommandExecuted(object p)
        {
            // Addresses start at 10, and each category gets the next multiple of 10 as its base
            // whatever its row count. The first category's rows get 10, 11, 12 and so on, the
            // second's 20, 21 and so on, the fourth's from 40. Both servers get the same address
            // here.
            uint card60870Address = 10;
            foreach (var item in MemoryMaps60870)
            {
                uint step = 0;
                foreach (var item1 in item.MemoryMap60870Inputs)
                {
                    item1.AddressServer1 = step + card60870Address;
                    item1.AddressServer2 = step + card60870Address;
                    step++;
                }
                card60870Address += 10;
            }
            // Each offset setter runs UpdateOffsets, so these three assignments recompute
            // AddressServer2 = AddressServer1 + 0 for every row three times. Since the addresses
            // were just set equal, server 2 stays equal to server 1.
            OffsetTI = 0;
            OffsetTS = 0;
            OffsetTU = 0;
        }
        public ICommand ResetToDefaultDataSetsCommand { get; set; }

        /// <summary>
        /// Выполняет сброс наборов данных до значений по умолчанию
        /// </summary>
        /// <param name="p"></param>
        private void OnResetToDefaultDataSetsCommandExecuted(object p)
        {
            // Only groups of the given server are reset, and only their data sets, unlike
            // ResetToDefaultAll used by the full reset.
            if (p is ServerIec104 serverIec104)
            {
                foreach (ConfigurationGroup configurationGroup in serverIec104.ConfigurationGroup)
                {
                    configurationGroup.ResetToDefaultDataSets();
                }
            }
        }
        public ICommand ClearTableCommand { get; set; }

        /// <summary>
        /// Выопляет очистку таблиц
        /// </summary>
        /// <param name="p">Сервер</param>
        private void OnClearTableCommandExecuted(object p)
        {
            // Resets the transfer settings of each group of the given server; any other parameter
            // does nothing.
            if (p is ServerIec104 serverIec104)
            {
                foreach (ConfigurationGroup configurationGroup in serverIec104.ConfigurationGroup)
                {
                    configurationGroup.ResetToDefaultTransfer();
                }
            }
        }
        /// <summary>
        /// Index into CardDataElementList: 0 selects every row, and 1 to 3 select by element type.
        /// The setter reruns UpdatePickedSignal before notifying, so the checkboxes already match
        /// when the view reads the new value.
        /// </summary>
        public int PickedSignal
        {
            get { return pickedSignal; }
            set
            {
                pickedSignal = value;
                UpdatePickedSignal();
                NotifyPropertyChanged("PickedSignal");
            }
        }
        /// <summary>
        /// Number of groups one AddDataSetCommand call tries to add. It defaults to 1 and raises no
        /// notification, so only the view writes it.
        /// </summary>
        public int CountToAdd { get; set; } = 1;
        /// <summary>
        /// Setting the start address immediately readdresses every checked row, passing null as the
        /// parameter so group numbers are left alone.
        /// </summary>
        public uint StartAddress
        {
            get { return startAddress; }
            set
            {
                startAddress = value;
                OnSetStartAddressCommandExecuted(null);
                NotifyPropertyChanged("StartAddress");
            }
        }
        public ICommand SetStartAddressCommand { get; set; }

        /// <summary>
        /// Выполняет установка начального адреса
        /// </summary>
        /// <param name="p"></param>
        private void OnSetStartAddressCommandExecuted(object p)
        {
            // row counts checked rows across all four categories in order, so checked rows get
            // consecutive addresses from StartAddress while unchecked rows keep their old ones.
            // Example: with StartAddress 100 and OffsetTI 50, a checked TS row followed by a
            // checked TI row gives the TS row 100 and 100 + OffsetTS, and the TI row 101 and 151.
            uint row = 0;
            foreach (var inp in MemoryMaps60870)
            {
                foreach (var ckb in inp.MemoryMap60870Inputs)
                {
                    if (ckb.IsChecked)
                    {
                        uint offset = 0;
                        // Rows are built only for signals that server 1 holds, so
                        // cardDataElementIecS1 is set; cardDataElementIecS2 is null when server 2
                        // is missing or lacks the signal, and such a row keeps no server 2 values.
                        switch (ckb.cardDataElementIecS1.ElementTypeIdentifier)
                        {
                            // Type ids 1, 2 and 3 pick the TS, TI and TU offset. Any other id
                            // leaves offset at 0, so server 2 gets the same address as server 1.
                            case 1:
                                offset = OffsetTS;
                                break;
                            case 2:
                                offset = OffsetTI;
                                break;
                            case 3:
                                offset = OffsetTU;
                                break;
                        }
                        // An int parameter of 1 or 2 comes from the group setters and also writes
                        // that server's group number to the row. The cast to byte keeps only the
                        // low eight bits, so 300 becomes 44. A null parameter, as from
                        // StartAddress, or any other value updates addresses only.
                        if (p is int)
                        {
                            int server = (int)p;
                            if (server == 1)
                            {
                                ckb.GroupServer1 = (byte)GroupIndefierS1;
                            }
                            if (server == 2)
                            {
                                ckb.GroupServer2 = (byte)GroupIndefierS2;
                            }
                        }
                        // Both addresses are rewritten even when only a group changed, so a group
                        // change also renumbers checked rows from StartAddress.
                        ckb.AddressServer1 = row + StartAddress;
                        ckb.AddressServer2 = row + StartAddress + offset;
                        row++;
                    }
                }
            }
        }
        /// <summary>
        /// Group number for server 1. The setter stores the value first because
        /// OnSetStartAddressCommandExecuted reads GroupIndefierS1, then writes it to all checked
        /// rows.
        /// </summary>
        public int GroupIndefierS1
        {
            get { return groupIndefierS1; }
            set
            {
                groupIndefierS1 = value;
                OnSetStartAddressCommandExecuted(1);
                NotifyPropertyChanged("GroupIndefierS1");
            }
        }
        /// <summary>
        /// Same as GroupIndefierS1 for server 2; passing 2 means only GroupServer2 of checked rows
        /// is written.
        /// </summary>
        public int GroupIndefierS2
        {
            get { return groupIndefierS2; }
            set
            {
                groupIndefierS2 = value;
                OnSetStartAddressCommandExecuted(2);
                NotifyPropertyChanged("GroupIndefierS2");
            }
        }
        /// <summary>
        /// Offset added to server 2 addresses of TS rows (type id 1). The setter recomputes every
        /// row, checked or not, through UpdateOffsets.
        /// </summary>
        public uint OffsetTS
        {
            get { return offsetTS; }
            set
            {
                offsetTS = value;
                UpdateOffsets();
                NotifyPropertyChanged("OffsetTS");
            }
        }
        /// <summary>
        /// Offset for TI rows (type id 2), applied through UpdateOffsets like OffsetTS.
        /// </summary>
        public uint OffsetTI
        {
            get { return offsetTI; }
            set
            {
                offsetTI = value;
                UpdateOffsets();
                NotifyPropertyChanged("OffsetTI");
            }
        }
        /// <summary>
        /// Offset for TU rows (type id 3), applied through UpdateOffsets like OffsetTS.
        /// </summary>
        public uint OffsetTU
        {
            get { return offsetTU; }
            set
            {
                offsetTU = value;
                UpdateOffsets();
                NotifyPropertyChanged("OffsetTU");
            }
        }
        #endregion

        #region Конфигурация

        /// <summary>
        /// These accessors pass through to model, so they follow the objects created by the latest
        /// parse. UpdateCardDataElements reads the discrete and analog sections through them.
        /// </summary>
        public Configuration.Sections.Iec101Svr Iec101Svr0 => model.Iec101Svr0;
        public Configuration.Sections.Iec104Svr Iec104Svr0 => model.Iec104Svr0;
        public DeviceConfiguration.Sections.DInpExt DInpExt0 => model.DInpExt0;
        public DeviceConfiguration.Sections.DOutExt DOutExt0 => model.DOutExt0;
        public DeviceConfiguration.Sections.AInpExt AInpExt0 => model.AInpExt0;
        public DeviceConfiguration.Sections.AOutExt AOutExt0 => model.AOutExt0;
        /// <summary>
        /// Each read builds a new list from server 1's group names, so the combo box sees new names
        /// only when UpdateNamesGroups raises the notification and the binding reads again. Reading
        /// it requires a server at index 0 of ServerIec104List.
        /// </summary>
        public BindingList<string> GroupsComboS1
        {
            get
            {
                return new BindingList<string>(model.Iec104Svr0.ServerIec104List[0].ConfigurationGroup.Select(c => c.GroupName).ToList());
            }
        }
        /// <summary>
        /// Same as GroupsComboS1 for the server at index 1, so reading it requires two servers in
        /// ServerIec104List.
        /// </summary>
        public BindingList<string> GroupsComboS2
        {
            get
            {
                return new BindingList<string>(model.Iec104Svr0.ServerIec104List[1].ConfigurationGroup.Select(c => c.GroupName).ToList());
            }
        }
        #endregion
        #region ВыбСигнал121
        /// <summary>
        /// The entry order is what maps the choice to a type id, so reordering the list changes
        /// which signals PickedSignal selects.
        /// </summary>
        public string[] CardDataElementList { get; } = new string[]
        {
            "Все",
            "Все ТС",
            "Все ТИ",
            "Все ТУ"
        };
        /// <summary>
        /// Starts at -1, which matches no entry, so no signal is picked until the view sets one.
        /// The setter does not run for this initial value, so no checkboxes change.
        /// </summary>
        private int pickedSignal = -1;
        /// <summary>
        /// Created once here. UpdateCardDataElements clears and refills this same collection rather
        /// than replacing it, so bindings to it stay attached, and its four entries are addressed
        /// by index in fixed order.
        /// </summary>
        private ObservableCollection<MemoryMap60870> memoryMaps60870 = new ObservableCollection<MemoryMap60870>();
        private uint startAddress;
        private int groupIndefierS1;
        private int groupIndefierS2;
        private uint offsetTS;
        private uint offsetTI;
        private uint offsetTU;
        private ModuleSettings60870Model settings60870Model;
        /// <summary>
        /// Holds one removal action per signal handler attached in UpdateCardDataElements. Each
        /// rebuild runs and clears them before attaching new ones, so old signals stop updating
        /// rows that are no longer in the map.
        /// </summary>
        private readonly List<Action> signalUnsubscribers = new List<Action>();
        private ObservableCollection<Settings60870Model> server60870;
        /// <summary>
        /// Setting the whole collection notifies the view; changes inside it are reported by the
        /// ObservableCollection itself.
        /// </summary>
        public ObservableCollection<Settings60870Model> Server60870
        {
            get { return server60870; }
            set
            {
                server60870 = value;
                NotifyPropertyChanged("Server60870");
            }
        }
        public ObservableCollection<MemoryMap60870> MemoryMaps60870
        {
            get { return memoryMaps60870; }
            set
            {
                memoryMaps60870 = value;
                NotifyPropertyChanged("MemoryMaps60870");
            }
        }
        /// <summary>
        /// Appends another settings block with the same four default rows as the two created in the
        /// constructor, under a title without a number. It requires Server60870 to be set, as the
        /// constructor does.
        /// </summary>
        public void AddServer60870()
        {
            Server60870.Add(new Settings60870Model("СЕРВЕР 60870-101/104",
                new ObservableCollection<Server60870Table>
                {
                    new Server60870Table("TC", "ТС: M_SP", "-", "1:M_SP_NA_1", "30:M_SP_TB_1", "1:M_SP_NA_1", "-", 1,1,
                    new ServerSporadical60870(1,1,1,1),
                    new ServerScaling60870(1,1,1)
                    ),
                    new Server60870Table("I", "ТИ: M_ME", "13:M_ME_NC_1", "13:M_ME_NC_1", "36:M_ME_TF_1", "13:M_ME_NC_1", "-", 1,1,
                    new ServerSporadical60870(1,1,1,1),
                    new ServerScaling60870(1,1,1)
                    ),
                    new Server60870Table("U", "ТИ: M_ME", "13:M_ME_NC_1", "13:M_ME_NC_1", "36:M_ME_TF_1", "13:M_ME_NC_1", "-", 1,1,
                    new ServerSporadical60870(1,1,1,1),
                    new ServerScaling60870(1,1,1)
                    ),
                    new Server60870Table("Учет", "ТИ: M_IT", "-", "1:M_SP_NA_1", "-", "-", "15:M_IT_NA_1", 1,1,
                    new ServerSporadical60870(1,1,1,1),
                    new ServerScaling60870(1,1,1)
                    )
                }
                    ));
        }
        #endregion
        public ModuleSettings60870ModelView()
        {
            settings60870Model = new ModuleSettings60870Model();
            // Two server settings blocks, each with rows for TC, I, U and metering. Every row gets
            // its own ServerSporadical60870 and ServerScaling60870 objects, so no two rows share
            // those objects.
            Server60870 = new ObservableCollection<Settings60870Model>
            {
                // Настройки
                new Settings60870Model("СЕРВЕР 60870-101/104 №1",
                new ObservableCollection<Server60870Table>
                {
                    new Server60870Table("TC", "ТС: M_SP", "-", "1:M_SP_NA_1", "30:M_SP_TB_1", "1:M_SP_NA_1", "-", 1,1,
                    new ServerSporadical60870(1,1,1,1),
                    new ServerScaling60870(1,1,1)
                    ),
                    new Server60870Table("I", "ТИ: M_ME", "13:M_ME_NC_1", "13:M_ME_NC_1", "36:M_ME_TF_1", "13:M_ME_NC_1", "-", 1,1,
                    new ServerSporadical60870(1,1,1,1),
                    new ServerScaling60870(1,1,1)
                    ),
                    new Server60870Table("U", "ТИ: M_ME", "13:M_ME_NC_1", "13:M_ME_NC_1", "36:M_ME_TF_1", "13:M_ME_NC_1", "-", 1,1,
                    new ServerSporadical60870(1,1,1,1),
                    new ServerScaling60870(1,1,1)
                    ),
                    new Server60870Table("Учет", "ТИ: M_IT", "-", "1:M_SP_NA_1", "-", "-", "15:M_IT_NA_1", 1,1,
                    new ServerSporadical60870(1,1,1,1),
                    new ServerScaling60870(1,1,1)
                    )
                }),
                new Settings60870Model("СЕРВЕР 60870-101/104 №2",
                new ObservableCollection<Server60870Table>
                {
                    new Server60870Table("TC", "ТС: M_SP", "-", "1:M_SP_NA_1", "30:M_SP_TB_1", "1:M_SP_NA_1", "-", 1,1,
                    new ServerSporadical60870(1,1,1,1),
                    new ServerScaling60870(1,1,1)
                    ),
                    new Server60870Table("I", "ТИ: M_ME", "13:M_ME_NC_1", "13:M_ME_NC_1", "36:M_ME_TF_1", "13:M_ME_NC_1", "-", 1,1,
                    new ServerSporadical60870(1,1,1,1),
                    new ServerScaling60870(1,1,1)
                    ),
                    new Server60870Table("U", "ТИ: M_ME", "13:M_ME_NC_1", "13:M_ME_NC_1", "36:M_ME_TF_1", "13:M_ME_NC_1", "-", 1,1,
                    new ServerSporadical60870(1,1,1,1),
                    new ServerScaling60870(1,1,1)
                    ),
                    new Server60870Table("Учет", "ТИ: M_IT", "-", "1:M_SP_NA_1", "-", "-", "15:M_IT_NA_1", 1,1,
                    new ServerSporadical60870(1,1,1,1),
                    new ServerScaling60870(1,1,1)
                    )
                })
            };
            // If attaching either handler throws, the error is only logged and construction goes
            // on; Model_ParseConfigComplete attaches them again after a parse.
            try
            {
                model.config.Sections.CollectionChanged += UpdateCardDataElements;
                Iec104Svr0.ServerIec104List.CollectionChanged += UpdateCardDataElements;
            }
            catch (Exception ex)
            {
                model.Logger.Trace(ex.ToString());
            }
            // Builds the map once now, because the handlers fire only on later collection changes.
            UpdateCardDataElements(null, null);
            // The commands are created after the first build. Each LambdaCommand wraps one handler
            // that receives the view's command parameter.
            AddDataSetCommand = new LambdaCommand(OnAddDataSetCommandExecuted);
            DeleteServerCommand = new LambdaCommand(OnDeleteServerCommandExecuted);
            ClearTableCommand = new LambdaCommand(OnClearTableCommandExecuted);
            ResetToDefaultCommand = new LambdaCommand(OnResetToDefaultCommandExecuted);
            ResetToDefaultDataSetsCommand = new LambdaCommand(OnResetToDefaultDataSetsCommandExecuted);
            AddServerCommand = new LambdaCommand(OnAddServerCommandExecuted);
            SetStartAddressCommand = new LambdaCommand(OnSetStartAddressCommandExecuted);
            ResetToDefaultCardDataCommand = new LambdaCommand(OnResetToDefaultCardDataCommandExecuted);
            DeleteConfigurationGroupCommand = new LambdaCommand(OnDeleteConfigurationGroupCommandExecuted);

            // The parse events bracket a reload of the configuration: PrepareToParseConfig
            // detaches the rebuild triggers, and ParseConfigComplete reattaches them and rebuilds.
            model.ParseConfigComplete += Model_ParseConfigComplete;
            model.PrepareToParseConfig += Model_PrepareToParseConfig;
        }

        private void Model_PrepareToParseConfig()
        {
            try
            {
                // Detached before parsing so the section and server collections can change during
                // the parse without rebuilding the map on each change; any exception is only
                // logged.
                model.config.Sections.CollectionChanged -= UpdateCardDataElements;
                Iec104Svr0.ServerIec104List.CollectionChanged -= UpdateCardDataElements;
            }
            catch (Exception ex)
            {
                model.Logger.Trace(ex.ToString());
            }
        }

        private void Model_ParseConfigComplete()
        {
            try
            {
                // The server list is read again through Iec104Svr0, so the handler is attached to
                // the list the parse produced, and the map is rebuilt once from the new data.
                model.config.Sections.CollectionChanged += UpdateCardDataElements;
                Iec104Svr0.ServerIec104List.CollectionChanged += UpdateCardDataElements;
                UpdateCardDataElements(null, null);
            }
            catch (Exception ex)
            {
                model.Logger.Trace(ex.ToString());
            }
            // By the INotifyPropertyChanged convention, a null property name tells bindings that
            // every property may have changed, so all pass-through properties are read again.
            NotifyPropertyChanged(null);
        }

        /// <summary>
        /// Обновляет карту элементов данных
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UpdateCardDataElements(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Detaches the previous build's handlers from their signals first. A signal that stays
            // in the configuration thus gets no second handler and stops updating its discarded
            // row.
            foreach (Action unsubscribe in signalUnsubscribers)
            {
                unsubscribe();
            }
            signalUnsubscribers.Clear();
            try
            {
                // Four categories are added in fixed order, and the loops below fill them by index
                // 0 to 3, so this order must match.
                MemoryMaps60870.Clear();
                ObservableCollection<MemoryMap60870> memoryMaps = new ObservableCollection<MemoryMap60870>
                {
                    new MemoryMap60870("Дискретные входы", new ObservableCollection<Model.AdditionalModels.SettingsModels.MemoryMap60870Input>()),
                    new MemoryMap60870("Дискретные выходы", new ObservableCollection<Model.AdditionalModels.SettingsModels.MemoryMap60870Input>()),
                    new MemoryMap60870("Аналоговые входы", new ObservableCollection<Model.AdditionalModels.SettingsModels.MemoryMap60870Input>()),
                    new MemoryMap60870("Аналоговые выходы", new ObservableCollection<Model.AdditionalModels.SettingsModels.MemoryMap60870Input>())
                };
                MemoryMaps60870.AddRange(memoryMaps);
                // Every group of both servers notifies the group combo boxes when any of its
                // properties changes, so renamed groups appear in GroupsComboS1 and GroupsComboS2.
                for (int i = 0; i < Iec104Svr0.ServerIec104List[0].ConfigurationGroup.Count; i++)
                {
                    Iec104Svr0.ServerIec104List[0].ConfigurationGroup[i].PropertyChanged += (s, a) =>
                    {
                        UpdateNamesGroups();
                    };
                }
                for (int i = 0; i < Iec104Svr0.ServerIec104List[1].ConfigurationGroup.Count; i++)
                {
                    Iec104Svr0.ServerIec104List[1].ConfigurationGroup[i].PropertyChanged += (s, a) =>
                    {
                        UpdateNamesGroups();
                    };
                }
            }
            catch (Exception ex)
            {
                model.Logger.Trace(ex.ToString());
            }

            try
            {
                // Each category loop has its own try block, so an exception in one keeps the rows
                // already added and still lets the later categories fill. Discrete inputs are
                // matched by Id against the TS group of each server and go to category index 0.
                for (int i = 0; i < DInpExt0.DInputs.Count; i++)
                {
                    DeviceConfiguration.Sections.DInput currentDInput = DInpExt0.DInputs[i];
                    CardDataElementIec cardDataElementIecS1 = Iec104Svr0.ServerIec104List[0].TSGroup.FirstOrDefault(l => l.UniqueSignalIdentifier == currentDInput.Id);
                    CardDataElementIec cardDataElementIecS2 = Iec104Svr0.ServerIec104List.ElementAtOrDefault(1)?.TSGroup.FirstOrDefault(l => l.UniqueSignalIdentifier == currentDInput.Id);
                    var memoryMap60870Input = new Model.AdditionalModels.SettingsModels.MemoryMap60870Input(cardDataElementIecS1, cardDataElementIecS2);
                    // The handler is kept in a local so the removal action can detach the exact
                    // delegate that was attached. Any property change of the signal calls
                    // UpdateName on its row.
                    PropertyChangedEventHandler handler = (s, a) =>
                    {
                        memoryMap60870Input.UpdateName();
                    };
                    DInpExt0.DInputs[i].PropertyChanged += handler;
                    // currentDInput is captured rather than DInputs[i], so the removal still
                    // reaches this input if the list has changed by the time it runs.
                    signalUnsubscribers.Add(() => currentDInput.PropertyChanged -= handler);
                    MemoryMaps60870[0].MemoryMap60870Inputs.Add(memoryMap60870Input);
                }
            }
            catch (Exception ex)
            {
                model.Logger.Trace(ex.ToString());
            }
            try
            {
                for (int i = 0; i < DOutExt0.DOutputs.Count; i++)
                {
                    DeviceConfiguration.Sections.DOutput currentDOutput = DOutExt0.DOutputs[i];
                    // Discrete outputs are matched by SelfId, not Id, again in the TS group of
                    // each server, and go to category index 1.
                    CardDataElementIec cardDataElementIecS1 = Iec104Svr0.ServerIec104List[0].TSGroup.FirstOrDefault(l => l.UniqueSignalIdentifier == currentDOutput.SelfId);
                    CardDataElementIec cardDataElementIecS2 = Iec104Svr0.ServerIec104List.ElementAtOrDefault(1)?.TSGroup.FirstOrDefault(l => l.UniqueSignalIdentifier == currentDOutput.SelfId);
                    var memoryMap60870Input = new Model.AdditionalModels.SettingsModels.MemoryMap60870Input(cardDataElementIecS1, cardDataElementIecS2);
                    PropertyChangedEventHandler handler = (s, a) =>
                    {
                        memoryMap60870Input.UpdateName();
                    };
                    DOutExt0.DOutputs[i].PropertyChanged += handler;
                    signalUnsubscribers.Add(() => currentDOutput.PropertyChanged -= handler);
                    MemoryMaps60870[1].MemoryMap60870Inputs.Add(memoryMap60870Input);
                }
            }
            catch (Exception ex)
            {
                model.Logger.Trace(ex.ToString());
            }
            try
            {
                for (int i = 0; i < AInpExt0.AInputs.Count; i++)
                {
                    DeviceConfiguration.Sections.AInput currentAInput = AInpExt0.AInputs[i];
                    // Analog inputs are matched by Id in the TI group of each server and go to
                    // category index 2.
                    CardDataElementIec cardDataElementIecS1 = Iec104Svr0.ServerIec104List[0].TIGroup.FirstOrDefault(l => l.UniqueSignalIdentifier == currentAInput.Id);
                    CardDataElementIec cardDataElementIecS2 = Iec104Svr0.ServerIec104List.ElementAtOrDefault(1)?.TIGroup.FirstOrDefault(l => l.UniqueSignalIdentifier == currentAInput.Id);
                    var memoryMap60870Input = new Model.AdditionalModels.SettingsModels.MemoryMap60870Input(cardDataElementIecS1, cardDataElementIecS2);
                    PropertyChangedEventHandler handler = (s, a) =>
                    {
                        memoryMap60870Input.UpdateName();
                    };
                    AInpExt0.AInputs[i].PropertyChanged += handler;
                    signalUnsubscribers.Add(() => currentAInput.PropertyChanged -= handler);
                    MemoryMaps60870[2].MemoryMap60870Inputs.Add(memoryMap60870Input);
                }
            }
            catch (Exception ex)
            {
                model.Logger.Trace(ex.ToString());
            }
            try
            {
                for (int i = 0; i < AOutExt0.AOutputs.Count; i++)
                {
                    DeviceConfiguration.Sections.AOutput currentAInput = AOutExt0.AOutputs[i];
                    // Analog outputs are matched by SelfId in the TI group of each server and go
                    // to category index 3.
                    CardDataElementIec cardDataElementIecS1 = Iec104Svr0.ServerIec104List[0].TIGroup.FirstOrDefault(l => l.UniqueSignalIdentifier == currentAInput.SelfId);
                    CardDataElementIec cardDataElementIecS2 = Iec104Svr0.ServerIec104List.ElementAtOrDefault(1)?.TIGroup.FirstOrDefault(l => l.UniqueSignalIdentifier == currentAInput.SelfId);
                    var memoryMap60870Input = new Model.AdditionalModels.SettingsModels.MemoryMap60870Input(cardDataElementIecS1, cardDataElementIecS2);
                    PropertyChangedEventHandler handler = (s, a) =>
                    {
                        memoryMap60870Input.UpdateName();
                    };
                    AOutExt0.AOutputs[i].PropertyChanged += handler;
                    signalUnsubscribers.Add(() => currentAInput.PropertyChanged -= handler);
                    MemoryMaps60870[3].MemoryMap60870Inputs.Add(memoryMap60870Input);
                }
            }
            catch (Exception ex)
            {
                model.Logger.Trace(ex.ToString());
            }
        }

        /// <summary>
        /// Обновляет имена групп
        /// </summary>
        public void UpdateNamesGroups()
        {
            // GroupsComboS1 and GroupsComboS2 build a new list on each read, so raising their
            // notifications is what makes the combo boxes pick up new names.
            NotifyPropertyChanged("GroupsComboS1");
            NotifyPropertyChanged("GroupsComboS2");
        }

        /// <summary>
        /// Обновляет чекбоксы
        /// </summary>
        public void UpdatePickedSignal()
        {
            foreach (MemoryMap60870 item in MemoryMaps60870)
            {
                // Value 0 is the "Все" entry of CardDataElementList and checks every row.
                // Other indexes are compared with the type id of the server 1 element, so 1, 2
                // and 3 select TS, TI and TU, matching the order of the list. The category box is
                // checked when any of its rows matches; setting it copies its flag onto every row,
                // so the rows are set after it.
                bool anyChecked = false;
                // An empty category leaves the flag false, so its box is cleared.
                foreach (var item1 in item.MemoryMap60870Inputs)
                    anyChecked |= PickedSignal == 0 || item1.cardDataElementIecS1.ElementTypeIdentifier == PickedSignal;
                item.IsChecked = anyChecked;
                foreach (var item1 in item.MemoryMap60870Inputs)
                    item1.IsChecked = PickedSignal == 0 || item1.cardDataElementIecS1.ElementTypeIdentifier == PickedSignal;
            }
        }

        /// <summary>
        /// Обновляет адреса
        /// </summary>
        public void UpdateOffsets()
        {
            // Unlike OnSetStartAddressCommandExecuted, this updates every row whether checked or
            // not, and only the server 2 address changes. For example, with AddressServer1 25 and
            // OffsetTS 1000, a TS row gets 1025.
            foreach (MemoryMap60870 item in MemoryMaps60870)
            {
                foreach (var item1 in item.MemoryMap60870Inputs)
                {
                    uint offset = 0;
                    switch (item1.cardDataElementIecS1.ElementTypeIdentifier)
                    {
                        case 1:
                            offset = OffsetTS;
                            break;
                        case 2:
                            offset = OffsetTI;
                            break;
                        case 3:
                            offset = OffsetTU;
                            break;
                    }
                    item1.AddressServer2 = item1.AddressServer1 + offset;
                }
            }
        }
    }
}
