/*
 * Rows of the flexible-logic signal page: constants, binary and analog outputs of the logic.
 */
namespace ELRITOR.Model
{
    /// <summary>
    /// Row types for the flexible-logic signal page, each filled once through its constructor; all
    /// properties are plain auto-properties, so later assignments raise no change notification
    /// despite the Notifier base.
    /// </summary>
    public class ConstantsLogic : Notifier
    {
        public string Name { get; set; }
        public double Value { get; set; }

        public ConstantsLogic(string name, double value)
        {
            Name = name;
            Value = value;
        }
    }

    /// <summary>
    /// Binary logic output row: constructor arguments go to Name, Signal and State in that order.
    /// </summary>
    public class BinaryOutputsOfFlexibleLogic : Notifier
    {
        public string Name { get; set; }
        public string Signal { get; set; }
        public bool State { get; set; }

        public BinaryOutputsOfFlexibleLogic(string name, string signal, bool state)
        {
            Name = name;
            Signal = signal;
            State = state;
        }
    }

    /// <summary>
    /// Analog counterpart of the binary row, with a double Value in place of State.
    /// </summary>
    public class AnalogOutputsOfFelibleLogic : Notifier
    {
        public string Name { get; set; }
        public string Signal { get; set; }
        public double Value { get; set; }

        public AnalogOutputsOfFelibleLogic(string name, string signal, double value)
        {
            Name = name;
            Signal = signal;
            Value = value;
        }
    }
}
