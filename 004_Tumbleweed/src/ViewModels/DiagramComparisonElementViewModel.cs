using System;
using System.Threading;
using Tumbleweed.FunctionalElements;
using Tumbleweed.Helpers;

namespace Tumbleweed.ViewModels
{
    /// <summary>
    /// Base for the comparisons of two numbers. The record after the ID byte is the two arguments
    /// (12 bytes), then the Boolean output.
    /// </summary>
    internal abstract class DiagramComparisonElementViewModel : DiagramFunctionalElementViewModel
    {
        public DiagramComparisonElementViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
            Width = 50.0;

            NumberOfInputs = 2;
            NumberOfOutputs = 1;

            this.MinNumberOfInputs = 2;
            this.MaxNumberOfInputs = 2;
        }

        /// <summary>
        /// The output is Boolean. Inputs are Unknown, so Integer and Real sources both connect;
        /// each argument carries its own type to the device.
        /// </summary>
        public override FunctionalElement.DataType GetConnectorDataType(ConnectorViewModel.ConnectorType type, int index)
        {
            if (type == ConnectorViewModel.ConnectorType.Output)
            {
                return FunctionalElement.DataType.Boolean;
            }

            return FunctionalElement.DataType.Unknown;
        }

        public override int SetOutputStates(byte[] bytes, int offset)
        {
            offset += 12;

            return SetStateOfOutput(Outputs[0], bytes, offset);
        }

        public override int Execute(Bytecode bytecode, int offset, int cycleDurationMs)
        {
            offset++;

            double leftOperand = Double.Parse(GetInputValue(bytecode, ref offset), Thread.CurrentThread.CurrentUICulture);
            double rightOperand = Double.Parse(GetInputValue(bytecode, ref offset), Thread.CurrentThread.CurrentUICulture);

            bytecode.FromBoolean(DoOperation(leftOperand, rightOperand), ref offset);

            return offset;
        }

        public override string GetOutputValue(Bytecode bytecode, int offset, int outputIndex)
        {
            offset += 13;

            return bytecode.ToBoolean(ref offset).ToString();
        }

        /// <summary>
        /// Derived blocks compare the first input with the second.
        /// </summary>
        protected abstract bool DoOperation(double leftOperand, double rightOperand);
    }
}
