/*
 * Small helpers: byte dumps for the log, Unix time conversions, and the cursor position on the
 * screen.
 */
using System;
using System.Linq;

namespace Tumbleweed.Helpers
{
    internal static class Utils
    {
        /// <summary>
        /// Bytes index..index+count-1, each in the given format (such as "X2"), separated by
        /// spaces.
        /// </summary>
        public static string DumpBytes(byte[] bytes, string format, int index, int count)
        {
            return string.Join(" ", bytes.Skip(index).Take(count).Select(b => b.ToString(format)));
        }

        public static long GetCurTimeInUnix()
        {
            return DateTimeToUnixTime(DateTime.UtcNow);
        }

        /// <summary>
        /// Seconds since 1970-01-01 UTC; a local time is converted to UTC first.
        /// </summary>
        public static long DateTimeToUnixTime(DateTime dateTime)
        {
            return new DateTimeOffset(dateTime.ToUniversalTime()).ToUnixTimeSeconds();
        }

        public static DateTime UnixTimeToDateTime(long unixTime)
        {
            return DateTimeOffset.FromUnixTimeSeconds(unixTime).UtcDateTime;
        }

        /// <summary>
        /// Position of the mouse cursor on the screen.
        /// </summary>
        public static void BindingToCursorCoordinate(out double x, out double y)
        {
            var position = System.Windows.Forms.Cursor.Position;
            x = position.X;
            y = position.Y;
        }
    }
}
