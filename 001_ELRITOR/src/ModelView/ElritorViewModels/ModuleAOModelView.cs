/*
 * Builds the list of signals that an analog output can be tied to, for a WPF view bound to
 * ModuleAOModelView. The list is drawn from the shared DeviceModel singleton. UpdateControlList
 * gathers, in a fixed order, the analog inputs, the analog outputs described by the FL byte code,
 * and the TI tele-elements of every Modbus and IEC 101 client device. Each entry becomes a
 * SignalsCombo of id and display text. The work runs when the model raises ParseConfigComplete.
 * UpdateData then rebuilds the list, signals a refresh of every property and asks AOutExt1 to
 * update its outputs.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using ELRITOR.Model;
using ELRITOR.Model.HibiscusModels;
using Configuration.Sections;
using DeviceConfiguration.Sections;

namespace ELRITOR.ModelView.ElritorViewModels
{
    /// <summary>
    /// One selectable entry, pairing a signal Id with its display text; each setter raises a change
    /// notification so that a bound entry redraws when it is edited.
    /// </summary>
    public class SignalsCombo : Notifier 
    {


        private string nameCombo;
        public string NameCombo
        {
            get { return nameCombo; }
            set
            {
                nameCombo = value;
                NotifyPropertyChanged("NameCombo");
            }
        }


        private uint id;
        public uint Id
        {
            get { return id; }
            set
            {
                id = value;
                NotifyPropertyChanged("Id");
            }
        }
    }



    public class ModuleAOModelView : Notifier
    {

        /// <summary>
        /// Fetched once when the view model is built; the section properties below read through it
        /// on every access, so they show whatever sections the shared model holds at that moment.
        /// </summary>
        private DeviceModel model = DeviceModel.GetInstans();
        public AOutExt AOutExt1 { get { return model.AOutExt1; } }
        public AInpExt AInpExt1 { get { return model.AInpExt1; } }
        public FLByteCode FLByteCode { get { return model.FLByteCode; } }
        public ModbusCli ModbusCli { get { return model.ModbusCli; } }
        public Iec101Cli Iec101Cli { get { return model.Iec101Cli; } }

        private ObservableCollection<SignalsCombo> controlList = new ObservableCollection<SignalsCombo>();

        public ObservableCollection<SignalsCombo> ControlList
        {
            get { return controlList; }
        }


        /// <summary>
        /// Fills a new collection and then swaps it in, so bindings see a single ControlList change
        /// instead of one collection event per added entry. Entries keep the order of the four Add
        /// calls, and nothing is deduplicated, so the same Id can appear more than once.
        /// </summary>
        public void UpdateControlList()
        {
            ObservableCollection<SignalsCombo> controlListTemp = new ObservableCollection<SignalsCombo>();


            AddAInputs(controlListTemp);
            AddFLAOutputs(controlListTemp);
            AddModbusSignals(controlListTemp);
            AddIecSignals(controlListTemp);

            controlList = controlListTemp;
            NotifyPropertyChanged("ControlList");
        }


        /// <summary>
        /// Rebuilds the list first, so the refresh of all properties that follows already sees the
        /// new ControlList. The null name asks for every property to refresh, provided Notifier
        /// passes it on.
        /// </summary>
        public void UpdateData()
        {
            UpdateControlList();
            NotifyPropertyChanged(null);
            AOutExt1.UpdateAOutputs();
        }



        /// <summary>
        /// Copies Id and NameCombo from each analog input unchanged; the same is done below for the
        /// FL analog outputs.
        /// </summary>
        public void AddAInputs(ObservableCollection<SignalsCombo> controlListTemp)
        {
            foreach (var al in AInpExt1.AInputs)
            {
                controlListTemp.Add(new SignalsCombo() { Id = al.Id, NameCombo = al.NameCombo });
            }
        }

        public void AddFLAOutputs(ObservableCollection<SignalsCombo> controlListTemp)
        {
            foreach (var al in FLByteCode.AnalogOutputSignalProps)
            {
                controlListTemp.Add(new SignalsCombo() { Id = al.Id, NameCombo = al.NameCombo });
            }
        }

        /// <summary>
        /// Walks clients, then their devices, then each device's card elements, and keeps only
        /// TIElement entries; every tele-element inside one of them becomes an entry, and all other
        /// element kinds add nothing.
        /// </summary>
        public void AddModbusSignals(ObservableCollection<SignalsCombo> controlListTemp)
        {
            foreach (var al in ModbusCli.ClientModbusList)
            {
                foreach (var dc in al.DeviceClientList)
                {
                    foreach (var el in dc.CardData.ElementCardDataList)
                    {
                        if (el is TIElement ti)
                        {
                            foreach (var al1 in ti.TeleElements)
                            {
                                // Address is written twice, as a plain value and as at least two
                                // hex digits; if it is the integer 26 on device "D1" named "X",
                                // the text is "D1 TИ 26 (0x1A) - X".
                                controlListTemp.Add(new SignalsCombo()
                                {
                                    Id = al1.SignalIdentifier,
                                    NameCombo = string.Format("{0} TИ {1} (0x{1:X2}) - {2}",
                                                               dc.SettingsDevice.DeviceName,
                                                               al1.Address, al1.IdentifiersName)
                                });
                            }

                        }
                    }
                }
            }
        }


        /// <summary>
        /// Same walk as the Modbus one but over the IEC 101 clients, keeping only ElementTIData;
        /// the device name comes from DeviceSettings101 and the address appears once, with no hex
        /// form.
        /// </summary>
        public void AddIecSignals(ObservableCollection<SignalsCombo> controlListTemp)
        {
            foreach (var al in Iec101Cli.ClientIec101s)
            {
                foreach (var dc in al.DeviceClients)
                {
                    foreach (var el in dc.CardDataElements)
                    {
                        if (el is ElementTIData ti)
                        {
                            foreach (var al1 in ti.TeleElements)
                            {
                                controlListTemp.Add(new SignalsCombo()
                                {
                                    Id = al1.SignalIdentifier,
                                    NameCombo = string.Format("{0} TИ {1} - {2}",
                                                               dc.DeviceSettings101.DeviceName,
                                                               al1.Address, al1.IdentifiersName)
                                });
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Like the other module screens, the outputs and the control list are refreshed after
        /// each parsed configuration.
        /// </summary>
        public ModuleAOModelView()
        {
            // Every instance adds its own handler, so each one rebuilds its list whenever the
            // shared model finishes parsing.
            model.ParseConfigComplete += UpdateData;
        }
    }
}
