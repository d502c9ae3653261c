/*
 * Normally open switch that takes setpoint handling, XML and bytecode from Switch and differs only
 * by its FunctionID and names.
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
    [HelpTopic("normalno_razomknutyj_vyklyuchatel.htm")]
    internal sealed class NOSwitch : Switch
    {
        public static string TypeNameForLibrary
        {
            get { return "Нормально разомкнутый включатель"; }
        }

        public static string TypeNameForPropertiesDialogTitle
        {
            get { return "НО"; }
        }


        public NOSwitch(DiagramNOSwitchViewModel parent)
            : base(parent)
        {
        }

        /// <summary>
        /// This identifier is the only thing that separates an NO switch from an NC switch.
        /// </summary>
        public override FunctionID FunctionID
        {
            get { return FunctionID.NOSwitch; }
        }
    }
}
