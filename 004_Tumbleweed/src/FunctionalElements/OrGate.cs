/*
 * Two-input OR gate whose behaviour comes from LogicGate. It sets only its symbol "1" and its
 * FunctionID.
 */
using Tumbleweed.Helpers;
using static Tumbleweed.Helpers.Bytecode;
using Tumbleweed.ViewModels;

namespace Tumbleweed.FunctionalElements
{
    /// <summary>
    /// Класс описывает ИЛИ (2 входа).
    /// </summary>
    [HelpTopic("ehlement__ili_.htm")]
    internal sealed class OrGate : LogicGate
    {
        public static string TypeNameForLibrary
        {
            get { return "ИЛИ"; }
        }

        public static string TypeNameForPropertiesDialogTitle
        {
            get { return "ИЛИ"; }
        }

        public OrGate(DiagramOrGateViewModel parent)
            : base(parent)
        {
            // The same symbol "1" is also used by NotFunction; they are told apart by FunctionID.
            FunctionSymbol = "1";
        }

        public override FunctionID FunctionID
        {
            get { return FunctionID.Or; }
        }
    }
}
