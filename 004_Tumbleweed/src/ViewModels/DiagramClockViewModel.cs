/*
 * Models a narrow block with no inputs and one Integer output. It does nothing during simulation
 * and always reports "0". SetOutputStates skips 8 bytes of the record without touching the output,
 * so the output connector keeps whatever state it already had.
 */
using System.Xml.Linq;
using Tumbleweed.FunctionalElements;
using Tumbleweed.Helpers;

namespace Tumbleweed.ViewModels
{
    internal sealed class DiagramClockViewModel : DiagramFunctionalElementViewModel
    {
        private const string ItemName = "Clock";

        public DiagramClockViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
            Width = 25.0;

            NumberOfInputs = 0;
            NumberOfOutputs = 1;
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
            // Two ints, 8 bytes in all, are skipped and nothing is read.
            offset += sizeof(int) * 2;

            return offset;
        }

        public override int Execute(Bytecode bytecode, int offset, int cycleDurationMs)
        {
            // Returning the offset unchanged means Execute consumes nothing from the bytecode.
            return offset;
        }

        public override string GetOutputValue(Bytecode bytecode, int offset, int outputIndex)
        {
            return 0.ToString();
        }
    }
}
