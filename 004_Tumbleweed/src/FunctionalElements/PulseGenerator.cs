/*
 * Pulse generator element with two inputs. It holds on and off durations plus a counter as
 * bindable properties. Its bytecode holds the base header, two arguments, a zero parameter value
 * and a false state byte. None of the three durations is written by ToBytecode, and the class adds
 * no CopyTo or XML handling for them.
 */
using System.Collections.Generic;
using Tumbleweed.Helpers;
using static Tumbleweed.Helpers.Bytecode;
using Tumbleweed.ViewModels;

namespace Tumbleweed.FunctionalElements
{
    /// <summary>
    /// Генератор импульсов.
    /// </summary>
    [HelpTopic("generator_impulsov.htm")]
    internal sealed class PulseGenerator : FunctionalElement
    {
        public static string TypeNameForLibrary
        {
            get { return "Генератор импульсов"; }
        }

        public static string TypeNameForPropertiesDialogTitle
        {
            get { return "Генератор импульсов"; }
        }

        public PulseGenerator(DiagramPulseGeneratorViewModel parent)
            : base(parent)
        {
        }

        public override FunctionID FunctionID
        {
            get { return FunctionID.PulseGenerator; }
        }

        /// <summary>
        /// Each of the three setters notifies only after a real change and does not call
        /// DiagramEntity.NotifyPropertyChanging, unlike the switch and logic properties.
        /// </summary>
        public int DurationOfOneMs
        {
            get { return durationOfOneMs; }
            set
            {
                if (durationOfOneMs != value)
                {
                    durationOfOneMs = value;
                    NotifyPropertyChanged("DurationOfOneMs");
                }
            }
        }

        public int DurationOfZeroMs
        {
            get { return durationOfZeroMs; }
            set
            {
                if (durationOfZeroMs != value)
                {
                    durationOfZeroMs = value;
                    NotifyPropertyChanged("DurationOfZeroMs");
                }
            }
        }

        public int PulseDurationCounterMs
        {
            get { return pulseDurationCounterMs; }
            set
            {
                if (pulseDurationCounterMs != value)
                {
                    pulseDurationCounterMs = value;
                    NotifyPropertyChanged("PulseDurationCounterMs");
                }
            }
        }

        int durationOfOneMs;
        int durationOfZeroMs;
        int pulseDurationCounterMs;

        public override void ToBytecode(Bytecode bytecode, IList<FunctionArgument> functionArguments)
        {
            base.ToBytecode(bytecode, functionArguments);

            // The list must hold at least two arguments; they are written in index order 0 then 1.
            bytecode.Add(functionArguments[0]);
            bytecode.Add(functionArguments[1]);

            // Параметры. Состояние элемента.
            bytecode.Add(0);
            // The element state starts as false (0) in the generated bytecode.
            bytecode.AddAsByte(false);
        }
    }
}
