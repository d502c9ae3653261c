/*
 * Implements the integer telecontrol input command, writing its command id, its on and off
 * comparison codes and its integer values into device bytecode in a fixed field order. The values
 * are kept as strings, seeded with "0", and parsed with int.Parse when the bytecode is written.
 * The command list it belongs to comes from the device's integer input commands.
 */
using System.Collections.Generic;

using Tumbleweed.Converters;
using Tumbleweed.Helpers;
using static Tumbleweed.Helpers.Bytecode;

namespace Tumbleweed.FunctionalElements
{
    [HelpTopic("vkhodnaya_komanda_tu_tipa_int.htm")]
    internal sealed class IntegerInputCommand : InputCommand
    {
        #region Public
        #region Properties
        #region Static
        public static string TypeNameForLibrary => "Входная команда ТУ типа int";
        public static string TypeNameForPropertiesDialogTitle => "Входная команда ТУ типа int";
        public override FunctionID FunctionID => FunctionID.IntegerInputCommand;
        #endregion
        /// <summary>
        /// Same packing as the real-valued command but with 3 in the low part. For example,
        /// CommandIndex 1 gives 65536 | 3 = 65539.
        /// </summary>
        public override uint CommandID => CommandIndex << 16 | 3;
        #endregion

        #region Methods
        #region Constructors
        public IntegerInputCommand(ViewModels.DiagramIntegerInputCommandViewModel parent) : base(parent)
        {
            OnValue = 0.ToString();
            OffValue = 0.ToString();
        }
        #endregion

        public override void ToBytecode(Bytecode bytecode, IList<FunctionArgument> functionArguments)
        {
            base.ToBytecode(bytecode, functionArguments);
            // [номер_входной_команды] int_float type;
            bytecode.Add(CommandID);
            // [признак_использования_канала_1] int_bool on_output_enabled;
            byte OnOpCode = IsOnOutputEnabled ? (byte)(ComparisonOpCodeToStringConverter.Instance.ConvertBack(OnComparisonOperator, null, null, System.Threading.Thread.CurrentThread.CurrentUICulture)!) : (byte)0;
            bytecode.Add(OnOpCode);
            // [код_1] int on_step;
            bytecode.Add(int.Parse(OnValue));
            // [признак_использования_канала_2] int_bool off_output_enabled;
            byte OffOpCode = IsOffOutputEnabled ? (byte)(ComparisonOpCodeToStringConverter.Instance.ConvertBack(OffComparisonOperator, null, null, System.Threading.Thread.CurrentThread.CurrentUICulture)!) : (byte)0;
            bytecode.Add(OffOpCode);
            // [код_2] int off_step;
            bytecode.Add(int.Parse(OffValue));
            // [вход_для_блокировки_обнаружения] int mask;
            bytecode.Add(0);
            // [знак_управляющей_команды_on] bool on_sign;
            bytecode.AddAsByte(false);/*0 -> никаких действий*/
            // [знак_управляющей_команды_off] bool off_sign;
            bytecode.AddAsByte(false);/*0 -> никаких действий*/
            // [знак_сброса_телесигнала] bool raw_value;
            bytecode.AddAsByte(false);/*0 -> никаких действий*/
        }

        protected override IEnumerable<ViewModels.DiagramInputCommandViewModel> GetInputCommandsVM()
            => DiagramEntity.Diagram.Device.IntegerInputCommands;
        #endregion
        #endregion
    }
}
