/*
 * Writes an integer input into a numbered variable during simulation. The block has one input and
 * no outputs, so GetOutputValue returns a constant "0".
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Xml.Linq;
using Tumbleweed.Converters;
using Tumbleweed.FunctionalElements;
using Tumbleweed.Helpers;

namespace Tumbleweed.ViewModels
{
    internal sealed class DiagramIntegerVariableViewModel : DiagramVariableViewModel
    {
        private const string ItemName = "IntegerVariable";

        public DiagramIntegerVariableViewModel(DiagramViewModel parentDiagram)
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

        public override int Execute(Bytecode bytecode, int offset, int cycleDurationMs)
        {
            // Skips the element's ID byte. The input value must be read before the ushort id
            // because both calls advance the same offset.
            offset++;

            String value = GetInputValue(bytecode, ref offset);
            int id = bytecode.ToUInt16(ref offset);

            // Int32.Parse uses the UI culture's number format and throws FormatException on text
            // such as "1.5" or an empty string.
            bytecode.SetVariableValue(id, Int32.Parse(value, System.Threading.Thread.CurrentThread.CurrentUICulture));

            return offset;
        }

        public override String GetOutputValue(Bytecode bytecode, int offset, int outputIndex)
        {
            return 0.ToString();
        }
    }
}
