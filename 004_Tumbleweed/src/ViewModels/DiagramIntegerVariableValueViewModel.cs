/*
 * Shows the current value of an integer device variable as a single Integer output, with no
 * inputs. SetOutputStates looks the variable up on the device by the index stored in the state
 * buffer. GetOutputValue instead reads it from the simulation bytecode by id, so the shown value
 * comes from a different source on each path. Execute changes nothing.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Linq;
using Tumbleweed.Converters;
using Tumbleweed.FunctionalElements;
using Tumbleweed.Helpers;

namespace Tumbleweed.ViewModels
{
    internal sealed class DiagramIntegerVariableValueViewModel : DiagramVariableValueViewModel
    {
        private const string ItemName = "IntegerVariableValue";

        public DiagramIntegerVariableValueViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
        }

        public override FunctionalElement.DataType GetConnectorDataType(ConnectorViewModel.ConnectorType type, int index)
        {
            return FunctionalElement.DataType.Integer;
        }

        public override XElement ToXElement()
        {
            var item = new XElement(ItemName);

            return this.ToXElement(item);
        }

        public override int SetOutputStates(byte[] bytes, int offset)
        {
            // The first two bytes at offset are the variable index. Only those 2 bytes are
            // consumed.
            int variableIndex = BitConverter.ToUInt16(bytes, offset);

            this.SetStateOfOutput(Outputs[0], ((Variable)Diagram.Device.GetIntegerVariable(variableIndex).Attributes).Value);

            offset += sizeof(ushort);

            return offset;
        }

        public override int Execute(Bytecode bytecode, int offset, int cycleDurationMs)
        {
            return offset;
        }

        public override string GetOutputValue(Bytecode bytecode, int offset, int outputIndex)
        {
            // Skips the element's ID byte before reading the ushort id.
            offset++;

            int id = bytecode.ToUInt16(ref offset);

            // The value is formatted with the UI culture.
            return bytecode.GetIntegerVariableValue(id).ToString(System.Threading.Thread.CurrentThread.CurrentUICulture);
        }
    }
}
