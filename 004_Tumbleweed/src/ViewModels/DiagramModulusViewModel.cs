/*
 * Algebraic block with a single input that outputs the input's absolute value.
 */
using System;
using System.Collections.Generic;

namespace Tumbleweed.ViewModels
{
    /// <summary>
    /// Функциональный элемент "Модуль"
    /// </summary>
    internal sealed class DiagramModulusViewModel : DiagramAlgebraicElementViewModel
    {
        public DiagramModulusViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
            NumberOfInputs = 1;

            // Setting both the minimum and the maximum input count to 1 pins the block to its one
            // input.
            this.MinNumberOfInputs = 1;
            this.MaxNumberOfInputs = 1;
        }

        /// <summary>
        /// Absolute value of the input.
        /// </summary>
        protected override double DoOperation(IList<double> operands)
        {
            // Only operand 0 exists, so -2.5 gives 2.5.
            return Math.Abs(operands[0]);
        }
    }
}
