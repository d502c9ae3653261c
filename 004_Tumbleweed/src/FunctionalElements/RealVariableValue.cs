/*
 * Value block that reads a float variable. Linking, saving and bytecode all come from
 * VariableValue.
 */
using Tumbleweed.Helpers;
using static Tumbleweed.Helpers.Bytecode;
using Tumbleweed.ViewModels;

namespace Tumbleweed.FunctionalElements
{
    [HelpTopic("znachenie_peremennoj_tipa_float.htm")]
    class RealVariableValue : VariableValue
    {
        public static string TypeNameForLibrary { get { return "Значение переменной типа float"; } }
        public static string TypeNameForPropertiesDialogTitle { get { return "Значение переменной типа float"; } }

        public override FunctionID FunctionID { get { return FunctionID.RealVariableValue; } }

        public RealVariableValue(DiagramRealVariableValueViewModel parent) : base(parent) { }
    }
}
