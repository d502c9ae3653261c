using System;
using System.Xml.Linq;
using Tumbleweed.Helpers;

namespace Tumbleweed.ViewModels
{
    /// <summary>
    /// Base for the gates with a variable number of inputs. The record after the ID byte is the
    /// inversion flag, the output state, then the argument count and the arguments. Only the input
    /// count goes to XML besides the attributes.
    /// </summary>
    internal abstract class DiagramLogicGateViewModel : DiagramLogicElementViewModel
    {
        private const string NumberOfInputsAttributeName = "NumberOfInputs";

        public DiagramLogicGateViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
            NumberOfInputs = 2;

            // The same bounds as NumberOfInputsValidationRule.
            this.MinNumberOfInputs = 2;
            this.MaxNumberOfInputs = 9;
        }

        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);

            // Keeps the current input count when the attribute is missing or cannot be parsed.
            XAttribute attribute = xelement.Attribute(NumberOfInputsAttributeName);
            if (attribute != null && Int32.TryParse(attribute.Value, out int numberOfInputs))
            {
                NumberOfInputs = numberOfInputs;
            }
        }

        protected override XElement ToXElement(XElement xelement)
        {
            xelement.SetAttributeValue(NumberOfInputsAttributeName, NumberOfInputs.ToString());

            return base.ToXElement(xelement);
        }

        /// <summary>
        /// Skips the inversion flag, reads the output, then steps over the argument list.
        /// </summary>
        public override int SetOutputStates(byte[] bytes, int offset)
        {
            offset++;
            offset = SetStateOfOutput(Outputs[0], bytes, offset);

            return offset + 1 + bytes[offset] * SizeOfArgument;
        }

        public override int Execute(Bytecode bytecode, int offset, int cycleDurationMs)
        {
            offset++;

            bool isInverseOutput = bytecode.ToBoolean(ref offset);
            int outputOffset = offset++;

            int numberOfInputs = bytecode.ToByte(ref offset);
            int numberOfTrueInputs = 0;
            for (int i = 0; i < numberOfInputs; ++i)
            {
                if (Boolean.Parse(GetInputValue(bytecode, ref offset)))
                {
                    numberOfTrueInputs++;
                }
            }

            bytecode.FromBoolean(DoOperation(numberOfInputs, numberOfTrueInputs) != isInverseOutput, ref outputOffset);

            return offset;
        }

        public override string GetOutputValue(Bytecode bytecode, int offset, int outputIndex)
        {
            offset += 2;

            return bytecode.ToBoolean(ref offset).ToString();
        }

        /// <summary>
        /// Derived gates return their result, before inversion, from how many inputs are true.
        /// </summary>
        protected abstract bool DoOperation(int numberOfInputs, int numberOfTrueInputs);
    }
}
