using System;
using System.Threading;
using Tumbleweed.FunctionalElements;
using Tumbleweed.Helpers;

namespace Tumbleweed.ViewModels
{
    /// <summary>
    /// Функциональный элемент "Счётчик": Boolean inputs count up (0), count down (1), reset (2)
    /// and load (4); Integer inputs give the value to load (3) and the step (5). The output is the
    /// Integer count. The record holds the arguments in the order 0, 1, 2, 4, 3, 5, then the count
    /// and the states of the load, up, down and reset inputs.
    /// </summary>
    internal sealed class DiagramCounterViewModel : DiagramFunctionalElementViewModel
    {
        public const int UpInputIndex = 0;
        public const int DownInputIndex = UpInputIndex + 1;
        public const int ResetInputIndex = DownInputIndex + 1;
        public const int ValueInputIndex = ResetInputIndex + 1;
        public const int LoadInputIndex = ValueInputIndex + 1;
        public const int StepInputIndex = LoadInputIndex + 1;

        public DiagramCounterViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
            Width = 125.0;

            NumberOfInputs = 6;
            NumberOfOutputs = 1;

            this.MinNumberOfInputs = 6;
            this.MaxNumberOfInputs = 6;
        }

        public override FunctionalElement.DataType GetConnectorDataType(ConnectorViewModel.ConnectorType type, int index)
        {
            if (type == ConnectorViewModel.ConnectorType.Input && index != ValueInputIndex && index != StepInputIndex)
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
            offset += 36;
            offset = SetStateOfOutput(Outputs[0], bytes, offset);

            return offset + 4;
        }

        /// <summary>
        /// Reset wins over load, and load over counting; a rising edge of up adds the step and one
        /// of down takes it away.
        /// </summary>
        public override int Execute(Bytecode bytecode, int offset, int cycleDurationMs)
        {
            var culture = Thread.CurrentThread.CurrentUICulture;
            offset++;

            bool up = Boolean.Parse(GetInputValue(bytecode, ref offset));
            bool down = Boolean.Parse(GetInputValue(bytecode, ref offset));
            bool reset = Boolean.Parse(GetInputValue(bytecode, ref offset));
            bool load = Boolean.Parse(GetInputValue(bytecode, ref offset));
            int value = Int32.Parse(GetInputValue(bytecode, ref offset), culture);
            int step = Int32.Parse(GetInputValue(bytecode, ref offset), culture);

            int index = offset;
            int count = bytecode.ToInt32(ref offset);
            offset++;
            bool previousUp = bytecode.ToBoolean(ref offset);
            bool previousDown = bytecode.ToBoolean(ref offset);
            offset++;

            if (reset)
            {
                count = 0;
            }
            else if (load)
            {
                count = value;
            }
            else
            {
                if (up && !previousUp)
                {
                    count += step;
                }
                if (down && !previousDown)
                {
                    count -= step;
                }
            }

            bytecode.FromInt32(count, ref index);
            bytecode.FromBoolean(load, ref index);
            bytecode.FromBoolean(up, ref index);
            bytecode.FromBoolean(down, ref index);
            bytecode.FromBoolean(reset, ref index);

            return offset;
        }

        public override string GetOutputValue(Bytecode bytecode, int offset, int outputIndex)
        {
            offset += 1 + 36;

            return bytecode.ToInt32(ref offset).ToString(Thread.CurrentThread.CurrentUICulture);
        }
    }
}
