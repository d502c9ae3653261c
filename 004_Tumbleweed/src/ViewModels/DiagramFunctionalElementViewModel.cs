/*
 * A sheet item that is a functional element: a block with input and output connectors and a
 * FunctionalElement as its attributes. The element type is found by name: the view model
 * Diagram{X}ViewModel holds the functional element {X}, and both are saved under the XML name {X}.
 * Derived blocks describe their layout (connector counts and offsets, height), the data type of
 * each connector, the device types that run them, and the byte layout of their bytecode record:
 * SetOutputStates reads the device's state of the block in monitoring, Execute runs the block in
 * simulation and GetOutputValue reads an output's value from the simulated record.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Xml.Linq;
using Tumbleweed.Converters;
using Tumbleweed.FunctionalElements;
using Tumbleweed.Helpers;

namespace Tumbleweed.ViewModels
{
    internal abstract class DiagramFunctionalElementViewModel : DiagramEntityViewModel
    {
        /// <summary>
        /// Height of one row of an element; connectors are one row apart.
        /// </summary>
        public const double FUNCTIONAL_ELEMENT_HEIGHT = 25;

        /// <summary>
        /// Size of one argument record: source index (4), output index (1) and type (1).
        /// </summary>
        protected const int SizeOfArgument = 6;

        protected DiagramFunctionalElementViewModel(DiagramViewModel parentDiagram) : base(parentDiagram)
        {
            Width = 75.0;
            UpdateConnectors();
        }

        public ObservableCollection<ConnectorViewModel> Inputs { get; } = new ObservableCollection<ConnectorViewModel>();
        public ObservableCollection<ConnectorViewModel> Outputs { get; } = new ObservableCollection<ConnectorViewModel>();

        private int numberOfInputs;
        public int NumberOfInputs
        {
            get => numberOfInputs;
            set
            {
                if (numberOfInputs != value)
                {
                    NotifyPropertyChanging(nameof(NumberOfInputs));
                    numberOfInputs = value;
                    UpdateConnectors();
                    NotifyPropertyChanged();
                }
            }
        }

        private int numberOfOutputs;
        public int NumberOfOutputs
        {
            get => numberOfOutputs;
            set
            {
                if (numberOfOutputs != value)
                {
                    NotifyPropertyChanging(nameof(NumberOfOutputs));
                    numberOfOutputs = value;
                    UpdateConnectors();
                    NotifyPropertyChanged();
                }
            }
        }

        public int MinNumberOfInputs { get; set; }
        public int MaxNumberOfInputs { get; set; }

        private Visibility nameVisibility = Visibility.Visible;
        public Visibility NameVisibility
        {
            get => nameVisibility;
            set { if (nameVisibility != value) { nameVisibility = value; NotifyPropertyChanged(); } }
        }

        /// <summary>
        /// Distance from the top edge to the first input and to the first output.
        /// </summary>
        public virtual double InputConnectorOffset => FUNCTIONAL_ELEMENT_HEIGHT / 2;
        public virtual double OutputConnectorOffset => FUNCTIONAL_ELEMENT_HEIGHT / 2;

        /// <summary>
        /// One row for each connector of the longer side.
        /// </summary>
        protected virtual double CalculateHeight()
        {
            return Math.Max(1, Math.Max(NumberOfInputs, NumberOfOutputs)) * FUNCTIONAL_ELEMENT_HEIGHT;
        }

        public virtual FunctionalElement.DataType GetConnectorDataType(ConnectorViewModel.ConnectorType type, int index)
        {
            return FunctionalElement.DataType.Unknown;
        }

        /// <summary>
        /// Whether the device runs this element; the toolbox shows only supported elements.
        /// </summary>
        public virtual bool IsSupported(DeviceViewModel.DeviceType deviceType, DeviceViewModel.DeviceSubtype deviceSubtype, DeviceViewModel.SoftwareVersion deviceSoftwareVersion)
        {
            return true;
        }

        /// <summary>
        /// Reads the states of the outputs from the device's copy of this element's record,
        /// starting after its FunctionID byte. Returns the offset of the next record.
        /// </summary>
        public virtual int SetOutputStates(byte[] bytes, int offset)
        {
            return offset;
        }

        /// <summary>
        /// Runs one simulation step on this element's record at offset.
        /// </summary>
        public virtual int Execute(Bytecode bytecode, int offset, int cycleDurationMs)
        {
            return offset;
        }

        /// <summary>
        /// Value of an output, read from the element's record at offset (its FunctionID byte).
        /// </summary>
        public virtual string GetOutputValue(Bytecode bytecode, int offset, int outputIndex)
        {
            return string.Empty;
        }

        /// <summary>
        /// Reads a six-byte argument and returns the value of the output it names.
        /// </summary>
        protected string GetInputValue(Bytecode bytecode, ref int offset)
        {
            FunctionalElement.FunctionArgument argument = bytecode.ToFunctionArgument(ref offset);
            DiagramFunctionalElementViewModel source = Diagram.Device.GetFunctionalElement(argument.ElementIndexForBytecode);
            return source.GetOutputValue(bytecode, bytecode.GetFunctionalElementOffset(argument.ElementIndexForBytecode), argument.OutputIndex);
        }

        /// <summary>
        /// Reads an output's value in its data type: one byte for Boolean, four for Integer and
        /// Real. Returns the offset after it.
        /// </summary>
        protected int SetStateOfOutput(ConnectorViewModel output, byte[] bytes, int offset)
        {
            CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
            switch (output.DataType)
            {
                case FunctionalElement.DataType.Boolean:
                    SetStateOfOutput(output, (bytes[offset] != 0).ToString());
                    return offset + 1;
                case FunctionalElement.DataType.Integer:
                    SetStateOfOutput(output, BitConverter.ToInt32(bytes, offset).ToString(culture));
                    return offset + sizeof(int);
                default:
                    SetStateOfOutput(output, (string)FloatingPointNumberStringConverter.Instance.Convert(BitConverter.ToSingle(bytes, offset), typeof(string), null, culture));
                    return offset + sizeof(float);
            }
        }

        protected void SetStateOfOutput(ConnectorViewModel output, string state)
        {
            output.State = state;
        }

        /// <summary>
        /// Reads the one-byte type code that Bytecode.Add(DataType) writes (0 Integer, 1 Real,
        /// 2 Boolean).
        /// </summary>
        protected int SetDataTypeOfOutput(ConnectorViewModel output, byte[] bytes, int offset)
        {
            switch (bytes[offset])
            {
                case 0: output.DataType = FunctionalElement.DataType.Integer; break;
                case 1: output.DataType = FunctionalElement.DataType.Real; break;
                case 2: output.DataType = FunctionalElement.DataType.Boolean; break;
            }
            return offset + 1;
        }

        /// <summary>
        /// The functional element named after this view model.
        /// </summary>
        protected override EntityAttributesViewModel CreateAttributes()
        {
            Type type = typeof(FunctionalElement).Assembly.GetType("Tumbleweed.FunctionalElements." + ItemNameOf(GetType()));
            return type == null || type.IsAbstract ? null : (EntityAttributesViewModel)Activator.CreateInstance(type, this);
        }

        public override XElement ToXElement()
        {
            return ToXElement(new XElement(ItemNameOf(GetType())));
        }

        /// <summary>
        /// Keeps the connector lists at NumberOfInputs/NumberOfOutputs and the height in step; the
        /// wires of removed connectors go with them.
        /// </summary>
        private void UpdateConnectors()
        {
            while (Inputs.Count > numberOfInputs)
            {
                Diagram?.RemoveConnections(Inputs[Inputs.Count - 1]);
                Inputs.RemoveAt(Inputs.Count - 1);
            }
            while (Inputs.Count < numberOfInputs)
                Inputs.Add(new ConnectorViewModel(this, ConnectorViewModel.ConnectorType.Input, Inputs.Count));
            while (Outputs.Count > numberOfOutputs)
            {
                Diagram?.RemoveConnections(Outputs[Outputs.Count - 1]);
                Outputs.RemoveAt(Outputs.Count - 1);
            }
            while (Outputs.Count < numberOfOutputs)
                Outputs.Add(new ConnectorViewModel(this, ConnectorViewModel.ConnectorType.Output, Outputs.Count));
            Height = CalculateHeight();
        }
    }
}
