/*
 * Minimum and maximum block. Its bytecode gives the data type of each of its two outputs, each
 * followed by a zero control identifier, and then every argument.
 */
using System.Collections.Generic;
using Tumbleweed.Helpers;
using static Tumbleweed.Helpers.Bytecode;
using Tumbleweed.ViewModels;

namespace Tumbleweed.FunctionalElements
{
    [HelpTopic("blok__minimum_i_maksimum_.htm")]
    class MinMax : FunctionalElement
	{
		public static string TypeNameForLibrary { get { return "Минимум и максимум"; } }
		public static string TypeNameForPropertiesDialogTitle { get { return "Минимум и максимум"; } }

		public override FunctionID FunctionID { get { return FunctionID.MinMax; } }

		public MinMax(DiagramMinMaxViewModel parent) : base(parent)
        {
        }

        public override void ToBytecode(Bytecode bytecode, IList<FunctionArgument> functionArguments)
		{
			base.ToBytecode(bytecode, functionArguments);

			// The entries go in pairs: the type of output 0 with its identifier, then the type of
			// output 1 with its identifier.
			bytecode.Add(((DiagramFunctionalElementViewModel)DiagramEntity).GetConnectorDataType(ConnectorViewModel.ConnectorType.Output, 0));
			bytecode.Add(0);      // Идентификатор внешнего управляющего сигнала   
			bytecode.Add(((DiagramFunctionalElementViewModel)DiagramEntity).GetConnectorDataType(ConnectorViewModel.ConnectorType.Output, 1));
			bytecode.Add(0);      // Идентификатор внешнего управляющего сигнала  
			// The whole list is written in one call, so the number of entries follows the number
			// of connected arguments rather than fixed positions.
			bytecode.Add(functionArguments); // Все аргументы
		}
	}
}
