/*
 * Base for input signals. In bytecode it appends, after the base header, the SignalID found by
 * looking up this element's ElementIndex in SignalListViewModel, then logs the bytes it added. It
 * writes no function arguments because an input has none.
 */
using System.Collections.Generic;
using NLog;
using Tumbleweed.Helpers;
using static Tumbleweed.Helpers.Bytecode;
using Tumbleweed.ViewModels;

namespace Tumbleweed.FunctionalElements
{
    /// <summary>
    /// Класс описывает входной сигнал.
    /// </summary>
    abstract class SourceSignal : Signal
    {
        public SourceSignal(DiagramSourceSignalViewModel parent)
            : base(parent)
        {
        }

        public override void ToBytecode(Bytecode bytecode, IList<FunctionArgument> functionArguments)
        {
            // Captured before base.ToBytecode so that the debug dump covers the whole element,
            // header included.
            var contentBegin = bytecode.Size;

            base.ToBytecode(bytecode, functionArguments);

            // Параметры. Идентификатор опрашиваемого параметра.
            bytecode.Add(SignalListViewModel.GetSignalByElementIndex(ElementIndex).SignalID);

            int contentSize = bytecode.Size - contentBegin;
            Log.Logger.Debug(bytecode.ToString(contentBegin, contentSize));
        }
    }
}
