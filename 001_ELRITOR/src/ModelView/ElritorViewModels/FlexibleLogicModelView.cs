/*
 * Connects the device model's flexible-logic data to the Tumbleweed project editor in both
 * directions. On construction and after each config parse, InitFlexibleLogic builds a Project from
 * the stored bytecode and diagram. RefreshFlexibleLogicSignals then fills it with input and
 * remote-control signals gathered from system signals, the expansion module and the Modbus and IEC
 * 101 client cards, and opens it in the editor. Before a config export, PrepareToExportConfig may
 * save the editor project, asking the user when there are unsaved changes, and SaveFLProject
 * copies bytecode, diagram and output signal lists back into FLByteCode and FLDiagram. When the
 * algorithm state changes, the bytecode file is read from the device and passed to the editor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using NLog;
using Configuration.Sections;
using DeviceConfiguration.Sections;
using ELRITOR.Dialogs;
using ELRITOR.Model;
using ELRITOR.Model.HibiscusModels;
using ModbusLib;
using Tumbleweed.Controls;
using Tumbleweed.Models;

namespace ELRITOR.ModelView.ElritorViewModels
{
    public class FlexibleLogicModelView : Notifier
    {

        #region Class Variables
        /// <summary>
        /// Every access calls DeviceModel.GetInstans(), and the shortcut properties below read
        /// through it each time, so they return whatever objects the model holds at the moment of
        /// the call rather than copies taken at construction.
        /// </summary>
        public DeviceModel model => DeviceModel.GetInstans();

        public FLByteCode FLByteCode => model.FLByteCode;
        public FLDiagram FLDiagram => model.FLDiagram;
        public DInpExt DInpExt1 => model.DInpExt1;
        public AInpExt AInpExt1 => model.AInpExt1;
        public ModbusCli ModbusCli => model.ModbusCli;
        public Iec101Cli Iec101Cli => model.Iec101Cli;
        public SerialLines SerialLines => model.SerialLines;

        public Logger Logger { get; set; } = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Project handed to the editor: InitFlexibleLogic creates it with empty signal lists and
        /// RefreshFlexibleLogicSignals fills it. RefreshFlexibleLogicSignals dereferences it, so
        /// InitFlexibleLogic must have succeeded first.
        /// </summary>
        private Project project;

        /// <summary>
        /// Per-instance starting page, unlike ExpansionModuleModelView, whose selected page is
        /// static; setting SelectedPage raises PropertyChanged so a bound view can switch pages.
        /// </summary>
        private string selectedPage = "Сигналы";

        public string SelectedPage
        {
            get => selectedPage;
            set { selectedPage = value; NotifyPropertyChanged(nameof(SelectedPage)); }
        }

        #endregion


        public FlexibleLogicModelView()
        {
            // The project is built before the handlers are attached, so the editor already holds
            // the stored logic when the first model event arrives.
            InitFlexibleLogic();



            // The three handlers cover export (editor to model), algorithm state (device bytecode
            // to editor) and config parse (model to editor).
            model.PrepareToExportConfig += Model_PrepareToExportConfig;
            model.AlgorithmStateChanged += Model_AlgorithmStateChanged;
            model.ParseConfigComplete += Model_ParseConfigComplete;
        }

        /// <summary>
        /// Runs after the model has parsed a configuration. The project is rebuilt from the new
        /// bytecode, diagram and signal sources, and FLByteCode is announced again for bindings.
        /// </summary>
        private void Model_ParseConfigComplete()
        {
            InitFlexibleLogic();
            NotifyPropertyChanged(nameof(FLByteCode));
        }

        /// <summary>
        /// Reads the running bytecode back from the device and passes it to the editor with a local
        /// timestamp. Nothing is sent when the model is offline, when the read fails or yields
        /// null, or when the file is empty. Every exception is logged at Debug level and swallowed,
        /// so the handler never throws back to the code raising the event.
        /// </summary>
        private void Model_AlgorithmStateChanged()
        {
            try
            {
                AlgorithmState algorithmState = new AlgorithmState();
                algorithmState.Timestamp = DateTime.Now;
                Logger.Debug("ГАРА Обновление байт-кода начато");
                // The timestamp and the start message come before this check, so an offline call
                // still logs the start but does not touch the device.
                if (model.IsOffline) return;
                byte[] bytecode;
                // ReadFile fills bytecode through the out parameter; both the null check and the
                // NO_ERROR result must pass before the data is used.
                MB_ErrorCodes result = model.MMHibiscus.Func0x41.ReadFile("/PRJ/flex_logic.bin", out bytecode, null, null);
                if (bytecode != null && result == MB_ErrorCodes.NO_ERROR)
                {
                    algorithmState.BytecodeData = bytecode;
                    Logger.Debug("ГАРА Обновление байт-кода завершено");
                    // A zero-length file is logged as completed but is not passed to the editor.
                    if (algorithmState.BytecodeData.Length > 0)
                    {
                        ProjectEditorPage.Editor.UpdateAlgorithmState(algorithmState);
                    }
                }
                else
                {
                    Logger.Debug($"ГАРА Обновление байт-кода завершено c ошибкой - {result}   bytecode - {bytecode} ");
                }
            }
            catch (Exception e)
            {
                Logger.Debug($"ГАРА Обновление байт-кода ошибка {e} - {e.Message}");
            }
        }

        /// <summary>
        /// Called before a config export. With isNeedValidate false, it only offers to save unsaved
        /// changes, saving with compiler errors ignored, and the returned error text is not
        /// checked. With true, it saves without ignoring errors and calls SetErrorByPrepareToExport
        /// on any error. If the user declines to save, the project is rebuilt from the model
        /// instead, so the editor returns to the stored logic.
        /// </summary>
        public void Model_PrepareToExportConfig(bool isNeedValidate)
        {
            if (isNeedValidate == false)
            {
                if (ProjectEditorPage.Editor.HasUnsavedChanges)
                {
                    if (ErrorModalDialog.ShowYesNoMessage("В гибкой логике остались несохраненные изменения.\nСохранить?", "Да", "Нет"))
                    {
                        SaveFLProject(true);
                    }
                }
            }
            else
            {
                if (ProjectEditorPage.Editor.HasUnsavedChanges)
                {
                    if (ErrorModalDialog.ShowYesNoMessage("В гибкой логике остались несохраненные изменения.\nСохранить?", "Да", "Нет"))
                    {
                        string error = SaveFLProject(false);
                        if (!string.IsNullOrEmpty(error))
                        {
                            // The failure is shown and flagged on the model, and the return skips
                            // every later step of the handler.
                            ErrorModalDialog.ShowErrorMessage("Не удалось сохранить гибкую логику\nОшибка:\n " + error + "\n");
                            model.SetErrorByPrepareToExport();
                            return;
                        }
                    }
                    else
                    {
                        InitFlexibleLogic();
                        return;
                    }
                }
                else
                {
                    // With no unsaved changes the project is still saved, so compiler errors in
                    // the current logic are found and flagged before export.
                    string error = SaveFLProject(false);
                    if (!string.IsNullOrEmpty(error))
                    {
                        ErrorModalDialog.ShowErrorMessage("В гибкой логике присутствуют ошибки\nОшибка:\n " + error + "\n");
                        model.SetErrorByPrepareToExport();
                    }
                }
            }
        }

        /// <summary>
        /// Copies the editor's project into the model: bytecode and diagram first, then the output
        /// and remote-control signal lists rebuilt from the project. Returns an empty string on
        /// success, and on failure logs the exception and returns its message. Bytecode and diagram
        /// assigned before a failure keep their new values.
        /// </summary>
        public string SaveFLProject(bool ignoreCompilerErrors)
        {
            try
            {
                // This local project comes from the editor and hides the field of the same name;
                // ignoreCompilerErrors is passed straight to the editor.
                Project project = ProjectEditorPage.Editor.PrepareProjectForSaving(ignoreCompilerErrors);
                FLByteCode.BytecodeData = project.Bytecode;
                FLDiagram.DiagramData = project.Diagram;

                List<AnalogOutputSignalProperties> tmp_analogOutputSignalProps = new List<AnalogOutputSignalProperties>();
                List<DiscreteOutputSignalProperties> tmp_discreteOutputSignalProps =
                    new List<DiscreteOutputSignalProperties>();
                List<TeleControlInputSignalProperties> tmp_teleControlInputSignalProps =
                    new List<TeleControlInputSignalProperties>();

                if (project.AlgorithmAnalogOutputSignals.Count > 0)
                {
                    foreach (var signal in project.AlgorithmAnalogOutputSignals)
                    {
                        // Bits 12 to 15 of the editor ID are cleared and then bit 15 is set, and
                        // OutputOrder is the upper 16 bits plus one. For ID 0x00021003, Id is
                        // 0x00020003 | 0x8000 = 0x00028003 and OutputOrder is 2 + 1 = 3.
                        tmp_analogOutputSignalProps.Add(new AnalogOutputSignalProperties()
                        {
                            Name = signal.Name,
                            Id = signal.ID & 0xFFFF0FFF | 0x00008000,
                            OutputOrder = (ushort)((signal.ID >> 16) + 1),
                        });
                    }
                }

                if (project.AlgorithmBinaryOutputSignals.Count > 0)
                {
                    foreach (var signal in project.AlgorithmBinaryOutputSignals)
                    {
                        // Same ID and order mapping as the analog outputs above.
                        tmp_discreteOutputSignalProps.Add(new DiscreteOutputSignalProperties()
                        {
                            Name = signal.Name,
                            Id = signal.ID & 0xFFFF0FFF | 0x00008000,
                            OutputOrder = (ushort)((signal.ID >> 16) + 1),
                        });
                    }
                }

                // A null command list is treated as empty.
                if (project.RemoteControlCommands != null && project.RemoteControlCommands.Count > 0)
                {
                    foreach (var signal in project.RemoteControlCommands)
                    {
                        TeleControlInputSignalProperties tmpRemoteControlCommand;
                        // The low byte picks the concrete type: 0x02 bool, 0x03 int, 0x04 float.
                        // Any other value reaches continue, which moves on to the next command, so
                        // that command is left out of TeleControlInputSignalProps.
                        switch (GetSignalZZ(signal.ID))
                        {
                            case 0x02:
                                tmpRemoteControlCommand = new TeleControlBoolOutputSignalProperties();
                                break;
                            case 0x03:
                                tmpRemoteControlCommand = new TeleControlIntOutputSignalProperties();
                                break;
                            case 0x04:
                                tmpRemoteControlCommand = new TeleControlFloatOutputSignalProperties();
                                break;
                            default:
                                continue;
                        }

                        tmpRemoteControlCommand.Name = signal.Name;
                        // Same mapping as the outputs. For ID 0x00011003 this gives Id 0x00018003
                        // and OutputOrder 2.
                        tmpRemoteControlCommand.Id = signal.ID & 0xFFFF0FFF | 0x00008000;
                        tmpRemoteControlCommand.OutputOrder = (ushort)((signal.ID >> 16) + 1);

                        tmp_teleControlInputSignalProps.Add(tmpRemoteControlCommand);
                    }
                }

                // Each list is sorted by OutputOrder before it is stored. OrderBy is stable, so
                // entries with the same order keep the editor's order. New collections replace the
                // old ones rather than being updated in place.
                FLByteCode.AnalogOutputSignalProps =
                    new ObservableCollection<AnalogOutputSignalProperties>(tmp_analogOutputSignalProps.OrderBy(r => r.OutputOrder));
                FLByteCode.DiscreteOutputSignalProps =
                    new ObservableCollection<DiscreteOutputSignalProperties>(tmp_discreteOutputSignalProps.OrderBy(r => r.OutputOrder));
                FLByteCode.TeleControlInputSignalProps =
                    new ObservableCollection<TeleControlInputSignalProperties>(tmp_teleControlInputSignalProps.OrderBy(r => r.OutputOrder));

                // UpdateData runs only after all three lists are set, and the notification follows
                // it so bindings see the finished data.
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
        /// Stored on the model rather than here, so every view model reading the model sees the
        /// same editor page; InitFlexibleLogic creates it only when none exists yet.
        /// </summary>
        public Tumbleweed.Controls.ProjectEditorPage ProjectEditorPage
        {
            get => model.ProjectEditorPage;
            set => model.ProjectEditorPage = value;
        }

        /// <summary>
        /// Rebuilds the project field from the model's current bytecode, diagram and header, then
        /// fills it and opens it through RefreshFlexibleLogicSignals. Any exception, including one
        /// from RefreshFlexibleLogicSignals, is logged at Debug level and swallowed, so the editor
        /// may keep showing the previous project.
        /// </summary>
        public void InitFlexibleLogic()
        {
            try
            {
                if (ProjectEditorPage == null)
                {
                    ProjectEditorPage = new Tumbleweed.Controls.ProjectEditorPage();
                }

                // The device name sent to the editor depends only on App.UseTestTheme.
                var deviceName = App.UseTestTheme ? "i-Link_USPD" : "ELRITOR_USPD";
                // The three signal lists start empty and are filled by
                // RefreshFlexibleLogicSignals; the element limit of 3000 is passed to the editor
                // as it is.
                project = new Project()
                {
                    DeviceName = deviceName,
                    ProjectName = model.config.Header.ProjectName,
                    Bytecode = FLByteCode.BytecodeData,
                    Diagram = FLDiagram.DiagramData,
                    DeviceBinaryInputSignals = new List<Project.DeviceBinaryInputSignal>(),
                    DeviceAnalogInputSignals = new List<Project.DeviceAnalogInputSignal>(),
                    RemoteControlSignals = new List<Project.RemoteControlSignal>(),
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
        /// Low eight bits of a signal ID; for 0x00030213 it returns 0x13, which is 19.
        /// </summary>
        private static byte GetSignalZZ(uint id) => (byte)(id & 0xFF);

        /// <summary>
        /// Maps a Modbus control card element to an editor signal by the low byte of its
        /// identifier. 19 gives boolean, 21 to 23 give integer only for a register command with
        /// CodeDataType 3, and 24 gives float. Any other case returns null, and the caller skips
        /// the element.
        /// </summary>
        private static Project.RemoteControlSignal CreateRemoteControlSignalFromModbusTu(TUElement tUElement, string name)
        {
            Project.RemoteControlSignal controlSignal;
            switch (GetSignalZZ(tUElement.SignalIdentifiers))
            {
                case 19:
                    controlSignal = new Project.BooleanRemoteControlSignal();
                    break;
                case 21:
                case 22:
                case 23:
                    if (tUElement.IsRegisterCommand == false || tUElement.CodeDataType != 3)
                    {
                        return null;
                    }
                    controlSignal = new Project.IntegerRemoteControlSignal();
                    break;
                case 24:
                    controlSignal = new Project.FloatRemoteControlSignal();
                    break;
                default:
                    return null;
            }


            // Only bits 12 to 15 are cleared here; the 0x8000 bit added in SaveFLProject is not
            // set. For 0x0000A113 the ID becomes 0x00000113.
            controlSignal.ID = tUElement.SignalIdentifiers & 0xFFFF0FFF;
            controlSignal.Name = name;

            return controlSignal;
        }

        /// <summary>
        /// IEC 101 variant keyed on AsduCommandType instead of the ID. 0 gives boolean, 1 or 6
        /// integer, and 5 float; anything else returns null so the caller skips it. The ID gets the
        /// same clearing of bits 12 to 15.
        /// </summary>
        private static Project.RemoteControlSignal CreateRemoteControlSignalFromIec101Tu(ElementTUData tuElement, string name)
        {
            Project.RemoteControlSignal controlSignal;
            switch (tuElement.AsduCommandType)
            {
                case 0:
                    controlSignal = new Project.BooleanRemoteControlSignal();
                    break;
                case 1:
                case 6:
                    controlSignal = new Project.IntegerRemoteControlSignal();
                    break;
                case 5:
                    controlSignal = new Project.FloatRemoteControlSignal();
                    break;
                default:
                    return null;
            }

            controlSignal.ID = tuElement.SignalId & 0xFFFF0FFF;
            controlSignal.Name = name;

            return controlSignal;
        }

        /// <summary>
        /// Rebuilds all three signal lists of the project and opens it in the editor. The lists are
        /// cleared first, so repeated calls do not duplicate entries. Signals are added in a fixed
        /// order: system signals, expansion module, Modbus clients, then IEC 101 clients, and the
        /// editor receives them in that order. Needs the project field set by InitFlexibleLogic.
        /// </summary>
        public void RefreshFlexibleLogicSignals()
        {
            project.DeviceBinaryInputSignals.Clear();
            project.DeviceAnalogInputSignals.Clear();
            project.RemoteControlSignals.Clear();

            // System signals are always offered as used binary inputs, named with a fixed prefix
            // followed by @ and the signal name.
            foreach (var signal in model.FCandCModel.DeviceSystemSignals)
            {
                var deviceBinaryInputSignals = new Project.DeviceBinaryInputSignal()
                {
                    Number = signal.Number,
                    ID = signal.Id & 0xFFFF0FFF,
                    IsUsed = true,
                    Name = "Системные сигналы @" + signal.Name,
                };
                project.DeviceBinaryInputSignals.Add(deviceBinaryInputSignals);
            }

            // Expansion module inputs are listed only when DevInfo.ExtModule is above zero; their
            // IsUsed flag is true only when the stored value equals 1.
            if (model.DevInfo.ExtModule > 0)
            {
                foreach (var dInp in DInpExt1.DInputs)
                {
                    var deviceBinaryInputSignals = new Project.DeviceBinaryInputSignal()
                    {
                        Number = dInp.Number,
                        ID = dInp.Id & 0xFFFF0FFF,
                        IsUsed = dInp.IsUsed == 1,
                        Name = "Модуль расширения @" + dInp.Name,
                    };
                    project.DeviceBinaryInputSignals.Add(deviceBinaryInputSignals);
                }

                foreach (var aInp in AInpExt1.AInputs)
                {
                    var deviceAnalogInputSignal = new Project.DeviceAnalogInputSignal()
                    {
                        Number = aInp.Number,
                        ID = aInp.Id & 0xFFFF0FFF,
                        IsUsed = aInp.IsUsed == 1,
                        Name = "Модуль расширения @" + aInp.Name
                    };
                    project.DeviceAnalogInputSignals.Add(deviceAnalogInputSignal);
                }
            }

            foreach (var clientModbus in ModbusCli.ClientModbusList)
            {
                // The serial line is found by matching its InstanceNumber to the client's
                // identifier, and the first match wins.
                var serialLinesConfig = SerialLines.SerialLineConfigs.FirstOrDefault(r =>
                    r.InstanceNumber == clientModbus.CommonSettingsClient.ClientIdentifier);
                if (serialLinesConfig == null)
                {
                    // A Modbus client with no matching serial line is skipped and its
                    // configuration is left as it is.
                    continue;
                }
                foreach (DeviceClient deviceClient in clientModbus.DeviceClientList)
                {
                    foreach (ICardDataElement cardDataElement in deviceClient.CardData.ElementCardDataList)
                    {
                        // Each card element is checked against every kind in turn. TS and TI
                        // elements add one signal per tele element, TS2 adds one analog signal for
                        // the whole element, and TU adds a remote-control signal when it maps to a
                        // supported type.
                        if (cardDataElement is TSElement tsElement)
                        {
                            foreach (TeleElementSignal tele in tsElement.TeleElements)
                            {
                                // The name joins the line number, protocol, device name and
                                // address, with the address also shown as at least two hex digits,
                                // for example 10 (0x0A), then @ and the element's names and
                                // address.
                                var deviceBinaryInputSignals = new Project.DeviceBinaryInputSignal()
                                {
                                    Number = tele.Number,
                                    ID = tele.SignalIdentifier & 0xFFFF0FFF,
                                    IsUsed = true,
                                    Name = $"{serialLinesConfig.InstanceNumber} {serialLinesConfig.ProtocolStringShort} {deviceClient.SettingsDevice.DeviceName} {deviceClient.SettingsDevice.DeviceAddress} (0x{deviceClient.SettingsDevice.DeviceAddress:X2})@{tele.IdentifiersName} {tele.Address}",
                                };
                                project.DeviceBinaryInputSignals.Add(deviceBinaryInputSignals);
                            }
                        }

                        if (cardDataElement is TIElement tiElement)
                        {
                            foreach (var tele in tiElement.TeleElements)
                            {
                                // Analog names also repeat the register address in hex, padded to
                                // at least two digits.
                                var deviceAnalogInputSignal = new Project.DeviceAnalogInputSignal()
                                {
                                    Number = tele.Number,
                                    ID = tele.SignalIdentifier & 0xFFFF0FFF,
                                    IsUsed = true,
                                    Name = $"{serialLinesConfig.InstanceNumber} {serialLinesConfig.ProtocolStringShort} {deviceClient.SettingsDevice.DeviceName} {deviceClient.SettingsDevice.DeviceAddress} (0x{deviceClient.SettingsDevice.DeviceAddress:X2})@{tele.IdentifiersName} {tele.Address} (0x{tele.Address:X2})",
                                };
                                project.DeviceAnalogInputSignals.Add(deviceAnalogInputSignal);
                            }
                        }

                        if (cardDataElement is TS2Element ts2Element)
                        {
                            // Number keeps only the upper 16 bits, and ID clears bits 12 to 15.
                            // For 0x0005A117, Number is 0x00050000 and ID is 0x00050117.
                            var deviceAnalogInputSignal = new Project.DeviceAnalogInputSignal()
                            {
                                Number = ts2Element.SignalIdentifiers & 0xFFFF0000,
                                ID = ts2Element.SignalIdentifiers & 0xFFFF0FFF,
                                IsUsed = true,
                                Name =
                                    $"{serialLinesConfig.InstanceNumber} {serialLinesConfig.ProtocolStringShort} {deviceClient.SettingsDevice.DeviceName} {deviceClient.SettingsDevice.DeviceAddress} (0x{deviceClient.SettingsDevice.DeviceAddress:X2})@{ts2Element.IdentifiersNames} {ts2Element.Address0} : {ts2Element.Address1}",
                            };
                            project.DeviceAnalogInputSignals.Add(deviceAnalogInputSignal);
                        }

                        if (cardDataElement is TUElement tuElement)
                        {
                            // Elements for which the factory returns null, such as unsupported
                            // identifiers, are not added.
                            var remoteControlSignal = CreateRemoteControlSignalFromModbusTu(tuElement,
                                $"{serialLinesConfig.InstanceNumber} {serialLinesConfig.ProtocolStringShort} {deviceClient.SettingsDevice.DeviceName} {deviceClient.SettingsDevice.DeviceAddress} (0x{deviceClient.SettingsDevice.DeviceAddress:X2})@{tuElement.IdentifiersNames} {tuElement.StartAddress}");
                            if (remoteControlSignal != null)
                            {
                                project.RemoteControlSignals.Add(remoteControlSignal);
                            }
                        }

                    }
                }

            }

            // Same pattern for IEC 101 clients, with the line matched on ClientNumber and no TS2
            // kind.
            foreach (var clientModbus in Iec101Cli.ClientIec101s)
            {
                var serialLinesConfig = SerialLines.SerialLineConfigs.FirstOrDefault(r =>
                    r.InstanceNumber == clientModbus.CommonSettingsClient101.ClientNumber);
                // An IEC 101 client with no serial line is skipped and its configuration is left
                // as it is, as in the Modbus case above.
                if (serialLinesConfig == null)
                {
                    continue;
                }

                foreach (var device in clientModbus.DeviceClients)
                {
                    foreach (var cardDataElement in device.CardDataElements)
                    {
                        if (cardDataElement is ElementTSData tsElementData)
                        {
                            foreach (var tele in tsElementData.TeleElements)
                            {
                                var deviceBinaryInputSignals = new Project.DeviceBinaryInputSignal()
                                {
                                    Number = tele.Number,
                                    ID = tele.SignalIdentifier & 0xFFFF0FFF,
                                    IsUsed = true,
                                    Name = $"{serialLinesConfig.InstanceNumber} {serialLinesConfig.ProtocolStringShort} {device.DeviceSettings101.DeviceName} {device.DeviceSettings101.DeviceAddress} (0x{device.DeviceSettings101.DeviceAddress:X2})@{tele.IdentifiersName} {tele.Address}",
                                };
                                project.DeviceBinaryInputSignals.Add(deviceBinaryInputSignals);
                            }
                        }

                        if (cardDataElement is ElementTIData tiElement)
                        {
                            foreach (var tele in tiElement.TeleElements)
                            {
                                var deviceAnalogInputSignal = new Project.DeviceAnalogInputSignal()
                                {
                                    Number = tele.Number,
                                    ID = tele.SignalIdentifier & 0xFFFF0FFF,
                                    IsUsed = true,
                                    Name = $"{serialLinesConfig.InstanceNumber} {serialLinesConfig.ProtocolStringShort} {device.DeviceSettings101.DeviceName} {device.DeviceSettings101.DeviceAddress} (0x{device.DeviceSettings101.DeviceAddress:X2})@{tele.IdentifiersName} {tele.Address}",
                                };
                                project.DeviceAnalogInputSignals.Add(deviceAnalogInputSignal);
                            }
                        }

                        // IEC 101 control elements are named from the element's own Name and
                        // Address.
                        if (cardDataElement is ElementTUData tuElement)
                        {
                            var remoteControlSignal = CreateRemoteControlSignalFromIec101Tu(tuElement,
                                $"{serialLinesConfig.InstanceNumber} {serialLinesConfig.ProtocolStringShort} {device.DeviceSettings101.DeviceName} {device.DeviceSettings101.DeviceAddress} (0x{device.DeviceSettings101.DeviceAddress:X2})@{tuElement.Name} {tuElement.Address}");
                            if (remoteControlSignal != null)
                            {
                                project.RemoteControlSignals.Add(remoteControlSignal);
                            }
                        }
                    }
                }
            }

            // The project is opened only after all lists are filled, so the editor receives the
            // complete signal set in one call.
            ProjectEditorPage.Editor.OpenProject(project);
        }
    }
}
