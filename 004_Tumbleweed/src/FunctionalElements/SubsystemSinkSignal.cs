using System.Xml.Linq;
using Tumbleweed.Helpers;
using static Tumbleweed.Helpers.Bytecode;
using Tumbleweed.ViewModels;

namespace Tumbleweed.FunctionalElements
{
    /// <summary>
    /// Выход подсистемы.
    /// </summary>
    internal sealed class SubsystemSinkSignal : SinkSignal
    {
        #region Свойства

        /// <summary>
        /// Имя типа элемента для отображения в библиотеке.
        /// </summary>
        static public string TypeNameForLibrary
        {
            get { return "Выход подсистемы"; }
        }

        /// <summary>
        /// Имя типа элемента для отображения в заголовке диалога настройки.
        /// </summary>
        static public string TypeNameForPropertiesDialogTitle
        {
            get { return "Выход подсистемы"; }
        }

        /// <summary>
        /// Код функционального элемента для байт-кода.
        /// </summary>
        public override FunctionID FunctionID
        {
            get { return FunctionID.None; }
        }

        private int numberOfOutput;
        /// <summary>
        /// Номер выхода подсистемы (задаётся при вводе подсистемы).
        /// </summary>
        public int NumberOfOutput
        {
            get { return numberOfOutput; }
            set
            {
                if (numberOfOutput != value)
                {
                    // No NotifyPropertyChanging is raised for this property, unlike the other
                    // settings.
                    numberOfOutput = value;
                    NotifyPropertyChanged("NumberOfOutput");
                }
            }
        }

        #endregion Свойства


        #region Конструктор

        /// <summary>
        /// Выход подсистемы.
        /// </summary>
        /// <param name="parent">Родительский элемент, может быть null.</param>
        public SubsystemSinkSignal(DiagramSubsystemSinkSignalViewModel parent)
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
            ((SubsystemSinkSignal)obj).NumberOfOutput = numberOfOutput;
        }


        #region XML


        public const string DefaultName = "Выход";
        public const string AttributeNameForNumberOfOutput = "OutputNo";

        /// <summary>
        /// Записать атрибуты.
        /// </summary>
        /// <param name="xelement">Сохраняемый в XML element.</param>
        /// <returns>Конвертированный в XML element.</returns>
        public override XElement ToXElement(XElement xelement)
        {
            base.ToXElement(xelement);
            // The output number goes under the attribute "OutputNo". If it is missing on load, the
            // current value is kept.
            xelement.SetAttributeValue(AttributeNameForNumberOfOutput, numberOfOutput);
            return xelement;
        }

        /// <summary>
        /// Получить атрибуты.
        /// </summary>
        /// <param name="xelement">xml element с атрибутами.</param>
        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);
            var att = xelement.Attribute(AttributeNameForNumberOfOutput);
            if (att != null)
                NumberOfOutput = int.Parse(att.Value);
        }


        #endregion XML
    }
}
