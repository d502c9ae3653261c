/*
 * Implements the floating-point telecontrol input command. It keeps its on and off values as
 * culture-formatted strings, saves them to XML in the device's culture, and writes them with their
 * comparison codes into device bytecode. The constructor seeds both values, FromXElement may
 * replace them, and ToBytecode parses them back to float, so all three steps must agree on the
 * number format. The command list it belongs to comes from the device's real input commands.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

using Tumbleweed.Converters;
using Tumbleweed.Helpers;
using static Tumbleweed.Helpers.Bytecode;

namespace Tumbleweed.FunctionalElements
{
    [HelpTopic("vkhodnaya_komanda_tu_tipa_float.htm")]
    internal sealed class RealInputCommand : InputCommand
    {
        #region Public
        #region Properties
        #region Static
        public static string TypeNameForLibrary => "Входная команда ТУ типа float";
        public static string TypeNameForPropertiesDialogTitle => "Входная команда ТУ типа float";
        public override FunctionID FunctionID => FunctionID.RealInputCommand;
        #endregion
        /// <summary>
        /// Because &lt;&lt; binds tighter than |, this shifts CommandIndex into the upper 16 bits
        /// and ORs in 4 as the low part. For CommandIndex 2 the result is 131072 | 4 = 131076.
        /// IntegerInputCommand puts 3 in the same place.
        /// </summary>
        public override uint CommandID => CommandIndex << 16 | 4;
        #endregion

        #region Methods
        #region Constructors
        public RealInputCommand(ViewModels.DiagramRealInputCommandViewModel parent) : base(parent)
        {
            // GetType is called on the current OnValue and OffValue, so both must already be
            // non-null when the base constructor returns.
            OnValue = (string)FloatingPointNumberStringConverter.Instance.Convert("0.0", OnValue.GetType(), null, System.Threading.Thread.CurrentThread.CurrentUICulture);
            OffValue = (string)FloatingPointNumberStringConverter.Instance.Convert("0.0", OffValue.GetType(), null, System.Threading.Thread.CurrentThread.CurrentUICulture);
        }
        #endregion

        public override XElement ToXElement(XElement xelement)
        {
            XElement element = base.ToXElement(xelement);
            element.SetAttributeValue(OnValueXMLAttributeName, XmlNumber.ToXml(OnValue, DiagramEntity.Diagram?.Device?.Culture));
            element.SetAttributeValue(OffValueXMLAttributeName, XmlNumber.ToXml(OffValue, DiagramEntity.Diagram?.Device?.Culture));
            return element;
        }

        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);
            // Each value is updated only when its attribute exists; XML without the attribute
            // leaves the current value unchanged.
            if(xelement.Attribute(OnValueXMLAttributeName) is not null)
            {
                OnValue = XmlNumber.FromXml(OnValue, DiagramEntity.Diagram?.Device?.Culture);
            }
            if(xelement.Attribute(OffValueXMLAttributeName) is not null)
            {
                OffValue = XmlNumber.FromXml(OffValue, DiagramEntity.Diagram?.Device?.Culture);
            }
        }

        public override void ToBytecode(Bytecode bytecode, IList<FunctionArgument> functionArguments)
        {
            base.ToBytecode(bytecode, functionArguments);
            // [номер_входной_команды] int_float type;
            bytecode.Add(CommandID);
            // [признак_использования_канала_1] int_bool on_output_enabled;
            byte OnOpCode = IsOnOutputEnabled ? (byte)(ComparisonOpCodeToStringConverter.Instance.ConvertBack(OnComparisonOperator, null, null, System.Threading.Thread.CurrentThread.CurrentUICulture)!) : (byte)0;
            bytecode.Add(OnOpCode);
            // [код_1] float on_step;
            bytecode.Add(float.Parse((string)FloatingPointNumberStringConverter.Instance.Convert(OnValue, null, null, System.Threading.Thread.CurrentThread.CurrentUICulture), System.Threading.Thread.CurrentThread.CurrentUICulture));
            // [признак_использования_канала_2] int_bool off_output_enabled;
            byte OffOpCode = IsOffOutputEnabled ? (byte)(ComparisonOpCodeToStringConverter.Instance.ConvertBack(OffComparisonOperator, null, null, System.Threading.Thread.CurrentThread.CurrentUICulture)!) : (byte)0;
            bytecode.Add(OffOpCode);
            // [код_2] float off_step;
            bytecode.Add(float.Parse((string)FloatingPointNumberStringConverter.Instance.Convert(OffValue, null, null, System.Threading.Thread.CurrentThread.CurrentUICulture), System.Threading.Thread.CurrentThread.CurrentUICulture));
            // [вход_для_блокировки_обнаружения] float mask;
            bytecode.Add(0f);
            // [знак_управляющей_команды_on] bool on_sign;
            bytecode.AddAsByte(false);/*0 -> никаких действий*/
            // [знак_управляющей_команды_off] bool off_sign;
            bytecode.AddAsByte(false);/*0 -> никаких действий*/
            // [знак_сброса_телесигнала] bool raw_value;
            bytecode.AddAsByte(false);/*0 -> никаких действий*/
        }

        /// <summary>
        /// Unlike the XML methods, this dereferences Diagram and Device without null checks, so
        /// both must be set when it is called.
        /// </summary>
        protected override IEnumerable<ViewModels.DiagramInputCommandViewModel> GetInputCommandsVM()
            => DiagramEntity.Diagram.Device.RealInputCommands;
        #endregion
        #endregion
    }
}
