/*
 * Models a subsystem block that owns a nested DiagramViewModel on the parent's device, with
 * Boolean outputs and inputs of Unknown type. ToXElement writes the input and output counts as
 * attributes and nests the inner diagram's element. FromXElement reads the counts back and
 * rebuilds the inner diagram from the first "Diagram" child, so both must keep the same attribute
 * and element names. The block consumes no state or bytecode bytes and always reports "false".
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Tumbleweed.FunctionalElements;
using Tumbleweed.Helpers;

namespace Tumbleweed.ViewModels
{
    internal sealed class DiagramSubsystemViewModel : DiagramFunctionalElementViewModel
    {
        private const string ItemName = "Subsystem";
        private const string NumberOfInputsAttributeName = "NumberOfInputs";
        private const string NumberOfOutputsAttributeName = "NumberOfOutputs";

        /// <summary>
        /// FromXElement replaces this object wholesale, so a reference taken before loading still
        /// points to the old diagram.
        /// </summary>
        public DiagramViewModel DiagramVM;

        public DiagramSubsystemViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
            Width = 200.0;

            NumberOfInputs = 1;
            NumberOfOutputs = 0;

            // This inner diagram supplies the device that FromXElement passes on when it rebuilds
            // the diagram.
            this.DiagramVM = new DiagramViewModel(parentDiagram.Device);
        }

        public override double InputConnectorOffset => 3.0 / 8 * 100;

        public override double OutputConnectorOffset => 3.0 / 8 * 100;

        protected override double CalculateHeight()
        {
            // With one input: (1 + 1) * 25 = 50.
            return (NumberOfInputs + 1) * 25;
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
            base.FromXElement(xelement);

            XAttribute attribute = xelement.Attribute(NumberOfInputsAttributeName);
            // Missing or non-integer attributes leave the current counts untouched.
            if (attribute != null && Int32.TryParse(attribute.Value, out int numberOfInputs))
            {
                NumberOfInputs = numberOfInputs;
            }

            attribute = xelement.Attribute(NumberOfOutputsAttributeName);
            if (attribute != null && Int32.TryParse(attribute.Value, out int numberOfOutputs))
            {
                NumberOfOutputs = numberOfOutputs;
            }

            // The device comes from the current inner diagram, which the constructor created on
            // the parent's device. FirstOrDefault passes null when there is no "Diagram" child.
            this.DiagramVM = new DiagramViewModel(DiagramVM.Device, xelement.Elements("Diagram").FirstOrDefault());
        }

        public override XElement ToXElement()
        {
            var item = new XElement(ItemName);

            item.SetAttributeValue(NumberOfInputsAttributeName, NumberOfInputs.ToString());
            item.SetAttributeValue(NumberOfOutputsAttributeName, NumberOfOutputs.ToString());

            item.Add(this.DiagramVM.ToXElement());

            return this.ToXElement(item);
        }

        public override int SetOutputStates(byte[] bytes, int offset)
        {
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
