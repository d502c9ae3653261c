using static Tumbleweed.Helpers.Bytecode;
using Tumbleweed.ViewModels;
using System.Windows;

namespace Tumbleweed.FunctionalElements
{
	#region Algebraic
	/// <summary>
	/// Функциональный элемент "Алгебраический элемент".
	/// </summary>
	internal abstract class AlgebraicElement : FunctionalElement
	{
		#region Поля
		/// <summary>
		/// Обозначение операции.
		/// </summary>
		private string functionSymbol = string.Empty;
		#endregion

		#region Свойства
		/// <summary>
		/// Обозначение операции.
		/// </summary>
		public string FunctionSymbol
		{
			// Setting the same symbol again raises no change notification.
			get => functionSymbol;
			set
			{
				// The equality check stops redundant UI updates when subclasses set the symbol in
				// their constructors.
				if (functionSymbol == value)
					return;
				functionSymbol = value;
				NotifyPropertyChanged(nameof(FunctionSymbol));
			}
		}
		#endregion

		#region Конструктор
		/// <summary>
		/// Инициализация нового экземпляра класса.
		/// </summary>
		/// <param name="parent">Родитель функционального элемента.</param>
		protected AlgebraicElement(DiagramAlgebraicElementViewModel parent)
			: base(parent)
		{
		}
		#endregion
	}
	#endregion
}
