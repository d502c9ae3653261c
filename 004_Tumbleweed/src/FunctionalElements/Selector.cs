/*
 * Selection block. Its bytecode is the base record, three arguments in device order, the type of
 * output 0 and a zero control identifier.
 */
using Tumbleweed.Helpers;
using static Tumbleweed.Helpers.Bytecode;
using Tumbleweed.ViewModels;
using System.Collections.Generic;

namespace Tumbleweed.FunctionalElements
{
	[HelpTopic("blok__vybor_.htm")]
	class Selector : FunctionalElement
	{
		public static string TypeNameForLibrary { get { return "Выбор";} }
		public static string TypeNameForPropertiesDialogTitle { get { return "Выбор"; } }

		public override FunctionID FunctionID { get { return FunctionID.Selection; } }

		public Selector(DiagramSelectorViewModel parent) : base(parent)
		{
		}

		public override void ToBytecode(Bytecode bytecode, IList<FunctionArgument> functionArguments)
		{
			base.ToBytecode(bytecode, functionArguments);

			// Three arguments are required, written in the order 0, 2, 1.
			bytecode.Add(functionArguments[0]);      // Тактовый входной сигнал
			bytecode.Add(functionArguments[2]);      // Входной дискретный сигнал
			bytecode.Add(functionArguments[1]);      // Входной аналоговый сигнал
			// The type comes from output connector 0 of the block's view model.
			bytecode.Add(((DiagramFunctionalElementViewModel)DiagramEntity).GetConnectorDataType(ConnectorViewModel.ConnectorType.Output, 0));
			bytecode.Add(0);                    // Идентификатор внешнего управляющего сигнала
		}
	}
}
