using static Tumbleweed.Helpers.Bytecode;
using Tumbleweed.ViewModels;
using Tumbleweed.Controls;
using Tumbleweed.Helpers;
using System.Windows;
using System.Collections.Generic;

namespace Tumbleweed.FunctionalElements
{
	/// <summary>
	/// Функциональный элемент "Сложение".
	/// </summary>
	[HelpTopic("blok__slozhenie_.htm")]
	internal sealed class Addition : AlgebraicElement
	{
		#region Свойства
		public static string TypeNameForLibrary => "Сложение";
		public static string TypeNameForPropertiesDialogTitle => "Сложение";
		public override FunctionID FunctionID => FunctionID.Addition;
		#endregion

		#region Конструктор
		/// <summary>
		/// Инициализация нового экземпляра класса.
		/// </summary>
		/// <param name="parent">Родитель функционального элемента.</param>
		public Addition(DiagramAdditionViewModel parent)
			: base(parent)
		{
			FunctionSymbol = "+";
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
			// For variadic elements the output type comes before the arguments, since the argument
			// list closes the record.
			bytecode.Add(((DiagramFunctionalElementViewModel)DiagramEntity).GetConnectorDataType(ConnectorViewModel.ConnectorType.Output, 0));
			// A float zero here, unlike the int zero in Multiplication; the slot width and type
			// follow the overload chosen by the literal.
			bytecode.Add(0.0f);
			// Every input is written, so addition accepts any argument count.
			bytecode.Add(functionArguments);
		}
		#endregion
	}
}
