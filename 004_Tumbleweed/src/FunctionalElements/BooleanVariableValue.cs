/*
 * Value block that reads a bool variable. Linking, saving and bytecode all come from
 * VariableValue; this class supplies only its function identifier and display names.
 */
using Tumbleweed.Helpers;
using static Tumbleweed.Helpers.Bytecode;
using Tumbleweed.ViewModels;

namespace Tumbleweed.FunctionalElements
{
    [HelpTopic("znachenie_peremennoj_tipa_bool.htm")]
    class BooleanVariableValue : VariableValue
    {
        public static string TypeNameForLibrary { get { return "Значение переменной типа bool"; } }
        public static string TypeNameForPropertiesDialogTitle { get { return "Значение переменной типа bool"; } }

        public override FunctionID FunctionID { get { return FunctionID.BooleanVariableValue; } }


        public BooleanVariableValue(DiagramBooleanVariableValueViewModel parent) : base(parent) { }

    }
}
