/*
 * Base for pulse shapers, which hold a configured pulse length and a running counter. CopyTo
 * carries only the pulse length. The shared bytecode layout is the base header, two arguments, a
 * zero parameter value and two false state bytes, and subclasses add only a FunctionID.
 */
using System.Collections.Generic;
using Tumbleweed.Helpers;
using static Tumbleweed.Helpers.Bytecode;
using Tumbleweed.ViewModels;

namespace Tumbleweed.FunctionalElements
{
    /// <summary>
    /// Базовый класс формирователей импульсов.
    /// </summary>
    abstract class PulseShaper : FunctionalElement
    {
        /// <summary>
        /// Configured pulse length in milliseconds; copied by CopyTo.
        /// </summary>
        int pulseDurationMs;

        /// <summary>
        /// Running counter; CopyTo does not copy it, so a copy starts from its own value (0 for a
        /// new element).
        /// </summary>
        int pulseDurationCounterMs;

        public int PulseDurationMs
        {
            get { return pulseDurationMs; }
            set
            {
                if (pulseDurationMs != value)
                {
                    pulseDurationMs = value;
                    NotifyPropertyChanged("PulseDurationMs");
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

        protected PulseShaper(DiagramPulseShaperViewModel parent)
            : base(parent)
        {
        }

        public override void CopyTo(FunctionalElement obj)
        {
            base.CopyTo(obj);

            ((PulseShaper) obj).PulseDurationMs = PulseDurationMs;
        }

        /// <summary>
        /// Both state bytes are written as false regardless of PulseDurationMs or the counter. For
        /// example, any shaper yields header, arg0, arg1, 0, 0x00, 0x00.
        /// </summary>
        public override void ToBytecode(Bytecode bytecode, IList<FunctionArgument> functionArguments)
        {
            base.ToBytecode(bytecode, functionArguments);
            // Needs at least two arguments, written in order 0 then 1.
            bytecode.Add(functionArguments[0]);
            bytecode.Add(functionArguments[1]);
            // Параметры.
            bytecode.Add(0);
            // Состояние элемента. Сбрасываем на 0.
            bytecode.AddAsByte(false);
            // Состояние элемента.
            bytecode.AddAsByte(false);
        }
    }
}
