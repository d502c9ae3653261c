/*
 * Base of the bindable configuration classes: raises PropertyChanged for one property, or for all
 * of them when the name is null.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DeviceConfiguration.Utils
{
    public class Notifier : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
