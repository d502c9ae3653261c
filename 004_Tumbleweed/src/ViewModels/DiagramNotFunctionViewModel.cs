/*
 * Logical NOT block. Simulation reads its one Boolean input and writes the negation into the
 * output state that follows the argument, and the other methods find that state by the same
 * offset.
 */
using System;
using Tumbleweed.Helpers;

namespace Tumbleweed.ViewModels
{
    /// <summary>
    /// Функциональный элемент "НЕ". The record after the ID byte is the one argument, then the
    /// output state.
    /// </summary>
    internal sealed class DiagramNotFunctionViewModel : DiagramLogicElementViewModel
    {
        public DiagramNotFunctionViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
            NumberOfInputs = 1;

            this.MinNumberOfInputs = 1;
            this.MaxNumberOfInputs = 1;
        }

        public override int SetOutputStates(byte[] bytes, int offset)
        {
            // Here the offset starts past the ID byte, unlike in Execute and GetOutputValue, which
            // add one for it.
            offset += SizeOfArgument;

            return SetStateOfOutput(Outputs[0], bytes, offset);
        }

        public override int Execute(Bytecode bytecode, int offset, int cycleDurationMs)
        {
            offset++;

            // GetInputValue moves the offset past the argument, so it now points at the output
            // state.
            bool value = Boolean.Parse(GetInputValue(bytecode, ref offset));
            // FromBoolean also moves the offset, so the return value is the start of the next
            // record.
            bytecode.FromBoolean(!value, ref offset);

            return offset;
        }

        public override string GetOutputValue(Bytecode bytecode, int offset, int outputIndex)
        {
            offset += 1 + SizeOfArgument;

            return bytecode.ToBoolean(ref offset).ToString();
        }
    }
}
