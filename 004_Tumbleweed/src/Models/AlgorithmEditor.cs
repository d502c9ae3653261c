/*
 * Sits between a host application and the project editor page, holding the ProjectViewModel and
 * ProjectEditorPage given at construction and routing every operation to them. OpenProject loads a
 * Project into the view model, selects the first diagram and clears the unsaved-changes flag,
 * while PrepareProjectForSaving asks the view model to build a Project back and clears the flag on
 * success. UpdateAlgorithmState forwards live device state to the view model. Each Async method
 * runs its synchronous twin through Task.Run, except OpenProjectAsync, which runs it on the page's
 * dispatcher. Changes are reported through PropertyChanged so
 * WPF bindings can follow the dirty flag, operation mode and selected diagram.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Tumbleweed.Controls;
using Tumbleweed.ViewModels;

namespace Tumbleweed.Models
{
    /// <summary>
    /// This is a high-level logical model (model of presentation logic) that contains and manages a project
    /// while it is open in the ProjectEditor.
    /// </summary>
    public sealed class AlgorithmEditor : System.ComponentModel.INotifyPropertyChanged
    {
        // Exceptions

        /// <summary>
        /// Represents a base class for exceptions that may occur when processing a project.
        /// </summary>
        [Serializable]
        public abstract class Exception : System.Exception
        {
            /// <summary>
            /// Only derived types construct it, and the given text becomes Message unchanged.
            /// Because this nested type is named Exception, an unqualified Exception inside
            /// AlgorithmEditor means this class, not System.Exception.
            /// </summary>
            protected Exception(string text) : base(text)
            {
            }
        }

        /// <summary>
        /// Represents an exception that occurs when the diagram structure version is not supported.
        /// Used when loading a project.
        /// </summary>
        [Serializable]
        public class UnsupportedVersionOfDiagramStructure : Exception
        {
            public UnsupportedVersionOfDiagramStructure() : base(text: "Неподдерживаемая версия структуры схемы")
            { }
        }

        /// <summary>
        /// Represents an exception that occurs when the diagram structure is invalid.
        /// Used when loading a project.
        /// </summary>
        [Serializable]
        public class InvalidDiagramStructure : Exception
        {
            public InvalidDiagramStructure() : base(text: "Неправильная структура схемы")
            { }
        }

        /// <summary>
        /// Represents an exception that occurs when the header CRC do not match.
        /// Used when loading a project.
        /// </summary>
        [Serializable]
        public class CRCMismatchForDiagramHeading : Exception
        {
            public CRCMismatchForDiagramHeading() : base(text: "Несовпадение CRC в заголовке схемы")
            { }
        }
        /// <summary>
        /// Represents an exception that occurs when the diagram data CRC do not match.
        /// Used when loading a project.
        /// </summary>
        [Serializable]
        public class CRCMismatchForDiagramData : Exception
        {
            public CRCMismatchForDiagramData() : base(text: "Несовпадение CRC в поле данных схемы")
            { }
        }

        /// <summary>
        /// Represents an exception that occurs when the bytecode structure version is not supported.
        /// Used when loading a project.
        /// </summary>
        [Serializable]
        public class UnsupportedVersionOfBytecodeStructure : Exception
        {
            public UnsupportedVersionOfBytecodeStructure() : base(text: "Неподдерживаемая версия структуры байт-кода")
            { }
        }

        /// <summary>
        /// Represents an exception that occurs when the bytecode structure is invalid.
        /// Used when loading a project.
        /// </summary>
        [Serializable]
        public class InvalidBytecodeStructure : Exception
        {
            public InvalidBytecodeStructure() : base(text: "Неправильная структура байт-кода")
            { }
        }

        /// <summary>
        /// Represents an exception that occurs when the bytecode header CRC do not match.
        /// Used when loading a project.
        /// </summary>
        [Serializable]
        public class CRCMismatchForBytecodeHeading : Exception
        {
            public CRCMismatchForBytecodeHeading() : base(text: "Несовпадение CRC в заголовке схемы")
            { }
        }
        /// <summary>
        /// Represents an exception that occurs when the bytecode data CRC do not match.
        /// Used when loading a project.
        /// </summary>
        [Serializable]
        public class CRCMismatchForBytecodeData : Exception
        {
            public CRCMismatchForBytecodeData() : base(text: "Несовпадение CRC в поле данных схемы")
            { }
        }

        /// <summary>
        /// Represents an exception that occurs when there is an error in UTF8 encoding.
        /// Used when loading a project.
        /// </summary>
        [Serializable]
        public class ErrorInUTF8Encoding : Exception
        {
            public ErrorInUTF8Encoding() : base(text: "Ошибка в кодировке UTF8")
            { }
        }

        /// <summary>
        /// Represents an exception that occurs when there is an error during compilation of the bytecode.
        /// Used when preparing a project for saving.
        /// </summary>
        [Serializable]
        public class CompilerError : Exception
        {
            /// <summary>
            /// Carries the message of whatever failure PrepareProjectForSaving caught, so callers
            /// see one exception type for save preparation.
            /// </summary>
            public CompilerError(string message) : base(text: message)
            { }
        }

        // Commands and callbacks

        public enum Command
        {
            Run,
            Stop
        };

        /// <summary>
        /// Signatures for operations the host supplies through the public fields below; each
        /// synchronous form has an async twin that returns the same result in a Task and takes a
        /// CancellationToken.
        /// </summary>
        public delegate Task<bool> SaveProjectAsyncCallback(Project project, CancellationToken cancellationToken);

        public delegate bool SaveProjectCallback(Project project);

        public delegate Task<bool> ExecuteCommandAsyncCallback(Command command, CancellationToken cancellationToken);

        public delegate bool ExecuteCommandCallback(Command command);

        /// <summary>
        /// Unlike the others, this one has no synchronous twin and yields an AlgorithmState, the
        /// type UpdateAlgorithmState accepts.
        /// </summary>
        public delegate Task<AlgorithmState> GetAlgorithmStateAsyncCallback(CancellationToken cancellationToken);

        // Public events

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        // Public properties

        private bool hasUnsavedChanges;
        /// <summary>
        /// Tracks whether the open project differs from its last open or save. Setting false also
        /// clears the view model's own flag, while setting true leaves that flag alone; assigning
        /// the current value does nothing and raises no event.
        /// </summary>
        public bool HasUnsavedChanges
        {
            get
            {
                return hasUnsavedChanges;
            }
            set
            {
                if (hasUnsavedChanges != value)
                {
                    if (!value)
                    {
                        projectViewModel.HasUnsavedChanges = false;
                    }

                    hasUnsavedChanges = value;

                    NotifyPropertyChanged();
                }
            }
        }

        private TypeOfOperationMode operationMode;
        /// <summary>
        /// Raises PropertyChanged only on an actual change, like the other properties here.
        /// </summary>
        public TypeOfOperationMode OperationMode
        {
            get
            {
                return operationMode;
            }
            set
            {
                if (operationMode != value)
                {
                    operationMode = value;

                    NotifyPropertyChanged();
                }
            }
        }

        // Public members

        public SaveProjectCallback SaveProject;
        public ExecuteCommandCallback ExecuteCommand;

        public SaveProjectAsyncCallback SaveProjectAsync;
        public ExecuteCommandAsyncCallback ExecuteCommandAsync;

        // Internal members

        ProjectViewModel projectViewModel;
        /// <summary>
        /// The page that hosts the diagrams; its DeviceEditor selector backs SelectedDiagramIndex.
        /// </summary>
        readonly ProjectEditorPage projectEditor;

        /// <summary>
        /// Internal, so only this library creates an editor; both arguments must be non-null
        /// because every member dereferences them without checks.
        /// </summary>
        internal AlgorithmEditor(ProjectEditorPage projectEditor, ProjectViewModel projectVM)
        {
            this.projectViewModel = projectVM;
            this.projectEditor = projectEditor;
        }

        /// <summary>
        /// Opens the specified project.
        /// </summary>
        /// <param name="project"></param>
        public void OpenProject(Project project)
        {
            projectViewModel.Initialize(project, editor: this);
            // Sets the page's selector directly rather than through SelectedDiagramIndex, so no
            // PropertyChanged is raised for this selection.
            projectEditor.DeviceEditor.SelectedIndex = 0;

            // Cleared last, after loading and selecting the first diagram, so a freshly opened
            // project always reports no unsaved changes here.
            HasUnsavedChanges = false;
        }

        public Task OpenProjectAsync(Project project, CancellationToken cancellationToken)
        {
            // Runs OpenProject on the page's dispatcher thread; the token stops the work only if it
            // is cancelled before the operation starts, since OpenProject itself never checks it.
            return projectEditor.DeviceEditor.Dispatcher.InvokeAsync(() => { OpenProject(project); }, DispatcherPriority.Normal, cancellationToken).Task;
        }

        public Project PrepareProjectForSaving(bool ignoreCompileErrors = false)
        {
            Project project;

            try
            {
                // If the view model throws, the next line is skipped and the project stays marked
                // as unsaved.
                project = projectViewModel.PrepareProjectForSaving(ignoreCompileErrors);
                HasUnsavedChanges = false;
            }
            catch (Exception ex)
            {
                // Exception here is the nested AlgorithmEditor.Exception, so only this library's
                // own exception types are rewrapped as CompilerError with the same message, and
                // the original is not kept as InnerException; any other exception type propagates
                // unchanged.
                throw new CompilerError(message: ex.Message);
            }

            return project;
        }

        public Task<Project> PrepareProjectForSavingAsync(CancellationToken cancellationToken, bool ignoreCompileErrors = false)
        {
            // Same pattern as OpenProjectAsync: the token only prevents the start, and any
            // CompilerError surfaces when the returned task is awaited.
            return Task.Run(function: () => { return PrepareProjectForSaving(ignoreCompileErrors); }, cancellationToken);
        }

        public Task UpdateAlgorithmStateAsync(AlgorithmState state, CancellationToken cancellationToken)
        {
            return Task.Run(action: () => { UpdateAlgorithmState(state); }, cancellationToken);
        }

        public void UpdateAlgorithmState(AlgorithmState state)
        {
            projectViewModel.UpdateAlgorithmState(state);
        }

        /// <summary>
        /// Reads and writes the page's DeviceEditor selection directly with no backing field, so
        /// selections made in the UI show up here, but PropertyChanged is raised only when the
        /// change goes through this setter.
        /// </summary>
        public int SelectedDiagramIndex
        {
            get
            {
                return projectEditor.DeviceEditor.SelectedIndex;
            }
            set
            {
                if (projectEditor.DeviceEditor.SelectedIndex != value)
                {
                    projectEditor.DeviceEditor.SelectedIndex = value;

                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Raises PropertyChanged event (called automatically by WPF if it is used as binding source).
        /// </summary>
        /// <param name="name">Name of the property.</param>
        public void NotifyPropertyChanged([CallerMemberName] string name = null)
        {
            // With CallerMemberName, a call from a property setter passes that property's name;
            // callers may also pass a name explicitly, and nothing happens when no handler is
            // attached.
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName: name));
        }
    }
}
