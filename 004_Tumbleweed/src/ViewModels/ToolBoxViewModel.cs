/*
 * Defines the element palette as a set of groups, each with a caption, an expanded flag and an
 * observable list of ToolBoxData entries. Each group's UpdateItems empties its list and refills it
 * in a fixed order. It creates one entry per function-block type, passing a key string, the type's
 * library name, the CLR type and two numbers. Some groups read the device's type and subtype to
 * add or leave out entries, so UpdateItems must run again whenever the device changes for the
 * palette to match it. IsExpanded is the only other state.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Tumbleweed.Helpers;
using Tumbleweed.FunctionalElements;

namespace Tumbleweed.ViewModels
{
    /// <summary>
    /// Subclasses supply only the caption and the refill logic. The item collection is created once
    /// with the instance and afterwards only its contents change, so a binding to ToolBoxItems
    /// never has to be reattached.
    /// </summary>
    abstract class ToolBoxViewModel : INotifyPropertyChanged
    {
        private bool isExpanded;

        public abstract string Header { get; }
        public ObservableCollection<ToolBoxData> ToolBoxItems { get; } = new ObservableCollection<ToolBoxData>();

        /// <summary>
        /// Every group clears ToolBoxItems and then adds the entries that apply to the given
        /// device, so calling it twice gives the same list, not a doubled one. Groups that read the
        /// device's Type throw on a null device; the others never touch it.
        /// </summary>
        public abstract void UpdateItems(DeviceViewModel DeviceVM);

        public bool IsExpanded
        {
            get => isExpanded;
            set
            {
                // Assigning the current value again raises nothing, so re-asserting the state from
                // the view produces no notice.
                if (isExpanded != value)
                {
                    isExpanded = value;
                    NotifyPropertyChanged(nameof(IsExpanded));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling member's name only when no name is passed;
        /// IsExpanded passes its own explicitly.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    sealed class ComparisonToolBoxViewModel : ToolBoxViewModel
    {
        public override string Header => "Операции сравнения";

        public override void UpdateItems(DeviceViewModel deviceVM)
        {
            // Clear raises one reset notice, then each Add raises its own, so a bound view
            // rebuilds in exactly the order shown.
            ToolBoxItems.Clear();
            ToolBoxItems.Add(new ToolBoxData("EqualDrawing", Equal.TypeNameForLibrary, typeof(Equal), 66.75, 50));
            ToolBoxItems.Add(new ToolBoxData("NotEqualDrawing", NotEqual.TypeNameForLibrary, typeof(NotEqual), 66.75, 50));
            ToolBoxItems.Add(new ToolBoxData("GreaterDrawing", Greater.TypeNameForLibrary, typeof(Greater), 66.75, 50));
            ToolBoxItems.Add(new ToolBoxData("GreaterOrEqualDrawing", GreaterOrEqual.TypeNameForLibrary, typeof(GreaterOrEqual), 66.75, 50));
            ToolBoxItems.Add(new ToolBoxData("LessDrawing", Less.TypeNameForLibrary, typeof(Less), 66.75, 50));
            ToolBoxItems.Add(new ToolBoxData("LessOrEqualDrawing", LessOrEqual.TypeNameForLibrary, typeof(LessOrEqual), 66.75, 50));
            // The two hysteresis variants get larger numbers than the six plain comparisons, which
            // all share the same pair.
            ToolBoxItems.Add(new ToolBoxData("GreaterWithHysteresisDrawing", GreaterWithHysteresis.TypeNameForLibrary, typeof(GreaterWithHysteresis), 91.75, 75));
            ToolBoxItems.Add(new ToolBoxData("LessWithHysteresisDrawing", LessWithHysteresis.TypeNameForLibrary, typeof(LessWithHysteresis), 91.75, 75));
        }
    }

    /// <summary>
    /// This group and ClockToolBoxViewModel are not sealed, so a subclass can override UpdateItems;
    /// the other groups cannot be derived from.
    /// </summary>
    class AlgebraicElementToolBoxViewModel : ToolBoxViewModel
    {
        public override string Header => "Алгебраические операции";

        public override void UpdateItems(DeviceViewModel deviceVM)
        {
            ToolBoxItems.Clear();
            ToolBoxItems.Add(new ToolBoxData("MultiplicationDrawing", Multiplication.TypeNameForLibrary, typeof(Multiplication), 66.75, 50));
            ToolBoxItems.Add(new ToolBoxData("AdditionDrawing", Addition.TypeNameForLibrary, typeof(Addition), 66.75, 50));
            ToolBoxItems.Add(new ToolBoxData("SubtractionDrawing", Subtraction.TypeNameForLibrary, typeof(Subtraction), 66.75, 50));
            ToolBoxItems.Add(new ToolBoxData("DivisionDrawing", Division.TypeNameForLibrary, typeof(Division), 66.75, 50));
            ToolBoxItems.Add(new ToolBoxData("ModulusDrawing", Modulus.TypeNameForLibrary, typeof(Modulus), 66.75, 25));
        }
    }

    class ClockToolBoxViewModel : ToolBoxViewModel
    {
        public override string Header => "Часы";

        public override void UpdateItems(DeviceViewModel deviceVM)
        {
            // Same entries for every device; the device argument is not read.
            ToolBoxItems.Clear();
            ToolBoxItems.Add(new ToolBoxData("AlarmClockDrawing", AlarmClock.TypeNameForLibrary, typeof(AlarmClock), 133.25, 50));
            ToolBoxItems.Add(new ToolBoxData("StopwatchDrawing", Stopwatch.TypeNameForLibrary, typeof(Stopwatch), 116.75, 75));
        }
    }

    sealed class CounterToolBoxViewModel : ToolBoxViewModel
    {
        public override string Header => "Счётчики";

        public override void UpdateItems(DeviceViewModel deviceVM)
        {
            // Each of the three counters gets its own pair of numbers, and all share the first
            // value.
            ToolBoxItems.Clear();
            ToolBoxItems.Add(new ToolBoxData("CounterDrawing", Counter.TypeNameForLibrary, typeof(Counter), 141.75, 175));
            ToolBoxItems.Add(new ToolBoxData("DownCounterDrawing", DownCounter.TypeNameForLibrary, typeof(DownCounter), 141.75, 100));
            ToolBoxItems.Add(new ToolBoxData("UpCounterDrawing", UpCounter.TypeNameForLibrary, typeof(UpCounter), 141.75, 100));
        }
    }

    sealed class MiscellaneousToolBoxViewModel : ToolBoxViewModel
    {
        public override string Header => "Разное";

        public override void UpdateItems(DeviceViewModel deviceVM)
        {
            // Selector, MinMax and Limit are offered to every device. The entries below depend on
            // the device's type and subtype.
            ToolBoxItems.Clear();
            ToolBoxItems.Add(new ToolBoxData("SelectorDrawing", Selector.TypeNameForLibrary, typeof(Selector), 116.75, 75));
            ToolBoxItems.Add(new ToolBoxData("MinMaxDrawing", MinMax.TypeNameForLibrary, typeof(MinMax), 91.75, 75));
            ToolBoxItems.Add(new ToolBoxData("LimitDrawing", Limit.TypeNameForLibrary, typeof(Limit), 116.75, 75));
            // PIDController appears only for Iris devices, whatever their subtype.
            if (deviceVM.Type == DeviceViewModel.DeviceType.Iris)
                ToolBoxItems.Add(new ToolBoxData("PIDControllerDrawing", PIDController.TypeNameForLibrary, typeof(PIDController), 166.75, 200));
            // The two filter blocks need both conditions at once. A Elritor device with any other
            // subtype, or a DIN device of another type, gets neither.
            if (deviceVM.Type == DeviceViewModel.DeviceType.Elritor && deviceVM.Subtype == DeviceViewModel.DeviceSubtype.DIN)
            {
                ToolBoxItems.Add(new ToolBoxData("V1V23V0FilterByPhaseValuesDrawing", V1V23V0FilterByPhaseValues.TypeNameForLibrary, typeof(V1V23V0FilterByPhaseValues), 116.75, 150));
                ToolBoxItems.Add(new ToolBoxData("U1U2FilterByPhaseToPhaseVoltagesDrawing", U1U2FilterByPhaseToPhaseVoltages.TypeNameForLibrary, typeof(U1U2FilterByPhaseToPhaseVoltages), 116.75, 100));
            }
        }
    }

    sealed class SwitchToolBoxViewModel : ToolBoxViewModel
    {
        public override string Header => "Ключи";

        public override void UpdateItems(DeviceViewModel deviceVM)
        {
            // Device-independent: the same two entries for every device.
            ToolBoxItems.Clear();
            ToolBoxItems.Add(new ToolBoxData("NOSwitchDrawing", NOSwitch.TypeNameForLibrary, typeof(NOSwitch), 150, 50));
            ToolBoxItems.Add(new ToolBoxData("NCSwitchDrawing", NCSwitch.TypeNameForLibrary, typeof(NCSwitch), 150, 50));
        }
    }

    sealed class PulseShaperToolBoxViewModel : ToolBoxViewModel
    {
        public override string Header => "Формирователи импульса";

        public override void UpdateItems(DeviceViewModel deviceVM)
        {
            ToolBoxItems.Clear();
            // Both pulse shapers share one pair of numbers and are listed rising edge first.
            ToolBoxItems.Add(new ToolBoxData("RisingEdgePulseShaperDrawing", RisingEdgePulseShaper.TypeNameForLibrary, typeof(RisingEdgePulseShaper), 150, 50));
            ToolBoxItems.Add(new ToolBoxData("FallingEdgePulseShaperDrawing", FallingEdgePulseShaper.TypeNameForLibrary, typeof(FallingEdgePulseShaper), 150, 50));
        }
    }

    sealed class LogicElementToolBoxViewModel : ToolBoxViewModel
    {
        public override string Header => "Логические элементы";

        public override void UpdateItems(DeviceViewModel deviceVM)
        {
            // The Xor gate is the only logic entry with a different first number, and NotFunction
            // the only one with a different second number.
            ToolBoxItems.Clear();
            ToolBoxItems.Add(new ToolBoxData("AndGateDrawing", AndGate.TypeNameForLibrary, typeof(AndGate), 66.75, 50));
            ToolBoxItems.Add(new ToolBoxData("OrGateDrawing", OrGate.TypeNameForLibrary, typeof(OrGate), 66.75, 50));
            ToolBoxItems.Add(new ToolBoxData("XorGateDrawing", XorGate.TypeNameForLibrary, typeof(XorGate), 100, 50));
            ToolBoxItems.Add(new ToolBoxData("NotFunctionDrawing", NotFunction.TypeNameForLibrary, typeof(NotFunction), 66.75, 25));
        }
    }

    sealed class SourceSinkSignalToolBoxViewModel : ToolBoxViewModel
    {
        public override string Header => "Входы и выходы";

        public override void UpdateItems(DeviceViewModel deviceVM)
        {
            // The twelve signal and variable entries come first for every device. The
            // device-dependent commands are appended after them, so they never shift the position
            // of the common entries.
            ToolBoxItems.Clear();
            ToolBoxItems.Add(new ToolBoxData("BinarySourceSignalDrawing", BinarySourceSignal.TypeNameForLibrary, typeof(BinarySourceSignal), 133.25, 25));
            ToolBoxItems.Add(new ToolBoxData("BinarySinkSignalDrawing", BinarySinkSignal.TypeNameForLibrary, typeof(BinarySinkSignal), 133.25, 25));
            ToolBoxItems.Add(new ToolBoxData("InternalSourceSignalDrawing", InternalSourceSignal.TypeNameForLibrary, typeof(InternalSourceSignal), 133.25, 25));
            ToolBoxItems.Add(new ToolBoxData("InternalSinkSignalDrawing", InternalSinkSignal.TypeNameForLibrary, typeof(InternalSinkSignal), 133.25, 25));
            ToolBoxItems.Add(new ToolBoxData("AnalogSourceSignalDrawing", AnalogSourceSignal.TypeNameForLibrary, typeof(AnalogSourceSignal), 133.25, 50));
            ToolBoxItems.Add(new ToolBoxData("AnalogSinkSignalDrawing", AnalogSinkSignal.TypeNameForLibrary, typeof(AnalogSinkSignal), 133.25, 50));
            ToolBoxItems.Add(new ToolBoxData("BooleanVariableValueDrawing", BooleanVariableValue.TypeNameForLibrary, typeof(BooleanVariableValue), 133.25, 50));
            ToolBoxItems.Add(new ToolBoxData("BooleanVariableDrawing", BooleanVariable.TypeNameForLibrary, typeof(BooleanVariable), 133.25, 50));
            ToolBoxItems.Add(new ToolBoxData("IntegerVariableValueDrawing", IntegerVariableValue.TypeNameForLibrary, typeof(IntegerVariableValue), 133.25, 50));
            ToolBoxItems.Add(new ToolBoxData("IntegerVariableDrawing", IntegerVariable.TypeNameForLibrary, typeof(IntegerVariable), 133.25, 50));
            ToolBoxItems.Add(new ToolBoxData("RealVariableValueDrawing", RealVariableValue.TypeNameForLibrary, typeof(RealVariableValue), 133.25, 50));
            ToolBoxItems.Add(new ToolBoxData("RealVariableDrawing", RealVariable.TypeNameForLibrary, typeof(RealVariable), 133.25, 50));
            // This is the negation of the Elritor-and-DIN test, so the six commands go to every
            // device except a Elritor DIN one. For example, Elritor with another subtype gets them and
            // Elritor DIN does not; Elritor DIN is exactly the device that gets the filter blocks in the
            // miscellaneous group.
            if (deviceVM.Type != DeviceViewModel.DeviceType.Elritor || deviceVM.Subtype != DeviceViewModel.DeviceSubtype.DIN)
            {
                ToolBoxItems.Add(new ToolBoxData("BooleanInputCommandDrawing", BooleanInputCommand.TypeNameForLibrary, typeof(BooleanInputCommand), 133.25, 125));
                ToolBoxItems.Add(new ToolBoxData("BooleanOutputCommandDrawing", BooleanOutputCommand.TypeNameForLibrary, typeof(BooleanOutputCommand), 133.25, 75));
                ToolBoxItems.Add(new ToolBoxData("IntegerInputCommandDrawing", IntegerInputCommand.TypeNameForLibrary, typeof(IntegerInputCommand), 133.25, 125));
                ToolBoxItems.Add(new ToolBoxData("IntegerOutputCommandDrawing", IntegerOutputCommand.TypeNameForLibrary, typeof(IntegerOutputCommand), 133.25, 75));
                ToolBoxItems.Add(new ToolBoxData("RealInputCommandDrawing", RealInputCommand.TypeNameForLibrary, typeof(RealInputCommand), 133.25, 125));
                ToolBoxItems.Add(new ToolBoxData("RealOutputCommandDrawing", RealOutputCommand.TypeNameForLibrary, typeof(RealOutputCommand), 133.25, 75));
            }
        }
    }

    sealed class GeneratorToolBoxViewModel : ToolBoxViewModel
    {
        public override string Header => "Генераторы";

        public override void UpdateItems(DeviceViewModel deviceVM)
        {
            // The three constants are listed Boolean, Real, Integer, followed by the pulse
            // generator.
            ToolBoxItems.Clear();
            ToolBoxItems.Add(new ToolBoxData("BooleanConstantDrawing", BooleanConstant.TypeNameForLibrary, typeof(BooleanConstant), 133.25, 50));
            ToolBoxItems.Add(new ToolBoxData("RealConstantDrawing", RealConstant.TypeNameForLibrary, typeof(RealConstant), 133.25, 50));
            ToolBoxItems.Add(new ToolBoxData("IntegerConstantDrawing", IntegerConstant.TypeNameForLibrary, typeof(IntegerConstant), 133.25, 50));
            ToolBoxItems.Add(new ToolBoxData("PulseGeneratorDrawing", PulseGenerator.TypeNameForLibrary, typeof(PulseGenerator), 141.75, 75));
        }
    }

    sealed class FlipflopToolBoxViewModel : ToolBoxViewModel
    {
        public override string Header => "Триггеры";

        public override void UpdateItems(DeviceViewModel deviceVM)
        {
            // Device-independent: both flipflops share the same pair of numbers.
            ToolBoxItems.Clear();
            ToolBoxItems.Add(new ToolBoxData("RSFlipflopDrawing", RSFlipflop.TypeNameForLibrary, typeof(RSFlipflop), 66.75, 50));
            ToolBoxItems.Add(new ToolBoxData("RSMFlipflopDrawing", RSMFlipflop.TypeNameForLibrary, typeof(RSMFlipflop), 66.75, 50));
        }
    }

    sealed class DelaysToolBoxViewModel : ToolBoxViewModel
    {
        public override string Header => "Задержки";

        public override void UpdateItems(DeviceViewModel deviceVM)
        {
            // Device-independent. The key strings do not repeat the type names here, so keys and
            // types pair only as written on these two lines.
            ToolBoxItems.Clear();
            ToolBoxItems.Add(new ToolBoxData("RisingEdgeDelayDrawing", ActivationDelay.TypeNameForLibrary, typeof(ActivationDelay), 116.75, 50));
            ToolBoxItems.Add(new ToolBoxData("FallingEdgeDelayDrawing", ReleaseDelay.TypeNameForLibrary, typeof(ReleaseDelay), 116.75, 50));
        }
    }
}
