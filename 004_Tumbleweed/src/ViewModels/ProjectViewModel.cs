/*
 * The project open in the editor: the device's scheme and the host's lists of signals. It passes
 * the unsaved-changes flag and the operation mode on to the AlgorithmEditor that the host holds.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Tumbleweed.Helpers;
using Tumbleweed.Models;

namespace Tumbleweed.ViewModels
{
    internal class ProjectViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private AlgorithmEditor editor;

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

        private TypeOfOperationMode operationMode;
        public TypeOfOperationMode OperationMode
        {
            get => operationMode;
            set
            {
                if (operationMode != value)
                {
                    operationMode = value;
                    if (editor != null)
                        editor.OperationMode = value;
                    NotifyPropertyChanged();
                }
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
        /// Gives the project with the scheme of the device and the lists of the algorithm's
        /// outputs and remote-control commands.
        /// </summary>
        public Project PrepareProjectForSaving(bool ignoreCompileErrors)
        {
            Project.Diagram = Device.XmlDataToBytes();
            Project.AlgorithmBinaryOutputSignals ??= new List<Project.AlgorithmBinaryOutputSignal>();
            Project.AlgorithmAnalogOutputSignals ??= new List<Project.AlgorithmAnalogOutputSignal>();
            Project.RemoteControlCommands ??= new List<Project.RemoteControlCommand>();
            return Project;
        }

        /// <summary>
        /// State of the algorithm read from the device.
        /// </summary>
        public void UpdateAlgorithmState(AlgorithmState state)
        {
        }

        public void NotifyPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
