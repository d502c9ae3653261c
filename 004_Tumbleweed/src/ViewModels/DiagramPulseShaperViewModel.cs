using System;
using System.Threading;
using Tumbleweed.Converters;
using Tumbleweed.FunctionalElements;
using Tumbleweed.Helpers;

namespace Tumbleweed.ViewModels
{
    /// <summary>
    /// Base for the pulse shapers: input 0 is the Boolean trigger and input 1 the pulse duration
    /// in seconds (Real); the output is the Boolean pulse. The record after the ID byte is the two
    /// arguments, the int millisecond counter, the previous trigger state and the output.
    /// </summary>
    internal abstract class DiagramPulseShaperViewModel : DiagramFunctionalElementViewModel
    {
        public const int SignalInputIndex = 0;
        public const int DurationInputIndex = SignalInputIndex + 1;

        public DiagramPulseShaperViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
            Width = 125.0;

            NumberOfInputs = 2;
            NumberOfOutputs = 1;

            this.MinNumberOfInputs = 2;
            this.MaxNumberOfInputs = 2;
        }

        public override FunctionalElement.DataType GetConnectorDataType(ConnectorViewModel.ConnectorType type, int index)
        {
            if (type == ConnectorViewModel.ConnectorType.Input && index == DurationInputIndex)
            {
                return FunctionalElement.DataType.Real;
            }

            return FunctionalElement.DataType.Boolean;
        }

        /// <summary>
        /// Shows the duration from input 1 and the counter in the attributes, then reads the
        /// output that follows the previous trigger state.
        /// </summary>
        public override int SetOutputStates(byte[] bytes, int offset)
        {
            var attributes = (PulseShaper)Attributes;

            if (!String.IsNullOrEmpty(Inputs[DurationInputIndex].State))
            {
                attributes.PulseDurationMs = (int)MsToSecondsConverter.Instance.ConvertBack(Inputs[DurationInputIndex].State, null, null, Thread.CurrentThread.CurrentUICulture);
            }

            offset += 12;
            attributes.PulseDurationCounterMs = BitConverter.ToInt32(bytes, offset);
            offset += sizeof(int) + 1;

            return SetStateOfOutput(Outputs[0], bytes, offset);
        }

        /// <summary>
        /// An edge of the trigger starts the pulse; the pulse ends once the counter reaches the
        /// duration.
        /// </summary>
        public override int Execute(Bytecode bytecode, int offset, int cycleDurationMs)
        {
            offset++;

            bool signal = Boolean.Parse(GetInputValue(bytecode, ref offset));
            int durationMs = (int)MsToSecondsConverter.Instance.ConvertBack(GetInputValue(bytecode, ref offset), null, null, Thread.CurrentThread.CurrentUICulture);

            int index = offset;
            int counterMs = bytecode.ToInt32(ref offset);
            bool previousSignal = bytecode.ToBoolean(ref offset);
            bool output = bytecode.ToBoolean(ref offset);

            if (IsTriggered(previousSignal, signal))
            {
                output = true;
                counterMs = 0;
            }
            else if (output)
            {
                counterMs += cycleDurationMs;
                output = counterMs < durationMs;
            }

            bytecode.FromInt32(counterMs, ref index);
            bytecode.FromBoolean(signal, ref index);
            bytecode.FromBoolean(output, ref index);

            return offset;
        }

        public override string GetOutputValue(Bytecode bytecode, int offset, int outputIndex)
        {
            offset += 1 + 12 + sizeof(int) + 1;

            return bytecode.ToBoolean(ref offset).ToString();
        }

        /// <summary>
        /// Derived blocks tell which change of the trigger starts a pulse.
        /// </summary>
        protected abstract bool IsTriggered(bool previousSignal, bool signal);
    }
}
