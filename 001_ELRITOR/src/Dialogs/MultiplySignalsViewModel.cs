/*
 * Bindable holder for the two numbers edited in the multiply-signals dialog; each setter raises a
 * change notification so the bound fields refresh.
 */
using DeviceConfiguration.Utils;

namespace ELRITOR.Dialogs
{
    public class MultiplySignalsViewModel : Notifier
    {
        private uint addressAdjust;
        /// <summary>
        /// Starts from the caller's current values, so an unchanged dialog returns them as they
        /// came.
        /// </summary>
        public MultiplySignalsViewModel (uint address, uint count)
        {
            AddressAdjust = address;
            CountDuplicate = count;
        }
        public uint AddressAdjust
        {
            get
            {
                return addressAdjust;
            }
            set
            {
                addressAdjust = value;
                NotifyPropertyChanged(nameof(AddressAdjust));
            }
        }

        private uint countDuplicate;
        public uint CountDuplicate
        {
            get
            {
                return countDuplicate;
            }
            set
            {
                countDuplicate = value;
                NotifyPropertyChanged(nameof(CountDuplicate));
            }
        }
    }
}
