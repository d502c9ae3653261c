/*
 * Timer-on element that reuses all of Delay's behaviour and differs from it only by its FunctionID
 * and the library and dialog-title names.
 */
using Tumbleweed.Helpers;
using static Tumbleweed.Helpers.Bytecode;
using Tumbleweed.ViewModels;

namespace Tumbleweed.FunctionalElements
{
    /// <summary>
    /// Задержка срабатывания. Аналог таймера на срабатывание.
    /// </summary>
    [HelpTopic("zaderzhka_srabatyvaniya.htm")]
    internal sealed class ActivationDelay : Delay
    {
        public static string TypeNameForLibrary
        {
            get { return "Задержка срабатывания"; }
        }

        public static string TypeNameForPropertiesDialogTitle
        {
            get { return "Задержка срабатывания"; }
        }

        public ActivationDelay(DiagramActivationDelayViewModel parent)
            : base(parent)
        {
        }

        /// <summary>
        /// The FunctionID is the element's identity; bytecode output and element lookup elsewhere
        /// go through FunctionID.
        /// </summary>
        public override FunctionID FunctionID
        {
            get { return FunctionID.ActivationDelay; }
        }
    }
}
