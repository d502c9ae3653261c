/*
 * Parses and serialises a section with three 32-bit network values (address, mask and gateway), a
 * 32-bit record count, and then that many InputExtRef records. The four header values make up the
 * 16-byte HeaderSize. Static helpers pack a 16-bit GOOSE signal number into the upper half of a
 * 32-bit id, with fixed marker bytes in the lower half, and unpack it again. PackInputSignalIds
 * applies that packing to every parsed input in place. FindInputByUid looks up an input by that
 * id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DeviceConfiguration.Utils;
using DeviceConfiguration.Sections;
using DeviceConfiguration;

namespace Configuration.Sections
{
    /// <summary>
    /// Секция KIWI: сетевые параметры (IP, маска, шлюз) и список InputExtRef.
    /// </summary>
    public class KiwiSection : IBodySection
    {
        /// <summary>
        /// Besides the header length, this constant is the shift amount for packing and unpacking
        /// signal ids, so changing it changes the id format.
        /// </summary>
        public const int HeaderSize = 16;
        /// <summary>Младший байт упакованного идентификатора GOOSE-сигнала.</summary>
        public const byte GooseSignalZz = 1;
        /// <summary>Второй байт упакованного идентификатора GOOSE-сигнала.</summary>
        public const byte GooseSourceYy = 6;
        public uint Version { get; set; } = 1;

        public uint Ip { get; set; }
        public uint SubNet { get; set; }
        public uint GateWay { get; set; }

        public List<InputExtRef> ListInputs { get; set; } = new List<InputExtRef>();

        public KiwiSection(uint version = 1)
        {
            Version = version;
        }

        public uint GetVersion()
        {
            return Version;
        }

        /// <summary>
        /// Помещает номер сигнала в старшие 16 бит идентификатора; уже упакованный идентификатор возвращается без изменений.
        /// </summary>
        public static uint PackGooseSignalId(uint xxxxFromKiwi)
        {
            if (IsPackedGooseSignalId(xxxxFromKiwi))
                return xxxxFromKiwi;
            // Keeps the low 16 bits of the input and shifts them into the upper half, with marker
            // bytes 0x06 and 0x01 below. For example, 0x1234 becomes 0x12340601.
            return ((xxxxFromKiwi & 0xFFFF) << HeaderSize) | 0x600u | GooseSignalZz;
        }

        /// <summary>
        /// Values up to 0xFFFF are never treated as packed. So signal 0 packs to 0x00000601, which
        /// this check reports as unpacked, and packing it again gives 0x06010601.
        /// </summary>
        public static bool IsPackedGooseSignalId(uint uid)
        {
            if (uid <= 0xFFFF)
                return false;
            byte secondByte = (byte)((uid >> 8) & 0xFF);
            byte lsb = (byte)(uid & 0xFF);
            return secondByte == GooseSourceYy && lsb == GooseSignalZz;
        }

        /// <summary>
        /// Returns the upper 16 bits of a packed id, or else the low 16 bits. For example, both
        /// 0x12340601 and 0x1234 give 0x1234.
        /// </summary>
        public static ushort GetGooseXxxx(uint uid)
        {
            if (IsPackedGooseSignalId(uid))
                return (ushort)(uid >> HeaderSize);
            return (ushort)(uid & 0xFFFF);
        }

        /// <summary>
        /// Rewrites each UId in place; ids that are already packed are left as they are.
        /// </summary>
        public void PackInputSignalIds()
        {
            if (ListInputs == null)
                return;
            foreach (var r in ListInputs)
                r.UId = PackGooseSignalId(r.UId);
        }

        /// <summary>
        /// Returns the first match, or null when there is no match or no list.
        /// </summary>
        public InputExtRef FindInputByUid(uint uid)
        {
            return ListInputs?.FirstOrDefault(x => x.UId == uid);
        }

        /// <summary>
        /// Version is taken from the argument. size must cover at least the 16-byte header and must
        /// not reach past the end of the buffer.
        /// </summary>
        public CfgResultCode FromByteArray(uint version, byte[] bytes, int offset, int size)
        {
            if (bytes == null || size < HeaderSize || offset + size > bytes.Length)
                return CfgResultCode.INVALID_ARGUMENTS;

            Version = version;

            int end = offset + size;
            int p = offset;
            Ip = ArrayHelper.ReadUInt32(bytes, ref p);
            SubNet = ArrayHelper.ReadUInt32(bytes, ref p);
            GateWay = ArrayHelper.ReadUInt32(bytes, ref p);
            var count = ArrayHelper.ReadUInt32(bytes, ref p);

            // The list is replaced before the records are read, so on failure it holds only the
            // records parsed so far.
            ListInputs = new List<InputExtRef>();
            for (int i = 0; i < count; i++)
            {
                // A record needs at least one byte before end, so a count larger than the data
                // actually holds fails here or in the parser.
                if (p >= end)
                    return CfgResultCode.INVALID_SECTION_SIZE;
                // A truncated record throws InvalidOperationException from InputExtRef, which is
                // turned into INVALID_SECTION_SIZE here.
                try
                {
                    ListInputs.Add(InputExtRef.FromByteArray(bytes, ref p, end));
                }
                catch (InvalidOperationException)
                {
                    return CfgResultCode.INVALID_SECTION_SIZE;
                }
            }

            return CfgResultCode.SUCCESS;
        }

        /// <summary>
        /// Also stores the given version. Writes the current ListInputs.Count as the record count,
        /// then each record in list order. The list must not be null.
        /// </summary>
        public byte[] ToByteArray(uint version)
        {
            Version = version;
            var list = new List<byte>(HeaderSize);
            list.AddRange(BitConverter.GetBytes(Ip));
            list.AddRange(BitConverter.GetBytes(SubNet));
            list.AddRange(BitConverter.GetBytes(GateWay));
            list.AddRange(BitConverter.GetBytes((uint)ListInputs.Count));
            foreach (var inp in ListInputs)
                list.AddRange(inp.ToByteArray(version));
            return list.ToArray();
        }

    }
}
