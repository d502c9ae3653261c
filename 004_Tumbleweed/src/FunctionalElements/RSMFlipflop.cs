/*
 * RS flip-flop with memory. Its bytecode matches RSFlipflop's except that an unsigned zero value
 * sits between the two inputs and the initial state byte, and its FunctionID is
 * RSFlipflopNonVolatile.
 */
using System.Collections.Generic;
using Tumbleweed.Helpers;
using static Tumbleweed.Helpers.Bytecode;
using Tumbleweed.ViewModels;

namespace Tumbleweed.FunctionalElements
{
    /// <summary>
    /// Энергонезависимый RS-триггер.
    /// </summary>
    [HelpTopic("rs_trigger_s_pamyatyu.htm")]
    internal sealed class RSMFlipflop : Flipflop
    {
        public static string TypeNameForLibrary
        {
            get { return "RS-триггер с памятью"; }
        }

        public static string TypeNameForPropertiesDialogTitle
        {
            get { return "RS-триггер с памятью"; }
        }

        public RSMFlipflop(DiagramRSMFlipflopViewModel parent) : base(parent)
        {
        }

        public override FunctionID FunctionID
        {
            // This FunctionID, rather than the class name, marks the non-volatile variant.
            get { return FunctionID.RSFlipflopNonVolatile; }
        }

        public override void ToBytecode(Bytecode bytecode, IList<FunctionArgument> functionArguments)
        {
            base.ToBytecode(bytecode, functionArguments);

            // Первый RS входной сигнал (SetSignal).
            bytecode.Add(functionArguments[0]);

            // Второй RS входной сигнал (ResetSignal).
            bytecode.Add(functionArguments[1]);

            // The uint literal 0u selects the unsigned overload of Add; this field is what makes
            // the layout differ from RSFlipflop's.
            bytecode.Add(0u);

            // Состояние триггера.
            bytecode.AddAsByte(InitialState);
        }
    }
}
