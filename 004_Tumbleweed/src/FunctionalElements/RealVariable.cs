/*
 * Variable of type float whose initial value is kept as text. Unlike the bool and int variables,
 * it passes that text through XmlNumber using the device culture when saving and loading.
 */
using System.Threading;
using System.Xml.Linq;
using Tumbleweed.Converters;
using Tumbleweed.Helpers;
using static Tumbleweed.Helpers.Bytecode;
using Tumbleweed.ViewModels;

namespace Tumbleweed.FunctionalElements
{
	[HelpTopic("peremennaya_tipa_float.htm")]
	class RealVariable : Variable
	{
		public static string TypeNameForLibrary { get { return "Переменная типа float"; } }
		public static string TypeNameForPropertiesDialogTitle { get { return "Переменная типа float"; } }

		public override FunctionID FunctionID { get { return FunctionID.RealVariable; } }

		public RealVariable(DiagramRealVariableViewModel parent) : base(parent)
		{
			// The default comes from passing "0.0" through the floating-point string converter
			// with the current UI culture. Value is still an empty string here, so the target type
			// is string.
			InitialValue = (string)FloatingPointNumberStringConverter.Instance.Convert("0.0", Value.GetType(), null, Thread.CurrentThread.CurrentUICulture);
			Value = InitialValue;
		}

		public override void FromXElement(XElement xelement)
		{
			base.FromXElement(xelement);

			var xinitialvalue = xelement.Attribute(InitialValueXMLAttributeName);
			if (xinitialvalue != null)
			{
				// The culture is taken from the device when both the diagram and the device exist;
				// otherwise null is passed. The current Value is then reset to the loaded initial
				// value.
				InitialValue = XmlNumber.FromXml(xinitialvalue.Value, DiagramEntity.Diagram?.Device?.Culture);

				Value = InitialValue;
			}
		}

		public override XElement ToXElement(XElement xelement)
		{
			base.ToXElement(xelement);
			// This mirrors FromXElement, using XmlNumber with the same device culture so the text
			// read back matches what was written.
			xelement.SetAttributeValue(InitialValueXMLAttributeName, XmlNumber.ToXml(InitialValue, DiagramEntity.Diagram?.Device?.Culture));
			return xelement;
		}
	}
}
