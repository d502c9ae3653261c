using System;
using System.Xml.Linq;
using static Tumbleweed.Helpers.Bytecode;
using Tumbleweed.ViewModels;
using Tumbleweed.Controls;
using System.Windows;

namespace Tumbleweed.FunctionalElements
{
	#region Signal
	/// <summary>
	/// Функциональный элемент "Сигнал".
	/// </summary>
	internal abstract class Signal : FunctionalElement
	{
		#region Поля
		/// <summary>
		/// Экземпляр класса <see cref="XElement"/> c ключами конфигурируемого элемента.
		/// </summary>
		private XElement xelement;
		/// <summary>
		/// -1 means no configured element is chosen; ToXElement and FromXElement both branch on
		/// this value.
		/// </summary>
		private int _elementIndex = -1;

		#endregion

		#region Константы

		/// <summary>
		/// Типы сигналов для рассылки.
		/// </summary>
		public enum BytecodeTypeCode : int
		{
			/// <summary>
			/// These numeric values go to the device, so existing values must not be renumbered.
			/// </summary>
			BinaryOutputSignal = 0,         // Дискретный выходной сигнал.
			AnalogOutputSignal = 1,         // Аналоговый выходной сигнал.
			BooleanRemoteControlSignal = 2, // Логический ДУ сигнал
			IntegerRemoteControlSignal = 3, // Целочисленный ДУ сигнал
			RealRemoteControlSignal = 4,    // Дробный ДУ сигнал
		}

		#region Ксмл атрибуты
		/// <summary>
		/// Название атрибута ксмл-элемента <see cref="XElement"/>, содержащего аббревиатуру сигнала.
		/// </summary>
		public const string ShortNameXMLAttributeName = "ShortName";
		/// <summary>
		/// Имя атрибута ксмл-элемента <see cref="XElement"/>, содержащего идентификатор сигнала.
		/// </summary>
		public const string SignalIDXMLAttributeName = "SignalID";
		#endregion

		#region Ксмл элементы
		/// <summary>
		/// Имя элемента "Элемент сигнала".
		/// </summary>
		public const string SignalXMLElementName = "Signal";
		#endregion

		#endregion

		#region Свойства
		/// <summary>
		/// Индекс конфигурируемого элемента.
		/// </summary>
		public int ElementIndex
		{
			get => _elementIndex;

			set
			{
				if (_elementIndex == value)
					return;
				// Notifying before the change lets the diagram record the old value, for example
				// for undo.
				DiagramEntity.NotifyPropertyChanging(nameof(ElementIndex));
				_elementIndex = value;
				NotifyPropertyChanged(nameof(ElementIndex));
				// Any index change starts a project-wide recheck of all signals on the main
				// window, including changes made while loading.
				ProjectEditorPage.AnewCheckAllSignals.Execute(null, Application.Current.MainWindow);
			}
		}
		#endregion

		#region Конструктор
		/// <summary>
		/// Инициализация нового экземпляра класса.
		/// </summary>
		/// <param name="parent">Родитель функционального элемента.</param>
		protected Signal(DiagramSignalViewModel parent) : base(parent)
		{
			// A placeholder holds an empty short name and ID -1 until a file is loaded; ToXElement
			// copies from it while no element is chosen.
			xelement = new XElement(SignalXMLElementName);
			xelement.SetAttributeValue(ShortNameXMLAttributeName, "");
			xelement.SetAttributeValue(SignalIDXMLAttributeName, -1);
		}
		#endregion

		#region Преобразование данных
		/// <summary>
		/// Записывает свойства класса в ксмл-элемент.
		/// </summary>
		/// <param name="xelement">Ксмл-элемент.</param>
		/// <returns>Ксмл-элемент со значениями его атрибутов.</returns>
		public override XElement ToXElement(XElement xelement)
		{
			base.ToXElement(xelement);

            // With no chosen element, the last loaded attributes are written back unchanged, so an
            // unresolved signal is not lost on save.
            if (ElementIndex == -1)
            {
                xelement.SetAttributeValue(ShortNameXMLAttributeName, this.xelement.Attribute(ShortNameXMLAttributeName).Value);
                xelement.SetAttributeValue(SignalIDXMLAttributeName, this.xelement.Attribute(SignalIDXMLAttributeName).Value);
                return xelement;
            }
            // The signal is looked up by index twice; the name and the ID must both come from the
            // same current list entry.
            xelement.SetAttributeValue(ShortNameXMLAttributeName, SignalListViewModel.GetSignalByElementIndex(ElementIndex).Name);
            xelement.SetAttributeValue(SignalIDXMLAttributeName, SignalListViewModel.GetSignalByElementIndex(ElementIndex).SignalID);
            return xelement;
		}

		/// <summary>
		/// Инициализирует свойства класса значениями, взятыми из ксмл-элемента.
		/// </summary>
		/// <param name="xelement">Ксмл-элемент.</param>
		public override void FromXElement(XElement xelement)
		{
			base.FromXElement(xelement);
			// The element is copied, not referenced, so later changes to the source XML do not
			// affect the saved fallback.
			this.xelement = new XElement(xelement);

			XAttribute attribute;
         
            if ((attribute = xelement.Attribute(SignalIDXMLAttributeName)) != null)
            {
				// The saved SignalID is parsed as an int and throws if it is not a number.
				int elementIndex = int.Parse(attribute.Value);
				var signal = SignalListViewModel.GetSignalByTypeAndID(elementIndex, GetType());
				// If the lookup returns the default signal, the raw saved ID is kept as the index;
				// otherwise the found signal's current element index is used.
				ElementIndex = ReferenceEquals(signal, SignalListViewModel.DefaultSignal) ? elementIndex : signal.ElementIndex;
            }
        }
		#endregion
	}
	#endregion
}
