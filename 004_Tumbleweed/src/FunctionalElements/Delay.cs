/*
 * Defines an abstract time-delay element that keeps a delay value and a delay counter in
 * milliseconds, each with a change-notifying property, and writes the element's bytecode record.
 * It also defines the release-delay element, which adds only its library names and function ID.
 * The record is the common part from the base class, then the first two function arguments, an
 * integer zero and a false byte.
 */
using Tumbleweed.Helpers;
using static Tumbleweed.Helpers.Bytecode;
using System.Windows;
using System.Collections.Generic;
using Tumbleweed.ViewModels;

namespace Tumbleweed.FunctionalElements
{
	internal abstract class Delay : FunctionalElement
	{
		#region Поля
		private int delayValueMs;
		private int delayCounterMs;
		#endregion

		#region Свойства
		/// <summary>
		/// Значение задержки.
		/// </summary>
		public int DelayValueMs
		{
			get => delayValueMs;
			set
			{
				// An equal value returns early, so no change notification is raised.
				if (delayValueMs == value)
					return;
				delayValueMs = value;
				NotifyPropertyChanged(nameof(DelayValueMs));
			}
		}

		/// <summary>
		/// Счётчик задержки.
		/// </summary>
		public int DelayCounterMs
		{
			get => delayCounterMs;
			set
			{
				if (delayCounterMs == value)
					return;
				delayCounterMs = value;
				NotifyPropertyChanged(nameof(DelayCounterMs));
			}
		}
		#endregion

		public Delay(DiagramDelayViewModel parent)
			: base(parent)
		{
		}

		/// <summary>
		/// The reader of the bytecode depends on this order. The list must hold at least two
		/// entries, or the indexer throws.
		/// </summary>
		public override void ToBytecode(Bytecode bytecode, IList<FunctionArgument> functionArguments)
		{
			base.ToBytecode(bytecode, functionArguments);
			bytecode.Add(functionArguments[0]);
			bytecode.Add(functionArguments[1]);
			bytecode.Add(0);
			bytecode.AddAsByte(false);
		}
	}

	/// <summary>
	/// Функциональный элемент "Задержка возврата".
	/// </summary>
	[HelpTopic("zaderzhka_vozvrata.htm")]
	internal sealed class ReleaseDelay : Delay
	{
		#region Свойства
		public static string TypeNameForLibrary => "Задержка возврата";
		public static string TypeNameForPropertiesDialogTitle => "Задержка возврата";
		public override FunctionID FunctionID => FunctionID.ReleaseDelay;
		#endregion

		#region Конструктор
		/// <summary>
		/// Инициализация нового экземпляра класса.
		/// </summary>
		/// <param name="parent">Родитель функционального элемента.</param>
		public ReleaseDelay(DiagramReleaseDelayViewModel parent)
			: base(parent)
		{
		}
		#endregion
	}
}
