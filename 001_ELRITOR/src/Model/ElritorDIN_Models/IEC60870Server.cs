/*
 * Builds the list of IEC 60870 signal rows shown under one device module or under the
 * flexible-logic group, and keeps an "all checked" flag in step with them. The module constructor
 * fills rows from the extension input and output collections, matching each signal by id to an
 * element of the first IEC 104 server. The name-only constructor fills rows from the
 * flexible-logic bytecode instead. Each rebuild clears the list, re-wires every row's
 * CheckedChanged to UpdateIsCheckedParent and raises change notices. Setting IsChecked_Device
 * pushes the value to every row while a guard flag holds back the per-row notices.
 */
using Configuration.Sections;
using DeviceConfiguration.Sections;
using ELRITOR.Command;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Helpers;
using Configuration;

namespace ELRITOR.Model.ElritorDIN_Models {
	public class IEC60870Server : Notifier {

		public DeviceModel model { get { return DeviceModel.GetInstans(); } }
		public Configuration.Sections.Iec101Svr Iec101Svr { get { return model.Iec101Svr; } }
		public Configuration.Sections.Iec104Svr Iec104Svr { get { return model.Iec104Svr; } }

		public bool IsChecked_Device {
			get {
				// True only when every row is checked; an empty list gives true, because All holds
				// for no elements.
				return MemoryMap60870Inputs.All(r => r.IsChecked) ? true : false;
			}
			set {
				// The guard stops each row's CheckedChanged callback from raising its own notice,
				// so a bulk change raises one notice after the loop; finally clears the guard even
				// if a row's setter throws.
				_updatingFromParent = true;
				try {
					foreach (var x in MemoryMap60870Inputs)
						x.IsChecked = value;
				}
				finally {
					_updatingFromParent = false;
				}
				NotifyPropertyChanged(nameof(IsChecked_Device));
			}
		}

		private bool isNotExpanded;
		public bool IsNotExpanded {
			get { return isNotExpanded; }
			set {
				isNotExpanded = value;
				NotifyPropertyChanged(nameof(IsNotExpanded));
			}
		}

		private ObservableCollection<MemoryMaps60870Input> memoryMap60870Inputs = new ObservableCollection<MemoryMaps60870Input>();
		public ObservableCollection<MemoryMaps60870Input> MemoryMap60870Inputs {
			get { return memoryMap60870Inputs; }
			set {
				memoryMap60870Inputs = value;
				NotifyPropertyChanged(nameof(MemoryMap60870Inputs));
			}
		}

		public ElritorDINModule ElritorDINModule { get; private set; }
		public string name;
		public IEC60870Server(ElritorDINModule module) {
			this.ElritorDINModule = module;
			this.name = module.Name + " " + ElritorDinModuleInfo.GetDescription(module.Type);
			GetChildDiscreteAndAnalog();
			// The rebuild already subscribed the new rows, so this pair leaves exactly one handler
			// per row.
			UnSubscribeChangeChilds();
			SubscribeChangeChilds();
		}
		const int BaseTUCount = 128;
		const uint TuBaseSuffix = 1299;
		/// <summary>
		/// Signal ids pack a type code in the low byte (ZZ) and a module code in the next byte
		/// (YY); for id 0x1001, ZZ is 1 and YY is 16.
		/// </summary>
		private byte GetZZ(uint id) => (byte)(id & 0xFF);
		private byte GetYY(uint id) => (byte)((id >> 8) & 0xFF);
		private byte GetModuleYY(ElritorDINModule module) {
			byte uid = module.UID;
			// UID 0 maps to module code 5; any other UID maps to UID + 15, so UID 1 gives 16 and
			// UID 3 gives 18.
			return uid == 0 ? (byte)5 : (byte)((uid - 1) + 16);
		}
		public void GetChildDiscreteAndAnalog() {
			// The list is cleared before the null checks, so a missing module or server leaves it
			// empty.
			MemoryMap60870Inputs.Clear();
			if (ElritorDINModule == null) { return; }
			// Only the first IEC 104 server is searched: its TS group for discrete signals and its
			// TI group for analog ones.
			var serverIecTI = Iec104Svr?.ServerIec104List?.FirstOrDefault();
			if (serverIecTI == null) { return; }

			byte yy = GetModuleYY(ElritorDINModule);

			// Missing extension blocks become empty collections, so the filters below simply find
			// nothing.
			ObservableCollection<DInput> dInputExt = model.DInpExt?.DInputs ?? new ObservableCollection<DInput>();
			ObservableCollection<DOutput> dOutputExt = model.DOutExt?.DOutputs ?? new ObservableCollection<DOutput>();
			ObservableCollection<AInput> aInputExt = model.AInpExt?.AInputs ?? new ObservableCollection<AInput>();
			ObservableCollection<AOutput> aOutputExt = model.AOutExt?.AOutputs ?? new ObservableCollection<AOutput>();


			// Base and right discrete modules list discrete inputs (type 1) and outputs (type 2),
			// while analog left modules list analog inputs (7) and outputs (8). Each set is
			// ordered by Number, and a signal is kept only when the server has an element with the
			// same id.
			if (ElritorDINModule.Side == ModuleSide.Base || ElritorDINModule.Side == ModuleSide.DiscreteRight) {
				foreach (var di in dInputExt.Where(d => GetZZ(d.Id) == 1 && GetYY(d.Id) == yy).OrderBy(d => d.Number).ToList()) {
					var tsElem = serverIecTI.TSGroup.FirstOrDefault(e => e.UniqueSignalIdentifier == di.Id);
					if (tsElem != null)
						MemoryMap60870Inputs.Add(new MemoryMaps60870DI(tsElem, di));
				}

				foreach (var dout in dOutputExt.Where(d => GetZZ(d.SelfId) == 2 && GetYY(d.SelfId) == yy).OrderBy(d => d.Number).ToList()) {
					var tsElem = serverIecTI.TSGroup.FirstOrDefault(e => e.UniqueSignalIdentifier == dout.SelfId);
					if (tsElem != null)
						MemoryMap60870Inputs.Add(new MemoryMaps60870DO(tsElem, dout));
				}
			}
			if (ElritorDINModule.Side == ModuleSide.AnalogLeft) {
				foreach (var ai in aInputExt.Where(a => GetZZ(a.Id) == 7 && GetYY(a.Id) == yy).OrderBy(a => a.Number).ToList()) {
					var tiElem = serverIecTI.TIGroup.FirstOrDefault(e => e.UniqueSignalIdentifier == ai.Id);
					if (tiElem != null)
						MemoryMap60870Inputs.Add(new MemoryMaps60870AI(tiElem, ai));
				}

				foreach (var ao in aOutputExt.Where(a => GetZZ(a.SelfId) == 8 && GetYY(a.SelfId) == yy).OrderBy(a => a.Number).ToList()) {
					var tiElem = serverIecTI.TIGroup.FirstOrDefault(e => e.UniqueSignalIdentifier == ao.SelfId);
					if (tiElem != null)
						MemoryMap60870Inputs.Add(new MemoryMaps60870AO(tiElem, ao));
				}
			}

			// The base module (UID 0) also lists TInput entries, matched only against TU elements
			// whose id has 1299 in its low 16 bits.
			if (ElritorDINModule.UID == 0) {
				List<TInput> tInputExt = model.TInpExt?.TInputs ?? new List<TInput>();
				var tuBaseElements = serverIecTI.TUGroup.Where(e => (e.UniqueSignalIdentifier & 0xFFFF) == TuBaseSuffix).ToList();
				foreach (var tInput in tInputExt.OrderBy(t => t.Number)) {
					var tuElem = tuBaseElements.FirstOrDefault(e => e.UniqueSignalIdentifier == tInput.Id);
					if (tuElem != null)
						MemoryMap60870Inputs.Add(new MemoryMaps60870TUBase(tuElem, tInput));
				}
			}

			// Unsubscribing first keeps a second rebuild from attaching the handler twice to any
			// row that is still present.
			UnSubscribeChangeChilds();
			SubscribeChangeChilds();
			NotifyPropertyChanged(nameof(MemoryMap60870Inputs));
			NotifyPropertyChanged(nameof(IsChecked_Device));
		}

		bool _updatingFromParent;
		public string Name {
			get {
				return GetNameDevice();
			}
		}

		public virtual string GetNameDevice() {
			return name;
		}
		/// <summary>
		/// Each row calls this whenever its IsChecked is set; it is skipped during the device-level
		/// loop, so a bulk change raises one notice.
		/// </summary>
		public void UpdateIsCheckedParent() {
			if (_updatingFromParent)
				return;
			NotifyPropertyChanged(nameof(IsChecked_Device));
		}

		public void SubscribeChangeChilds() {
			foreach (var subscriber in MemoryMap60870Inputs) {
				subscriber.CheckedChanged += UpdateIsCheckedParent;
			}
		}

		public void UnSubscribeChangeChilds() {
			foreach (var subscriber in MemoryMap60870Inputs) {
				subscriber.CheckedChanged -= UpdateIsCheckedParent;
			}
		}

		/// <summary>
		/// Fills rows from flexible-logic discrete outputs (TS group) and analog outputs (TI
		/// group), each ordered by OutputOrder; a missing server or bytecode leaves the list empty.
		/// </summary>
		public void GetFLogicSignals() {
			MemoryMap60870Inputs.Clear();
			var serverIecTI = Iec104Svr?.ServerIec104List?.FirstOrDefault();
			if (serverIecTI == null) return;

			var flByteCode = model.FLByteCode;
			if (flByteCode == null) return;

			if (flByteCode.DiscreteOutputSignalProps != null) {
				foreach (var flDo in flByteCode.DiscreteOutputSignalProps.OrderBy(d => d.OutputOrder)) {
					var tsElem = serverIecTI.TSGroup.FirstOrDefault(x => x.UniqueSignalIdentifier == flDo.Id);
					if (tsElem != null)
						MemoryMap60870Inputs.Add(new MemoryMaps60870FLDO(tsElem, flDo));
				}
			}

			if (flByteCode.AnalogOutputSignalProps != null) {
				foreach (var flAo in flByteCode.AnalogOutputSignalProps.OrderBy(a => a.OutputOrder)) {
					var tiElem = serverIecTI.TIGroup.FirstOrDefault(x => x.UniqueSignalIdentifier == flAo.Id);
					if (tiElem != null)
						MemoryMap60870Inputs.Add(new MemoryMaps60870FLAO(tiElem, flAo));
				}
			}
			UnSubscribeChangeChilds();
			SubscribeChangeChilds();
			NotifyPropertyChanged(nameof(MemoryMap60870Inputs));
			NotifyPropertyChanged(nameof(IsChecked_Device));
		}

		/// <summary>
		/// Used for the flexible-logic node, so ElritorDINModule stays null.
		/// </summary>
		public IEC60870Server(string name) {
			this.name = name;
			GetFLogicSignals();
			// GetFLogicSignals already subscribes when it reaches the end, so rows built there are
			// unsubscribed first to keep a single handler.
			UnSubscribeChangeChilds();
			SubscribeChangeChilds();
		}
	}
}
