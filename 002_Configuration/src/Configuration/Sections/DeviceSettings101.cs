/*
 * Holds one IEC 101 device's settings and converts them to and from a record with three parts: a
 * 20-byte fixed part, the two null-terminated UTF-8 names and a 15-byte file-download tail. The
 * fixed part holds signature (0-3), total length (4-5), DeviceId (6-7), DeviceAddress (8-9),
 * ASDUAddress (10-11), TimeSyncFlag (12), GeneralInterrogationGroup (13-16),
 * CounterInterrogatiobGroup (17) and element count (18-19). The tail holds four flag bytes, the
 * 2-byte poll period, three more bytes and three 2-byte directory values.
 */
using DeviceConfiguration;
using DeviceConfiguration.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using System.Text;

namespace Configuration.Sections
{
    public class DeviceSettings101 : Notifier
    {
        public string Signature { get; set; } = "101D";
        /// <summary>
        /// Record size is 20 fixed bytes, plus the encoded names with both terminators, plus 15
        /// tail bytes. With both names empty that is 35 + 2 = 37.
        /// </summary>
        public ushort FullLength
        {
            get
            {
                byte[] deviceName = Encoding.UTF8.GetBytes(DeviceName + "\0" + ObjectName + "\0");
                return (ushort)(35 + deviceName.Length);
            }
        }      
        public ushort DeviceId { get; set; } = 0x814A;
        public ushort DeviceAddress { get; set; } = 0;
        public ushort ASDUAddress { get; set; } = 1;        
        public byte TimeSyncFlag { get; set; } = 0;
        public uint GeneralInterrogationGroup { get; set; } = 0;
        public byte CounterInterrogatiobGroup { get; set; } = 0;
        public ushort ElementCount { get; set; } = 0;
        public string DeviceName { get; set; } = "";
        public string ObjectName { get; set; } = "";
        private byte isDownloadFiles_n;
        public byte IsDownloadFiles_n
        {
            get => isDownloadFiles_n;
            // Setting this also copies the value into AllowSporadical_n and raises change
            // notifications for both properties.
            set
            {
                isDownloadFiles_n = value;
                AllowSporadical_n = value;
                NotifyPropertyChanged(nameof(IsDownloadFiles_n));
                NotifyPropertyChanged(nameof(AllowSporadical_n));
            }
        }
        public byte TypeFile_n { get; set; } = 0x1;
        public byte AllowSporadical_n { get; set; }
        public byte PeriodicalReadListFiles_n { get; set; }
        public ushort Files_Poll_period_n { get; set; } = 10;
        public byte ConsiderTimeZoneUSPD_n { get; set; }                
        public byte OscExtension { get; set; } = 0x1;
        public byte FileExtension { get; set; }
        public ushort NameDirectory_Osc { get; set; }
        public ushort NameDirectory_Journal { get; set; }
        public ushort NameDirectory_OtherFiles { get; set; }
        /// <summary>
        /// This is bit 0 of TypeFile_n, and IsJournal and IsOtherFiles use bits 1 and 2. Clearing
        /// uses a 4-bit mask, so it also zeroes bits 4-7: clearing this flag on 0x13 gives 0x02.
        /// </summary>
        public bool IsOscillogram
        {
            get => (TypeFile_n & 0x01) != 0;
            set
            {
                if (value)
                    TypeFile_n |= 0x01;     
                else
                    TypeFile_n &= 0x0E; 
            }
        }

        public bool IsJournal
        {
            get => (TypeFile_n & 0x02) != 0;
            set
            {
                if (value)
                    TypeFile_n |= 0x02;     
                else
                    TypeFile_n &= 0x0D; 
            }
        }

        public bool IsOtherFiles
        {
            get => (TypeFile_n & 0x04) != 0;
            set
            {
                if (value)
                    TypeFile_n |= 0x04;     
                else
                    TypeFile_n &= 0x0B; 
            }
        }
        /// <summary>
        /// offset is a local copy here, so the advances below never reach the caller.
        /// DeviceClient101 moves its own offset by FullLength.
        /// </summary>
        public CfgResultCode FromByteArray(byte[] bytes, int offset, uint version = 1)
        {
            Signature = Encoding.UTF8.GetString(bytes, offset, 4);
            ushort size = BitConverter.ToUInt16(bytes, offset + 4);

            DeviceId = BitConverter.ToUInt16(bytes, offset + 6);
            DeviceAddress = BitConverter.ToUInt16(bytes, offset + 8);
            ASDUAddress = BitConverter.ToUInt16(bytes, offset + 10);
            TimeSyncFlag= bytes[offset + 12];
            GeneralInterrogationGroup = BitConverter.ToUInt32(bytes, offset + 13);
            CounterInterrogatiobGroup = bytes[offset + 17];
            ElementCount = BitConverter.ToUInt16(bytes, offset + 18);

            offset += 20;
            // Decodes size - 21 bytes starting at the names, which covers both names and most of
            // the tail. Splitting at '\0' leaves DeviceName and ObjectName in the first two
            // pieces, and the rest is ignored. A name that itself contains '\0' would shift the
            // pieces.
            string[] f = (Encoding.UTF8.GetString(bytes, offset, size - 20 - 1).Split('\0'));

            DeviceName = f[0];
            ObjectName = f[1];
            byte[] CharArray = Encoding.UTF8.GetBytes(DeviceName + "\0" + ObjectName + "\0");
            // The names' byte length is found by encoding them again with their terminators, which
            // gives the start of the tail.
            offset += CharArray.Length;

            IsDownloadFiles_n = bytes[offset];
            TypeFile_n = bytes[offset + 1];
            // This is read after IsDownloadFiles_n, whose setter overwrites AllowSporadical_n, so
            // the stored byte is the value that remains.
            AllowSporadical_n = bytes[offset + 2];
            PeriodicalReadListFiles_n = bytes[offset + 3];
            offset += 4;
            Files_Poll_period_n = BitConverter.ToUInt16(bytes, offset);
            offset += 2;
            ConsiderTimeZoneUSPD_n = bytes[offset];
            OscExtension = bytes[offset + 1];
            FileExtension = bytes[offset + 2];
            offset += 3;
            NameDirectory_Osc = BitConverter.ToUInt16(bytes, offset);
            offset += 2;
            NameDirectory_Journal = BitConverter.ToUInt16(bytes, offset);
            offset += 2;
            NameDirectory_OtherFiles = BitConverter.ToUInt16(bytes, offset);
            offset += 2;

            return CfgResultCode.SUCCESS;
        }
        /// <summary>
        /// countCardData, not ElementCount, fills bytes 18-19.
        /// </summary>
        public byte[] ToByteArray(ushort countCardData, uint version = 1)
        {
            byte[] deviceName = Encoding.UTF8.GetBytes(DeviceName + "\0" + ObjectName + "\0");
            // The array covers only the fixed part and the names (FullLength - 15), and the 15
            // tail bytes are appended below. Bytes 4-5 still hold the full length. With empty
            // names this array is 22 bytes and 37 are returned.
            byte[] bytes = new byte[FullLength-15];
            Array.Copy(Encoding.UTF8.GetBytes(Signature), 0, bytes, 0, 4);
            Array.Copy(BitConverter.GetBytes(FullLength), 0, bytes, 4, 2);
            Array.Copy(BitConverter.GetBytes(DeviceId),  0, bytes, 6, 2);
            Array.Copy(BitConverter.GetBytes(DeviceAddress), 0, bytes, 8, 2);
            Array.Copy(BitConverter.GetBytes(ASDUAddress), 0, bytes, 10, 2);
            bytes[12] = TimeSyncFlag;
            Array.Copy(BitConverter.GetBytes(GeneralInterrogationGroup), 0, bytes, 13, 4);
            bytes[17] = CounterInterrogatiobGroup;            
            Array.Copy(BitConverter.GetBytes(countCardData), 0, bytes, 18, 2);

      

            int offset = 20;
            deviceName.CopyTo(bytes, offset);
            bytes = bytes.Concat(new byte[]
            {           
                IsDownloadFiles_n,
                TypeFile_n,
                AllowSporadical_n,
                PeriodicalReadListFiles_n
            }).ToArray();
           
             bytes = bytes.Concat(BitConverter.GetBytes(Files_Poll_period_n)).ToArray();
             bytes = bytes.Concat(new byte[]
             {                
                ConsiderTimeZoneUSPD_n,
                OscExtension,
                FileExtension
             }).ToArray();
            bytes = bytes.Concat(BitConverter.GetBytes(NameDirectory_Osc)).ToArray();
            bytes = bytes.Concat(BitConverter.GetBytes(NameDirectory_Journal)).ToArray();
            bytes = bytes.Concat(BitConverter.GetBytes(NameDirectory_OtherFiles)).ToArray();
            return bytes;
        }
    }
}
