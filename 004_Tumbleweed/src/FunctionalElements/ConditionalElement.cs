using System.Xml.Linq;
using Tumbleweed.Helpers;
using static Tumbleweed.Helpers.Bytecode;
using Tumbleweed.ViewModels;

namespace Tumbleweed.FunctionalElements
{
    /// <summary>
    /// Условие.
    /// </summary>
    internal sealed class ConditionalElement : FunctionalElement
    {
        #region Свойства

        /// <summary>
        /// Имя типа элемента для отображения в библиотеке.
        /// </summary>
        static public string TypeNameForLibrary
        {
            get { return "Условие"; }
        }

        /// <summary>
        /// Имя типа элемента для отображения в заголовке диалога настройки.
        /// </summary>
        static public string TypeNameForPropertiesDialogTitle
        {
            get { return "Условие"; }
        }

        /// <summary>
        /// Код функционального элемента для байт-кода.
        /// </summary>
        public override FunctionID FunctionID
        {
            // This block emits a Condition function ID, but its ToBytecode writes nothing, so the
            // parameters come from elsewhere or are absent.
            get { return FunctionID.Condition; }
        }

        private const string ExpressionAttributeName = "Expression";
        private string expression = string.Empty;
        /// <summary>
        /// Изменение состояния.
        /// </summary>
        public string Expression
        {
            get { return expression; }
            set
            {
                if (expression != value)
                {
                    DiagramEntity.NotifyPropertyChanging(ExpressionAttributeName);
                    expression = value;
                    NotifyPropertyChanged(ExpressionAttributeName);
                }
            }
        }
        #endregion Свойства


        #region Конструктор

        /// <summary>
        /// Условие.
        /// </summary>
        /// <param name="parent">Предок.</param>
        public ConditionalElement(DiagramConditionalElementViewModel parent)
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
        public override void ToBytecode(Bytecode bytecode, System.Collections.Generic.IList<FunctionArgument> functionArguments)
        {
        }

        #endregion Bytecode


        #region XML


        /// <summary>
        /// Скопировать атрибуты.
        /// </summary>
        /// <param name="obj">Приёмник атрибутов.</param>
        public override void CopyTo(FunctionalElement obj)
        {
            base.CopyTo(obj);
            ((ConditionalElement)obj).Expression = string.Copy(Expression);
        }

        /// <summary>
        /// Записать атрибуты.
        /// </summary>
        /// <param name="xelement">Сохраняемый в XML element.</param>
        /// <returns>Конвертированный в XML element.</returns>
        public override XElement ToXElement(XElement xelement)
        {
            xelement = base.ToXElement(xelement);
            xelement.SetAttributeValue(ExpressionAttributeName, Expression);
            return xelement;
        }

        /// <summary>
        /// Получить атрибуты.
        /// </summary>
        /// <param name="xelement">xml element с атрибутами.</param>
        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);
            // A missing Expression attribute keeps the current expression, which starts empty.
            var att = xelement.Attribute(ExpressionAttributeName);
            if (att != null)
                Expression = att.Value;
        }


        #endregion XML
    }
}
