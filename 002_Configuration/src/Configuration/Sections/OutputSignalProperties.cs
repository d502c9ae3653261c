/*
 * Base for output signal entries: keeps order, name and Id, builds a display label, and reads or
 * writes a 6-byte record of a 16-bit order then a 32-bit Id.
 */
using System;
using DeviceConfiguration.Utils;

namespace Configuration.Sections
{
    public class OutputSignalProperties : Notifier
    {
        public ushort OutputOrder { get; set; }
        public string Name { get; set; } = "";

        public uint Id { get; set; }

        /// <summary>
        /// Order 3 and name "Pump" give "FL3. Pump".
        /// </summary>
        public string NameCombo => string.Format("FL{0}. {1}", OutputOrder, Name);

        /// <summary>
        /// Does no bounds check; the caller must guarantee 6 bytes from offset.
        /// </summary>
        public CfgResultCode FromByteArray(byte[] bytes, int offset)
        {
            OutputOrder = BitConverter.ToUInt16(bytes, offset);
            Id = BitConverter.ToUInt32(bytes, offset + 2);
            return CfgResultCode.SUCCESS;
        }

        public byte[] ToByteArray(uint version)
        {
            var bytes = new byte[6];
            Array.Copy(BitConverter.GetBytes(OutputOrder), 0, bytes, 0, 2);
            Array.Copy(BitConverter.GetBytes(Id), 0, bytes, 2, 4);
            return bytes;
        }
    }
}
