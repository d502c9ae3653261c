/*
 * Converts a serial-line configuration section to and from bytes. The layout is a one-byte record
 * count, then one fixed-size record per line, then a UTF-8 string table of line names, each ending
 * in a NUL. The section version decides the record size, so Version must be set before a parse or
 * a write. Static factories build six-line and two-line default sets.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

namespace DeviceConfiguration.Sections {
    public class SerialLines :IBodySection {
        public ObservableCollection<SerialLinesConfig> SerialLineConfigs { get; set; } = new ObservableCollection<SerialLinesConfig>();

        private int MinSectionSize = 1;
        /// <summary>
        /// Record width in bytes for the current version. The Version setter changes it, so every
        /// offset in parsing and writing depends on it.
        /// </summary>
        private int SetPointSize = 45;

        private uint version = 1;
        public uint Version {
            get {
                return version;
            }
            set {
                version = value;
                this.SwitchPointSize(version);
            }
        }
        private void SwitchPointSize(uint version) {
            // Versions other than 1 and 2 leave both sizes as they were.
            switch(version) {
                case 1:
                    MinSectionSize = 1;
                    SetPointSize = 45;
                    break;
                case 2:
                    MinSectionSize = 1;
                    SetPointSize = 46;
                    break;
            }
        }
        public byte Count {
            get {
                return (byte)SerialLineConfigs.Count;
            }
        }

        public SerialLines() {
            MinSectionSize = 1;
            SetPointSize = 45;
        }
        public SerialLines(uint version) {            
            // The Version setter already sets the sizes for versions 1 and 2.
            this.Version = version;
            if(this.Version == 1) {
                MinSectionSize = 1;
                SetPointSize = 45;
            }
        }
        public uint GetVersion() {
            return Version;
        }

        /// <summary>
        /// Parses the section starting at offset, and size must cover the whole section. Any
        /// existing records are discarded first.
        /// </summary>
        public CfgResultCode FromByteArray(uint version, byte[] bytes, int offset, int size) {
            this.Version = version;
            SerialLineConfigs.Clear();
            int crunchifyValueCount = bytes[offset];
            offset += MinSectionSize;
            for(int i = 0; i < crunchifyValueCount; i++) {
                // Each record is read at the running offset, which then steps by the fixed record
                // size.
                SerialLinesConfig s = SerialLinesConfig.FromByteArray(bytes, offset, version);
                SerialLineConfigs.Add(s);
                offset += SetPointSize;
            }
            // The extra -1 drops the table's final NUL, so Split gives exactly one name per line.
            // For example, two version-1 records with names "A" and "B" give size 1+90+4=95, so
            // the length is 95-1-90-1=3, which covers "A\0B".
            int stringTableLen = size - MinSectionSize - SerialLineConfigs.Count * SetPointSize - 1;
            if(stringTableLen > 0) {
                string dataString = Encoding.UTF8.GetString(bytes, offset, stringTableLen);
                string[] names = dataString.Split('\0');
                if(names != null) {
                    // Names are applied only if the name count matches the record count. Otherwise
                    // each record keeps whatever name it was parsed with.
                    if(crunchifyValueCount == names.Length) {
                        for(int i = 0; i < crunchifyValueCount; i++) {
                            SerialLineConfigs[i].Name = names[i];
                            // Offset is set to the record's position in the list.
                            SerialLineConfigs[i].Offset = (ushort)i;
                        }
                    }
                }                
            }

            return CfgResultCode.SUCCESS;
        }

        public byte[] ToByteArray(uint version) {
            string stringTable = string.Join("\0", SerialLineConfigs.Select(sp => sp.Name)) + "\0";
            byte[] strBytes = Encoding.UTF8.GetBytes(stringTable);
            byte[] bytes = new byte[ MinSectionSize + SerialLineConfigs.Count * SetPointSize + strBytes.Length];
            // The first byte is the record count, the same value the parser reads first.
            Array.Copy(new byte[] { Count }, 0, bytes, 0, 1);
            int offset = MinSectionSize;
            foreach(SerialLinesConfig point in SerialLineConfigs) {
                // Each record is written using this instance's Version, and the offset advances by
                // the actual length of its bytes.
                byte[] data = point.ToByteArray(Version);
                Array.Copy(data, 0, bytes, offset, data.Length);
                offset += data.Length;
            }
            
            Array.Copy(strBytes, 0, bytes, offset, strBytes.Length);
            return bytes;
        }

        public static SerialLines GetDefaultConfig(uint version = 1) {
            SerialLines configuration = new SerialLines(version);
            for(ushort i = 1; i <= 6; i++) {
                SerialLinesConfig lineConfig = new SerialLinesConfig {
                    Name = string.Format("RS-485-{0}", i),
                    InstanceNumber = (byte)i,
                    ModbusAddress = (byte)i,
                    Offset = (ushort)(i-1)
                };

                if((i > 2) && (i < 7)) {
                    lineConfig.ApplicationProtocolCode = 0;
                }else {
                    lineConfig.ApplicationProtocolCode = (byte)i;
                }
                configuration.SerialLineConfigs.Add(lineConfig);
            }
            return configuration;
        }

        public static SerialLines GetDefaultDINConfig(uint version = 2) {
            SerialLines configuration = new SerialLines(version);
            for(ushort i = 1; i <= 2; i++) {
                SerialLinesConfig lineConfig = new SerialLinesConfig {
                    Name = string.Format("RS-485-{0}", i),
                    InstanceNumber = (byte)i,
                    ModbusAddress = (byte)i,
                    ASDUGeneralAddress = (byte)i,
                    TeleControlFlag = 1,
                    SessionBreakTimeout = 1000,
                    ChannelGeneralAddress = (byte)i,
                    Offset = (ushort)(i-1)
                };
                configuration.SerialLineConfigs.Add(lineConfig);
            }
            return configuration;
        }
    } 
}
