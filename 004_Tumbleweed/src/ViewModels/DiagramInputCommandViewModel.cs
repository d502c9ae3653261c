/*
 * Base for input command blocks. Each has no inputs, four outputs addressed by the index
 * constants, a hidden name, and a subclass-supplied ItemName that becomes the XML element name.
 * The On and Off outputs can be shown or hidden through the two setters. Height is derived from
 * the connector counts. Device support excludes only the pairing of one device type with one
 * subtype.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Xml.Linq;
using Tumbleweed.Helpers;
using Tumbleweed.Converters;

namespace Tumbleweed.ViewModels
{
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    [SuppressMessage("SonarLint", "S110:Inheritance tree of classes should not be too deep", Justification = "It is specific structure")]
    internal abstract class DiagramInputCommandViewModel : DiagramFunctionalElementViewModel
    {
        /// <summary>
        /// Indices into Outputs that match the four outputs the constructor requests.
        /// </summary>
        protected const int ValueOutputIndex = 0;
        protected const int OnOutputIndex = 1;
        protected const int OffOutputIndex = 2;
        protected const int EventOutputIndex = 3;

        public abstract string ItemName { get; }

        /// <summary>
        /// 3.0 / 8 * 100 evaluates to 37.5.
        /// </summary>
        public override double OutputConnectorOffset => 3.0 / 8 * 100;
        public DiagramInputCommandViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
            NumberOfInputs = 0;
            NumberOfOutputs = 4;
            Width = 200.0;

            NameVisibility = System.Windows.Visibility.Hidden;

            // A minimum and maximum of 0 pin the input count at zero.
            this.MaxNumberOfInputs = 0;
            this.MinNumberOfInputs = 0;
        }

        public override XElement ToXElement()
        {
            var item = new XElement(this.ItemName);

            return this.ToXElement(item);
        }

        public void SetOnOutputEnabled(bool isEnabled)
        {
            // Only visibility changes: the connector stays in Outputs and keeps its index, so the
            // index constants remain valid.
            Outputs[OnOutputIndex].IsVisible = isEnabled;
        }

        public void SetOffOutputEnabled(bool isEnabled)
        {
            Outputs[OffOutputIndex].IsVisible = isEnabled;
        }

        protected override double CalculateHeight()
        {
            // With 0 inputs and 4 outputs this gives (4 + 1) * 25 = 125.
            return (Math.Max(NumberOfInputs, NumberOfOutputs) + 1) * 25;
        }

        /// <summary>
        /// Same rule as output commands: everything except the DIN subtype of Elritor.
        /// </summary>
        public override bool IsSupported(DeviceViewModel.DeviceType deviceType, DeviceViewModel.DeviceSubtype deviceSubtype, DeviceViewModel.SoftwareVersion deviceSoftwareVersion)
        {
            return deviceType != DeviceViewModel.DeviceType.Elritor
                || deviceSubtype != DeviceViewModel.DeviceSubtype.DIN;
        }


    }
}
