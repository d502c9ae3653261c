/*
 * Builds a checkable tree node that groups signal items (ModbusInputs) under one named server and
 * keeps the parent check box in step with its children. Children come from the shared DeviceModel.
 * Each device signal is paired with the card-data entry whose UniqueSignalIdentifier matches its
 * id, and the constructor's name decides which group is loaded. IsChecked is worked out from the
 * children on every read, and a write pushes the value down to each child. Child CheckedChanged
 * events come back through UpdateIsCheckedParent. The _updatingFromParent flag silences it during
 * a bulk write, so bound views get one notification instead of one per child.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Configuration.Sections;
using DeviceConfiguration.Sections;

namespace ELRITOR.Model.HibiscusModels
{
    public class ModbusServer : Notifier
    {
        private bool isChecked = false;
        /// <summary>
        /// Set only while the IsChecked setter is pushing a value to the children;
        /// UpdateIsCheckedParent reads it to skip per-child notifications.
        /// </summary>
        private bool _updatingFromParent;
        private bool isNotExpanded = false;

        public DeviceModel model { get => DeviceModel.GetInstans(); }

        public bool IsChecked
        {
            get
            {                
                // Recomputed on every read rather than taken from the field. It is true only when
                // every child is checked, and also true for an empty collection because All holds
                // vacuously. For example, three children with one unchecked give false.
                isChecked = ModbusInputs.All(r => r.IsChecked) ? true : false;
                return isChecked;
            }

            set
            {
                // Raised before the loop so that each child's CheckedChanged, which calls
                // UpdateIsCheckedParent, returns early instead of raising IsChecked once per
                // child.
                _updatingFromParent = true;
                try
                {
                    foreach (var child in ModbusInputs)
                    {
                        child.IsChecked = value;
                    }                    
                }
                finally
                {
                    // Reset in finally so a child setter that throws cannot leave parent
                    // notifications switched off.
                    _updatingFromParent = false;
                }

                NotifyPropertyChanged("IsChecked");
            }
        }

        public bool IsNotExpanded
        {
            get => isNotExpanded;
            set
            {
                isNotExpanded = value;
                NotifyPropertyChanged("IsNotExpanded");
            }
        }

        public string name;

        //подчиненные модбаса
        public ObservableCollection<ModbusInputs> ModbusInputs { get; set; } = new ObservableCollection<ModbusInputs>();

        //подчиненные доп модуля
        public void GetChildDiscreteAndAnalog()
        {
            // Every device signal gets a child even when no card-data entry matches, in which case
            // FirstOrDefault passes null into the item. Discrete signals are looked up in TSList
            // and analog ones in TIList; inputs match on Id and outputs on SelfId.
            foreach (DInput di in model.DInpExt1.DInputs)
            {
                var tsel = model.ModbusSvr.CardData.TSList.FirstOrDefault(r => r.UniqueSignalIdentifier == di.Id);
                ModbusInputs.Add(new ModbusDI(tsel, di));
            }

            foreach (DOutput dO in model.DOutExt1.DOutputs)
            {
                var tsel = model.ModbusSvr.CardData.TSList.FirstOrDefault(r => r.UniqueSignalIdentifier == dO.SelfId);
                ModbusInputs.Add(new ModbusDO(tsel, dO));
            }

            foreach (AInput ai in model.AInpExt1.AInputs)
            {
                var tiel = model.ModbusSvr.CardData.TIList.FirstOrDefault(r => r.UniqueSignalIdentifier == ai.Id);
                ModbusInputs.Add(new ModbusAI(tiel, ai) { ModbusCommand = 3, TypeData = 6 });
            }

            foreach (AOutput ao in model.AOutExt1.AOutputs)
            {
                var tiel = model.ModbusSvr.CardData.TIList.FirstOrDefault(r => r.UniqueSignalIdentifier == ao.SelfId);
                ModbusInputs.Add(new ModbusAO(tiel, ao) { ModbusCommand = 3, TypeData = 6 });
            }
        }

        public void GetChildFlexibleLogic()
        {
            foreach (DiscreteOutputSignalProperties dFLOutput in model.FLByteCode.DiscreteOutputSignalProps)
            {
                var tsel = model.ModbusSvr.CardData.TSList.FirstOrDefault(r => r.UniqueSignalIdentifier == dFLOutput.Id);
                ModbusInputs.Add(new FlexibleDO(tsel, dFLOutput));
            }

            foreach (AnalogOutputSignalProperties aFLOutput in model.FLByteCode.AnalogOutputSignalProps)
            {
                var tiel = model.ModbusSvr.CardData.TIList.FirstOrDefault(r => r.UniqueSignalIdentifier == aFLOutput.Id);
                ModbusInputs.Add(new FlexibleAO(tiel, aFLOutput) { ModbusCommand = 3, TypeData = 6 });
            }

            foreach (TeleControlInputSignalProperties teleControlSignal in model.FLByteCode.TeleControlInputSignalProps)
            {
                // Telecontrol inputs are looked up in TUList, not TIList.
                var tuel = model.ModbusSvr.CardData.TUList.FirstOrDefault(r => r.UniqueSignalIdentifier == teleControlSignal.Id);
                ModbusInputs.Add(new FlexibleTC(tuel, teleControlSignal));
            }
        }
        public ModbusServer(string name)
        {
            this.name = name;

            // Only the two names below load children. Any other name leaves ModbusInputs empty, so
            // IsChecked then reads true.
            switch (name)
            {
                case "Дополнительный модуль":
                    GetChildDiscreteAndAnalog();
                    break;
                case "Гибкая логика":
                    GetChildFlexibleLogic();
                    break;
                default:break;
            }

            // Subscribes only the items present at this moment. Items added later, or a collection
            // assigned to ModbusInputs later, are not wired up unless this is called again.
            SubscribeChangeChilds();
        }

        public string NameDevice => GetNameDevice();

        /// <summary>
        /// Derived servers override this to show their client's device name; NameDevice goes
        /// through it, so it reflects the override.
        /// </summary>
        public virtual string GetNameDevice() => name;
        /// <summary>
        /// Identity used to tell server nodes apart: the name here, the client object in the
        /// derived servers.
        /// </summary>
        public virtual object DeviceKey => name;

        public void UpdateIsCheckedParent()
        {
            if (_updatingFromParent) return;
            NotifyPropertyChanged("IsChecked");
        }

        public void SubscribeChangeChilds()
        {
            foreach (var child in ModbusInputs)
            {
                child.CheckedChanged += UpdateIsCheckedParent;
            }
        }

        public void UnSubscribeChangeChilds()
        {
            foreach (var child in ModbusInputs)
            {
                child.CheckedChanged -= UpdateIsCheckedParent;
            }
        }

        /// <summary>
        /// Builds a plain ModbusServer around a chosen subset of items. It takes the source
        /// server's display name through NameDevice and does not run the name switch. The new
        /// collection holds the same item objects, and these are then also subscribed to this node.
        /// </summary>
        public ModbusServer(ModbusServer server, IEnumerable<ModbusInputs> inputs)
        {
            name = server.NameDevice;
            ModbusInputs = new ObservableCollection<ModbusInputs>(inputs);
            SubscribeChangeChilds();
        }
    }
}
