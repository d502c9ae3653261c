/*
 * Reads and writes one IEC-101/104 server block: a settings header, then its parameter groups,
 * then TS, TI and TU signal records in that order. ServerIec104.FromByteArray lets
 * SettingsServerIec104 decode the header and skips ahead by the length stored in it. It then uses
 * the header's counts to know how many groups and 11-byte signal records follow. ToByteArray
 * mirrors this but writes only signals whose ActivityIndicator is 1 and whose address is nonzero,
 * and puts those filtered counts into the header so a later read stays aligned. Multi-byte values
 * go through BitConverter and so follow host byte order.
 */
using DeviceConfiguration;
using DeviceConfiguration.Sections;
using DeviceConfiguration.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

namespace Configuration.Sections
{
  public class ServerIec104
  {
    /// <summary>
    /// Appends to the existing collections without clearing them, so it should be called on a new
    /// instance, as Iec104Svr does. Returns the result of the last group parse and leaves offset
    /// just past the TU records.
    /// </summary>
    public CfgResultCode FromByteArray(uint version, byte[] bytes, ref int offset)
    {
      var Result = SettingsServerIec104.FromByteArray(version, bytes, offset);

      if (Result != CfgResultCode.SUCCESS) return Result;

      // Skips by the header length stored at bytes 4-5 rather than by a fixed size, because the
      // header grows with the UTF-8 server name.
      offset += BitConverter.ToUInt16(bytes, offset + 4);

      for (int i = 0; i < SettingsServerIec104.ParameterGroupCount; i++)
      {
        var cfg = new ConfigurationGroup();
        Result = cfg.FromByteArray(version, bytes, offset);

        if (Result != CfgResultCode.SUCCESS) return Result;

        offset += cfg.FullLength;
        ConfigurationGroup.Add(cfg);
      }

      // TCElementCount gives the number of records that go into TSGroup.
      for (int i = 0; i < SettingsServerIec104.TCElementCount; i++)
      {
        var tCElementIec = new CardDataElementIec();
        tCElementIec.FromByteArray(version, bytes, offset);
        // Each record is 11 bytes: type 1, address 4, unique identifier 4, activity 1, group 1.
        // This matches the layout CopySignalGroup writes.
        offset += 11;

        TSGroup.Add(tCElementIec);
      }

      for (int i = 0; i < SettingsServerIec104.TIElementCount; i++)
      {
        var tIElementIec = new CardDataElementIec();
        tIElementIec.FromByteArray(version, bytes, offset);
        offset += 11;

        TIGroup.Add(tIElementIec);
      }

      for (int i = 0; i < SettingsServerIec104.TUElementCount; i++)
      {
        var tUElementIec = new CardDataElementIec();
        tUElementIec.FromByteArray(version, bytes, offset);
        offset += 11;

        TUGroup.Add(tUElementIec);
      }

      return Result;
    }
    public byte[] ToByteArray()
    {
      // The header gets the filtered counts because CopySignalGroup writes only those signals.
      // Unfiltered counts would make FromByteArray read past the data.
      byte[] ByteArray = SettingsServerIec104.ToByteArray(
         ConfigurationGroup.Count,
         TSGroup.Where(r=>r.ActivityIndicator==1 && r.ElementAddress!=0).Count(),
         TIGroup.Where(r => r.ActivityIndicator == 1 && r.ElementAddress != 0).Count(),
         TUGroup.Where(r => r.ActivityIndicator == 1 && r.ElementAddress != 0).Count());

      // The total is the header, plus every group's FullLength, plus 11 bytes per written signal.
      // For example, a 65-byte header with no groups and 2 TS, 1 TI and 0 TU active signals gives
      // 65 + 33 = 98 bytes. This relies on each group's ToByteArray length equaling its
      // FullLength.
      var bytesLength = ByteArray.Length + ConfigurationGroup.Sum(c => c.FullLength) +
        (TSGroup.Where(r => r.ActivityIndicator == 1 && r.ElementAddress != 0).Count() +
        TIGroup.Where(r => r.ActivityIndicator == 1 && r.ElementAddress != 0).Count() +
        TUGroup.Where(r => r.ActivityIndicator == 1 && r.ElementAddress != 0).Count() ) * 11;

      var bytes = new byte[bytesLength];
      int offset = 0;

      // This local function shares bytes and offset with the method, so the three signal groups
      // are written one after another.
      void CopySignalGroup(IList<CardDataElementIec> group)
      {
        foreach (var signal in group)
        {
          if (signal.ActivityIndicator != 1 || signal.ElementAddress == 0)
            continue;

          bytes[offset++] = signal.ElementTypeIdentifier;
          Array.Copy(BitConverter.GetBytes(signal.ElementAddress), 0, bytes, offset, 4);
          offset += 4;
          Array.Copy(BitConverter.GetBytes(signal.UniqueSignalIdentifier), 0, bytes, offset, 4);
          offset += 4;
          bytes[offset++] = signal.ActivityIndicator;
          bytes[offset++] = signal.GroupIdentifier;
        }
      }

      // The write order of header, groups, TS, TI, TU is the order FromByteArray reads.
      Buffer.BlockCopy(ByteArray, 0, bytes, offset, ByteArray.Length);
      offset += ByteArray.Length;
      foreach(var v in ConfigurationGroup)
      {
        var data = v.ToByteArray();
        Buffer.BlockCopy(data, 0, bytes, offset, data.Length);
        offset += data.Length;
      }
      CopySignalGroup(TSGroup);
      CopySignalGroup(TIGroup);
      CopySignalGroup(TUGroup);

      return bytes;
    }

    public SettingsServerIec104 SettingsServerIec104 { get; set; } = new SettingsServerIec104();
    public ObservableCollection<ConfigurationGroup> ConfigurationGroup { get; set; } = new ObservableCollection<ConfigurationGroup>();
    public ObservableCollection<CardDataElementIec> TSGroup { get; set; } = new ObservableCollection<CardDataElementIec>();
    public ObservableCollection<CardDataElementIec> TIGroup { get; set; } = new ObservableCollection<CardDataElementIec>();
    public ObservableCollection<CardDataElementIec> TUGroup { get; set; } = new ObservableCollection<CardDataElementIec>();
  }

  public class SettingsServerIec104 : Notifier
  {
    /// <summary>
    /// The length is 40 fixed bytes plus the UTF-8 name and a terminating zero. The default name
    /// has 6 two-byte Cyrillic letters and 12 ASCII characters, so the name takes 12 + 12 + 1 = 25
    /// bytes and FullLength is 65.
    /// </summary>
    public ushort FullLength
    {
      get
      {
        var bytesServerName = Encoding.UTF8.GetBytes(ServerName + '\0');
        return (ushort)(40 + bytesServerName.Length);
      }
    }                               /* Bytes: 2        */
    public string Signature { get; set; } = "S104"; /* Bytes: 4        */
    /// <summary>
    /// One byte at offset 6.
    /// </summary>
    public byte ServerNumber { get; set; }
    /// <summary>
    /// Filled on read. On write the counts come from ToByteArray's arguments, not from these four
    /// properties.
    /// </summary>
    public ushort ParameterGroupCount { get; set; } /* Bytes: 2        */
    public ushort TCElementCount { get; set; }      /* Bytes: 2        */
    public ushort TIElementCount { get; set; }      /* Bytes: 2        */
    public ushort TUElementCount { get; set; }      /* Bytes: 2        */
    public byte ChannelLevelAddressLength { get; set; } = 1;    /* Bytes: 1        */
    public byte ASDUCommonAddressLength { get; set; } = 2;    /* Bytes: 1        */
    public byte COTLength { get; set; } = 2;                  /* Bytes: 1        */
    public byte IOAAddressLength { get; set; } = 3;           /* Bytes: 1        */
    public ushort CommonAddress { get; set; } = 1;             /* Bytes: 2        */
    public ushort K { get; set; } = 12;                       /* Bytes: 2        */
    public ushort W { get; set; } = 8;                       /* Bytes: 2        */
    public byte T0 { get; set; } = 15;                        /* Bytes: 1        */
    public byte T1 { get; set; } = 15;                        /* Bytes: 1        */
    public byte T2 { get; set; } = 10;                        /* Bytes: 1        */
    public byte T3 { get; set; } = 10;                        /* Bytes: 1        */
    public ushort ConfirmationTimeout { get; set; } = 50;      /* Bytes: 2        */
    public ushort RetransmissionTimeout { get; set; } = 1000;      /* Bytes: 2        */
    public ushort ExpectedSynchronizationTime { get; set; } /* Bytes: 2        */
    public ushort SessionTerminationTimeout { get; set; } = 100;     /* Bytes: 2      */
    public byte TimeZoneAccounting { get; set; } = 1;         /* Bytes: 1        */
    public byte OneByteConfirmationFlag { get; set; } = 1;     /* Bytes: 1      */
    public byte TransmissionBufferClearance { get; set; } = 1; /* Bytes: 1      */
    public string ServerName { get; set; } = "Сервер IEC-101/104"; /* 40 + N */


    /// <summary>
    /// Decodes the fixed fields at their positions relative to offset, and takes the signature as
    /// it stands without checking it. SessionTerminationTimeout is read from 33 and
    /// ExpectedSynchronizationTime from 35, the same places ToByteArray writes them.
    /// </summary>
    public CfgResultCode FromByteArray(uint version, byte[] bytes, int offset)
    {
      Signature = Encoding.UTF8.GetString(bytes, offset + 0, 4);
      ServerNumber = bytes[offset + 6];
      ParameterGroupCount = BitConverter.ToUInt16(bytes, offset + 7);
      TCElementCount = BitConverter.ToUInt16(bytes, offset + 9);
      TIElementCount = BitConverter.ToUInt16(bytes, offset + 11);
      TUElementCount = BitConverter.ToUInt16(bytes, offset + 13);
      ChannelLevelAddressLength = bytes[offset + 15];
      ASDUCommonAddressLength = bytes[offset + 16];
      COTLength = bytes[offset + 17];
      IOAAddressLength = bytes[offset + 18];
      CommonAddress = BitConverter.ToUInt16(bytes, offset + 19);
      K = BitConverter.ToUInt16(bytes, offset + 21);
      W = BitConverter.ToUInt16(bytes, offset + 23);
      T0 = bytes[offset + 25];
      T1 = bytes[offset + 26];
      T2 = bytes[offset + 27];
      T3 = bytes[offset + 28];
      ConfirmationTimeout = BitConverter.ToUInt16(bytes, offset + 29);
      RetransmissionTimeout = BitConverter.ToUInt16(bytes, offset + 31);
      SessionTerminationTimeout = BitConverter.ToUInt16(bytes, offset + 33);
      ExpectedSynchronizationTime = BitConverter.ToUInt16(bytes, offset + 35);
      TimeZoneAccounting = bytes[offset + 37];
      OneByteConfirmationFlag = bytes[offset + 38];
      TransmissionBufferClearance = bytes[offset + 39];

      // The name length is the stored total minus 40, and Trim removes the terminator. A stored
      // length under 40 makes GetString throw.
      int FullLen = BitConverter.ToUInt16(bytes, offset + 4);
      ServerName = Encoding.UTF8.GetString(bytes, 40 + offset, FullLen - 40).Trim('\0');

      return CfgResultCode.SUCCESS;
    }
    /// <summary>
    /// Signature must encode to at least 4 UTF-8 bytes or Array.Copy throws; any extra bytes are
    /// dropped.
    /// </summary>
    public Byte[] ToByteArray(Int32 GroupsCount, int TSCount, int TICount, int TUCount)
    {
      // Byte array length
      Byte[] Result = new Byte[FullLength];

      // Copy Signature
      Array.Copy(Encoding.UTF8.GetBytes(Signature), 0, Result, 0, 4);
      // Copy Length

      Array.Copy(BitConverter.GetBytes(FullLength), 0, Result, 4, 2);
      Result[6] = ServerNumber;

      // GetBytes of an Int32 gives 4 bytes and only the first 2 are copied. On a little-endian
      // host these are the low 16 bits, so counts above 65535 are truncated.
      Array.Copy(BitConverter.GetBytes(GroupsCount), 0, Result, 7, 2);
      Array.Copy(BitConverter.GetBytes(TSCount), 0, Result, 9, 2);
      Array.Copy(BitConverter.GetBytes(TICount), 0, Result, 11, 2);
      Array.Copy(BitConverter.GetBytes(TUCount), 0, Result, 13, 2);
      Result[15] = ChannelLevelAddressLength;
      Result[16] = ASDUCommonAddressLength;
      Result[17] = COTLength;
      Result[18] = IOAAddressLength;
      Array.Copy(BitConverter.GetBytes(CommonAddress), 0, Result, 19, 2);
      Array.Copy(BitConverter.GetBytes(K), 0, Result, 21, 2);
      Array.Copy(BitConverter.GetBytes(W), 0, Result, 23, 2);
      Result[25] = T0;
      Result[26] = T1;
      Result[27] = T2;
      Result[28] = T3;
      Array.Copy(BitConverter.GetBytes(ConfirmationTimeout), 0, Result, 29, 2);
      Array.Copy(BitConverter.GetBytes(RetransmissionTimeout), 0, Result, 31, 2);
      Array.Copy(BitConverter.GetBytes(SessionTerminationTimeout), 0, Result, 33, 2);
      Array.Copy(BitConverter.GetBytes(ExpectedSynchronizationTime), 0, Result, 35, 2);
      Result[37] = TimeZoneAccounting;
      Result[38] = OneByteConfirmationFlag;
      Result[39] = TransmissionBufferClearance;
      // Uses the same encoding as FullLength, so the name and its zero fill the array exactly to
      // its end.
      var bytes=Encoding.UTF8.GetBytes(ServerName + '\0');
      bytes.CopyTo(Result, 40);

      // Return Result
      return Result;
    }
    public void UpdateData()
    {
      // Passes null as the property name, which under the INotifyPropertyChanged convention marks
      // every property as changed. The auto-properties set by FromByteArray raise no notifications
      // of their own.
      NotifyPropertyChanged(null);
    }
  }
}
