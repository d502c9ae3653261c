/*
 * Base for blocks that write one input into a variable, each with one input, no outputs, a hidden
 * name and an input count fixed at one. Their height is (max(1, 0) + 1) * 25 = 50.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Tumbleweed.ViewModels
{
    internal abstract class DiagramVariableViewModel : DiagramFunctionalElementViewModel
    {
        public DiagramVariableViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
            NumberOfInputs = 1;
            NumberOfOutputs = 0;
            Width = 125.0;

            NameVisibility = System.Windows.Visibility.Hidden;

            this.MaxNumberOfInputs = 1;
            this.MinNumberOfInputs = 1;
        }

        public override double InputConnectorOffset => 3.0 / 8 * 100;

        public override double OutputConnectorOffset => 3.0 / 8 * 100;

        public override int SetOutputStates(byte[] bytes, int offset)
        {
            // Skips 2 * 4 = 8 bytes and sets no output state, as these blocks have no outputs.
            offset += 2 * sizeof(int);

            return offset;
        }

        protected override double CalculateHeight()
        {
            return (Math.Max(NumberOfInputs, NumberOfOutputs) + 1) * 25;
        }
    }
}
