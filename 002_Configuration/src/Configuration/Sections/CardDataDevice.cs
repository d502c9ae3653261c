/*
 * Holds the card data elements of one device and converts them to and from their byte form.
 * FromByteArray picks the element class from each record's first byte and lets that element parse
 * itself from the shared offset. ToByteArray and GetFullLength join and measure the bytes each
 * element serializes for itself. CloneCardData gives a separate collection built from each
 * element's CopyElement result.
 */
using Helpers;
using System;
using System.Collections.Generic;
using static Configuration.Sections.ResetCpuLink;

namespace Configuration.Sections
{
    public class CardDataDevice
    {
        public SuspendableObservableCollection<ICardDataElement> ElementCardDataList { get; set; } = new SuspendableObservableCollection<ICardDataElement>();

        /// <summary>
        /// Reads up to countCardDataDevices records. The offset is passed by ref, so each element
        /// parser continues where the previous one stopped, and the caller's offset ends wherever
        /// the last parser left it. The list is cleared first, so earlier contents are replaced,
        /// and SUCCESS is returned even when fewer records were read.
        /// </summary>
        public DeviceConfiguration.CfgResultCode FromByteArray(byte[] bytes, ref int offset, int countCardDataDevices, uint version = 1)
        {
            // The clear and the refill both happen between SuspendNotifications and
            // ResumeNotifications.
            ElementCardDataList.SuspendNotifications();
            ElementCardDataList.Clear();
            for (int i = 0; i < countCardDataDevices; i++)
            {
                // The type byte is only peeked here; the offset is not advanced before the element
                // parser gets it, so that byte lies within the bytes handed to the parser.
                var firstByte = bytes[offset];
                switch (firstByte)
                {
                    case (byte)TypeElementCardData.ts:
                        {
                            var newElement = new TSElement();
                            newElement.FromByteArray(bytes, ref offset, version);
                            ElementCardDataList.Add(newElement);
                            break;
                        }
                    case (byte)TypeElementCardData.ti:
                        {
                            var newElement = new TIElement();
                            newElement.FromByteArray(bytes, ref offset, version);
                            ElementCardDataList.Add(newElement);
                            break;
                        }
                    case (byte)TypeElementCardData.ts2:
                        {
                            var newElement = new TS2Element();
                            newElement.FromByteArray(bytes, ref offset, version);
                            ElementCardDataList.Add(newElement);
                            break;
                        }
                    // These five type codes all map to TUElement. The switch passes no code to it,
                    // so any distinction among them comes from the bytes it reads itself.
                    case (byte)TypeElementCardData.tsbit:
                    case (byte)TypeElementCardData.byt:
                    case (byte)TypeElementCardData.tsb:
                    case (byte)TypeElementCardData.tib:
                    case (byte)TypeElementCardData.tis:
                        {
                            var newElement = new TUElement();
                            newElement.FromByteArray(bytes, ref offset, version);
                            ElementCardDataList.Add(newElement);
                            break;
                        }
                    // An unknown type byte ends the loop by pushing i up to the count. The offset
                    // stays on that byte, and the elements read so far are kept.
                    default:
                        i = countCardDataDevices;
                        break;
                }
            }
            ElementCardDataList.ResumeNotifications();
            return DeviceConfiguration.CfgResultCode.SUCCESS;
        }

        /// <summary>
        /// Measures by serializing every element, so ToByteArray, which calls this first,
        /// serializes each element twice.
        /// </summary>
        public int GetFullLength(uint version = 1)
        {
            var length = 0;
            foreach (var cardDataElement in ElementCardDataList)
            {
                length += cardDataElement.ToByteArray(version).Length;
            }
            return length;
        }

        public byte[] ToByteArray(uint version = 1)
        {
            // The buffer is sized from the same per-element serializations, so each copy lands
            // right after the previous one and the result has no gaps.
            var result = new byte[GetFullLength(version)];
            var index = 0;
            foreach (var cardDataElement in ElementCardDataList)
            {
                var temp = cardDataElement.ToByteArray(version);
                temp.CopyTo(result, index);
                index += temp.Length;
            }
            return result;
        }

        /// <summary>
        /// The returned collection is new and separate from ElementCardDataList; each entry is
        /// whatever that element's CopyElement returns.
        /// </summary>
        public SuspendableObservableCollection<ICardDataElement> CloneCardData()
        {
            var newList = new SuspendableObservableCollection<ICardDataElement>();
            foreach (var el in ElementCardDataList)
            {
                newList.Add(el.CopyElement());
            }
            return newList;
        }
    }
}
