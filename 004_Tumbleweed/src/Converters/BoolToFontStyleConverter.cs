/*
 * Maps a boolean to an italic or normal font style for bindings, and maps it back. The static
 * constructor creates the one shared converter exposed through Instance.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Tumbleweed.Converters
{
  [ValueConversion(typeof(bool), typeof(FontStyle))]
  class BoolToFontStyleConverter : IValueConverter
  {
    static BoolToFontStyleConverter()
    {
      Instance = new BoolToFontStyleConverter();
    }

    public static BoolToFontStyleConverter Instance { get; private set; }

    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      return (bool)value ? FontStyles.Italic : FontStyles.Normal;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // Any style other than Normal, such as Oblique, converts back to true.
      return (FontStyle)value == FontStyles.Normal ? false : true;
    }
  }
}
