/*
 * Symmetrical-component filter fed by two phase-to-phase voltages given as real and imaginary
 * parts; it computes the magnitudes of the positive- and negative-sequence voltages U1 and U2.
 * Execute skips one byte, parses the four inputs in the UI culture and writes U1, then U2, as
 * floats. GetOutputValue and SetOutputStates find them again through fixed offsets tied to that
 * layout. The two output flags are the visibility of the matching output connectors; they are
 * toggled by the two commands, saved as XML attributes and read back on load.
 */
using System;
using System.Threading;
using System.Windows.Input;
using System.Xml.Linq;

using Tumbleweed.FunctionalElements;

namespace Tumbleweed.ViewModels
{
    /// <summary>
    /// Фильтр симметричных составляющих напряжения с входом по линейным напряжениям
    /// </summary>
    internal sealed class DiagramU1U2FilterByPhaseToPhaseVoltagesViewModel : DiagramFunctionalElementViewModel
    {
        /// <summary>
        /// Перечисление – входы фильтра
        /// </summary>
        public enum InputIdx
        {
            /// <summary>
            /// Same order as Execute parses them: Uab real, Uab imaginary, Ubc real, Ubc imaginary.
            /// </summary>
            RE_UAB,
            IM_UAB,
            RE_UBC,
            IM_UBC,
            NUMBER_OF_INPUTS
        }

        /// <summary>
        /// Перечисление – выходы фильтра
        /// </summary>
        public enum OutputIdx
        {
            /// <summary>
            /// Indexes into Outputs, and the order in which Execute writes the magnitudes.
            /// </summary>
            U1,
            U2,
            NUMBER_OF_OUTPUTS
        }

        private const string ItemName = "U1U2FilterByPhaseToPhaseVoltages";
        private const string IsU1OutputEnabledAttributeName = "U1";
        private const string IsU2OutputEnabledAttributeName = "U2";

        /// <summary>
        /// Maps straight to the U1 output's visibility. The changing and changed notifications fire
        /// only when the value actually differs; the U2 flag below works the same way.
        /// </summary>
        public bool IsU1OutputEnabled
        {
            get { return Outputs[(int)OutputIdx.U1].IsVisible; }
            set
            {
                if (Outputs[(int)OutputIdx.U1].IsVisible != value)
                {
                    NotifyPropertyChanging("IsU1OutputEnabled");
                    Outputs[(int)OutputIdx.U1].IsVisible = value;
                    NotifyPropertyChanged("IsU1OutputEnabled");
                }
            }
        }

        public bool IsU2OutputEnabled
        {
            get { return Outputs[(int)OutputIdx.U2].IsVisible; }
            set
            {
                if (Outputs[(int)OutputIdx.U2].IsVisible != value)
                {
                    NotifyPropertyChanging("IsU2OutputEnabled");
                    Outputs[(int)OutputIdx.U2].IsVisible = value;
                    NotifyPropertyChanged("IsU2OutputEnabled");
                }
            }
        }

        /// <summary>
        /// One command instance per element, created with it. It acts on the element passed as the
        /// command parameter, not on its owner.
        /// </summary>
        public ICommand U1OutputToggleCommand { get; } = new U1ButtonCommand();

        public ICommand U2OutputToggleCommand { get; } = new U2ButtonCommand();

        public DiagramU1U2FilterByPhaseToPhaseVoltagesViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
            Width = 100.0;
            NumberOfInputs = 4;
            NumberOfOutputs = 2;
            MaxNumberOfInputs = 4;
        }

        /// <summary>
        /// Available only for the Elritor device of DIN subtype. The software version is not checked.
        /// </summary>
        public override bool IsSupported(DeviceViewModel.DeviceType deviceType,
            DeviceViewModel.DeviceSubtype deviceSubtype, DeviceViewModel.SoftwareVersion deviceSoftwareVersion)
        {
            return deviceType == DeviceViewModel.DeviceType.Elritor && deviceSubtype == DeviceViewModel.DeviceSubtype.DIN;
        }

        public override FunctionalElement.DataType GetConnectorDataType(ConnectorViewModel.ConnectorType type, int index)
        {
            // Every connector, input or output, is Real.
            return FunctionalElement.DataType.Real;
        }

        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);

            // A missing attribute leaves that output's visibility unchanged. A value that
            // bool.Parse cannot read throws FormatException; it accepts only true or false, case
            // ignored.
            XAttribute xattribute = xelement.Attribute(IsU1OutputEnabledAttributeName);
            if (xattribute != null)
            {
                IsU1OutputEnabled = bool.Parse(xattribute.Value);
            }

            xattribute = xelement.Attribute(IsU2OutputEnabledAttributeName);
            if (xattribute != null)
            {
                IsU2OutputEnabled = bool.Parse(xattribute.Value);
            }
        }

        public override XElement ToXElement()
        {
            XElement xelement = new XElement(ItemName);

            // SetAttributeValue writes the flags as lowercase true or false, which bool.Parse in
            // FromXElement reads back.
            xelement.SetAttributeValue(IsU1OutputEnabledAttributeName, IsU1OutputEnabled);
            xelement.SetAttributeValue(IsU2OutputEnabledAttributeName, IsU2OutputEnabled);

            return base.ToXElement(xelement);
        }

        public override int SetOutputStates(byte[] bytes, int offset)
        {
            // 24 bytes are skipped to reach the output states, which are then read for U1 and U2
            // in that order.
            offset += 24;

            offset = SetStateOfOutput(Outputs[(int)OutputIdx.U1], bytes, offset);
            offset = SetStateOfOutput(Outputs[(int)OutputIdx.U2], bytes, offset);

            return offset;
        }

        public override int Execute(Helpers.Bytecode bytecode, int offset, int cycleDurationMs)
        {
            // The one-byte prefix is skipped, and each GetInputValue call moves the offset past
            // the input it reads, so the parse order has to match InputIdx.
            offset += 1;
            double reUAB = float.Parse(GetInputValue(bytecode, ref offset), Thread.CurrentThread.CurrentUICulture);
            double imUAB = float.Parse(GetInputValue(bytecode, ref offset), Thread.CurrentThread.CurrentUICulture);
            double reUBC = float.Parse(GetInputValue(bytecode, ref offset), Thread.CurrentThread.CurrentUICulture);
            double imUBC = float.Parse(GetInputValue(bytecode, ref offset), Thread.CurrentThread.CurrentUICulture);

            // U1 = (2·Uab + Ubc + j√3·Ubc) / 6. Balanced example: Uab = 1 + 0j and Ubc = -0.5 -
            // 0.866j give reU1 = (2 - 0.5 + 1.5) / 6 = 0.5 and imU1 = (-0.866 - 0.866) / 6 =
            // -0.289. So |U1| = 0.577, which is 1/√3 of the line value.
            double reU1 = (2.0 * reUAB + reUBC - Math.Sqrt(3.0) * imUBC) / 6.0;
            double imU1 = (2.0 * imUAB + imUBC + Math.Sqrt(3.0) * reUBC) / 6.0;
            // Only the magnitude is kept, narrowed to float for the bytecode.
            float floatU1 = (float)Math.Sqrt(reU1 * reU1 + imU1 * imU1);
            bytecode.FromFloat(floatU1, ref offset);

            // U2 flips the sign of the j√3·Ubc term. The same balanced inputs give reU2 = (1.5 -
            // 1.5) / 6 = 0 and imU2 = (-0.866 + 0.866) / 6 = 0, so |U2| = 0.
            double reU2 = (2.0 * reUAB + reUBC + Math.Sqrt(3.0) * imUBC) / 6.0;
            double imU2 = (2.0 * imUAB + imUBC - Math.Sqrt(3.0) * reUBC) / 6.0;
            float floatU2 = (float)Math.Sqrt(reU2 * reU2 + imU2 * imU2);
            bytecode.FromFloat(floatU2, ref offset);

            return offset;
        }

        public override string GetOutputValue(Helpers.Bytecode bytecode, int offset, int outputIndex)
        {
            // 25 is the prefix byte plus the 24 bytes that SetOutputStates skips. Each output then
            // takes 4 bytes, so outputIndex 1 (U2) is read at offset + 29.
            offset += 25;
            offset += outputIndex * 4;
            // Formatted with the UI culture that Execute parses inputs with.
            return bytecode.ToFloat(ref offset).ToString(Thread.CurrentThread.CurrentUICulture);
        }

        /// <summary>
        /// Overload for callers that supply their own element: both flags are added before the
        /// element goes to the base overload.
        /// </summary>
        protected override XElement ToXElement(XElement xelement)
        {
            xelement.SetAttributeValue(IsU1OutputEnabledAttributeName, IsU1OutputEnabled);
            xelement.SetAttributeValue(IsU2OutputEnabledAttributeName, IsU2OutputEnabled);
            return base.ToXElement(xelement);
        }

        private class U1ButtonCommand : ICommand
        {
            public bool CanExecute(object parameter)
            {
                // Enabled for any non-null parameter, even one of another type, for which Execute
                // does nothing.
                return parameter != null;
            }

            public void Execute(object parameter)
            {
                DiagramU1U2FilterByPhaseToPhaseVoltagesViewModel diagram =
                    parameter as DiagramU1U2FilterByPhaseToPhaseVoltagesViewModel;

                if (diagram != null)
                {
                    diagram.IsU1OutputEnabled = !diagram.IsU1OutputEnabled;
                }
            }

            public event EventHandler CanExecuteChanged
            {
                // CanExecute is re-queried whenever WPF's CommandManager raises RequerySuggested.
                add { CommandManager.RequerySuggested += value; }
                remove { CommandManager.RequerySuggested -= value; }
            }
        }

        private class U2ButtonCommand : ICommand
        {
            public bool CanExecute(object parameter)
            {
                return parameter != null;
            }

            public void Execute(object parameter)
            {
                DiagramU1U2FilterByPhaseToPhaseVoltagesViewModel diagram =
                    parameter as DiagramU1U2FilterByPhaseToPhaseVoltagesViewModel;

                if (diagram != null)
                {
                    diagram.IsU2OutputEnabled = !diagram.IsU2OutputEnabled;
                }
            }

            public event EventHandler CanExecuteChanged
            {
                add { CommandManager.RequerySuggested += value; }
                remove { CommandManager.RequerySuggested -= value; }
            }
        }
    }
}
