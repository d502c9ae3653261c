using System;
using Tumbleweed.FunctionalElements;
using Tumbleweed.Helpers;

namespace Tumbleweed.ViewModels
{
    /// <summary>
    /// Base for the switches: input 0 is the Boolean signal, input 1 the Boolean control, and the
    /// output the switched signal. The record after the ID byte is the two arguments, then the
    /// output.
    /// </summary>
    internal abstract class DiagramSwitchViewModel : DiagramFunctionalElementViewModel
    {
        public const int SignalInputIndex = 0;
        public const int ControlInputIndex = SignalInputIndex + 1;

        public DiagramSwitchViewModel(DiagramViewModel parentDiagram)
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
            return FunctionalElement.DataType.Boolean;
        }

        public override int SetOutputStates(byte[] bytes, int offset)
        {
            offset += 12;

            return SetStateOfOutput(Outputs[0], bytes, offset);
        }

        public override int Execute(Bytecode bytecode, int offset, int cycleDurationMs)
        {
            offset++;

            bool signal = Boolean.Parse(GetInputValue(bytecode, ref offset));
            bool control = Boolean.Parse(GetInputValue(bytecode, ref offset));

            bytecode.FromBoolean(signal && IsClosed(control), ref offset);

            return offset;
        }

        public override string GetOutputValue(Bytecode bytecode, int offset, int outputIndex)
        {
            offset += 13;

            return bytecode.ToBoolean(ref offset).ToString();
        }

        /// <summary>
        /// Derived blocks tell whether the contact passes the signal for the given control.
        /// </summary>
        protected abstract bool IsClosed(bool control);
    }
}
