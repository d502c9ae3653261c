using System;
using System.Net;
using System.Net.Sockets;

namespace ELRITOR.Helpers
{
    public static class IpValidator
    {
        public const string PrivateRangesMessage =
            "Допускаются только частные IPv4-адреса диапазонов 10.0.0.0/8, 172.16.0.0/12 и 192.168.0.0/16.";

        public static bool IsPrivateIpv4(string ipAddress)
        {
            // Unparsable strings return false instead of throwing, and IPv6 addresses are rejected
            // by the next check.
            if (!IPAddress.TryParse(ipAddress, out var address))
            {
                return false;
            }

            if (address.AddressFamily != AddressFamily.InterNetwork)
            {
                return false;
            }

            var bytes = address.GetAddressBytes();
            return IsPrivateIpv4(bytes[0], bytes[1]);
        }

        public static bool IsPrivateIpv4(uint address)
        {
            // On a little-endian machine bytes[0] is the lowest byte, so the first octet must sit
            // in the low byte: 0x0101A8C0 reads as 192.168.1.1.
            var bytes = BitConverter.GetBytes(address);
            return IsPrivateIpv4(bytes[0], bytes[1]);
        }

        public static string FormatIpv4(uint address)
        {
            var bytes = BitConverter.GetBytes(address);
            return $"{bytes[0]}.{bytes[1]}.{bytes[2]}.{bytes[3]}";
        }

        private static bool IsPrivateIpv4(byte first, byte second)
        {
            if (first == 10)
            {
                return true;
            }

            if (first == 172 && second >= 16 && second <= 31)
            {
                return true;
            }

            if (first == 192 && second == 168)
            {
                return true;
            }

            return false;
        }
    }
}
