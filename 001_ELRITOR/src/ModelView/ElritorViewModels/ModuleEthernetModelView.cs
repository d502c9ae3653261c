/*
 * View model for the Ethernet module page, exposing the Ethernet1 section of the shared
 * DeviceModel together with its interface, polling channels, SNTP settings and the fixed option
 * lists the page binds to. The add and delete commands edit PollingChannels in place. After each
 * configuration parse it raises a change notification for all properties.
 */
using ELRITOR.Model;
using ELRITOR.Model.HibiscusModels;
using ModbusLib;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Serialization;
using ELRITOR.Command;
using ELRITOR.Dialogs;
using ELRITOR.Infrastructure.MemoryMaps;
using ELRITOR.Infrastructure.MemoryMaps.Func0x41;
using ELRITOR.Model.BaseModels;
using DeviceConfiguration;
using DeviceConfiguration.Sections;
using Image = System.Windows.Controls.Image;

namespace ELRITOR.ModelView.ElritorViewModels;

public class ModuleEthernetModelView : Notifier
{
    #region Settings

    private DeviceModel model
    {
        get { return DeviceModel.GetInstans(); }
    }

    public Ethernet Ethernet1 => model.Ethernet1;
    public EthernetInterface EthernetInterface=> Ethernet1.EthernetInterface;
    public ObservableCollection<PollingChannel> PollingChannels => Ethernet1.PollChannel;

    public Sntp Sntp => Ethernet1.Sntp;
    #endregion


    private string[] modes = new string[2] { "1xLAN", "2xLAN" };
    public string[] Modes => modes;

    public ICommand AddNewAskCanalCommand { get; set; }

    public void OnAddNewAskCanalCommandExecuted(object p)
    {
        if (PollingChannels.Count < 16)
        {
            // The new number is one past the last channel in the list, not the highest one. For
            // example, with channels 1 and 3 left after deleting 2, the next channel is 4; an
            // empty list starts at 1.
            byte num = PollingChannels.Count == 0 ? (byte)1 : (byte)(PollingChannels[PollingChannels.Count - 1].ChannelNumber + 1);
            PollingChannels.Add(new PollingChannel {ChannelNumber= num, ChannelPollName = "Канал - " + num});
        }
        else
        {
            ErrorModalDialog.ShowErrorMessage("Максимально допустимое\nколличество каналов опроса - 16");
        }
    }

    public ICommand DeleteAskChannelCommand { get; set; }

    public void OnDeleteAskChannelCommandExecuted(object p)
    {
        
        // Any parameter that is not a PollingChannel, null included, is ignored.
        if (p is PollingChannel cha)
        {
            PollingChannels.Remove(cha);
        }
       
    }

    public byte[] ListLongAdressCanal { get; } = [1, 2];

    public byte[] ListCommonAdressASDU { get; } = [1, 2];

    public byte[] ListLongCOT { get; } = [1, 2];

    public byte[] ListLongIOA { get; } = [2, 3];
    
    public ModuleEthernetModelView()
    {

        #region Ask
        AddNewAskCanalCommand = new LambdaCommand(OnAddNewAskCanalCommandExecuted);
        DeleteAskChannelCommand = new LambdaCommand(OnDeleteAskChannelCommandExecuted);
        #endregion

        model.ParseConfigComplete += Model_ParseConfigComplete;
    }

    private void Model_ParseConfigComplete()
    {
            // Passing null tells WPF that every property changed, so bindings read Ethernet1,
            // EthernetInterface, PollingChannels and Sntp from the model again.
            NotifyPropertyChanged(null);
    }
}
