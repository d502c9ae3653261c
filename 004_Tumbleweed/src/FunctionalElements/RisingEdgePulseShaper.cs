/*
 * Rising-edge pulse shaper; all data and bytecode come from PulseShaper, and this class adds only
 * its names and its FunctionID.
 */
using Tumbleweed.Helpers;
using static Tumbleweed.Helpers.Bytecode;
using Tumbleweed.ViewModels;

namespace Tumbleweed.FunctionalElements
{
    /// <summary>
    /// Формирователь импульса с запуском по фронту
    /// </summary>
    [HelpTopic("formirovatel_impulsa_s_zapuskom_po_frontu.htm")]
    internal sealed class RisingEdgePulseShaper : PulseShaper
    {
        public static string TypeNameForLibrary
        {
            get { return "Формирователь импульса с запуском по фронту"; }
        }

        public static string TypeNameForPropertiesDialogTitle
        {
            get { return "Формирователь импульса с запуском по фронту"; }
        }

        public RisingEdgePulseShaper(DiagramRisingEdgePulseShaperViewModel parent) : base(parent)
        {
        }

        /// <summary>
        /// The FunctionID is the only thing that sets this shaper apart from the other PulseShaper
        /// subclasses.
        /// </summary>
        public override FunctionID FunctionID
        {
            get { return FunctionID.RisingEdgePulseShaper; }
        }
    }
}
