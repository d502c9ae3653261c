/*
 * Holds event-journal data: EventLogRow is one row with its text columns ready for display, and
 * EventLogEventData carries the message, access level and time source of one event.
 */
using Helpers;
using System;

namespace ELRITOR.Model.ElritorDIN_Models
{
    public class EventLogRow
    {
        public uint RecordNumber { get; set; }
        public DateTime EventDateTime { get; set; }
        public EventType EventType { get; set; }
        public string Message { get; set; } = "";
        public byte AccessLevel { get; set; }

        // Доп. сведения о точности и разн. времени
        public EventTimeSource TimeSource { get; set; }
        public short TzMin { get; set; }

        /// <summary>
        /// Formats the time as day.month.year hours:minutes:seconds in 24-hour time. EventDateTime
        /// is shown as stored, and TzMin is not applied to it.
        /// </summary>
        public string DateTimestr => EventDateTime.ToString("dd.MM.yyyy HH:mm:ss");
        public string EventTypeDescription => EventType.GetDescription();
        public string TimeSourceDescription => TimeSource.GetDescription();
    }

    public readonly struct EventLogEventData
    {
        public string Message { get; }
        public byte AccessLevel { get; }
        public EventTimeSource TimeSource { get; }

        /// <summary>
        /// Only the message is required, and omitted arguments give access level 0 and the default
        /// time source.
        /// </summary>
        public EventLogEventData(
            string message,
            byte accessLevel = 0,
            EventTimeSource timeSource = EventTimeSource.TIME_SOURCE_DEFAULT)
        {
            Message = message;
            AccessLevel = accessLevel;
            TimeSource = timeSource;
        }
    }
}
