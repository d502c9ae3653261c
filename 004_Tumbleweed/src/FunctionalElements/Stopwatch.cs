/*
 * Stopwatch block. It keeps a milliseconds property with change notification, and its bytecode is
 * the base record, two arguments and a zero identifier.
 */
using System.Collections.Generic;
using Tumbleweed.Helpers;
using static Tumbleweed.Helpers.Bytecode;
using Tumbleweed.ViewModels;

namespace Tumbleweed.FunctionalElements
{
	[HelpTopic("sekundomer.htm")]
	class Stopwatch : FunctionalElement
	{
		public static string TypeNameForLibrary { get { return "Секундомер"; } }
		public static string TypeNameForPropertiesDialogTitle { get { return "Секундомер"; } }

		int milliseconds;

		/// <summary>
		/// Only the changed notification is raised, and only when the value differs.
		/// </summary>
		public int Milliseconds
		{
			get { return milliseconds; }
			set
			{
				if (milliseconds != value)
				{
					milliseconds = value;
					NotifyPropertyChanged("Milliseconds");
				}
			}
		}

		public override FunctionID FunctionID { get { return FunctionID.Stopwatch; } }

		public Stopwatch(DiagramStopwatchViewModel parent) : base(parent)
		{
		}

		public override void ToBytecode(Bytecode bytecode, IList<FunctionArgument> functionArguments)
		{
			base.ToBytecode(bytecode, functionArguments);

			// Two arguments are required, and they are written in connector order.
			bytecode.Add(functionArguments[0]);
			bytecode.Add(functionArguments[1]);
            bytecode.Add(0);  // Default ID
		}

	}
}
