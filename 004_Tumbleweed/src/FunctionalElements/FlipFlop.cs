using System;
using System.Xml.Linq;
using Tumbleweed.Helpers;
using static Tumbleweed.Helpers.Bytecode;
using System.Windows;
using System.Collections.Generic;
using Tumbleweed.ViewModels;

namespace Tumbleweed.FunctionalElements
{
	#region Flipflop
	/// <summary>
	/// Функциональный элемент "RS-триггер".
	/// </summary>
	internal abstract class Flipflop : FunctionalElement
	{
		/// <summary>
		/// The default is false, so a flip-flop without an InitialState attribute starts reset.
		/// </summary>
		private bool initialState;
		/// <summary>
		/// Начальное состояние, устанавливаемое после сброса.
		/// </summary>
		public bool InitialState
		{
			get => initialState;
			set
			{
				if (initialState == value)
					return;
				// Notifying before the change lets the diagram keep the previous state, for
				// example for undo.
				DiagramEntity.NotifyPropertyChanging(nameof(InitialState));
				initialState = value;
				NotifyPropertyChanged(nameof(InitialState));
			}
		}

		public Flipflop(DiagramFlipflopViewModel parent)
			: base(parent)
		{
		}

		/// <summary>
		/// Копирует свойства текущего объекта в другой класс.
		/// </summary>
		/// <param name="obj">Другой класс.</param>
		public override void CopyTo(FunctionalElement obj)
		{
			base.CopyTo(obj);
			((Flipflop)obj).InitialState = InitialState;
		}

		#region Преобразование данных
		/// <summary>
		/// Записывает свойства класса в ксмл-элемент.
		/// </summary>
		/// <param name="xelement">Ксмл-элемент.</param>
		/// <returns>Ксмл-элемент со значениями его атрибутов.</returns>
		public override XElement ToXElement(XElement xelement)
		{
			base.ToXElement(xelement);
			// Saved as "True" or "False", the form that bool.Parse reads back.
			xelement.SetAttributeValue("InitialState", InitialState);
			return xelement;
		}

		/// <summary>
		/// Инициализирует свойства класса значениями, взятыми из ксмл-элемента.
		/// </summary>
		/// <param name="xelement">Ксмл-элемент.</param>
		public override void FromXElement(XElement xelement)
		{
			base.FromXElement(xelement);

			XAttribute attribute;
			if ((attribute = xelement.Attribute("InitialState")) != null)
				InitialState = bool.Parse(attribute.Value);
		}
		#endregion
	}
	#endregion
}
