using Tumbleweed.Helpers;
using static Tumbleweed.Helpers.Bytecode;
using System.Windows;
using System.Collections.Generic;
using Tumbleweed.ViewModels;

namespace Tumbleweed.FunctionalElements
{
	#region Logic
	/// <summary>
	/// Функциональный элемент "Логический элемент".
	/// </summary>
	internal abstract class LogicGate : LogicElement
	{
		#region Конструктор
		/// <summary>
		/// Инициализация нового экземпляра класса.
		/// </summary>
		/// <param name="parent">Родитель функционального элемента.</param>
		public LogicGate(DiagramLogicGateViewModel parent)
			: base(parent)
		{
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
			// The inversion flag is written as one explicit byte; 1 means the gate output is
			// inverted.
			bytecode.Add((byte)(IsInverseOutput ? 1 : 0));
			// A second flag byte, always false here, keeps the record layout fixed.
			bytecode.AddAsByte(false);
			// The whole argument list is written last, so a gate takes any number of inputs.
			bytecode.Add(functionArguments);
		}
		#endregion
	}
	#endregion
}
