/*
 * Holds oscillograph recording settings, raises property-change notifications through Notifier,
 * and reads or writes the settings as one flat byte block. Setting Frequency, whether directly or
 * during parsing, recomputes LengthOsc through SetLengthBySampling, which keeps the two linked.
 * FromByteArray and ToByteArray use the same field order: enable flag, frequency, pre- and
 * post-fault times, the two signal counts, then the start ids and the record ids.
 */
using System;
using System.Collections.Generic;
using DeviceConfiguration;
using DeviceConfiguration.Sections;
using DeviceConfiguration.Utils;

namespace Configuration.Sections
{
    public class OscSettings : Notifier, IBodySection
    {
        private bool _enabled = true;

        public bool EnabledOSC
        {
            get => _enabled;
            set
            {
                _enabled = value;
                NotifyPropertyChanged(nameof(EnabledOSC));
            }
        }

        public List<uint> FrequenseList { get; } = new List<uint>
        {
            250,
            125,
            50
        };

        /// <summary>
        /// The default of 250 matches the 16.256 default length, which is the 250 case of
        /// SetLengthBySampling.
        /// </summary>
        private uint frequency = 250;
        public uint Frequency
        {
            get => frequency;
            set
            {
                frequency = value;
                // Updates the length before notifying, so listeners of Frequency already see the
                // new LengthOsc.
                SetLengthBySampling(frequency);
                NotifyPropertyChanged(nameof(Frequency));
            }
        }

        public uint PreFaultTime { get; set; } = 500;

        public uint PostFaultTime { get; set; }

        public List<uint> StartSignalIds { get; set; } = new List<uint>();

        public List<uint> RecordSignalIds { get; set; } = new List<uint>();
        
        /// <summary>
        /// A null list counts as 0, and the count is cast to ushort to fit the two-byte count field
        /// that ToByteArray writes.
        /// </summary>
        public ushort StartSignalCount => (ushort) (StartSignalIds?.Count ?? 0);
        public ushort RecordSignalCount => (ushort) (RecordSignalIds?.Count ?? 0);
        
        private double lengthOsc = 16.256;
        public double LengthOsc
        {
            // Rounds to three decimals only on read; the stored value keeps full precision.
            get => Math.Round(lengthOsc,3);
            set
            {
                lengthOsc = value;
                NotifyPropertyChanged(nameof(LengthOsc));
            }
        }

        /// <summary>
        /// Frequency times length stays at 4064 for every listed rate: 250 × 16.256, 125 × 32.512
        /// and 50 × 81.28. Any other rate matches no case and leaves LengthOsc unchanged.
        /// </summary>
        public void SetLengthBySampling(uint valueSampling)
        {
            switch (valueSampling)
            {
                case 125: LengthOsc = 32.512; break;
                case 50: LengthOsc = 81.28; break;
                case 250: LengthOsc = 16.256; break;
            }
        }

        public OscSettings(uint version = 1)
        {
            Version = version;

            switch (Version)
            {
            }

        }

        public OscSettings(uint address, uint version = 1)
        {
            Version = version;

            switch (Version)
            {
            }
        }

        public uint Version { get; set; } = 1;
        public uint GetVersion() { return Version; }

        /// <summary>
        /// The layout from offset is a 1-byte flag (only 1 means enabled), three 4-byte values, two
        /// 2-byte counts, then 4 bytes per start id and 4 per record id, all in BitConverter's
        /// platform byte order. For example, counts 2 and 3 give 17 + 8 + 12 = 37 bytes.
        /// </summary>
        public CfgResultCode FromByteArray(uint version, byte[] bytes, int offset, int size)
        {
            if (offset < 0 || size < 0 || offset + size > bytes.Length)
                return CfgResultCode.INVALID_FILE_SIZE;

            int position = offset;

            EnabledOSC = bytes[position] == 1;
            position += 1;
            // Assigned through the property so that LengthOsc is recomputed from the frequency
            // just read.
            Frequency = BitConverter.ToUInt32(bytes, position);
            position += 4;
            PreFaultTime = BitConverter.ToUInt32(bytes, position);
            position += 4;
            PostFaultTime = BitConverter.ToUInt32(bytes, position);
            position += 4;
            var startCount = BitConverter.ToUInt16(bytes, position);
            position += 2;
            var recordCount = BitConverter.ToUInt16(bytes, position);
            position += 2;
            StartSignalIds = new List<uint>(startCount);
            for (int i = 0; i < startCount; i++)
            {
                StartSignalIds.Add(BitConverter.ToUInt32(bytes, position));
                position += 4;
            }
            RecordSignalIds = new List<uint>(recordCount);
            for (int i = 0; i < recordCount; i++)
            {
                RecordSignalIds.Add(BitConverter.ToUInt32(bytes, position));
                position += 4;
            }
            
            return CfgResultCode.SUCCESS;
        }

        /// <summary>
        /// Writes the layout that FromByteArray reads. A null id list writes count 0 and no ids.
        /// </summary>
        public byte[] ToByteArray(uint version)
        {
            var resultBytes = new List<byte>();
            resultBytes.Add((byte) (EnabledOSC ? 1 : 0));
            resultBytes.AddRange(BitConverter.GetBytes(Frequency));
            resultBytes.AddRange(BitConverter.GetBytes(PreFaultTime));
            resultBytes.AddRange(BitConverter.GetBytes(PostFaultTime));
            resultBytes.AddRange(BitConverter.GetBytes(StartSignalCount));
            resultBytes.AddRange(BitConverter.GetBytes(RecordSignalCount));
            if (StartSignalIds != null)
            {
                foreach (var id in StartSignalIds)
                {
                    resultBytes.AddRange(BitConverter.GetBytes(id));
                }
            }   
            if (RecordSignalIds != null)
            {
                foreach (var id in RecordSignalIds)
                {
                    resultBytes.AddRange(BitConverter.GetBytes(id));
                }
            }
            
            return resultBytes.ToArray();
        }
    }
}
