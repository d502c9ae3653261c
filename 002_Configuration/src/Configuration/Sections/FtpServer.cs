/*
 * Settings of the device's FTP server: the login (a Latin letter, then letters, digits, dots,
 * underscores or hyphens, as the settings page admits), in a 32-byte UTF-8 field.
 */
using DeviceConfiguration.Sections;
using DeviceConfiguration.Utils;
using System;
using System.Text;

namespace Configuration.Sections
{
    public class FtpServer : Notifier, IBodySection
    {
        private const int SectionSize = 32;

        public uint Version { get; set; } = 1;

        public string Login { get; set; } = "admin";

        public uint GetVersion()
        {
            return Version;
        }

        public CfgResultCode FromByteArray(uint version, byte[] bytes, int offset, int size)
        {
            if (bytes == null || size < SectionSize || bytes.Length < offset + SectionSize)
                return CfgResultCode.INVALID_ARGUMENTS;
            Version = version;
            Login = Encoding.UTF8.GetString(bytes, offset, SectionSize).TrimEnd('\0');
            return CfgResultCode.SUCCESS;
        }

        public byte[] ToByteArray(uint version)
        {
            byte[] bytes = new byte[SectionSize];
            byte[] login = Encoding.UTF8.GetBytes(Login ?? "");
            Array.Copy(login, bytes, Math.Min(login.Length, SectionSize - 1));
            return bytes;
        }
    }
}
