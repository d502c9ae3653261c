using System.Collections.Generic;
using Tumbleweed.Helpers;
using static Tumbleweed.Helpers.Bytecode;
using Tumbleweed.ViewModels;

namespace Tumbleweed.FunctionalElements
{
    /// <summary>
    /// Входная команда ТУ типа bool.
    /// </summary>
    [HelpTopic("vkhodnaya_komanda_tu_tipa_bool.htm")]
    internal sealed class BooleanInputCommand : InputCommand
    {
        /// <summary>
        /// Имя типа элемента для отображения в библиотеке.
        /// </summary>
        static public string TypeNameForLibrary
        {
            get { return "Входная команда ТУ типа bool"; }
        }

        /// <summary>
        /// Имя типа элемента для отображения в заголовке диалога настройки.
        /// </summary>
        static public string TypeNameForPropertiesDialogTitle
        {
            get { return "Входная команда ТУ типа bool"; }
        }

        /// <summary>
        /// Код функционального элемента для байт-кода.
        /// </summary>
        public override FunctionID FunctionID
        {
            get { return FunctionID.BooleanInputCommand; }
        }

        /// <summary>
        /// Идентификатор.
        /// </summary>
        public override uint CommandID
        {
            // The index occupies the upper 16 bits and the low bits carry the type tag 2, e.g.
            // index 3 gives 0x00030002. Indices above 0xFFFF lose their top bits in the shift.
            get { return CommandIndex << 16 | 2u; }
        }

        /// <summary>
        /// Входная команда ТУ.
        /// </summary>
        /// <param name="parent">Родительский элемент, может быть null.</param>
        public BooleanInputCommand(DiagramBooleanInputCommandViewModel parent)
            : base(parent)
        {
            // Both thresholds start as "False" so that bool.Parse in ToBytecode succeeds before
            // the user edits them.
            OnValue = false.ToString();
            OffValue = false.ToString();
        }

        /// <summary>
        /// Добавить параметры входной команды.
        /// </summary>
        /// <param name="bytecode">байт-код.</param>
        /// <param name="functionArguments">Список аргументов функционального элемента.</param>
        public override void ToBytecode(Bytecode bytecode, IList<FunctionArgument> functionArguments)
        {
            // The order of the fields below is the record layout the controller reads, so it must
            // not change.
            base.ToBytecode(bytecode, functionArguments);

            bytecode.Add(CommandID);
            // A disabled output is written as operator code 0; an enabled one gets its 1-based
            // position in ComparisonOperators.
            byte code = IsOnOutputEnabled
                      ? (byte)ComparisonOpCodeToStringConverter.Instance.ConvertBack(OnComparisonOperator, null, null, System.Threading.Thread.CurrentThread.CurrentUICulture)
                      : (byte)0;
            bytecode.Add(code);
            // bool.Parse throws on any text other than "True" or "False", ignoring case, so a
            // value loaded from XML must be one of these.
            bytecode.AddAsByte(bool.Parse(OnValue));
            code = IsOffOutputEnabled
                 ? (byte)ComparisonOpCodeToStringConverter.Instance.ConvertBack(OffComparisonOperator, null, null, System.Threading.Thread.CurrentThread.CurrentUICulture)
                 : (byte)0;
            bytecode.Add(code);
            bytecode.AddAsByte(bool.Parse(OffValue));
            // Four zero bytes pad the record to a fixed size.
            bytecode.AddAsByte(false);
            bytecode.AddAsByte(false);
            bytecode.AddAsByte(false);
            bytecode.AddAsByte(false);
        }

        /// <summary>
        /// Перечень подходящих входных команд.
        /// </summary>
        /// <returns>Перечень подходящих входных команд.</returns>
        protected override IEnumerable<DiagramInputCommandViewModel> GetInputCommandsVM()
        {
            // Only bool commands are searched, so AssignCommandIndex numbers bool commands
            // separately from the other kinds.
            return DiagramEntity.Diagram.Device.BooleanInputCommands;
        }
    }
}
