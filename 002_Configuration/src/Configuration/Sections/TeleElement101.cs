/*
 * Represents one addressed signal entry of ElementTIData, raising change notices for binding.
 */
using DeviceConfiguration.Utils;
using System.ComponentModel;

namespace Configuration.Sections
{
    public class TeleElement101: Notifier
    {
        private uint signalIdentifier;
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public uint SignalIdentifier
        {
            get => signalIdentifier;
            set
            {
                signalIdentifier = value;
                // Passes null so every bound property refreshes.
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
                // Address only mirrors Number, so the notice names Address.
                NotifyPropertyChanged(nameof(Address));
            }
        }
        public uint Address => Number;

        public string IdentifiersName { get; set; }

        /// <summary>
        /// The first argument becomes SignalIdentifier, not Number; Number stays 0 until
        /// ElementTIData renumbers.
        /// </summary>
        public TeleElement101(uint address, string name)
        {
            SignalIdentifier = address;
            IdentifiersName = name;
        }

        public TeleElement101()
        {

        }
    }
}
