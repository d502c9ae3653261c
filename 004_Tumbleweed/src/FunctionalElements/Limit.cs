/*
 * Limits block. Its bytecode is the base record, three arguments in device order, the output data
 * type, a zero control identifier and one flag.
 */
using System.Collections.Generic;
using Tumbleweed.Helpers;
using static Tumbleweed.Helpers.Bytecode;
using Tumbleweed.ViewModels;

namespace Tumbleweed.FunctionalElements
{
	[HelpTopic("blok__predely_.htm")]
	class Limit : FunctionalElement
	{
		public static string TypeNameForLibrary { get { return "Пределы"; } }
		public static string TypeNameForPropertiesDialogTitle { get { return "Пределы"; } }

		public override FunctionID FunctionID { get { return FunctionID.Limits; } }

		public Limit(DiagramLimitViewModel parent) : base(parent)
        {
        }

        public override void ToBytecode(Bytecode bytecode, IList<FunctionArgument> functionArguments)
		{
			base.ToBytecode(bytecode, functionArguments);

            // Three arguments are required, written in the order 1, 0, 2, so the first two slots
            // are swapped.
            bytecode.Add(functionArguments[1]);
            bytecode.Add(functionArguments[0]);
            bytecode.Add(functionArguments[2]);
			// The data type of output connector 0 is read from the view model, which is expected
			// to be a DiagramFunctionalElementViewModel.
			bytecode.Add(((DiagramFunctionalElementViewModel)DiagramEntity).GetConnectorDataType(ConnectorViewModel.ConnectorType.Output, 0));
			bytecode.Add(0); // Идентификатор внешнего управляющего сигнала

			// One false flag ends the record.
			bytecode.AddAsByte(false);
		}
	}
}
