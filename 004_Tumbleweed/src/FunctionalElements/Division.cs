using static Tumbleweed.Helpers.Bytecode;
using Tumbleweed.ViewModels;
using Tumbleweed.Controls;
using Tumbleweed.Helpers;
using System.Windows;
using System.Collections.Generic;

namespace Tumbleweed.FunctionalElements
{
	/// <summary>
	/// Функциональный элемент "Деление".
	/// </summary>
	[HelpTopic("blok__delenie_.htm")]
	internal sealed class Division : AlgebraicElement
	{
		#region Свойства
		public static string TypeNameForLibrary => "Деление";
		public static string TypeNameForPropertiesDialogTitle => "Деление";
		public override FunctionID FunctionID => FunctionID.Division;
		#endregion

		#region Конструктор
		/// <summary>
		/// Инициализация нового экземпляра класса.
		/// </summary>
		/// <param name="parent">Родитель функционального элемента.</param>
		public Division(DiagramDivisionViewModel parent)
			: base(parent)
		{
			FunctionSymbol = "÷";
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
			// Argument order matters: [0] is the dividend and [1] the divisor. Swapping them swaps
			// the operands on the device.
			bytecode.Add(functionArguments[0]);
			bytecode.Add(functionArguments[1]);
			// The output type goes after both arguments, unlike Addition and Multiplication, where
			// it comes first.
			bytecode.Add(((DiagramFunctionalElementViewModel)DiagramEntity).GetConnectorDataType(ConnectorViewModel.ConnectorType.Output, 0));
			// This int zero fills a slot in the record; its type fixes the width written into the
			// bytecode.
			bytecode.Add(0);
		}
		#endregion
	}
}
