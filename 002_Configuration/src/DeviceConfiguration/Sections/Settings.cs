/*
 * Holds the set points of the device ("Settings", "SettingsExt0/1"): a 2-byte count, one 35-byte
 * SetPoint record each, then the UTF-8 names, each ended by a null. The program fills the list from
 * the set-point description of the firmware version, so the USPD and extension defaults are empty.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

namespace DeviceConfiguration.Sections
{
    /// <summary>
    /// Уставки устройства
    /// </summary>
    public class Settings : IBodySection
    {
        public ushort Count { get { return (ushort)SetPoints.Count; } }

        public ObservableCollection<SetPoint> SetPoints { get; set; } = new ObservableCollection<SetPoint>();

        public uint Version { get; set; } = 1;

        private const int MinSectionSize = 2;

        public Settings(uint version)
        {
            Version = version;
        }

        public uint GetVersion() { return Version; }

        public CfgResultCode FromByteArray(uint version, byte[] bytes, int offset, int size)
        {
            if (bytes == null || offset < 0 || size < MinSectionSize || bytes.Length - offset < size)
            {
                return CfgResultCode.INVALID_ARGUMENTS;
            }

            ushort count = BitConverter.ToUInt16(bytes, offset);
            if ((long)count * SetPoint.RecordSize > size - MinSectionSize)
            {
                return CfgResultCode.INVALID_SECTION_SIZE;
            }

            SetPoints.Clear();
            offset += MinSectionSize;
            for (int i = 0; i < count; i++)
            {
                SetPoints.Add(SetPoint.FromByteArray(bytes, offset));
                offset += SetPoint.RecordSize;
            }

            int len = size - MinSectionSize - SetPoints.Count * SetPoint.RecordSize - 1;
            if (len > 0)
            {
                string[] n = Encoding.UTF8.GetString(bytes, offset, len).Split('\0');
                if (count == n.Length)
                {
                    for (int i = 0; i < count; i++)
                    {
                        SetPoints[i].Name = n[i];
                    }
                }
            }
            return CfgResultCode.SUCCESS;
        }

        public byte[] ToByteArray(uint version)
        {
            byte[] nameBytes = Encoding.UTF8.GetBytes(String.Join("\0", SetPoints.Select(sp => sp.Name)) + "\0");
            byte[] bytes = new byte[MinSectionSize + SetPoints.Count * SetPoint.RecordSize + nameBytes.Length];
            Array.Copy(BitConverter.GetBytes(Count), 0, bytes, 0, 2);
            int offset = MinSectionSize;
            foreach (var setPoint in SetPoints)
            {
                setPoint.ToByteArray().CopyTo(bytes, offset);
                offset += SetPoint.RecordSize;
            }
            Array.Copy(nameBytes, 0, bytes, offset, nameBytes.Length);
            return bytes;
        }

        public static Settings GetDefaultConfig(uint version = 1) { return new Settings(version); }

        public static Settings GetDefaultConfigExt(uint version = 1, byte address = 1) { return new Settings(version); }

        /// <summary>
        /// Set points 1 and 2: input type of the first two 4AI/4AO modules (0 = trimmer, 1 = 4-20 mA);
        /// set point 3: GOOSE publishing interface (1 = Lan1, 2 = Lan2).
        /// </summary>
        public static Settings GetDefaultDINConfig(uint version = 1)
        {
            Settings settings = new Settings(version);
            settings.SetPoints.Add(new SetPoint { Id = 1, Name = "Тип входа модуля 4AI/4AO 1", MaxValue = 1, Step = 1 });
            settings.SetPoints.Add(new SetPoint { Id = 2, Name = "Тип входа модуля 4AI/4AO 2", MaxValue = 1, Step = 1 });
            settings.SetPoints.Add(new SetPoint { Id = 3, Name = "Интерфейс публикации GOOSE", MinValue = 1, MaxValue = 2, Step = 1, Value = 1 });
            return settings;
        }
    }
}
