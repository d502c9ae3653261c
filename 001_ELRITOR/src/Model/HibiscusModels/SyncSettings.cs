/*
 * Presents the device's time-synchronisation set points as bindable properties, each found by a
 * fixed Id in the DeviceModel singleton's Settings.SetPoints, and builds the list of sources that
 * three priority slots may pick. GetListChannelForSync builds that list from the serial-line and
 * Ethernet configs, encoding each source as an int whose high byte is the source kind and whose
 * low byte is the instance. The three NumChannel properties store the picks in set points. They
 * require the picks to be distinct and filled in order, and clearing a slot clears every later
 * slot. Changing Protocol_SMA rebuilds the list, and CheckChannels then resets any pick that is no
 * longer offered.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace ELRITOR.Model.HibiscusModels
{
  /// <summary>
  /// Pairs a display name with the ID that a priority slot stores when this source is picked.
  /// </summary>
  public class ChannelSync
  {
    public string Name { get; set; }
    public int ID { get; set; }
    public ChannelSync(string name, int id)
    {
      Name = name;
      ID = id;
    }
  }

  public class SyncSettings : Notifier
  {
    /// <summary>
    /// Source kind codes; shifted left by 8 they form the high byte of a source ID, and nonPicked
    /// (0) means no source.
    /// </summary>
    private const int nonPicked = 0;
    private const int sma = 1;
    private const int sntp = 2;
    private const int rs485 = 3;
    private const int eth = 4;

    /// <summary>
    /// Held only in this object: these flags are not backed by set points, and nothing else in this
    /// class reads them.
    /// </summary>
    private bool isCheckedNum_1 = false;
    private bool isCheckedNum_2 = false;
    private bool isCheckedNum_3 = false;

    /// <summary>
    /// Set-point Ids interleave: each priority slot's source sits at an even Id and its TimeSync
    /// value at the next Id (slot 1 at 0x4 and 0x5, slot 3 at 0x8 and 0x9).
    /// </summary>
    private const int _numchannel_1_ID = 0x4;
    private const int _numchannel_2_ID = 0x6;
    private const int _numchannel_3_ID = 0x8;

    private const int _timesync_1_ID = 0x5;
    private const int _timesync_2_ID = 0x7;
    private const int _timesync_3_ID = 0x9;

    private const int _protocol_SMA_ID = 0xA;
    private const int _format_IRIGB_ID = 0xB;
    private const int _impulse_PPS_ID = 0xC;
    private const int _polarity_PPS_ID = 0xD;
    private const int _shift_PPS_ID = 0xE;
    private const int _timeout_PPS_ID = 0xF;
    private const int _syncTime_SNTP_ID = 0x10;

    /// <summary>
    /// Fetched from the singleton on every access, so all properties read and write the set-point
    /// objects held by DeviceModel.
    /// </summary>
    private DeviceModel model
    {
      get
      {
        return DeviceModel.GetInstans();
      }
    }

    /// <summary>
    /// Seeded with the no-source entry; the constructor rebuilds the list at once.
    /// </summary>
    public ObservableCollection<ChannelSync> ChannelSyncList { get; set; } = new ObservableCollection<ChannelSync>() { new ChannelSync("Источник не выбран", nonPicked) };

    public SyncSettings()
    {
      // The list is filled from the DeviceModel state at construction time. Later changes to
      // serial lines, Ethernet channels or debug mode appear only after another call.
      GetListChannelForSync();
    }

    /// <summary>
    /// Rebuilds the source list in place with Clear and Add on the same collection, then checks the
    /// current picks against it.
    /// </summary>
    public void GetListChannelForSync()
    {
      try
      {
        ChannelSyncList.Clear();

        // The no-source entry is always first, so ID 0 is always present and CheckChannels can
        // always fall back to it.
        ChannelSyncList.Add(new ChannelSync("Источник не выбран", nonPicked));

        // The SMA IRIG-B source (0x100) is offered only in debug mode and only while Protocol_SMA
        // is 0. The NumChannel getters likewise drop a stored 0x100 whenever Protocol_SMA is
        // non-zero.
        if (model.IsDebug && Protocol_SMA == 0)
        {
          int iridb = sma << 8;
          ChannelSyncList.Add(new ChannelSync("SMA: IRIG-B", iridb));
        }

        int sntp_id = sntp << 8;
        ChannelSyncList.Add(new ChannelSync("SNTP", sntp_id));

        foreach (var item in model.SerialLines.SerialLineConfigs)
        {
          if (item.ApplicationProtocolCode == 0x02) //Modbus-RTU
          {
            int rs485_id = 0x400 | (item.InstanceNumber - 1);
            ChannelSyncList.Add(new ChannelSync($"RS-485-{item.InstanceNumber}: Modbus-RTU", rs485_id));
          }
          else if (item.ApplicationProtocolCode == 0x04) //IEC-101 №1
          {
            int rs485_id = (rs485 << 8) | (item.InstanceNumber - 1);
            ChannelSyncList.Add(new ChannelSync($"RS-485-{item.InstanceNumber}: IEC-101 №1", rs485_id));
          }
          else if (item.ApplicationProtocolCode == 0x07)  //IEC-101 №2
          {
            int rs485_id = (rs485 << 8) | (item.InstanceNumber - 1);
            ChannelSyncList.Add(new ChannelSync($"RS-485-{item.InstanceNumber}: IEC-101 №2", rs485_id));
          }
        }

        // Ethernet channels also need TimeSyncFlag == 1. For channel 3, Modbus-TCP gives 0x600 | 2
        // = 0x602, while IEC-104 uses the channel number unreduced and gives 0x503.
        foreach (var item in model.Ethernet.PollChannel)
        {
          if (item.ApplicationProtocolCode == 0x01 && item.TimeSyncFlag == 1)  //Modbus-TCP
          {
            int eth_id = 0x600 | (item.ChannelNumber - 1);
            ChannelSyncList.Add(new ChannelSync($"Канал {item.ChannelNumber}: Modbus-TCP", eth_id));
          }
          else if (item.ApplicationProtocolCode == 0x02 && item.TimeSyncFlag == 1)  //IEC-104
          {
            int eth_id = 0x500 | item.ChannelNumber;
            ChannelSyncList.Add(new ChannelSync($"Канал {item.ChannelNumber}: IEC-104", eth_id));
          }
        }

        // Runs only after the list is complete, so a pick whose source has disappeared is reset to
        // nonPicked.
        CheckChannels();

        NotifyPropertyChanged("ChannelSyncList");
        // The null name raises a change for all properties, so bindings also pick up slot values
        // that CheckChannels may have altered.
        NotifyPropertyChanged(null);
      }
      catch (Exception)
      {

      }
    }

    /// <summary>
    /// Order matters here. Slot 1 is checked first, and if its source is gone its setter also
    /// clears slots 2 and 3, so they end at nonPicked. A kept value is written back through its
    /// setter, which raises a full notification.
    /// </summary>
    public void CheckChannels()
    {
      NumChannel_1 = ChannelSyncList.FirstOrDefault(r => r.ID == NumChannel_1) != null ? NumChannel_1 : nonPicked;
      NumChannel_2 = ChannelSyncList.FirstOrDefault(r => r.ID == NumChannel_2) != null ? NumChannel_2 : nonPicked;
      NumChannel_3 = ChannelSyncList.FirstOrDefault(r => r.ID == NumChannel_3) != null ? NumChannel_3 : nonPicked;
    }

    public bool IsCheckedNum_1
    {
      get
      {
        return isCheckedNum_1;
      }
      set
      {
        isCheckedNum_1 = value;
        NotifyPropertyChanged("IsCheckedNum_1");
      }
    }
    public bool IsCheckedNum_2
    {
      get
      {
        return isCheckedNum_2;
      }
      set
      {
        isCheckedNum_2 = value;
        NotifyPropertyChanged("IsCheckedNum_2");
      }
    }
    public bool IsCheckedNum_3
    {
      get
      {
        return isCheckedNum_3;
      }
      set
      {
        isCheckedNum_3 = value;
        NotifyPropertyChanged("IsCheckedNum_3");
      }
    }

    /// <summary>
    /// Reading has a side effect: when Protocol_SMA is non-zero, a stored SMA IRIG-B pick (0x100)
    /// is overwritten with 0 in the set point itself. A missing set point reads as nonPicked.
    /// </summary>
    public int NumChannel_1
    {
      get
      {
        var point = model.Settings.SetPoints.FirstOrDefault(r => r.Id == _numchannel_1_ID);

        if (point != null)
        {
          if (Protocol_SMA != 0)
          {
            point.Value = point.Value == (sma << 8) ? 0 : point.Value;
          }
        }

        return point == null ? nonPicked : point.Value;
      }
      // Clearing is always accepted. Any other value must differ from slots 2 and 3; otherwise the
      // bottom-line warning is shown and the set point keeps its old value. Example: if slot 2
      // holds 0x200, picking 0x200 here is refused.
      set
      {
        var point = model.Settings.SetPoints.FirstOrDefault(r => r.Id == _numchannel_1_ID);

        if (point != null)
        {
          var canPick = true;
          if (value != nonPicked)
          {
            canPick = value != NumChannel_2 && value != NumChannel_3 ? true : false;
          }

          if (canPick)
          {
            point.Value = value;

            //если приоритет убирается, то сбрасываем остальные приоритеты
            if (value == nonPicked)
            {
              // Clearing slot 1 clears slots 2 and 3; the slot 2 setter also clears slot 3 itself,
              // so slot 3 is reset twice.
              NumChannel_2 = 0;
              NumChannel_3 = 0;
            }
          }
          else
          {
            model.SendMessageToBottomLine("Данный источник уже назначен на другой приоритет", false, Model.BaseModels.ColorBottomLine.Warning);
          }
        }

        // Raised even when the value was refused or the set point is missing, so bindings re-read
        // the stored value. It also refreshes IsNum1Picked and IsNum2Picked.
        NotifyPropertyChanged(null);
      }
    }

    /// <summary>
    /// True when slot 1 holds a source. The slot 2 setter uses the same condition to decide whether
    /// a source may be picked, and the slot 3 setter also requires slot 2.
    /// </summary>
    public bool IsNum1Picked
    {
      get
      {
        return NumChannel_1 != 0;
      }
    }

    public bool IsNum2Picked
    {
      get
      {
        return NumChannel_2 != 0;
      }
    }

    /// <summary>
    /// Has the same SMA side effect on read as slot 1.
    /// </summary>
    public int NumChannel_2
    {
      get
      {
        var point = model.Settings.SetPoints.FirstOrDefault(r => r.Id == _numchannel_2_ID);

        if (point != null)
        {
          if (Protocol_SMA != 0)
          {
            point.Value = point.Value == (sma << 8) ? 0 : point.Value;
          }
        }

        return point == null ? nonPicked : point.Value;
      }
      // While slot 1 is empty, a pick here is ignored without any message, though clearing is
      // always accepted. Example: with slot 1 at 0, setting 0x200 leaves slot 2 at 0.
      set
      {
        var point = model.Settings.SetPoints.FirstOrDefault(r => r.Id == _numchannel_2_ID);

        if (point != null)
        {
          //если 1-й приоритет задан или 2-й приоритет сбрасывается
          if (NumChannel_1 != nonPicked || value == nonPicked)
          {
            var canPick = true;
            if (value != nonPicked)
            {
              canPick = value != NumChannel_1 && value != NumChannel_3 ? true : false;
            }

            if (canPick)
            {
              point.Value = value;

              if (value == nonPicked)
              {
                // если сбрасвыается 2-й приоритет, то и 3-й приоритет должен сброситься
                NumChannel_3 = nonPicked;
              }
            }
            else
            {
              model.SendMessageToBottomLine("Данный источник уже назначен на другой приоритет", false, Model.BaseModels.ColorBottomLine.Warning);
            }
          }
        }

        NotifyPropertyChanged(null);
      }
    }

    public int NumChannel_3
    {
      get
      {
        var point = model.Settings.SetPoints.FirstOrDefault(r => r.Id == _numchannel_3_ID);

        if (point != null)
        {
          if (Protocol_SMA != 0)
          {
            point.Value = point.Value == (sma << 8) ? 0 : point.Value;
          }
        }

        return point == null ? nonPicked : point.Value;
      }
      // A source can be picked only when slots 1 and 2 are both set. Clearing slot 3 cascades
      // nowhere because it is the last slot.
      set
      {
        var point = model.Settings.SetPoints.FirstOrDefault(r => r.Id == _numchannel_3_ID);

        if (point != null)
        {
          //если 1-й и 2-й приоритет заданы или 3-й приоритет сбрасывается
          if ((NumChannel_1 != nonPicked && NumChannel_2 != nonPicked) || value == nonPicked)
          {
            var canPick = true;
            if (value != nonPicked)
            {
              canPick = value != NumChannel_1 && value != NumChannel_2 ? true : false;
            }

            if (canPick)
            {
              point.Value = value;
            }
            else
            {
              model.SendMessageToBottomLine("Данный источник уже назначен на другой приоритет", false, Model.BaseModels.ColorBottomLine.Warning);
            }
          }
        }

        NotifyPropertyChanged(null);
      }
    }




    /// <summary>
    /// Passes straight through to set point 0x5 with no range check. A missing set point reads as
    /// nonPicked (0), and writes to it are dropped without notification.
    /// </summary>
    public int TimeSync_1
    {
      get
      {
        var point = model.Settings.SetPoints.FirstOrDefault(r => r.Id == _timesync_1_ID);

        return point == null ? nonPicked : point.Value;
      }
      set
      {
        var point = model.Settings.SetPoints.FirstOrDefault(r => r.Id == _timesync_1_ID);

        if (point != null)
        {
          point.Value = value;
          NotifyPropertyChanged("TimeSync_1");
        }
      }
    }
    public int TimeSync_2
    {
      get
      {
        var point = model.Settings.SetPoints.FirstOrDefault(r => r.Id == _timesync_2_ID);

        return point == null ? nonPicked : point.Value;
      }
      set
      {
        var point = model.Settings.SetPoints.FirstOrDefault(r => r.Id == _timesync_2_ID);

        if (point != null)
        {
          point.Value = value;
          NotifyPropertyChanged("TimeSync_2");
        }
      }
    }
    public int TimeSync_3
    {
      get
      {
        var point = model.Settings.SetPoints.FirstOrDefault(r => r.Id == _timesync_3_ID);

        return point == null ? nonPicked : point.Value;
      }
      set
      {
        var point = model.Settings.SetPoints.FirstOrDefault(r => r.Id == _timesync_3_ID);

        if (point != null)
        {
          point.Value = value;
          NotifyPropertyChanged("TimeSync_3");
        }
      }
    }

    /// <summary>
    /// The SMA entry in the list and the NumChannel getters both depend on this value.
    /// </summary>
    public int Protocol_SMA
    {
      get
      {
        var point = model.Settings.SetPoints.FirstOrDefault(r => r.Id == _protocol_SMA_ID);

        return point == null ? nonPicked : point.Value;
      }
      set
      {
        var point = model.Settings.SetPoints.FirstOrDefault(r => r.Id == _protocol_SMA_ID);

        if (point != null)
        {
          point.Value = value;
          NotifyPropertyChanged("Protocol_SMA");

          // Rebuilds the list after the notification; during the rebuild, CheckChannels resets any
          // pick left on a source that is no longer offered.
          GetListChannelForSync();
        }
      }
    }
    /// <summary>
    /// Follows the same pattern as TimeSync_1: a read returns 0 when the set point is missing, and
    /// a write applies only when it is present.
    /// </summary>
    public int Format_IRIGB
    {
      get
      {
        var point = model.Settings.SetPoints.FirstOrDefault(r => r.Id == _format_IRIGB_ID);

        return point == null ? nonPicked : point.Value;
      }
      set
      {
        var point = model.Settings.SetPoints.FirstOrDefault(r => r.Id == _format_IRIGB_ID);

        if (point != null)
        {
          point.Value = value;
          NotifyPropertyChanged("Format_IRIGB");
        }
      }
    }
    public int Impulse_PPS
    {
      get
      {
        var point = model.Settings.SetPoints.FirstOrDefault(r => r.Id == _impulse_PPS_ID);

        return point == null ? nonPicked : point.Value;
      }
      set
      {
        var point = model.Settings.SetPoints.FirstOrDefault(r => r.Id == _impulse_PPS_ID);

        if (point != null)
        {
          point.Value = value;
          NotifyPropertyChanged("Impulse_PPS");
        }
      }
    }
    public int Polarity_PPS
    {
      get
      {
        var point = model.Settings.SetPoints.FirstOrDefault(r => r.Id == _polarity_PPS_ID);

        return point == null ? nonPicked : point.Value;
      }
      set
      {
        var point = model.Settings.SetPoints.FirstOrDefault(r => r.Id == _polarity_PPS_ID);

        if (point != null)
        {
          point.Value = value;
          NotifyPropertyChanged("Polarity_PPS");
        }
      }
    }
    public int Shift_PPS
    {
      get
      {
        var point = model.Settings.SetPoints.FirstOrDefault(r => r.Id == _shift_PPS_ID);

        return point == null ? nonPicked : point.Value;
      }
      set
      {
        var point = model.Settings.SetPoints.FirstOrDefault(r => r.Id == _shift_PPS_ID);

        if (point != null)
        {
          point.Value = value;
          NotifyPropertyChanged("Shift_PPS");
        }
      }
    }
    public int Timeout_PPS
    {
      get
      {
        var point = model.Settings.SetPoints.FirstOrDefault(r => r.Id == _timeout_PPS_ID);

        return point == null ? nonPicked : point.Value;
      }
      set
      {
        var point = model.Settings.SetPoints.FirstOrDefault(r => r.Id == _timeout_PPS_ID);

        if (point != null)
        {
          point.Value = value;
          NotifyPropertyChanged("Timeout_PPS");
        }
      }
    }
    public int SyncTime_SNTP
    {
      get
      {
        var point = model.Settings.SetPoints.FirstOrDefault(r => r.Id == _syncTime_SNTP_ID);

        return point == null ? nonPicked : point.Value;
      }
      set
      {
        var point = model.Settings.SetPoints.FirstOrDefault(r => r.Id == _syncTime_SNTP_ID);

        if (point != null)
        {
          point.Value = value;
          NotifyPropertyChanged("SyncTime_SNTP");
        }
      }
    }

    /// <summary>
    /// Raises a change for every property so bindings re-read all set points; the source list is
    /// not rebuilt here.
    /// </summary>
    public void UpdateData()
    {
      NotifyPropertyChanged(null);
    }
  }
}
