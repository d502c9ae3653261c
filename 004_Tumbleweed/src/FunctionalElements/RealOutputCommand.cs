/*
 * Declares the float telecontrol output block; it supplies only its display names and help topic
 * and otherwise inherits everything from OutputCommand.
 */
using System.Printing;
using System.Windows;

using Tumbleweed.Helpers;
using static Tumbleweed.Helpers.Bytecode;
using Tumbleweed.ViewModels;

namespace Tumbleweed.FunctionalElements
{
    [HelpTopic("vykhodnaya_komanda_tu_tipa_float.htm")]
    internal sealed class RealOutputCommand : OutputCommand
    {
        #region Public
        #region Properties
        #region Static
        public static string TypeNameForLibrary => "Выходная команда ТУ типа float";
        public static string TypeNameForPropertiesDialogTitle => "Выходная команда ТУ типа float";
        #endregion
        #endregion

        /// <summary>
        /// Passes the real output view model to the base constructor and sets no state of its own,
        /// so all of the block's settings live in OutputCommand.
        /// </summary>
        public RealOutputCommand(DiagramRealOutputCommandViewModel parent) : base(parent) { }
        #endregion
    }
}
