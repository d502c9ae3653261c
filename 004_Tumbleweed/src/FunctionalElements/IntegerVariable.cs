/*
 * Variable of type int whose initial value is kept as text. The XML form adds the initial value to
 * what Variable writes, and loading copies that value into the current Value.
 */
using System.Xml.Linq;
using Tumbleweed.Helpers;
using static Tumbleweed.Helpers.Bytecode;
using Tumbleweed.ViewModels;

namespace Tumbleweed.FunctionalElements
{
	[HelpTopic("peremennaya_tipa_int.htm")]
	class IntegerVariable : Variable
	{
		public static string TypeNameForLibrary { get { return "Переменная типа int"; } }
		public static string TypeNameForPropertiesDialogTitle { get { return "Переменная типа int"; } }

		public override FunctionID FunctionID { get { return FunctionID.IntegerVariable; } }

		public IntegerVariable(DiagramIntegerVariableViewModel parent) : base(parent)
		{
			// The default is the text "0", and the current Value starts out equal to it.
			InitialValue = 0.ToString();
			Value = InitialValue;
		}

		public override XElement ToXElement(XElement xelement)
		{
			// Variable.ToXElement fills the element it is given, so its return value is not
			// needed.
			base.ToXElement(xelement);

			xelement.SetAttributeValue(InitialValueXMLAttributeName, InitialValue);

			return xelement;
		}

		public override void FromXElement(XElement xelement)
		{
			base.FromXElement(xelement);

			var xinitialvalue = xelement.Attribute(InitialValueXMLAttributeName);
			// Without the attribute, "0" stays. With it, the current Value is reset to the loaded
			// text.
			if (xinitialvalue != null)
			{
				InitialValue = xinitialvalue.Value;

				Value = InitialValue;
			}
		}
	}
}
