/*
 * Plain RS flip-flop. After the base header it writes the set input, the reset input and the
 * initial state byte taken from Flipflop. It differs from RSMFlipflop only by its FunctionID and
 * by lacking the extra zero value.
 */
using System.Collections.Generic;
using Tumbleweed.Helpers;
using static Tumbleweed.Helpers.Bytecode;
using Tumbleweed.ViewModels;

namespace Tumbleweed.FunctionalElements
{
    /// <summary>
    /// Обычный RS-триггер.
    /// </summary>
    [HelpTopic("rs_trigger.htm")]
    internal sealed class RSFlipflop : Flipflop
    {
        public static string TypeNameForLibrary
        {
            get { return "RS-триггер"; }
        }

        public static string TypeNameForPropertiesDialogTitle
        {
            get { return "RS-триггер"; }
        }

        public RSFlipflop(DiagramRSFlipflopViewModel parent) : base(parent)
        {
        }

        public override FunctionID FunctionID
        {
            get { return FunctionID.RSFlipflop; }
        }

        public override void ToBytecode(Bytecode bytecode, IList<FunctionArgument> functionArguments)
        {
            // The order is fixed: argument 0 is Set and argument 1 is Reset, so swapping the list
            // entries swaps the meaning of the inputs.
            base.ToBytecode(bytecode, functionArguments);

            // Первый RS входной сигнал (SetSignal).
            bytecode.Add(functionArguments[0]);

            // Второй RS входной сигнал (ResetSignal).
            bytecode.Add(functionArguments[1]);

            // Состояние триггера.
            bytecode.AddAsByte(InitialState);
        }
    }
}
