/*
 * Integer input command element: its first connector is Integer and the others are Boolean. During
 * simulation it reads and writes no bytecode, only advances the offset past its record, and shows
 * a fixed "0" as its output value.
 */
using System;

using Tumbleweed.FunctionalElements;
using Tumbleweed.Helpers;

namespace Tumbleweed.ViewModels
{
    internal sealed class DiagramIntegerInputCommandViewModel : DiagramInputCommandViewModel
    {
        public override string ItemName { get { return "IntegerInputCommand"; } }

        public DiagramIntegerInputCommandViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
        }

        public override FunctionalElement.DataType GetConnectorDataType(ConnectorViewModel.ConnectorType type, int index)
        {
            // Only the index decides the type, so input connector 0 and output connector 0 are
            // both Integer.
            if (index == 0)
            {
                return FunctionalElement.DataType.Integer;
            }
            return FunctionalElement.DataType.Boolean;
        }
        public override int SetOutputStates(byte[] bytes, int offset)
        {
            // 14 bytes are skipped before the four output states.
            offset += 14;
            for (int i = 0; i < 4; ++i)
            {
                offset = SetStateOfOutput(Outputs[i], bytes, offset);
            }
            return offset;
        }

        public override int Execute(Bytecode bytecode, int offset, int cycleDurationMs)
        {
            // The summed field sizes make a fixed 21-byte step.
            return offset + 4 + 1 + 4 + 1 + 4 + 4 + 1 + 1 + 1;
        }

        public override string GetOutputValue(Bytecode bytecode, int offset, int outputIndex)
        {
            return "0";
        }
    }
}
