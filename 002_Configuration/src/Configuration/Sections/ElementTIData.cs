/*
 * Holds a block of consecutive signal entries and converts it to and from a flat byte record. Each
 * TeleElement101 in TeleElements gets its Number from its index plus FirstAddress, and
 * UpdateAddresses does that renumbering. A changed FirstAddress, an AddressCount assignment,
 * parsing and copying all end in it. The record is an 8-byte header, then one 4-byte
 * SignalIdentifier per element, then the element names as NUL-terminated UTF-8 strings in the same
 * order. ToByteArray and FromByteArray must keep that order in step.
 */
using DeviceConfiguration.Utils;
using DeviceConfiguration;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

namespace Configuration.Sections
{
    public class ElementTIData : Notifier, ICardDataElement
    {
        public byte ElementType { get; set; } = 2;
        public byte TypeASDU { get; set; } = 3;

        /// <summary>
        /// Choices offered for TypeASDU; the default TypeASDU of 3 matches the first entry.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public List<TypeAndValueASDU> TypesASDU { get; set; } = new List<TypeAndValueASDU>
        {
            new TypeAndValueASDU{DisplayName = "M_BO", Value = 3},
            new TypeAndValueASDU{DisplayName = "M_ME", Value = 4},
            new TypeAndValueASDU{DisplayName = "M_IT", Value = 6}
        };

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        private bool isNotExpanded;
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsNotExpanded
        {
            get => isNotExpanded;
            set { isNotExpanded = value; NotifyPropertyChanged(nameof(IsNotExpanded)); }
        }

        public ObservableCollection<TeleElement101> TeleElements { get; set; } = new ObservableCollection<TeleElement101>();

        public ElementTIData()
        {
        }

        /// <summary>
        /// Starts with one element whose SignalIdentifier is id, while the parameterless
        /// constructor leaves TeleElements empty.
        /// </summary>
        public ElementTIData(uint id)
        {
            TeleElements.Add(new TeleElement101(id, "TIElement"));
        }

        private uint firstAddress;
        public uint FirstAddress
        {
            get => firstAddress;
            set
            {
                if (firstAddress != value)
                {
                    firstAddress = value;
                    UpdateAddresses();
                }
            }
        }

        /// <summary>
        /// The setter ignores its value because the count always follows TeleElements. Assigning it
        /// only forces a renumbering, which CopyElement relies on.
        /// </summary>
        public ushort AddressCount
        {
            get => (ushort)TeleElements.Count;
            set { UpdateAddresses(); }
        }

        /// <summary>
        /// Numbers elements by index from FirstAddress, e.g. FirstAddress 100 with three elements
        /// gives 100, 101 and 102.
        /// </summary>
        public void UpdateAddresses()
        {
            if (TeleElements == null)
                return;

            for (int i = 0; i < TeleElements.Count; i++)
                TeleElements[i].Number = (uint)i + FirstAddress;

            NotifyPropertyChanged(null);
        }

        public CfgResultCode FromByteArray(byte[] bytes, ref int offset, uint version = 1)
        {
            ElementType = bytes[offset];
            // Setting FirstAddress here may renumber before any parsed element exists, which is
            // why UpdateAddresses is called again at the end.
            FirstAddress = BitConverter.ToUInt32(bytes, offset + 1);

            int amount = BitConverter.ToUInt16(bytes, offset + 5);
            TypeASDU = bytes[offset + 7];

            // Parsed elements are appended without clearing TeleElements, so any element already
            // present stays ahead of them and gets the lower numbers.
            for (int i = 0; i < amount; i++)
            {
                TeleElement101 olt = new TeleElement101
                {
                    SignalIdentifier = BitConverter.ToUInt32(bytes, offset + 8 + 4 * i)
                };

                TeleElements.Add(olt);
            }

            // Skips the header and the identifier table, e.g. amount 3 moves offset 8 + 12 = 20
            // bytes to the first name.
            offset = offset + (8 + amount * 4);

            for (int i = 0; i < amount; i++)
            {
                int length = ArrayHelper.CalculateStringLength(bytes, offset);
                TeleElements[i].IdentifiersName = Encoding.UTF8.GetString(bytes, offset, length);
                // The extra byte steps over the NUL that ends each name in the layout ToByteArray
                // writes.
                offset = offset + (length + 1);
            }

            UpdateAddresses();
            return CfgResultCode.SUCCESS;
        }

        public byte[] ToByteArray(uint version = 1)
        {
            string nameString = string.Empty;
            // Every name, the last included, is followed by a NUL. For example, names A and B give
            // A\0B\0, and the two-element record is 8 + 8 + 4 = 20 bytes. With no elements only
            // the 8-byte header is written.
            if (TeleElements.Count > 0)
                nameString = string.Join("\0", TeleElements.Select(r => r.IdentifiersName).ToArray()) + '\0';

            byte[] names = Encoding.UTF8.GetBytes(nameString);
            byte[] bytes = new byte[8 + 4 * TeleElements.Count + names.Length];
            bytes[0] = ElementType;
            Array.Copy(BitConverter.GetBytes(FirstAddress), 0, bytes, 1, sizeof(uint));
            Array.Copy(BitConverter.GetBytes((ushort)TeleElements.Count), 0, bytes, 5, sizeof(ushort));
            bytes[7] = TypeASDU;
            for (int i = 0; i < TeleElements.Count; i++)
                Array.Copy(BitConverter.GetBytes(TeleElements[i].SignalIdentifier), 0, bytes, 8 + 4 * i, sizeof(uint));

            int offset = 8 + 4 * TeleElements.Count;
            names.CopyTo(bytes, offset);
            return bytes;
        }

        public ICardDataElement CopyElement()
        {
            ElementTIData copy = new ElementTIData
            {
                ElementType = ElementType,
                FirstAddress = FirstAddress,
                TypeASDU = TypeASDU
            };

            // New elements start with Number 0, and FirstAddress was set while the copy's list was
            // still empty. The AddressCount assignment below numbers them.
            foreach (TeleElement101 tsElement in this.TeleElements)
                copy.TeleElements.Add(new TeleElement101(tsElement.SignalIdentifier, tsElement.IdentifiersName));

            copy.AddressCount = this.AddressCount;
            return copy;
        }
    }
}
