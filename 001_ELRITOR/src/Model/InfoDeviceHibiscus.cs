/*
 * Keeps the device's hour and activation totals as ulong values, which listeners see only after
 * UpdateData.
 */
namespace ELRITOR.Model
{
    public class InfoDeviceHibiscus : Notifier
    {
        public ulong DeviceTimeHours { get; set; }
        public ulong DeviceActivationCount { get; set; }

        public void UpdateData()
        {
            NotifyPropertyChanged(null);  // Уведомляет о всех изменениях
        }
    }
}
