/*
 * Simulates a PID controller block with eight Real inputs in InputIdx order and one Real output,
 * supported only on Iris devices. SetOutputStates copies the coefficient, setpoint, limit and
 * control-cycle input states into the PIDController attributes, then reads the output back from
 * the state buffer. Execute runs an incremental control law on the bytecode in place. It reads the
 * inputs and the saved output slot, may compute a new clamped output, shifts the two saved inputs
 * and writes the slot back. The instance field SimulationTime carries elapsed time across Execute
 * calls and decides when the output is recomputed.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Threading;
using System.Xml.Linq;
using Tumbleweed.Converters;
using Tumbleweed.FunctionalElements;
using Tumbleweed.Helpers;

namespace Tumbleweed.ViewModels
{
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    internal sealed class DiagramPIDControllerViewModel : DiagramFunctionalElementViewModel
    {
        public enum InputIdx : int
        {
            IIDX_INPUT_SIGNAL = 0,
            IIDX_PROPORTIONAL_COEFF = 1,
            IIDX_INTEGRAL_COEFF = 2,
            IIDX_DERIVATIVE_COEFF = 3,
            IIDX_CONTROL_CYCLE = 4,
            IIDX_SETPOINT = 5,
            IIDX_Y_MIN = 6,
            IIDX_Y_MAX = 7,
            IIDX_NUMBER_OF_INPUTS = 8,
        }

        public enum OutputIdx : int
        {
            OIDX_OUTPUT_SIGNAL = 0,
            OIDX_NUMBER_OF_OUTPUTS = 1,
        }

        public const string ItemName = "PIDController";

        /// <summary>
        /// Milliseconds accumulated since the last recomputation. It is held per instance and reset
        /// to 0 each time the output is updated.
        /// </summary>
        private uint SimulationTime;

        public DiagramPIDControllerViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
            Width = 150.0;

            NumberOfInputs = 8;
            NumberOfOutputs = 1;

            this.MaxNumberOfInputs = 8;
            this.MinNumberOfInputs = 8;
        }

        public override FunctionalElement.DataType GetConnectorDataType(ConnectorViewModel.ConnectorType type, int index)
        {
            return FunctionalElement.DataType.Real;
        }

        public override XElement ToXElement()
        {
            var item = new XElement(ItemName);

            return this.ToXElement(item);
        }

        public override bool IsSupported(DeviceViewModel.DeviceType deviceType, DeviceViewModel.DeviceSubtype deviceSubtype, DeviceViewModel.SoftwareVersion deviceSoftwareVersion)
        {
            return deviceType == DeviceViewModel.DeviceType.Iris;
        }

        public override int SetOutputStates(byte[] bytes, int offset)
        {
            var culture = System.Threading.Thread.CurrentThread.CurrentUICulture;

            // The as-cast yields null when Attributes is not a PIDController, and the first
            // assignment below would then throw NullReferenceException.
            var attributes = Attributes as PIDController;

            // Each state is turned into a culture-formatted string by
            // FloatingPointNumberStringConverter and parsed back as a double with the same
            // culture, so the decimal separator matches in both steps.
            attributes.ProportionalCoefficient = Double.Parse((String)FloatingPointNumberStringConverter.Instance.Convert(Inputs[(int)InputIdx.IIDX_PROPORTIONAL_COEFF].State, null, null, culture), NumberStyles.Float, culture.NumberFormat);
            attributes.IntegralCoefficient = Double.Parse((String)FloatingPointNumberStringConverter.Instance.Convert(Inputs[(int)InputIdx.IIDX_INTEGRAL_COEFF].State, null, null, culture), NumberStyles.Float, culture.NumberFormat);
            attributes.DerivativeCoefficient = Double.Parse((String)FloatingPointNumberStringConverter.Instance.Convert(Inputs[(int)InputIdx.IIDX_DERIVATIVE_COEFF].State, null, null, culture), NumberStyles.Float, culture.NumberFormat);

            // ConvertBack yields the control cycle in milliseconds as a boxed int, which is
            // unboxed before the unsigned cast.
            UInt32 cycle = (UInt32)(int)MsToSecondsConverter.Instance.ConvertBack(Inputs[(int)InputIdx.IIDX_CONTROL_CYCLE].State, null, null, culture);

            // Rounds the cycle down to a whole multiple of the device cycle, with one device cycle
            // as the minimum. With a device cycle of 100 ms, 250 becomes 200 and 50 becomes 100.
            cycle = cycle < this.Diagram.Device.DeviceCycleMs ? this.Diagram.Device.DeviceCycleMs : (cycle / this.Diagram.Device.DeviceCycleMs) * this.Diagram.Device.DeviceCycleMs;

            // Stored in seconds, so 200 ms becomes 0.2.
            attributes.ControlCycle = cycle / 1000.0;

            attributes.Setpoint = Double.Parse((String)FloatingPointNumberStringConverter.Instance.Convert(Inputs[(int)InputIdx.IIDX_SETPOINT].State, null, null, culture), NumberStyles.Float, culture.NumberFormat);
            attributes.Ymin = Double.Parse((String)FloatingPointNumberStringConverter.Instance.Convert(Inputs[(int)InputIdx.IIDX_Y_MIN].State, null, null, culture), NumberStyles.Float, culture.NumberFormat);
            attributes.Ymax = Double.Parse((String)FloatingPointNumberStringConverter.Instance.Convert(Inputs[(int)InputIdx.IIDX_Y_MAX].State, null, null, culture), NumberStyles.Float, culture.NumberFormat);

            // 12 * 4 = 48 bytes are skipped before the output's data type.
            offset += 12 * sizeof(int);

            // The data type must be read before the state, and each call returns the offset past
            // what it consumed.
            offset = SetDataTypeOfOutput(Outputs[(int)OutputIdx.OIDX_OUTPUT_SIGNAL], bytes, offset);
            offset = SetStateOfOutput(Outputs[(int)OutputIdx.OIDX_OUTPUT_SIGNAL], bytes, offset);

            offset += sizeof(int) * 2; // Integral Sum & Last error

            return offset;
        }

        /// <summary>
        /// Runs one simulation step. Inputs are read in InputIdx order, then the output slot, which
        /// holds the type byte, value and two saved inputs.
        /// </summary>
        public override int Execute(Bytecode bytecode, int offset, int cycleDurationMs)
        {
            offset++; // Функционален елемент ID

            float input = Single.Parse(GetInputValue(bytecode, ref offset), Thread.CurrentThread.CurrentUICulture);
            float KP = Single.Parse(GetInputValue(bytecode, ref offset), Thread.CurrentThread.CurrentUICulture);
            float KI = Single.Parse(GetInputValue(bytecode, ref offset), Thread.CurrentThread.CurrentUICulture);
            float KD = Single.Parse(GetInputValue(bytecode, ref offset), Thread.CurrentThread.CurrentUICulture);
            UInt32 cycle = (UInt32)(int)MsToSecondsConverter.Instance.ConvertBack(GetInputValue(bytecode, ref offset), null, null, Thread.CurrentThread.CurrentUICulture);
            float setpoint = Single.Parse(GetInputValue(bytecode, ref offset), Thread.CurrentThread.CurrentUICulture);
            float Ymin = Single.Parse(GetInputValue(bytecode, ref offset), Thread.CurrentThread.CurrentUICulture);
            float Ymax = Single.Parse(GetInputValue(bytecode, ref offset), Thread.CurrentThread.CurrentUICulture);

            // This is the incremental (velocity) PID form. With T the cycle value, q2 = KD/T, q0 =
            // KP + KI*T + KD/T and q1 = -KP - 2*KD/T. The new output is the old one plus q0, q1
            // and q2 times the current and two previous errors. T is the integer from ConvertBack,
            // the same unit SimulationTime counts in. This is float division, so a cycle of 0
            // gives infinity or NaN instead of throwing.
            float q2 = KD / cycle;
            float q0 = KP + KI * cycle + q2;
            float q1 = -KP - 2.0f * q2;

            // Remembers where the output slot begins, so the slot can be rewritten in place while
            // offset moves on past it.
            int index = offset; // Индекс на първия изходен параметър

            byte dataType = bytecode.ToByte(ref offset);
            float value = bytecode.ToFloat(ref offset);
            float lastValueSum = bytecode.ToFloat(ref offset);
            float lastValueSum1 = bytecode.ToFloat(ref offset);

            // The output is recomputed only once SimulationTime reaches cycle. With cycle 200 and
            // 100 ms steps, the first two calls take SimulationTime from 0 to 100 to 200, and the
            // third call updates the output and resets the count.
            if (this.SimulationTime >= cycle)
            {
                // The two earlier errors are the current setpoint minus the stored past inputs,
                // not stored errors.
                float sum = value + q0 * (setpoint - input) + q1 * (setpoint - lastValueSum) + q2 * (setpoint - lastValueSum1);

                // Clamps the sum to the range Ymin to Ymax. With Ymin 0 and Ymax 10, a sum of 12
                // gives 10, -3 gives 0, and 4 stays 4.
                if (sum <= Ymax)
                {
                    if (sum >= Ymin)
                    {
                        value = sum;
                    }
                    else
                    {
                        value = Ymin;
                    }
                }
                else
                {
                    value = Ymax;
                }

                this.SimulationTime = 0;
            }
            else
            {
                this.SimulationTime += (uint)cycleDurationMs;
            }

            // The input history shifts on every call, even when the output was not recomputed.
            lastValueSum1 = lastValueSum;
            lastValueSum = input;

            // Writes 1 into the type byte, then the value and the shifted history, all through
            // index. offset is already past the slot, so the return value is unaffected.
            bytecode.FromByte(1, ref index);
            bytecode.FromFloat(value, ref index);
            bytecode.FromFloat(lastValueSum, ref index);
            bytecode.FromFloat(lastValueSum1, ref index);

            return offset;
        }

        public override string GetOutputValue(Bytecode bytecode, int offset, int outputIndex)
        {
            // Reads the output float at a fixed 50 bytes from the element's offset, without
            // walking through the inputs.
            offset += 50;

            return bytecode.ToFloat(ref offset).ToString(Thread.CurrentThread.CurrentUICulture);
        }
    }
}
