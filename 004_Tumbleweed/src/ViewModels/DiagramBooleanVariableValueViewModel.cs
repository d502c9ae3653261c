/*
 * Shows the current value of a Boolean variable on its single output. In monitoring,
 * SetOutputStates reads the variable index from the device record and takes the value from the
 * device's variable. GetOutputValue reads the same index from the bytecode and asks the bytecode
 * for the value.
 */
using System;
using Tumbleweed.FunctionalElements;
using Tumbleweed.Helpers;

namespace Tumbleweed.ViewModels
{
    /// <summary>
    /// Shows the current value of a Boolean variable. The record is only the ushort variable
    /// index.
    /// </summary>
    internal sealed class DiagramBooleanVariableValueViewModel : DiagramVariableValueViewModel
    {
        public DiagramBooleanVariableValueViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
        }

        public override FunctionalElement.DataType GetConnectorDataType(ConnectorViewModel.ConnectorType type, int index)
        {
            return FunctionalElement.DataType.Boolean;
        }

        public override int SetOutputStates(byte[] bytes, int offset)
        {
            // The index is read at offset itself, with no ID byte skipped, unlike in
            // GetOutputValue below.
            int variableIndex = BitConverter.ToUInt16(bytes, offset);

            // The shown state comes from the device's variable, not from bytes in the record.
            this.SetStateOfOutput(Outputs[0], ((Variable)Diagram.Device.GetBooleanVariable(variableIndex).Attributes).Value);

            offset += sizeof(ushort);

            return offset;
        }

        public override int Execute(Bytecode bytecode, int offset, int cycleDurationMs)
        {
            return offset;
        }

        public override string GetOutputValue(Bytecode bytecode, int offset, int outputIndex)
        {
            // Steps over the ID byte so the next two bytes are the variable index.
            offset++;

            int id = bytecode.ToUInt16(ref offset);

            return bytecode.GetBooleanVariableValue(id).ToString();
        }
    }
}
