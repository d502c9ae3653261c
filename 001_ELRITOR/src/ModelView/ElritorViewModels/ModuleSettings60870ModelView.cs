/*
 * Holds the settings for two IEC 60870 servers: their configuration groups, and a set of memory
 * maps whose inputs each get an address on server 1 and on server 2. Signal sections come from the
 * shared DeviceModel singleton. The memory maps are rebuilt when the configuration's section list
 * changes and after each config parse. Setting StartAddress, a group identifier, PickedSignal or
 * one of the three type offsets immediately rewrites checks, groups or addresses on the map
 * inputs. Most commands take a ServerIec104 as their parameter and do nothing for any other value.
 */
using Configuration.Sections;
using DeviceConfiguration.Sections;
using ELRITOR.Command;
using ELRITOR.Helpers;
using ELRITOR.Model;
using ELRITOR.Model.HibiscusModels;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Input;

namespace ELRITOR.ModelView.ElritorViewModels
{
    public class ModuleSettings60870ModelView : Notifier
    {
        public DeviceModel model
        {
            get => DeviceModel.GetInstans();
        }

        public DInpExt DInpExt1
        {
            get => model.DInpExt1;
        }

        public DOutExt DOutExt1
        {
            get => model.DOutExt1;
        }

        public AInpExt AInpExt1
        {
            get => model.AInpExt1;
        }

        public AOutExt AOutExt1
        {
            get => model.AOutExt1;
        }

        public string[] CardDataElementList { get; } = { "Все", "Все ТС", "Все ТИ", "Все ТУ" };

        /// <summary>
        /// Starts at -1; the selection is only applied to the inputs once the setter runs.
        /// </summary>
        int pickedSignal = -1;

        public int PickedSignal
        {
            get => pickedSignal;
            // The field is stored before UpdatePickedSignal runs, because that method reads
            // PickedSignal through the property.
            set
            {
                pickedSignal = value;
                UpdatePickedSignal();
                NotifyPropertyChanged(nameof(PickedSignal));
            }
        }

        uint startAddress;
        public uint StartAddress
        {
            get => startAddress;
            // Every change renumbers the checked inputs at once; passing null leaves both group
            // identifiers untouched.
            set
            {
                startAddress = value;
                OnSetStartAddressCommandExecuted(null);
                NotifyPropertyChanged(nameof(StartAddress));
            }
        }

        public ICommand AddDataSetCommand { get; set; }

        /// <summary>
        /// Adds CountToAdd new groups but stops growing at 65. For example, with 63 groups and
        /// CountToAdd 5, only two are added.
        /// </summary>
        private void OnAddDataSetCommandExecuted(object p)
        {
            var server = p as ServerIec104;
            if (server != null)
            {
                for (int i = 0; i < CountToAdd; i++)
                {
                    if (server.ConfigurationGroup.Count < 65)
                    {
                        server.ConfigurationGroup.Add(new ConfigurationGroup());
                    }
                }
            }
        }

        /// <summary>
        /// Zero or a negative value makes the add loop run no times.
        /// </summary>
        public int CountToAdd { get; set; } = 1;

        public ICommand DeleteServerCommand { get; set; }
        private void OnDeleteServerCommandExecuted(object p)
        {

        }

        public ICommand DeleteConfigurationGroupCommand { get; set; }
        private void OnDeleteConfigurationGroupCommandExecuted(object p)
        {

        }

        public ICommand AddServerCommand { get; set; }
        private void OnAddServerCommandExecuted(object p)
        {

        }

        public ICommand ResetToDefaultCommand { get; set; }

        /// <summary>
        /// Only the card-data reset runs here; the servers' configuration groups are left as they
        /// are.
        /// </summary>
        private void OnResetToDefaultCommandExecuted(object p)
        {
            OnResetToDefaultCardDataCommandExecuted(null);
        }

        public ICommand ResetToDefaultCardDataCommand { get; set; }

        /// <summary>
        /// Each of the three offset setters calls UpdateOffsets, so every input's server 2 address
        /// is recomputed from its server 1 address.
        /// </summary>
        uint offsetTS;
        public uint OffsetTS
        {
            get => offsetTS;
            set
            {
                offsetTS = value;
                UpdateOffsets();
                NotifyPropertyChanged(nameof(OffsetTS));
            }
        }

        uint offsetTI;
        public uint OffsetTI
        {
            get => offsetTI;
            set
            {
                offsetTI = value;
                UpdateOffsets();
                NotifyPropertyChanged(nameof(OffsetTI));
            }
        }

        uint offsetTU;
        public uint OffsetTU
        {
            get => offsetTU;
            set
            {
                offsetTU = value;
                UpdateOffsets();
                NotifyPropertyChanged(nameof(OffsetTU));
            }
        }

        /// <summary>
        /// Gives each map a block of addresses starting at 10, 20, 30 and so on, numbering its
        /// inputs one by one. Both servers get the same address. For example, the third input of
        /// the second map gets 20 + 2 = 22.
        /// </summary>
        private void OnResetToDefaultCardDataCommandExecuted(object p)
        {
            int card60870Address = 10;

            foreach (var mm60870 in MemoryMaps60870)
            {
                int step = 0;
                foreach (var mm60870Input in mm60870.MemoryMap60870Inputs)
                {
                    mm60870Input.AddressServer1 = (uint)(step + card60870Address);
                    mm60870Input.AddressServer2 = (uint)(step + card60870Address);
                    step++;
                }
                card60870Address += 10;
            }
            // The offsets are zeroed after the addresses are written; each setter reruns
            // UpdateOffsets, which then copies the equal server 1 addresses onto server 2
            // unchanged.
            OffsetTI = 0;
            OffsetTS = 0;
            OffsetTU = 0;
        }

        public ICommand ResetToDefaultDataSetsCommand { get; set; }

        /// <summary>
        /// Each group of the server is reset through its own ResetToDefaultDataSets.
        /// </summary>
        private void OnResetToDefaultDataSetsCommandExecuted(object p)
        {
            var server = p as ServerIec104;
            if (server != null)
            {
                foreach (var group in server.ConfigurationGroup)
                {
                    group.ResetToDefaultDataSets();
                }
            }
        }

        public ICommand ClearTableCommand { get; set; }
        /// <summary>
        /// Despite the command's name, the groups are kept; each group only gets
        /// ResetToDefaultTransfer.
        /// </summary>
        private void OnClearTableCommandExecuted(object p)
        {
            var server = p as ServerIec104;
            if (server != null)
            {
                foreach (var group in server.ConfigurationGroup)
                {
                    group.ResetToDefaultTransfer();
                }
            }
        }

        public ICommand SetStartAddressCommand { get; set; }

        /// <summary>
        /// Numbers only the checked inputs, one after another across all maps in order; unchecked
        /// inputs keep their addresses and use up no number. Server 2 adds the offset for the
        /// input's type, and types other than 1–3 get no offset. For example, with StartAddress 100
        /// and OffsetTI 1000, a checked type-1 input followed by a checked type-2 input get 100/100
        /// and then 101/1101.
        /// </summary>
        private void OnSetStartAddressCommandExecuted(object p)
        {
            uint addressCounter = 0;
            foreach (var mm in MemoryMaps60870)
            {
                foreach (var mmi in mm.MemoryMap60870Inputs)
                {
                    if (mmi.IsChecked)
                    {
                        uint offset = 0;
                        switch (mmi.cardDataElementIecS1.ElementTypeIdentifier)
                        {
                            case 1: offset = OffsetTS; break;
                            case 2: offset = OffsetTI; break;
                            case 3: offset = OffsetTU; break;
                        }

                        // A parameter of 1 or 2 also stamps that server's group identifier onto
                        // the input. The cast to byte keeps only the low 8 bits, so 300 becomes
                        // 44.
                        if (p is int)
                        {
                            if ((int)p == 1)
                            {
                                mmi.GroupServer1 = (byte)GroupIndefierS1;
                            }
                            if ((int)p == 2)
                            {
                                mmi.GroupServer2 = (byte)GroupIndefierS2;
                            }
                        }

                        mmi.AddressServer1 = addressCounter + startAddress;
                        mmi.AddressServer2 = addressCounter + startAddress + offset;

                        addressCounter++;
                    }
                }
            }
        }

        int groupIndefierS1;
        public int GroupIndefierS1
        {
            get => groupIndefierS1;
            // Passing 1 updates only the server 1 group on the checked inputs, then renumbers them
            // as StartAddress does.
            set
            {
                groupIndefierS1 = value;
                OnSetStartAddressCommandExecuted(1);
                NotifyPropertyChanged(nameof(GroupIndefierS1));
            }
        }

        int groupIndefierS2;

        public int GroupIndefierS2
        {
            get => groupIndefierS2;
            // Passing 2 limits the group update to server 2.
            set
            {
                groupIndefierS2 = value;
                OnSetStartAddressCommandExecuted(2);
                NotifyPropertyChanged(nameof(GroupIndefierS2));
            }
        }

        private ObservableCollection<MemoryMap60870> memoryMaps60870 = new ObservableCollection<MemoryMap60870>();
        public ObservableCollection<MemoryMap60870> MemoryMaps60870
        {
            get => memoryMaps60870;
            set
            {
                memoryMaps60870 = value;
                NotifyPropertyChanged(nameof(MemoryMaps60870));
            }
        }

        ModuleSettings60870Model settings60870Model;

        public void AddServer60870()
        {

        }

        /// <summary>
        /// A subscription failure, such as a missing config, is logged rather than thrown, so the
        /// view-model still builds. The maps are then filled once before any change event arrives.
        /// </summary>
        public ModuleSettings60870ModelView()
        {
            settings60870Model = new ModuleSettings60870Model();

            try
            {
                model.config.Sections.CollectionChanged += UpdateCardDataElements;
            }
            catch (Exception e)
            {
                model.Logger.Trace(e.ToString());
            }

            UpdateCardDataElements(null, null);

            AddDataSetCommand = new LambdaCommand(OnAddDataSetCommandExecuted);
            DeleteServerCommand = new LambdaCommand(OnDeleteServerCommandExecuted);
            ClearTableCommand = new LambdaCommand(OnClearTableCommandExecuted);
            ResetToDefaultCommand = new LambdaCommand(OnResetToDefaultCommandExecuted);
            ResetToDefaultDataSetsCommand = new LambdaCommand(OnResetToDefaultDataSetsCommandExecuted);
            AddServerCommand = new LambdaCommand(OnAddServerCommandExecuted);
            SetStartAddressCommand = new LambdaCommand(OnSetStartAddressCommandExecuted);
            ResetToDefaultCardDataCommand = new LambdaCommand(OnResetToDefaultCardDataCommandExecuted);
            DeleteConfigurationGroupCommand = new LambdaCommand(OnDeleteConfigurationGroupCommandExecuted);


            // These two handlers are paired: the section-change handler is detached before a parse
            // and reattached after it. This keeps a single subscription and lets the maps be
            // rebuilt once per parse.
            model.ParseConfigComplete += Model_ParseConfigComplete;
            model.PrepareToParseConfig += Model_PrepareToParseConfig;
        }

        private void Model_PrepareToParseConfig()
        {
            try
            {
                // If the config is replaced during the parse, the handler is detached from the old
                // section list.
                model.config.Sections.CollectionChanged -= UpdateCardDataElements;
            }
            catch (Exception e)
            {
                model.Logger.Trace(e.ToString());
            }
        }

        private void Model_ParseConfigComplete()
        {
            try
            {
                model.config.Sections.CollectionChanged += UpdateCardDataElements;
                UpdateCardDataElements(null, null);
            }
            catch (Exception e)
            {
                model.Logger.Trace(e.ToString());
            }

            // A null property name tells bindings that every property has changed.
            NotifyPropertyChanged(null);
        }

        /// <summary>
        /// Replaces the maps with four fresh ones, each holding an empty input collection, and then
        /// walks the four signal sections. Each section has its own try block, so a missing section
        /// is logged without stopping the others.
        /// </summary>
        private void UpdateCardDataElements(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                // The collection is cleared rather than replaced, so the bound MemoryMaps60870
                // instance stays the same.
                MemoryMaps60870.Clear();

                ObservableCollection<MemoryMap60870> list60870 = new ObservableCollection<MemoryMap60870>()
                {
                        new MemoryMap60870("Дискретные входы", new ObservableCollection<MemoryMap60870Input>()),
                        new MemoryMap60870("Дискретные выходы", new ObservableCollection<MemoryMap60870Input>()),
                        new MemoryMap60870("Аналоговые входы", new ObservableCollection<MemoryMap60870Input>()),
                        new MemoryMap60870("Аналоговые выходы", new ObservableCollection<MemoryMap60870Input>()),
                };

                MemoryMaps60870.AddRange(list60870);
            }
            catch (Exception exception)
            {
                model.Logger.Trace(exception.ToString());
            }

            try
            {
                for (int i = 0; i < DInpExt1.DInputs.Count; i++)
                {
                }
            }
            catch (Exception exception)
            {
                model.Logger.Trace(exception.ToString());
            }

            try
            {
                for (int i = 0; i < DOutExt1.DOutputs.Count; i++)
                {
                }
            }
            catch (Exception exception)
            {
                model.Logger.Trace(exception.ToString());
            }

            try
            {
                for (int i = 0; i < AInpExt1.AInputs.Count; i++)
                {
                }
            }
            catch (Exception exception)
            {
                model.Logger.Trace(exception.ToString());
            }

            try
            {
                for (int i = 0; i < AOutExt1.AOutputs.Count; i++)
                {
                }
            }
            catch (Exception exception)
            {
                model.Logger.Trace(exception.ToString());
            }
        }

        /// <summary>
        /// These property names are plain strings that the compiler doesn't check, unlike the
        /// nameof calls elsewhere. Renaming the bound properties means editing them here too.
        /// </summary>
        public void UpdateNamesGroups()
        {
            NotifyPropertyChanged("GroupsComboS1");
            NotifyPropertyChanged("GroupsComboS2");
        }

        /// <summary>
        /// For example, with PickedSignal 2 and a map holding one type-1 and one type-2 input, the
        /// map is checked, the first input is unchecked and the second is checked.
        /// </summary>
        public void UpdatePickedSignal()
        {
            foreach (var mm in MemoryMaps60870)
            {
                // Option 0 checks everything regardless of type. The map is checked when any of
                // its inputs matches; setting its flag copies it onto every input, so the inputs
                // are set after it.
                bool anyChecked = false;
                foreach (var mmi in mm.MemoryMap60870Inputs)
                    anyChecked |= PickedSignal == 0 || mmi.cardDataElementIecS1.ElementTypeIdentifier == PickedSignal;
                mm.IsChecked = anyChecked;
                foreach (var mmi in mm.MemoryMap60870Inputs)
                    mmi.IsChecked = PickedSignal == 0 || mmi.cardDataElementIecS1.ElementTypeIdentifier == PickedSignal;
            }
        }

        /// <summary>
        /// Unlike SetStartAddress, this changes every input, checked or not, and never touches
        /// server 1 addresses. For example, AddressServer1 15 with type 3 and OffsetTU 100 gives
        /// 115. In an unchecked context a uint sum past its maximum wraps around.
        /// </summary>
        public void UpdateOffsets()
        {
            foreach (var mm in MemoryMaps60870)
            {
                foreach (var mmi in mm.MemoryMap60870Inputs)
                {
                    uint offset = 0;
                    switch (mmi.cardDataElementIecS1.ElementTypeIdentifier)
                    {
                        case 1: offset = OffsetTS; break;
                        case 2: offset = OffsetTI; break;
                        case 3: offset = OffsetTU; break;
                    }
                    mmi.AddressServer2 = mmi.AddressServer1 + offset;
                }
            }
        }
    }
}
