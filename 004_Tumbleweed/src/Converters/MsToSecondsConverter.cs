/*
 * Shows a millisecond count as seconds text with three decimals in the binding culture, and parses
 * edited text back to whole milliseconds. Negative values become zero in both directions. One
 * shared instance is exposed through Instance.
 */
using System;
using System.Windows.Data;

namespace Tumbleweed.Converters
{
  [ValueConversion(typeof(int), typeof(string))]
  class MsToSecondsConverter : IValueConverter
  {
    public const double MsPerSecond = 1000.0;

    public static MsToSecondsConverter Instance { get; private set; }

    static MsToSecondsConverter()
    {
      Instance = new MsToSecondsConverter();
    }

    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // Example: 1500 gives "1.500" under a culture that uses a point and "1,500" under one that
      // uses a comma; -20 gives "0.000".
      return (((int) value < 0 ? 0 : (int) value) / MsToSecondsConverter.MsPerSecond)
             .ToString($"F3", culture.NumberFormat);
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // The cast truncates toward zero, so 0.0019 seconds gives 1 ms, not 2. The product is first
      // rounded to six decimals, so 1.005 seconds gives 1005 ms despite the binary error.
      int ms = (int) Math.Round(double.Parse((string) FloatingPointNumberStringConverter.Instance.Convert(value, null, null,
        culture), culture.NumberFormat) * MsPerSecond, 6);
      return ms < 0 ? 0 : ms;
    }
  }
}
