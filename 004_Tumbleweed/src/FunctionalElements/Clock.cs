using System.Collections.Generic;
using Tumbleweed.Helpers;
using static Tumbleweed.Helpers.Bytecode;
using Tumbleweed.ViewModels;

namespace Tumbleweed.FunctionalElements
{
    /// <summary>
    /// Часы.
    /// </summary>
    [HelpTopic("chasy.htm")]
    internal sealed class Clock : FunctionalElement
    {
        #region Свойства


        /// <summary>
        /// Имя типа элемента для отображения в библиотеке.
        /// </summary>
        static public string TypeNameForLibrary
        {
            get { return "Часы"; }
        }

        /// <summary>
        /// Имя типа элемента для отображения в заголовке диалога настройки.
        /// </summary>
        static public string TypeNameForPropertiesDialogTitle
        {
            get { return "Часы"; }
        }

        /// <summary>
        /// The value is saved by no XML or copy code shown here, and ToBytecode does not emit it.
        /// </summary>
        private long unixTimeUTC;
        public long UnixTimeUTC
        {
            get { return unixTimeUTC; }
            set
            {
                if (unixTimeUTC != value)
                {
                    DiagramEntity.NotifyPropertyChanging("UnixTimeUTC");
                    unixTimeUTC = value;
                    NotifyPropertyChanged("UnixTimeUTC");
                }
            }
        }


        /// <summary>
        /// Код функционального элемента для байт-кода.
        /// </summary>
        public override FunctionID FunctionID
        {
            get { return FunctionID.Clock; }
        }


        #endregion Свойства


        /// <summary>
        /// Часы.
        /// </summary>
        /// <param name="parent">Предок.</param>
        public Clock(DiagramClockViewModel parent)
            : base(parent)
        {
        }


        #region Байт-код


        /// <summary>
        /// Добавить параметры.
        /// </summary>
        /// <param name="bytecode">байт-код.</param>
        /// <param name="functionArguments">Список аргументов функционального элемента.</param>
        public override void ToBytecode(Bytecode bytecode, IList<FunctionArgument> functionArguments)
        {
            base.ToBytecode(bytecode, functionArguments);
            // A zero 64-bit value is written in place of UnixTimeUTC, so the setting never reaches
            // the bytecode.
            bytecode.Add(0L);
        }


        #endregion Байт-код
    }
}
