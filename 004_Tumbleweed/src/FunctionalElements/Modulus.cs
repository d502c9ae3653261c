using static Tumbleweed.Helpers.Bytecode;
using Tumbleweed.ViewModels;
using Tumbleweed.Controls;
using Tumbleweed.Helpers;
using System.Windows;
using System.Collections.Generic;

namespace Tumbleweed.FunctionalElements
{
	/// <summary>
	/// Функциональный элемент "Модуль (Abs)".
	/// </summary>
	[HelpTopic("blok__modul_.htm")]
	internal sealed class Modulus : AlgebraicElement
	{
		#region Свойства
		public static string TypeNameForLibrary => "Модуль";
		public static string TypeNameForPropertiesDialogTitle => "Модуль";
		public override FunctionID FunctionID => FunctionID.Modulus;
		#endregion

		#region Конструктор
		/// <summary>
		/// Инициализация нового экземпляра класса.
		/// </summary>
		/// <param name="parent">Родитель функционального элемента.</param>
		public Modulus(DiagramModulusViewModel parent)
			: base(parent)
		{
			FunctionSymbol = "abs";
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
			// Layout after the common part: the single argument, then the output data type, then a
			// zero. The order is the record format the device reads, so it must not be changed.
			bytecode.Add(functionArguments[0]);
			// The output type is read from output connector 0 of the diagram view model; the cast
			// assumes the entity is always a functional element view model.
			bytecode.Add(((DiagramFunctionalElementViewModel)DiagramEntity).GetConnectorDataType(ConnectorViewModel.ConnectorType.Output, 0));
			// The trailing zero fills a slot in the record. Which Add overload it hits depends on
			// the literal type, so changing 0 to 0.0f or a byte changes the record size.
			bytecode.Add(0);
		}
		#endregion
	}
}
