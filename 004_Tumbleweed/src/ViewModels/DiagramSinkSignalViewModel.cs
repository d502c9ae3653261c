using Tumbleweed.Helpers;

namespace Tumbleweed.ViewModels
{
    /// <summary>
    /// Base for sink signals: one input and no outputs. The device record after the ID byte is the
    /// input argument (6 bytes) and the 32-bit output signal ID, and holds no output state.
    /// </summary>
    internal abstract class DiagramSinkSignalViewModel : DiagramSignalViewModel
    {
        /// <summary>
        /// Argument record followed by the uint signal ID.
        /// </summary>
        private const int SizeOfRecord = SizeOfArgument + sizeof(uint);

        public DiagramSinkSignalViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
            NumberOfInputs = 1;
            NumberOfOutputs = 0;

            this.MaxNumberOfInputs = 1;
            this.MinNumberOfInputs = 1;
        }

        public override int SetOutputStates(byte[] bytes, int offset)
        {
            return offset + SizeOfRecord;
        }

        /// <summary>
        /// A sink only hands its input to the device, so simulation steps over the ID byte and the
        /// record.
        /// </summary>
        public override int Execute(Bytecode bytecode, int offset, int cycleDurationMs)
        {
            return offset + 1 + SizeOfRecord;
        }
    }
}
