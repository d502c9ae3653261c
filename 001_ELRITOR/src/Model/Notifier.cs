/*
 * The program's change-notification base. It is the configuration library's Notifier, which the
 * section classes already derive from, so both names stand for one class.
 */
namespace ELRITOR.Model
{
    public class Notifier : DeviceConfiguration.Utils.Notifier
    {
        public void NotifyPropertyChangedNew(string propertyName)
        {
            NotifyPropertyChanged(propertyName);
        }
    }
}
