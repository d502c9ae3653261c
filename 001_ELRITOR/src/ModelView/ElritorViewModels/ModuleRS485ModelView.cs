/*
 * View model for the RS-485 module page, exposing the SerialLinesExt1 section of the shared
 * DeviceModel and the fixed option lists the page binds to. After each configuration parse it
 * raises a change notification for all properties, so bindings read the section from the model
 * again.
 */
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

public class ModuleRS485ModelView : Notifier
{
    #region Settings

    private DeviceModel model
    {
        get { return DeviceModel.GetInstans(); }
    }
    /// <summary>
    /// Read through the model on every access, so after a parse this returns whatever section the
    /// model then holds.
    /// </summary>
    public SerialLinesExt SerialLines1 => model.SerialLinesExt1;
    #endregion
    public byte[] ListLongAdressCanal { get; } = [1, 2];

    public byte[] ListCommonAdressASDU { get; } = [1, 2];

    public byte[] ListLongCOT { get; } = [1, 2];

    public byte[] ListLongIOA { get; } = [2, 3];

    public ModuleRS485ModelView()
    {
        model.PrepareToExportConfig += Model_PrepareToExportConfig;
        model.ParseConfigComplete += Model_ParseConfigComplete;
    }

    private void Model_PrepareToExportConfig(bool isNeedValidate)
    {
    }


    private void Model_ParseConfigComplete()
    {
        NotifyPropertyChanged(null);
    }
}
