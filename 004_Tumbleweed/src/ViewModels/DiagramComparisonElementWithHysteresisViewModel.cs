/*
 * Shared base for comparison elements with hysteresis, with three Real inputs and one Boolean
 * output. Execute skips one byte and parses X, Y and the width as text in the UI culture. It hands
 * them to the subclass's DoOperation and writes the Boolean result at the current offset.
 * SetOutputStates and GetOutputValue find that result through the fixed offsets 18 and 19 past the
 * element start, which match the same layout.
 */
using System;
using System.Threading;

using Tumbleweed.FunctionalElements;
using Tumbleweed.Helpers;

namespace Tumbleweed.ViewModels
{
    /// <summary>
    /// Класс элементов сравнения с гистерезисом
    /// </summary>
    internal abstract class DiagramComparisonElementWithHysteresisViewModel : DiagramFunctionalElementViewModel
    {
        /// <summary>
        /// Перечисление – входы элемента сравнения с гистерезисом
        /// </summary>
        public enum InputIdx
        {
            /// <summary>
            /// Read order in Execute: X, Y, then the hysteresis width.
            /// </summary>
            IIDX_X,
            IIDX_ABS_HYST_VALUE,
            IIDX_Y,
            IIDX_NUMBER_OF_INPUTS
        }

        public override double OutputConnectorOffset
        {
            get { return FUNCTIONAL_ELEMENT_HEIGHT * 1.5; }
        }

        public DiagramComparisonElementWithHysteresisViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
            NumberOfInputs = 3;
            MaxNumberOfInputs = 3;
            NumberOfOutputs = 1;
            Width = 75.0;
        }

        public override FunctionalElement.DataType GetConnectorDataType(ConnectorViewModel.ConnectorType type, int index)
        {
            // Every input connector is Real and the single output is Boolean; the index is not
            // consulted.
            if (type != ConnectorViewModel.ConnectorType.Output)
            {
                return FunctionalElement.DataType.Real;
            }

            return FunctionalElement.DataType.Boolean;
        }

        public override int SetOutputStates(byte[] bytes, int offset)
        {
            offset += 18;
            return SetStateOfOutput(Outputs[0], bytes, offset);
        }

        public override int Execute(Bytecode bytecode, int offset, int cycleDurationMs)
        {
            offset += 1;
            // float.Parse throws FormatException if an input string does not match the UI
            // culture's number format, so the input text and this parse have to share a culture.
            float x = float.Parse(GetInputValue(bytecode, ref offset), Thread.CurrentThread.CurrentUICulture);
            float y = float.Parse(GetInputValue(bytecode, ref offset), Thread.CurrentThread.CurrentUICulture);
            float hysteresisValue = float.Parse(GetInputValue(bytecode, ref offset), Thread.CurrentThread.CurrentUICulture);

            // The result depends only on the three current inputs; no earlier output is passed in.
            bool result = DoOperation(x, y, hysteresisValue);
            bytecode.FromBoolean(result, ref offset);

            return offset;
        }

        public override string GetOutputValue(Bytecode bytecode, int offset, int outputIndex)
        {
            // 19 is the one-byte prefix that Execute skips plus the 18 bytes that SetOutputStates
            // also skips.
            offset += 19;
            return bytecode.ToBoolean(ref offset).ToString();
        }

        protected abstract bool DoOperation(float leftOperand, float rightOperand, float hysteresisValue);
    }
}
