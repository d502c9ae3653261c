/*
 * Defines the TS card data element of an IEC 101 device and the display/value pair used for its
 * ASDU type list. An element stores a start address, an ASDU type and a list of tele elements,
 * each with a signal identifier and a name. Addresses are derived as StartAddress plus list
 * position and are refreshed through UpdateAddresses. The element is written as an 8-byte header
 * (type tag, start address, count, ASDU type), then one 4-byte identifier per tele element, then
 * each name in UTF-8 with a null terminator.
 */
using DeviceConfiguration;
using DeviceConfiguration.Utils;
using Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;

namespace Configuration.Sections
{
    public class TypeAndValueASDU
    {
        public string DisplayName { get; set; }
        public byte Value { get; set; }
    }

    public class ElementTSData : Notifier, ICardDataElement
    {
        /// <summary>
        /// Type tag 1 is the byte DeviceClient101 uses to choose this class when reading.
        /// </summary>
        public byte ElementType { get; set; } = 1;
        public byte TypeASDU { get; set; } = 1;
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public List<TypeAndValueASDU> TypesASDU { get; set; } = new List<TypeAndValueASDU>()
        {
            new TypeAndValueASDU(){DisplayName = "M_SP", Value = 0x1},
            new TypeAndValueASDU(){DisplayName = "M_DP", Value = 0x2}
        }; 
        public ObservableCollection<TeleElement101> TeleElements { get; set; } = new ObservableCollection<TeleElement101>();

        public ElementTSData() { }
        /// <summary>
        /// Starts the element with one tele element built from id and the name "TSElement".
        /// </summary>
        public ElementTSData(uint id)
        {
            TeleElements.Add(new TeleElement101(id,"TSElement"));
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        private bool isNotExpanded = false;
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsNotExpanded
        {
            get => isNotExpanded;
            set
            {
                isNotExpanded = value;
                NotifyPropertyChanged(nameof(IsNotExpanded));
            }
        }
        public string TypeASDUStr
        {
            // Values other than 1 and 2 display as "0".
            get => TypeASDU switch
            {
                0x1 => "M_SP",
                0x2 => "M_DP",               
                _ => "0",
            };
        }
        private uint startAddress = 0;
        public uint StartAddress
        {
            get { return startAddress; }
            // Renumbering happens only when the value actually changes.
            set
            {
                if (startAddress != value)
                {
                    startAddress = value;
                    UpdateAddresses();
                }
            }
        }
        /// <summary>
        /// The count always mirrors TeleElements. The setter ignores its value and only renumbers,
        /// which CopyElement relies on.
        /// </summary>
        public ushort AddressCount
        {
            get => (ushort)TeleElements.Count;
            set
            {
                UpdateAddresses();
            }
        }
        /// <summary>
        /// Element i gets Number StartAddress + i, so a start of 100 gives 100, 101, 102. The
        /// notification is raised with null rather than one property name.
        /// </summary>
        public void UpdateAddresses()
        {
            if (TeleElements == null) return;            
            for (int i = 0; i < TeleElements.Count; ++i)
            {
                TeleElements[i].Number = (uint)(i + StartAddress);
            }
            NotifyPropertyChanged(null);         
        }
        public CfgResultCode FromByteArray(byte[] bytes, ref int offset, uint version = 1)
        {
            TeleElements.Clear();
            ElementType = bytes[offset];
            // TeleElements was just cleared, so this setter renumbers nothing. The UpdateAddresses
            // call after the names are read does the numbering.
            StartAddress = BitConverter.ToUInt32(bytes, offset + 1);
            int n = BitConverter.ToUInt16(bytes, offset + 5);
            TypeASDU = bytes[offset + 7];           

            for (int i = 0; i < n; ++i)
            {
                TeleElement101 tmp = new TeleElement101();               
                tmp.SignalIdentifier = BitConverter.ToUInt32(bytes, offset + 8 + 4 * i);
                TeleElements.Add(tmp);             
            }

            offset += 8 + 4 * n;
            for (int i = 0; i < n; ++i)
            {
                int length = ArrayHelper.CalculateStringLength(bytes, offset);
                TeleElements[i].IdentifiersName = Encoding.UTF8.GetString(bytes, offset, length);
                // The extra 1 steps over the byte that ends each name.
                offset += length + 1;
            }

            UpdateAddresses();

            return CfgResultCode.SUCCESS;
        }
        public byte[] ToByteArray(uint version = 1)
        {                           
           string signalIdentifiersName="";
            if (TeleElements.Count>0)
            {
                // Joining with '\0' and appending one more terminates every name. An empty list
                // writes no name bytes, which gives an 8-byte element.
                signalIdentifiersName = string.Join("\0", TeleElements.Select(r => r.IdentifiersName)) + "\0";
            }
            byte[] nameBytes = Encoding.UTF8.GetBytes(signalIdentifiersName);           
            // For example, two elements named "A" and "B" give 8 + 8 + 4 = 20 bytes.
            byte[] result = new byte[4 + 1 + 2 + 1 + 4 * AddressCount + nameBytes.Length];           
            result[0] = ElementType;
            Array.Copy(BitConverter.GetBytes(StartAddress), 0, result, 1, 4);
            Array.Copy(BitConverter.GetBytes(AddressCount), 0, result, 5, 2);           
            result[7] = TypeASDU;           
            for (int i = 0; i < AddressCount; i++)
            {
                Array.Copy(BitConverter.GetBytes(TeleElements[i].SignalIdentifier), 0, result, 8 + 4 * i, 4);
            }
            int offset = 8 + 4 * AddressCount;
           
            nameBytes.CopyTo(result, offset);
            
            return result;
        }       
        public ICardDataElement CopyElement()
        {
            // StartAddress is set before any tele elements exist, so the AddressCount assignment
            // below is what numbers the copies.
            ElementTSData element1 = new ElementTSData()
            {
                ElementType = ElementType,
                StartAddress = StartAddress,               
                TypeASDU = TypeASDU,
            };
            foreach (var teleElement in TeleElements)
            {
                element1.TeleElements.Add(new TeleElement101(teleElement.SignalIdentifier, teleElement.IdentifiersName));
            }
            element1.AddressCount = AddressCount;
            return element1;
        }
    }   
}
