/*
 * Shows the current value of a real device variable as a single Real output, with no inputs.
 * SetOutputStates takes the value from the device variable named by the index in the state buffer.
 * GetOutputValue takes it from the simulation bytecode by id. Execute changes nothing.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Linq;
using Tumbleweed.Converters;
using Tumbleweed.FunctionalElements;
using Tumbleweed.Helpers;

namespace Tumbleweed.ViewModels
{
    internal sealed class DiagramRealVariableValueViewModel : DiagramVariableValueViewModel
    {
        private const string ItemName = "RealVariableValue";

        public DiagramRealVariableValueViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
        }

        public override FunctionalElement.DataType GetConnectorDataType(ConnectorViewModel.ConnectorType type, int index)
        {
            return FunctionalElement.DataType.Real;
        }

        public override XElement ToXElement()
        {
            var item = new XElement(ItemName);

            return this.ToXElement(item);
        }

        public override int SetOutputStates(byte[] bytes, int offset)
        {
            // Reads the ushort variable index at offset and consumes only those 2 bytes.
            int variableIndex = BitConverter.ToUInt16(bytes, offset);

            this.SetStateOfOutput(Outputs[0], ((Variable)Diagram.Device.GetRealVariable(variableIndex).Attributes).Value);

            offset += sizeof(ushort);

            return offset;
        }

        public override int Execute(Bytecode bytecode, int offset, int cycleDurationMs)
        {
            return offset;
        }

        public override string GetOutputValue(Bytecode bytecode, int offset, int outputIndex)
        {
            offset++;

            // Read after skipping the ID byte. The value is then formatted with the UI culture, so
            // its decimal separator follows that culture.
            int id = bytecode.ToUInt16(ref offset);

            return bytecode.GetRealVariableValue(id).ToString(System.Threading.Thread.CurrentThread.CurrentUICulture);
        }
    }
}
