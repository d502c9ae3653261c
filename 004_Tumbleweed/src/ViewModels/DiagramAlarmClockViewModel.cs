/*
 * Models a block with no inputs and one Boolean output. Its output value is only read back from
 * state or bytecode bytes and is never computed here. SetOutputStates and GetOutputValue both skip
 * the same 10 leading bytes of the element's record before the Boolean, so a change to that layout
 * must be made in both.
 */
using System;
using System.Xml.Linq;
using Tumbleweed.Converters;
using Tumbleweed.FunctionalElements;
using Tumbleweed.Helpers;

namespace Tumbleweed.ViewModels
{
    internal sealed class DiagramAlarmClockViewModel : DiagramFunctionalElementViewModel
    {
        private const string ItemName = "AlarmClock";

        public DiagramAlarmClockViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
            Width = 125.0;

            NumberOfInputs = 0;
            NumberOfOutputs = 1;
        }

        /// <summary>
        /// 2.0 / 8 * 100 evaluates to 25.
        /// </summary>
        public override double OutputConnectorOffset => 2.0 / 8 * 100;

        public override FunctionalElement.DataType GetConnectorDataType(ConnectorViewModel.ConnectorType type, int index)
        {
            return FunctionalElement.DataType.Boolean;
        }

        protected override double CalculateHeight()
        {
            return 50;
        }

        public override XElement ToXElement()
        {
            var item = new XElement(ItemName);

            return this.ToXElement(item);
        }

        public override int SetOutputStates(byte[] bytes, int offset)
        {
            // 2 * 4 + 2 = 10 bytes are skipped. The offset returned by SetStateOfOutput becomes
            // the offset of the next element.
            offset += 2 * sizeof(int) + 2;

            return this.SetStateOfOutput(Outputs[0], bytes, offset);
        }

        public override int Execute(Bytecode bytecode, int offset, int cycleDurationMs)
        {
            return offset;
        }

        public override string GetOutputValue(Bytecode bytecode, int offset, int outputIndex)
        {
            offset += 2 * sizeof(int) + 1 + 1;

            // bool.ToString gives "True" or "False", capitalised.
            return bytecode.ToBoolean(ref offset).ToString();
        }
    }
}
