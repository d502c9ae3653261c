using System.Collections.Generic;
using Tumbleweed.Helpers;
using static Tumbleweed.Helpers.Bytecode;
using Tumbleweed.ViewModels;

namespace Tumbleweed.FunctionalElements
{
	/// <summary>
	/// Down counter block: the layout is the same as the up counter, with arguments in the order 0,
	/// 2, 1.
	/// </summary>
	[HelpTopic("schyetchik_vniz.htm")]
	class DownCounter : FunctionalElement
	{
		public static string TypeNameForLibrary { get { return "Счётчик вниз"; } }
		public static string TypeNameForPropertiesDialogTitle { get { return "Счётчик вниз"; } }

		public override FunctionID FunctionID { get { return FunctionID.DownCounter; } }

		public DownCounter(DiagramDownCounterViewModel parent) : base(parent)
		{
		}

		public override void ToBytecode(Bytecode bytecode, IList<FunctionArgument> functionArguments)
		{
			base.ToBytecode(bytecode, functionArguments);

			// The second and third arguments are swapped compared with connector order, as in the
			// up counter.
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
