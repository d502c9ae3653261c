/*
 * Base for constant elements: no inputs, one output, a hidden name and a width of 125. Height is
 * one row more than the larger connector count, so with one output it is 2 ×
 * FUNCTIONAL_ELEMENT_HEIGHT. Both connector offsets sit at 1.5 of that unit.
 */
using System;
using System.Windows;

using Tumbleweed.FunctionalElements;

namespace Tumbleweed.ViewModels
{
    internal abstract class DiagramConstantViewModel : DiagramFunctionalElementViewModel
    {
        public DiagramConstantViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
            NumberOfInputs = 0;
            NumberOfOutputs = 1;
            Width = 125.0;
            NameVisibility = Visibility.Hidden;
            MaxNumberOfInputs = 0;
            MinNumberOfInputs = 0;
        }

        public override double InputConnectorOffset
        {
            get {return FUNCTIONAL_ELEMENT_HEIGHT * 1.5; }
        }
        public override double OutputConnectorOffset
        {
            get { return FUNCTIONAL_ELEMENT_HEIGHT * 1.5; }
        }

        protected override double CalculateHeight()
        {
            return (Math.Max(NumberOfInputs, NumberOfOutputs) + 1) * FUNCTIONAL_ELEMENT_HEIGHT;
        }
    }
}
