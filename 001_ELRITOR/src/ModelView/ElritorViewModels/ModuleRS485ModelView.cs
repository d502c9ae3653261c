using ELRITOR.Command;
using ELRITOR.Infrastructure.MemoryMaps;
using ModbusLib;
using System.Windows;
using System.Xml.Serialization;
using ELRITOR.Infrastructure.MemoryMaps.Func0x41;
using System.Windows.Controls;
using ELRITOR.Model;
using Helpers;
using System.IO;
using ELRITOR.Dialogs;
using ELRITOR.Model.BaseModels;
using DeviceConfiguration.Sections;
using Path = System.IO.Path;
using System.Windows.Diagnostics;
using ELRITOR.Model.HibiscusModels;

namespace ELRITOR.ModelView.ElritorViewModels;

/// <summary>
/// View model for the serial-port settings screen, which exposes SerialLinesExt1 from the shared
/// DeviceModel.
/// </summary>
public class ModuleRS485ModelView : Notifier
{
    #region Settings

    private ELRITOR.Model.HibiscusModels.RS485Module rs485ModuleSettings;
    private ELRITOR.Model.HibiscusModels.SettingsIECModel settingsIEC;

    private DeviceModel model
    {
        get { return DeviceModel.GetInstans(); }
    }
    public SerialLinesExt SerialLines1 => model.SerialLinesExt1;
    #endregion
    public ELRITOR.Model.HibiscusModels.RS485Module Rs485ModuleSettings
    {
        get => rs485ModuleSettings;
        set
        {
            rs485ModuleSettings = value;
            NotifyPropertyChanged(nameof(Rs485ModuleSettings));
        }
    }

    public ELRITOR.Model.HibiscusModels.SettingsIECModel SettingsIEC
    {
        get => settingsIEC;
        set
        {
            settingsIEC = value;
            NotifyPropertyChanged(nameof(SettingsIEC));
        }
    }

    /// <summary>
    /// These are the baud rates offered in the selection list. Parity labels mean none, odd and
    /// even.
    /// </summary>
    public uint[] SpeedBODList { get; } ={  9600, 14400,  19200,  38400,  57600, 115200 };
    public string[]  ParityList { get; } = { "нет", "нечёт", "чёт" };
    public byte[] StopBitList { get; } = { 1, 2 };
    public byte[] BitDataList { get; } = { 7, 8 };
    public byte[] ListLongAdressCanal { get; } = [1, 2];

    public byte[] ListCommonAdressASDU { get; } = [1, 2];

    public byte[] ListLongCOT { get; } = [1, 2];

    public byte[] ListLongIOA { get; } = [2, 3];

    public ModuleRS485ModelView()
    {
        Rs485ModuleSettings = new ELRITOR.Model.HibiscusModels.RS485Module();
        SettingsIEC = new();
        model.PrepareToExportConfig += Model_PrepareToExportConfig;
        model.ParseConfigComplete += Model_ParseConfigComplete;
    }

    /// <summary>
    /// The export-validation hook has an empty handler, so this screen adds no checks before
    /// export.
    /// </summary>
    private void Model_PrepareToExportConfig(bool isNeedValidate)
    {
    }


    private void Model_ParseConfigComplete()
    {
        // A null property name refreshes all bindings after parsing, because SerialLines1 reads
        // through to the model.
        NotifyPropertyChanged(null);
    }
}
