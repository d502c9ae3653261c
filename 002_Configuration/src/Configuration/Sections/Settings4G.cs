/*
 * Holds mobile network settings (APN name and credentials, addressing, ping supervision, interface
 * and TCP role) and maps them to and from a fixed 1054-byte block whose field offsets are
 * hard-coded in both FromByteArray and ToByteArray. Strings occupy 256-byte zero-padded slots and
 * numbers use BitConverter's machine byte order. IpAddress is a numeric view over IpAddressStr,
 * which holds the stored value.
 */
using System;
using System.Net;
using System.Text;
using DeviceConfiguration.Sections;
using DeviceConfiguration.Utils;

namespace Configuration.Sections
{
    public class Settings4G : Notifier, IBodySection
    {
        private const int SectionSize = 1054; // 4+2+4+256+1+256+256+4+1+256+4+4+4+1+1

        public uint Version { get; set; } = 1;

        /// <summary>
        /// Written as its first 4 UTF-8 bytes, so it must encode to at least 4 bytes or the copy in
        /// ToByteArray throws; reading keeps the NUL padding, so the default round-trips unchanged.
        /// </summary>
        public string Signature { get; set; } = "4G\x00\x00";           // 4 bytes
        public ushort Length { get; set; } = SectionSize;               // 2 bytes (total size=1054)
        public uint MobileType { get; set; } = 3;                       // 4 bytes
        public string ApnName { get; set; } = "internet.beeline.ru";    // 256 bytes 
        public byte ApnAuthType { get; set; }                           // 1 byte
        public string ApnLogin { get; set; } = "admin";                 // 256 bytes
        public string ApnPassword { get; set; } = "1234";               // 256 bytes
        public uint IpStaticSim { get; set; }                           // 4 bytes
        public byte PingControl { get; set; }                           // 1 byte 
        public string IpAddressStr { get; set; } = "0.0.0.0";           // 256 bytes
        public uint IpAddress
        {
            get
            {
                if (IPAddress.TryParse(IpAddressStr, out var ipAddress))
                {
                    return BitConverter.ToUInt32(ipAddress.GetAddressBytes(), 0);
                }
                return 0;
            }
            set
            {
                byte[] bytes = BitConverter.GetBytes(value);
                IpAddressStr = new IPAddress(bytes).ToString();
                
                NotifyPropertyChanged(nameof(IpAddress)); // and ipstring
                NotifyPropertyChanged(nameof(IpAddressStr));
            }
        }
        public uint PingPeriod { get; set; } = 60;                      // 4 bytes (позиция 1040)
        public uint PingTimeout { get; set; } = 5;                      // 4 bytes (позиция 1044)
        public uint PingRetryCount { get; set; } = 3;                   // 4 bytes (позиция 1048)
        public byte InterfaceNumber { get; set; } = 128;                // 1 byte (позиция 1052)
        public byte TcpRole { get; set; } = 0;                          // 1 byte (позиция 1053)

        public CfgResultCode FromByteArray(uint version, byte[] bytes, int offset, int size)
        {
            // Rejects input shorter than one whole block from offset; after that every field is
            // read at a fixed position.
            if (bytes == null || bytes.Length < offset + SectionSize)
                return CfgResultCode.INVALID_ARGUMENTS; 
                
            Version = version;
            Signature = Encoding.UTF8.GetString(bytes, offset, 4);
            Length = BitConverter.ToUInt16(bytes, offset + 4);
            MobileType = BitConverter.ToUInt32(bytes, offset + 6);
            // Each slot is decoded in full and trailing NULs trimmed, so "abc" followed by 253
            // zero bytes gives "abc".
            ApnName = Encoding.UTF8.GetString(bytes, offset + 10, 256).TrimEnd('\0');
            ApnAuthType = bytes[offset + 266];
            ApnLogin = Encoding.UTF8.GetString(bytes, offset + 267, 256).TrimEnd('\0');
            ApnPassword = Encoding.UTF8.GetString(bytes, offset + 523, 256).TrimEnd('\0');
            IpStaticSim = BitConverter.ToUInt32(bytes, offset + 779);
            PingControl = bytes[offset + 783];
            IpAddressStr = Encoding.UTF8.GetString(bytes, offset + 784, 256).TrimEnd('\0');
            PingPeriod = BitConverter.ToUInt32(bytes, offset + 1040);
            PingTimeout = BitConverter.ToUInt32(bytes, offset + 1044);
            PingRetryCount = BitConverter.ToUInt32(bytes, offset + 1048);
            InterfaceNumber = bytes[offset + 1052];
            TcpRole = bytes[offset + 1053];
            
            // One refresh notification after all fields are set.
            UpdateData();
            return CfgResultCode.SUCCESS;
        }

        public uint GetVersion()
        {
            return Version;
        }

        public byte[] ToByteArray(uint version)
        {
            Version = version;
            // Starting from a zeroed array supplies the padding in each string slot that the
            // reader trims.
            byte[] bytes = new byte[SectionSize];
            
            Array.Copy(Encoding.UTF8.GetBytes(Signature), 0, bytes, 0, 4);
            // Length is forced to the block size before writing, whatever value was read earlier.
            Length = SectionSize; 
            Array.Copy(BitConverter.GetBytes(Length), 0, bytes, 4, 2);
            Array.Copy(BitConverter.GetBytes(MobileType), 0, bytes, 6, 4);
            WriteFixedString(bytes, ApnName, 10, 256);
            bytes[266] = ApnAuthType;
            WriteFixedString(bytes, ApnLogin, 267, 256);
            WriteFixedString(bytes, ApnPassword, 523, 256);
            Array.Copy(BitConverter.GetBytes(IpStaticSim), 0, bytes, 779, 4);
            bytes[783] = PingControl;
            WriteFixedString(bytes, IpAddressStr, 784, 256);
            Array.Copy(BitConverter.GetBytes(PingPeriod), 0, bytes, 1040, 4);
            Array.Copy(BitConverter.GetBytes(PingTimeout), 0, bytes, 1044, 4);
            Array.Copy(BitConverter.GetBytes(PingRetryCount), 0, bytes, 1048, 4);
            bytes[1052] = InterfaceNumber;
            bytes[1053] = TcpRole;

            return bytes;
        }

        public void UpdateData()
        {
            NotifyPropertyChanged(null);
        }

        /// <summary>
        /// Copies at most length-1 bytes so the slot's last byte stays zero as a terminator; a
        /// 300-byte name is cut to 255 bytes, possibly inside a multi-byte character. Null or empty
        /// leaves the slot all zero.
        /// </summary>
        private static void WriteFixedString(byte[] dst, string value, int offset, int length)
        {
            if(string.IsNullOrEmpty(value))
                return;
            
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            int copyLength = Math.Min(bytes.Length, length - 1);
            Array.Copy(bytes, 0, dst, offset, copyLength);
        }

        /// <summary>
        /// Returns the property defaults, with only Version taken from the argument.
        /// </summary>
        public static Settings4G GetDefaultConfig(uint version = 1)
        {
            return new Settings4G { Version = version };
        }
    }
}
