/*
 * Builds the Modbus signal rows that belong to one DIN module, to the flexible-logic program, or
 * to a given subset of another group, and keeps a group checkbox in step with them. Module rows
 * are found by matching the two low bytes of each signal id against the module, then pairing each
 * signal with the CardDataElement of the same id in the Modbus server card data. Signals without
 * such an element are skipped. The group IsChecked is computed from the children on every read,
 * and children call back through CheckedChanged, which is hooked only after the collection is
 * filled.
 */
using Configuration.Sections;
using DeviceConfiguration.Sections;
using Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ELRITOR.Model.ElritorDIN_Models
{
    public class ModbusServer : Notifier
    {
        private bool isChecked;
        /// <summary>
        /// Set while IsChecked pushes a value down, so the children's callbacks do not each raise a
        /// group notification.
        /// </summary>
        private bool _updatingFromParent = false;

        public string name;
        private bool isNotExpanded;

        public DeviceModel model => DeviceModel.GetInstans();
        public bool IsChecked
        {
            get
            {
                // Recomputed on each read: true only if every child is checked, and also true for
                // an empty group.
                isChecked = ModbusInputs.All(r => r.IsChecked) ? true : false;

                return isChecked;
            }
            set
            {
                _updatingFromParent = true;

                try
                {
                    foreach (var item in ModbusInputs)
                    {
                        item.IsChecked = value;
                    }
                }
                finally
                {
                    // The finally block clears the flag even if a child's handler throws, so later
                    // child changes still reach the group.
                    _updatingFromParent = false;
                }

                // This one notification replaces the suppressed per-child ones.
                NotifyPropertyChanged(nameof(IsChecked));
            }
        }

        public bool IsNotExpanded
        {
            get { return isNotExpanded; }
            set
            {
                isNotExpanded = value;
                NotifyPropertyChanged(nameof(IsNotExpanded));
            }
        }

        /// <summary>
        /// ZZ is the lowest byte of a signal id and YY the next one; 0x0501 gives ZZ 0x01 and YY
        /// 0x05.
        /// </summary>
        private byte GetZZ(uint id) => (byte)(id & 0xFF);
        private byte GetYY(uint id) => (byte)((id >> 8) & 0xFF);

        private byte GetModuleYY(ElritorDINModule module)
        {
            var uid = module.UID;
            // The head module (UID 0) maps to YY 0x05. Other modules start at 16, so UID 1 gives
            // 0x10 and UID 3 gives 0x12.
            if (uid == 0)
                return 0x05;
            return (byte)(uid - 1 + 16);
        }

        public string NameDevice => GetNameDevice();
        public virtual string GetNameDevice()
        {
            return name;
        }

        public void UpdateIsCheckedParent()
        {
            // Skipped while the group itself is pushing a value down.
            if (_updatingFromParent)
                return;
            NotifyPropertyChanged(nameof(this.IsChecked));
        }

        public void SubscribeChangeChilds()
        {
            foreach (var item in this.ModbusInputs)
            {
                // Each += adds another handler, so repeated calls are paired with
                // UnSubscribeChangeChilds to keep one handler per row.
                item.CheckedChanged += UpdateIsCheckedParent;
            }
        }

        public void UnSubscribeChangeChilds()
        {
            foreach (var item in this.ModbusInputs)
            {
                item.CheckedChanged -= UpdateIsCheckedParent;
            }
        }

        public ObservableCollection<ModbusInputs> ModbusInputs { get; set; } = new ObservableCollection<ModbusInputs>();

        public ModbusServer(ElritorDINModule module)
        {
            ElritorDINModule = module;

            // The display name joins the module name with the description of its module type.
            name = module.Name + " " + ElritorDinModuleInfo.GetDescription(module.Type);

            GetChildSignalsModule();



            // Subscribes only after the rows exist, because GetChildSignalsModule adds items
            // without hooking them.
            SubscribeChangeChilds();
        }
        public void GetChildSignalsModule()
        {
            // Clears first, so an early return below leaves the group empty rather than holding
            // the old rows.
            ModbusInputs.Clear();

            if (ElritorDINModule == null)
                return;

            var modbusSvr = model.ModbusSvr;
            if (modbusSvr == null || modbusSvr.CardData == null)
                return;

            var cardData = modbusSvr.CardData;

            byte yy = GetModuleYY(ElritorDINModule);

            // дискретные входы/выходы для Side == _2 (Both) или _0 (Digital)
            if (ElritorDINModule.Side == ModuleSide.Base || ElritorDINModule.Side == ModuleSide.DiscreteRight)
            {
                // DI
                if (model.DInpExt?.DInputs != null)
                {
                    // DI ids must have ZZ 0x01 and this module's YY. Each input appears only when
                    // TSList holds an element with the same id, in order of input number.
                    foreach (var dinput in model.DInpExt.DInputs
                        .Where(d => GetZZ(d.Id) == 0x01 && GetYY(d.Id) == yy)
                        .OrderBy(d => d.Number))
                    {
                        var el = cardData.TSList.FirstOrDefault(e => e.UniqueSignalIdentifier == dinput.Id);
                        if (el != null)
                            ModbusInputs.Add(new ModbusDI(el, dinput));
                    }
                }

                // DO
                if (model.DOutExt?.DOutputs != null)
                {
                    // Outputs are matched on SelfId with ZZ 0x02 and likewise need an element in
                    // TSList.
                    foreach (var dout in model.DOutExt.DOutputs
                        .Where(d => GetZZ(d.SelfId) == 0x02 && GetYY(d.SelfId) == yy)
                        .OrderBy(d => d.Number))
                    {
                        var el = cardData.TSList.FirstOrDefault(e => e.UniqueSignalIdentifier == dout.SelfId);
                        if (el != null)
                            ModbusInputs.Add(new ModbusDO(el, dout));
                    }
                }
            }

            // аналоговые входы/выходы для Side == Analog
            if (ElritorDINModule.Side == ModuleSide.AnalogLeft)
            {
                // AI
                if (model.AInpExt?.AInputs != null)
                {
                    // Analog rows exist only for AnalogLeft modules; inputs match ZZ 0x07 and are
                    // looked up in TIList.
                    foreach (var ainput in model.AInpExt.AInputs
                        .Where(a => GetZZ(a.Id) == 0x07 && GetYY(a.Id) == yy)
                        .OrderBy(a => a.Number))
                    {
                        var el = cardData.TIList.FirstOrDefault(e => e.UniqueSignalIdentifier == ainput.Id);
                        if (el != null)
                            ModbusInputs.Add(new ModbusAI(el, ainput));
                    }
                }

                // AO
                if (model.AOutExt?.AOutputs != null)
                {
                    // Analog outputs match ZZ 0x08 on SelfId and are also looked up in TIList.
                    foreach (var aout in model.AOutExt.AOutputs
                        .Where(a => GetZZ(a.SelfId) == 0x08 && GetYY(a.SelfId) == yy)
                        .OrderBy(a => a.Number))
                    {
                        var el = cardData.TIList.FirstOrDefault(e => e.UniqueSignalIdentifier == aout.SelfId);
                        if (el != null)
                            ModbusInputs.Add(new ModbusAO(el, aout));
                    }

                }
            }

            // дополнительные сигналы только для головного модуля ДКВУ
            if (ElritorDINModule.UID == 0)
            {
                // TU — серверные
                var tInputs = model.TInpExt?.TInputs ?? new List<TInput>();
                // Only for the head module: elements whose id has low 16 bits equal to 1299, taken
                // in id order, each needing a TInput with the same Id. A missing TInpExt gives an
                // empty list, so no TU rows appear.
                var tuServerElements = cardData.TUList
                    .Where(e => (e.UniqueSignalIdentifier & 0xFFFF) == 1299)
                    .OrderBy(e => e.UniqueSignalIdentifier);

                foreach (var tuEl in tuServerElements)
                {
                    var tinput = tInputs.FirstOrDefault(t => t.Id == tuEl.UniqueSignalIdentifier);

                    if (tinput != null)
                        ModbusInputs.Add(new ModbusTU(tuEl, tinput));
                }
            }
        }


        public void GetSignalFLogic()
        {
            // Unsubscribes before clearing, so the removed rows no longer call back into this
            // group.
            UnSubscribeChangeChilds();
            ModbusInputs.Clear();

            // If either source is missing, the group stays empty and no change notification is
            // raised.
            if (model.ModbusSvr?.CardData == null || model.FLByteCode == null)
                return;

            var cardData = model.ModbusSvr.CardData;

            if (model.FLByteCode.DiscreteOutputSignalProps != null)
            {
                // CardDataElement для дискретных выходов FL хранится в TSList
                foreach (var flDo in model.FLByteCode.DiscreteOutputSignalProps.OrderBy(d => d.OutputOrder))
                {
                    var el = cardData.TSList.FirstOrDefault(e => e.UniqueSignalIdentifier == flDo.Id);
                    if (el != null)
                        ModbusInputs.Add(new FlexibleDO(el, flDo));
                }
            }

            if (model.FLByteCode.AnalogOutputSignalProps != null)
            {
                // CardDataElement для аналоговых выходов FL хранится в TIList
                foreach (var flAo in model.FLByteCode.AnalogOutputSignalProps.OrderBy(a => a.OutputOrder))
                {
                    var el = cardData.TIList.FirstOrDefault(e => e.UniqueSignalIdentifier == flAo.Id);
                    if (el != null)
                        ModbusInputs.Add(new FlexibleAO(el, flAo));
                }
            }

            // Unsubscribing and then subscribing leaves exactly one handler per row. The two
            // notifications refresh the refilled collection and the recomputed group state.
            UnSubscribeChangeChilds();
            SubscribeChangeChilds();
            NotifyPropertyChanged(nameof(ModbusInputs));
            NotifyPropertyChanged(nameof(IsChecked));
        }

        public ModbusServer(string nameFL)
        {
            // ElritorDINModule stays null for this group, and the repeated unsubscribe and
            // subscribe still leave one handler per row.
            name = nameFL;
            GetSignalFLogic();
            UnSubscribeChangeChilds();
            SubscribeChangeChilds();
        }

        private ElritorDINModule ElritorDINModule { get; set; }

        public ModbusServer(ModbusServer server, IEnumerable<ModbusInputs> inputs)
        {
            // Copies the name and wraps the given rows in a new collection. The rows are the same
            // objects, so each also keeps any handler from its original group.
            name = server.NameDevice ;
            this.ModbusInputs = new ObservableCollection<ModbusInputs>(inputs);
            SubscribeChangeChilds();
            
        }
    }
}
