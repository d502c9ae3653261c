using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Tumbleweed.Helpers;
using static Tumbleweed.Helpers.Bytecode;
using Tumbleweed.ViewModels;

namespace Tumbleweed.FunctionalElements
{
    /// <summary>
    /// Подсистема.
    /// </summary>
    internal sealed class Subsystem : FunctionalElement
    {
        #region Свойства

        /// <summary>
        /// Имя типа элемента для отображения в библиотеке.
        /// </summary>
        static public string TypeNameForLibrary
        {
            get { return "Подсистема"; }
        }

        /// <summary>
        /// Имя типа элемента для отображения в заголовке диалога настройки.
        /// </summary>
        static public string TypeNameForPropertiesDialogTitle
        {
            get { return "Подсистема"; }
        }

        /// <summary>
        /// Код функционального элемента для байт-кода.
        /// </summary>
        public override FunctionID FunctionID
        {
            // FunctionID.None together with an empty ToBytecode means the subsystem block emits no
            // bytes of its own.
            get { return FunctionID.None; }
        }

        private bool isConditional;
        private const string IsConditionalAttributeName = "IsConditional";

        /// <summary>
        /// Конфигурируемая подсистема.
        /// </summary>
        public bool IsConditional
        {
            get { return isConditional; }
            set
            {
                if (isConditional != value)
                {
                    DiagramEntity.NotifyPropertyChanging(IsConditionalAttributeName);
                    isConditional = value;
                    NotifyPropertyChanged(IsConditionalAttributeName);
                }
            }
        }
        #endregion Свойства


        #region Конструктор

        /// <summary>
        /// Подсистема.
        /// </summary>
        /// <param name="parent">Предок.</param>
        public Subsystem(DiagramSubsystemViewModel parent)
            : base(parent)
        {
        }

        #endregion Конструктор


        #region Bytecode

        /// <summary>
        /// Добавить параметры.
        /// </summary>
        /// <param name="bytecode">байт-код.</param>
        /// <param name="functionArguments">Список аргументов функционального элемента.</param>
        public override void ToBytecode(Bytecode bytecode, IList<FunctionArgument> functionArguments)
        {
        }

        #endregion Bytecode


        #region XML


        /// <summary>
        /// Записать атрибуты.
        /// </summary>
        /// <param name="xelement">Сохраняемый в XML element.</param>
        /// <returns>Конвертированный в XML element.</returns>
        public override XElement ToXElement(XElement xelement)
        {
            // The base result is reassigned, so the attribute lands on whatever element the base
            // returns.
            xelement = base.ToXElement(xelement);
            xelement.SetAttributeValue(IsConditionalAttributeName, IsConditional);
            return xelement;
        }

        /// <summary>
        /// Получить атрибуты.
        /// </summary>
        /// <param name="xelement">xml element с атрибутами.</param>
        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);
            var att = xelement.Attribute(IsConditionalAttributeName);
            // bool.Parse throws on any text other than "True" or "False".
            if (att != null)
                IsConditional = bool.Parse(att.Value);
        }


        #endregion XML
    }
}
