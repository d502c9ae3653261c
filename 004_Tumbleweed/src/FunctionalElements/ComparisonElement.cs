/*
 * Shared base for comparison blocks. It keeps the operator symbol shown on the block and writes
 * two operands and one flag after the base bytecode record.
 */
using System.Collections.Generic;
using Tumbleweed.Helpers;
using static Tumbleweed.Helpers.Bytecode;
using Tumbleweed.ViewModels;

namespace Tumbleweed.FunctionalElements
{
	// Базовый класс для функциональных блоков Сравнения
	abstract class ComparisonElement : FunctionalElement
	{

		/// <summary>
		/// The symbol starts empty; subclasses set it in their constructors.
		/// </summary>
		string _functionSymbol = string.Empty;
		public string FunctionSymbol
		{
			get { return _functionSymbol; }
			set
			{
				// Only the changed notification is raised here, with no changing notification
				// before it.
				if (_functionSymbol != value)
				{
					_functionSymbol = value;
					NotifyPropertyChanged("FunctionSymbol");
				}
			}
		}

		protected ComparisonElement(DiagramComparisonElementViewModel parent) : base(parent)
		{
		}

		public override void ToBytecode(Bytecode bytecode, IList<FunctionArgument> functionArguments)
		{
			base.ToBytecode(bytecode, functionArguments);

			// At least two arguments are required; a shorter list makes the indexer throw.
			bytecode.Add(functionArguments[0]);	  // Первый операнд
			bytecode.Add(functionArguments[1]);   // Второй операнд
			bytecode.AddAsByte(false);	          // Инициализация блока при первом подключении значением выхода
		}
	}
}
