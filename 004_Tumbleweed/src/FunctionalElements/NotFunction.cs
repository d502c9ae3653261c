/*
 * Single-input NOT element. It shows the symbol "1" with an inverted output by default and writes
 * the base header, its one argument and one zero parameter byte to the bytecode.
 */
using System.Collections.Generic;
using Tumbleweed.Helpers;
using static Tumbleweed.Helpers.Bytecode;
using Tumbleweed.ViewModels;

namespace Tumbleweed.FunctionalElements
{
    /// <summary>
    /// Класс описывает НЕ.
    /// </summary>
    [HelpTopic("ehlement__ne_.htm")]
    internal sealed class NotFunction : LogicElement
    {
        public static string TypeNameForLibrary
        {
            get { return "НЕ"; }
        }

        public static string TypeNameForPropertiesDialogTitle
        {
            get { return "НЕ"; }
        }

        public NotFunction(DiagramNotFunctionViewModel parent)
            : base(parent)
        {
            FunctionSymbol = "1";
            // Inversion is on from construction. A loaded IsInverseOutput attribute can still turn
            // it off through LogicElement.FromXElement.
            IsInverseOutput = true;
        }

        public override FunctionID FunctionID
        {
            get { return FunctionID.Not; }
        }

        public override void ToBytecode(Bytecode bytecode, IList<FunctionArgument> functionArguments)
        {
            // Only functionArguments[0] is read, so the list needs at least one entry or indexing
            // throws.
            base.ToBytecode(bytecode, functionArguments);

            // Аргумент 0.
            bytecode.Add(functionArguments[0]);

            // Параметры.
            bytecode.Add((byte) 0);
        }
    }
}
