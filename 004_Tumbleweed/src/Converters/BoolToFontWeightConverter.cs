/*
 * Maps a boolean to a bold or normal font weight for bindings, and maps it back. The static
 * constructor creates the one shared converter exposed through Instance.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Tumbleweed.Converters
{
  [ValueConversion(typeof(bool), typeof(FontWeight))]
  class BoolToFontWeightConverter : IValueConverter
  {
    static BoolToFontWeightConverter()
    {
      Instance = new BoolToFontWeightConverter();
    }

    public static BoolToFontWeightConverter Instance { get; private set; }

    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      return (bool)value ? FontWeights.Bold : FontWeights.Normal;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // Every weight other than Normal converts back to true, not just Bold, so Light or SemiBold
      // also reads as set.
      return (FontWeight)value == FontWeights.Normal ? false : true;
    }
  }
}
