/*
 * Boolean input command element: every connector is Boolean. In simulation it reads and writes
 * nothing and only steps the bytecode offset past its fixed-size record, so later elements are
 * found at the right position.
 */
using System;

using Tumbleweed.FunctionalElements;
using Tumbleweed.Helpers;

namespace Tumbleweed.ViewModels
{
    internal sealed class DiagramBooleanInputCommandViewModel : DiagramInputCommandViewModel
    {
        public override string ItemName { get { return "BooleanInputCommand"; } }

        public DiagramBooleanInputCommandViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
        }

        public override FunctionalElement.DataType GetConnectorDataType(ConnectorViewModel.ConnectorType type, int index)
        {
            return FunctionalElement.DataType.Boolean;
        }
        
        /// <summary>
        /// 8 bytes are skipped before the four output states, read in turn. Outputs needs at least
        /// four entries.
        /// </summary>
        public override int SetOutputStates(byte[] bytes, int offset)
        {
            offset += 8;
            for (int i = 0; i < 4; ++i)
            {
                offset = SetStateOfOutput(Outputs[i], bytes, offset);
            }
            return offset;
        }

        /// <summary>
        /// The summed field sizes give a fixed 12-byte step.
        /// </summary>
        public override int Execute(Bytecode bytecode, int offset, int cycleDurationMs)
        {
            return offset + 4 + 1 + 1 + 1 + 1 + 1 + 1 + 1 + 1;
        }

        public override string GetOutputValue(Bytecode bytecode, int offset, int outputIndex)
        {
            return "false";
        }
    }
}
