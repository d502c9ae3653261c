/*
 * Two-input exclusive OR gate whose behaviour comes from LogicGate; it sets only its symbol "=1"
 * and its FunctionID.
 */
using Tumbleweed.Helpers;
using static Tumbleweed.Helpers.Bytecode;
using Tumbleweed.ViewModels;

namespace Tumbleweed.FunctionalElements
{
    /// <summary>
    /// Класс описывает Исключающее ИЛИ (2 входа).
    /// </summary>
    [HelpTopic("ehlement__isklyuchayushchee_ili_.htm")]
    internal sealed class XorGate : LogicGate
    {
        public static string TypeNameForLibrary
        {
            get { return "Исключающее ИЛИ"; }
        }

        public static string TypeNameForPropertiesDialogTitle
        {
            get { return "Исключающее ИЛИ"; }
        }

        public XorGate(DiagramXorGateViewModel parent)
            : base(parent)
        {
            // "=1" tells this gate apart in the drawing from OrGate, which shows "1".
            FunctionSymbol = "=1";
        }

        public override FunctionID FunctionID
        {
            get { return FunctionID.Xor; }
        }
    }
}
