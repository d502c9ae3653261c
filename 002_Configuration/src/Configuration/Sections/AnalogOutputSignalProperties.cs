/*
 * Analog output signal whose float value is stored at full precision but read back rounded to
 * three decimals, so 1.23456 reads as 1.235.
 */
using DeviceConfiguration.Utils;
using System;

namespace Configuration.Sections
{
    public class AnalogOutputSignalProperties : OutputSignalProperties
    {
        private float analogValue;
       
        public float AnalogValue
        {
            get => (float)Math.Round(analogValue, 3);
            set
            {
                analogValue = value;
                NotifyPropertyChanged(nameof(AnalogValue));
            }
        }
    }
}
