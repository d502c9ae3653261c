/*
 * Holds the per-device settings header, including version 3 fields for oscillogram and log file
 * downloads, and converts it to and from bytes. The header is 14 bytes below version 3 and 30
 * bytes from version 3 on, followed by the device name and object name, each NUL-terminated UTF-8.
 * FullLength depends on the stored _version, so GetFullLength, FromByteArray and ToByteArray each
 * set it before measuring. Log download permissions are kept as exactly ten items with LogIds
 * 1–10; EnsureLogPermissions enforces this before they are read, written or copied.
 */
using DeviceConfiguration.Utils;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace Configuration.Sections
{
    /// <summary>
    /// One log download switch stored as a byte. IsAllowed exposes it as a bool for binding, and
    /// Name, Hint and Changed are left out of XML serialization.
    /// </summary>
    public class LogDownloadPermissionItem : Notifier
    {
        private byte allowed;

        public byte LogId { get; set; }

        [XmlIgnore]
        public string Name { get; set; } = "";

        [XmlIgnore]
        public string Hint { get; set; } = "";

        [XmlIgnore]
        public Action Changed { get; set; }

        public byte Allowed
        {
            get => allowed;
            // Setting the same value does nothing. Otherwise both Allowed and IsAllowed are
            // reported as changed, and Changed is invoked afterwards.
            set
            {
                if (allowed == value)
                {
                    return;
                }
                allowed = value;
                NotifyPropertyChanged(nameof(Allowed));
                NotifyPropertyChanged(nameof(IsAllowed));
                Changed?.Invoke();
            }
        }

        [XmlIgnore]
        public bool IsAllowed
        {
            get => allowed != 0;
            // Any nonzero byte reads as true, while setting true stores 1.
            set => Allowed = value ? (byte)1 : (byte)0;
        }
    }

    public class SettingsDeviceConfig : Notifier
    {
        /// <summary>
        /// Version 1 layout: signature 0–3, length 4–5, DeviceID 6–7, address 8, sync code 9,
        /// element count 10–11 and timeout 12–13.
        /// </summary>
        private const int HeaderSizeV1 = 14;
        /// <summary>
        /// Version 3 adds the oscillogram flag at 14, OscExtension at 15, LogFileExtension at 16,
        /// DeviceTypeForLogs at 17–18, the time zone flag at 19 and ten permission bytes at 20–29.
        /// </summary>
        private const int HeaderSizeV3 = 30;
        private const int LogPermissionsCount = 10;
        private uint _version = 1;
        private byte allowOscillogramDownload;
        private byte useRtuTimeZoneInFileNames;

        /// <summary>
        /// Records version before reading FullLength, so the header size matches that version.
        /// </summary>
        public ushort GetFullLength(uint version)
        {
            _version = version;
            return FullLength;
        }

        public string Signature { get; set; } = "MbDv"; //4
        /// <summary>
        /// For example, DeviceName "Dev" and ObjectName "Obj" give 8 name bytes, so the length is
        /// 22 in version 1 and 38 in version 3.
        /// </summary>
        public ushort FullLength
        {
            get
            {
                var nameArr = Encoding.UTF8.GetBytes(DeviceName + '\0' + ObjectName + '\0');
                return (ushort)(GetHeaderSize(_version) + nameArr.Length);
            }
        }

        private static int GetHeaderSize(uint version)
        {
            // Every version below 3, including 2, uses the 14-byte header.
            return version < 3 ? HeaderSizeV1 : HeaderSizeV3;
        }

        public ushort DeviceID { get; set; } //2
        public byte DeviceAddress { get; set; } //1
        public byte SyncMethodCode { get; set; } //1
        public ushort MemoryMapElementCount { get; set; } //2
        public ushort TimeOutDevice { get; set; } = 1000; //2
        public byte AllowOscillogramDownload
        {
            get => allowOscillogramDownload;
            // Unlike LogDownloadPermissionItem.Allowed, this raises notifications even when the
            // value is unchanged.
            set
            {
                allowOscillogramDownload = value;
                NotifyPropertyChanged(nameof(AllowOscillogramDownload));
                NotifyPropertyChanged(nameof(IsOscillogramDownloadAllowed));
            }
        } //1
        public byte OscExtension { get; set; } = 1; //1
        public byte LogFileExtension { get; set; } //1
        public ushort DeviceTypeForLogs { get; set; } //2
        public byte UseRtuTimeZoneInFileNames
        {
            get => useRtuTimeZoneInFileNames;
            set
            {
                useRtuTimeZoneInFileNames = value;
                NotifyPropertyChanged(nameof(UseRtuTimeZoneInFileNames));
                NotifyPropertyChanged(nameof(IsUseRtuTimeZoneInFileNames));
            }
        } //1
        public ObservableCollection<LogDownloadPermissionItem> LogDownloadPermissions { get; set; } = CreateDefaultLogPermissions();
        public string DeviceName { get; set; } = "";
        public string ObjectName { get; set; } = "";

        [XmlIgnore]
        public bool IsOscillogramDownloadAllowed
        {
            get => AllowOscillogramDownload != 0;
            set => AllowOscillogramDownload = value ? (byte)1 : (byte)0;
        }

        [XmlIgnore]
        public bool IsUseRtuTimeZoneInFileNames
        {
            get => UseRtuTimeZoneInFileNames != 0;
            set => UseRtuTimeZoneInFileNames = value ? (byte)1 : (byte)0;
        }

        private static ObservableCollection<LogDownloadPermissionItem> CreateDefaultLogPermissions()
        {
            var permissions = new ObservableCollection<LogDownloadPermissionItem>();
            for (byte i = 1; i <= LogPermissionsCount; i++)
            {
                permissions.Add(new LogDownloadPermissionItem { LogId = i });
            }
            return permissions;
        }

        /// <summary>
        /// A list that is null or not exactly ten items long is replaced by ten fresh items.
        /// Allowed is carried over from the last min(count, 10) old items into the first slots: 12
        /// old items copy old[2..11], while 4 old items fill slots 0–3 and leave the rest at 0. The
        /// fresh items have empty Name and Hint and no Changed callback. LogIds are then renumbered
        /// 1–10 in every case.
        /// </summary>
        public void EnsureLogPermissions()
        {
            if (LogDownloadPermissions == null || LogDownloadPermissions.Count != LogPermissionsCount)
            {
                var old = LogDownloadPermissions;
                LogDownloadPermissions = CreateDefaultLogPermissions();
                if (old != null)
                {
                    var start = old.Count - Math.Min(old.Count, LogPermissionsCount);
                    for (int i = 0; i < Math.Min(old.Count, LogPermissionsCount); i++)
                    {
                        LogDownloadPermissions[i].Allowed = old[start + i].Allowed;
                    }
                }
            }

            for (int i = 0; i < LogDownloadPermissions.Count; i++)
            {
                LogDownloadPermissions[i].LogId = (byte)(i + 1);
            }
        }

        /// <summary>
        /// Copies polling and file settings only; DeviceID, address, element count and names stay
        /// as they are. Both lists are normalized first because the loop indexes ten items on each
        /// side, so the source's list may be replaced as well.
        /// </summary>
        public void CopyPollingAndFileSettingsFrom(SettingsDeviceConfig source)
        {
            if (source == null)
            {
                return;
            }

            TimeOutDevice = source.TimeOutDevice;
            SyncMethodCode = source.SyncMethodCode;
            AllowOscillogramDownload = source.AllowOscillogramDownload;
            OscExtension = source.OscExtension;
            LogFileExtension = source.LogFileExtension;
            DeviceTypeForLogs = source.DeviceTypeForLogs;
            UseRtuTimeZoneInFileNames = source.UseRtuTimeZoneInFileNames;

            EnsureLogPermissions();
            source.EnsureLogPermissions();
            for (int i = 0; i < LogPermissionsCount; i++)
            {
                LogDownloadPermissions[i].Allowed = source.LogDownloadPermissions[i].Allowed;
            }
        }

        public DeviceConfiguration.CfgResultCode FromByteArray(byte[] bytes, ref int offset, uint version = 1)
        {
            _version = version;
            // Normalizing first guarantees ten items for the permission loop below.
            EnsureLogPermissions();

            Signature = System.Text.Encoding.UTF8.GetString(bytes, offset, 4);
            var fullLength = BitConverter.ToUInt16(bytes, 4 + offset);
            DeviceID = BitConverter.ToUInt16(bytes, offset + 6);
            DeviceAddress = bytes[8 + offset];
            SyncMethodCode = bytes[9 + offset];
            MemoryMapElementCount = BitConverter.ToUInt16(bytes, offset + 10);
            TimeOutDevice = BitConverter.ToUInt16(bytes, offset + 12);
            var headerSize = GetHeaderSize(version);
            // Below version 3, these fields are not read and keep their current values.
            if (version >= 3)
            {
                AllowOscillogramDownload = bytes[offset + HeaderSizeV1];
                OscExtension = bytes[offset + 15];
                LogFileExtension = bytes[offset + 16];
                DeviceTypeForLogs = BitConverter.ToUInt16(bytes, offset + 17);
                UseRtuTimeZoneInFileNames = bytes[offset + 19];
                for (int i = 0; i < LogPermissionsCount; i++)
                {
                    LogDownloadPermissions[i].Allowed = bytes[offset + 20 + i];
                }
            }
            // The final NUL is left out before splitting, so "Dev\0Obj\0" yields ["Dev", "Obj"]. A
            // stored length of headerSize + 1 or less gives an empty string, and both names become
            // empty.
            var len = fullLength > headerSize + 1 ? fullLength - headerSize - 1 : 0;
            var nameArr = System.Text.Encoding.UTF8.GetString(bytes, headerSize + offset, len).Split('\0');
            DeviceName = nameArr.Length > 0 ? nameArr[0] : "";
            ObjectName = nameArr.Length > 1 ? nameArr[1] : "";
            // Advances by the stored length, not by the recomputed FullLength.
            offset = offset + fullLength;
            return DeviceConfiguration.CfgResultCode.SUCCESS;
        }

        /// <summary>
        /// memoryMapCount comes from the caller, which passes the actual element count, instead of
        /// MemoryMapElementCount. The name bytes start right after the header size for the given
        /// version.
        /// </summary>
        public byte[] ToByteArray(ushort memoryMapCount, uint version = 1)
        {
            _version = version;
            EnsureLogPermissions();
            var nameArr = System.Text.Encoding.UTF8.GetBytes(DeviceName + '\0' + ObjectName + '\0');
            var headArr = new byte[FullLength];
            var headerSize = GetHeaderSize(version);
            Array.Copy(System.Text.Encoding.UTF8.GetBytes(Signature), 0, headArr, 0, 4);
            Array.Copy(BitConverter.GetBytes(FullLength), 0, headArr, 4, 2);
            Array.Copy(BitConverter.GetBytes(DeviceID), 0, headArr, 6, 2);
            headArr[8] = DeviceAddress;
            headArr[9] = SyncMethodCode;
            Array.Copy(BitConverter.GetBytes(memoryMapCount), 0, headArr, 10, 2);
            Array.Copy(BitConverter.GetBytes(TimeOutDevice), 0, headArr, 12, 2);
            if (version >= 3)
            {
                headArr[HeaderSizeV1] = AllowOscillogramDownload;
                headArr[15] = OscExtension;
                headArr[16] = LogFileExtension;
                Array.Copy(BitConverter.GetBytes(DeviceTypeForLogs), 0, headArr, 17, 2);
                headArr[19] = UseRtuTimeZoneInFileNames;
                for (int i = 0; i < LogPermissionsCount; i++)
                {
                    headArr[20 + i] = LogDownloadPermissions[i].Allowed;
                }
            }
            Array.Copy(nameArr, 0, headArr, headerSize, nameArr.Length);
            return headArr;
        }
    }
}
