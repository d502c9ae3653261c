/*
 * Connects a flexible-logic editor page to the device model's stored logic and signal tables.
 * InitFlexibleLogic builds an editor project from the model's stored bytecode and diagram.
 * RefreshFlexibleLogicSignals fills that project's input lists from system bits, module inputs,
 * base inputs and GOOSE inputs, then opens the project in the editor. SaveFLProject does the
 * reverse: it takes the compiled project from the editor and rebuilds the model's output and
 * telecontrol tables. Model events trigger re-initialisation after a config parse, a signal
 * refresh when the base's communication settings change, save or validate prompts before export,
 * and live polling whose results are posted to the UI dispatcher.
 */
using Configuration.Sections;
using DeviceConfiguration.Sections;
using ELRITOR.Dialogs;
using ELRITOR.Model;
using ELRITOR.Model.ElritorDIN_Models;
using ModbusLib;
using NLog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Tumbleweed;
using Tumbleweed.Models;
using static Tumbleweed.Models.Project;

namespace ELRITOR.ModelView.ElritorDINViewModels
{
    /// <summary>
    /// Gives the view the device model's flexible-logic sections. The constructor subscribes to
    /// four model events, and those events drive all synchronisation with the editor.
    /// </summary>
    public class FlexibleLogicModelView : Model.Notifier
    {
        /// <summary>
        /// Each access goes through DeviceModel.GetInstans(). The section properties below read
        /// through it instead of caching references, so they always show what the model holds now.
        /// </summary>
        public Model.ElritorDIN_Models.DeviceModel model => Model.ElritorDIN_Models.DeviceModel.GetInstans();
        public ModuleDIN ModuleDIN => model.ModuleDIN;
        public FLByteCode FLByteCode => model.FLByteCode;
        public FLDiagram FLDiagram => model.FLDiagram;
        public DInpExt DInpExt => model.DInpExt;
        public AInpExt AInpExt => model.AInpExt;
        public TInpExt TInpExt => model.TInpExt;

        /// <summary>
        /// The project held by the editor. InitFlexibleLogic replaces it, and
        /// RefreshFlexibleLogicSignals clears and refills its lists. It stays null if
        /// InitFlexibleLogic throws before assigning it, which is why Model_PropertyChanged checks
        /// it.
        /// </summary>
        private Tumbleweed.Models.Project project;

        private string selectedPage = "Сигналы";
        public string SelectedPage
        {
            get { return selectedPage; }
            set
            {
                selectedPage = value;
                NotifyPropertyChanged(nameof(SelectedPage));
            }
        }
        public Logger Logger { get; set; } = LogManager.GetCurrentClassLogger();


        /// <summary>
        /// InitFlexibleLogic runs before the handlers are attached, so the editor normally already
        /// has a project when the first model event arrives.
        /// </summary>
        public FlexibleLogicModelView()
        {
            InitFlexibleLogic();

            model.PrepareToExportConfig += Model_PrepareToExportConfig;
            model.AlgorithmStateChanged += Model_AlgorithmStateChanged;
            model.ParseConfigComplete += Model_ParseConfigComplete;
            model.PropertyChanged += Model_PropertyChanged;
        }


        private ushort cpuUsagePercent;
        public ushort CpuUsagePercent
        {
            get { return cpuUsagePercent; }
            set
            {
                cpuUsagePercent = value;
                NotifyPropertyChanged(nameof(CpuUsagePercent));
            }
        }

        private ushort ramUsagePercent;
        public ushort RamUsagePercent
        {
            get { return ramUsagePercent; }
            set
            {
                ramUsagePercent = value;
                NotifyPropertyChanged(nameof(RamUsagePercent));
            }
        }

        /// <summary>
        /// Reads CPU and RAM usage on the calling thread and posts to the dispatcher only when a
        /// successful read returns a different value. For example, if CPU stays at 40 and RAM goes
        /// from 55 to 60, only RamUsagePercent is assigned. A failed read keeps the old value.
        /// </summary>
        private void UpdateOscStateInfo()
        {
            if (!model.HasLiveConnection) return;

            ushort newCpuUsage = CpuUsagePercent;
            ushort newRamUsage = RamUsagePercent;
            bool cpuChanged = false, ramChanged = false;

            if (model.MMElritorDINDevice.GetCPUUsage(out ushort cpuUsage) == MB_ErrorCodes.NO_ERROR && CpuUsagePercent != cpuUsage)
            {
                newCpuUsage = cpuUsage;
                cpuChanged = true;
            }
            if (model.MMElritorDINDevice.GetRAMUsage(out ushort ramUsage) == MB_ErrorCodes.NO_ERROR && RamUsagePercent != ramUsage)
            {
                newRamUsage = ramUsage;
                ramChanged = true;
            }

            if (!cpuChanged && !ramChanged)
                return;

            // BeginInvoke is asynchronous, so the property setters and their notifications run
            // later on the UI thread using the values captured above.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (cpuChanged)
                    CpuUsagePercent = newCpuUsage;
                if (ramChanged)
                    RamUsagePercent = newRamUsage;
            }));
        }

        /// <summary>
        /// Rebuilds the project from the freshly parsed bytecode and diagram, then passes a null
        /// property name instead of naming each section property.
        /// </summary>
        private void Model_ParseConfigComplete()
        {
            InitFlexibleLogic();
            NotifyPropertyChanged(null);
        }

        /// <summary>
        /// Reacts only to the two base-communication properties. The null check is needed because
        /// RefreshFlexibleLogicSignals dereferences the project.
        /// </summary>
        private void Model_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Смена коммуникаций базы — перезагружаем список сигналов
            if (e.PropertyName != "TypeConnBaseValue"
                && e.PropertyName != "Is2Rs2TxBase")
                return;

            if (project == null)
                return;

            RefreshFlexibleLogicSignals();
        }

        /// <summary>
        /// Runs in this order: poll CPU and RAM, read the output states, post them to the UI, then
        /// read the bytecode file and pass it to the editor. Exceptions are only logged at debug
        /// level, so a failed poll never reaches whoever raised the event.
        /// </summary>
        private void Model_AlgorithmStateChanged()
        {
            if (!model.HasLiveConnection) return;

            try
            {
                UpdateOscStateInfo();

                // выходы гибкой логики по номеру выхода (OutputOrder - 1)
                bool[] doFLStates = model.MMElritorDINDevice.GetStateFLDO();
                // OutputOrder is 1-based, because SaveFLProject sets it to (ID >> 16) + 1. An
                // output whose ID has a high word of 0 therefore reads element 0 of each array.
                float[] aoFLStates = model.MMElritorDINDevice.GetStateFLAO();
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    foreach (var output in FLByteCode.DiscreteOutputSignalProps)
                        output.State = doFLStates[output.OutputOrder - 1];
                    foreach (var output in FLByteCode.AnalogOutputSignalProps)
                        output.AnalogValue = aoFLStates[output.OutputOrder - 1];
                }));

                // The timestamp is taken before the file read, not after it.
                AlgorithmState state = new AlgorithmState()
                {
                    Timestamp = DateTime.Now,
                };

                Logger.Debug($"ГАРА Обновление байт-кода начато");
                byte[] bytecodeData = null;
                // If MMElritorDINDevice is null, err is null and the else branch logs the failure.
                MB_ErrorCodes? err = model.MMElritorDINDevice?.Func0x41.ReadFile("/PRJ/flex_logic.bin", out bytecodeData, (done, total) => { }, () => false);
                // Both the data and the error code must be good. The editor is updated only when
                // the file is also non-empty.
                if (bytecodeData != null && err == MB_ErrorCodes.NO_ERROR)
                {

                    state.BytecodeData = bytecodeData;
                    Logger.Debug($"ГАРА Обновление байт-кода завершено");

                    if (state.BytecodeData.Length > 0)
                        ProjectEditorPage.Editor.UpdateAlgorithmState(state);
                }
                else
                {
                    Logger.Debug($"ГАРА Обновление байт-кода завершено c ошибкой - {err}   bytecode - {bytecodeData} ");
                        
                }

              
            }
            catch (Exception e)
            {
                Logger.Debug($"ГАРА Обновление байт-кода ошибка {e} - {e.Message}");

            }
        }

      

     

        /// <summary>
        /// With isNeedValidate false, it only offers to save unsaved edits, ignores compiler errors
        /// and never flags the export. With it true, a failed save shows the error and calls
        /// SetErrorByPrepareToExport. Declining the save reloads the stored logic and returns
        /// without flagging.
        /// </summary>
        public void Model_PrepareToExportConfig(bool isNeedValidate)
        {
            if (!isNeedValidate)
            {
                if (ProjectEditorPage.Editor.HasUnsavedChanges)
                {
                    var res = ErrorModalDialog.ShowYesNoMessage("В гибкой логике остались несохраненные изменения.\nСохранить?", "Да", "Нет");
                    // Comparing with true means any answer other than yes skips the save.
                    if (res == true)
                        SaveFLProject(true);
                }
                return;
            }

            if (ProjectEditorPage.Editor.HasUnsavedChanges)
            {
                var result = ErrorModalDialog.ShowYesNoMessage("В гибкой логике остались несохраненные изменения.\nСохранить?", "Да", "Нет");
                if (result == true)
                {

                    var res = SaveFLProject(false);
                    if (!string.IsNullOrEmpty(res))
                    {
                        ErrorModalDialog.ShowErrorMessage("Не удалось сохранить гибкую логику\nОшибка:\n " + res + "\n");
                        model.SetErrorByPrepareToExport();
                        return;
                    }

                    
                }
                else
                {
                    // Отменяем несохранённые изменения, чтобы повторный визит на страницу не вернул их
                    InitFlexibleLogic();
                    return;
                }
            }
            else
            {
                // With no unsaved edits, the stored logic is still recompiled strictly. Compiler
                // errors in it therefore flag the export, and the output tables are rebuilt.
                var res = SaveFLProject(false);
                if (!string.IsNullOrEmpty(res))
                {
                    ErrorModalDialog.ShowErrorMessage("В гибкой логике присутствуют ошибки\nОшибка:\n " + res + "\n");
                    model.SetErrorByPrepareToExport();
                }
            }


        }

        /// <summary>
        /// Returns an empty string on success, or the exception message on failure; callers treat
        /// any non-empty result as failure. Bytecode and diagram are copied first, then three
        /// tables are rebuilt from the editor's signals. The local project hides the field, which
        /// stays unchanged.
        /// </summary>
        public string SaveFLProject(bool ignoreCompilerErrors)
        {
            try
            {
                var project = ProjectEditorPage.Editor.PrepareProjectForSaving(ignoreCompilerErrors);

                FLByteCode.BytecodeData = project.Bytecode;
                FLDiagram.DiagramData = project.Diagram;

                List<AnalogOutputSignalProperties> analogOutputSignalProperties = new List<AnalogOutputSignalProperties>();
                List<DiscreteOutputSignalProperties> discreteOutputSignalProperties = new List<DiscreteOutputSignalProperties>();
                List<TeleControlInputSignalProperties> teleControlInputSignalProperties = new List<TeleControlInputSignalProperties>();


                if (project.AlgorithmAnalogOutputSignals.Count > 0)
                {
                    foreach (var analogOutput in project.AlgorithmAnalogOutputSignals)
                    {
                        // Id keeps bytes 3, 2 and 0 of ID, clears byte 1 and ORs in 0x8000.
                        // OutputOrder is the high word plus one. Example: ID 0x00021237 gives Id
                        // 0x00028037 and OutputOrder 3.
                        analogOutputSignalProperties.Add(new AnalogOutputSignalProperties()
                        {
                            Name = analogOutput.Name,
                            Id = analogOutput.ID & 0xFFFF00FF | 0x8000,
                            OutputOrder = (ushort)((analogOutput.ID >> 16) + 1),
                        });
                    }

                }
                if (project.AlgorithmBinaryOutputSignals.Count > 0)
                {
                    foreach (var binaryOutput in project.AlgorithmBinaryOutputSignals)
                    {
                        discreteOutputSignalProperties.Add(new DiscreteOutputSignalProperties()
                        {
                            Name = binaryOutput.Name,
                            Id = binaryOutput.ID & 0xFFFF00FF | 0x8000,
                            OutputOrder = (ushort)((binaryOutput.ID >> 16) + 1),
                        });
                    }

                }
                // Unlike the two output lists, the command list may be null and is checked.
                if (project.RemoteControlCommands != null && project.RemoteControlCommands.Count > 0)
                {
                    foreach (var cmd in project.RemoteControlCommands)
                    {
                        TeleControlInputSignalProperties signal;
                        uint idFlag;

                        // The command's runtime class chooses both the signal type and the
                        // low-word flag. Commands of any other class are skipped by the continue.
                        if (cmd is BooleanRemoteControlCommand)
                        {
                            signal = new TeleControlBoolOutputSignalProperties();
                            idFlag = 0x8002;
                        }
                        else if (cmd is IntegerRemoteControlCommand)
                        {
                            signal = new TeleControlIntOutputSignalProperties();
                            idFlag = 0x8003;
                        }
                        else if (cmd is FloatRemoteControlCommand)
                        {
                            signal = new TeleControlFloatOutputSignalProperties();
                            idFlag = 0x8004;
                        }
                        else continue;

                        signal.Name = cmd.Name;
                        // Here the whole low word is replaced, not just byte 1. Example: a float
                        // command with ID 0x000412AB gives Id 0x00048004 and OutputOrder 5.
                        signal.Id = cmd.ID & 0xFFFF0000 | idFlag;
                        signal.OutputOrder = (ushort)((cmd.ID >> 16) + 1);

                        teleControlInputSignalProperties.Add(signal);
                    }
                }


                // New collections replace the old ones, sorted by OutputOrder.
                // Model_AlgorithmStateChanged reads these properties again on every poll, so it
                // picks up the new instances.
                FLByteCode.AnalogOutputSignalProps = new ObservableCollection<AnalogOutputSignalProperties>(analogOutputSignalProperties.OrderBy(r => r.OutputOrder));

                FLByteCode.DiscreteOutputSignalProps = new ObservableCollection<DiscreteOutputSignalProperties>(discreteOutputSignalProperties.OrderBy(r => r.OutputOrder));

                FLByteCode.TeleControlInputSignalProps = new ObservableCollection<TeleControlInputSignalProperties>(teleControlInputSignalProperties.OrderBy(r => r.OutputOrder));


                // UpdateData runs only after all three tables are assigned, and then the
                // FLByteCode property is announced so bindings read it again.
                FLByteCode.UpdateData();
                NotifyPropertyChanged(nameof(FLByteCode));

  
                return "";
            }
            catch (Exception e)
            {
                Logger.Debug(e.ToString());
                return e.Message;
            }
        }


        /// <summary>
        /// The page is stored on the model, not in this view model, so the ??= in InitFlexibleLogic
        /// creates it only when the model has none.
        /// </summary>
        public Tumbleweed.Controls.ProjectEditorPage ProjectEditorPage
        {
            get { return model.ProjectEditorPage; }
            set { model.ProjectEditorPage = value; }
        }
        /// <summary>
        /// Rebuilds model settings, ensures an editor page exists, builds a fresh project from the
        /// stored bytecode and diagram, and then fills and opens it. On an exception it only logs,
        /// and the field keeps its previous project, or stays null on first use.
        /// </summary>
        public void InitFlexibleLogic()
        {
            try
            {
                model.RebuildSettings();

                ProjectEditorPage ??= new();

                // The input lists start empty because RefreshFlexibleLogicSignals calls Clear on
                // them before refilling.
                project = new Tumbleweed.Models.Project()
                {
                    
                    DeviceName = "ELRITOR_DIN",
                    ProjectName = model.config.Header.ProjectName,
                    Bytecode = FLByteCode.BytecodeData,
                    Diagram = FLDiagram.DiagramData,
                    DeviceBinaryInputSignals = new List<DeviceBinaryInputSignal>(),
                    DeviceAnalogInputSignals = new List<DeviceAnalogInputSignal>(),
                    MaxTotalNumberOfFunctionalElements = 3000,              
                };

                RefreshFlexibleLogicSignals();
            }
            catch (Exception e)
            {
                Logger.Debug(e.ToString());

            }          
        }

        /// <summary>
        /// ZZ is byte 0 of an id and YY is byte 1. For example, id 0x00031007 gives ZZ 0x07 and YY
        /// 0x10.
        /// </summary>
        static byte GetZZ(uint id) => (byte)(id & 0xFF);
        static byte GetYY(uint id) => (byte)(id >> 8 & 0xFF);

        // Конверсия UID -> префикс YY для отображения в гибкой логике
        static byte GetModuleYY(ElritorDINModule module)
        {
            byte uid = module.UID;
            return uid == 0 ? (byte)0x05 : (byte)(uid - 1 + 0x10);
        }

        /// <summary>
        /// Returns the base first if there is one, then the analog modules, then the discrete
        /// modules. This order sets the order of module signals in the editor.
        /// </summary>
        IEnumerable<ElritorDINModule> GetAllModules()
        {
            var modules = new List<ElritorDINModule>();
            if (ModuleDIN.BaseModule != null)
                modules.Add(ModuleDIN.BaseModule);
            modules.AddRange(ModuleDIN.AnalogModules);
            modules.AddRange(ModuleDIN.DiscreteModules);
            return modules;
        }

        /// <summary>
        /// UID 0 is always shown as the base. Trim stops an empty Name from leaving a leading
        /// space.
        /// </summary>
        string GetModuleDisplayName(ElritorDINModule module)
        {
            if (module.UID == 0)
                return "База";
            return (module.Name + " " + ElritorDinModuleInfo.GetDescription(module.Type)).Trim();
        }
        /// <summary>
        /// Rebuilds the inputs in a fixed order: system bits, module inputs, base inputs, then
        /// GOOSE inputs. It then reopens the project in the editor. It requires a non-null project.
        /// </summary>
        public void RefreshFlexibleLogicSignals()
        {
            project.DeviceBinaryInputSignals.Clear();
            project.DeviceAnalogInputSignals.Clear();

            // 0) Побитовые диагностические сигналы базы как входы FL:
            //    id = bitIndex(старший байт) | 0x0506; номер — по порядку.
            var systemBitNames = new Dictionary<uint, string>();
            // Which of bits 0 to 31 are offered depends on Is2Rs2TxBase, which is why a change to
            // that property triggers a refresh.
            for (byte bit = 0; bit <= 31; bit++)
            {
                if (!EventLogParser.IsOfferedAsFlexibleLogicSystemSignal(bit, model.Is2Rs2TxBase))
                    continue;

                // Example: bit 5 gives key 0x00050506. Masking below clears byte 1, so the stored
                // ID is 0x00050006. Keys cannot repeat because each bit is different.
                uint sysId = (uint)bit << 16 | 0x0506;
                systemBitNames.Add(sysId, EventLogParser.FormatDiagnosticBitName(bit));
            }
            // System signals are numbered 0, 1, 2 and so on in the order they are enumerated.
            // Other inputs keep their own Number.
            uint systemSignalIndex = 0;
            foreach (var bitName in systemBitNames)
            {
                project.DeviceBinaryInputSignals.Add(new DeviceBinaryInputSignal
                {
                    Number = systemSignalIndex++,
                    ID = bitName.Key & 0xFFFF00FF,
                    IsUsed = true,
                    Name = "Системные сигналы @" + bitName.Value
                });
            }

            // 1) Входные сигналы модулей (БИ = ZZ 0x01, АИ = ZZ 0x07)
            foreach (var module in GetAllModules())
            {
                string moduleName = GetModuleDisplayName(module);
                byte yy = GetModuleYY(module);

                // The base and right-side modules take discrete inputs whose ZZ is 0x01 and whose
                // YY matches the module. For example, UID 2 gives YY 0x11, which matches id
                // 0x00031101.
                if (module.Side == ModuleSide.Base || module.Side == ModuleSide.DiscreteRight)
                {
                    var modDInputs = DInpExt.DInputs
                        .Where(d => GetZZ(d.Id) == 0x01 && GetYY(d.Id) == yy)
                        .OrderBy(d => d.Number);

                    foreach (var panDI in modDInputs)
                    {
                        project.DeviceBinaryInputSignals.Add(new DeviceBinaryInputSignal
                        {
                            Number = panDI.Number,
                            ID = panDI.Id & 0xFFFF00FF,
                            IsUsed = panDI.IsUsed == 1,
                            Name = moduleName + " @" + panDI.Name
                        });
                    }
                }

                // Left-side analog modules take analog inputs whose ZZ is 0x07 and whose YY
                // matches the module.
                if (module.Side == ModuleSide.AnalogLeft)
                {
                    var modAInputs = AInpExt.AInputs
                        .Where(a => GetZZ(a.Id) == 0x07 && GetYY(a.Id) == yy)
                        .OrderBy(a => a.Number);

                    foreach (var panAI in modAInputs)
                    {
                        project.DeviceAnalogInputSignals.Add(new DeviceAnalogInputSignal
                        {
                            Number = panAI.Number,
                            ID = panAI.Id & 0xFFFF00FF,
                            IsUsed = panAI.IsUsed == 1,
                            Name = moduleName + " @" + panAI.Name
                        });

                        // Производные величины модуля 8U добавляются как дополнительные аналоговые входы
                        if (module.Type == ModuleType.Analog_8U)
                        {
                            // Each derived value is added right after the source input it comes
                            // from.
                            foreach (var derived in model.Create8UDerivedMeasures(panAI))
                            {
                                project.DeviceAnalogInputSignals.Add(new DeviceAnalogInputSignal
                                {
                                    Number = derived.Number,
                                    ID = derived.Id & 0xFFFF00FF,
                                    IsUsed = (derived.IsUsed == 1),
                                    Name = moduleName + " @" + derived.Name
                                });
                            }
                        }
                    }
                }
            }

            // 2) Входные сигналы платы (базы) — расширение числа входных дискретных сигналов
            foreach (var panDI in TInpExt.TInputs)
            {
                project.DeviceBinaryInputSignals.Add(new DeviceBinaryInputSignal
                {
                    Number = panDI.Number,
                    ID = panDI.Id & 0xFFFF00FF,
                    IsUsed = panDI.IsUsed == 1,
                    Name = "База @" + panDI.Name
                });
            }

            // 2.5) GOOSE входы — упорядочены по номеру слота
            var gooseInputs = model.KiwiSection?.ListInputs;
            // When there is no GOOSE section, these inputs are skipped. The slot value is used
            // both as the sort key and as the Number, and the UId is used as the ID without
            // masking.
            if (gooseInputs != null)
            {
                foreach (var goose in gooseInputs.OrderBy(g => KiwiSection.GetGooseXxxx(g.UId)))
                {
                    ushort debugId = KiwiSection.GetGooseXxxx(goose.UId);
                    project.DeviceBinaryInputSignals.Add(new DeviceBinaryInputSignal
                    {
                        Number      = debugId,
                        ID          = goose.UId,
                        IsUsed      = true,
                        Name        = "GOOSE@" + GetGooseSignalDisplayName(goose)
                    });
                }
            }

            // Called on every refresh, so the editor reopens the project with the rebuilt lists.
            ProjectEditorPage.Editor.OpenProject(project);
        }

        /// <summary>
        /// Splits FullName at its last '#'. "IED1#Pos" gives "Pos, IED1", "#Pos" gives "Pos",
        /// "IED1#" gives "IED1", and a name with no '#' is returned whole. An empty name falls back
        /// to "GI" plus the slot number, and a null input gives an empty string.
        /// </summary>
        private static string GetGooseSignalDisplayName(InputExtRef goose)
        {
            if (goose == null)
                return string.Empty;

            string full = goose.FullName ?? string.Empty;
            string iedName = full;
            string signalName = string.Empty;
            int hashIndex = full.LastIndexOf('#');
            if (hashIndex >= 0)
            {
                iedName = full.Substring(0, hashIndex).Trim();
                if (hashIndex < full.Length - 1)
                    signalName = full.Substring(hashIndex + 1).Trim();
            }

            if (!string.IsNullOrEmpty(signalName) && !string.IsNullOrEmpty(iedName))
                return signalName + ", " + iedName;
            if (!string.IsNullOrEmpty(signalName))
                return signalName;
            // Without a '#', iedName is the untrimmed FullName, so a name made only of whitespace
            // falls through to the GI fallback.
            if (!string.IsNullOrWhiteSpace(iedName))
                return iedName;
            return $"GI{KiwiSection.GetGooseXxxx(goose.UId)}";
        }
    }
}
