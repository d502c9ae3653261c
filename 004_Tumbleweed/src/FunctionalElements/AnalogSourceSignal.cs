/*
 * Analog input signal block whose bytecode is the base SourceSignal record followed by one float.
 */
using System.Collections.Generic;
using Tumbleweed.Helpers;
using static Tumbleweed.Helpers.Bytecode;
using Tumbleweed.ViewModels;

namespace Tumbleweed.FunctionalElements
{
	[HelpTopic("analogovyj_vkhodnoj_signal.htm")]
	class AnalogSourceSignal : SourceSignal
	{
		public static string TypeNameForLibrary { get { return "Аналоговый входной сигнал"; } }
		public static string TypeNameForPropertiesDialogTitle { get { return "Аналоговый входной сигнал"; } }

		public override FunctionID FunctionID { get { return FunctionID.AnalogSourceSignal; } }

		public AnalogSourceSignal(DiagramAnalogSourceSignalViewModel parent) : base(parent)
		{
		}

		public override void ToBytecode(Bytecode bytecode, IList<FunctionArgument> functionArguments)
		{
			base.ToBytecode(bytecode, functionArguments);
			// A single float zero is appended after the base record.
			bytecode.Add(0f);
		}

	}
}
