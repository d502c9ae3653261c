/*
 * Declares the integer telecontrol output block; it supplies only its display names and help topic
 * and otherwise inherits everything from OutputCommand.
 */
using System.Printing;
using System.Windows;

using Tumbleweed.Helpers;
using static Tumbleweed.Helpers.Bytecode;
using Tumbleweed.ViewModels;

namespace Tumbleweed.FunctionalElements
{
    [HelpTopic("vykhodnaya_komanda_tu_tipa_int.htm")]
    internal sealed class IntegerOutputCommand : OutputCommand
    {
        #region Public
        #region Properties
        #region Static
        public static string TypeNameForLibrary => "Выходная команда ТУ типа int";
        public static string TypeNameForPropertiesDialogTitle => "Выходная команда ТУ типа int";
        #endregion
        #endregion

        /// <summary>
        /// Passes the integer output view model to the base constructor and sets no state of its
        /// own, so all of the block's settings live in OutputCommand.
        /// </summary>
        public IntegerOutputCommand(DiagramIntegerOutputCommandViewModel parent) : base(parent) { }
        #endregion
    }
}
