using System;
using System.Collections.Generic;
using Tumbleweed.Helpers;

namespace Tumbleweed.ViewModels
{
    /// <summary>
    /// Функциональный элемент "Пределы": input 0 held between the lower limit (input 1) and the
    /// upper limit (input 2). The record holds the arguments in the order 1, 0, 2, the output slot
    /// and a trailing flag byte.
    /// </summary>
    internal sealed class DiagramLimitViewModel : DiagramAlgebraicElementViewModel
    {
        public DiagramLimitViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
            Width = 100.0;

            NumberOfInputs = 3;

            this.MinNumberOfInputs = 3;
            this.MaxNumberOfInputs = 3;
        }

        public override int SetOutputStates(byte[] bytes, int offset)
        {
            return base.SetOutputStates(bytes, offset) + 1;
        }

        public override int Execute(Bytecode bytecode, int offset, int cycleDurationMs)
        {
            return base.Execute(bytecode, offset, cycleDurationMs) + 1;
        }

        /// <summary>
        /// Operands come in record order: lower limit, input, upper limit.
        /// </summary>
        protected override double DoOperation(IList<double> operands)
        {
            return Math.Min(Math.Max(operands[1], operands[0]), operands[2]);
        }
    }
}
