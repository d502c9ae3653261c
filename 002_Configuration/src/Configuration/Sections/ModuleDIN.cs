/*
 * Holds one base module plus ordered analog and discrete module lists, and converts them to and
 * from a flat record. The record is a 6-byte header (4-byte version, analog count, discrete count)
 * followed by 6-byte module records: base first, then analog, then discrete. FromByteArray
 * rebuilds the collections from a buffer. ToByteArray recomputes the counts from the current
 * collections and renumbers module UIDs before writing. GetDefaultConfig builds a preset layout,
 * and UpdateLists and UpdateModuleVariables push refreshes to bound views after lists or module
 * contents change.
 */
using DeviceConfiguration;
using DeviceConfiguration.Sections;
using DeviceConfiguration.Utils;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Configuration.Sections
{
    public class ModuleDIN : Notifier, IBodySection
    {
        /// <summary>
        /// Set from the section header by FromByteArray, overwritten with the caller's value by
        /// ToByteArray, and returned by GetVersion.
        /// </summary>
        public uint Version = 1;
        /// <summary>
        /// These counts match the collection sizes only right after FromByteArray or ToByteArray;
        /// editing the collections between those calls leaves them stale.
        /// </summary>
        public byte CountAnalogModules { get; set; }
        public byte CountDiscreteModules { get; set; }

        /// <summary>
        /// The 4-byte version plus the two count bytes.
        /// </summary>
        private const int HeaderSize = 6;

        public ElritorDINModule BaseModule { get; set; }
        public ObservableCollection<ElritorDINModule> AnalogModules { get; }  = new ObservableCollection<ElritorDINModule>();
        /// <summary>
        /// Built anew on every read, so it is a separate reversed copy: adding to it does not
        /// change AnalogModules, and views see new contents only after an "AnalogModulesReverse"
        /// notification.
        /// </summary>
        public ObservableCollection<ElritorDINModule> AnalogModulesReverse =>
            new ObservableCollection<ElritorDINModule>(AnalogModules.Reverse());
        public ObservableCollection<ElritorDINModule> DiscreteModules { get; } = new ObservableCollection<ElritorDINModule>();

        /// <summary>
        /// Needed after the lists are refilled so bindings re-read all three, including the
        /// reversed copy, which has no change events of its own.
        /// </summary>
        public void UpdateLists()
        {
            NotifyPropertyChanged("AnalogModules");
            NotifyPropertyChanged("DiscreteModules");
            NotifyPropertyChanged("AnalogModulesReverse");
        }

        /// <summary>
        /// BaseModule may be null here, but every list entry is expected to be set.
        /// </summary>
        public void UpdateModuleVariables()
        {
            BaseModule?.UpdateData();
            foreach (var module in AnalogModules)
            {
                module.UpdateData();
            }
            foreach (var module in DiscreteModules)
            {
                module.UpdateData();
            }
        }

        /// <summary>
        /// The version and size arguments are not consulted; the section version comes from the
        /// bytes themselves. Example: counts 2 and 8 mean 6 + (1 + 2 + 8) * 6 = 72 bytes are read
        /// from offset. The method returns SUCCESS whenever it completes.
        /// </summary>
        public CfgResultCode FromByteArray(uint version, byte[] bytes, int offset, int size)
        {
            int currentOffset = offset;

            Version = BitConverter.ToUInt32(bytes, currentOffset);
            currentOffset += sizeof(UInt32);

            CountAnalogModules = bytes[currentOffset++];
            CountDiscreteModules = bytes[currentOffset++];

            // The base record always follows the header, even when both counts are zero.
            BaseModule = new ElritorDINModule();
            BaseModule.FromByteArray(bytes, currentOffset);
            currentOffset += 6;

            // Clearing rather than replacing keeps the same collection instances that views are
            // bound to.
            AnalogModules.Clear();
            for (int i = 0; i < CountAnalogModules; i++)
            {
                var module = new ElritorDINModule();
                module.FromByteArray(bytes, currentOffset);
                currentOffset += 6;
                AnalogModules.Add(module);
            }

            DiscreteModules.Clear();
            for (int i = 0; i < CountDiscreteModules; i++)
            {
                var module = new ElritorDINModule();
                module.FromByteArray(bytes, currentOffset);
                currentOffset += 6;
                DiscreteModules.Add(module);
            }

            UpdateLists();

            return CfgResultCode.SUCCESS;
        }

        public uint GetVersion()
        {
            return Version;
        }

        /// <summary>
        /// Sizes the buffer from the live collections, so every module gets a record. Example: 1
        /// base + 2 analog + 8 discrete give 6 + 11 * 6 = 72 bytes. Writing starts at index 0 of a
        /// new array.
        /// </summary>
        public byte[] ToByteArray(uint version)
        {
            Version = version;
            CountAnalogModules = (byte)AnalogModules.Count;
            CountDiscreteModules = (byte)DiscreteModules.Count;
            int countModAll = 1 + CountAnalogModules + CountDiscreteModules;

            int bytesSize = HeaderSize + countModAll * ElritorDINModule.ModuleRecordSize;
            var bytes = new byte[bytesSize];
            int currentOffset = 0;

            Array.Copy(BitConverter.GetBytes(Version), 0, bytes, currentOffset, sizeof(uint));
            currentOffset += sizeof(uint);

            bytes[currentOffset++] = CountAnalogModules;
            bytes[currentOffset++] = CountDiscreteModules;

            // UIDs are assigned as records are written: the base gets 0 and the analog modules 1,
            // 2 and so on.
            byte UID = 0;

            BaseModule.UID = UID++;
            BaseModule.ToByteArray(bytes, currentOffset);
            currentOffset += ElritorDINModule.ModuleRecordSize;

            foreach (var module in AnalogModules)
            {
                module.UID = UID++;
                module.ToByteArray(bytes, currentOffset);
                currentOffset += ElritorDINModule.ModuleRecordSize;
            }

            // Discrete numbering restarts at 1, so with two analog modules the first discrete
            // module also gets UID 1; a UID is distinct only within its side.
            UID = 1;

            foreach (var module in DiscreteModules)
            {
                module.UID = UID++;
                module.ToByteArray(bytes, currentOffset);
                currentOffset += ElritorDINModule.ModuleRecordSize;
            }

            return bytes;
        }

        /// <summary>
        /// The version argument is not applied, so Version stays 1. The collection initializers add
        /// to the get-only lists rather than replacing them, giving two analog and eight discrete
        /// modules in the listed order.
        /// </summary>
        public static ModuleDIN GetDefaultConfig(UInt32 version = 1)
        {
            return new ModuleDIN
            {
                BaseModule = ElritorDinModuleInfo.CreateModule(ModuleType.Base220V, ModuleSide.Base),
                AnalogModules = {
                    ElritorDinModuleInfo.CreateModule(ModuleType.Analog_4AI4AO, ModuleSide.AnalogLeft),
                    ElritorDinModuleInfo.CreateModule(ModuleType.Analog_8U, ModuleSide.AnalogLeft),
                },
                DiscreteModules = {
                    ElritorDinModuleInfo.CreateModule(ModuleType.Discrete_8DI4DO_24V, ModuleSide.DiscreteRight),
                    ElritorDinModuleInfo.CreateModule(ModuleType.Discrete_16DI_220V, ModuleSide.DiscreteRight),
                    ElritorDinModuleInfo.CreateModule(ModuleType.Discrete_8DI4DO_220V, ModuleSide.DiscreteRight),
                    ElritorDinModuleInfo.CreateModule(ModuleType.Discrete_18DO, ModuleSide.DiscreteRight),
                    ElritorDinModuleInfo.CreateModule(ModuleType.Discrete_8DI_24V, ModuleSide.DiscreteRight),
                    ElritorDinModuleInfo.CreateModule(ModuleType.Discrete_12DO, ModuleSide.DiscreteRight),
                    ElritorDinModuleInfo.CreateModule(ModuleType.Discrete_8DI_220V, ModuleSide.DiscreteRight),
                    ElritorDinModuleInfo.CreateModule(ModuleType.Discrete_16DI_24V, ModuleSide.DiscreteRight),
                }
            };
        }
    }
}
