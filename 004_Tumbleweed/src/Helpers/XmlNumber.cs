/*
 * Numbers in the scheme's XML are written in the invariant culture. Reading also accepts the
 * device's culture, in which older schemes were written.
 */
using System.Globalization;
using System.Threading;

namespace Tumbleweed.Helpers
{
    internal static class XmlNumber
    {
        public static string Format(double value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        public static bool TryParse(string text, CultureInfo culture, out double value)
        {
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value)
                || (culture != null && double.TryParse(text, NumberStyles.Float, culture, out value));
        }

        /// <summary>
        /// A number shown in the user's culture, in its XML form; text that is no number stays as
        /// it is.
        /// </summary>
        public static string ToXml(string value, CultureInfo culture)
        {
            if (double.TryParse(value, NumberStyles.Float, culture ?? Thread.CurrentThread.CurrentUICulture, out double number)
                || double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                return Format(number);
            return value;
        }

        /// <summary>
        /// A number from the XML, shown in the user's culture; text that is no number stays as it
        /// is.
        /// </summary>
        public static string FromXml(string value, CultureInfo culture)
        {
            if (TryParse(value, culture, out double number))
                return number.ToString(Thread.CurrentThread.CurrentUICulture);
            return value;
        }
    }
}
