/*
 * Writes a real input into a numbered variable during simulation. The block has one input and no
 * outputs, and returns a constant "0" as its output value.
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
    internal sealed class DiagramRealVariableViewModel : DiagramVariableViewModel
    {
        private const string ItemName = "RealVariable";

        public DiagramRealVariableViewModel(DiagramViewModel parentDiagram)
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

        public override int Execute(Bytecode bytecode, int offset, int cycleDurationMs)
        {
            // Skips the element's ID byte. The value string comes before the ushort id in the
            // bytecode, and both reads advance the same offset.
            offset++;

            String value = GetInputValue(bytecode, ref offset);
            int id = bytecode.ToUInt16(ref offset);

            // Single.Parse uses the UI culture, so under a comma-decimal culture "1,5" gives 1.5.
            // Unparsable text throws FormatException.
            bytecode.SetVariableValue(id, Single.Parse(value, System.Threading.Thread.CurrentThread.CurrentUICulture));

            return offset;
        }

        public override String GetOutputValue(Bytecode bytecode, int offset, int outputIndex)
        {
            return 0.ToString();
        }
    }
}
