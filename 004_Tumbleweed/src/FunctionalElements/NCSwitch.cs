/*
 * Normally closed switch that takes setpoint handling, XML and bytecode from Switch and differs
 * only by its FunctionID and names.
 */
using Tumbleweed.FunctionalElements.SwitchTypes;
using Tumbleweed.Helpers;
using static Tumbleweed.Helpers.Bytecode;
using Tumbleweed.ViewModels;

namespace Tumbleweed.FunctionalElements
{
    /// <summary>
    /// Переключатель
    /// </summary>
    [HelpTopic("normalno_zamknutyj_vyklyuchatel.htm")]
    internal sealed class NCSwitch : Switch
    {
        public static string TypeNameForLibrary
        {
            get { return "Нормально замкнутый включатель"; }
        }

        public static string TypeNameForPropertiesDialogTitle
        {
            get { return "НЗ"; }
        }


        public NCSwitch(DiagramNCSwitchViewModel parent)
            : base(parent)
        {
        }

        /// <summary>
        /// This identifier is the only thing that separates an NC switch from an NO switch.
        /// </summary>
        public override FunctionID FunctionID
        {
            get { return FunctionID.NCSwitch; }
        }
    }
}
