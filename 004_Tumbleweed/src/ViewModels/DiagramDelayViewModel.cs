using System;
using System.Threading;
using Tumbleweed.Converters;
using Tumbleweed.FunctionalElements;
using Tumbleweed.Helpers;

namespace Tumbleweed.ViewModels
{
    /// <summary>
    /// Base for the delays: input 0 is the Boolean signal and input 1 the delay in seconds (Real);
    /// the output is the delayed Boolean signal. The record after the ID byte is the two
    /// arguments, the int millisecond counter and the output.
    /// </summary>
    internal abstract class DiagramDelayViewModel : DiagramFunctionalElementViewModel
    {
        public const int SignalInputIndex = 0;
        public const int DelayInputIndex = SignalInputIndex + 1;

        public DiagramDelayViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
            Width = 100.0;

            NumberOfInputs = 2;
            NumberOfOutputs = 1;

            this.MinNumberOfInputs = 2;
            this.MaxNumberOfInputs = 2;
        }

        public override FunctionalElement.DataType GetConnectorDataType(ConnectorViewModel.ConnectorType type, int index)
        {
            if (type == ConnectorViewModel.ConnectorType.Input && index == DelayInputIndex)
            {
                return FunctionalElement.DataType.Real;
            }

            return FunctionalElement.DataType.Boolean;
        }

        /// <summary>
        /// Shows the delay from input 1 and the counter in the attributes, then reads the output.
        /// </summary>
        public override int SetOutputStates(byte[] bytes, int offset)
        {
            var attributes = (Delay)Attributes;

            if (!String.IsNullOrEmpty(Inputs[DelayInputIndex].State))
            {
                attributes.DelayValueMs = (int)MsToSecondsConverter.Instance.ConvertBack(Inputs[DelayInputIndex].State, null, null, Thread.CurrentThread.CurrentUICulture);
            }

            offset += 12;
            attributes.DelayCounterMs = BitConverter.ToInt32(bytes, offset);
            offset += sizeof(int);

            return SetStateOfOutput(Outputs[0], bytes, offset);
        }

        public override int Execute(Bytecode bytecode, int offset, int cycleDurationMs)
        {
            offset++;

            bool signal = Boolean.Parse(GetInputValue(bytecode, ref offset));
            int delayMs = (int)MsToSecondsConverter.Instance.ConvertBack(GetInputValue(bytecode, ref offset), null, null, Thread.CurrentThread.CurrentUICulture);

            int index = offset;
            int counterMs = bytecode.ToInt32(ref offset);
            bool output = bytecode.ToBoolean(ref offset);

            output = DoOperation(signal, output, delayMs, cycleDurationMs, ref counterMs);

            bytecode.FromInt32(counterMs, ref index);
            bytecode.FromBoolean(output, ref index);

            return offset;
        }

        public override string GetOutputValue(Bytecode bytecode, int offset, int outputIndex)
        {
            offset += 1 + 12 + sizeof(int);

            return bytecode.ToBoolean(ref offset).ToString();
        }

        /// <summary>
        /// Derived blocks advance the counter by one cycle and return the new output.
        /// </summary>
        protected abstract bool DoOperation(bool signal, bool output, int delayMs, int cycleDurationMs, ref int counterMs);
    }
}
