/*
 * Writes a Boolean input into a numbered variable during simulation. The block has one input and
 * no outputs, so its output value is a constant "false".
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Linq;
using Tumbleweed.Converters;
using Tumbleweed.FunctionalElements;
using Tumbleweed.Helpers;

namespace Tumbleweed.ViewModels
{
    internal sealed class DiagramBooleanVariableViewModel : DiagramVariableViewModel
    {
        private const string ItemName = "BooleanVariable";

        public DiagramBooleanVariableViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
        }

        public override FunctionalElement.DataType GetConnectorDataType(ConnectorViewModel.ConnectorType type, int index)
        {
            return FunctionalElement.DataType.Boolean;
        }

        public override XElement ToXElement()
        {
            var item = new XElement(ItemName);

            return this.ToXElement(item);
        }

        public override int Execute(Bytecode bytecode, int offset, int cycleDurationMs)
        {
            // Skips the element's ID byte. The input value is read before the ushort variable id
            // because both calls advance the same offset.
            offset++;

            String value = GetInputValue(bytecode, ref offset);
            int id = bytecode.ToUInt16(ref offset);

            // Boolean.Parse accepts only "True" or "False" in any letter case and throws
            // FormatException on other text.
            bytecode.SetVariableValue(id, Boolean.Parse(value));

            return offset;
        }

        public override String GetOutputValue(Bytecode bytecode, int offset, int outputIndex)
        {
            return "false";
        }
    }
}
