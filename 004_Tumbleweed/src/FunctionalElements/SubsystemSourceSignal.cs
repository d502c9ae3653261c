using System.Xml.Linq;
using Tumbleweed.Helpers;
using static Tumbleweed.Helpers.Bytecode;
using Tumbleweed.ViewModels;

namespace Tumbleweed.FunctionalElements
{
    /// <summary>
    /// Вход подсистемы.
    /// </summary>
    internal sealed class SubsystemSourceSignal : SourceSignal
    {
        #region Свойства

        /// <summary>
        /// Имя типа элемента для отображения в библиотеке.
        /// </summary>
        static public string TypeNameForLibrary
        {
            get { return "Вход подсистемы"; }
        }

        /// <summary>
        /// Имя типа элемента для отображения в заголовке диалога настройки.
        /// </summary>
        static public string TypeNameForPropertiesDialogTitle
        {
            get { return "Вход подсистемы"; }
        }

        /// <summary>
        /// Код функционального элемента для байт-кода.
        /// </summary>
        public override FunctionID FunctionID
        {
            get { return FunctionID.None; }
        }

        private int numberOfInput;
        /// <summary>
        /// Номер входа подсистемы (задаётся при вводе подсистемы).
        /// </summary>
        public int NumberOfInput
        {
            get { return numberOfInput; }
            set
            {
                if (numberOfInput != value)
                {
                    // No NotifyPropertyChanging is raised for this property, unlike the other
                    // settings.
                    numberOfInput = value;
                    NotifyPropertyChanged("NumberOfInput");
                }
            }
        }

        #endregion Свойства


        #region Конструктор

        /// <summary>
        /// Вход подсистемы.
        /// </summary>
        /// <param name="parent">Родительский элемент, может быть null.</param>
        public SubsystemSourceSignal(DiagramSubsystemSourceSignalViewModel parent)
            : base(parent)
        {
            // A fresh port is marked invalid and gets element index 0 until the subsystem assigns
            // it a number.
            Name = DefaultName;
            DiagramEntity.IsInvalid = true;
            ElementIndex = 0;
        }

        #endregion Конструктор


        /// <summary>
        /// Скопировать атрибуты.
        /// </summary>
        /// <param name="obj">Приёмник атрибутов.</param>
        public override void CopyTo(FunctionalElement obj)
        {
            base.CopyTo(obj);
            ((SubsystemSourceSignal)obj).NumberOfInput = numberOfInput;
        }


        #region XML


        public const string DefaultName = "Вход";
        public const string AttributeNameForNumberOfInput = "InputNo";

        /// <summary>
        /// Записать атрибуты.
        /// </summary>
        /// <param name="xelement">Сохраняемый в XML element.</param>
        /// <returns>Конвертированный в XML element.</returns>
        public override XElement ToXElement(XElement xelement)
        {
            base.ToXElement(xelement);
            // The input number goes under the attribute "InputNo". If it is missing on load, the
            // current value is kept.
            xelement.SetAttributeValue(AttributeNameForNumberOfInput, numberOfInput);
            return xelement;
        }

        /// <summary>
        /// Получить атрибуты.
        /// </summary>
        /// <param name="xelement">xml element с атрибутами.</param>
        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);
            var att = xelement.Attribute(AttributeNameForNumberOfInput);
            if (att != null)
                NumberOfInput = int.Parse(att.Value);
        }


        #endregion XML
    }
}
