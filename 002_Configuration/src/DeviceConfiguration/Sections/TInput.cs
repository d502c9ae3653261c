/*
 * One telecontrol (TU) command input of the DIN base. Its 7-byte record: Number u16, Id u32,
 * IsUsed u8; the name goes in the name block of TInpExt.
 */
using DeviceConfiguration.Utils;
using System;

namespace DeviceConfiguration.Sections
{
    public class TInput : Notifier
    {
        public UInt16 Number { get; set; }

        public UInt32 Id { get; set; }

        public byte IsUsed { get; set; } = 1;

        string name = "";
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
                NotifyPropertyChanged("Name");
            }
        }

        public static TInput FromByteArray(byte[] bytes, int offset)
        {
            return new TInput
            {
                Number = BitConverter.ToUInt16(bytes, offset),
                Id = BitConverter.ToUInt32(bytes, 2 + offset),
                IsUsed = bytes[6 + offset],
            };
        }

        public byte[] ToByteArray()
        {
            byte[] bytes = new byte[7];
            Array.Copy(BitConverter.GetBytes(Number), 0, bytes, 0, 2);
            Array.Copy(BitConverter.GetBytes(Id), 0, bytes, 2, 4);
            bytes[6] = IsUsed;
            return bytes;
        }
    }
}
