/*
 * Holds a compiled bytecode block with its discrete output, analog output and, from version 2,
 * telecontrol input signal lists, and converts them to and from one binary section. FromByteArray
 * and ToByteArray share one layout: an 8-byte header of bytecode version and length, the bytecode,
 * 16-bit signal counts, a 6-byte record per signal, then every name as NUL-terminated UTF-8,
 * grouped by list in the same order. Versions below 2 carry no telecontrol count, records or
 * names. The collection setters turn null into an empty list, and UpdateData renumbers telecontrol
 * entries after a load.
 */
using DeviceConfiguration.Sections;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using DeviceConfiguration.Utils;

namespace Configuration.Sections
{
    public class FLByteCode : Notifier, IBodySection
    {
        public uint Version { get; set; } = 1;

        public uint BytecodeVersion { get; set; }
        /// <summary>
        /// Derived from BytecodeData, so reading it while BytecodeData is null throws; ToByteArray
        /// fills in a default array before it reads this.
        /// </summary>
        public uint BytecodeLength => (uint)BytecodeData.Length;
        public byte[] BytecodeData { get; set; }
       
        /// <summary>
        /// дискретные выходные сигналы
        /// </summary>
        private ObservableCollection<DiscreteOutputSignalProperties> discreteOutputSignalProps =
            new ObservableCollection<DiscreteOutputSignalProperties>();
        /// <summary>
        /// сигналы ТУ
        /// </summary>
        private ObservableCollection <TeleControlInputSignalProperties> teleControlInputSignalProps =
            new ObservableCollection <TeleControlInputSignalProperties>();
        // количество сигналов
        public ushort NumDiscreteOutputSignals => (ushort)DiscreteOutputSignalProps.Count;

        /// <summary>
        /// аналоговые выходные сигналы
        /// </summary>
        private ObservableCollection<AnalogOutputSignalProperties> analogOutputSignalProps =
            new ObservableCollection<AnalogOutputSignalProperties>();
        
        // количество сигналов
        public ushort NumAnalogOutputSignals => (ushort)AnalogOutputSignalProps.Count;
        
        //количество сигналов ТУ
        public ushort NumTeleControlInputSignals => (ushort)TeleControlInputSignalProps.Count;
        
        public ObservableCollection<DiscreteOutputSignalProperties> DiscreteOutputSignalProps
        {
            get => discreteOutputSignalProps;
            set
            {
                // A null assignment becomes an empty collection, so the count properties and both
                // serializers can enumerate it without a null check.
                discreteOutputSignalProps = value ?? new ObservableCollection<DiscreteOutputSignalProperties>();
                NotifyPropertyChanged(nameof(DiscreteOutputSignalProps));
            }
        }

        public ObservableCollection<AnalogOutputSignalProperties> AnalogOutputSignalProps
        {
            get => analogOutputSignalProps;
            set
            {
                analogOutputSignalProps = value ?? new ObservableCollection<AnalogOutputSignalProperties>();
                NotifyPropertyChanged(nameof(AnalogOutputSignalProps));
            }
        }
        public ObservableCollection<TeleControlInputSignalProperties> TeleControlInputSignalProps
        {
            get => teleControlInputSignalProps;
            set
            {
                teleControlInputSignalProps = value ?? new ObservableCollection<TeleControlInputSignalProperties>();
                NotifyPropertyChanged(nameof(TeleControlInputSignalProps));
            }
        }
        /// <summary>
        /// Numbers telecontrol entries from 1 in list order, so three entries get ListOrder 1, 2
        /// and 3, then raises one change notification with a null property name.
        /// </summary>
        public void UpdateData()
        {
            ushort itr = 1;
            foreach (var t in TeleControlInputSignalProps)
            {
                t.ListOrder = itr++;
            }
            NotifyPropertyChanged(null);
        }

        public uint GetVersion() => Version;

        /// <summary>
        /// Example for version 2 with a 3-byte bytecode, one discrete output named "A" and no other
        /// signals: header at 0, code at 8, counts at 11, the record at 17 and "A" plus its NUL at
        /// 23, ending at 25.
        /// </summary>
        public CfgResultCode FromByteArray(uint version, byte[] bytes, int offset, int size)
        {
            // The 8-byte header must be present before either of its fields is read.
            if (bytes == null || offset < 0 || (long)offset + 8 > bytes.Length)
                return CfgResultCode.INVALID_ARGUMENTS;

            Version = version;
            BytecodeVersion = BitConverter.ToUInt32(bytes, offset);
            var codeLength = BitConverter.ToUInt32(bytes, offset + 4);
            // Long arithmetic keeps a huge stored length from overflowing; the extra 4 bytes cover
            // the two 16-bit counts read next. Version and BytecodeVersion are already overwritten
            // if this rejects.
            if ((long)offset + 8 + codeLength + 4 > bytes.Length)
                return CfgResultCode.INVALID_ARGUMENTS;
            BytecodeData = new byte[codeLength];
            Array.Copy(bytes, offset + 8, BytecodeData, 0, codeLength);
            offset += 8 + (int)codeLength;

            var numDos = BitConverter.ToUInt16(bytes, offset);
            var numAos = BitConverter.ToUInt16(bytes, offset + 2);
            ushort numTc = 0;
            // From version 2 a third count, for telecontrol inputs, follows the two output counts;
            // older data has only two, so the offset advances by 6 or 4.
            if (version >= 2)
            {
                if ((long)offset + 6 > bytes.Length)
                    return CfgResultCode.INVALID_ARGUMENTS;
                numTc = BitConverter.ToUInt16(bytes, offset + 4);
                offset += 6;
            }
            else
            {
                offset += 4;
            }

            // Each record is 6 bytes, so 2 discrete, 1 analog and 1 telecontrol signal need 24
            // bytes here; the lists are cleared only after this check, so a rejected input leaves
            // them as they were.
            if ((long)offset + 6L * ((long)numDos + numAos + numTc) > bytes.Length)
                return CfgResultCode.INVALID_ARGUMENTS;

            DiscreteOutputSignalProps.Clear();
            AnalogOutputSignalProps.Clear();
            TeleControlInputSignalProps.Clear();

            for (var i = 0; i < numDos; i++)
            {
                var sp = new DiscreteOutputSignalProperties();
                sp.FromByteArray(bytes, offset);
                DiscreteOutputSignalProps.Add(sp);
                offset += 6;
            }
            
            for (var i = 0; i < numAos; i++)
            {
                var sp = new AnalogOutputSignalProperties();
                sp.FromByteArray(bytes, offset);
                AnalogOutputSignalProps.Add(sp);
                offset += 6;
            }

            if (version >= 2)
            {
                for (var i = 0; i < numTc; i++)
                {
                    // The Id sits 2 bytes into the record, after the 16-bit order, and its low
                    // byte picks the concrete telecontrol class before the record is parsed into
                    // it.
                    var sp = CreateTeleControlSignalById(BitConverter.ToUInt32(bytes, offset + 2));
                    sp.FromByteArray(bytes, offset);
                    TeleControlInputSignalProps.Add(sp);
                    offset += 6;
                }
            }
            
            // Names follow all records in the same list order, so index i matches the object
            // created above; each step moves past the name and the one NUL that ToByteArray writes
            // after it.
            for (var i = 0; i < numDos; i++)
            {
                var extlen = ArrayHelper.CalculateStringLength(bytes, offset);
                DiscreteOutputSignalProps[i].Name = Encoding.UTF8.GetString(bytes, offset, extlen);
                offset += extlen + 1;
            }
            for (var i = 0; i < numAos; i++)
            {
                var extlen = ArrayHelper.CalculateStringLength(bytes, offset);
                AnalogOutputSignalProps[i].Name = Encoding.UTF8.GetString(bytes, offset, extlen);
                offset += extlen + 1;
            }
            if (version >= 2)
            {
                for (var i = 0; i < numTc; i++)
                {
                    var extlen = ArrayHelper.CalculateStringLength(bytes, offset);
                    TeleControlInputSignalProps[i].Name = Encoding.UTF8.GetString(bytes, offset, extlen);
                    offset += extlen + 1;
                }
            }
            
            // Renumbers the telecontrol list that was just rebuilt.
            UpdateData();
            return CfgResultCode.SUCCESS;
        }

        /// <summary>
        /// Picks the subclass from the Id's low byte: 2 bool, 3 int, 4 float, any other value the
        /// base class; Id 0x0103 has low byte 3 and gives the int variant.
        /// </summary>
        private static TeleControlInputSignalProperties CreateTeleControlSignalById(uint id)
        {
            switch ((byte)(id & 0xff))
            {
                case 2:
                    return new TeleControlBoolOutputSignalProperties();
                case 3:
                    return new TeleControlIntOutputSignalProperties();
                case 4:
                    return new TeleControlFloatOutputSignalProperties();
                default:
                    return new TeleControlInputSignalProperties();
            }
        }

        /// <summary>
        /// Sets Version to the requested layout and builds the section by concatenation in the
        /// order FromByteArray reads it.
        /// </summary>
        public byte[] ToByteArray(uint version)
        {
            Version = version;
            
            // Names are joined with NUL separators plus a trailing NUL, so "A" and "B" become the
            // bytes A, 0, B, 0.
            var dosnames = string.Join("\0", DiscreteOutputSignalProps.Select(sp => sp.Name)) + "\0";
            var dosnamesBytes = Encoding.UTF8.GetBytes(dosnames);
            
            var aosnames = string.Join("\0", AnalogOutputSignalProps.Select(sp => sp.Name)) + "\0";
            var aosnamesBytes = Encoding.UTF8.GetBytes(aosnames);
            
            var bytes = new byte[8];
            // A null bytecode is replaced by 16 zero bytes here, before BytecodeLength is read
            // below.
            if (BytecodeData == null)
                BytecodeData = new byte[16];

            Array.Copy(BitConverter.GetBytes(BytecodeVersion), 0, bytes, 0, 4);
            Array.Copy(BitConverter.GetBytes(BytecodeLength), 0, bytes, 4, 4);
            bytes = bytes.Concat(BytecodeData).ToArray();

            // The count block is 6 bytes with the telecontrol count from version 2, otherwise 4,
            // matching the reader's branch.
            var signalsParamsBytes = new byte[version >= 2 ? 6 : 4];
            Buffer.BlockCopy(BitConverter.GetBytes(NumDiscreteOutputSignals), 0, signalsParamsBytes, 0, 2);
            Buffer.BlockCopy(BitConverter.GetBytes(NumAnalogOutputSignals), 0, signalsParamsBytes, 2, 2);
            if (version >= 2)
                Buffer.BlockCopy(BitConverter.GetBytes(NumTeleControlInputSignals), 0, signalsParamsBytes, 4, 2);
            
            bytes = bytes.Concat(signalsParamsBytes).ToArray();
            
            foreach (var sp in DiscreteOutputSignalProps)
            {
                bytes = bytes.Concat(sp.ToByteArray(version)).ToArray();
            }
            
            foreach (var sp in AnalogOutputSignalProps)
            {
                bytes = bytes.Concat(sp.ToByteArray(version)).ToArray();
            }

            if (version >= 2)
            {
                foreach (var sp in TeleControlInputSignalProps)
                {
                    bytes = bytes.Concat(sp.ToByteArray(version)).ToArray();
                }
            }
            
            // Names go out only for non-empty lists; an empty list would still join to a lone NUL
            // byte that the reader, expecting zero names, would not consume.
            if(DiscreteOutputSignalProps.Count > 0)
                bytes = bytes.Concat(dosnamesBytes).ToArray();
            
            if(AnalogOutputSignalProps.Count > 0)
                bytes = bytes.Concat(aosnamesBytes).ToArray();

            if (version >= 2)
            {
                if (TeleControlInputSignalProps.Count > 0)
                {
                    var tcsnames = string.Join("\0", TeleControlInputSignalProps.Select(sp => sp.Name)) + "\0";
                    var tcsnamesBytes = Encoding.UTF8.GetBytes(tcsnames);
                    bytes = bytes.Concat(tcsnamesBytes).ToArray();
                }
            }
            
            return bytes;
        }
    }
}
