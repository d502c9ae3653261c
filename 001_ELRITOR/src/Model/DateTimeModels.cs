/*
 * Clocks shown on the device page: the PC's and the device's. The view model's one-second timer
 * calls UpdateTime on both; the device clock runs on from the last time read from the device.
 */
using System;
using System.Diagnostics;

namespace ELRITOR.Model
{
    public class DateInfo : Notifier
    {
    }

    public class DateTimeModelPC : Notifier
    {
        private bool isTimeZoneFromPC = true;

        /// <summary>
        /// Sync sends the PC's time zone to the device too while this is set.
        /// </summary>
        public bool IsTimeZoneFromPC
        {
            get => isTimeZoneFromPC;
            set { isTimeZoneFromPC = value; NotifyPropertyChanged(); }
        }

        public DateTime Time { get; private set; } = DateTime.Now;

        public string TimeZone => "UTC" + (TimeZoneInfo.Local.GetUtcOffset(Time) < TimeSpan.Zero ? "-" : "+") + TimeZoneInfo.Local.GetUtcOffset(Time).ToString(@"hh\:mm");

        public void UpdateTime()
        {
            Time = DateTime.Now;
            NotifyPropertyChanged(nameof(Time));
            NotifyPropertyChanged(nameof(TimeZone));
        }
    }

    public class DateTimeModelDevice : Notifier
    {
        private DateTime timeRead;
        private readonly Stopwatch sinceRead = new Stopwatch();

        public DateTime Time { get; private set; }

        public int TimeZoneHours { get; set; }

        public int TimeZoneMinutes { get; set; }

        public string TimeZone => "UTC" + (TimeZoneHours < 0 || TimeZoneMinutes < 0 ? "-" : "+") + $"{Math.Abs(TimeZoneHours):D2}:{Math.Abs(TimeZoneMinutes):D2}";

        /// <summary>
        /// Takes the time just read from the device.
        /// </summary>
        public void SetTimeHibiscus(DateTime time)
        {
            timeRead = time;
            sinceRead.Restart();
        }

        public void UpdateTime()
        {
            Time = timeRead + sinceRead.Elapsed;
            NotifyPropertyChanged(nameof(Time));
            NotifyPropertyChanged(nameof(TimeZone));
        }
    }
}
