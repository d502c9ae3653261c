/*
 * Gives a real number as text in the given culture: a number, or text with either '.' or ',' as
 * the decimal separator, becomes the culture's shortest form ("0.5" gives "0,5" in ru-RU). Text
 * that is no number is returned as it is.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Tumbleweed.Converters
{
    internal sealed class FloatingPointNumberStringConverter : IValueConverter
    {
        public static FloatingPointNumberStringConverter Instance { get; } = new FloatingPointNumberStringConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            culture ??= CultureInfo.CurrentUICulture;
            switch (value)
            {
                case null:
                    return string.Empty;
                case float f:
                    return f.ToString(culture);
                case string text:
                    string separator = culture.NumberFormat.NumberDecimalSeparator;
                    string normalized = text.Trim().Replace(".", separator).Replace(",", separator);
                    return double.TryParse(normalized, NumberStyles.Float, culture, out double number)
                        ? number.ToString(culture)
                        : text;
                case IConvertible convertible:
                    return convertible.ToDouble(culture).ToString(culture);
                default:
                    return value.ToString();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(value, targetType, parameter, culture);
        }
    }
}
