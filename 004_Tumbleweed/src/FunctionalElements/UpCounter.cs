using System.Collections.Generic;
using Tumbleweed.Helpers;
using static Tumbleweed.Helpers.Bytecode;
using Tumbleweed.ViewModels;

namespace Tumbleweed.FunctionalElements
{
	/// <summary>
	/// Up counter block: arguments are written in the order 0, 2, 1, not in connector order.
	/// </summary>
	[HelpTopic("schyetchik_vverkh.htm")]
	class UpCounter : FunctionalElement
	{
		public static string TypeNameForLibrary { get { return "Счётчик вверх"; } }
		public static string TypeNameForPropertiesDialogTitle { get { return "Счётчик вверх"; } }

		public override FunctionID FunctionID { get { return FunctionID.UpCounter; } }

		public UpCounter(DiagramUpCounterViewModel parent) : base(parent)
		{
		}

		public override void ToBytecode(Bytecode bytecode, IList<FunctionArgument> functionArguments)
		{
			base.ToBytecode(bytecode, functionArguments);

			// The device expects the second and third arguments swapped compared with connector
			// order.
			bytecode.Add(functionArguments[0]);
			bytecode.Add(functionArguments[2]);
			bytecode.Add(functionArguments[1]);

			// Тактовый входной сигнал подключён к дискретному входному сигналу, 
			// у которого идентификатор = 0 (означает, что ебольше никаким входом не управляется).
			bytecode.Add(0);         

			bytecode.AddAsByte(false);            // Загружать ли конфигурацию
			bytecode.AddAsByte(false);            // Тактовый сигнал для записи выходного значения
		}

	}
}
