/*
 * Holds a color as hue, saturation and value fields and lets the user edit it in four ways.
 * Dragging in the shade area sets saturation from x and value from y, and dragging the hue strip
 * sets hue. The slider sets transparency, and typing a six-digit hex code sets all three HSV
 * fields. Every edit goes through ApplyHsvToColor, which rebuilds SelectedColor with alpha taken
 * from the slider and raises ColorChanged only when the color really differs. UpdateUiFromHsv
 * pushes the state back into the controls with isUpdatingUi set, so the slider and text box
 * handlers ignore their own echoes.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Tumbleweed.Helpers;
using Colors = System.Windows.Media.Colors;

namespace Tumbleweed.Controls
{
  public partial class ColorEditorControl : UserControl
  {
    /// <summary>
    /// Half of the 12-pixel SvMarker ellipse. It is subtracted so the ellipse centre, not its
    /// corner, sits on the chosen point.
    /// </summary>
    const double MarkerRadius = 6.0;

    /// <summary>
    /// Hue is in degrees in [0, 360), and saturation and hsvValue are fractions in [0, 1]. These
    /// fields, not SelectedColor, drive the markers, so a hue picked on the strip is kept even at
    /// the gray edge of the shade area.
    /// </summary>
    double hue;
    double saturation = 1.0;
    double hsvValue = 1.0;
    /// <summary>
    /// Set while code writes to the slider or text box, so their change handlers skip that write.
    /// </summary>
    bool isUpdatingUi;
    bool isDraggingSv;
    bool isDraggingHue;

    public Color SelectedColor { get; private set; } = Colors.Black;
    public event EventHandler ColorChanged;

    public ColorEditorControl()
    {
      InitializeComponent();
      // The controls are first synced from the HSV fields once the control has loaded.
      Loaded += (s, e) => UpdateUiFromHsv();
    }

    /// <summary>
    /// Sets the color without raising ColorChanged. Before loading, the Loaded handler shows the
    /// new color later.
    /// </summary>
    public void InitializeFrom(Color color)
    {
      SelectedColor = color;
      ColorToHsv(color, out hue, out saturation, out hsvValue);
      if (IsLoaded)
      {
        UpdateUiFromHsv();
      }
    }

    void PickerArea_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      UpdateMarkers();
    }

    void SvArea_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      // The drag is flagged only if capture succeeds. Capture keeps MouseMove arriving while the
      // pointer is outside the area.
      isDraggingSv = SvArea.CaptureMouse();
      UpdateSaturationValueFromPoint(e.GetPosition(SvArea));
    }

    void SvArea_MouseMove(object sender, MouseEventArgs e)
    {
      if (isDraggingSv && e.LeftButton == MouseButtonState.Pressed)
      {
        UpdateSaturationValueFromPoint(e.GetPosition(SvArea));
      }
    }

    void HueArea_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      isDraggingHue = HueArea.CaptureMouse();
      UpdateHueFromPoint(e.GetPosition(HueArea));
    }

    void HueArea_MouseMove(object sender, MouseEventArgs e)
    {
      if (isDraggingHue && e.LeftButton == MouseButtonState.Pressed)
      {
        UpdateHueFromPoint(e.GetPosition(HueArea));
      }
    }

    void Picker_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      ReleasePickerCapture();
    }

    /// <summary>
    /// Capture can also be lost without a button-up. This ends the drag the same way and refreshes
    /// the hex text once.
    /// </summary>
    void Picker_LostMouseCapture(object sender, MouseEventArgs e)
    {
      bool wasDragging = isDraggingSv || isDraggingHue;
      isDraggingSv = false;
      isDraggingHue = false;
      if (wasDragging)
      {
        UpdateHexText();
      }
    }

    void ReleasePickerCapture()
    {
      // The flags are cleared before capture is released. If LostMouseCapture fires from that
      // release, it sees no drag and does not update the hex text a second time.
      bool wasDragging = isDraggingSv || isDraggingHue;
      isDraggingSv = false;
      isDraggingHue = false;
      if (SvArea.IsMouseCaptured)
      {
        SvArea.ReleaseMouseCapture();
      }

      if (HueArea.IsMouseCaptured)
      {
        HueArea.ReleaseMouseCapture();
      }

      if (wasDragging)
      {
        UpdateHexText();
      }
    }

    /// <summary>
    /// Only a full six-digit code changes the color, and partial typing is ignored until it parses.
    /// Alpha still comes from the slider. The text itself is not rewritten here, so the user's
    /// formatting stays as typed.
    /// </summary>
    void HexTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
      if (isUpdatingUi)
        return;
      if (!TryParseHex(HexTextBox.Text, out Color color))
        return;

      ColorToHsv(color, out hue, out saturation, out hsvValue);
      ApplyHsvToColor();
      UpdateHueLayer();
      UpdateMarkers();
    }

    void TransparencySlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
      // Skips the write made by SyncTransparencySliderFromColor and any value change that happens
      // before loading.
      if (isUpdatingUi || !IsLoaded)
        return;
      ApplyHsvToColor();
    }

    void UpdateSaturationValueFromPoint(Point point)
    {
      // Width and height are kept at least 1 so there is no division by zero before layout.
      // Example: a click at (50, 30) in a 200×150 area gives saturation 0.25 and value 1 − 0.2 =
      // 0.8.
      double width = Math.Max(SvArea.ActualWidth, 1.0);
      double height = Math.Max(SvArea.ActualHeight, 1.0);
      saturation = Clamp(point.X / width, 0.0, 1.0);
      hsvValue = 1.0 - Clamp(point.Y / height, 0.0, 1.0);
      ApplyHsvToColor();
      UpdateMarkers();
    }

    void UpdateHueFromPoint(Point point)
    {
      double width = Math.Max(HueArea.ActualWidth, 1.0);
      hue = Clamp(point.X / width, 0.0, 1.0) * 360.0;
      // Keeps hue in [0, 360), so a click at or past the right edge gives 359.999.
      if (hue >= 360.0)
      {
        hue = 359.999;
      }

      ApplyHsvToColor();
      UpdateHueLayer();
      UpdateMarkers();
    }

    /// <summary>
    /// The equality check means repeated moves within one pixel raise ColorChanged only once.
    /// </summary>
    void ApplyHsvToColor()
    {
      Color color = HsvToColor(hue, saturation, hsvValue);
      color.A = GetAlphaFromSlider();

      if (color == SelectedColor)
        return;

      SelectedColor = color;
      ColorChanged?.Invoke(this, EventArgs.Empty);
    }

    void UpdateUiFromHsv()
    {
      isUpdatingUi = true;
      try
      {
        UpdateHueLayer();
        SyncTransparencySliderFromColor();
        UpdateHexText();
        UpdateMarkers();
      }
      finally
      {
        isUpdatingUi = false;
      }
    }

    /// <summary>
    /// Saves and restores isUpdatingUi so this works both inside UpdateUiFromHsv and on its own.
    /// Only #RRGGBB is written, never alpha.
    /// </summary>
    void UpdateHexText()
    {
      if (HexTextBox == null)
      {
        return;
      }

      bool wasUpdatingUi = isUpdatingUi;
      if (!wasUpdatingUi)
        isUpdatingUi = true;
      try
      {
        HexTextBox.Text = string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}", SelectedColor.R,
          SelectedColor.G,
          SelectedColor.B);
      }
      finally
      {
        if (!wasUpdatingUi)
          isUpdatingUi = false;
      }
    }

    void UpdateHueLayer()
    {
      Color hueColor = HsvToColor(hue, 1.0, 1.0);
      // A mutable brush is recoloured in place. A frozen brush can't be changed, so it is
      // replaced.
      if (HueColorLayer.Background is SolidColorBrush solid && !solid.IsFrozen)
      {
        solid.Color = hueColor;
      }
      else
      {
        HueColorLayer.Background = new SolidColorBrush(hueColor);
      }
    }

    void SyncTransparencySliderFromColor()
    {
      if (TransparencySlider == null)
      {
        return;
      }

      TransparencySlider.Value = ColorTransparency.ToPercent(SelectedColor.A);
    }

    byte GetAlphaFromSlider()
    {
      if (TransparencySlider == null)
      {
        return SelectedColor.A;
      }

      return ColorTransparency.ToAlpha(TransparencySlider.Value);
    }

    void UpdateMarkers()
    {
      double svWidth = Math.Max(SvArea.ActualWidth, 0.0);
      double svHeight = Math.Max(SvArea.ActualHeight, 0.0);
      // Example: saturation 0.25 in a 200-wide area puts the marker centre at x 50, so Left is 44.
      Canvas.SetLeft(SvMarker, saturation * svWidth - MarkerRadius);
      Canvas.SetTop(SvMarker, (1.0 - hsvValue) * svHeight - MarkerRadius);

      double hueWidth = Math.Max(HueArea.ActualWidth, 0.0);
      // The 4-pixel marker is shifted 2 left so it is centred on the hue. Top 1 centres the
      // 14-pixel marker in the 16-pixel strip.
      Canvas.SetLeft(HueMarker, hue / 360.0 * hueWidth - 2.0);
      Canvas.SetTop(HueMarker, 1.0);
    }

    static bool TryParseHex(string text, out Color color)
    {
      color = Colors.Black;
      if (string.IsNullOrWhiteSpace(text))
      {
        return false;
      }

      string trimmed = text.Trim();
      if (trimmed.StartsWith("#", StringComparison.Ordinal))
      {
        trimmed = trimmed.Substring(1);
      }

      // Only six digits, with or without a leading #, are accepted. Three- and eight-digit forms
      // fail.
      if (trimmed.Length != 6)
      {
        return false;
      }

      if (!byte.TryParse(trimmed.Substring(0, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out byte r) ||
          !byte.TryParse(trimmed.Substring(2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out byte g) ||
          !byte.TryParse(trimmed.Substring(4, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out byte b))
      {
        return false;
      }

      color = Color.FromRgb(r, g, b);
      return true;
    }

    static double Clamp(double value, double min, double max)
    {
      if (value < min)
      {
        return min;
      }

      if (value > max)
      {
        return max;
      }

      return value;
    }

    static void ColorToHsv(Color color, out double hue, out double saturation, out double value)
    {
      double red = color.R / 255.0;
      double green = color.G / 255.0;
      double blue = color.B / 255.0;

      double max = Math.Max(red, Math.Max(green, blue));
      double min = Math.Min(red, Math.Min(green, blue));
      double delta = max - min;

      value = max;
      // Black gets saturation 0 instead of a division by zero. Grays, where delta is 0, get hue 0.
      saturation = max <= 0.0 ? 0.0 : delta / max;

      if (delta <= 0.0)
      {
        hue = 0.0;
        return;
      }

      if (max == red)
      {
        // C#'s % keeps the sign of the dividend, so this can be negative, which is corrected
        // below. Example: #FF0080 gives red 1, green 0, blue 0.502 and delta 1, so the hue is
        // −30.1 + 360 = 329.9.
        hue = 60.0 * (((green - blue) / delta) % 6.0);
      }
      else if (max == green)
      {
        hue = 60.0 * (((blue - red) / delta) + 2.0);
      }
      else
      {
        hue = 60.0 * (((red - green) / delta) + 4.0);
      }

      if (hue < 0.0)
      {
        hue += 360.0;
      }
    }

    static Color HsvToColor(double hue, double saturation, double value)
    {
      double h = hue;
      // A full turn wraps to 0 so it lands in the first sector.
      if (h >= 360.0)
      {
        h = 0.0;
      }

      double chroma = value * saturation;
      double sector = h / 60.0;
      // x is the middle component. Example: for hue 90 and chroma 1, sector is 1.5, 1.5 % 2 is
      // 1.5, and x is 1 − 0.5 = 0.5.
      double x = chroma * (1.0 - Math.Abs((sector % 2.0) - 1.0));
      // m raises all three components so the largest one equals value.
      double m = value - chroma;

      double red;
      double green;
      double blue;
      if (h < 60.0)
      {
        red = chroma;
        green = x;
        blue = 0.0;
      }
      else if (h < 120.0)
      {
        red = x;
        green = chroma;
        blue = 0.0;
      }
      else if (h < 180.0)
      {
        red = 0.0;
        green = chroma;
        blue = x;
      }
      else if (h < 240.0)
      {
        red = 0.0;
        green = x;
        blue = chroma;
      }
      else if (h < 300.0)
      {
        red = x;
        green = 0.0;
        blue = chroma;
      }
      else
      {
        red = chroma;
        green = 0.0;
        blue = x;
      }

      return Color.FromRgb(
        ToByte(red + m),
        ToByte(green + m),
        ToByte(blue + m));
    }

    static byte ToByte(double component)
    {
      // Clamp holds sums that round slightly outside [0, 1]. Math.Round sends exact halves to the
      // even number.
      return (byte) Math.Round(Clamp(component, 0.0, 1.0) * 255.0);
    }
  }
}
