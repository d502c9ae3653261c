/*
 * Discrete output signal that takes all of its data, XML and bytecode handling from SinkSignal and
 * adds only its own FunctionID and the signal identifier it writes to the config.
 */
using NLog;
using Tumbleweed.Helpers;
using static Tumbleweed.Helpers.Bytecode;
using Tumbleweed.ViewModels;

namespace Tumbleweed.FunctionalElements
{
    /// <summary>
    /// Дискретный выходной сигнал
    /// </summary>
    [HelpTopic("diskretnyj_vykhodnoj_signal.htm")]
    internal sealed class BinarySinkSignal : SinkSignal
    {
        public static string TypeNameForLibrary
        {
            get { return "Дискретный выходной сигнал"; }
        }

        public static string TypeNameForPropertiesDialogTitle
        {
            get { return "Дискретный выходной сигнал"; }
        }

        public BinarySinkSignal(DiagramBinarySinkSignalViewModel parent) : base(parent)
        {
        }

        public override FunctionID FunctionID
        {
            get { return FunctionID.BinarySinkSignal; }
        }

        /// <summary>
        /// The element index is placed in the upper 16 bits and the lower 16 bits are left zero.
        /// For example, ElementIndex 3 gives 3 &lt;&lt; 16 = 196608 (0x30000).
        /// </summary>
        public override uint SignalIDForConfig => (uint) ((ElementIndex << 16) | (int) 0);
    }
}
