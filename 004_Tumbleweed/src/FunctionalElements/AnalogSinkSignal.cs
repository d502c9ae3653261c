/*
 * Analog output signal block. Besides its type and names, it only defines the identifier used for
 * the device configuration.
 */
using Tumbleweed.Helpers;
using static Tumbleweed.Helpers.Bytecode;
using Tumbleweed.ViewModels;

namespace Tumbleweed.FunctionalElements
{
	[HelpTopic("analogovyj_vykhodnoj_signal.htm")]
	class AnalogSinkSignal : SinkSignal
	{
		public static string TypeNameForLibrary { get { return "Аналоговый выходной сигнал"; } }
		public static string TypeNameForPropertiesDialogTitle { get { return "Аналоговый выходной сигнал"; } }

		public override FunctionID FunctionID { get { return FunctionID.AnalogSinkSignal; } }

		/// <summary>
		/// The element index goes into the high 16 bits and 1 into the low bits, because the shift
		/// binds tighter than the OR. For example, index 3 gives 3 &lt;&lt; 16 | 1 = 196609.
		/// </summary>
		public override uint SignalIDForConfig { get { return (uint)(this.ElementIndex << 16 | 1); } }

		public AnalogSinkSignal(DiagramAnalogSinkSignalViewModel parent) : base(parent)
		{
		}
	}
}
