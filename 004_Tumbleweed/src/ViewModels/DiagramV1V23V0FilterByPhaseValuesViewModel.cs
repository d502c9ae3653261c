/*
 * Symmetrical-component filter fed by three phase voltages given as real and imaginary parts. It
 * computes the magnitudes of the positive- and negative-sequence components and of the plain sum
 * of the phases. Execute skips one byte, parses six inputs in the UI culture and writes V1, V2 and
 * the sum as floats in that order. SetOutputStates and GetOutputValue find them through fixed
 * offsets matching that layout. Each output flag is the visibility of its output connector; it is
 * toggled by its own command and saved to and loaded from XML attributes.
 */
using System;
using System.Threading;
using System.Windows.Input;
using System.Xml.Linq;

using Tumbleweed.FunctionalElements;

namespace Tumbleweed.ViewModels
{
    /// <summary>
    /// Фильтр симметричных составляющих напряжения с входом по фазным напряжениям
    /// </summary>
    internal sealed class DiagramV1V23V0FilterByPhaseValuesViewModel : DiagramFunctionalElementViewModel
    {
        /// <summary>
        /// Перечисление – входы фильтра
        /// </summary>
        public enum InputIdx
        {
            /// <summary>
            /// Same order as Execute parses them: real then imaginary part of Va, Vb and Vc.
            /// </summary>
            RE_VA,
            IM_VA,
            RE_VB,
            IM_VB,
            RE_VC,
            IM_VC,
            NUMBER_OF_INPUTS
        }

        /// <summary>
        /// Перечисление – выходы фильтра
        /// </summary>
        public enum OutputIdx
        {
            /// <summary>
            /// Indexes into Outputs, and the order in which Execute writes the results.
            /// </summary>
            V1,
            V2,
            V30,
            NUMBER_OF_OUTPUTS
        }

        private const string ItemName = "V1V23V0FilterByPhaseValues";
        private const string IsV1OutputEnabledAttributeName = "V1";
        private const string IsV2OutputEnabledAttributeName = "V2";
        private const string Is3V0OutputEnabledAttributeName = "V30";

        /// <summary>
        /// Maps straight to the V1 output's visibility, and notifications fire only when the value
        /// actually differs. The V2 and 3V0 flags below follow the same pattern.
        /// </summary>
        public bool IsV1OutputEnabled
        {
            get { return Outputs[(int)OutputIdx.V1].IsVisible; }
            set
            {
                if (Outputs[(int)OutputIdx.V1].IsVisible != value)
                {
                    NotifyPropertyChanging("IsV1OutputEnabled");
                    Outputs[(int)OutputIdx.V1].IsVisible = value;
                    NotifyPropertyChanged("IsV1OutputEnabled");
                }
            }
        }

        public bool IsV2OutputEnabled
        {
            get { return Outputs[(int)OutputIdx.V2].IsVisible; }
            set
            {
                if (Outputs[(int)OutputIdx.V2].IsVisible != value)
                {
                    NotifyPropertyChanging("IsV2OutputEnabled");
                    Outputs[(int)OutputIdx.V2].IsVisible = value;
                    NotifyPropertyChanged("IsV2OutputEnabled");
                }
            }
        }

        public bool Is3V0OutputEnabled
        {
            get { return Outputs[(int)OutputIdx.V30].IsVisible; }
            set
            {
                if (Outputs[(int)OutputIdx.V30].IsVisible != value)
                {
                    NotifyPropertyChanging("Is3V0OutputEnabled");
                    Outputs[(int)OutputIdx.V30].IsVisible = value;
                    NotifyPropertyChanged("Is3V0OutputEnabled");
                }
            }
        }

        /// <summary>
        /// Each command instance is created with the element but toggles whichever element arrives
        /// as the command parameter.
        /// </summary>
        public ICommand V1OutputToggleCommand { get; } = new V1ButtonCommand();

        public ICommand V2OutputToggleCommand { get; } = new V2ButtonCommand();

        public ICommand V30OutputToggleCommand { get; } = new V30ButtonCommand();

        public DiagramV1V23V0FilterByPhaseValuesViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
            // Six Real inputs, with the maximum also six, and three outputs, one per OutputIdx
            // entry.
            Width = 100.0;
            NumberOfInputs = 6;
            NumberOfOutputs = 3;
            MaxNumberOfInputs = 6;
        }

        /// <summary>
        /// Available only for the Elritor device of DIN subtype, for any software version.
        /// </summary>
        public override bool IsSupported(DeviceViewModel.DeviceType deviceType,
            DeviceViewModel.DeviceSubtype deviceSubtype, DeviceViewModel.SoftwareVersion deviceSoftwareVersion)
        {
            return deviceType == DeviceViewModel.DeviceType.Elritor && deviceSubtype == DeviceViewModel.DeviceSubtype.DIN;
        }

        public override FunctionalElement.DataType GetConnectorDataType(ConnectorViewModel.ConnectorType type, int index)
        {
            // Every connector is Real, whatever its kind or index.
            return FunctionalElement.DataType.Real;
        }

        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);

            // A missing attribute keeps the current visibility. bool.Parse throws FormatException
            // on anything but true or false, case ignored.
            XAttribute xattribute = xelement.Attribute(IsV1OutputEnabledAttributeName);
            if (xattribute != null)
            {
                IsV1OutputEnabled = bool.Parse(xattribute.Value);
            }

            xattribute = xelement.Attribute(IsV2OutputEnabledAttributeName);
            if (xattribute != null)
            {
                IsV2OutputEnabled = bool.Parse(xattribute.Value);
            }

            xattribute = xelement.Attribute(Is3V0OutputEnabledAttributeName);
            if (xattribute != null)
            {
                Is3V0OutputEnabled = bool.Parse(xattribute.Value);
            }
        }

        public override XElement ToXElement()
        {
            XElement xelement = new XElement(ItemName);

            // Flags are written as lowercase true or false, which bool.Parse reads back on load.
            xelement.SetAttributeValue(IsV1OutputEnabledAttributeName, IsV1OutputEnabled);
            xelement.SetAttributeValue(IsV2OutputEnabledAttributeName, IsV2OutputEnabled);
            xelement.SetAttributeValue(Is3V0OutputEnabledAttributeName, Is3V0OutputEnabled);

            return base.ToXElement(xelement);
        }

        public override int SetOutputStates(byte[] bytes, int offset)
        {
            // 36 bytes are skipped before the three output states, which are read in V1, V2, 3V0
            // order.
            offset += 36;

            offset = SetStateOfOutput(Outputs[(int)OutputIdx.V1], bytes, offset);
            offset = SetStateOfOutput(Outputs[(int)OutputIdx.V2], bytes, offset);
            offset = SetStateOfOutput(Outputs[(int)OutputIdx.V30], bytes, offset);

            return offset;
        }

        public override int Execute(Helpers.Bytecode bytecode, int offset, int cycleDurationMs)
        {
            // One prefix byte is skipped; each GetInputValue call then moves the offset past the
            // input it read, so the parse order has to match InputIdx.
            offset += 1;
            double reVA = float.Parse(GetInputValue(bytecode, ref offset), Thread.CurrentThread.CurrentUICulture);
            double imVA = float.Parse(GetInputValue(bytecode, ref offset), Thread.CurrentThread.CurrentUICulture);
            double reVB = float.Parse(GetInputValue(bytecode, ref offset), Thread.CurrentThread.CurrentUICulture);
            double imVB = float.Parse(GetInputValue(bytecode, ref offset), Thread.CurrentThread.CurrentUICulture);
            double reVC = float.Parse(GetInputValue(bytecode, ref offset), Thread.CurrentThread.CurrentUICulture);
            double imVC = float.Parse(GetInputValue(bytecode, ref offset), Thread.CurrentThread.CurrentUICulture);

            // V1 = (2·Va - Vb - Vc + j√3·(Vb - Vc)) / 6. Balanced example: Va = 1, Vb = -0.5 -
            // 0.866j, Vc = -0.5 + 0.866j give reV1 = (2 + 0.5 + 0.5 + 3) / 6 = 1 and imV1 = (0 +
            // 0.866 - 0.866 + 0) / 6 = 0, so |V1| = 1.
            double reV1 = (2.0 * reVA - reVB - reVC - Math.Sqrt(3.0) * (imVB - imVC)) / 6.0;
            double imV1 = (2.0 * imVA - imVB - imVC + Math.Sqrt(3.0) * (reVB - reVC)) / 6.0;
            // Only the magnitude is kept, narrowed to float for the bytecode.
            float floatV1 = (float)Math.Sqrt(reV1 * reV1 + imV1 * imV1);
            bytecode.FromFloat(floatV1, ref offset);

            // V2 flips the sign of the j√3 term. The same balanced set gives reV2 = (3 - 3) / 6 =
            // 0 and imV2 = 0, so |V2| = 0.
            double reV2 = (2.0 * reVA - reVB - reVC + Math.Sqrt(3.0) * (imVB - imVC)) / 6.0;
            double imV2 = (2.0 * imVA - imVB - imVC - Math.Sqrt(3.0) * (reVB - reVC)) / 6.0;
            float floatV2 = (float)Math.Sqrt(reV2 * reV2 + imV2 * imV2);
            bytecode.FromFloat(floatV2, ref offset);

            // The phases are summed without dividing by three. The balanced set gives 0, while Va
            // = Vb = Vc = 1 + 0j gives 3, three times the zero-sequence value.
            double reV0 = reVA + reVB + reVC;
            double imV0 = imVA + imVB + imVC;
            float floatV0 = (float)Math.Sqrt(reV0 * reV0 + imV0 * imV0);
            bytecode.FromFloat(floatV0, ref offset);

            return offset;
        }

        public override string GetOutputValue(Helpers.Bytecode bytecode, int offset, int outputIndex)
        {
            // 37 is the prefix byte plus the 36 bytes that SetOutputStates skips. Outputs follow
            // at 4 bytes each, so outputIndex 2 (the sum) is read at offset + 45.
            offset += 37;
            offset += outputIndex * 4;
            // Formatted with the same UI culture that Execute parses inputs with.
            return bytecode.ToFloat(ref offset).ToString(Thread.CurrentThread.CurrentUICulture);
        }

        protected override XElement ToXElement(XElement xelement)
        {
            // Overload for callers that supply their own element: the three flags are added before
            // the element goes to the base overload.
            xelement.SetAttributeValue(IsV1OutputEnabledAttributeName, IsV1OutputEnabled);
            xelement.SetAttributeValue(IsV2OutputEnabledAttributeName, IsV2OutputEnabled);
            xelement.SetAttributeValue(Is3V0OutputEnabledAttributeName, Is3V0OutputEnabled);
            return base.ToXElement(xelement);
        }

        private class V1ButtonCommand : ICommand
        {
            public bool CanExecute(object parameter)
            {
                // Any non-null parameter enables the command, though Execute changes nothing
                // unless the parameter is this filter type.
                return parameter != null;
            }

            public void Execute(object parameter)
            {
                DiagramV1V23V0FilterByPhaseValuesViewModel diagram =
                    parameter as DiagramV1V23V0FilterByPhaseValuesViewModel;

                if (diagram != null)
                {
                    diagram.IsV1OutputEnabled = !diagram.IsV1OutputEnabled;
                }
            }

            public event EventHandler CanExecuteChanged
            {
                // CanExecute is re-queried whenever WPF's CommandManager raises RequerySuggested.
                add { CommandManager.RequerySuggested += value; }
                remove { CommandManager.RequerySuggested -= value; }
            }
        }

        private class V2ButtonCommand : ICommand
        {
            public bool CanExecute(object parameter)
            {
                return parameter != null;
            }

            public void Execute(object parameter)
            {
                DiagramV1V23V0FilterByPhaseValuesViewModel diagram =
                    parameter as DiagramV1V23V0FilterByPhaseValuesViewModel;

                if (diagram != null)
                {
                    diagram.IsV2OutputEnabled = !diagram.IsV2OutputEnabled;
                }
            }

            public event EventHandler CanExecuteChanged
            {
                add { CommandManager.RequerySuggested += value; }
                remove { CommandManager.RequerySuggested -= value; }
            }
        }

        private class V30ButtonCommand : ICommand
        {
            public bool CanExecute(object parameter)
            {
                return parameter != null;
            }

            public void Execute(object parameter)
            {
                DiagramV1V23V0FilterByPhaseValuesViewModel diagram =
                    parameter as DiagramV1V23V0FilterByPhaseValuesViewModel;

                if (diagram != null)
                {
                    diagram.Is3V0OutputEnabled = !diagram.Is3V0OutputEnabled;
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
