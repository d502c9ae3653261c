using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Tumbleweed.FunctionalElements;
using Tumbleweed.Helpers;

namespace Tumbleweed.ViewModels
{
    /// <summary>
    /// Base for the blocks that compute a number from numbers. The output is Real when a Real
    /// source feeds any input, otherwise Integer; inputs are Unknown so both kinds connect. The
    /// output slot in the record is the type byte and a 4-byte value. It either follows the fixed
    /// arguments or, for blocks with a variable number of inputs, comes first and is followed by
    /// the argument count and the arguments.
    /// </summary>
    internal abstract class DiagramAlgebraicElementViewModel : DiagramFunctionalElementViewModel
    {
        /// <summary>
        /// Type byte and the 4-byte int or float value.
        /// </summary>
        protected const int SizeOfOutputSlot = 1 + sizeof(int);

        private const string NumberOfInputsAttributeName = "NumberOfInputs";

        private bool isResolvingDataType;

        public DiagramAlgebraicElementViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
            Width = 50.0;

            NumberOfInputs = 2;
            NumberOfOutputs = 1;

            this.MinNumberOfInputs = 2;
            this.MaxNumberOfInputs = 2;
        }

        /// <summary>
        /// True for blocks whose output slot precedes a variable argument list.
        /// </summary>
        protected virtual bool HasVariableNumberOfInputs => false;

        public override FunctionalElement.DataType GetConnectorDataType(ConnectorViewModel.ConnectorType type, int index)
        {
            if (type == ConnectorViewModel.ConnectorType.Output)
            {
                return GetResultDataType();
            }

            return FunctionalElement.DataType.Unknown;
        }

        /// <summary>
        /// Real when any input is wired to a Real output, otherwise Integer. The type of a source
        /// that is itself such a block is worked out the same way; a loop of wires counts as
        /// Integer.
        /// </summary>
        protected FunctionalElement.DataType GetResultDataType()
        {
            if (isResolvingDataType || Diagram == null)
            {
                return FunctionalElement.DataType.Integer;
            }

            isResolvingDataType = true;
            try
            {
                bool isReal = Diagram.Items.OfType<DiagramConnectionViewModel>().Any(connection =>
                    connection.SinkConnector != null && ReferenceEquals(connection.SinkConnector.Parent, this)
                    && connection.SourceConnector.Parent.GetConnectorDataType(ConnectorViewModel.ConnectorType.Output, connection.SourceConnector.Index) == FunctionalElement.DataType.Real);

                return isReal ? FunctionalElement.DataType.Real : FunctionalElement.DataType.Integer;
            }
            finally
            {
                isResolvingDataType = false;
            }
        }

        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);

            // Keeps the current input count when the attribute is missing or cannot be parsed.
            XAttribute attribute = xelement.Attribute(NumberOfInputsAttributeName);
            if (HasVariableNumberOfInputs && attribute != null && Int32.TryParse(attribute.Value, out int numberOfInputs))
            {
                NumberOfInputs = numberOfInputs;
            }
        }

        protected override XElement ToXElement(XElement xelement)
        {
            if (HasVariableNumberOfInputs)
            {
                xelement.SetAttributeValue(NumberOfInputsAttributeName, NumberOfInputs.ToString());
            }

            return base.ToXElement(xelement);
        }

        public override int SetOutputStates(byte[] bytes, int offset)
        {
            if (HasVariableNumberOfInputs)
            {
                offset = SetStateOfOutputSlot(Outputs[0], bytes, offset);
                return offset + 1 + bytes[offset] * SizeOfArgument;
            }

            offset += NumberOfInputs * SizeOfArgument;
            return SetStateOfOutputSlot(Outputs[0], bytes, offset);
        }

        public override int Execute(Bytecode bytecode, int offset, int cycleDurationMs)
        {
            offset++;

            int outputOffset;
            var operands = new List<double>();
            if (HasVariableNumberOfInputs)
            {
                outputOffset = offset;
                offset += SizeOfOutputSlot;
                int numberOfInputs = bytecode.ToByte(ref offset);
                for (int i = 0; i < numberOfInputs; ++i)
                {
                    operands.Add(GetOperand(bytecode, ref offset));
                }
            }
            else
            {
                for (int i = 0; i < NumberOfInputs; ++i)
                {
                    operands.Add(GetOperand(bytecode, ref offset));
                }
                outputOffset = offset;
                offset += SizeOfOutputSlot;
            }

            SetResult(bytecode, outputOffset, GetResultDataType(), DoOperation(operands));

            return offset;
        }

        public override string GetOutputValue(Bytecode bytecode, int offset, int outputIndex)
        {
            offset++;
            if (!HasVariableNumberOfInputs)
            {
                offset += NumberOfInputs * SizeOfArgument;
            }

            return GetResult(bytecode, offset, GetResultDataType());
        }

        /// <summary>
        /// Derived blocks compute the result from the inputs, given in the order of the record.
        /// </summary>
        protected abstract double DoOperation(IList<double> operands);

        /// <summary>
        /// Reads the type byte and the value of an output slot from the device record.
        /// </summary>
        protected int SetStateOfOutputSlot(ConnectorViewModel output, byte[] bytes, int offset)
        {
            SetStateOfOutput(output, bytes, SetDataTypeOfOutput(output, bytes, offset));

            return offset + SizeOfOutputSlot;
        }

        /// <summary>
        /// Reads an input as a number; a Boolean source counts as 1 or 0.
        /// </summary>
        protected double GetOperand(Bytecode bytecode, ref int offset)
        {
            string value = GetInputValue(bytecode, ref offset);

            if (Boolean.TryParse(value, out bool state))
            {
                return state ? 1 : 0;
            }

            return Double.Parse(value, Thread.CurrentThread.CurrentUICulture);
        }

        /// <summary>
        /// Writes the type byte and the value of the output slot at offset.
        /// </summary>
        protected static void SetResult(Bytecode bytecode, int offset, FunctionalElement.DataType dataType, double value)
        {
            if (dataType == FunctionalElement.DataType.Real)
            {
                bytecode.FromByte(1, ref offset);
                bytecode.FromFloat((float)value, ref offset);
            }
            else
            {
                bytecode.FromByte(0, ref offset);
                bytecode.FromInt32((int)value, ref offset);
            }
        }

        /// <summary>
        /// Reads the value of the output slot at offset.
        /// </summary>
        protected static string GetResult(Bytecode bytecode, int offset, FunctionalElement.DataType dataType)
        {
            offset++;

            if (dataType == FunctionalElement.DataType.Real)
            {
                return bytecode.ToFloat(ref offset).ToString(Thread.CurrentThread.CurrentUICulture);
            }

            return bytecode.ToInt32(ref offset).ToString(Thread.CurrentThread.CurrentUICulture);
        }
    }
}
