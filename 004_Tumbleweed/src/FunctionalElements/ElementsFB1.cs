using System;
using static Tumbleweed.Helpers.Bytecode;
using Tumbleweed.ViewModels;
using Tumbleweed.Controls;
using Tumbleweed.Helpers;
using System.Windows;

namespace Tumbleweed.FunctionalElements
{
	#region Comparison
	/// <summary>
	/// Функциональный элемент "Меньше".
	/// </summary>
	[HelpTopic("blok__menshe_.htm")]
	internal sealed class Less : ComparisonElement
	{
		#region Свойства
		/// <summary>
		/// Library and dialog names are static, so they are looked up per type rather than per
		/// instance; the same text serves both places.
		/// </summary>
		public static string TypeNameForLibrary => "Меньше";
		public static string TypeNameForPropertiesDialogTitle => "Меньше";
		public override FunctionID FunctionID => FunctionID.Less;
		#endregion

		#region Конструктор
		/// <summary>
		/// Инициализация нового экземпляра класса.
		/// </summary>
		/// <param name="parent">Родитель функционального элемента.</param>
		public Less(DiagramLessViewModel parent)
			: base(parent)
		{
			// The symbol is the only thing that sets this comparison apart on the diagram; the
			// operation itself reaches the bytecode through FunctionID.
			FunctionSymbol = "<";
		}
		#endregion
	}

	/// <summary>
	/// Функциональный элемент "Больше или равно".
	/// </summary>
	[HelpTopic("blok__bolshe_ili_ravno_.htm")]
	internal sealed class GreaterOrEqual : ComparisonElement
	{
		#region Свойства
		public static string TypeNameForLibrary => "Больше или равно";
		public static string TypeNameForPropertiesDialogTitle => "Больше или равно";
		/// <summary>
		/// FunctionID is what AddCommonPart writes into the bytecode, so it alone decides which
		/// comparison the device runs.
		/// </summary>
		public override FunctionID FunctionID => FunctionID.GreaterOrEqual;
		#endregion

		#region Конструктор
		/// <summary>
		/// Инициализация нового экземпляра класса.
		/// </summary>
		/// <param name="parent">Родитель функционального элемента.</param>
		public GreaterOrEqual(DiagramGreaterOrEqualViewModel parent)
			: base(parent)
		{
			// The symbol is the Unicode sign rather than ">=", so any code that matches on it must
			// use the same character.
			FunctionSymbol = "≥";
		}
		#endregion
	}

	/// <summary>
	/// Функциональный элемент "Больше".
	/// </summary>
	[HelpTopic("blok__bolshe_.htm")]
	internal sealed class Greater : ComparisonElement
	{
		#region Свойства
		public static string TypeNameForLibrary => "Больше";
		public static string TypeNameForPropertiesDialogTitle => "Больше";
		/// <summary>
		/// Each comparison subclass differs only in FunctionID and symbol; a new comparison needs a
		/// matching FunctionID value.
		/// </summary>
		public override FunctionID FunctionID => FunctionID.Greater;
		#endregion

		#region Конструктор
		/// <summary>
		/// Инициализация нового экземпляра класса.
		/// </summary>
		/// <param name="parent">Родитель функционального элемента.</param>
		public Greater(DiagramGreaterViewModel parent)
			: base(parent)
		{
			FunctionSymbol = ">";
		}
		#endregion
	}

	/// <summary>
	/// Функциональный элемент "Не равно".
	/// </summary>
	[HelpTopic("blok__ne_ravno_.htm")]
	internal sealed class NotEqual : ComparisonElement
	{
		#region Свойства
		public static string TypeNameForLibrary => "Не равно";
		public static string TypeNameForPropertiesDialogTitle => "Не равно";
		public override FunctionID FunctionID => FunctionID.NotEqual;
		#endregion

		#region Конструктор
		/// <summary>
		/// Инициализация нового экземпляра класса.
		/// </summary>
		/// <param name="parent">Родитель функционального элемента.</param>
		public NotEqual(DiagramNotEqualViewModel parent)
			: base(parent)
		{
			// The Unicode not-equal sign is used for display only and does not reach the bytecode.
			FunctionSymbol = "≠";
		}
		#endregion
	}

	/// <summary>
	/// Функциональный элемент "Равно".
	/// </summary>
	[HelpTopic("blok__ravno_.htm")]
	internal sealed class Equal : ComparisonElement
	{
		#region Свойства
		public static string TypeNameForLibrary => "Равно";
		public static string TypeNameForPropertiesDialogTitle => "Равно";
		/// <summary>
		/// Equal relies on the base class for serialization and bytecode, since it overrides
		/// neither.
		/// </summary>
		public override FunctionID FunctionID => FunctionID.Equal;
		#endregion

		#region Конструктор
		/// <summary>
		/// Инициализация нового экземпляра класса.
		/// </summary>
		/// <param name="parent">Родитель функционального элемента.</param>
		public Equal(DiagramEqualViewModel parent)
			: base(parent)
		{
			FunctionSymbol = "=";
		}
		#endregion
	}
	#endregion
}
