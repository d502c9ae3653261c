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
	/// Функциональный элемент "Константа типа int".
	/// </summary>
	[HelpTopic("konstanta_tipa_int.htm")]
	internal sealed class IntegerConstant : Constant
	{
		#region Свойства
		public static string TypeNameForLibrary => "Константа типа int";
		public static string TypeNameForPropertiesDialogTitle => "Константа типа int";
		public override FunctionID FunctionID => FunctionID.IntegerConstant;
		#endregion

		#region Конструктор
		/// <summary>
		/// Инициализация нового экземпляра класса.
		/// </summary>
		/// <param name="parent">Родитель функционального элемента.</param>
		public IntegerConstant(DiagramIntegerConstantViewModel parent)
			: base(parent)
		{
			// The value is kept as a string, and the default is "0" so that int.Parse in
			// ToBytecode succeeds on a new element.
			Value = 0.ToString();
		}
		#endregion

		#region Операции

		/// <summary>
		/// Добавляет в байт-код аргументы фундкционального элемента и его аргументы.
		/// </summary>
		/// <param name="bytecode">Байт-код.</param>
		/// <param name="functionArguments">Аргументы функционального элемента.</param>
		public override void ToBytecode(Bytecode bytecode, IList<FunctionArgument> functionArguments)
		{
			base.ToBytecode(bytecode, functionArguments);
			// int.Parse uses the current culture and throws on an empty, non-numeric or
			// out-of-range Value, which aborts compilation.
			bytecode.Add(int.Parse(Value));
		}

		/// <summary>
		/// Инициализирует свойства класса значениями, взятыми из ксмл-элемента.
		/// </summary>
		/// <param name="xelement">Ксмл-элемент.</param>
		public override void FromXElement(XElement xelement)
		{
			// Base attributes are read first, then the value; a missing Value attribute leaves the
			// current value, "0" by default.
			base.FromXElement(xelement);
			XAttribute attribute;
			if ((attribute = xelement.Attribute(ValueXMLAttributeName)) != null)
				Value = attribute.Value;
		}

		/// <summary>
		/// Записывает свойства класса в ксмл-элемент.
		/// </summary>
		/// <param name="xelement">Ксмл-элемент.</param>
		/// <returns>Ксмл-элемент со значениями его атрибутов.</returns>
		public override XElement ToXElement(XElement xelement)
		{
			base.ToXElement(xelement);
			// The string is written unchanged, so the saved file keeps whatever text the user
			// entered.
			xelement.SetAttributeValue(ValueXMLAttributeName, Value);
			return xelement;
		}
		#endregion
	}
}
