/*
 * Models a block with a configurable input count, bounded from 1 to 16, and two Boolean outputs.
 * Its inputs are typed Unknown, so no single data type is imposed on them. The input count is the
 * only extra state it keeps: ToXElement writes it as an attribute and FromXElement reads it back,
 * so a saved diagram restores the same count. It consumes no bytes in SetOutputStates, does
 * nothing in Execute and always reports "false".
 */
using System;
using System.Xml.Linq;
using Tumbleweed.FunctionalElements;
using Tumbleweed.Helpers;

namespace Tumbleweed.ViewModels
{
    internal sealed class DiagramConditionalElementViewModel : DiagramFunctionalElementViewModel
    {
        private const string ItemName = "ConditionalElement";
        private const string NumberOfInputsAttributeName = "NumberOfInputs";

        public DiagramConditionalElementViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
            Width = 200.0;

            NumberOfInputs = 1;
            NumberOfOutputs = 2;

            this.MaxNumberOfInputs = 16;
            this.MinNumberOfInputs = 1;
        }

        public override FunctionalElement.DataType GetConnectorDataType(ConnectorViewModel.ConnectorType type, int index)
        {
            if (type == ConnectorViewModel.ConnectorType.Output)
            {
                return FunctionalElement.DataType.Boolean;
            }

            return FunctionalElement.DataType.Unknown;
        }

        public override void FromXElement(XElement xelement)
        {
            // The attribute is applied after the base parsing, so its count wins over any count
            // the base may set.
            base.FromXElement(xelement);

            XAttribute attribute = xelement.Attribute(NumberOfInputsAttributeName);
            // A missing or non-integer attribute, such as "abc", leaves NumberOfInputs unchanged.
            if (attribute != null && Int32.TryParse(attribute.Value, out int numberOfInputs))
            {
                NumberOfInputs = numberOfInputs;
            }
        }

        public override XElement ToXElement()
        {
            var item = new XElement(ItemName);

            item.SetAttributeValue(NumberOfInputsAttributeName, NumberOfInputs.ToString());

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
            return offset;
        }

        public override string GetOutputValue(Bytecode bytecode, int offset, int outputIndex)
        {
            return "false";
        }
    }
}
