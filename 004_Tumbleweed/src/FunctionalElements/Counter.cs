/*
 * Counter block. Its bytecode is the base record, six connector arguments in a fixed device order,
 * a zero control signal identifier and four false flags.
 */
using System.Collections.Generic;
using Tumbleweed.Helpers;
using static Tumbleweed.Helpers.Bytecode;
using Tumbleweed.ViewModels;

namespace Tumbleweed.FunctionalElements
{
	[HelpTopic("schyetchik.htm")]
	class Counter : FunctionalElement
	{
		public static string TypeNameForLibrary { get { return "Счётчик"; } }
		public static string TypeNameForPropertiesDialogTitle { get { return "Счётчик"; } }

		public override FunctionID FunctionID { get { return FunctionID.Counter; } }

		public Counter(DiagramCounterViewModel parent) : base(parent)
        {
        }

		public override void ToBytecode(Bytecode bytecode, IList<FunctionArgument> functionArguments)
		{
			base.ToBytecode(bytecode, functionArguments);

            // Six arguments are required. Slots 3 and 4 are written in reverse, so the order is 0,
            // 1, 2, 4, 3, 5.
            bytecode.Add(functionArguments[0]);
            bytecode.Add(functionArguments[1]);
            bytecode.Add(functionArguments[2]);
            bytecode.Add(functionArguments[4]);
            bytecode.Add(functionArguments[3]);
            bytecode.Add(functionArguments[5]);
            bytecode.Add(0); // Идентификатор внешнего управляющего сигнала
            // Four false flags close the record.
            bytecode.AddAsByte(false);
            bytecode.AddAsByte(false);
            bytecode.AddAsByte(false);
            bytecode.AddAsByte(false);
		}
	}
}
