/*
 * A Boolean-typed signal source block that does nothing in simulation, reports "false" as its
 * output value and consumes no bytes on either path.
 */
using System;
using System.Xml.Linq;
using Tumbleweed.FunctionalElements;
using Tumbleweed.Helpers;

namespace Tumbleweed.ViewModels
{
    internal sealed class DiagramSubsystemSourceSignalViewModel : DiagramSourceSignalViewModel
    {
        private const string ItemName = "SubsystemSourceSignal";

        public DiagramSubsystemSourceSignalViewModel(DiagramViewModel parentDiagram)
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

        public override int SetOutputStates(byte[] bytes, int offset)
        {
            // Consumes no bytes of the state buffer, so the next element reads from the same
            // offset.
            return offset;
        }

        public override int Execute(Bytecode bytecode, int offset, int cycleDurationMs)
        {
            // Likewise consumes nothing from the bytecode.
            return offset;
        }

        public override string GetOutputValue(Bytecode bytecode, int offset, int outputIndex)
        {
            return "false";
        }
    }
}
