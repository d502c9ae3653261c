/*
 * Holds the list of IEC-101/104 server configurations that make up one configuration section, and
 * converts that list to and from its byte form. FromByteArray walks a byte span and lets each
 * ServerIec104 parse itself and advance a shared offset. ToByteArray joins each server's bytes in
 * list order, so list order is also byte order. The static factories build preset layouts: two
 * servers with plain groups, two servers with prefilled signals, or one server with a fixed
 * eight-group set. EnsureHardcodedDinGroups brings a loaded configuration in line with that
 * eight-group set and keeps any existing group whose identifier already matches.
 */
using DeviceConfiguration;
using DeviceConfiguration.Sections;
using DeviceConfiguration.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace Configuration.Sections
{
  public class Iec104Svr : IBodySection
  {
    public Iec104Svr(uint version)
    {
      Version = version;
    }
    public Iec104Svr(uint address, uint version)
    {
      Version = version;
    }
    public ObservableCollection<ServerIec104> ServerIec104List { get; set; } = new ObservableCollection<ServerIec104>();
    /// <summary>
    /// The initial value 1 is overwritten by both constructors.
    /// </summary>
    public uint Version { get; set; } = 1;

    public uint GetVersion()
    {
      return Version;
    }
    /// <summary>
    /// Looks up a TU element by its unique signal identifier in the first server. Returns null when
    /// nothing matches, and the indexer throws ArgumentOutOfRangeException if the list is empty.
    /// </summary>
    public CardDataElementIec GetTUElementByID_FromS1(uint id)
    {
      return ServerIec104List[0].TUGroup.FirstOrDefault(r => r.UniqueSignalIdentifier == id);
    }
    /// <summary>
    /// Does the same lookup in the second server, so it needs at least two servers. The
    /// single-server preset from GetDefaultConfigDIN has only one.
    /// </summary>
    public CardDataElementIec GetTUElementByID_FromS2(uint id)
    {
      return ServerIec104List[1].TUGroup.FirstOrDefault(r => r.UniqueSignalIdentifier == id);
    }
    /// <summary>
    /// Replaces the whole list. The version is passed down to each server but is not stored in
    /// Version.
    /// </summary>
    public CfgResultCode FromByteArray(uint version, byte[] bytes, int offset, int size)
    {
      ServerIec104List.Clear();
      // comp keeps the start position, so offset - comp is the number of bytes consumed. For
      // example, with offset 100 and size 200, servers are read until offset reaches 300. A size
      // of 0 leaves the list empty.
      var comp = offset;
      while (offset - comp < size)
      {
        ServerIec104 SMTP = new ServerIec104();
        // The server advances offset past its own header, groups and 11-byte signal records, so
        // the next server starts right after it.
        SMTP.FromByteArray(version, bytes, ref offset);
        ServerIec104List.Add(SMTP);
      }
      return CfgResultCode.SUCCESS;
    }
    public Byte[] ToByteArray(uint version)
    {
      // Byte array length
      Byte[] Result = new Byte[0];

      // Each Concat/ToArray pair builds a new array. The final length is the sum of the server
      // lengths, with nothing placed between them.
      foreach (ServerIec104 item in ServerIec104List)
        Result = Result.Concat(item.ToByteArray()).ToArray();

      return Result;
    }
    /// <summary>
    /// Builds two servers, numbered 0 and 1, each with four groups whose identifiers are 0 to 3 and
    /// with no signals.
    /// </summary>
    public static Iec104Svr GetDefaultConfig(uint version = 1)
    {
      var device = new Iec104Svr(version);

      var server = new ServerIec104();

      for (int i = 0; i < 4; i++)
      {
        server.ConfigurationGroup.Add(new ConfigurationGroup()
        {
          GroupIdentifier = (byte)i //GroupIdentifier IEC-104
        });
      }

      server.SettingsServerIec104.ServerName = "Сервер IEC-101/104 №1";
      server.SettingsServerIec104.ServerNumber = 0;

      device.ServerIec104List.Add(server);

      server = new ServerIec104();

      for (int i = 0; i < 4; i++)
      {
        server.ConfigurationGroup.Add(new ConfigurationGroup()
        {
          GroupIdentifier = (byte)i //GroupIdentifier IEC-104
        });
      }

      server.SettingsServerIec104.ServerName = "Сервер IEC-101/104 №2";
      server.SettingsServerIec104.ServerNumber = 1;

      device.ServerIec104List.Add(server);

      return device;
    }
    public static Iec104Svr GetDefaultConfigExtension(uint version = 1)
    {
      var device = new Iec104Svr(version);

      var server = new ServerIec104();

      // Unlike GetDefaultConfig, the group identifiers here run from 1 to 4.
      for (int i = 1; i < 5; i++)
      {
        server.ConfigurationGroup.Add(new ConfigurationGroup()
        {
          GroupIdentifier = (byte)i //GroupIdentifier IEC-104
        });
      }

      // One pass of i from 0 to 10 yields 21 TS elements and 10 TI elements. The TS elements are
      // 11 with low code 1 at addresses 10-20 and 10 with low code 2 at addresses 20-29. The TI
      // elements are 6 with low code 7 at addresses 30-35 and 4 with low code 8 at addresses
      // 40-43.
      for (int i = 0; i < 11; i++)
      {
        // The identifier puts i in bits 16 and up, then ORs in 0x1000 and a low code. For i = 3
        // and code 1 that is 0x30000 | 0x1000 | 1 = 0x31001.
        server.TSGroup.Add(new CardDataElementIec()
        {
          ElementTypeIdentifier = 1,
          UniqueSignalIdentifier = (uint)(i << 16 | 0x1000 | 1), //4096
          ElementAddress = (uint)(i + 10)
        });

        if (i < 10)
          server.TSGroup.Add(new CardDataElementIec()
          {
            ElementTypeIdentifier = 1,
            UniqueSignalIdentifier = (uint)(i << 16 | 0x1000 | 2), //4096
            ElementAddress = (uint)(i + 20)
          });

        if (i < 6)
          server.TIGroup.Add(new CardDataElementIec()
          {
            ElementTypeIdentifier = 2,
            UniqueSignalIdentifier = (uint)(i << 16 | 0x1000 | 7), //4096
            ElementAddress = (uint)(i + 30)
          });

        if (i < 4)
          server.TIGroup.Add(new CardDataElementIec()
          {
            ElementTypeIdentifier = 2,
            UniqueSignalIdentifier = (uint)(i << 16 | 0x1000 | 8), //4096
            ElementAddress = (uint)(i + 40)
          });
      }

      server.SettingsServerIec104.ServerName = "Сервер IEC-101/104 №1";
      server.SettingsServerIec104.ServerNumber = 0;

      device.ServerIec104List.Add(server);

      // The second server repeats the first one's groups and signals exactly; only the name and
      // number differ.
      server = new ServerIec104();

      for (int i = 1; i < 5; i++)
      {
        server.ConfigurationGroup.Add(new ConfigurationGroup()
        {
          GroupIdentifier = (byte)i //GroupIdentifier IEC-104
        });
      }

      for (int i = 0; i < 11; i++)
      {
        server.TSGroup.Add(new CardDataElementIec()
        {
          ElementTypeIdentifier = 1,
          UniqueSignalIdentifier = (uint)(i << 16 | 0x1000 | 1), //4096
          ElementAddress = (uint)(i + 10)
        });

        if (i < 10)
          server.TSGroup.Add(new CardDataElementIec()
          {
            ElementTypeIdentifier = 1,
            UniqueSignalIdentifier = (uint)(i << 16 | 0x1000 | 2), //4096
            ElementAddress = (uint)(i + 20)
          });

        if (i < 6)
          server.TIGroup.Add(new CardDataElementIec()
          {
            ElementTypeIdentifier = 2,
            UniqueSignalIdentifier = (uint)(i << 16 | 0x1000 | 7), //4096
            ElementAddress = (uint)(i + 30)
          });

        if (i < 4)
          server.TIGroup.Add(new CardDataElementIec()
          {
            ElementTypeIdentifier = 2,
            UniqueSignalIdentifier = (uint)(i << 16 | 0x1000 | 8), //4096
            ElementAddress = (uint)(i + 40)
          });
      }

      server.SettingsServerIec104.ServerName = "Сервер IEC-101/104 №2";
      server.SettingsServerIec104.ServerNumber = 1;

      device.ServerIec104List.Add(server);

      return device;
    }

    /// <summary>
    /// Builds a single server holding the eight groups from CreateDefaultDinGroups.
    /// SessionTerminationTimeout is raised from its default of 100 to 1000.
    /// </summary>
    public static Iec104Svr GetDefaultConfigDIN(uint version = 1)
    {
      var device = new Iec104Svr(version);
      var server = new ServerIec104();

      foreach (var group in CreateDefaultDinGroups())
        server.ConfigurationGroup.Add(group);

      server.SettingsServerIec104.ServerName = "Сервер IEC-101/104";
      server.SettingsServerIec104.ServerNumber = 0;
      server.SettingsServerIec104.SessionTerminationTimeout = 1000;
      device.ServerIec104List.Add(server);

      return device;
    }

    /// <summary>
    /// Builds new group objects on every call, so each caller gets instances it can add to a
    /// collection without sharing them. Identifiers run from 1 to 8, and GroupSurveyASDU equals the
    /// identifier.
    /// </summary>
    public static List<ConfigurationGroup> CreateDefaultDinGroups()
    {
      return new List<ConfigurationGroup>
      {
        new ConfigurationGroup
        {
          // The first three groups use AnalogValue with ASDU type 1. The remaining five use
          // FloatingPoint with ASDU type 13 and a NaN AbsoluteAperture.
          GroupName = "DI",
          GroupIdentifier = 1,
          DataType = (byte)Iec104DataType.AnalogValue,
          BackgroundScanningASDUType = 1,
          GeneralSurveyASDUType = 1,
          GroupSurveyASDU = 1
        },
        new ConfigurationGroup
        {
          GroupName = "DO",
          GroupIdentifier = 2,
          DataType = (byte)Iec104DataType.AnalogValue,
          BackgroundScanningASDUType = 1,
          GeneralSurveyASDUType = 1,
          GroupSurveyASDU = 2
        },
        new ConfigurationGroup
        {
          GroupName = "FLDO",
          GroupIdentifier = 3,
          DataType = (byte)Iec104DataType.AnalogValue,
          BackgroundScanningASDUType = 1,
          GeneralSurveyASDUType = 1,
          GroupSurveyASDU = 3
        },
        new ConfigurationGroup
        {
          GroupName = "AI 20мА",
          GroupIdentifier = 4,
          DataType = (byte)Iec104DataType.FloatingPoint,
          BackgroundScanningASDUType = 13,
          GeneralSurveyASDUType = 13,
          GroupSurveyASDU = 4,
          AbsoluteAperture = float.NaN
        },
        new ConfigurationGroup
        {
          GroupName = "AO 20мА",
          GroupIdentifier = 5,
          DataType = (byte)Iec104DataType.FloatingPoint,
          BackgroundScanningASDUType = 13,
          GeneralSurveyASDUType = 13,
          GroupSurveyASDU = 5,
          AbsoluteAperture = float.NaN
        },
        new ConfigurationGroup
        {
          GroupName = "AI 1960мА(KIS)",
          GroupIdentifier = 6,
          DataType = (byte)Iec104DataType.FloatingPoint,
          BackgroundScanningASDUType = 13,
          GeneralSurveyASDUType = 13,
          GroupSurveyASDU = 6,
          AbsoluteAperture = float.NaN
        },
        new ConfigurationGroup
        {
          GroupName = "AI 600V(8U)",
          GroupIdentifier = 7,
          DataType = (byte)Iec104DataType.FloatingPoint,
          BackgroundScanningASDUType = 13,
          GeneralSurveyASDUType = 13,
          GroupSurveyASDU = 7,
          AbsoluteAperture = float.NaN
        },
        new ConfigurationGroup
        {
          GroupName = "FLAO",
          GroupIdentifier = 8,
          DataType = (byte)Iec104DataType.FloatingPoint,
          BackgroundScanningASDUType = 13,
          GeneralSurveyASDUType = 13,
          GroupSurveyASDU = 8,
          AbsoluteAperture = float.NaN
        }
      };
    }

    /// <summary>
    /// A null list is left alone. An empty list is filled with the server from GetDefaultConfigDIN
    /// for the current Version. Otherwise each server's groups are reconciled against the eight
    /// default groups.
    /// </summary>
    public void EnsureHardcodedDinGroups()
    {
      if (ServerIec104List == null)
        return;

      if (ServerIec104List.Count == 0)
      {
        foreach (var server in GetDefaultConfigDIN(Version).ServerIec104List)
          ServerIec104List.Add(server);
        return;
      }

      // A fresh default list is made for each server, so default groups inserted into one server
      // are never shared with another.
      foreach (var server in ServerIec104List)
        SyncDinGroups(server.ConfigurationGroup, CreateDefaultDinGroups());
    }

    private static void SyncDinGroups(ObservableCollection<ConfigurationGroup> actual, List<ConfigurationGroup> expected)
    {
      // The collection is left untouched, order included, when it already holds exactly the
      // expected identifiers.
      if (actual == null || HasSameGroupIds(actual, expected))
        return;

      // When identifiers are duplicated, only the first group with that identifier is kept.
      var actualById = actual.GroupBy(g => g.GroupIdentifier)
        .ToDictionary(g => g.Key, g => g.First());

      // Clearing and re-adding rebuilds the collection in expected order, and groups whose
      // identifier is not expected are dropped. Example: identifiers 1, 2, 2, 9 become the
      // existing groups 1 and 2, followed by new defaults 3 to 8.
      actual.Clear();

      foreach (var expectedGroup in expected)
      {
        if (actualById.TryGetValue(expectedGroup.GroupIdentifier, out var actualGroup))
          actual.Add(actualGroup);
        else
          actual.Add(expectedGroup);
      }
    }

    /// <summary>
    /// Returns true only when the counts are equal, actual has no duplicates and the sorted
    /// identifiers match. So 2, 1, 3…8 matches 1…8, because order is ignored.
    /// </summary>
    private static bool HasSameGroupIds(IList<ConfigurationGroup> actual, IList<ConfigurationGroup> expected)
    {
      if (actual == null || actual.Count != expected.Count)
        return false;

      var actualIds = actual.Select(g => g.GroupIdentifier).ToList();
      if (actualIds.Count != actualIds.Distinct().Count())
        return false;

      return actualIds.OrderBy(id => id)
        .SequenceEqual(expected.Select(g => g.GroupIdentifier).OrderBy(id => id));
    }
  }
}
