/*
 * A Boolean-typed signal sink block that does nothing when executed and always reports "false" as
 * its output value. SetOutputStates is not overridden here, so the bytes it consumes are decided
 * by DiagramSinkSignalViewModel.
 */
using System;
using System.Xml.Linq;
using Tumbleweed.FunctionalElements;
using Tumbleweed.Helpers;

namespace Tumbleweed.ViewModels
{
    internal sealed class DiagramSubsystemSinkSignalViewModel : DiagramSinkSignalViewModel
    {
        private const string ItemName = "SubsystemSinkSignal";

        public DiagramSubsystemSinkSignalViewModel(DiagramViewModel parentDiagram)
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
            // Returning the offset unchanged means this element consumes nothing from the
            // bytecode.
            return offset;
        }

        public override string GetOutputValue(Bytecode bytecode, int offset, int outputIndex)
        {
            return "false";
        }
    }
}
