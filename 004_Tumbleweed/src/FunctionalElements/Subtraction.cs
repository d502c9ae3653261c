using static Tumbleweed.Helpers.Bytecode;
using Tumbleweed.ViewModels;
using Tumbleweed.Controls;
using Tumbleweed.Helpers;
using System.Windows;
using System.Collections.Generic;

namespace Tumbleweed.FunctionalElements
{
	/// <summary>
	/// Функциональный элемент "Вычитание".
	/// </summary>
	[HelpTopic("blok__vychitanie_.htm")]
	internal sealed class Subtraction : AlgebraicElement
	{
		#region Свойства
		public static string TypeNameForLibrary => "Вычитание";
		public static string TypeNameForPropertiesDialogTitle => "Вычитание";
		public override FunctionID FunctionID => FunctionID.Subtraction;
		#endregion

		#region Конструктор
		/// <summary>
		/// Инициализация нового экземпляра класса.
		/// </summary>
		/// <param name="parent">Родитель функционального элемента.</param>
		public Subtraction(DiagramSubtractionViewModel parent)
			: base(parent)
		{
			FunctionSymbol = "−";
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
			// Argument [0] is the minuend and [1] the subtrahend; swapping them reverses the sign
			// of the result.
			bytecode.Add(functionArguments[0]);
			bytecode.Add(functionArguments[1]);
			// As in Division, the output type follows the two fixed arguments.
			bytecode.Add(((DiagramFunctionalElementViewModel)DiagramEntity).GetConnectorDataType(ConnectorViewModel.ConnectorType.Output, 0));
			// The trailing int zero keeps the record size the device expects for binary
			// arithmetic.
			bytecode.Add(0);
		}
		#endregion
	}
}
