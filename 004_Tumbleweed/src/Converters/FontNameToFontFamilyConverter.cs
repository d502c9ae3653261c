/*
 * Converts between a font name string and a WPF FontFamily in both directions. The static
 * constructor creates the one shared instance exposed through Instance.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace Tumbleweed.Converters
{
  [ValueConversion(typeof(string), typeof(FontFamily))]
  class FontNameToFontFamilyConverter : IValueConverter
  {
    static FontNameToFontFamilyConverter()
    {
      Instance = new FontNameToFontFamilyConverter();
    }

    public static FontNameToFontFamilyConverter Instance { get; private set; }

    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // The bound value must be a string, or the cast throws.
      return new System.Windows.Media.FontFamily((string) value);
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // Source returns the name the family was built from, so a round trip gives back the original
      // text.
      return ((System.Windows.Media.FontFamily) value).Source;
    }
  }
}
