/*
 * Rows of the functional-control and calibration page: each wraps a signal of the configuration
 * and holds the calibration (offset and gain) or manual value that the page reads and writes.
 */
using DeviceConfiguration.Sections;

namespace ELRITOR.Model
{
    public class FKIKAInputs : Notifier
    {
        private int adcOffsetRange1;
        private float gainFactorRange1;

        public AInput AInput { get; set; }

        public int AdcOffsetRange1
        {
            get => adcOffsetRange1;
            set { adcOffsetRange1 = value; NotifyPropertyChanged(); }
        }

        public float GainFactorRange1
        {
            get => gainFactorRange1;
            set { gainFactorRange1 = value; NotifyPropertyChanged(); }
        }
    }

    public class FKIKAOutput : Notifier
    {
        private float adcOffsetRange1;
        private float gainFactorRange1;
        private float manualValue;

        public AOutput AOutput { get; set; }

        public float AdcOffsetRange1
        {
            get => adcOffsetRange1;
            set { adcOffsetRange1 = value; NotifyPropertyChanged(); }
        }

        public float GainFactorRange1
        {
            get => gainFactorRange1;
            set { gainFactorRange1 = value; NotifyPropertyChanged(); }
        }

        /// <summary>
        /// Value written to the output in manual mode.
        /// </summary>
        public float ManualValue
        {
            get => manualValue;
            set { manualValue = value; NotifyPropertyChanged(); }
        }
    }

    public class FKIKDOutputs : Notifier
    {
        private bool isCheckedManual;

        public DOutput DOutput { get; set; }

        /// <summary>
        /// State written to the output in manual mode.
        /// </summary>
        public bool IsCheckedManual
        {
            get => isCheckedManual;
            set { isCheckedManual = value; NotifyPropertyChanged(); }
        }
    }
}
