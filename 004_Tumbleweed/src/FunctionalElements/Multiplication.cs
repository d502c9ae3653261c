using static Tumbleweed.Helpers.Bytecode;
using Tumbleweed.ViewModels;
using Tumbleweed.Controls;
using Tumbleweed.Helpers;
using System.Windows;
using System.Collections.Generic;

namespace Tumbleweed.FunctionalElements
{
	/// <summary>
	/// Функциональный элемент "Умножение".
	/// </summary>
	[HelpTopic("blok__umnozhenie_.htm")]
	internal sealed class Multiplication : AlgebraicElement
	{
		#region Свойства
		public static string TypeNameForLibrary => "Умножение";
		public static string TypeNameForPropertiesDialogTitle => "Умножение";
		public override FunctionID FunctionID => FunctionID.Multiplication;
		#endregion

		#region Конструктор
		/// <summary>
		/// Инициализация нового экземпляра класса.
		/// </summary>
		/// <param name="parent">Родитель функционального элемента.</param>
		public Multiplication(DiagramMultiplicationViewModel parent)
			: base(parent)
		{
			// The plain letter "x" is the display symbol, not the Unicode multiplication sign.
			FunctionSymbol = "x";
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
			bytecode.Add(((DiagramFunctionalElementViewModel)DiagramEntity).GetConnectorDataType(ConnectorViewModel.ConnectorType.Output, 0));
			// An int zero here, where Addition writes a float zero; the two records differ in that
			// slot.
			bytecode.Add(0);
			// The argument list is written last because its length varies.
			bytecode.Add(functionArguments);
		}
		#endregion
	}
}
