using Tumbleweed.Helpers;
using static Tumbleweed.Helpers.Bytecode;
using Tumbleweed.ViewModels;

namespace Tumbleweed.FunctionalElements
{
    /// <summary>
    /// Элемент сравнения больше с гистерезисом.
    /// </summary>
    [HelpTopic("blok__bolshe_s_absolyutnym_gisterezisom_.htm")]
    internal sealed class GreaterWithHysteresis : ComparisonElementWithHysteresis
    {
        #region Свойства

        /// <summary>
        /// Имя типа элемента для отображения в библиотеке.
        /// </summary>
        static public string TypeNameForLibrary
        {
            get { return "Больше с абсолютным гистерезисом"; }
        }

        /// <summary>
        /// Имя типа элемента для отображения в заголовке диалога настройки.
        /// </summary>
        static public string TypeNameForPropertiesDialogTitle
        {
            get { return "Больше с абсолютным гистерезисом"; }
        }

        /// <summary>
        /// Код функционального элемента для байт-кода.
        /// </summary>
        public override FunctionID FunctionID
        {
            get { return FunctionID.GreaterWithHysteresis; }
        }
        #endregion Свойства


        #region Конструктор

        /// <summary>
        /// Элемент сравнения с гистерезисом.
        /// </summary>
        /// <param name="parent">Родительский элемент, может быть null.</param>
        public GreaterWithHysteresis(DiagramGreaterWithHysteresisViewModel parent)
            :base(parent)
        {
            // This is the symbol shown in the list. The comparison itself is chosen only by
            // FunctionID.
            FunctionSymbol = ">";
        }

        #endregion Конструктор
    }
}
