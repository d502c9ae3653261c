/*
 * Hosts the flexible-logic project editor and moves project data between it and the device model's
 * configuration sections. InitFlexibleLogic builds a fresh editor page and opens a project
 * assembled from the stored bytecode, the diagram and the discrete and analog input lists. It runs
 * at construction and again after every configuration parse. SaveFLProject works in the other
 * direction: it copies the editor's prepared bytecode and diagram back and regenerates the output
 * signal tables. Export preparation offers to save when the editor holds unsaved changes. A change
 * in algorithm state reads the bytecode file from the device and passes it to the current editor.
 */
using ELRITOR.Helpers;
using ELRITOR.Model;
using ELRITOR.Model.AdditionalModels;
using System.Collections.ObjectModel;
using Configuration.Sections;
using DeviceConfiguration.Sections;
using NLog;
using System;
using System.Collections.Generic;
using Tumbleweed.Models;
using ELRITOR.Dialogs;
using Tumbleweed.Controls;

namespace ELRITOR.ModelView.AdditionalModelViews
{
    public class ModuleFlexibleLogicModelView : Notifier
    {
        public DeviceModel model => DeviceModel.GetInstans();

        /// <summary>
        /// This property and the three after it read the device model on every access, so they
        /// follow whatever sections the model currently holds.
        /// </summary>
        public FLByteCode FLByteCode0 => model.FLByteCode0;

        public FLDiagram FLDiagram0 => model.FLDiagram0;

        public DInpExt DInpExt0 => model.DInpExt0;

        public AInpExt AInpExt0 => model.AInpExt0;

        /// <summary>
        /// Every InitFlexibleLogic call replaces this page without a change notification. Bound
        /// views pick up the new page only through the null-name refresh after a parse.
        /// </summary>
        public ProjectEditorPage ProjectEditorPage { get; set; }

        /// <summary>
        /// Initial page name, used until the view sets another one.
        /// </summary>
        private string selectedPage = "Сигналы";

        public Logger Logger { get; set; } = LogManager.GetCurrentClassLogger();

        public string SelectedPage
        {
            get => selectedPage;
            set
            {
                selectedPage = value;
                NotifyPropertyChanged("SelectedPage");
            }
        }

        private ObservableCollection<ConstantsLogic> constantsLogicList;

        public ObservableCollection<ConstantsLogic> ConstantsLogicList
        {
            get => constantsLogicList;
            set
            {
                constantsLogicList = value;
                NotifyPropertyChanged("ConstantsLogicList");
            }
        }

        private ObservableCollection<BinaryOutputsOfFlexibleLogic> binaryOutputsOfFlexibleLogicsList;

        public ObservableCollection<BinaryOutputsOfFlexibleLogic> BinaryOutputsOfFlexibleLogicsList
        {
            get => binaryOutputsOfFlexibleLogicsList;
            set
            {
                binaryOutputsOfFlexibleLogicsList = value;
                NotifyPropertyChanged("BinaryOutputsOfFlexibleLogicsList");
            }
        }

        private ObservableCollection<AnalogOutputsOfFelibleLogic> analogOutputsOfFelibleLogicsList;

        public ObservableCollection<AnalogOutputsOfFelibleLogic> AnalogOutputsOfFelibleLogicsList
        {
            get => analogOutputsOfFelibleLogicsList;
            set
            {
                analogOutputsOfFelibleLogicsList = value;
                NotifyPropertyChanged("AnalogOutputsOfFelibleLogicsList");
            }
        }

        /// <summary>
        /// One project object is reused: InitFlexibleLogic overwrites its fields and input lists
        /// each time before opening it.
        /// </summary>
        Project project = new Project();


        public ModuleFlexibleLogicModelView()
        {
            // This list and the two output lists below are filled with fixed literal entries, not
            // derived from the configuration sections.
            ConstantsLogicList = new ObservableCollection<ConstantsLogic>()
            {
                new ConstantsLogic("Iсраб", 5),
                new ConstantsLogic("tсраб", 0.01),
                new ConstantsLogic("Iсраб", 5),

                new ConstantsLogic("tсраб", 0.01),
                new ConstantsLogic("Iсраб", 5),

                new ConstantsLogic("tсраб", 0.01),
                new ConstantsLogic("Iсраб", 5),
                new ConstantsLogic("tсраб", 0.01),
                new ConstantsLogic("Iсраб", 5),
                new ConstantsLogic("tсраб", 0.01)
            };

            BinaryOutputsOfFlexibleLogicsList = new ObservableCollection<BinaryOutputsOfFlexibleLogic>()
            {
                new BinaryOutputsOfFlexibleLogic("FLDO1", "Iсраб", true),
                new BinaryOutputsOfFlexibleLogic("FLDO2", "tсраб", false),
                new BinaryOutputsOfFlexibleLogic("FLDO3", "Iсраб", true),
                new BinaryOutputsOfFlexibleLogic("FLDO4", "tсраб", false),
                new BinaryOutputsOfFlexibleLogic("FLDO5", "Iсраб", true),
                new BinaryOutputsOfFlexibleLogic("FLDO6", "tсраб", false)
            };

            AnalogOutputsOfFelibleLogicsList = new ObservableCollection<AnalogOutputsOfFelibleLogic>()
            {
                new AnalogOutputsOfFelibleLogic("FLAO1", "Iсраб", 5),
                new AnalogOutputsOfFelibleLogic("FLAO2", "tсраб", 0.01),
                new AnalogOutputsOfFelibleLogic("FLAO3", "Iсраб", 5),
                new AnalogOutputsOfFelibleLogic("FLAO4", "tсраб", 0.01),
                new AnalogOutputsOfFelibleLogic("FLAO5", "Iсраб", 5),
                new AnalogOutputsOfFelibleLogic("FLAO6", "tсраб", 0.01),
                new AnalogOutputsOfFelibleLogic("FLAO7", "Iсраб", 5),
                new AnalogOutputsOfFelibleLogic("FLAO8", "tсраб", 0.01),
                new AnalogOutputsOfFelibleLogic("FLAO9", "Iсраб", 5),
                new AnalogOutputsOfFelibleLogic("FLAO10", "tсраб", 0.01)
            };

            // Runs before the event subscriptions, so ProjectEditorPage exists before any handler
            // can use it.
            InitFlexibleLogic();
            model.PrepareToExportConfig += Model_PrepareToExportConfig;
            model.AlgorithmStateChanged += Model_AlgorithmStateChanged;
            model.ParseConfigComplete += Model_ParseConfigComplete;
        }

        private void Model_ParseConfigComplete()
        {
            // Builds a new editor page from the freshly parsed sections, discarding the previous
            // page and any unsaved edits in it. The null-name notification that follows lets
            // bindings see the new page.
            InitFlexibleLogic();
            NotifyPropertyChanged(null);
        }

        private void Model_AlgorithmStateChanged()
        {
            try
            {
                // The timestamp is taken before the read, so it records when the update started,
                // not when the bytes arrived.
                var algorithmState = new AlgorithmState();
                algorithmState.Timestamp = DateTime.Now;
                Logger.Debug($"ГАРА доп модуль Обновление байт-кода начато");
                var answer = model.MMExtensionModule.Func0x41.ReadFile("/PRJ/flex_logic.bin", out var bytecode, null, null);
                // A null buffer or any code other than NO_ERROR only writes a log entry. A file
                // that reads successfully but is empty is logged as complete yet is not passed to
                // the editor.
                if (bytecode != null && answer == ModbusLib.MB_ErrorCodes.NO_ERROR)
                {
                    algorithmState.BytecodeData = bytecode;
                    Logger.Debug($"ГАРА доп модуль Обновление байт-кода завершено");
                    if (algorithmState.BytecodeData.Length != 0)
                    {
                        ProjectEditorPage.Editor.UpdateAlgorithmState(algorithmState);
                    }                    
                }
                else Logger.Debug($"ГАРА доп модуль Обновление байт-кода завершено c ошибкой - {answer}   bytecode - {bytecode} ");                
            }
            catch (Exception e) { Logger.Debug($"ГАРА доп модуль Обновление байт-кода ошибка {e} - {e.Message}"); }
        }

        public void Model_PrepareToExportConfig()
        {
            // No question is asked when nothing is unsaved. Answering "no" leaves the sections
            // holding the last saved project.
            if (ProjectEditorPage.Editor.HasUnsavedChanges)
            {
                bool saveFL = ErrorModalDialog.ShowYesNoMessage("В гибкой логике остались несохраненные изменения.\nСохранить?", "Да", "Нет");
                if (saveFL)
                    SaveFLProject();
            }
        }

        public void SaveFLProject()
        {
            try
            {
                ushort index = 0;

                // PrepareProjectForSaving(true) supplies the bytecode, diagram and output signal
                // lists that are written back below. This local variable hides the project field.
                var project = ProjectEditorPage.Editor.PrepareProjectForSaving(true);
                FLByteCode0.BytecodeData = project.Bytecode;
                FLDiagram0.DiagramData = project.Diagram;
                // Both tables are cleared before they are rebuilt. An exception partway through
                // therefore leaves them partly filled, and the catch only logs it.
                FLByteCode0.AnalogOutputSignalProps.Clear();
                FLByteCode0.DiscreteOutputSignalProps.Clear();

                if (project.AlgorithmAnalogOutputSignals.Count > 0)
                {
                    foreach (var analog in project.AlgorithmAnalogOutputSignals)
                    {
                        // Id keeps 32769 in the low 16 bits and puts the zero-based index in the
                        // high 16 bits; the index is cast to uint before the shift. Index 0 gives
                        // 32769 and index 2 gives 32769 + (2 << 16) = 163841. OutputOrder is index
                        // + 1, so 1 and 3.
                        var analogProps = new AnalogOutputSignalProperties()
                        {
                            Name = analog.Name,
                            Id = (32769 + ((uint)index << 16)),
                            OutputOrder = (ushort)(index + 1)
                        };
                        FLByteCode0.AnalogOutputSignalProps.Add(analogProps);
                        index++;
                    }
                }
                // The index restarts, so discrete outputs are numbered from zero independently of
                // the analog ones.
                index = 0;
                if (project.AlgorithmBinaryOutputSignals.Count > 0)
                {
                    foreach (var binary in project.AlgorithmBinaryOutputSignals)
                    {
                        // Same layout with 32768 in the low bits: index 0 gives 32768 and index 1
                        // gives 98304.
                        var discreteProps = new DiscreteOutputSignalProperties()
                        {
                            Name = binary.Name,
                            Id = (32768 + ((uint)index << 16)),
                            OutputOrder = (ushort)(index + 1)
                        };
                        FLByteCode0.DiscreteOutputSignalProps.Add(discreteProps);
                        index++;
                    }
                }
            }
            catch (Exception e) { Logger.Debug(e.ToString()); }
        }

        public void InitFlexibleLogic()
        {
            // Each call creates a new editor page instead of reusing the old one.
            ProjectEditorPage = new ProjectEditorPage();

            // The device name is fixed, while the project name comes from the parsed configuration
            // header.
            project.DeviceName = "ELRITOR_ExtensionModule";
            project.ProjectName = model.config.Header.ProjectName;
            project.Bytecode = FLByteCode0.BytecodeData;
            project.Diagram = FLDiagram0.DiagramData;

            project.DeviceBinaryInputSignals = new List<Project.DeviceBinaryInputSignal>();
            project.DeviceAnalogInputSignals = new List<Project.DeviceAnalogInputSignal>();

            foreach (var DInput in DInpExt0.DInputs)
            {
                // IsUsed is stored as a number in the section. Only the value 1 counts as used, so
                // 0 or 2 become false.
                var dinput = new Project.DeviceBinaryInputSignal
                { Number = DInput.Number, ID = DInput.Id, IsUsed = DInput.IsUsed == 1, Name = DInput.Name };
                project.DeviceBinaryInputSignals.Add(dinput);
            }

            foreach (var AInput in AInpExt0.AInputs)
            {
                var ainput = new Project.DeviceAnalogInputSignal()
                { Number = AInput.Number, ID = AInput.Id, IsUsed = AInput.IsUsed == 1, Name = AInput.Name };
                project.DeviceAnalogInputSignals.Add(ainput);
            }
            // Opening failures are shown in an error dialog instead of being thrown, so
            // construction and parse handling continue.
            try
            {
                ProjectEditorPage.Editor.OpenProject(project);
            }
            catch (Exception e)
            {
                ErrorModalDialog.ShowErrorMessage("Ошибка гибкой логики:\n" + e.Message);
            }
        }
    }
}
