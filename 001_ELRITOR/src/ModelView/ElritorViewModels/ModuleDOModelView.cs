/*
 * Builds the list of signals that a discrete output can be tied to, for a WPF view bound to
 * ModuleDOModelView. It mirrors the analog output screen but draws on discrete sources: the
 * discrete inputs, the FL byte code's discrete outputs, and the TS tele-elements of every Modbus
 * and IEC 101 client device. Each source fills a temporary collection that is then swapped in
 * whole. When the shared DeviceModel raises ParseConfigComplete, the handler refreshes all
 * bindings, rebuilds the list, updates DOutExt1's outputs and refreshes all bindings again.
 */
using System.Collections.ObjectModel;
using System.Windows;
using ELRITOR.Model;
using ELRITOR.Model.HibiscusModels;
using Configuration.Sections;
using DeviceConfiguration.Sections;


namespace ELRITOR.ModelView.ElritorViewModels
{
    public class ModuleDOModelView : Notifier
    {

        /// <summary>
        /// Fetched from the singleton on every access rather than held, so the sections below
        /// always come from the current model.
        /// </summary>
        public DeviceModel model { get { return DeviceModel.GetInstans(); } }
        public DOutExt DOutExt1 { get { return model.DOutExt1; } }
        public DInpExt DInpExt1 { get { return model.DInpExt1; } }
        public FLByteCode FLByteCode { get { return model.FLByteCode; } }
        public ModbusCli ModbusCli { get { return model.ModbusCli; } }
        public Iec101Cli Iec101Cli { get { return model.Iec101Cli; } }

        private ObservableCollection<SignalsCombo> controlList = new ObservableCollection<SignalsCombo>();

        public ObservableCollection<SignalsCombo> ControlList
        {
            get { return controlList; }
        }



        /// <summary>
        /// Gathers discrete inputs, then FL discrete outputs, then Modbus TS and IEC TS signals, in
        /// that order, into a fresh collection; a single ControlList notification follows the swap,
        /// and duplicate Ids are kept.
        /// </summary>
        public void UpdateControlList()
        {
            ObservableCollection<SignalsCombo> controlListTemp = new ObservableCollection<SignalsCombo>();


            AddDInputs(controlListTemp);
            AddFLDOutputs(controlListTemp);
            AddModbusSignals(controlListTemp);
            AddIecSignals(controlListTemp);

            controlList = controlListTemp;
            NotifyPropertyChanged("ControlList");
        }

        /// <summary>
        /// Unlike the analog screen, the outputs are updated before the refresh of all properties,
        /// so bindings read the updated DOutExt1 values.
        /// </summary>
        public void UpdateData()
        {
            UpdateControlList();
            DOutExt1.UpdateDOutputs();
            NotifyPropertyChanged(null);
        }



        public void AddDInputs(ObservableCollection<SignalsCombo> signalsComboTemp)
        {
            foreach (var al in DInpExt1.DInputs)
            {
                signalsComboTemp.Add(new SignalsCombo() { Id = al.Id, NameCombo = al.NameCombo });
            }
        }

        public void AddFLDOutputs(ObservableCollection<SignalsCombo> signalsComboTemp)
        {
            foreach (var al in FLByteCode.DiscreteOutputSignalProps)
            {
                signalsComboTemp.Add(new SignalsCombo() { Id = al.Id, NameCombo = al.NameCombo });
            }
        }

        /// <summary>
        /// Keeps only TSElement card elements of each Modbus device; for a device "D1", address 5
        /// and name "X", the entry text is "D1 TC 5 - X", with no hex form of the address.
        /// </summary>
        public void AddModbusSignals(ObservableCollection<SignalsCombo> signalsComboTemp)
        {
            foreach (var al in ModbusCli.ClientModbusList)
            {
                foreach (var dc in al.DeviceClientList)
                {
                    foreach (var el in dc.CardData.ElementCardDataList)
                    {
                        if (el is TSElement ts)
                        {
                            foreach (var al1 in ts.TeleElements)
                            {
                                signalsComboTemp.Add(new SignalsCombo()
                                {
                                    Id = al1.SignalIdentifier,
                                    NameCombo = dc.SettingsDevice.DeviceName + " TC " + al1.Address + " - " + al1.IdentifiersName
                                });
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// IEC 101 counterpart of the Modbus walk: only ElementTSData elements count, and the
        /// device name comes from DeviceSettings101.
        /// </summary>
        public void AddIecSignals(ObservableCollection<SignalsCombo> signalsComboTemp)
        {
            foreach (var al in Iec101Cli.ClientIec101s)
            {
                foreach (var dc in al.DeviceClients)
                {
                    foreach (var el in dc.CardDataElements)
                    {
                        if (el is ElementTSData ts)
                        {
                            foreach (var al1 in ts.TeleElements)
                            {
                                signalsComboTemp.Add(new SignalsCombo()
                                {
                                    Id = al1.SignalIdentifier,
                                    NameCombo = string.Format("{0} TC {1} - {2}",
                                                               dc.DeviceSettings101.DeviceName,
                                                               al1.Address, al1.IdentifiersName)
                                });
                            }

                        }
                    }
                }
            }
        }


        public ModuleDOModelView()
        {
            model.ParseConfigComplete += Model_ParseConfigComplete;

        }

        /// <summary>
        /// Raises a refresh of all properties before UpdateData, which raises another one once the
        /// list and outputs are rebuilt, so bindings are notified twice per parse.
        /// </summary>
        private void Model_ParseConfigComplete()
        {
            NotifyPropertyChanged(null);
            UpdateData();
        }
    }
}
