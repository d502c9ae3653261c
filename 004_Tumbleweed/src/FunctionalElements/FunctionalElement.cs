using System.Collections.Generic;
using System.Xml.Linq;
using Tumbleweed.Controls;
using Tumbleweed.Helpers;
using static Tumbleweed.Helpers.Bytecode;
using Tumbleweed.ViewModels;

namespace Tumbleweed.FunctionalElements
{
	#region FunctionalElement
	/// <summary>
	/// Функциональный элемент.
	/// </summary>
	internal abstract class FunctionalElement : EntityAttributesViewModel
	{
		#region Константы

		/// <summary>
		/// Тип данных.
		/// </summary>
		public enum DataType
		{
			/// <summary>
			/// These numeric values may be stored or sent to the device, so they must stay fixed.
			/// </summary>
			Unknown = 0,
			Boolean = 1,
			Integer = 2,
			Real = 3,
		}
		#endregion

		#region Поля
		/// <summary>
		/// Индекс для байт-кода.
		/// </summary>
		public int IndexForBytecode = InvalidIndexForBytecode;
		/// <summary>
		/// Имя.
		/// </summary>
		private string name = string.Empty;
		/// <summary>
		/// Заметки.
		/// </summary>
		private string notes;
		/// <summary>
		/// Отметка.
		/// </summary>
		private MarkValueType mark;
		#endregion

		#region Поля-константы

		/// <summary>
		/// Имя атрибута ксмл-элемента <see cref="XElement"/>, содержащего имя.
		/// </summary>
		private const string NameXMLAttributeName = "Name";

		/// <summary>
		/// Имя атрибута ксмл-элемента <see cref="XElement"/>, содержащего примечания.
		/// </summary>
		private const string NotesXMLAttributeName = "Notes";

		/// <summary>
		/// Имя атрибута ксмл-элемента <see cref="XElement"/>, содержащего выходной индекс байт-кода.
		/// </summary>
		private const string IndexXMLAttributeName = "Index";


		#endregion

		#region Поля-константы защищенные

		/// <summary>
		/// Неверный индекс ФЭ в байт-коде.
		/// </summary>
		protected const int InvalidIndexForBytecode = -1;
		#endregion

		#region Свойства

		/// <summary>
		/// Функциональный элемент описан типом.
		/// </summary>
		public abstract FunctionID FunctionID
		{
			get;
		}

		/// <summary>
		/// Имя типа функционального элемента.
		/// </summary>
		public static string TypeNameForLibrary => string.Empty;

		/// <summary>
		/// Имя функционального элемента.
		/// </summary>
		public string Name
		{
			get => name;
			set
			{
				if (name == value)
					return;

				// The XML attribute name doubles as the property-change name, so listeners
				// watching nameof(Name) see "Name" too.
				DiagramEntity.NotifyPropertyChanging(NameXMLAttributeName);
				name = value;
				NotifyPropertyChanged(NameXMLAttributeName);
			}
		}

		/// <summary>
		/// Другие сведения.
		/// </summary>
		public string Notes
		{
			get => notes;
			set
			{
				if (notes == value)
					return;

				DiagramEntity.NotifyPropertyChanging(NotesXMLAttributeName);
				// An empty string is stored as null, so ToXElement writes no Notes attribute;
				// SetAttributeValue removes an attribute set to null.
				if (value == string.Empty)
					notes = null;
				else
					notes = value;
				NotifyPropertyChanged(NotesXMLAttributeName);
			}
		}
		#endregion

		#region Конструктор
		protected FunctionalElement(DiagramFunctionalElementViewModel parent) : base(parent)
		{
		}
		#endregion

		#region Операции

		#region Операции с отметкой
		/// <summary>
		/// Снимает отметку фундкционального элемента.
		/// </summary>
		public void Unmark()
		{
			// Marks are the three states used when ordering elements for compilation. A temporary
			// mark on a visited element points to a cycle.
			mark = MarkValueType.Unmarked;
		}

		/// <summary>
		/// Устанавливает постоянную отметку фундкционального элемента.
		/// </summary>
		public void SetPermanentMark()
		{
			mark = MarkValueType.PermanentMark;
		}

		/// <summary>
		/// Устанавливает временную отметку фундкционального элемента.
		/// </summary>
		public void SetTemporaryMark()
		{
			mark = MarkValueType.TemporaryMark;
		}

		/// <summary>
		/// Проверяет, отсутствует ли отметка фундкционального элемента.
		/// </summary>
		/// <returns >True - отметка отсутствует, иначе - false.</returns>
		public bool IsUnmarked()
		{
			return mark == MarkValueType.Unmarked;
		}

		/// <summary>
		/// Проверяет, есть ли постоянная отметка на фундкциональном элементе.
		/// </summary>
		/// <returns>True - есть отметка, иначе - false.</returns>
		public bool HasPermanentMark()
		{
			return mark == MarkValueType.PermanentMark;
		}

		/// <summary>
		/// Проверяет, есть ли временная отметка на фундкциональном элементе.
		/// </summary>
		/// <returns>True - есть отметка, иначе - false.</returns>
		public bool HasTemporaryMark()
		{
			return mark == MarkValueType.TemporaryMark;
		}
		#endregion

		/// <summary>
		/// Добавляет в байт-код аргументы фундкционального элемента и его аргументы.
		/// </summary>
		/// <param name="bytecode">Байт-код.</param>
		/// <param name="functionArguments">Аргументы функционального элемента.</param>
		public virtual void ToBytecode(Bytecode bytecode, IList<FunctionArgument> functionArguments)
		{
			// This log line uses the base static TypeNameForLibrary, which is always empty, not
			// the subclass name.
			Log.Logger.Debug($"{IndexForBytecode}_{TypeNameForLibrary}_'{Name}'_{FunctionID}");
			// Every override calls this first, so the common part with the FunctionID always opens
			// the record.
			bytecode.AddCommonPart(FunctionID);
		}

		/// <summary>
		/// Инициализирует функциональный элемент для компилятора.
		/// </summary>
		public void InitializeForCompiler()
		{
			// The compiler resets both mark and index before each pass; stale values would skew
			// ordering and indices.
			Unmark();
			IndexForBytecode = InvalidIndexForBytecode;
		}

		/// <summary>
		/// Копирует свойства текущего объекта в другой класс.
		/// </summary>
		/// <param name="obj">Другой класс.</param>
		public virtual void CopyTo(FunctionalElement obj)
		{
			// With a null Name, string.Copy throws ArgumentNullException; the field defaults to
			// empty.
			obj.Name = string.Copy(Name);
			if (Notes == null)
				obj.Notes = null;
			else
				obj.Notes = string.Copy(Notes);
		}

		#region Преобразование данных
		/// <summary>
		/// Записывает свойства класса в ксмл-элемент.
		/// </summary>
		/// <param name="xelement">Ксмл-элемент.</param>
		/// <returns>Ксмл-элемент со значениями его атрибутов.</returns>
		public override XElement ToXElement(XElement xelement)
		{
			xelement = base.ToXElement(xelement);
			
			xelement.SetAttributeValue(NameXMLAttributeName, Name);
			xelement.SetAttributeValue(NotesXMLAttributeName, Notes);
			// The compiled index is saved as well, so a reload restores it until the next compile
			// resets it.
			xelement.SetAttributeValue(IndexXMLAttributeName, IndexForBytecode.ToString());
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
			if ((attribute = xelement.Attribute(NameXMLAttributeName)) != null)
				Name = attribute.Value;

			if ((attribute = xelement.Attribute(NotesXMLAttributeName)) != null)
				Notes = attribute.Value;

			if ((attribute = xelement.Attribute(IndexXMLAttributeName)) != null)
				IndexForBytecode = int.Parse(attribute.Value);
		}
		#endregion
		#endregion

		#region Внутренние классы и структуры

		/// <summary>
		/// Аргумент функционального элемента.
		/// </summary>
		public class FunctionArgument
	    {
	        /// <summary>
	        /// Индекс входа до которого выполняется обход, главного входа.
	        /// </summary>
	        public int ElementIndexForBytecode;
	        /// <summary>
	        /// Индекс последнего посещенного выхода.
	        /// </summary>
	        public int OutputIndex;
	        /// <summary>
	        /// Тип данных выхода.
	        /// </summary>
	        public DataType DataType;
	    }
		#endregion

		/// <summary>
		/// Тип значения отметки.
		/// </summary>
		private enum MarkValueType
		{
			/// <summary>
			/// Unmarked is 0, so a freshly created element starts unmarked.
			/// </summary>
			Unmarked = 0,
			TemporaryMark = 1,
			PermanentMark = 2,
		}
    }
	#endregion
}
