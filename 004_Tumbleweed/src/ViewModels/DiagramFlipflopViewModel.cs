using System;
using Tumbleweed.FunctionalElements;
using Tumbleweed.Helpers;

namespace Tumbleweed.ViewModels
{
    /// <summary>
    /// Base for the RS flip-flops: Boolean set and reset inputs and one Boolean output. The record
    /// after the ID byte starts with the two arguments and ends with the state byte, which is the
    /// output.
    /// </summary>
    internal abstract class DiagramFlipflopViewModel : DiagramFunctionalElementViewModel
    {
        public const int SetInputIndex = 0;
        public const int ResetInputIndex = SetInputIndex + 1;

        public DiagramFlipflopViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
            Width = 50.0;

            NumberOfInputs = 2;
            NumberOfOutputs = 1;

            this.MinNumberOfInputs = 2;
            this.MaxNumberOfInputs = 2;
        }

        /// <summary>
        /// Bytes from the start of the record, after the ID byte, to the state byte.
        /// </summary>
        protected abstract int OffsetOfState { get; }

        public override FunctionalElement.DataType GetConnectorDataType(ConnectorViewModel.ConnectorType type, int index)
        {
            return FunctionalElement.DataType.Boolean;
        }

        public override int SetOutputStates(byte[] bytes, int offset)
        {
            offset += OffsetOfState;

            return SetStateOfOutput(Outputs[0], bytes, offset);
        }

        /// <summary>
        /// Reset wins over set; with neither, the state is kept.
        /// </summary>
        public override int Execute(Bytecode bytecode, int offset, int cycleDurationMs)
        {
            int stateOffset = offset + 1 + OffsetOfState;
            offset++;

            bool set = Boolean.Parse(GetInputValue(bytecode, ref offset));
            bool reset = Boolean.Parse(GetInputValue(bytecode, ref offset));

            offset = stateOffset;
            bool state = !reset && (set || bytecode.ToBoolean(ref offset));
            bytecode.FromBoolean(state, ref stateOffset);

            return stateOffset;
        }

        public override string GetOutputValue(Bytecode bytecode, int offset, int outputIndex)
        {
            offset += 1 + OffsetOfState;

            return bytecode.ToBoolean(ref offset).ToString();
        }
    }
}
