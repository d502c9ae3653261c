/*
 * The 20-byte SNTP part at the end of the Ethernet section. Only the interface numbers of the
 * main and backup servers are read here (bytes 0 and 1; 0 = any interface); the other bytes are
 * written back as they were read.
 */
using DeviceConfiguration.Utils;
using System;

namespace DeviceConfiguration.Sections
{
    public class Sntp : Notifier
    {
        public const int Size = 20;

        private readonly byte[] data = new byte[Size];

        public byte MainServerInterfaceNumber
        {
            get => data[0];
            set
            {
                data[0] = value;
                NotifyPropertyChanged(nameof(MainServerInterfaceNumber));
            }
        }

        public byte BackupServerInterfaceNumber
        {
            get => data[1];
            set
            {
                data[1] = value;
                NotifyPropertyChanged(nameof(BackupServerInterfaceNumber));
            }
        }

        public static Sntp FromByteArray(byte[] bytes, int offset)
        {
            Sntp sntp = new Sntp();
            Array.Copy(bytes, offset, sntp.data, 0, Size);
            return sntp;
        }

        public byte[] ToByteArray()
        {
            return (byte[])data.Clone();
        }

        public static Sntp GetDefaultConfig(uint version = 1)
        {
            return new Sntp();
        }
    }
}
