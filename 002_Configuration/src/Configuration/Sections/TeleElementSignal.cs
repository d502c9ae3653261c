/*
 * One TS signal of a TSElement. For coil and input reads (commands 1, 2) its address is Number;
 * for register reads (anotherFormat) it is the register and the bit in it, set by
 * TSElement.UpdateAddresses.
 */
using DeviceConfiguration.Utils;
using System.ComponentModel;

namespace Configuration.Sections
{
    public class TeleElementSignal : Notifier
    {
        public ushort startAddress;
        public bool anotherFormat;
        public byte offsetBit;

        private uint signalIdentifier;
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public uint SignalIdentifier
        {
            get => signalIdentifier;
            set
            {
                signalIdentifier = value;
                NotifyPropertyChanged(null);
            }
        }

        private uint number;
        public uint Number
        {
            get => number;
            set
            {
                number = value;
                NotifyPropertyChanged(nameof(Address));
            }
        }

        public string Address => anotherFormat ? $"{startAddress}.{offsetBit}" : Number.ToString();

        public string IdentifiersName { get; set; }

        public TeleElementSignal(uint address, string name)
        {
            SignalIdentifier = address;
            IdentifiersName = name;
        }

        public TeleElementSignal()
        {
        }
    }
}
