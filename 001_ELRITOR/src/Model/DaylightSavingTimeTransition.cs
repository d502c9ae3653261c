/*
 * Daylight-saving rules as the device stores them: for the start and the end of summer time a
 * month, then either a day of the month (day-of-week code 0) or a day of the week (code 1 =
 * Monday ... 7 = Sunday) with the week of the month (the last such day when the week runs past
 * the month), then hour and minute; and the shift in minutes. Day 0 and week 0 mean the last.
 */
using System;

namespace ELRITOR.Model
{
    public class DaylightSavingTimeTransition : Notifier
    {
        private bool isCheckedDayMonth = true;
        private bool isCheckedDayWeek;

        public ushort DSTStartMonth { get; set; }
        public byte DSTStartDay { get; set; }
        public byte DSTStartWeekOfMonth { get; set; }
        public byte DSTStartDayOfWeekCode { get; set; }
        public byte DSTStartTimeHour { get; set; }
        public byte DSTStartTimeMinute { get; set; }

        public ushort DSTEndMonth { get; set; }
        public byte DSTEndDay { get; set; }
        public byte DSTEndWeekOfMonth { get; set; }
        public byte DSTEndDayOfWeekCode { get; set; }
        public byte DSTEndTimeHour { get; set; }
        public byte DSTEndTimeMinute { get; set; }

        public short DSTMinuteDifference { get; set; }
        public short LocaltimeDifferenceUTC { get; set; }

        public int DSTHoursDifference
        {
            get => DSTMinuteDifference / 60;
            set { DSTMinuteDifference = (short)(value * 60); NotifyPropertyChanged(); }
        }

        /// <summary>
        /// The transitions fall on a day of the month.
        /// </summary>
        public bool IsCheckedDayMonth
        {
            get => isCheckedDayMonth;
            set { if (!value) return; isCheckedDayMonth = true; isCheckedDayWeek = false; NotifyPropertyChanged(null); }
        }

        /// <summary>
        /// The transitions fall on a day of a week of the month.
        /// </summary>
        public bool IsCheckedDayWeek
        {
            get => isCheckedDayWeek;
            set { if (!value) return; isCheckedDayWeek = true; isCheckedDayMonth = false; NotifyPropertyChanged(null); }
        }

        /// <summary>
        /// No summer time: neither mode, and no month is sent. A radio cleared by its group
        /// changes no mode; only the one chosen sets it.
        /// </summary>
        public bool IsCheckedNone
        {
            get => !isCheckedDayMonth && !isCheckedDayWeek;
            set { if (!value) return; isCheckedDayMonth = isCheckedDayWeek = false; DSTStartMonth = DSTEndMonth = 0; NotifyPropertyChanged(null); }
        }

        /// <summary>
        /// Called after the rules were read from the device: picks the mode from the start's
        /// day-of-week code and refreshes every binding.
        /// </summary>
        public void UpdateParam()
        {
            isCheckedDayMonth = DSTStartDayOfWeekCode == 0;
            isCheckedDayWeek = !isCheckedDayMonth;
            NotifyPropertyChanged(null);
        }

        /// <summary>
        /// Whether summer time is in force at the given local time. No month set means no summer time.
        /// </summary>
        public bool IsActiveDaylightSaving(DateTime time)
        {
            if (DSTStartMonth < 1 || DSTStartMonth > 12 || DSTEndMonth < 1 || DSTEndMonth > 12)
                return false;
            DateTime start = TransitionDate(time.Year, DSTStartMonth, DSTStartDay, DSTStartWeekOfMonth, DSTStartDayOfWeekCode, DSTStartTimeHour, DSTStartTimeMinute);
            DateTime end = TransitionDate(time.Year, DSTEndMonth, DSTEndDay, DSTEndWeekOfMonth, DSTEndDayOfWeekCode, DSTEndTimeHour, DSTEndTimeMinute);
            // Where summer time spans the new year the end comes before the start.
            if (start <= end)
                return time >= start && time < end;
            return time >= start || time < end;
        }

        private static DateTime TransitionDate(int year, int month, byte day, byte weekOfMonth, byte dayOfWeekCode, byte hour, byte minute)
        {
            int daysInMonth = DateTime.DaysInMonth(year, month);
            int dayOfMonth;
            if (dayOfWeekCode == 0)
            {
                dayOfMonth = day == 0 ? daysInMonth : Math.Min((int)day, daysInMonth);
            }
            else
            {
                DayOfWeek wanted = (DayOfWeek)(dayOfWeekCode % 7);
                int first = 1 + ((int)wanted - (int)new DateTime(year, month, 1).DayOfWeek + 7) % 7;
                dayOfMonth = first + 7 * ((weekOfMonth == 0 ? 5 : weekOfMonth) - 1);
                while (dayOfMonth > daysInMonth)
                    dayOfMonth -= 7;
            }
            return new DateTime(year, month, dayOfMonth, Math.Min((int)hour, 23), Math.Min((int)minute, 59), 0);
        }
    }
}
