using Tumbleweed.Helpers;
using static Tumbleweed.Helpers.Bytecode;
using System.Windows;
using Tumbleweed.ViewModels;

namespace Tumbleweed.FunctionalElements
{
	#region LogicGate
	/// <summary>
	/// Функциональный элемент "AND".
	/// </summary>
	[HelpTopic("ehlement__i_.htm")]
	internal sealed class AndGate : LogicGate
	{
		#region Свойства
		public static string TypeNameForLibrary => "И";
		public static string TypeNameForPropertiesDialogTitle => "И";
		public override FunctionID FunctionID => FunctionID.And;
		#endregion

		#region Конструктор
		/// <summary>
		/// Инициализация нового экземпляра класса.
		/// </summary>
		/// <param name="parent">Родитель функционального элемента.</param>
		public AndGate(DiagramAndGateViewModel parent)
			: base(parent)
		{
			// "&" is the display symbol; the AND operation reaches the bytecode through
			// FunctionID.And.
			FunctionSymbol = "&";
		}
		#endregion
	}
	#endregion
}
