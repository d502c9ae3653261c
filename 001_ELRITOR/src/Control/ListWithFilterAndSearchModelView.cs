/*
 * Builds the list of selectable signals from whichever device model reports active, and narrows it
 * by name text and signal origin. InitModel fills CardDataElements once and subscribes to the
 * active model's NeedToUpdateLists event. That handler clears both collections, rebuilds through
 * BuildList and reapplies the filter. BuildList picks a gatherer from TypeSignals: with the DIN
 * model active it reads DIN sections; otherwise it walks the Modbus and IEC 101 client
 * configurations plus the flexible-logic and extension sections of the Hibiscus model.
 * FilteredCardDataElements is recomputed from CardDataElements whenever FilterText or PickedFilter
 * changes.
 */
using ELRITOR.Model;
using ELRITOR.Model.ElritorDIN_Models;
using ELRITOR.Model.HibiscusModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ELRITOR.Control
{
    /// <summary>
    /// ModelView for the ListWithFilterAndSearch control
    /// </summary>
    public class ListWithFilterAndSearchModelView: Notifier
    {
        /// <summary>
        /// Backing field for SelectedCardDataElementInfo, the item the control reports as selected.
        /// </summary>
        private CardDataElementsInfo cardDataElementsInfo;
        
        /// <summary>
        /// Fetched through GetInstans on every access rather than stored, so this getter and the
        /// section properties below read whatever instance the Hibiscus model class returns at that
        /// moment.
        /// </summary>
        public Model.HibiscusModels.DeviceModel model
        {
            get { return Model.HibiscusModels.DeviceModel.GetInstans(); }
        }

        /// <summary>
        /// DIN counterpart: the DIN gatherers read only from this model, while the section
        /// properties below all read from the Hibiscus model.
        /// </summary>
        public Model.ElritorDIN_Models.DeviceModel DinModel
        {
            get { return Model.ElritorDIN_Models.DeviceModel.GetInstans(); }
        }
        
        /// <summary>
        /// Signal kind requested by the control, copied in on Loaded before InitModel and used as
        /// the switch key by BuildList and BuildListDin. Unlisted, null or empty values fall to the
        /// default discrete-signal lists.
        /// </summary>
        public string TypeSignals { get; set; }

        /// <summary>
        /// Pass-throughs to Hibiscus configuration sections used by the non-DIN gatherers; the
        /// extension properties map to DInpExt1, DOutExt1, AInpExt1 and AOutExt1.
        /// </summary>
        public Configuration.Sections.ModbusCli ModbusCli
        {
            get { return model.ModbusCli; }
        }

        public Configuration.Sections.Iec101Cli Iec101Cli
        {
            get { return model.Iec101Cli; }
        }

        public Configuration.Sections.FLByteCode FLByteCode
        {
            get { return model.FLByteCode; }
        }

        public DeviceConfiguration.Sections.DInpExt DInpExt
        {
            get { return model.DInpExt1; }
        }

        public DeviceConfiguration.Sections.DOutExt DOutExt
        {
            get { return model.DOutExt1; }
        }

        public DeviceConfiguration.Sections.AInpExt AInpExt
        {
            get { return model.AInpExt1; }
        }

        public DeviceConfiguration.Sections.AOutExt AOutExt
        {
            get { return model.AOutExt1; }
        }

        public CardDataElementsInfo SelectedCardDataElementInfo
        {
            get { return cardDataElementsInfo; }
            set
            {
                // The notification below is raised on every assignment, even when the reference is
                // unchanged, so re-setting the same item still refreshes bindings.
                if (cardDataElementsInfo != value)
                {
                    cardDataElementsInfo = value;
                }

                NotifyPropertyChanged("SelectedCardDataElementInfo");
            }
        }

        private string _filterText;
        public string FilterText
        {
            get { return _filterText; }
            // Every assignment, including an identical one, notifies and reruns ApplyFilter.
            set
            {
                _filterText = value;
                NotifyPropertyChanged("FilterText");
                ApplyFilter();
            }
        }
        
        /// <summary>
        /// Predicate form of the name test that ApplyFilter also applies. Objects that are not
        /// CardDataElementsInfo are rejected, and a null or empty FilterText accepts everything.
        /// Otherwise Name must contain the text, ignoring case. For example, FilterText "valve"
        /// accepts the name "Main VALVE 2".
        /// </summary>
        private bool FilterCardDataElements(object obj)
        {
            if (!(obj is CardDataElementsInfo cardDataElement)) 
                return false;
            return string.IsNullOrEmpty(FilterText) || 
                cardDataElement.Name.IndexOf(FilterText, StringComparison.InvariantCultureIgnoreCase) >= 0;
        }

        /// <summary>
        /// List of card data elements (notice that not all the listed properties are shown in the control)
        /// </summary>
        public ObservableCollection<CardDataElementsInfo> CardDataElements { get; set; } = 
            new ObservableCollection<CardDataElementsInfo>();
        /// <summary>
        /// Filtered view of CardDataElements. ApplyFilter clears and refills this same instance
        /// instead of replacing it, so anything bound to it keeps receiving collection-change
        /// notifications.
        /// </summary>
        public ObservableCollection<CardDataElementsInfo> FilteredCardDataElements { get; set; } = 
            new ObservableCollection<CardDataElementsInfo>();

        public ListWithFilterAndSearchModelView()
        {
        }

        /// <summary>
        /// Builds the lists first, so they are filled even when no model reports active, and only
        /// then subscribes to the active model's refresh event. The DIN model is checked first and
        /// wins when both report active. Each call adds another subscription, which is why the
        /// control calls this only once.
        /// </summary>
        public void InitModel()
        {
            Model_NeedToUpdateLists();
            if (Model.ElritorDIN_Models.DeviceModel.GetActive())
            {
                DinModel.NeedToUpdateLists += Model_NeedToUpdateLists;
            }
            else if (Model.HibiscusModels.DeviceModel.GetActive())
            {
                model.NeedToUpdateLists += Model_NeedToUpdateLists;
            }
            // A null property name is the INotifyPropertyChanged convention for "all properties",
            // so every binding rereads after the initial build.
            NotifyPropertyChanged(null);
        }

        /// <summary>
        /// Refresh handler: both collections are emptied first because the gatherers only append.
        /// The filter runs last, so the visible list reflects the new items under the current
        /// FilterText and PickedFilter.
        /// </summary>
        private void Model_NeedToUpdateLists()
        {
            this.CardDataElements.Clear();
            this.FilteredCardDataElements.Clear();
            BuildList();
            ApplyFilter();
        }

        /// <summary>
        /// Routes to one gatherer per TypeSignals value, and with the DIN model active the Hibiscus
        /// path is never taken. Example: "TISignalINT64" calls GetListTIFromDevices(5), which
        /// collects only Modbus TI elements with data type code 5, because the IEC, flexible-logic
        /// and extension branches there run only for code 6.
        /// </summary>
        public void BuildList()
        {
            if (Model.ElritorDIN_Models.DeviceModel.GetActive())
            {
                BuildListDin();
                return;
            }
            switch (this.TypeSignals)
            {
#region список сигналов для кнапки "Список телесигналов"
                case "TS2Signal":
                    GetListTS2FromDevices();
                    break;
                case "TISignalFloat":
                    GetListTIFromDevices(6);
                    break;
                case "TISignalINT64":
                    GetListTIFromDevices(5);
                    break;
#endregion
#region список сигналов для кнапки "Выбор команды ТУ"
                case "TUSignal":
                    GetListTUFromDevices();
                    break;
                case "TUSignal101DC":
                    GetListTU101DCFromDevices();
                    break;
#endregion
                // Covers the empty string the control's TypeSignals property starts with, as well
                // as any unlisted value.
                default:
                    GetListCardDataFromDevices();
                    break;
            }
        }

        private void BuildListDin()
        {
            switch (this.TypeSignals)
            {
#region Список сигналов для гибкой логики
                case "TISignalFloat":
                    GetListTIFromDin();
                    break;
#endregion
                // Both command kinds share one DIN list, so on DIN the distinction by
                // AsduCommandType made on the Hibiscus path does not apply.
                case "TUSignal":
                case "TUSignal101DC":
                    GetListTUFromDin();
                    break;
                // These two kinds have no DIN source, so the list stays empty after the clear.
                case "TS2Signal":
                case "TISignalINT64":
                    break; 
                default:
                    GetListCardDataFromDin();
                    break;
            }
        }

        /// <summary>
        /// Discrete list for DIN, built in this order: flexible-logic discrete outputs, extension
        /// digital inputs, then extension digital outputs. Each source is skipped when its section
        /// or list is null. Extension entries take their Protocol text from
        /// GetModuleNameBySignalId.
        /// </summary>
        private void GetListCardDataFromDin()
        {
            var din = DinModel;

            var fl = din.FLByteCode;
            // Flexible-logic outputs are added here without the ExtModule check the Hibiscus
            // extension gatherers use.
            if (fl?.DiscreteOutputSignalProps != null)
            {
                foreach (var signalProperty in fl.DiscreteOutputSignalProps)
                {
                    this.CardDataElements.Add(new TeleSignalFliexible_DO
                    {
                        NameDevice = "FLDO",
                        Protocol = "Гибкая логика",
                        SignalIdentifier = signalProperty.Id,
                        CardDataElement = CardDataElementEnum.TS,
                        TypeSignalOrigin = TypeSignalOrigin.FliexibleLogic,
                        NameCardElement = signalProperty.Name,
                        DiscreteOutputSignalProperties = signalProperty
                    });
                }
            }

            if (din.DInpExt?.DInputs != null)
            {
                foreach (var signalProperty in din.DInpExt.DInputs)
                {
                    this.CardDataElements.Add(new TeleSignalExtensionDI
                    {
                        NameDevice = "DI",
                        Protocol = din.GetModuleNameBySignalId(signalProperty.Id),
                        SignalIdentifier = signalProperty.Id,
                        CardDataElement = CardDataElementEnum.TS,
                        TypeSignalOrigin = TypeSignalOrigin.ExtModule,
                        NameCardElement = signalProperty.Name, 
                        DInput = signalProperty
                    });
                }
            }

            // Digital outputs use SelfId rather than Id, both as the identifier and for the
            // module-name lookup.
            if (din.DOutExt?.DOutputs != null)
            {
                foreach (var signalProperty in din.DOutExt.DOutputs)
                {
                    this.CardDataElements.Add(new TeleSignalExtensionDO
                    {
                        NameDevice = "DO",
                        Protocol = din.GetModuleNameBySignalId(signalProperty.SelfId),
                        SignalIdentifier = signalProperty.SelfId,
                        CardDataElement = CardDataElementEnum.TS,
                        TypeSignalOrigin = TypeSignalOrigin.ExtModule,
                        NameCardElement = signalProperty.Name,
                        DOutput = signalProperty
                    });
                }
            }
        }

        /// <summary>
        /// Analog list for DIN: flexible-logic analog outputs, extension analog inputs, then
        /// extension analog outputs keyed by SelfId. Each source has the same null guards as the
        /// discrete list.
        /// </summary>
        private void GetListTIFromDin()
        {
            var din = DinModel;
            var fl = din.FLByteCode;
            if (fl?.AnalogOutputSignalProps != null)
            {
                foreach (var signalProperty in fl.AnalogOutputSignalProps)
                {
                    this.CardDataElements.Add(new TeleSignalFliexible_AO
                    {
                        NameDevice = "FLAO",
                        Protocol = "Гибкая логика",
                        SignalIdentifier = signalProperty.Id,
                        CardDataElement = CardDataElementEnum.TI,
                        TypeSignalOrigin = TypeSignalOrigin.FliexibleLogic,
                        NameCardElement = signalProperty.Name,
                        AnalogOutputSignalProperties = signalProperty
                    });
                }
            }

            if (din.AInpExt?.AInputs != null)
            {
                foreach (var signalProperty in din.AInpExt.AInputs)
                {
                    this.CardDataElements.Add(new TeleSignalExtension_AI
                    {
                        NameDevice = "AI",
                        Protocol = din.GetModuleNameBySignalId(signalProperty.Id),
                        SignalIdentifier = signalProperty.Id,
                        CardDataElement = CardDataElementEnum.TI,
                        TypeSignalOrigin = TypeSignalOrigin.ExtModule,
                        NameCardElement = signalProperty.Name,
                        AInput = signalProperty
                    });
                }
            }

            if (din.AOutExt?.AOutputs != null)
            {
                foreach (var signalProperty in din.AOutExt.AOutputs)
                {
                    this.CardDataElements.Add(new TeleSignalExtension_AO
                    {
                        NameDevice = "AO",
                        Protocol = din.GetModuleNameBySignalId(signalProperty.SelfId),
                        SignalIdentifier = signalProperty.SelfId,
                        CardDataElement = CardDataElementEnum.TI,
                        TypeSignalOrigin = TypeSignalOrigin.ExtModule,
                        NameCardElement = signalProperty.Name,
                        AOutput = signalProperty
                    });
                }
            }
        }

        /// <summary>
        /// Command list for DIN: extension TC inputs first, then GOOSE inputs appended as TU
        /// entries.
        /// </summary>
        private void GetListTUFromDin()
        {
            var din = DinModel;
            if (din.TInpExt?.TInputs != null)
            {
                foreach (var signalProperty in din.TInpExt.TInputs)
                {
                    this.CardDataElements.Add(new TeleSignalExtension_TC
                    {
                        NameDevice = "TC",
                        Protocol = din.GetModuleNameBySignalId(signalProperty.Id),
                        SignalIdentifier = signalProperty.Id,
                        CardDataElement = CardDataElementEnum.TU,
                        TypeSignalOrigin = TypeSignalOrigin.ExtModule,
                        NameCardElement = signalProperty.Name,
                        TInput = signalProperty
                    });
                }
            }
            AddGooseInputsToCardData(din, CardDataElementEnum.TU);
        }
        /// <summary>
        /// Adds one entry per GOOSE input of the DIN KiwiSection, sorted by the key GetGooseXxxx
        /// derives from the UId. OrderBy is stable, so inputs with equal keys keep their configured
        /// order. The caller chooses the CardDataElement kind, and the display name is resolved
        /// from the UId rather than read from the input.
        /// </summary>
        private void AddGooseInputsToCardData(Model.ElritorDIN_Models.DeviceModel din, CardDataElementEnum cardKind)
        {
            // A missing KiwiSection or input list simply yields no GOOSE entries.
            var ext = din.KiwiSection?.ListInputs;
            if (ext == null)
                return;
            foreach (var signalProperty in ext.OrderBy(g =>
                Configuration.Sections.KiwiSection.GetGooseXxxx(g.UId)))
            {
                this.CardDataElements.Add(new TeleSignalGoose
                {
                    NameDevice = "GOOSE",
                    Protocol = "GOOSE",
                    SignalIdentifier = signalProperty.UId,
                    CardDataElement = cardKind,
                    TypeSignalOrigin = TypeSignalOrigin.SignalsFromDevices,
                    NameCardElement = din.GetSignalNameByUid(signalProperty.UId),
                    InputExtRef = signalProperty
                });
            }
        }

        /// <summary>
        /// Modbus TS2 elements give one entry per element, using its combined SignalIdentifiers,
        /// IdentifiersNames and Address0. IEC 101 TS elements with TypeASDU 2 give one entry per
        /// tele element.
        /// </summary>
        public void GetListTS2FromDevices()
        {
            foreach (var clModbus in ModbusCli.ClientModbusList)
            {
                foreach (var device in clModbus.DeviceClientList)
                {
                    foreach (var element in device.CardData.ElementCardDataList)
                    {
                        var tsElement = element as Configuration.Sections.TS2Element;
                        if (tsElement != null)
                        {
                            this.CardDataElements.Add(new TeleSignalRTU_TS2
                            {
                                Protocol = "RTU",
                                ObjectDesc = device.SettingsDevice.ObjectName,
                                NameDevice = device.SettingsDevice.DeviceName,
                                SignalIdentifier = tsElement.SignalIdentifiers,
                                CardDataElement = CardDataElementEnum.TS,
                                TypeSignalOrigin = TypeSignalOrigin.SignalsFromDevices,
                                NameCardElement = tsElement.IdentifiersNames,
                                Address = tsElement.Address0,
                                TS2Element = tsElement
                            });
                        }
                    }
                }
            }
            // IEC 101 entries take ObjectDesc and NameDevice from DeviceSettings101 and set no
            // Protocol text.
            foreach (var cliIec101 in Iec101Cli.ClientIec101s)
            {
                foreach (var device in cliIec101.DeviceClients)
                {
                    foreach (var element in device.CardDataElements)
                    {
                        if (element is Configuration.Sections.ElementTSData tsElement && tsElement.TypeASDU == 2)
                        {
                            foreach (var signal in tsElement.TeleElements)
                            {
                                this.CardDataElements.Add(new TeleSignal101TS2
                                {
                                    ObjectDesc = device.DeviceSettings101.ObjectName,
                                    NameDevice = device.DeviceSettings101.DeviceName,
                                    SignalIdentifier = signal.SignalIdentifier,
                                    CardDataElement = CardDataElementEnum.TS,
                                    TypeSignalOrigin = TypeSignalOrigin.SignalsFromDevices,
                                    NameCardElement = signal.IdentifiersName,
                                    Address = signal.Address.ToString(),
                                    TeleElement101 = signal
                                });
                            }    
                        }            
                    }
                }
            }
        }

        /// <summary>
        /// Collects TI entries for one data type code. Modbus TI elements are matched on
        /// CodeDataType and expanded into one entry per tele element. The IEC 101, flexible-logic
        /// and extension sources are added only when codeTypeData is 6, so code 5 yields Modbus
        /// entries alone.
        /// </summary>
        public void GetListTIFromDevices(int codeTypeData)
        {
            foreach (var clModbus in ModbusCli.ClientModbusList)
            {
                foreach (var device in clModbus.DeviceClientList)
                {
                    foreach (var element in device.CardData.ElementCardDataList)
                    {
                        var tiElement = element as Configuration.Sections.TIElement;
                        if (tiElement != null && tiElement.CodeDataType == codeTypeData)
                        {
                            foreach (var signalProperty in tiElement.TeleElements)
                            {
                                // The address is shown in decimal and then as six-digit uppercase
                                // hex: address 4096 becomes "4096 (0x001000)".
                                this.CardDataElements.Add(new TeleSignalRTU_TI
                                {
                                    Protocol = "RTU",
                                    ObjectDesc = device.SettingsDevice.ObjectName,
                                    NameDevice = device.SettingsDevice.DeviceName,
                                    SignalIdentifier = signalProperty.SignalIdentifier,
                                    CardDataElement = CardDataElementEnum.TI,
                                    TypeSignalOrigin = TypeSignalOrigin.SignalsFromDevices,
                                    NameCardElement = signalProperty.IdentifiersName,
                                    Address = string.Format("{0} (0x{1:X6})", signalProperty.Address, signalProperty.Address),
                                    TIElement = signalProperty
                                });
                            }
                        }
                    }
                }
            }
            if (codeTypeData == 6)
            {
                foreach (var cliIec101 in Iec101Cli.ClientIec101s)
                {
                    foreach (var device in cliIec101.DeviceClients)
                    {
                        foreach (var element in device.CardDataElements)
                        {
                            // Inside this block codeTypeData is already 6, so the condition
                            // reduces to accepting ElementTIData with TypeASDU 4.
                            if (element is Configuration.Sections.ElementTIData tiElement &&
                                (codeTypeData != 6 || tiElement.TypeASDU == 4))
                            {
                                foreach (var signal in tiElement.TeleElements)
                                {
                                    this.CardDataElements.Add(new TeleSignalIEC_TI
                                    {
                                        Protocol = "IEC",
                                        ObjectDesc = device.DeviceSettings101.ObjectName,
                                        NameDevice = device.DeviceSettings101.DeviceName,
                                        SignalIdentifier = signal.SignalIdentifier,
                                        CardDataElement = CardDataElementEnum.TI,
                                        TypeSignalOrigin = TypeSignalOrigin.SignalsFromDevices,
                                        NameCardElement = signal.IdentifiersName,
                                        Address = string.Format("{0}", signal.Address),
                                        TIElement = signal
                                    });
                                }
                            }

                        }
                    }
                }
            }

            // Flexible-logic analog outputs are appended after all device entries, followed by
            // extension analog signals.
            if (codeTypeData == 6)
            {
                AddFlexibleLogicAnalogSignals();
                AddExtensionModuleAnalogSignals();
            }
        }

        /// <summary>
        /// Command list: each Modbus TU element becomes one entry addressed by StartAddress, then
        /// IEC 101 TU elements with AsduCommandType 0, then flexible-logic commands last. Elements
        /// with AsduCommandType 1 go to GetListTU101DCFromDevices instead.
        /// </summary>
        public void GetListTUFromDevices()
        {
            foreach (var clModbus in ModbusCli.ClientModbusList)
            {
                foreach (var device in clModbus.DeviceClientList)
                {
                    foreach (var element in device.CardData.ElementCardDataList)
                    {
                        var tuElement = element as Configuration.Sections.TUElement;
                        if (tuElement != null)
                        {
                            this.CardDataElements.Add(new TeleSignalRTU_TU
                            {
                                Protocol = "RTU",
                                ObjectDesc = device.SettingsDevice.ObjectName,
                                NameDevice = device.SettingsDevice.DeviceName,
                                SignalIdentifier = tuElement.SignalIdentifiers,
                                CardDataElement = CardDataElementEnum.TU,
                                TypeSignalOrigin = TypeSignalOrigin.SignalsFromDevices,
                                NameCardElement = tuElement.IdentifiersNames,
                                Address = string.Format("{0} (0x{1:X6})", tuElement.StartAddress, tuElement.StartAddress),
                                TUElement = tuElement
                            });
                        }
                    }
                }
            }
            // IEC addresses are formatted in decimal only, unlike the Modbus entries above.
            foreach (var cliIec101 in Iec101Cli.ClientIec101s)
            {
                foreach (var device in cliIec101.DeviceClients)
                {
                    foreach (var element in device.CardDataElements)
                    {
                        if (element is Configuration.Sections.ElementTUData tuElement && tuElement.AsduCommandType == 0)
                        {
                            this.CardDataElements.Add(new TeleSignalIEC_TU
                            {
                                Protocol = "IEC",
                                ObjectDesc = device.DeviceSettings101.ObjectName,
                                NameDevice = device.DeviceSettings101.DeviceName,
                                SignalIdentifier = tuElement.SignalId,
                                CardDataElement = CardDataElementEnum.TU,
                                TypeSignalOrigin = TypeSignalOrigin.SignalsFromDevices,
                                NameCardElement = tuElement.Name,
                                Address = string.Format("{0}", tuElement.Address),
                                TUElement = tuElement
                            });
                        }
                    }
                }
            }

            AddFlexibleLogicBoolCommands();
        }

        private void AddFlexibleLogicBoolCommands()
        {
            // With no byte-code section or no command list, nothing is added.
            if (FLByteCode?.TeleControlInputSignalProps == null)
            {
                return;
            }

            foreach (var signalProperty in FLByteCode.TeleControlInputSignalProps)
            {
                // Only the low 16 bits of Id are compared: 0x00038002 passes and 0x00038001 does
                // not. NameDevice gets ListOrder appended, so ListOrder 3 shows as FLTC3.
                if ((signalProperty.Id & 0xFFFF) == 0x8002)
                {
                    this.CardDataElements.Add(new TeleSignalFliexible_TC
                    {
                        NameDevice = string.Format("FLTC{0}", signalProperty.ListOrder),
                        Protocol = "Гибкая логика",
                        SignalIdentifier = signalProperty.Id,
                        CardDataElement = CardDataElementEnum.TU,
                        TypeSignalOrigin = TypeSignalOrigin.FliexibleLogic,
                        NameCardElement = signalProperty.Name,
                        TeleControlInputSignalProperties = signalProperty
                    });
                }
            }
        }

        /// <summary>
        /// Takes only IEC 101 TU elements with AsduCommandType 1. No Modbus, flexible-logic or
        /// extension entries are added for this kind.
        /// </summary>
        public void GetListTU101DCFromDevices()
        {
            foreach (var cliIec101 in Iec101Cli.ClientIec101s)
            {
                foreach (var device in cliIec101.DeviceClients)
                {
                    foreach (var element in device.CardDataElements)
                    {
                        if (element is Configuration.Sections.ElementTUData tuElement && tuElement.AsduCommandType == 1)
                        {
                            this.CardDataElements.Add(new TeleSignalIEC_TU
                            {
                                Protocol = "IEC",
                                ObjectDesc = device.DeviceSettings101.ObjectName,
                                NameDevice = device.DeviceSettings101.DeviceName,
                                SignalIdentifier = tuElement.SignalId,
                                CardDataElement = CardDataElementEnum.TU,
                                TypeSignalOrigin = TypeSignalOrigin.SignalsFromDevices,
                                NameCardElement = tuElement.Name,
                                Address = string.Format("{0}", tuElement.Address),
                                TUElement = tuElement
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Default discrete list, in this order: Modbus TS elements expanded per tele element, IEC
        /// 101 TS elements with TypeASDU 1, flexible-logic discrete outputs, then extension
        /// discrete signals. The unfiltered list shows them in that order.
        /// </summary>
        public void GetListCardDataFromDevices()
        {
            foreach (var clModbus in ModbusCli.ClientModbusList)
            {
                foreach (var device in clModbus.DeviceClientList)
                {
                    foreach (var element in device.CardData.ElementCardDataList)
                    {
                        var tsElement = element as Configuration.Sections.TSElement;
                        if (tsElement != null)
                        {
                            foreach (var signalProperty in tsElement.TeleElements)
                            {
                                this.CardDataElements.Add(new TeleSignalRTU
                                {
                                    ObjectDesc = device.SettingsDevice.ObjectName,
                                    NameDevice = device.SettingsDevice.DeviceName,
                                    SignalIdentifier = signalProperty.SignalIdentifier,
                                    CardDataElement = CardDataElementEnum.TS,
                                    TypeSignalOrigin = TypeSignalOrigin.SignalsFromDevices,
                                    NameCardElement = signalProperty.IdentifiersName,
                                    Address = signalProperty.Address,
                                    TeleElementSignal = signalProperty
                                });
                            }    
                        }            
                    }
                }
            }
            // Only TypeASDU 1 is taken here; TS elements with TypeASDU 2 appear in the TS2 list
            // instead.
            foreach (var cliIec101 in Iec101Cli.ClientIec101s)
            {
                foreach (var device in cliIec101.DeviceClients)
                {
                    foreach (var element in device.CardDataElements)
                    {
                        if (element is Configuration.Sections.ElementTSData tsElement && tsElement.TypeASDU == 1)
                        {
                            foreach (var signal in tsElement.TeleElements)
                            {
                                this.CardDataElements.Add(new TeleSignal101
                                {
                                    ObjectDesc = device.DeviceSettings101.ObjectName,
                                    NameDevice = device.DeviceSettings101.DeviceName,
                                    SignalIdentifier = signal.SignalIdentifier,
                                    CardDataElement = CardDataElementEnum.TS,
                                    TypeSignalOrigin = TypeSignalOrigin.SignalsFromDevices,
                                    NameCardElement = signal.IdentifiersName,
                                    Address = signal.Address.ToString(),
                                    TeleElement101 = signal
                                });
                            }
                        }
                    }
                }
            }

            AddFlexibleLogicDiscreteSignals();
            AddExtensionModuleDiscreteSignals();
        }
        
        private void AddFlexibleLogicDiscreteSignals()
        {
            if (FLByteCode?.DiscreteOutputSignalProps == null)
            {
                return;
            }
            // Every discrete output is added, with no Id mask, unlike the TC commands.
            foreach (var signalProperty in FLByteCode.DiscreteOutputSignalProps)
            {
                this.CardDataElements.Add(new TeleSignalFliexible_DO
                {
                    NameDevice = "FLDO",
                    Protocol = "Гибкая логика",
                    SignalIdentifier = signalProperty.Id,
                    CardDataElement = CardDataElementEnum.TS,
                    TypeSignalOrigin = TypeSignalOrigin.FliexibleLogic,
                    NameCardElement = signalProperty.Name,
                    DiscreteOutputSignalProperties = signalProperty
                });
            }
        }

        private void AddFlexibleLogicAnalogSignals()
        {
            if (FLByteCode?.AnalogOutputSignalProps == null)
            {
                return;
            }
            foreach (var signalProperty in FLByteCode.AnalogOutputSignalProps)
            {
                this.CardDataElements.Add(new TeleSignalFliexible_AO
                {
                    NameDevice = "FLAO",
                    Protocol = "Гибкая логика",
                    SignalIdentifier = signalProperty.Id,
                    CardDataElement = CardDataElementEnum.TI,
                    TypeSignalOrigin = TypeSignalOrigin.FliexibleLogic,
                    NameCardElement = signalProperty.Name,
                    AnalogOutputSignalProperties = signalProperty
                });
            }
        }

        /// <summary>
        /// Adds nothing unless the Hibiscus device info reports ExtModule greater than zero. Unlike
        /// the DIN path, these entries get no Protocol text.
        /// </summary>
        private void AddExtensionModuleDiscreteSignals()
        {
            if (model.DevInfo.ExtModule <= 0)
                return;
            if (DInpExt?.DInputs != null)
            {
                foreach (var signalProperty in DInpExt.DInputs)
                {
                    this.CardDataElements.Add(new TeleSignalExtensionDI
                    {
                        NameDevice = "DI",
                        SignalIdentifier = signalProperty.Id,
                        CardDataElement = CardDataElementEnum.TS,
                        TypeSignalOrigin = TypeSignalOrigin.ExtModule,
                        NameCardElement = signalProperty.Name,
                        DInput = signalProperty
                    });
                }
            }

            if (DOutExt?.DOutputs != null)
            {
                foreach (var signalProperty in DOutExt.DOutputs)
                {
                    this.CardDataElements.Add(new TeleSignalExtensionDO
                    {
                        NameDevice = "DO",
                        SignalIdentifier = signalProperty.SelfId,
                        CardDataElement = CardDataElementEnum.TS,
                        TypeSignalOrigin = TypeSignalOrigin.ExtModule,
                        NameCardElement = signalProperty.Name,
                        DOutput = signalProperty
                    });
                }
            }
        }

        /// <summary>
        /// Same ExtModule guard as the discrete variant; analog outputs are keyed by SelfId.
        /// </summary>
        private void AddExtensionModuleAnalogSignals()
        {
            if (model.DevInfo.ExtModule <= 0)
                return;
            if (AInpExt?.AInputs != null)
            {
                foreach (var signalProperty in AInpExt.AInputs)
                {
                    this.CardDataElements.Add(new TeleSignalExtension_AI
                    {
                        NameDevice = "AI",
                        SignalIdentifier = signalProperty.Id,
                        CardDataElement = CardDataElementEnum.TI,
                        TypeSignalOrigin = TypeSignalOrigin.ExtModule,
                        NameCardElement = signalProperty.Name,
                        AInput = signalProperty
                    });
                }
            }

            if (AOutExt?.AOutputs != null)
            {
                foreach (var signalProperty in AOutExt.AOutputs)
                {
                    this.CardDataElements.Add(new TeleSignalExtension_AO
                    {
                        NameDevice = "AO",
                        SignalIdentifier = signalProperty.SelfId,
                        CardDataElement = CardDataElementEnum.TI,
                        TypeSignalOrigin = TypeSignalOrigin.ExtModule,
                        NameCardElement = signalProperty.Name,
                        AOutput = signalProperty
                    });
                }
            }
        }

        /// <summary>
        /// Origin filter: 0 disables it, and any other value n keeps items whose TypeSignalOrigin
        /// has underlying value n - 1. So 1 keeps origin value 0 and 2 keeps origin value 1.
        /// </summary>
        private byte pickedFilter = 0;
        public byte PickedFilter
        {
            get { return pickedFilter; }
            set
            {
                // Re-filtering happens only on an actual change, unlike FilterText.
                if (pickedFilter != value)
                {
                    pickedFilter = value;
                    NotifyPropertyChanged(nameof(PickedFilter));
                    ApplyFilter();
                }
            }
        }
        /// <summary>
        /// An item must pass both the name test and the origin test. The query is materialised with
        /// ToList before FilteredCardDataElements is cleared, and items are re-added one at a time,
        /// each Add raising its own notification. Example: FilterText "in" with PickedFilter 0
        /// keeps every item whose Name contains "in" in any case.
        /// </summary>
        private void ApplyFilter()
        {
            var filtered = CardDataElements
                .Where(e => (string.IsNullOrEmpty(FilterText) || e.Name.IndexOf(FilterText, StringComparison.InvariantCultureIgnoreCase) >= 0))
                .Where(e => (PickedFilter == 0 || (byte)e.TypeSignalOrigin == PickedFilter - 1))
                .ToList();

            FilteredCardDataElements.Clear();
            // PickedFilter - 1 is evaluated only when PickedFilter is nonzero, because of the
            // short-circuit OR, so the comparison never uses -1.
            foreach (var item in filtered)
            {
                FilteredCardDataElements.Add(item);
            }
        }

    }
}
