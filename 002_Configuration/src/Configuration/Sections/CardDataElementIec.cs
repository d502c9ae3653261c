/*
 * Holds one data element record as a fixed 11-byte block and converts it to and from that block.
 * The block holds a type byte, a 4-byte element address, a 4-byte unique signal identifier, an
 * activity byte and a group byte, in that order. FromByteArray and ToByteArray must keep identical
 * offsets. Of the setters, only ElementAddress raises a change notification.
 */
using System;
using DeviceConfiguration.Utils;

namespace Configuration.Sections
{
    public class CardDataElementIec : Notifier
    {
        private uint elementAddress;

        public byte ElementTypeIdentifier { get; set; }

        public uint ElementAddress
        {
            get
            {
                return elementAddress;
            }
            set
            {
                elementAddress = value;
                NotifyPropertyChanged("ElementAddress");
            }
        }

        public uint UniqueSignalIdentifier { get; set; }
        public byte ActivityIndicator { get; set; }
        public byte GroupIdentifier { get; set; }

        public CardDataElementIec() { }

        public CardDataElementIec(uint uniaueSignalIdentifier, byte elementTypeIdentifier)
        {
            UniqueSignalIdentifier = uniaueSignalIdentifier;
            ElementTypeIdentifier = elementTypeIdentifier;
        }

        /// <summary>
        /// Reads the 11 bytes starting at offset with no bounds check, so the caller must supply at
        /// least offset + 11 bytes. BitConverter uses the host byte order, so on the usual
        /// little-endian hosts the two 4-byte fields are read little-endian.
        /// </summary>
        public DeviceConfiguration.CfgResultCode FromByteArray(uint version, byte[] bytes, int offset)
        {
            ElementTypeIdentifier = bytes[offset];
            // Goes through the property rather than the field, so bound views get an
            // ElementAddress change notification while the record is parsed.
            ElementAddress = BitConverter.ToUInt32(bytes, offset + 1);
            UniqueSignalIdentifier = BitConverter.ToUInt32(bytes, offset + 5);
            ActivityIndicator = bytes[offset + 9];
            GroupIdentifier = bytes[offset + 10];

            return DeviceConfiguration.CfgResultCode.SUCCESS;
        }

        public byte[] ToByteArray()
        {
            // Size is 1 + 4 + 4 + 1 + 1 = 11, matching the offsets FromByteArray reads.
            byte[] rawData = new byte[11];

            // Element type identifier
            rawData[0] = ElementTypeIdentifier;
            // Element address
            Array.Copy(BitConverter.GetBytes(ElementAddress), 0, rawData, 1, 4);
            // Unique signal identifier
            Array.Copy(BitConverter.GetBytes(UniqueSignalIdentifier), 0, rawData, 5, 4);
            // Activity indicator
            rawData[9] = ActivityIndicator;
            // Group identifier
            rawData[10] = GroupIdentifier;

            return rawData;
        }
    }
}
