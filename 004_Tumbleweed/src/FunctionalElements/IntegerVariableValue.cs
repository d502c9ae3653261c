/*
 * Value block that reads an int variable. Linking, saving and bytecode all come from
 * VariableValue.
 */
using Tumbleweed.Helpers;
using static Tumbleweed.Helpers.Bytecode;
using Tumbleweed.ViewModels;

namespace Tumbleweed.FunctionalElements
{
    [HelpTopic("znachenie_peremennoj_tipa_int.htm")]
    class IntegerVariableValue : VariableValue
    {
        public static string TypeNameForLibrary { get { return "Значение переменной типа int"; } }
        public static string TypeNameForPropertiesDialogTitle { get { return "Значение переменной типа int"; } }

        public override FunctionID FunctionID { get { return FunctionID.IntegerVariableValue; } }

        public IntegerVariableValue(DiagramIntegerVariableValueViewModel parent) : base(parent) { }
    }
}
