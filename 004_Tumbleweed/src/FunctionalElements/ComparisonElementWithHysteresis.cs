using System.Collections.Generic;
using Tumbleweed.Helpers;
using static Tumbleweed.Helpers.Bytecode;
using Tumbleweed.ViewModels;

namespace Tumbleweed.FunctionalElements
{
    /// <summary>
    /// Элемент сравнения с гистерезисом.
    /// </summary>
    internal abstract class ComparisonElementWithHysteresis : FunctionalElement
    {
        #region Свойства

        /// <summary>
        /// Символ, под которым фукнция выводится в списке.
        /// </summary>
        public string FunctionSymbol
        {
            get { return _functionSymbol; }
            // Unlike the other setters, this one raises no NotifyPropertyChanging, so the change
            // is not announced beforehand.
            set { if (_functionSymbol != value) { _functionSymbol = value; NotifyPropertyChanged("FunctionSymbol"); } }
        }
        private string _functionSymbol = string.Empty;

        #endregion Свойства


        #region Конструктор

        /// <summary>
        /// Элемент сравнения с гистерезисом.
        /// </summary>
        /// <param name="parent">Родительский элемент, может быть null.</param>
        protected ComparisonElementWithHysteresis(DiagramComparisonElementWithHysteresisViewModel parent)
            : base(parent)
        {
        }

        #endregion Конструктор


        #region Методы

        /// <summary>
        /// Добавить параметры.
        /// </summary>
        /// <param name="bytecode">байт-код.</param>
        /// <param name="functionArguments">Список аргументов функционального элемента.</param>
        public override void ToBytecode(Bytecode bytecode, IList<FunctionArgument> functionArguments)
        {
            base.ToBytecode(bytecode, functionArguments);

            // Arguments are written in the order 0, 2, 1, not in the order of the list. The caller
            // must supply at least three arguments.
            bytecode.Add(functionArguments[0]);
            bytecode.Add(functionArguments[2]);
            bytecode.Add(functionArguments[1]);
            // A trailing false byte ends the record.
            bytecode.AddAsByte(false);
        }

        #endregion Методы
    }
}
