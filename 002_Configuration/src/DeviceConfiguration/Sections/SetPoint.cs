/*
 * One set point (уставка) of the Settings section. Its 35-byte record: Id u16, IdGroup u16,
 * IsUsed u8, ValueCount u8, NumberUst u32, UnitId u8, then Multiplier, Devider, MinValue, MaxValue,
 * Step and Value as i32. The name goes in the name block of Settings.
 */
using DeviceConfiguration.Utils;
using System;

namespace DeviceConfiguration.Sections
{
    /// <summary>
    /// Value is the only property that raises PropertyChanged, so a bound view sees changes to
    /// Value but not to the limits or the name.
    /// </summary>
    public class SetPoint : Notifier
    {
        public const int RecordSize = 35;

        public ushort Id { get; set; }
        public ushort IdGroup { get; set; }
        public byte IsUsed { get; set; } = 1;
        public byte ValueCount { get; set; } = 1;
        public uint NumberUst { get; set; } = 1;
        public byte UnitId { get; set; }
        public int Multiplier { get; set; }
        public int Devider { get; set; }
        public int MinValue { get; set; }
        public int MaxValue { get; set; }
        public int Step { get; set; }
        /// <summary>
        /// Name is not part of the 35-byte record; Settings reads and writes it in the section's
        /// name block.
        /// </summary>
        public string Name { get; set; } = "";

        private int value;
        public int Value
        {
            get => value;
            // Raises the event on every assignment, even when the value is unchanged, including
            // the assignment in FromByteArray's initializer.
            set
            {
                this.value = value;
                NotifyPropertyChanged(nameof(Value));
            }
        }

        /// <summary>
        /// Reads 35 bytes from offset with no bounds check, so Settings validates the size first.
        /// Name is left empty here.
        /// </summary>
        public static SetPoint FromByteArray(byte[] bytes, int offset)
        {
            return new SetPoint
            {
                Id = BitConverter.ToUInt16(bytes, offset),
                IdGroup = BitConverter.ToUInt16(bytes, offset + 2),
                IsUsed = bytes[offset + 4],
                ValueCount = bytes[offset + 5],
                NumberUst = BitConverter.ToUInt32(bytes, offset + 6),
                UnitId = bytes[offset + 10],
                Multiplier = BitConverter.ToInt32(bytes, offset + 11),
                Devider = BitConverter.ToInt32(bytes, offset + 15),
                MinValue = BitConverter.ToInt32(bytes, offset + 19),
                MaxValue = BitConverter.ToInt32(bytes, offset + 23),
                Step = BitConverter.ToInt32(bytes, offset + 27),
                Value = BitConverter.ToInt32(bytes, offset + 31),
            };
        }

        /// <summary>
        /// The fields add up to 2+2+1+1+4+1+6×4 = 35 bytes, which is RecordSize. Changing a field's
        /// width means changing every later offset and RecordSize as well.
        /// </summary>
        public byte[] ToByteArray()
        {
            byte[] bytes = new byte[RecordSize];
            Array.Copy(BitConverter.GetBytes(Id), 0, bytes, 0, 2);
            Array.Copy(BitConverter.GetBytes(IdGroup), 0, bytes, 2, 2);
            bytes[4] = IsUsed;
            bytes[5] = ValueCount;
            Array.Copy(BitConverter.GetBytes(NumberUst), 0, bytes, 6, 4);
            bytes[10] = UnitId;
            Array.Copy(BitConverter.GetBytes(Multiplier), 0, bytes, 11, 4);
            Array.Copy(BitConverter.GetBytes(Devider), 0, bytes, 15, 4);
            Array.Copy(BitConverter.GetBytes(MinValue), 0, bytes, 19, 4);
            Array.Copy(BitConverter.GetBytes(MaxValue), 0, bytes, 23, 4);
            Array.Copy(BitConverter.GetBytes(Step), 0, bytes, 27, 4);
            // Value takes bytes 31 to 34, the last four of the record.
            Array.Copy(BitConverter.GetBytes(Value), 0, bytes, 31, 4);
            return bytes;
        }
    }
}
