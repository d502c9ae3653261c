/*
 * Declares the boolean telecontrol output block; it supplies only its display names and help topic
 * and otherwise inherits everything from OutputCommand.
 */
using System.Printing;
using System.Windows;

using Tumbleweed.Helpers;
using static Tumbleweed.Helpers.Bytecode;
using Tumbleweed.ViewModels;

namespace Tumbleweed.FunctionalElements
{
    [HelpTopic("vykhodnaya_komanda_tu_tipa_bool.htm")]
    internal sealed class BooleanOutputCommand : OutputCommand
    {
        #region Public
        #region Properties
        #region Static
        public static string TypeNameForLibrary => "Выходная команда ТУ типа bool";
        public static string TypeNameForPropertiesDialogTitle => "Выходная команда ТУ типа bool";
        #endregion
        #endregion

        /// <summary>
        /// Passes the boolean output view model to the base constructor and sets no state of its
        /// own, so all of the block's settings live in OutputCommand.
        /// </summary>
        public BooleanOutputCommand(DiagramBooleanOutputCommandViewModel parent) : base(parent) { }
        #endregion
    }
}
