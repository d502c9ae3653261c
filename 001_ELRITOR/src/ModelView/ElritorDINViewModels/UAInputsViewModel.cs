/*
 * Holds the view state for a voltage input test page. The view model exposes one TestUInputs
 * object, whose three values start at 100 and raise a change notification on every set, even when
 * the value is unchanged.
 */
using ELRITOR.Model.ElritorDIN_Models;

namespace ELRITOR.ModelView.ElritorDINViewModels
{
    public class UAInputsViewModel : DeviceConfiguration.Utils.Notifier
    {
        DeviceModel model => DeviceModel.GetInstans();

        public TestUInputs TestUInputs { get; set; } = new TestUInputs();

        public UAInputsViewModel()
        {
        }
    }

    /// <summary>
    /// The setters accept any value within their type's range without checks. For example,
    /// DeadZoneBoundary is a byte, so it holds 0–255.
    /// </summary>
    public class TestUInputs : DeviceConfiguration.Utils.Notifier
    {
        private ushort primaryNominalVoltage = 100;
        public ushort PrimaryNominalVoltage
        {
            get { return primaryNominalVoltage; }
            set
            {
                primaryNominalVoltage = value;
                NotifyPropertyChanged(nameof(PrimaryNominalVoltage));
            }
        }

        private ushort secondaryNominalVoltage = 100;
        public ushort SecondaryNominalVoltage
        {
            get { return secondaryNominalVoltage; }
            set
            {
                secondaryNominalVoltage = value;
                NotifyPropertyChanged(nameof(SecondaryNominalVoltage));
            }
        }

        private byte deadZoneBoundary = 100;
        public byte DeadZoneBoundary
        {
            get { return deadZoneBoundary; }
            set
            {
                deadZoneBoundary = value;
                NotifyPropertyChanged(nameof(DeadZoneBoundary));
            }
        }
    }
}
