using System;
using System.Collections.Generic;
using System.Linq;
using Tumbleweed.Helpers;

namespace Tumbleweed.ViewModels
{
    /// <summary>
    /// Функциональный элемент "Минимум и максимум": output 0 is the least input and output 1 the
    /// greatest. The record holds both output slots, then the argument count and the arguments.
    /// </summary>
    internal sealed class DiagramMinMaxViewModel : DiagramAlgebraicElementViewModel
    {
        public const int MinOutputIndex = 0;
        public const int MaxOutputIndex = MinOutputIndex + 1;

        public DiagramMinMaxViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
            Width = 75.0;

            NumberOfOutputs = 2;

            // The same bounds as NumberOfInputsValidationRule.
            this.MaxNumberOfInputs = 9;
        }

        protected override bool HasVariableNumberOfInputs => true;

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
            offset = SetStateOfOutputSlot(Outputs[MinOutputIndex], bytes, offset);
            offset = SetStateOfOutputSlot(Outputs[MaxOutputIndex], bytes, offset);

            return offset + 1 + bytes[offset] * SizeOfArgument;
        }

        public override int Execute(Bytecode bytecode, int offset, int cycleDurationMs)
        {
            offset++;

            int outputOffset = offset;
            offset += 2 * SizeOfOutputSlot;

            var operands = new List<double>();
            int numberOfInputs = bytecode.ToByte(ref offset);
            for (int i = 0; i < numberOfInputs; ++i)
            {
                operands.Add(GetOperand(bytecode, ref offset));
            }

            SetResult(bytecode, outputOffset, GetResultDataType(), DoOperation(operands));
            SetResult(bytecode, outputOffset + SizeOfOutputSlot, GetResultDataType(), operands.Max());

            return offset;
        }

        public override string GetOutputValue(Bytecode bytecode, int offset, int outputIndex)
        {
            offset += 1 + outputIndex * SizeOfOutputSlot;

            return GetResult(bytecode, offset, GetResultDataType());
        }

        /// <summary>
        /// The least input, for output 0; Execute takes the greatest for output 1.
        /// </summary>
        protected override double DoOperation(IList<double> operands)
        {
            return operands.Min();
        }
    }
}
