using System;
using System.Threading;
using Tumbleweed.Converters;
using Tumbleweed.FunctionalElements;
using Tumbleweed.Helpers;

namespace Tumbleweed.ViewModels
{
    /// <summary>
    /// Функциональный элемент "Генератор импульсов": the Boolean output stays on for input 0 and
    /// off for input 1, both in seconds (Real). The record after the ID byte is the two arguments,
    /// the int millisecond counter and the output.
    /// </summary>
    internal sealed class DiagramPulseGeneratorViewModel : DiagramFunctionalElementViewModel
    {
        public const int DurationOfOneInputIndex = 0;
        public const int DurationOfZeroInputIndex = DurationOfOneInputIndex + 1;

        public DiagramPulseGeneratorViewModel(DiagramViewModel parentDiagram)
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
            if (type == ConnectorViewModel.ConnectorType.Input)
            {
                return FunctionalElement.DataType.Real;
            }

            return FunctionalElement.DataType.Boolean;
        }

        /// <summary>
        /// The top row holds the name, so the connectors start in the second row.
        /// </summary>
        public override double InputConnectorOffset => FUNCTIONAL_ELEMENT_HEIGHT * 1.5;

        public override double OutputConnectorOffset => FUNCTIONAL_ELEMENT_HEIGHT * 1.5;

        protected override double CalculateHeight()
        {
            return (Math.Max(NumberOfInputs, NumberOfOutputs) + 1) * FUNCTIONAL_ELEMENT_HEIGHT;
        }

        /// <summary>
        /// Shows both durations and the counter in the attributes, then reads the output.
        /// </summary>
        public override int SetOutputStates(byte[] bytes, int offset)
        {
            var attributes = (PulseGenerator)Attributes;
            var culture = Thread.CurrentThread.CurrentUICulture;

            if (!String.IsNullOrEmpty(Inputs[DurationOfOneInputIndex].State))
            {
                attributes.DurationOfOneMs = (int)MsToSecondsConverter.Instance.ConvertBack(Inputs[DurationOfOneInputIndex].State, null, null, culture);
            }
            if (!String.IsNullOrEmpty(Inputs[DurationOfZeroInputIndex].State))
            {
                attributes.DurationOfZeroMs = (int)MsToSecondsConverter.Instance.ConvertBack(Inputs[DurationOfZeroInputIndex].State, null, null, culture);
            }

            offset += 12;
            attributes.PulseDurationCounterMs = BitConverter.ToInt32(bytes, offset);
            offset += sizeof(int);

            return SetStateOfOutput(Outputs[0], bytes, offset);
        }

        /// <summary>
        /// The counter runs every cycle; once it reaches the duration of the current state, the
        /// output flips and the counter starts again.
        /// </summary>
        public override int Execute(Bytecode bytecode, int offset, int cycleDurationMs)
        {
            var culture = Thread.CurrentThread.CurrentUICulture;
            offset++;

            int durationOfOneMs = (int)MsToSecondsConverter.Instance.ConvertBack(GetInputValue(bytecode, ref offset), null, null, culture);
            int durationOfZeroMs = (int)MsToSecondsConverter.Instance.ConvertBack(GetInputValue(bytecode, ref offset), null, null, culture);

            int index = offset;
            int counterMs = bytecode.ToInt32(ref offset) + cycleDurationMs;
            bool output = bytecode.ToBoolean(ref offset);

            if (counterMs >= (output ? durationOfOneMs : durationOfZeroMs))
            {
                output = !output;
                counterMs = 0;
            }

            bytecode.FromInt32(counterMs, ref index);
            bytecode.FromBoolean(output, ref index);

            return offset;
        }

        public override string GetOutputValue(Bytecode bytecode, int offset, int outputIndex)
        {
            offset += 1 + 12 + sizeof(int);

            return bytecode.ToBoolean(ref offset).ToString();
        }
    }
}
