/*
 * VersionPo holds a major.minor.patch version plus either a hash string or a revision number, and
 * raises change notifications for its two formatted strings. Func_0xFE fills one from the device
 * information request: both getters send the device identifier byte through GetDevInfo, require a
 * reply of exactly 17 bytes and read big-endian UInt32 values at offsets 1, 5, 9 and 13. The
 * fourth value becomes a hex Hash in GetVersionPo and Revision in GetVersionREVPo. Any other
 * length, or a failed exchange, is reported as BAD_RESPONSE in place of the original code.
 */
using System;
using System.Linq;
using ModbusLib;
using ModbusLib.Utility;

namespace Infrastructure.MemoryMaps.Func0x41
{
    public class VersionPo : ELRITOR.Model.Notifier
    {
        public string Hash { get; set; }
        public uint Major;
        public uint Minor;
        public uint Patch;
        public uint Revision;
        public string VersionStr
        {
            // Example: extendedSimbol null, 1, 2, 3 and Hash "1A2B" give "1.2.3(#1A2B)", since a
            // null in interpolation prints nothing.
            get { return $"{extendedSimbol}{Major}.{Minor}.{Patch}(#{Hash})"; }
        }
        public string VersionRevStr
        {
            get { return $"{extendedSimbol}{Major}.{Minor}.{Patch}.{Revision}"; }
        }

        public string extendedSimbol;
        public VersionPo()
        {
        }
        /// <summary>
        /// extendedSimbol and Revision-based text are not affected beyond the zeroing here, and
        /// only VersionStr is announced.
        /// </summary>
        public void Reset ()
        {
            Major = 0;
            Minor = 0;
            Patch = 0;
            Revision = 0;
            Hash = "";
            NotifyPropertyChanged("VersionStr");
        }
        public void ParseVerFromString (string version)
        {
            // Throws InvalidOperationException for an empty string, and the first character is
            // kept even if parsing stops below.
            extendedSimbol = version.First().ToString();
             version = version.Replace('≤', ' ');
            version = version.Replace('≥', ' ');
            // The replaced characters become spaces, which UInt32.TryParse accepts around digits;
            // example "≥2.5.10" gives extendedSimbol "≥" and Major 2, Minor 5, Patch 10.
            string[] strarr = version.Split('.');
            // With any part count other than 3 the numbers keep their previous values and no
            // notification is sent.
            if (strarr.Length != 3) 
                return;
            // A part that fails to parse sets its field to 0.
            UInt32.TryParse(strarr[0], out Major);
            UInt32.TryParse(strarr[1], out Minor);
            UInt32.TryParse(strarr[2], out Patch);
            NotifyPropertyChanged("VersionStr");
            return;
        }

        public VersionPo(uint major, uint minor, uint patch, string hash)
        {
            this.Major = major;
            this.Minor = minor;
            this.Patch = patch;
            this.Hash = hash;
            NotifyPropertyChanged("VersionStr");
        }

        public VersionPo(uint major, uint minor, uint patch, uint revision)
        {
            this.Major = major;
            this.Minor = minor;
            this.Patch = patch;
            this.Revision = revision;
            NotifyPropertyChanged("VersionRevStr");
        }
    }

    internal static class Func_0xFE
    {
        internal static MB_ErrorCodes GetVersionPo (ModbusClient modbus, DeviceIdentificationVersionPo device, out VersionPo version)
        {
            // The out value is never null; on failure its numbers stay 0.
            version = new VersionPo();

            MB_ErrorCodes err = MB_ErrorCodes.NO_ERROR;
            err = GetDevInfo(modbus, (byte)device, out byte[] bufdata);
            // Byte 0 of the reply is not read; a reply of any other length is rejected even when
            // the exchange succeeded.
            if (err == MB_ErrorCodes.NO_ERROR && bufdata.Length == 17)
            {
                version.Major = ModbusConvert.ToUInt32(bufdata, 1, SwapFormat.BigEndian);
                version.Minor = ModbusConvert.ToUInt32(bufdata, 5, SwapFormat.BigEndian);
                version.Patch = ModbusConvert.ToUInt32(bufdata, 9, SwapFormat.BigEndian);
                // Formatted as uppercase hex without leading zeros, for example 0x0000AB12 becomes
                // "AB12".
                version.Hash = ModbusConvert.ToUInt32(bufdata, 13, SwapFormat.BigEndian).ToString("X");
            }
            else
                err = MB_ErrorCodes.BAD_RESPONSE;
            return err;
        }
        internal static MB_ErrorCodes GetVersionREVPo(ModbusClient modbus, DeviceIdentificationVersionPo device, out VersionPo version)
        {
            version = new VersionPo();

            MB_ErrorCodes err = MB_ErrorCodes.NO_ERROR;
            err = GetDevInfo(modbus, (byte)device, out byte[] bufdata);
            if (err == MB_ErrorCodes.NO_ERROR && bufdata.Length == 17)
            {
                version.Major = ModbusConvert.ToUInt32(bufdata, 1, SwapFormat.BigEndian);
                version.Minor = ModbusConvert.ToUInt32(bufdata, 5, SwapFormat.BigEndian);
                version.Patch = ModbusConvert.ToUInt32(bufdata, 9, SwapFormat.BigEndian);
                // Same reply layout as GetVersionPo, with the last word kept as a number instead
                // of a hash.
                version.Revision = ModbusConvert.ToUInt32(bufdata, 13, SwapFormat.BigEndian);
            }
            else
                err = MB_ErrorCodes.BAD_RESPONSE;
            return err;
        }

        /// <summary>
        /// Shared by both getters; the request is the single parameter byte and the reply data is
        /// passed back unchanged.
        /// </summary>
        private static MB_ErrorCodes GetDevInfo(ModbusClient modbus, byte param, out byte[] data)
        {
            byte[] buf = { param };
            return modbus.ExecuteUserFunction(MB_SubFunctions.MB_READING_DEVICE_INFORMATION, buf, out data);
        }
    }
}
