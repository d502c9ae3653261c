/*
 * Watches, through WMI, for devices (USB serial adapters among them) being plugged in or pulled
 * out, so that the search page can refresh its list of COM ports. Windows only.
 */
using System;
using System.Management;

namespace ELRITOR.Model
{
    public class ComPortWatcher
    {
        private readonly ManagementEventWatcher watcher;

        public ComPortWatcher(Action<EventArrivedEventArgs> onChanged)
        {
            // EventType 2 is a device arrival, 3 a removal.
            watcher = new ManagementEventWatcher(new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 2 OR EventType = 3"));
            watcher.EventArrived += (sender, e) => onChanged(e);
        }

        public void Start()
        {
            watcher.Start();
        }

        public void Stop()
        {
            watcher.Stop();
        }
    }
}
