/*
 * The project open in the editor: the device's scheme and the host's lists of signals. It passes
 * the unsaved-changes flag and the operation mode on to the AlgorithmEditor that the host holds,
 * compiles the scheme to bytecode when the project is saved, and shows the state of the running
 * algorithm that the host reads from the device.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Threading;
using Tumbleweed.Converters;
using Tumbleweed.FunctionalElements;
using Tumbleweed.Helpers;
using Tumbleweed.Models;
using static Tumbleweed.Helpers.Bytecode;

namespace Tumbleweed.ViewModels
{
    internal class ProjectViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private AlgorithmEditor editor;

        /// <summary>
        /// The thread of the page that made this view model, on which the device's state is shown.
        /// </summary>
        private readonly Dispatcher dispatcher = Dispatcher.CurrentDispatcher;

        public Project Project { get; private set; }

        private DeviceViewModel device;
        public DeviceViewModel Device
        {
            get => device;
            private set { device = value; NotifyPropertyChanged(); NotifyPropertyChanged(nameof(Oscillograph)); }
        }

        /// <summary>
        /// The oscillograph that the device's probes attach to.
        /// </summary>
        public Oscillograph Oscillograph => Device?.Oscillograph;

        private bool hasUnsavedChanges;
        /// <summary>
        /// Raising it raises the editor's flag, which the host polls; clearing it clears the
        /// device's and its sheets' flags.
        /// </summary>
        public bool HasUnsavedChanges
        {
            get => hasUnsavedChanges;
            set
            {
                if (hasUnsavedChanges != value)
                {
                    hasUnsavedChanges = value;
                    if (value)
                    {
                        if (editor != null)
                            editor.HasUnsavedChanges = true;
                    }
                    else if (Device != null)
                    {
                        Device.HasUnsavedChanges = false;
                    }
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The mode of the AlgorithmEditor that the host holds; the device passes its mode on here.
        /// </summary>
        public TypeOfOperationMode OperationMode
        {
            get => editor?.OperationMode ?? TypeOfOperationMode.Editor;
            set
            {
                if (editor != null)
                    editor.OperationMode = value;
            }
        }

        /// <summary>
        /// Loads a project: the host's signal lists, then the device's scheme from
        /// Project.Diagram. Bad scheme data throws the AlgorithmEditor exceptions.
        /// </summary>
        public void Initialize(Project project, AlgorithmEditor editor)
        {
            this.editor = editor;
            Project = project;
            SignalListViewModel.Initialize(project);
            Device = new DeviceViewModel(this, project);
        }

        /// <summary>
        /// Compiles the scheme and gives the project with its bytecode, the scheme of the device and
        /// the lists of the algorithm's outputs and remote-control commands. Elements are ordered
        /// so that each comes after the elements that feed it (a wire loop is an error; feedback
        /// goes through variables); elements without a function of their own (internal inputs and
        /// outputs, subsystem parts) get no record, and an internal input passes on the source
        /// wired to its internal output. A scheme with errors throws CompilerError unless the
        /// errors are ignored: then the scheme and the lists are saved and the bytecode stays the
        /// last one compiled.
        /// </summary>
        public Project PrepareProjectForSaving(bool ignoreCompileErrors)
        {
            List<string> errors = new List<string>();
            Device.CheckAllSignals();
            if (Device.HasInvalidSignals)
                errors.Add("На схеме есть ошибочные элементы (выделены красным)");

            foreach (var element in Device.FunctionalElements)
                ((FunctionalElement)element.Attributes).InitializeForCompiler();
            List<DiagramFunctionalElementViewModel> order = new List<DiagramFunctionalElementViewModel>();
            foreach (var element in Device.FunctionalElements)
                Visit(element, order, errors);

            if (errors.Count > 0 && !ignoreCompileErrors)
                throw new AlgorithmEditor.CompilerError(string.Join("\n", errors.Distinct()));
            if (errors.Count == 0)
                Project.Bytecode = Compile(order.Where(e => ((FunctionalElement)e.Attributes).FunctionID != FunctionID.None).ToList());

            Project.Diagram = Device.XmlDataToBytes();
            Project.Timestamp = Device.Timestamp;
            Project.AlgorithmBinaryOutputSignals = Device.BinarySinkSignals.Select(vm => (SinkSignal)vm.Attributes).OrderBy(s => s.ElementIndex)
                .Select(s => new Project.AlgorithmBinaryOutputSignal { ID = s.SignalIDForConfig, Name = s.FullName }).ToList();
            Project.AlgorithmAnalogOutputSignals = Device.AnalogSinkSignals.Select(vm => (SinkSignal)vm.Attributes).OrderBy(s => s.ElementIndex)
                .Select(s => new Project.AlgorithmAnalogOutputSignal { ID = s.SignalIDForConfig, Name = s.FullName }).ToList();
            Project.RemoteControlCommands = Device.InputCommands.Select(vm => (InputCommand)vm.Attributes).OrderBy(c => c.CommandID)
                .Select(c => RemoteControlCommandOf(c)).ToList();
            return Project;
        }

        /// <summary>
        /// Depth-first ordering by the elements' marks: the sources of an element (and the internal
        /// output of an internal input) are placed before it; meeting a temporarily marked element
        /// again means a wire loop.
        /// </summary>
        private void Visit(DiagramFunctionalElementViewModel element, List<DiagramFunctionalElementViewModel> order, List<string> errors)
        {
            FunctionalElement attributes = (FunctionalElement)element.Attributes;
            if (attributes.HasPermanentMark())
                return;
            if (attributes.HasTemporaryMark())
            {
                errors.Add($"{NameOf(element)}: замкнутая цепь без переменной");
                return;
            }
            attributes.SetTemporaryMark();
            if (attributes is VariableValue value && !value.IsAssociated)
                errors.Add($"{NameOf(element)}: не выбрана переменная");
            foreach (var input in element.Inputs)
            {
                var connection = ConnectionTo(input);
                if (connection?.SourceConnector == null)
                    errors.Add($"{NameOf(element)}: не подключён вход {input.Index + 1}");
                else
                    Visit(connection.SourceConnector.Parent, order, errors);
            }
            if (attributes is InternalSourceSignal internalSource && internalSource.AssociatedOutput != null)
                Visit((DiagramFunctionalElementViewModel)internalSource.AssociatedOutput.DiagramEntity, order, errors);
            attributes.SetPermanentMark();
            order.Add(element);
        }

        /// <summary>
        /// Numbers the elements and variables and writes the variable tables, one record per
        /// element and the heading.
        /// </summary>
        private byte[] Compile(List<DiagramFunctionalElementViewModel> elements)
        {
            for (int index = 0; index < elements.Count; index++)
                ((FunctionalElement)elements[index].Attributes).IndexForBytecode = index;

            Bytecode bytecode = new Bytecode();
            int variableIndex = 0;
            foreach (var variable in Device.BooleanVariables.Select(vm => (BooleanVariable)vm.Attributes))
            {
                variable.IndexOfVariableForBytecode = variableIndex++;
                bytecode.Store(variable);
            }
            variableIndex = 0;
            foreach (var variable in Device.IntegerVariables.Select(vm => (IntegerVariable)vm.Attributes))
            {
                variable.IndexOfVariableForBytecode = variableIndex++;
                bytecode.Store(variable);
            }
            variableIndex = 0;
            foreach (var variable in Device.RealVariables.Select(vm => (RealVariable)vm.Attributes))
            {
                variable.IndexOfVariableForBytecode = variableIndex++;
                bytecode.Store(variable);
            }
            bytecode.AddVariables();

            foreach (var element in elements)
                bytecode.Add((FunctionalElement)element.Attributes, element.Inputs.Select(ArgumentOf).ToList());
            bytecode.InsertHeading();
            return bytecode.GetBytes();
        }

        /// <summary>
        /// The output wired to an input, followed through internal inputs to the output that
        /// feeds their internal output.
        /// </summary>
        private static FunctionalElement.FunctionArgument ArgumentOf(ConnectorViewModel input)
        {
            ConnectorViewModel source = ConnectionTo(input).SourceConnector;
            while (source.Parent.Attributes is InternalSourceSignal internalSource)
                source = ConnectionTo(((DiagramFunctionalElementViewModel)internalSource.AssociatedOutput.DiagramEntity).Inputs[0]).SourceConnector;
            return new FunctionalElement.FunctionArgument
            {
                ElementIndexForBytecode = ((FunctionalElement)source.Parent.Attributes).IndexForBytecode,
                OutputIndex = source.Index,
                DataType = source.Parent.GetConnectorDataType(ConnectorViewModel.ConnectorType.Output, source.Index)
            };
        }

        private static DiagramConnectionViewModel ConnectionTo(ConnectorViewModel input)
        {
            return input.Parent.Diagram.Items.OfType<DiagramConnectionViewModel>().FirstOrDefault(c => c.SinkConnector == input);
        }

        private static string NameOf(DiagramFunctionalElementViewModel element)
        {
            FunctionalElement attributes = (FunctionalElement)element.Attributes;
            string typeName = (string)attributes.GetType().GetProperty(nameof(FunctionalElement.TypeNameForLibrary))?.GetValue(null);
            return $"{element.Diagram.Name}, элемент «{$"{typeName} {attributes.Name}".Trim()}»";
        }

        private static Project.RemoteControlCommand RemoteControlCommandOf(InputCommand inputCommand)
        {
            Project.RemoteControlCommand command = inputCommand is BooleanInputCommand ? new Project.BooleanRemoteControlCommand()
                : inputCommand is IntegerInputCommand ? new Project.IntegerRemoteControlCommand()
                : new Project.FloatRemoteControlCommand();
            command.ID = inputCommand.CommandID;
            command.Name = inputCommand.Name;
            return command;
        }

        /// <summary>
        /// State of the algorithm read from the device, called from the host's polling thread. When
        /// the device runs the bytecode of this scheme (same hash, no unsaved edits), the values of
        /// the variables and the outputs of each element are shown and the mode is Monitoring;
        /// otherwise the outputs show nothing, the variables their initial values, and the mode is
        /// Editor.
        /// </summary>
        public void UpdateAlgorithmState(AlgorithmState state)
        {
            if (!dispatcher.CheckAccess())
            {
                dispatcher.Invoke(() => UpdateAlgorithmState(state));
                return;
            }
            if (Device == null)
                return;
            byte[] bytes = state?.BytecodeData;
            byte[] compiled = Project.Bytecode;
            if (bytes == null || compiled == null || compiled.Length < Bytecode.SizeOfHeading + Bytecode.SizeOfBytecodeHash
                || bytes.Length < compiled.Length || Device.HasUnsavedChanges
                || Bytecode.CompareBytecodeHashes(bytes, Bytecode.OffsetOfBytecodeHash, compiled, Bytecode.OffsetOfBytecodeHash) != 0)
            {
                foreach (var connector in Device.FunctionalElements.SelectMany(e => e.Inputs.Concat(e.Outputs)))
                    connector.State = null;
                foreach (var variable in Device.Variables.Select(vm => (Variable)vm.Attributes))
                    variable.Value = variable.InitialValue;
                Device.OperationMode = TypeOfOperationMode.Editor;
                return;
            }

            CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
            Bytecode deviceBytecode = new Bytecode();
            deviceBytecode.Add(bytes);
            foreach (var variable in Device.BooleanVariables.Select(vm => (Variable)vm.Attributes))
                variable.Value = deviceBytecode.GetBooleanVariableValue(variable.IndexOfVariableForBytecode).ToString();
            foreach (var variable in Device.IntegerVariables.Select(vm => (Variable)vm.Attributes))
                variable.Value = deviceBytecode.GetIntegerVariableValue(variable.IndexOfVariableForBytecode).ToString(culture);
            foreach (var variable in Device.RealVariables.Select(vm => (Variable)vm.Attributes))
                variable.Value = (string)FloatingPointNumberStringConverter.Instance.Convert(deviceBytecode.GetRealVariableValue(variable.IndexOfVariableForBytecode), typeof(string), null, culture);

            // The records follow the three variable tables (bool, int, float), in element order;
            // each count is read before it is added, so each sum starts after the count.
            int offset = Bytecode.SizeOfHeading + Bytecode.SizeOfBytecodeHash;
            offset = deviceBytecode.ToUInt16(ref offset) + offset;
            offset = deviceBytecode.ToUInt16(ref offset) * sizeof(int) + offset;
            offset = deviceBytecode.ToUInt16(ref offset) * sizeof(float) + offset;
            DiagramFunctionalElementViewModel element;
            for (int index = 0; offset < compiled.Length && (element = Device.GetFunctionalElement(index)) != null
                && bytes[offset] == (byte)((FunctionalElement)element.Attributes).FunctionID; index++)
            {
                offset = element.SetOutputStates(bytes, offset + 1);
            }
            Device.OperationMode = TypeOfOperationMode.Monitoring;
        }

        public void NotifyPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
