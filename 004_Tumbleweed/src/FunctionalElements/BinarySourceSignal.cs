/*
 * Discrete input signal block whose bytecode is the base SourceSignal record followed by one
 * boolean flag.
 */
using System.Collections.Generic;
using Tumbleweed.Helpers;
using static Tumbleweed.Helpers.Bytecode;
using Tumbleweed.ViewModels;

namespace Tumbleweed.FunctionalElements
{
	[HelpTopic("diskretnyj_vkhodnoj_signal.htm")]
	class BinarySourceSignal : SourceSignal
	{
		public static string TypeNameForLibrary { get { return "Дискретный входной сигнал"; } }
		public static string TypeNameForPropertiesDialogTitle { get { return "Дискретный входной сигнал"; } }

		public override FunctionID FunctionID { get { return FunctionID.BinarySourceSignal; } }

		public BinarySourceSignal(DiagramBinarySourceSignalViewModel parent) : base(parent)
		{
		}

		public override void ToBytecode(Bytecode bytecode, IList<FunctionArgument> functionArguments)
		{
			// The base record must be written first so that the flag below lands after it.
			base.ToBytecode(bytecode, functionArguments);

			bytecode.AddAsByte(false);      // Получить входной сигнал мгновенно (т.е. пропустить цикл записи)
		}
	}
}
