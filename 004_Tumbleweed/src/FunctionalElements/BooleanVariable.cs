/*
 * Variable of type bool whose initial value is kept as text. The XML form adds the initial value
 * to what Variable writes, and loading copies that value into the current Value.
 */
using System.Xml.Linq;
using Tumbleweed.Helpers;
using static Tumbleweed.Helpers.Bytecode;
using Tumbleweed.ViewModels;

namespace Tumbleweed.FunctionalElements
{
	[HelpTopic("peremennaya_tipa_bool.htm")]
    class BooleanVariable : Variable
    {
        public static string TypeNameForLibrary { get { return "Переменная типа bool"; } }
        public static string TypeNameForPropertiesDialogTitle { get { return "Переменная типа bool"; } }

        public override FunctionID FunctionID { get { return FunctionID.BooleanVariable; } }

        public BooleanVariable(DiagramBooleanVariableViewModel parent) : base(parent)
        {
            // The default text is false.ToString(), "False", and the current Value starts out
            // equal to it.
            InitialValue = false.ToString();
            Value = InitialValue;
        }

		public override XElement ToXElement(XElement xelement)
		{
			// Variable.ToXElement writes into the element it is given, so its return value can be
			// ignored here.
			base.ToXElement(xelement);

			xelement.SetAttributeValue(InitialValueXMLAttributeName, InitialValue);

			return xelement;
		}

		public override void FromXElement(XElement xelement)
		{
			base.FromXElement(xelement);

			var xinitialvalue = xelement.Attribute(InitialValueXMLAttributeName);
			// Without the attribute, the value set in the constructor stays. With it, the current
			// Value is reset to the loaded initial value.
			if (xinitialvalue != null)
			{
				InitialValue = xinitialvalue.Value;

				Value = InitialValue;
			}
		}
    }
}
