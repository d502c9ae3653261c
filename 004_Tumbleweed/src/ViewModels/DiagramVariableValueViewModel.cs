/*
 * Base for blocks that show a variable's value, each with no inputs, one output, a hidden name and
 * an input count fixed at zero. Their height is (max(0, 1) + 1) * 25 = 50.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Tumbleweed.ViewModels
{
    internal abstract class DiagramVariableValueViewModel : DiagramFunctionalElementViewModel
    {
        public DiagramVariableValueViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
            NumberOfInputs = 0;
            NumberOfOutputs = 1;
            Width = 125.0;

            NameVisibility = System.Windows.Visibility.Hidden;

            this.MaxNumberOfInputs = 0;
            this.MinNumberOfInputs = 0;
        }

        /// <summary>
        /// 3.0 / 8 * 100 evaluates to 37.5.
        /// </summary>
        public override double InputConnectorOffset => 3.0 / 8 * 100;

        public override double OutputConnectorOffset => 3.0 / 8 * 100;

        protected override double CalculateHeight()
        {
            return (Math.Max(NumberOfInputs, NumberOfOutputs) + 1) * 25;
        }
    }
}
