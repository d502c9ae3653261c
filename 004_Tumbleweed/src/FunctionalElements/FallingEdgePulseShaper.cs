using Tumbleweed.Helpers;
using static Tumbleweed.Helpers.Bytecode;
using System.Windows;
using Tumbleweed.ViewModels;

namespace Tumbleweed.FunctionalElements
{
	/// <summary>
	/// Функциональный элемент "Формирователь импульса с запуском по спаду".
	/// </summary>
	[HelpTopic("formirovatel_impulsa_s_zapuskom_po_spadu.htm")]
	internal sealed class FallingEdgePulseShaper : PulseShaper
	{
		#region Свойства
		public static string TypeNameForLibrary => "Формирователь импульса с запуском по спаду";
		public static string TypeNameForPropertiesDialogTitle => "Формирователь импульса с запуском по спаду";
		/// <summary>
		/// Only the identity is defined here; layout and behaviour come from PulseShaper.
		/// </summary>
		public override FunctionID FunctionID => FunctionID.FallingEdgePulseShaper;
		#endregion

		#region Конструктор
		/// <summary>
		/// Инициализация нового экземпляра класса.
		/// </summary>
		/// <param name="parent">Родитель функционального элемента.</param>
		public FallingEdgePulseShaper(DiagramFallingEdgePulseShaperViewModel parent)
			: base(parent)
		{
		}
		#endregion
	}
}
