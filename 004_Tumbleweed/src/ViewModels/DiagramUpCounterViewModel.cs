using System;
using System.Threading;
using Tumbleweed.FunctionalElements;
using Tumbleweed.Helpers;

namespace Tumbleweed.ViewModels
{
    /// <summary>
    /// Функциональный элемент "Счётчик вверх": input 0 is the Boolean clock, input 1 the Integer
    /// value to load and input 2 the Boolean load command; the output is the Integer count. The
    /// record holds the arguments in the order 0, 2, 1, then the count, the load state and the
    /// clock state.
    /// </summary>
    internal class DiagramUpCounterViewModel : DiagramFunctionalElementViewModel
    {
        public const int ClockInputIndex = 0;
        public const int ValueInputIndex = ClockInputIndex + 1;
        public const int LoadInputIndex = ValueInputIndex + 1;

        public DiagramUpCounterViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
            Width = 125.0;

            NumberOfInputs = 3;
            NumberOfOutputs = 1;

            this.MinNumberOfInputs = 3;
            this.MaxNumberOfInputs = 3;
        }

        /// <summary>
        /// What a rising edge of the clock adds to the count.
        /// </summary>
        protected virtual int Step => 1;

        public override FunctionalElement.DataType GetConnectorDataType(ConnectorViewModel.ConnectorType type, int index)
        {
            if (type == ConnectorViewModel.ConnectorType.Input && index != ValueInputIndex)
            {
                return FunctionalElement.DataType.Boolean;
            }

            return FunctionalElement.DataType.Integer;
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

        public override int SetOutputStates(byte[] bytes, int offset)
        {
            offset += 18;
            offset = SetStateOfOutput(Outputs[0], bytes, offset);

            return offset + 2;
        }

        /// <summary>
        /// The load command sets the count to the value; otherwise each rising edge of the clock
        /// adds the step.
        /// </summary>
        public override int Execute(Bytecode bytecode, int offset, int cycleDurationMs)
        {
            offset++;

            bool clock = Boolean.Parse(GetInputValue(bytecode, ref offset));
            bool load = Boolean.Parse(GetInputValue(bytecode, ref offset));
            int value = Int32.Parse(GetInputValue(bytecode, ref offset), Thread.CurrentThread.CurrentUICulture);

            int index = offset;
            int count = bytecode.ToInt32(ref offset);
            offset++;
            bool previousClock = bytecode.ToBoolean(ref offset);

            if (load)
            {
                count = value;
            }
            else if (clock && !previousClock)
            {
                count += Step;
            }

            bytecode.FromInt32(count, ref index);
            bytecode.FromBoolean(load, ref index);
            bytecode.FromBoolean(clock, ref index);

            return offset;
        }

        public override string GetOutputValue(Bytecode bytecode, int offset, int outputIndex)
        {
            offset += 1 + 18;

            return bytecode.ToInt32(ref offset).ToString(Thread.CurrentThread.CurrentUICulture);
        }
    }
}
