/*
 * Reads and writes one server record: a settings header, then configuration groups, then TS, TI
 * and TU lists of 11-byte signal elements. The header's stored length says where the groups start,
 * and its counts say how many groups and elements follow. ToByteArray therefore passes counts
 * matching exactly what it emits. Only elements with ActivityIndicator 1 and a nonzero
 * ElementAddress are counted and written, so others are left out of the saved record.
 */
using DeviceConfiguration.Sections;
using DeviceConfiguration;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using DeviceConfiguration.Utils;

namespace Configuration.Sections
{
    public class ServerIec101 
    {

        public CfgResultCode FromByteArray(uint version, byte[] bytes, ref int offset)
        {
            // The header is parsed without moving offset; the next line skips it using the length
            // stored at bytes 4 and 5.
            CfgResultCode error = SettingsServerIec101.FromByteArray(version, bytes, offset);
            if (error != CfgResultCode.SUCCESS)
                return error;

            offset = offset + BitConverter.ToUInt16(bytes, offset + 4);
            // Groups and elements are appended, not cleared, so parsing into a used instance keeps
            // its old entries ahead of the new ones.
            for (int i = 0; i < SettingsServerIec101.ParameterGroupCount; i++)
            {
                ConfigurationGroup pg = new ConfigurationGroup();
                error = pg.FromByteArray(version, bytes, offset);
                if (error != CfgResultCode.SUCCESS)
                    return error;

                offset = offset + pg.FullLength;
                ConfigurationGroup.Add(pg);
            }
            // Elements counted as TC go to TSGroup. Each takes a fixed 11 bytes, and only the
            // header and group results decide the returned code.
            for (int i = 0; i < SettingsServerIec101.TCElementCount; i++)
            {
                CardDataElementIec ts = new CardDataElementIec();
                ts.FromByteArray(version, bytes, offset);
                offset = offset + 11;
                TSGroup.Add(ts);
            }
            for (int i = 0; i < SettingsServerIec101.TIElementCount; i++)
            {
                CardDataElementIec ti = new CardDataElementIec();
                ti.FromByteArray(version, bytes, offset);
                offset = offset + 11;
                TIGroup.Add(ti);
            }
            for (int i = 0; i < SettingsServerIec101.TUElementCount; i++)
            {
                CardDataElementIec tu = new CardDataElementIec();
                tu.FromByteArray(version, bytes, offset);
                offset = offset + 11;
                TUGroup.Add(tu);
            }
            return error;
        }

        public byte[] ToByteArray()
        {
            // The same activity and address filter appears here, in fullLength and in
            // CopySignalGroup, so header counts, buffer size and written records agree.
            byte[] bytes = SettingsServerIec101.ToByteArray(ConfigurationGroup.Count, TSGroup.Where(r => r.ActivityIndicator == 1 && r.ElementAddress != 0).Count(),
               TIGroup.Where(r => r.ActivityIndicator == 1 && r.ElementAddress != 0).Count(),
               TUGroup.Where(r => r.ActivityIndicator == 1 && r.ElementAddress != 0).Count());

            // For example, a 61-byte header, one 20-byte group and 3 TS, 2 TI and 1 TU active
            // elements give 61 + 20 + 6 × 11 = 147 bytes.
            int fullLength = bytes.Length + ConfigurationGroup.Sum(cfg => cfg.FullLength) + (TSGroup.Where(r => r.ActivityIndicator == 1 && r.ElementAddress != 0).Count() +
                TIGroup.Where(r => r.ActivityIndicator == 1 && r.ElementAddress != 0).Count() + TUGroup.Where(r => r.ActivityIndicator == 1 && r.ElementAddress != 0).Count()) * 11;
            byte[] toByteArray = new byte[fullLength];

            int offset = 0;

            // Writes each kept element as type (1 byte), address (4), unique id (4), activity (1)
            // and group (1), 11 bytes in all, advancing the shared offset.
            void CopySignalGroup(IEnumerable<CardDataElementIec> group)
            {
                foreach (CardDataElementIec item in group)
                {
                    if (item.ActivityIndicator == 1 && item.ElementAddress != 0)
                    {
                        toByteArray[offset++] = item.ElementTypeIdentifier;
                        Array.Copy(BitConverter.GetBytes(item.ElementAddress), 0, toByteArray, offset, sizeof(uint));
                        offset += sizeof(uint);
                        Array.Copy(BitConverter.GetBytes(item.UniqueSignalIdentifier), 0, toByteArray, offset, sizeof(uint));
                        offset += sizeof(uint);
                        toByteArray[offset++] = item.ActivityIndicator;
                        toByteArray[offset++] = item.GroupIdentifier;
                    }
                }
            }

            // The order must match FromByteArray: header, groups, then TS, TI and TU elements.
            Buffer.BlockCopy(bytes, 0, toByteArray, offset, bytes.Length);
            offset = offset + bytes.Length;

            foreach (ConfigurationGroup cfg in ConfigurationGroup)
            {
                byte[] cfgBytes = cfg.ToByteArray();
                Buffer.BlockCopy(cfgBytes, 0, toByteArray, offset, cfgBytes.Length);
                offset = offset + cfgBytes.Length;
            }

            CopySignalGroup(TSGroup);
            CopySignalGroup(TIGroup);
            CopySignalGroup(TUGroup);

            return toByteArray;
        }

        /// <summary>
        /// Type 1 selects TSGroup, 2 TIGroup and 3 TUGroup, and any other value gives an empty set.
        /// Every element counts, active or not, and a repeated id appears once.
        /// </summary>
        public HashSet<uint> GetHashSetByType(int type)
        {
            HashSet<uint> identifiers = new HashSet<uint>();
            if (type == 1)
            {
                foreach (CardDataElementIec ts in TSGroup)
                    identifiers.Add(ts.UniqueSignalIdentifier);
            }
            else if (type == 2)
            {
                foreach (CardDataElementIec ti in TIGroup)
                    identifiers.Add(ti.UniqueSignalIdentifier);
            }
            else if (type == 3)
            {
                foreach (CardDataElementIec tu in TUGroup)
                    identifiers.Add(tu.UniqueSignalIdentifier);
            }
            return identifiers;
        }

        public SettingsServerIec101 SettingsServerIec101 { get; set; } = new SettingsServerIec101();
        public ObservableCollection<ConfigurationGroup> ConfigurationGroup { get; set; } = new ObservableCollection<ConfigurationGroup>();
        public ObservableCollection<CardDataElementIec> TSGroup { get; set; } = new ObservableCollection<CardDataElementIec>();
        public ObservableCollection<CardDataElementIec> TIGroup { get; set; } = new ObservableCollection<CardDataElementIec>();
        public ObservableCollection<CardDataElementIec> TUGroup { get; set; } = new ObservableCollection<CardDataElementIec>();
    }
}
