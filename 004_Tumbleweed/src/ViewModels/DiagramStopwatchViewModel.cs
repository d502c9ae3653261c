/*
 * Simulates a stopwatch block with two Boolean inputs, start and reset, and one Real output
 * holding elapsed time. Execute keeps the millisecond count in the bytecode itself, reading it and
 * writing it back at the same position each step. SetOutputStates copies the count from the state
 * buffer into the Stopwatch attributes and shows it converted by MsToSecondsConverter.
 * GetOutputValue, by contrast, returns the raw millisecond count as text.
 */
using System;
using System.Xml.Linq;
using Tumbleweed.Converters;
using Tumbleweed.FunctionalElements;
using Tumbleweed.Helpers;

namespace Tumbleweed.ViewModels
{
    internal sealed class DiagramStopwatchViewModel : DiagramFunctionalElementViewModel
    {
        public const int StartInputIndex = 0;
        /// <summary>
        /// Follows start, so the two inputs are indices 0 and 1.
        /// </summary>
        public const int ResetInputIndex = StartInputIndex + 1;

        public const int MillisecondOutputIndex = 0;

        public const string ItemName = "Stopwatch";

        public DiagramStopwatchViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
            Width = 100.0;

            NumberOfInputs = 2;
            NumberOfOutputs = 1;
        }

        public override double InputConnectorOffset => 3.0 / 8 * 100;

        public override double OutputConnectorOffset => 1.0 / 8 * 100;

        public override FunctionalElement.DataType GetConnectorDataType(ConnectorViewModel.ConnectorType type, int index)
        {
            if (type == ConnectorViewModel.ConnectorType.Input)
            {
                return FunctionalElement.DataType.Boolean;
            }

            return FunctionalElement.DataType.Real;
        }

        protected override double CalculateHeight()
        {
            return 75;
        }

        public override XElement ToXElement()
        {
            var item = new XElement(ItemName);

            return this.ToXElement(item);
        }

        public override int SetOutputStates(byte[] bytes, int offset)
        {
            // 3 * 4 = 12 bytes are skipped before the 4-byte millisecond count.
            offset += 3 * sizeof(int);

            ((Stopwatch)this.Attributes).Milliseconds = BitConverter.ToInt32(bytes, offset);

            offset += sizeof(int);

            this.SetStateOfOutput(Outputs[MillisecondOutputIndex], (String)MsToSecondsConverter.Instance.Convert(((Stopwatch)this.Attributes).Milliseconds, null, null, System.Threading.Thread.CurrentThread.CurrentUICulture));

            return offset;
        }

        public override int Execute(Bytecode bytecode, int offset, int cycleDurationMs)
        {
            offset++; // Функционален елемент ID

            // Inputs are read in connector order, start then reset. Each parse throws
            // FormatException unless the text is "True" or "False".
            bool startResetState = Boolean.Parse(GetInputValue(bytecode, ref offset));
            bool resetState = Boolean.Parse(GetInputValue(bytecode, ref offset));

            int index = offset; // Индекс на първия изходен параметър

            uint millisecondValue = bytecode.ToUInt32(ref offset);

            // Reset wins over start, so both true gives 0. Start alone adds one cycle, for example
            // 300 + 100 = 400. Neither leaves the count unchanged.
            if (resetState)
            {
                millisecondValue = 0;
            }
            else if (startResetState)
            {
                millisecondValue += (uint)cycleDurationMs;
            }

            // index still points at the count read above, so the new value overwrites it while
            // offset stays past it.
            bytecode.FromUInt32(millisecondValue, ref index);

            return offset;
        }

        public override string GetOutputValue(Bytecode bytecode, int offset, int outputIndex)
        {
            // 3 * 4 + 1 = 13 bytes are skipped, one more than SetOutputStates skips.
            offset += 3 * sizeof(int) + 1;

            return bytecode.ToUInt32(ref offset).ToString();
        }
    }
}
