using System.Threading;
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Tumbleweed.Helpers;
using static Tumbleweed.Helpers.Bytecode;
using Tumbleweed.ViewModels;
using Tumbleweed.Converters;

namespace Tumbleweed.FunctionalElements
{
	/// <summary>
	/// Функциональный элемент "Константа типа float".
	/// </summary>
	[HelpTopic("konstanta_tipa_float.htm")]
	internal sealed class RealConstant : Constant
	{
		#region Свойства
		public static string TypeNameForLibrary => "Константа типа float";
		public static string TypeNameForPropertiesDialogTitle => "Константа типа float";
		public override FunctionID FunctionID => FunctionID.RealConstant;
		#endregion

		#region Конструктор
		/// <summary>
		/// Инициализация нового экземпляра класса.
		/// </summary>
		/// <param name="parent">Родитель функционального элемента.</param>
		public RealConstant(DiagramRealConstantViewModel parent)
			: base(parent)
		{
			// The default "0.0" is run through the converter so that its decimal separator matches
			// the UI culture. For example, under a comma-decimal culture it would display as
			// "0,0".
			Value = (string)FloatingPointNumberStringConverter.Instance.Convert("0.0", Value.GetType(),
				null, Thread.CurrentThread.CurrentUICulture);
		}
		#endregion

		#region Операции

		/// <summary>
		/// Инициализирует свойства класса значениями, взятыми из ксмл-элемента.
		/// </summary>
		/// <param name="xelement">Ксмл-элемент.</param>
		public override void FromXElement(XElement xelement)
		{
			base.FromXElement(xelement);
			XAttribute attribute;
			// The saved text is converted from XML form using the device culture; when the diagram
			// or device is missing, null is passed as the culture.
			if ((attribute = xelement.Attribute(ValueXMLAttributeName))!= null)
				Value = XmlNumber.FromXml(attribute.Value, DiagramEntity.Diagram?.Device?.Culture);
		}

		/// <summary>
		/// Записывает свойства класса в ксмл-элемент.
		/// </summary>
		/// <param name="xelement">Ксмл-элемент.</param>
		/// <returns>Ксмл-элемент со значениями его атрибутов.</returns>
		public override XElement ToXElement(XElement xelement)
		{
			base.ToXElement(xelement);
			// Saving mirrors loading: the display string is converted to XML form using the same
			// device culture, so a round trip keeps the value.
			xelement.SetAttributeValue(ValueXMLAttributeName, XmlNumber.ToXml(Value, DiagramEntity.Diagram?.Device?.Culture));
			return xelement;
		}

		/// <summary>
		/// Добавляет в байт-код аргументы фундкционального элемента и его аргументы.
		/// </summary>
		/// <param name="bytecode">Байт-код.</param>
		/// <param name="functionArguments">Аргументы функционального элемента.</param>
		public override void ToBytecode(Bytecode bytecode, IList<FunctionArgument> functionArguments)
		{
			base.ToBytecode(bytecode, functionArguments);
			// The value is normalised by the converter and then parsed, both with the UI culture,
			// so the display form and the parse agree. Text that is not a number throws here.
			bytecode.Add(float.Parse((string)FloatingPointNumberStringConverter.Instance.Convert(Value, null,
				null, Thread.CurrentThread.CurrentUICulture), Thread.CurrentThread.CurrentUICulture));
        }
        #endregion
    }
}
