/*
 * Base for output command blocks, each with exactly two inputs, no outputs, a hidden name, and a
 * subclass-supplied ItemName used as the XML element name. Their byte records carry a ushort
 * parameter count followed by that many 4-byte parameters. SetOutputStates and Execute therefore
 * both read the count and skip past the parameters instead of using a fixed size. Execute skips 13
 * leading bytes where SetOutputStates skips 12, as the two walk different records.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Linq;
using Tumbleweed.Helpers;

namespace Tumbleweed.ViewModels
{
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    [SuppressMessage("SonarLint", "S110:Inheritance tree of classes should not be too deep", Justification = "It is specific structure")]
    internal abstract class DiagramOutputCommandViewModel : DiagramFunctionalElementViewModel
    {
        public abstract string ItemName { get; }

        public DiagramOutputCommandViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
            NumberOfInputs = 2;
            NumberOfOutputs = 0;
            Width = 200.0;

            NameVisibility = System.Windows.Visibility.Hidden;

            // A minimum and maximum of 2 fix the input count.
            this.MaxNumberOfInputs = 2;
            this.MinNumberOfInputs = 2;
        }

        /// <summary>
        /// 3.0 / 8 * 100 evaluates to 37.5.
        /// </summary>
        public override double InputConnectorOffset => 3.0 / 8 * 100;

        protected override double CalculateHeight()
        {
            // With two inputs: (2 + 1) * 25 = 75.
            return (NumberOfInputs + 1) * 25;
        }

        public override int SetOutputStates(byte[] bytes, int offset)
        {
            offset += 3 * sizeof(int);
            // The count is read right after the 12 skipped bytes. With a count of 3 this adds 2 +
            // 4 * 3 = 14 bytes.
            offset += sizeof(ushort) + sizeof(uint) * BitConverter.ToUInt16(bytes, offset);
            return offset;
        }

        public override XElement ToXElement()
        {
            var item = new XElement(this.ItemName);

            return this.ToXElement(item);
        }

        public override int Execute(Bytecode bytecode, int offset, int cycleDurationMs)
        {
            offset += sizeof(int) * 3 + 1; // Type & X & Y & Visibility
            var numberOfParameters = bytecode.ToUInt16(ref offset);
            // For example, with a count of 2 the returned offset lies 8 bytes past the count.
            return offset + numberOfParameters * sizeof(uint);
        }

        public override string GetOutputValue(Bytecode bytecode, int offset, int outputIndex)
        {
            return 0.ToString();
        }

        /// <summary>
        /// Every device is supported except the DIN subtype of Elritor.
        /// </summary>
        public override bool IsSupported(DeviceViewModel.DeviceType deviceType, DeviceViewModel.DeviceSubtype deviceSubtype, DeviceViewModel.SoftwareVersion deviceSoftwareVersion)
        {
            return deviceType != DeviceViewModel.DeviceType.Elritor
                || deviceSubtype != DeviceViewModel.DeviceSubtype.DIN;
        }
    }
}
